/*
 * Declares an internal class named parser with no members.
 */
namespace PulseOximeter_PC_Client
{
    internal class parser
    {
    }
}
