/*
 * Drives a two-page batch wizard inside an ArcGIS Pro dock pane, switching between a list page and
 * an import page that are held as sub-panel view models. SelectedPanelHeaderIndex is the single
 * switch: setting it picks CurrentSubPanelPage and sets the Next and Back flags, and the Next and
 * Back commands only set it to 1 or 0. Setting ListPath asks the import sub-panel to build its
 * table and records the outcome in both HaveCurrentList and MainModule.HaveCurrentListM, showing a
 * loading indicator while that runs. Hiding the pane clears the list page inputs and returns to
 * the first page.
 */
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using log4net;
using RiMAP.Properties;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Project = ArcGIS.Desktop.Core.Project;
using File = System.IO.File;

namespace RiMAP.UI.BatchGUI
{
    internal class BatchWizardDockpaneViewModel : DockPane
    {
        #region Fields
        /// <summary>
        /// Static, so it is shared by every instance and reassigned from MainModule.Log each time
        /// one is constructed.
        /// </summary>
        private static ILog log;
        
        /// <summary>
        /// Show looks the pane up by this ID and does nothing if no pane has it, so it must match
        /// the ID under which the framework registers the pane.
        /// </summary>
        private const string _dockPaneID = "RiMAP_UI_BatchGUI_BatchWizardDockpane";

        private ListBatchSubPanelViewModel _listSubPanelVM;
        private ImportBatchSubPanelViewModel _ImportSubPanelVM;

        /// <summary>
        /// The bound view displays whichever sub-panel view model this holds; within this class
        /// only the SelectedPanelHeaderIndex setter changes it.
        /// </summary>
        private SubPaneViewModelBase _currentSubPanelPage;

        private int _selectedPanelHeaderIndex;

        private string _listPath = "";
        private Visibility _rmplFileLoadAnimation = Visibility.Hidden;

        private bool _haveCurrentList = false;

        private bool _nextActive;
        private bool _backActive;

        private bool _importReady = false;
        private bool _importVisible;
        private ICommand _nextToImportCommand;
        private ICommand _backToListCommand;
        private ICommand _importCommand;

        private List<TabControl> _primaryMenuList = new List<TabControl>();
        #endregion //fields

        //constructor of this, where everything is called that is needed when it is initiallized
        protected BatchWizardDockpaneViewModel() 
        { 
            log = MainModule.Log;
            //registers this instance with the main module
            MainModule.BatchWizardDockpane = this;

            //creates the subpanel instantiations that provide organization
            _listSubPanelVM = new ListBatchSubPanelViewModel();
            // Both sub-panels must exist before the index is set below, because that setter
            // assigns _listSubPanelVM to CurrentSubPanelPage and would otherwise store null.
            _ImportSubPanelVM = new ImportBatchSubPanelViewModel();

            //the main instructions where the user is brought through the initial process are added to the primary menu list 
            PrimaryMenuList.Add(new TabControl() { Text = "LIST STUFF", IsVisible = false });
            PrimaryMenuList.Add(new TabControl() { Text = "IMPORT STUFF", IsVisible = false });

            //the index for the instructions page is set
            SelectedPanelHeaderIndex = 0;
        }

        /// <summary>
        /// Assigning ListPath goes through its setter, and an empty path fails the file check, so
        /// this also clears HaveCurrentList and MainModule.HaveCurrentListM. Resetting the index
        /// brings back the list page with Next on and Back off.
        /// </summary>
        protected override void OnHidden()
        {
            ListPath = "";
            _listSubPanelVM.CreateTabFilePathName = "";
            _listSubPanelVM.RmplPath = "";
            _listSubPanelVM.includeSubsCheck = false;
            _listSubPanelVM.CreateTabFilePathName = string.Empty;
            _listSubPanelVM.ShowTable = false;
            _listSubPanelVM.ShowListSelectionExpand = false;
            SelectedPanelHeaderIndex = 0;
        }

        #region page movement controls

        public SubPaneViewModelBase CurrentSubPanelPage
        {
            get { return _currentSubPanelPage; }
            set
            {
                SetProperty(ref _currentSubPanelPage, value, () => CurrentSubPanelPage);
            }
        }

        public int SelectedPanelHeaderIndex
        {
            get { return _selectedPanelHeaderIndex; }
            set
            {
                SetProperty(ref _selectedPanelHeaderIndex, value, () => SelectedPanelHeaderIndex);
                // The page branch runs after every assignment, even when the value has not
                // changed, so setting 0 again still re-selects the list page. Any value other than
                // 0 or 1 is stored but leaves the page and button flags as they were.
                if(SelectedPanelHeaderIndex == 0)
                {
                    CurrentSubPanelPage = _listSubPanelVM;
                    NextActive = true;
                    BackActive = false;
                }
                if(SelectedPanelHeaderIndex == 1)
                {
                    CurrentSubPanelPage = _ImportSubPanelVM;
                    NextActive = false;
                    BackActive = true;
                }
            }
        }

        public Visibility RmplFileLoadAnimation
        {
            get
            {
                log.Debug("visibility gotten for loading animation to " + _rmplFileLoadAnimation.ToString());
                return _rmplFileLoadAnimation;
            }
            set
            {
                log.Debug("visibility changed for loading animation to " + _rmplFileLoadAnimation.ToString());
                SetProperty(ref _rmplFileLoadAnimation, value, () => RmplFileLoadAnimation);
            }
        }
        #endregion

        public string ListPath
        {
            get
            { 
                return _listPath; 
            }
            set
            {
                log.Debug("batch wizard List Path set");
                // The indicator is made visible before the file check and hidden again on every
                // branch below, so it stays up for the duration of the SetUpTable call.
                RmplFileLoadAnimation = Visibility.Visible;
                SetProperty(ref _listPath, value, () => ListPath);
                // An empty path, or a path that does not exist on disk, skips SetUpTable and marks
                // no list as loaded.
                if ((!string.IsNullOrEmpty(_listPath)) && File.Exists(_listPath))
                {
                    // The boolean returned by SetUpTable alone decides whether a list counts as
                    // loaded; the module-wide flag is kept equal to the local one on every branch.
                    if (_ImportSubPanelVM.SetUpTable())
                    {
                        MainModule.HaveCurrentListM = true;
                        HaveCurrentList = true;
                        RmplFileLoadAnimation = Visibility.Hidden;
                    }
                    else
                    {
                        MainModule.HaveCurrentListM = false;
                        HaveCurrentList = false;
                        RmplFileLoadAnimation = Visibility.Hidden;
                    }
                } 
                else 
                {
                    MainModule.HaveCurrentListM = false;
                    HaveCurrentList = false;
                    RmplFileLoadAnimation = Visibility.Hidden;
                }
            }
        }

        #region properties to control button states

        public bool HaveCurrentList
        {
            get
            {
                return _haveCurrentList;
            }
            set
            {
                SetProperty(ref _haveCurrentList, value, () => HaveCurrentList);
            }
        }

        public bool NextActive
        {
            get
            {
                return _nextActive;
            }
            set
            {
                SetProperty(ref _nextActive, value, () => NextActive);
            }
        }

        public bool BackActive
        {
            get
            {
                return _backActive;
            }
            set
            {
                SetProperty(ref _backActive, value, () => BackActive);
            }
        }

        private bool ImportVisible
        {
            get
            {
                return _importVisible;
            }
            set
            {
                SetProperty(ref _importVisible, value, () => ImportVisible);
            }
        }

        public bool ImportReady
        {
            get 
            { 
                return _importReady; 
            }
            set
            {
                SetProperty(ref _importReady, value, () => ImportReady);
            }
        }
        #endregion
        #region commands to control page movement

        public ICommand NextToImportCommand
        {
            get
            {
                // Each command object is built on first read and reused afterwards. Its
                // can-execute delegate always returns true, so these commands never disable
                // themselves.
                if (_nextToImportCommand == null)
                {
                    _nextToImportCommand = new RelayCommand(() =>
                    {
                        SelectedPanelHeaderIndex = 1;
                    }, () => true);
                }
                return _nextToImportCommand;
            }
        }

        public ICommand BackToListCommand
        {
            get
            {
                if (_backToListCommand == null)
                {
                    _backToListCommand = new RelayCommand(() =>
                    {
                        SelectedPanelHeaderIndex = 0;
                    }, () => true);
                }
                return _backToListCommand;
            }
        }
        #endregion
        #region commands to control button actions

        public ICommand ImportCommand
        {
            get
            {
                if (_importCommand == null)
                {
                    _importCommand = new RelayCommand(() =>
                    {
                        // This view model performs no import work itself; it only forwards the
                        // call to the import sub-panel.
                        _ImportSubPanelVM.ValidateAndImportProjectBatch();
                    }, () => true);
                }
                return _importCommand;
            }
        }
        #endregion
        /// <summary>
        /// Holds the two tab entries added in the constructor, both with IsVisible false. The
        /// getter returns the same list instance each time, so callers that change it change this
        /// view model's list.
        /// </summary>
        public List<TabControl> PrimaryMenuList
        {
            get { return _primaryMenuList; }
        }

        protected override void OnHelpRequested()
        {
            UtilitiesLibrary.ShowUserGuide();
        }

        /// <summary>
        /// Show the DockPane.
        /// </summary>
        internal static void Show()
        {
            // The framework's dock pane manager returns null when no pane with this ID exists, and
            // in that case nothing is activated.
            DockPane pane = FrameworkApplication.DockPaneManager.Find(_dockPaneID);
            if (pane == null)
                return;

            pane.Activate();

        }

        /// <summary>
        /// Text shown near the top of the DockPane.
        /// </summary>
        private string _heading = "";
        public string Heading
        {
            get { return _heading; }
            set
            {
                SetProperty(ref _heading, value, () => Heading);
            }
        }
    }

    /// <summary>
    /// Button implementation to show the BatchWizardDockpane.
    /// </summary>
    internal class BatchWizardDockpane_ShowButton : Button
    {
        protected override void OnClick()
        {
            BatchWizardDockpaneViewModel.Show();
        }
    }
}
