using System.Windows;

namespace PulseOximeter_PC_Client;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Empty startup handler, so nothing extra runs when the application starts.
    /// </summary>
    private void Application_Startup(object sender, StartupEventArgs e)
    {

    }
}
