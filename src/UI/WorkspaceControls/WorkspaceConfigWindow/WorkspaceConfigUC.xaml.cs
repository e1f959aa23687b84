/*
 * Code-behind for the workspace configuration control that loads its XAML and clears the view
 * model's NeedsWSPName flag once the name box holds text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ArcGIS.Desktop.Framework.Dialogs;

namespace RiMAP.UI.WorkspaceControls.WorkspaceConfigWindow
{
    /// <summary>
    /// Interaction logic for WorkspaceConfigUC.xaml
    /// </summary>
    public partial class WorkspaceConfigUC : System.Windows.Controls.UserControl
    {
        public WorkspaceConfigUC()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void toggleBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void WSName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The direct cast throws if DataContext is not a WorkspaceConfigViewModel.
            var pvm = (WorkspaceConfigViewModel)this.DataContext;
            if (!String.IsNullOrEmpty(WSName.Text))
            {
                // The flag is only cleared here, so emptying the box again leaves it false.
                pvm.NeedsWSPName = false;
            }

        }

    }
}
