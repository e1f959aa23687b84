using ArcGIS.Desktop.Framework.Contracts;
using log4net;

namespace RiMAP.UI.WorkspaceControls.WorkspaceConfigWindow
{
    /// <summary>
    ///     ViewModel - Changing property of the Save-Button in ProWindow if Configuration is complete.
    /// </summary>
    internal class WorkspaceConfigProWindowBaseViewModel : PropertyChangedBase
    {
        private static ILog log;

        // true -> Save-Configuration-Button is visible (configuration is complete)
        private bool _workspaceReadyForSaveConfigBtn;

        public WorkspaceConfigProWindowBaseViewModel()
        {
            log = MainModule.Log;
            // Every construction assigns this instance to MainModule.workspaceConfigBaseVM, so
            // other code reaches the latest instance there.
            MainModule.workspaceConfigBaseVM = this;
        }

        public bool WorkspaceReadyForSaveConfigBtn
        {
            get { return _workspaceReadyForSaveConfigBtn; }
            set
            {
                // SetProperty raises the change notification, so a bound Save button reflects the
                // new value.
                SetProperty(ref _workspaceReadyForSaveConfigBtn, value,
                    () => WorkspaceReadyForSaveConfigBtn);
            }
        }

    }
}
