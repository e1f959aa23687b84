using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ArcGIS.Desktop.Framework;

namespace RiMAP.UI.WorkspaceControls.WorkspaceManagement
{
    internal class TrimStartConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// For the tooltip of filepath in combobox
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not strings are passed through unchanged.
            string text = value as string;
            if (text != null)
            {
                // Set the maximum length of the text displayed in the tooltip
                int maxLength = 240; // Adjust this value as per your requirement

                // If the text length exceeds the maximum length, trim it from the start
                if (text.Length > maxLength)
                {
                    // Keeps the end of the path, where the file name is. Example: a 300-character
                    // path keeps its last 237 characters after "...", which gives 240 characters
                    // in total.
                    return "..." + text.Substring(text.Length - maxLength + 3);
                }
                else
                {
                    return text;
                }
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Only one-way binding is supported; nothing is converted back.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Interaction logic for WorkspaceManagementProWindow.xaml
    /// </summary>
    public partial class WorkspaceManagementProWindow : UserControl
    {
        public WorkspaceManagementProWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the selection change event of the "Search available workspaces" dropdown box.
        /// Sets the selected item as the text value of the dropdown box.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="e">The event data containing information about the selection change.</param>
        public void WorkspacesCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, so the typed text is left as it
            // is.
            if (this.WorkspacesCombobox.SelectedIndex >= 0)
            {
                // The combobox text is whatever the item's ToString returns.
                WorkspacesCombobox.Text = this.WorkspacesCombobox.Items[this.WorkspacesCombobox.SelectedIndex].ToString();
            }
        }
    }
}
