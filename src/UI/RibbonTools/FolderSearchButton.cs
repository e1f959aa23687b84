/*
 * Ribbon button that lets the user choose or create a folder for the RiMAP workspace. A click
 * opens the shared folder picker, and only a confirmed choice (a result of true) is stored in
 * MainModule.WorkspaceFolder. Cancelling or closing the dialog leaves the current workspace
 * unchanged.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using Microsoft.VisualBasic.FileIO;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Controls;
using Microsoft.Win32;
using ArcGIS.Desktop.Core;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Catalog;
using log4net;


namespace RiMAP.UI.RibbonTools
{
    internal class FolderSearchButton : Button
    {
        private ILog log = MainModule.Log;

        private void BrowseToWorkspace()
        {
            // Set Database Workspace
            var dlg = new RiMAP.Common.FolderPicker();

            dlg.Title = "Select or create folder for a RiMAP Workspace";
            bool? result = dlg.ShowDialog(null, false);
            if (result == true)
            {
                MainModule.WorkspaceFolder = dlg.ResultPath;
            }
        }

        protected override void OnClick()
        {
            BrowseToWorkspace();
        }

    }
}
