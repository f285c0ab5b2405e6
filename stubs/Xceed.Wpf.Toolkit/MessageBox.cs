// Stand-in for Extended.Wpf.Toolkit's MessageBox (the package is not served here): only Show(string),
// which hands on to WPF's own System.Windows.MessageBox.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
        {
            return System.Windows.MessageBox.Show(messageText);
        }
    }
}
