using ArcGIS.Desktop.Framework.Contracts;
using System.Windows;

namespace RiMAP.UI.WorkspaceControls.WorkspaceConfigWindow
{
    /// <summary>
    ///     Open a new Window for the Configuration of the Workspace-Layers with a InsetApp if 
    ///     the Window wasn't opened already. 
    /// </summary>
    internal class ShowWorkspaceConfigProWindowBase : Button
    {
        private WorkspaceConfigProWindowBase _workspaceconfigprowindowbase;

        protected override void OnClick()
        {
            // Only one window at a time; a repeat click while it is open does nothing.
            if (_workspaceconfigprowindowbase != null)
                return;

            _workspaceconfigprowindowbase = new WorkspaceConfigProWindowBase();

            _workspaceconfigprowindowbase.Owner = Application.Current.MainWindow;
            // Clearing the field when the window closes lets the next click open a new one;
            // otherwise the button would stay inactive after the first close.
            _workspaceconfigprowindowbase.Closed += (o, e) => { _workspaceconfigprowindowbase = null; };
            _workspaceconfigprowindowbase.Show();                
        }

    }
}
