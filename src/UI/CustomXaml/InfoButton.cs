using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Core.Data;
using RiMAP.UI;
using Application = ArcGIS.Desktop.Framework.FrameworkApplication;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using Project = ArcGIS.Desktop.Core.Project;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;


namespace RiMAP.UI.CustomXaml
{
    /// <summary>
    /// InfoButton is a button that shows information about the current workspace for the user.
    /// </summary>
    class InfoButton : Button
    {
        /// <summary>
        /// This function shows a prompt with the current workspace, database, counts and portal.
        /// </summary>
        protected override void OnClick()
        {
            // Values are read at click time, so the prompt shows what MainModule holds now. Item1
            // is shown as projects and Item2 as trajectories. The portal comes from saved
            // settings, not MainModule.
            MessageBox.Show(
                " Name: " + MainModule.WorkspaceName +
                "\n Location: " + MainModule.WorkspaceFolder +
                "\n\r Database: " + MainModule.SelectedDatabaseName + "\n" +
                $" Projects: {MainModule.ProjTrajCounts.Item1}" + "\n" +
                $" Trajectories: {MainModule.ProjTrajCounts.Item2}" +
                "\n\r Portal: " + RiMAP.Properties.Settings.Default.RiMAP_Portal_Url,
                "Current RiMAP Workspace Info",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Information);
        }
    }
}
