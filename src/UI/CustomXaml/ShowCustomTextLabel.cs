/*
 * Supplies the data context for the workspace label control. On construction it registers itself
 * in MainModule and fills its text properties from the saved application settings.
 * LoadWorkspaceProperties reduces the saved workspace path and database name to their last path
 * segment, copies the portal URL, passes the full workspace path to MainModule.ParseWorkspace and
 * composes an Info string. The ShowInfo command reads the same settings again at click time and
 * shows them in a message box.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using log4net;
using System.IO;
using System.Windows.Input;
using RiMAP.UI;

#nullable disable
#pragma warning disable CA1416

namespace RiMAP.UI.CustomXaml
{
    /// <summary>
    /// This class instantiates the ShowCustomTextLabel.
    /// ShowCustomTextLabel can contains information about User Workspace and Current Portal.
    /// </summary>
    class ShowCustomTextLabel : CustomControl
    {
        #region Fields
        /// <summary>
        /// Static and shared by all instances; each constructor reassigns it from MainModule.Log.
        /// </summary>
        private static ILog log;
        private ICommand _showInfo;
        private string _wsppath = string.Empty;
        private string _gdbpath = string.Empty;
        private string _portalpath = string.Empty;
        private string _info = string.Empty;
        #endregion
        #region Class Constructor
        /// <summary>
        /// Class constructor
        /// </summary>
        public ShowCustomTextLabel()
        {
            // This must be set before LoadWorkspaceProperties runs at the end of the constructor,
            // because that method writes through the log.
            log = MainModule.Log;

            // Configure Log4Net
            UtilitiesLibrary.ConfigureLogging("Labels activated");

            // Add this instance to the main module reference
            MainModule.customTextLabel = this;
            // Being internal, this method can be called again after construction to reload the
            // values from the current settings.
            LoadWorkspaceProperties();
        }
        #endregion
        #region Functions
        /// <summary>
        /// This function loads the properties of the current user workspace in RiMAP.
        /// </summary>
        internal void LoadWorkspaceProperties()
        {
            log.Info($"The labels: ");
            // GetFileName keeps only the text after the last directory separator, so a saved path
            // ending in "Alpha" gives "Alpha". A path that ends in a separator gives an empty
            // string.
            WSPpath = Path.GetFileName(RiMAP.Properties.Settings.Default.RiMAP_SelectedWorkspace_Path);
            GDBPath = Path.GetFileName(RiMAP.Properties.Settings.Default.RiMAP_SelectedDatabase_Name);
            PortalPath = RiMAP.Properties.Settings.Default.RiMAP_Portal_Url;
            log.Info($"WSPpath: {WSPpath}, GDBPath: {GDBPath}, PortalPath: {PortalPath}");
            MainModule.ParseWorkspace(RiMAP.Properties.Settings.Default.RiMAP_SelectedWorkspace_Path);
            Info = "The current RiMAP Workspace is: " + RiMAP.Properties.Settings.Default.RiMAP_SelectedWorkspace_Path +
                    "\\n The Portal in use is: " + RiMAP.Properties.Settings.Default.RiMAP_Portal_Url;
        }
        #endregion
        #region Properties
        /// <summary>
        /// These setters store the value without raising property change notifications, so a bound
        /// view sees only the values present when it reads them.
        /// </summary>
        public string WSPpath
        {
            get { return _wsppath; }
            set { _wsppath = value; }
        }

        public string GDBPath
        {
            get { return _gdbpath; }
            set { _gdbpath = value; }
        }

        public string PortalPath
        {
            get { return _portalpath; }
            set { _portalpath = value; }
        }

        public string Info
        {
            get { return _info; }
            set { _info = value; }
        }
        #endregion
        #region Commands
        /// <summary>
        /// Shows a prompt with the current workspace and portal.
        /// </summary>
        public ICommand ShowInfo
        {
            get
            {
                if (_showInfo == null)
                {
                    _showInfo = new RelayCommand(() =>
                    {
                        // The text is built from the current settings rather than from Info, so it
                        // reflects changes made since the label was constructed.
                        MessageBox.Show("The current RiMAP Workspace is: " + RiMAP.Properties.Settings.Default.RiMAP_SelectedWorkspace_Path +
                            "\n The Portal in use is: " + RiMAP.Properties.Settings.Default.RiMAP_Portal_Url,
                            "RiMAP Workspace Information",
                            System.Windows.MessageBoxButton.OK,
                            System.Windows.MessageBoxImage.Information);
                    }, true);
                }
                return _showInfo;
            }
        }
        #endregion
   }
}
