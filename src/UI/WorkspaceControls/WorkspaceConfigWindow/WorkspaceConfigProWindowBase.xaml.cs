using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using System.Windows;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;


namespace RiMAP.UI.WorkspaceControls.WorkspaceConfigWindow
{

    /// <summary>
    ///     WorkspaceConfigWindow - Form to configure the workspace. Connecting the io-layer, z-layer and dbm-layer and chose the workspace file
    /// </summary>
    public partial class WorkspaceConfigProWindowBase : ProWindow
    {
        // View-Model for WorkspaceConfigProWindowBase
        private WorkspaceConfigViewModel WorkspaceConfigVM = new WorkspaceConfigViewModel();

        /// <summary>
        ///     Initialise the WorkspaceConfigProWindowBase-Window, setting the View-Model of the configuration view.
        /// </summary>
        public WorkspaceConfigProWindowBase()
        {
            // This must run first, because configView is created here and used on the next line.
            InitializeComponent();

            // set DataContext of ProWindow to this View Model.
            configView.DataContext = WorkspaceConfigVM;
            // The window's own view model enables Save once MainModule reports the form complete.
            this.DataContext = new WorkspaceConfigProWindowBaseViewModel();
        }

        #region Implementation of Mouse Klick events

        /// <summary>
        ///     Saving the configuration to Config-XML, creating a Workspace file and close this Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Window_SaveButton(object sender, RoutedEventArgs e)
        {
            int result = 0;
            // The result is what decides the message and whether the window closes.
            result = WorkspaceConfigVM.Saving();
            // Saving returns 1 for a newly created workspace, 2 for an existing one that gets
            // opened, and 0 for failure. Any other value skips every message and leaves the window
            // open.
            switch (result)
            {
                case 1:
                    //Popup 'Your Workspace was successfully created'
                    MessageBoxResult r11 = MessageBox.Show("Your Workspace was successfully created.", "Done", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The window closes only once the message returns OK.
                    if (r11.Equals(MessageBoxResult.OK))
                        //close the ConfigForm
                        this.Close();
                    break;

                case 2:
                    //Popup - if Workspace has already been created - open wks with MapNavigator
                    MessageBoxResult r21 = MessageBox.Show("Your Workspace already exists and will be opened.", "Done", MessageBoxButton.OK, MessageBoxImage.Information);
                    if (r21.Equals(MessageBoxResult.OK))
                        //close the ConfigForm
                        this.Close();
                    break;

                // The window closes on failure as well, so retrying means opening it again from
                // the add-in button.
                case 0:
                    //Popup 'The workspace could not be created successfully.'
                    MessageBoxResult r12 = MessageBox.Show("The workspace could not be created successfully.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (r12.Equals(MessageBoxResult.OK))
                        //just close the ConfigForm
                        this.Close();
                    break;

                default:
                    break;
            }
        }
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            UtilitiesLibrary.ShowUserGuide();
        }

        #endregion Implementation of Mouse Klick events

    }
}
