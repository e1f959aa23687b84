// Stand-in for ArcGIS Pro: its message box, which hands on to System.Windows.MessageBox.
using System.Windows;

namespace ArcGIS.Desktop.Framework.Dialogs
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
            => System.Windows.MessageBox.Show(messageText);

        public static MessageBoxResult Show(string messageText, string caption)
            => System.Windows.MessageBox.Show(messageText, caption);

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
            => System.Windows.MessageBox.Show(messageText, caption, button);

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
            => System.Windows.MessageBox.Show(messageText, caption, button, icon);

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
            => System.Windows.MessageBox.Show(messageText, caption, button, icon, defaultResult);
    }
}
