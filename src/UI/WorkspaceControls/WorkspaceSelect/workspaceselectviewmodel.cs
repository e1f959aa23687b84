using log4net;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Collections.Frozen;

namespace RiMAP.UI.WorkspaceControls.WorkspaceSelect
{
    /// <summary>
    /// The ViewModel (VM) class is used to store all member variables/properties/services that get bound to our view
    /// </summary>
    internal class WorkspaceSelectViewModel : PropertyChangedBase
    // PropertyChangedBase provides INotifyPropertyChanged support => xaml markup is automatically updated from the bound class. no code manipulation needed
    {
        /// <summary>
        /// Static and shared by all instances; each constructor assigns it again from
        /// MainModule.Log.
        /// </summary>
        static ILog log;

        /********************************Members*/
        /// <summary>
        /// Flag for UseWsp Button, executes: feasible Methods if true
        /// </summary>
        private bool _enableUseWspBtn = false;
        /// <summary>
        /// Represents a flag for enabling the UseWsp(ShowWorkpaceSelect) button.
        /// If true, the corresponding methods are triggered.
        /// </summary>
        public bool EnableUseWspBtn
        {
            get { return _enableUseWspBtn; }
            // The IsEnabled binding of the Use Workspace button follows this value through the
            // change notification.
            set { SetProperty(ref _enableUseWspBtn, value, () => EnableUseWspBtn); }
        }




        /// <summary>
        /// Flag for the saving process when creat button was pressed beforhand, executes: feasible Methods if true
        /// </summary>
        private bool _workspaceReadyForSaveSelectBtn = false;
        /// <summary>
        /// Represents a flag for enabling the save button for the selected workspace.
        /// If true, the corresponding methods are triggered to save the workspace.
        /// </summary>
        public bool WorkspaceReadyForSaveSelectBtn
        {
            get { return _workspaceReadyForSaveSelectBtn; }
            // Drives the IsEnabled binding of the Save button on the configuration tab.
            set { SetProperty(ref _workspaceReadyForSaveSelectBtn, value, () => WorkspaceReadyForSaveSelectBtn); }
        }


        /// <summary>
        /// Flag for Display Visibility of the HistoryView and Borders, highlights the selected Faciliy
        /// </summary>
        private System.Windows.Visibility _historyVis = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// if visible: history view is active
        /// </summary>
        public System.Windows.Visibility HistoryActive
        {
            get { return _historyVis; }
            set { SetProperty(ref _historyVis, value, () => HistoryActive); }
        }

        /// <summary>
        /// Command BrowseToFixCommand and _cmdBrowseToFix
        /// 
        /// </summary>
        private RelayCommand _cmdBrowseToFix = null;
        /// <summary>
        /// BrowseToFixCommand gets called after button click: executes "BrowseToFixedPath" Method
        /// to select a UTM32 (projected coordinates system) Folder
        /// </summary>
        public System.Windows.Input.ICommand BrowseToFixCommand
        {
            get
            {
                // Created once on first access and reused on later reads.
                if (_cmdBrowseToFix == null)
                {
                    // The can-execute delegate always returns true, so the Browse to Fix button is
                    // always enabled.
                    _cmdBrowseToFix = new RelayCommand(MainModule.BrowseToFixedPath,
                           () => { return true; }
                           , true, true);
                }
                return _cmdBrowseToFix;
            }
        }


        public WorkspaceSelectViewModel()
        {
            log = MainModule.Log;
            // Registers this instance for MainModule. Every new selection window replaces the
            // previous one, so only the latest is reachable there.
            MainModule.WorkspaceSelectVM = this;
        }
    }
}
