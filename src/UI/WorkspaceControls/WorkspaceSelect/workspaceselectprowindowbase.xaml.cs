using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using log4net;
using RiMAP.UI.WorkspaceControls.WorkspaceManagement;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace RiMAP.UI.WorkspaceControls.WorkspaceSelect
{

    /// <summary>
    /// Represents a UI element for displaying Workspaces for selection.
    /// </summary>
    internal class ShowWorkspaceSelectProWindowBase : ArcGIS.Desktop.Framework.Contracts.Button
    {
        private WorkspaceSelectProWindowBase _workspaceselectprowindowbase;
        /// <summary>
        /// Logic for creating a modeless pane, and controlling pane lifetime if it is already open
        /// </summary>
        protected override void OnClick()
        {
            // Only one window at a time; a click while it is open does nothing.
            if (_workspaceselectprowindowbase != null)
                return;
            _workspaceselectprowindowbase = new WorkspaceSelectProWindowBase();
            // Owned by the main window so it stays above it and can be centered on it.
            _workspaceselectprowindowbase.Owner = System.Windows.Application.Current.MainWindow;
            // Clearing the field on close lets the next click open a new window.
            _workspaceselectprowindowbase.Closed += (o, e) => { _workspaceselectprowindowbase = null; };
            _workspaceselectprowindowbase.Show();
        }
    }

    /// <summary>
    /// Represents the base view of Management and Config View.
    /// Selection of Workspace
    /// </summary>
    public partial class WorkspaceSelectProWindowBase : ProWindow
    {
        public WorkspaceSelectProWindowBase()
        {
            InitializeComponent();
            // Field initializers run before this body, so all three view models already exist
            // here. The tab views get their own view models. The window's DataContext only serves
            // the buttons' IsEnabled and command bindings.
            this.managementMainView.DataContext = this.WorkspaceManageVM;
            this.configMainView.DataContext = this.WorkspaceConfigVM;
            this.DataContext = viewModel;
        }

        /// <summary>
        /// Main Class WorkspaceSelectViewModel
        /// 
        /// </summary>
        WorkspaceSelectViewModel viewModel = new WorkspaceSelectViewModel();

        /// <summary>
        /// Import of the mangement Window View Model
        /// 
        /// </summary>
        private WorkspaceManagementViewModel WorkspaceManageVM = new WorkspaceManagementViewModel();
        /// <summary>
        /// Import of the config Window View Model
        /// 
        /// </summary>
        private WorkspaceConfigWindow.WorkspaceConfigViewModel WorkspaceConfigVM = new WorkspaceConfigWindow.WorkspaceConfigViewModel();

        /// <summary>
        /// Executes the removal of a selected Workspace within the Workspace Management.
        /// Calls the "DeleteWorkspaceFromConfigFile" Method.
        /// 
        /// On success: MessageBox, workspace is removed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveWsp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only a successful removal gives feedback here; a failure shows no message from this
            // handler.
            if (WorkspaceManageVM.DeleteWorkspaceFromConfigFile())
            {
                MessageBox.Show("Workspace was successfully removed.", "Done", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }


        /// <summary>
        /// Sets a new workspace by triggering the "SetNewWorkspace" method.
        /// Closes the dialog on success.
        /// 
        /// On success:
        ///  MessageBox.Show("You have successfully switched workspaces.", "Done", MessageBoxButton.OK, MessageBoxImage.Information)
        ///   "Close dialog"
        /// Error:
        /// MessageBox.Show("Nope.", "An Error Occured", MessageBoxButton.OK, MessageBoxImage.Error)
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The routed event arguments</param>
        private void UseNewWspButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // On failure the error box is shown and the window stays open.
            if (WorkspaceManageVM.SetNewWorkspace())
            {
                MessageBoxResult result = MessageBox.Show("You have successfully switched workspaces.", "Done", MessageBoxButton.OK, MessageBoxImage.Information);
                // The window closes only when the message is acknowledged with OK.
                if (result.Equals(MessageBoxResult.OK))
                {
                    Close();
                }

            }
            else
                MessageBox.Show("Nope.", "An Error Occured", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Saves the configuration, executes the method only when WorkspaceReadyForSave is true. 
        /// This method is for saving once the creat button has been clicked and everything has been fitted (TRUE).
        /// Calls the "saving" Method 
        /// 0= Error, no workspace is stored nor created
        /// 1= Created, Workspace exported and config updated
        /// 2= Exists, Workspace is opened as it is stored in the config, no overwriting of workspace
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Window_SaveButton(object sender, System.Windows.RoutedEventArgs e)
        {
            int saveResult = WorkspaceConfigVM.Saving();
            
            // A value other than 0, 1 or 2 matches no case, so no message appears and the window
            // stays open.
            switch (saveResult)
            {
                case 0:
                    {
                        // An error also closes the window once OK is pressed, the same as a
                        // success.
                        if (MessageBox.Show("The workspace could not be created successfully.", "Error", MessageBoxButton.OK, MessageBoxImage.Error).Equals(MessageBoxResult.OK))
                        {
                            Close();
                        }
                    }
                    break;
                case 1://create
                    {
                        MessageBoxResult result = MessageBox.Show("Your Workspace was successfully created.", "Done", MessageBoxButton.OK, MessageBoxImage.Information);

                        if (result.Equals(MessageBoxResult.OK))
                        {
                            // Close Manager and ProSelect Windows
                            Close();
                        }
                    }
                    break;
                case 2://ws is ok, worspace exists
                    {
                        MessageBoxResult result = MessageBox.Show("Your Workspace already exists and will be opened.", "Done", MessageBoxButton.OK, MessageBoxImage.Information);

                        if (result.Equals(MessageBoxResult.OK))
                        {
                            // Close Manager and ProSelect Windows
                            Close();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Open the important user Guide
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            UtilitiesLibrary.ShowUserGuide();
        }

        /// <summary>
        /// Handles the selection change of the tab control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
