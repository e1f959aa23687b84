/*
 * Loads a list file of project paths into a table, lets the user pick, prune, copy and move
 * entries, and then validates and imports the selected projects into a geodatabase. SetUpTable
 * turns each line of the list file into a BatchProjectItem in BatchImportProjectList, and the
 * Selected flag on each item drives every later step. ValidateProjectBatch and
 * ValidateAndImportProjectBatch walk the selected items in list order. For each one they load that
 * project into MainModule's shared state through the RppItemPath setter, MainModule.ClearLists and
 * MainModule.PopulateLists, so only one project can be in progress at a time. Per-project results
 * collect in MainModule.BatchErrorList and in name lists, which the summary and report writers
 * turn into batch log lines and a XAML report file. Progress from each import comes back through
 * CancelableProgressorAction into bound properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ActiproSoftware.Windows.Input;
using Microsoft.Win32;
using System.IO;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using log4net;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Runtime.ExceptionServices;
using RiMAP.Common;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace RiMAP.UI.BatchGUI
{
    /// <summary>
    /// The two overrides give the pane its title and point SelectedListPath at
    /// MainModule.MainListItemPath, the same list file that SetUpTable reads. SetProperty from the
    /// base class raises change notification for every bound property below.
    /// </summary>
    internal class ImportBatchSubPanelViewModel : SubPaneViewModelBase
    {
        #region Logging
        /// <summary>
        /// Static, so all instances share one logger. Each constructor call replaces it with
        /// MainModule.Log.
        /// </summary>
        private static ILog log = null;
        #endregion

        public override string SubPaneDisplayName => "Import Projects";
        public override string SelectedListPath => MainModule.MainListItemPath;

        private string _createTabFilePathName;
        private string _editTabFilePathName;
        /// <summary>
        /// Backs the select-all checkbox. SetSelectAllCheckbox recomputes it from the rows after
        /// bulk changes. Setting it does not change any row; CheckAllImportCommand does that.
        /// </summary>
        public bool AllChecksSelected
        {
            get { return _allChecksSelected; }
            set { SetProperty(ref _allChecksSelected, value, () => AllChecksSelected); }
        }
        private bool _allChecksSelected = true;

        /// <summary>
        /// Static backing field, so the folder value is shared by every instance of the pane. The
        /// property setter also copies it to MainModule.CurrentFolderDirectory.
        /// </summary>
        private static string _paneCurrentFolderDirectory;
        private bool _bindCopyTo = false;
        private bool _batchLogAvailable = false;
        private bool _showTable = true;
        private bool _rppIsRequired = true;
        private string _rppItemPath = string.Empty;
        private bool _bindEnableBatchImport = false;
        private bool _bindEnableBatchValidate = false;
        private bool _bindEnableButtonsForImport = false;
        /// <summary>
        /// Holds the table rows. DeleteSelectedProjects and MoveSelectedProjectsToOtherFile replace
        /// the whole collection instead of removing items, so bindings see a property change rather
        /// than collection-change events.
        /// </summary>
        private ObservableCollection<BatchProjectItem> _batchImportProjectList;
        private bool _isRunValid = false;

        /// <summary>
        /// _progressValue and _maxProgressValue drive the per-project bar filled by
        /// CancelableProgressorAction. The PP values track the whole batch: MaxPPProgressValue is
        /// the number of selected projects, and PPPrefValue is the 1-based index of the project
        /// being imported.
        /// </summary>
        private double _progressValue = 1;
        private double _ppprogressValue = 1;
        private double _ppprefValue = 1;
        public bool _showProgress = false;
        /// <summary>
        /// Both start at -1, so the first progress callback never matches the stored values and is
        /// handled as a change of maximum.
        /// </summary>
        private int _iProgressValue = -1;
        private int _iProgressMax = -1;
        private double _maxProgressValue = 100;
        private double _maxPPProgressValue = 100;

        /// <summary>
        /// The total is set only by SetUpTable. SetProjectTableSummaryText recounts only the
        /// selected side, so the total stays at the number of rows loaded from the file even after
        /// rows are removed from the table.
        /// </summary>
        private int _numTotalProjectsInList = 0;
        private int _numSelectedProjectsInList = 0;

        /// <summary>
        /// The last progress message seen. UpdateStatus is set only when a callback brings
        /// different text.
        /// </summary>
        private string _previousText = string.Empty;
        private string _UpdateStatus;
        private string _UpdatePPStatus;
        private string _ProgressText;
        private string _ProjectTotalText;
        private string _PPProgressText;

        /// <summary>
        /// Holds file names, not full paths, of selected projects that
        /// DetermineProjectsAlreadyExist found in the geodatabase. It is cleared only at the start
        /// of that method. Both validation summary writers read it to list the projects that will
        /// be overwritten.
        /// </summary>
        private List<string> _alreadyExistProjectNames = new List<string>();

        /// <summary>
        /// Holds full paths built as folder, backslash and file name. ValidateProjectBatch fills it
        /// with invalid projects and UnselectProjectsWhichAlreadyExist fills it with existing ones.
        /// UnselectSpecificProjectsInList unselects every selected row whose rebuilt path equals an
        /// entry, using ordinary case-sensitive string equality.
        /// </summary>
        public List<string> editListProjNoKeep = new List<string>();

        /// <summary>
        /// Registers this instance as MainModule.ImportBatchSubPanelDockpane so other code can
        /// reach the live pane. Building a second instance replaces that reference and resets the
        /// shared logger.
        /// </summary>
        public ImportBatchSubPanelViewModel()
        {
            log = MainModule.Log;

            UtilitiesLibrary.ConfigureLogging("BATCH IMPORT Data Import"); // Initializes the logger.

            MainModule.ImportBatchSubPanelDockpane = this;

            // The parameter is unboxed to bool inside the loop, so the bound checkbox must pass
            // its checked state. A null or non-bool parameter throws only when at least one row
            // exists, because the cast runs once per row.
            CheckAllImportCommand = new DelegateCommand<object>(param =>
            {
                #region
                if (BatchImportProjectList != null)
                {
                    foreach (BatchProjectItem bpi in BatchImportProjectList)
                    {
                        if ((bool)param)
                        {
                            // we are selecting all
                            bpi.Selected = true;
                        }
                        else
                        {
                            // we are deselecting all
                            bpi.Selected = false;
                        }
                    }
                }
                // Refreshes the "n/m projects selected" text after the rows change. It does
                // nothing until a list with at least one valid project has been loaded.
                SetProjectTableSummaryText();
                #endregion
            });
        }

        public string CreateTabFilePathName
        {
            get { return _createTabFilePathName; }
            set { SetProperty(ref _createTabFilePathName, value, () => CreateTabFilePathName); }
        }
        public string EditTabFilePathName
        {
            get { return _editTabFilePathName; }
            set { SetProperty(ref _editTabFilePathName, value, () => EditTabFilePathName); }
        }
        public bool ShowTable
        {
            get { return _showTable; }
            set { SetProperty(ref _showTable, value, () => ShowTable); }
        }
        public bool RppIsRequired
        {
            get { return _rppIsRequired; }
            set { SetProperty(ref _rppIsRequired, value, () => RppIsRequired); }
        }
        /// <summary>
        /// Setting this property is how the batch loops load each project. Besides raising change
        /// notification, it writes MainModule.MainRppItemPath and sets MainModule.ImportMode to
        /// "Batch". After a loop finishes, both hold the last project it processed.
        /// </summary>
        public string RppItemPath
        {
            get { return _rppItemPath; }
            set
            {
                SetProperty(ref _rppItemPath, value, () => RppItemPath);
                log.Info("Path to Rpp Item in dockpane: " + RppItemPath);
                MainModule.MainRppItemPath = RppItemPath;
                MainModule.ImportMode = "Batch";

                // Only a path to an existing file clears RppIsRequired and moves
                // PaneCurrentFolderDirectory to that file's folder. A missing file sets
                // RppIsRequired back to true. Example: setting an existing path ending in \x\a.rpp
                // makes the current folder the path ending in \x.
                if (File.Exists(value))
                {
                    if (_rppItemPath == null || _rppItemPath == "")
                    {
                        SetProperty(ref _rppIsRequired, true, () => RppIsRequired);
                    }
                    else
                    {
                        this.PaneCurrentFolderDirectory = Path.GetDirectoryName(_rppItemPath);
                        SetProperty(ref _rppIsRequired, false, () => RppIsRequired); // enables other stuff to proceed
                    }
                }
                else
                {
                    SetProperty(ref _rppIsRequired, true, () => RppIsRequired); // keeps other stuff from proceeding
                }
            }
        }
        /// <summary>
        /// Keeps MainModule.CurrentFolderDirectory in step with this pane and logs both values
        /// after every change.
        /// </summary>
        internal string PaneCurrentFolderDirectory
        {
            get { return _paneCurrentFolderDirectory; }
            set
            {
                SetProperty(ref _paneCurrentFolderDirectory, value, () => PaneCurrentFolderDirectory);
                MainModule.CurrentFolderDirectory = _paneCurrentFolderDirectory;

                log.Info("The Current Folder Directory form Dockpane is: " + PaneCurrentFolderDirectory);
                log.Info("The Current Folder Directory form Main Module is: " + MainModule.CurrentFolderDirectory);
            }
        }
        /// <summary>
        /// BindCopyTo, BatchLogAvailable and the BindEnable flags are bound to button enablement.
        /// DisableForProcessing and EnableForProcessing switch them together around long runs, and
        /// SetUpTable turns on copy, validate and the list buttons once a table exists.
        /// </summary>
        public bool BindCopyTo
        {
            get { return _bindCopyTo; }
            set
            {
                SetProperty(ref _bindCopyTo, value, () => BindCopyTo);
            }
        }
        public bool BatchLogAvailable
        {
            get { return _batchLogAvailable; }
            set
            {
                SetProperty(ref _batchLogAvailable, value, () => BatchLogAvailable);
            }
        }
        public bool BindEnableBatchImport
        {
            get { return _bindEnableBatchImport; }
            set
            {
                SetProperty(ref _bindEnableBatchImport, value, () => BindEnableBatchImport);
            }
        }
        public bool BindEnableBatchValidate
        {
            get { return _bindEnableBatchValidate; }
            set
            {
                SetProperty(ref _bindEnableBatchValidate, value, () => BindEnableBatchValidate);
            }
        }
        public bool BindEnableButtonsForImport
        {
            get { return _bindEnableButtonsForImport; }
            set
            {
                SetProperty(ref _bindEnableButtonsForImport, value, () => BindEnableButtonsForImport);
            }
        }
        public ObservableCollection<BatchProjectItem> BatchImportProjectList
        {
            get { return _batchImportProjectList; }
            set
            {
                SetProperty(ref _batchImportProjectList, value, () => BatchImportProjectList);
            }
        }
        /// <summary>
        /// RunImportForBatchAsync sets this false when it starts and true in its finally block, so
        /// it becomes true again after every import attempt that got past the library check,
        /// whether the import succeeded or not.
        /// </summary>
        public bool IsRunValid
        {
            get
            {
                log.Info("Valid RUN changed to : " + _isRunValid);
                return _isRunValid;
            }
            set { SetProperty(ref _isRunValid, value, () => IsRunValid); }
        }
        public string UpdateStatus
        {
            get { return _UpdateStatus; }
            set { SetProperty(ref _UpdateStatus, value, () => UpdateStatus); }
        }
        public string UpdatePPStatus
        {
            get { return _UpdatePPStatus; }
            set { SetProperty(ref _UpdatePPStatus, value, () => UpdatePPStatus); }
        }
        public string ProgressText
        {
            get { return _ProgressText; }
            set { SetProperty(ref _ProgressText, value, () => ProgressText); }
        }
        public string ProjectTotalText
        {
            get { return _ProjectTotalText; }
            set { SetProperty(ref _ProjectTotalText, value, () => ProjectTotalText); }
        }
        public string PPProgressText
        {
            get { return _PPProgressText; }
            set { SetProperty(ref _PPProgressText, value, () => PPProgressText); }
        }
        /// <summary>
        /// Turned on by ValidateAndImportProjectBatch and RunImportForBatchAsync, and turned off
        /// only in the batch finally block.
        /// </summary>
        public bool ShowProgress
        {
            get { return _showProgress; }
            set { SetProperty(ref _showProgress, value, () => ShowProgress); }
        }
        public double ProgressValue
        {
            get { return _progressValue; }
            set { SetProperty(ref _progressValue, value, () => ProgressValue); }
        }
        public double PPProgressValue
        {
            get { return _ppprogressValue; }
            set { SetProperty(ref _ppprogressValue, value, () => PPProgressValue); }
        }
        public double PPPrefValue
        {
            get { return _ppprefValue; }
            set { SetProperty(ref _ppprefValue, value, () => PPPrefValue); }
        }
        public double MaxProgressValue
        {
            get { return _maxProgressValue; }
            set { SetProperty(ref _maxProgressValue, value, () => MaxProgressValue); }
        }
        public double MaxPPProgressValue
        {
            get { return _maxPPProgressValue; }
            set { SetProperty(ref _maxPPProgressValue, value, () => MaxPPProgressValue); }
        }

        public ICommand CheckAllEditCommand { get; set; }
        public ICommand CheckAllImportCommand { get; set; }


        /// <summary>
        /// Rebuilds the table from the list file at MainModule.MainListItemPath. It returns true
        /// only when at least one line names an existing file whose name contains ".rpp". The bound
        /// collection is replaced with an empty one before the file is read, so the table is empty
        /// after a false return. Errors from reading the list file, such as a missing file, are not
        /// caught here and reach the caller. Lines that fail the checks are dropped, and one
        /// message covers all of them.
        /// </summary>
        internal bool SetUpTable()
        {
            log.Debug(".Set Up Table.");

            // convert file contents into item objects and add them to the observable collection which is the datasource to the dockpane list
            BatchImportProjectList = new ObservableCollection<BatchProjectItem>();

            // One project path per line, the same format that SaveProjectListSelect and the copy
            // and move methods write.
            string[] pplist = System.IO.File.ReadAllLines(MainModule.MainListItemPath);

            ObservableCollection<BatchProjectItem> list = new ObservableCollection<BatchProjectItem>();

            #region get main list
            if (pplist.Length >= 1)
            {
                ShowTable = true;

                bool invalid = false; // flag if any projects in the project list are not able to be validated and therefore wont be imported
                bool atleastOne_valid = false;
                // ==== for each project in the selecte list file
                foreach (string projectPath in pplist)
                {
                    // Each line is split into folder and file name and joined again with a
                    // backslash. The two parts are stored separately on the item, and every later
                    // method rebuilds the full path the same way before it compares or writes it.
                    string path = Path.GetDirectoryName(projectPath);
                    string file = Path.GetFileName(projectPath);
                    //verify the path
                    bool verified = true;
                    string combpath = path + "\\" + file;
                    log.Debug("checking the path to the rpp: " + combpath);
                    if (!File.Exists(combpath))
                    {
                        verified = false;
                    }
                    // This is a Contains test, not an extension test, so any file name with ".rpp"
                    // anywhere in it passes. Together with File.Exists it decides whether the row
                    // is kept.
                    if (!file.Contains(".rpp"))
                    {
                        verified = false;
                    }
                    log.Debug($"is valid: {verified}");
                    if (verified) // if file is found properly and fits the format
                    {
                        BatchProjectItem ppi = new BatchProjectItem();
                        ppi.ProjectFileName = file;
                        ppi.ProjectFilePath = path;
                        ppi.Selected = true; // default is true, then if project is not valid by program then select false after validation
                        list.Add(ppi);
                        atleastOne_valid = true;
                    }
                    else
                    {
                        invalid = true;
                    }
                }
                // Both counters start at the number of kept rows, because every kept row starts
                // selected. Example: a file with 4 lines of which 3 pass gives "3/3 projects
                // selected." and then the message about entries that could not be verified.
                _numTotalProjectsInList = list.Count;
                _numSelectedProjectsInList = list.Count;
                ProjectTotalText = $"{_numSelectedProjectsInList}/{_numTotalProjectsInList} projects selected.";
                // When no line passes, the summary text has already been set to 0/0, the enable
                // flags keep their previous values, and the method returns false.
                if (!atleastOne_valid)
                {
                    log.Warn("None of the project locations in the list could be verified. message response to 'Please check your *.rmpl file and make sure you have access to the specified projects.'");
                    MessageBox.Show("None of the project locations in the list could be verified. Please check your *.rmpl file and make sure you have permissions and can access the specified projects.");
                    return false;
                }
                if (invalid)
                {
                    MessageBox.Show("One or more project locations in the given list could not be verified and are therefore not included in the import list. Please check your *.rmpl file and make sure you have permissions and can access the given projects. ");
                }
            }
            else
            {
                log.Debug("No rpp files were found in rmpl");
                MessageBox.Show("No rpp files were found in the rmpl file.");
                ShowTable = false;
                return false;
            }
            #endregion

            #region add them to the table
            // Items move from the working list into the bound collection only after all checks are
            // done, so the table is filled in one pass.
            foreach (BatchProjectItem ppi in list)
            {
                BatchImportProjectList.Add(ppi);
            }

            // Enables validation, the list buttons and copy once a table is in place.
            if (BatchImportProjectList != null)
            {
                BindEnableBatchValidate = true;
                BindEnableButtonsForImport = true;
                BindCopyTo = true;
            }
            #endregion

            // Every kept row starts selected, so this sets the select-all checkbox to true.
            SetSelectAllCheckbox();
            log.Debug("_Set Up Table_done returning true");
            return true;
        }
        /// <summary>
        /// Recounts through NumOfSelectedProjects, which also stores the count in
        /// MainModule.TotalBatchProjects. It is skipped when no rows were loaded, which leaves
        /// ProjectTotalText unchanged.
        /// </summary>
        public void SetProjectTableSummaryText()
        {
            if (_numTotalProjectsInList > 0)
            {
                _numSelectedProjectsInList = NumOfSelectedProjects();
                ProjectTotalText = $"{_numSelectedProjectsInList}/{_numTotalProjectsInList} projects selected.";
            }
        }
        /// <summary>
        /// Flips each row's flag, then refreshes the summary text and the select-all state, since
        /// both are derived from the flags.
        /// </summary>
        public void InvertAllProjectsSelect()
        {
            foreach (BatchProjectItem bpi in BatchImportProjectList)
            {
                if (bpi.Selected)
                {
                    bpi.Selected = false;
                }
                else
                {
                    bpi.Selected = true;
                }
            }
            SetProjectTableSummaryText();
            SetSelectAllCheckbox();
        }
        /// <summary>
        /// The match is exact: folder, backslash and file name as stored on the item must equal an
        /// entry of editListProjNoKeep. Rows that are already unselected are left alone even when
        /// their path is listed.
        /// </summary>
        public void UnselectSpecificProjectsInList()
        {
            string projPath;
            foreach (BatchProjectItem bpi in BatchImportProjectList)
            {
                if (bpi.Selected)
                {
                    projPath = bpi.ProjectFilePath + "\\" + bpi.ProjectFileName;
                    if (editListProjNoKeep.Contains(projPath))
                    {
                        bpi.Selected = false;
                    }
                }
            }
            SetProjectTableSummaryText();
            SetSelectAllCheckbox();
        }
        /// <summary>
        /// Select-all is true only when no row is unselected, and that includes an empty table.
        /// Example: 5 rows with 1 unchecked gives false.
        /// </summary>
        public void SetSelectAllCheckbox()
        {
            int numUnselected = 0;
            foreach (BatchProjectItem bpi in BatchImportProjectList)
            {
                if (!bpi.Selected)
                {
                    numUnselected++;
                }
            }

            if (numUnselected == 0)
            {
                AllChecksSelected = true;
                return;
            }
            AllChecksSelected = false;
        }

        /// <summary>
        /// Writes the selected rows, one full path per line and in table order, to a file chosen in
        /// a save dialog that suggests the name "list" with the .rmpl extension. It returns without
        /// a dialog when nothing is selected and without writing when the dialog is cancelled. The
        /// file is created or overwritten, not appended to.
        /// </summary>
        public void SaveProjectListSelect()
        {
            #region get list of selected
            bool isAnySelected = false;
            foreach (BatchProjectItem bpi in BatchImportProjectList)
            {
                if (bpi.Selected)
                {
                    isAnySelected = true;
                    break;
                }
            }

            if (!isAnySelected)
            {
                MessageBox.Show("No projects are selected.");
                return;
            }
            #endregion

            // configure save file dialog box
            SaveFileDialog dlg1 = new SaveFileDialog();

            #region setup
            dlg1.FileName = "list";
            dlg1.DefaultExt = ".rmpl";
            dlg1.Title = "Type or select a filename to save to...";
            dlg1.Filter = "Rimap Project List (.rmpl)|*.rmpl";
            #endregion

            // show save file dialog box
            Nullable<bool> result = dlg1.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true goes on; false or null
            // skip writing.
            if (result == true)
            {
                //prepare to write to file
                string tempString;
                using (StreamWriter writer = new StreamWriter(dlg1.FileName))
                {
                    foreach (BatchProjectItem bpi in BatchImportProjectList)
                    {
                        if (bpi.Selected)
                        {
                            tempString = bpi.ProjectFilePath + "\\" + bpi.ProjectFileName;
                            #region write to file
                            writer.WriteLine(tempString);
                            #endregion
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Keeps the unselected rows, in their original order, in a new collection and assigns it,
        /// so the selected rows disappear from the table. With no selection it only shows a
        /// message.
        /// </summary>
        public void DeleteSelectedProjects() //this does not actually gets invoked from the file, only removes from the list given in the UI
        {
            #region get list of selected
            bool isAnySelected = false;
            foreach (BatchProjectItem bpi in BatchImportProjectList)
            {
                if (bpi.Selected)
                {
                    isAnySelected = true;
                    break;
                }
            }

            if (!isAnySelected)
            {
                MessageBox.Show("No projects are selected.");
                return;
            }
            #endregion

            //write a tempList of the ones that are not selected, so essentially they are kept
            ObservableCollection<BatchProjectItem> tempList = new ObservableCollection<BatchProjectItem>();

            // Rows are copied rather than removed from the bound collection, so the list being
            // enumerated is never changed inside the loop.
            foreach (BatchProjectItem bpi in BatchImportProjectList)
            {
                #region write temp list with all those that are NOT selected
                if (!bpi.Selected)
                {
                    tempList.Add(bpi);
                }
                #endregion
            }
            //set that tempList to be the BatchProjectPath
            #region do the assignment
            BatchImportProjectList = tempList;
            #endregion
        }
        /// <summary>
        /// Appends each selected path that is not already a line of the chosen target file. The
        /// target must already exist, and a target whose name equals EditTabFilePathName exactly is
        /// refused. Paths are compared with the existing lines by exact string equality. A message
        /// appears only when at least one selected path was already present.
        /// </summary>
        public void CopySelectedProjectsToOtherFile()
        {
            #region get list of selected
            bool isAnySelected = false;
            foreach (BatchProjectItem bpi in BatchImportProjectList)
            {
                if (bpi.Selected)
                {
                    isAnySelected = true;
                    break;
                }
            }

            if (!isAnySelected)
            {
                MessageBox.Show("No projects are selected.");
                return;
            }
            #endregion

            // configure save file dialog box
            SaveFileDialog dlg2 = new SaveFileDialog();

            #region setup
            dlg2.DefaultExt = ".rmpl";
            dlg2.Filter = "Rimap Project List (.rmpl)|*.rmpl";
            dlg2.Title = "Select a different file to copy these projects to...";
            // The overwrite prompt is off because the chosen file is appended to, not replaced.
            dlg2.OverwritePrompt = false;
            #endregion

            // show save file dialog box
            Nullable<bool> result = dlg2.ShowDialog();
            if (result == true)
            {
                #region checks if exists and open that file and read all projects
                string tempFileName = dlg2.FileName;
                if (!File.Exists(tempFileName))
                {
                    MessageBox.Show("The file does not exist, so nothing can be appended to it.");
                    return;
                }
                if (tempFileName == EditTabFilePathName) // just a second if statement probably isn't really needed
                {
                    MessageBox.Show("The selected file is the same as the file whose contents are currently listed.");
                    return;
                }
                // The existing lines are read before the writer opens the file, and new lines go
                // after them.
                string[] copyToProjects = System.IO.File.ReadAllLines(tempFileName);
                #endregion

                //prepare to write to file
                string tempString;
                bool anyAlreadyListed = false;
                bool appendedSome = false;

                // The second argument opens the writer in append mode, so the lines read above
                // stay in place.
                using (StreamWriter writer = new StreamWriter(dlg2.FileName, true))
                {
                    foreach (BatchProjectItem bpi in BatchImportProjectList)
                    {
                        if (bpi.Selected)
                        {
                            tempString = bpi.ProjectFilePath + "\\" + bpi.ProjectFileName;
                            if (copyToProjects.Contains(tempString))
                            {
                                anyAlreadyListed = true;
                                // already exists
                            }
                            else
                            {
                                #region write to file
                                writer.WriteLine(tempString);
                                appendedSome = true;
                                #endregion
                            }
                        }
                    }
                }

                // Example: 3 selected with 1 already in the file gives the "Some…" message, all 3
                // present gives the "All…" message, and none present shows no message.
                if (anyAlreadyListed)
                {
                    if (appendedSome)
                    {
                        MessageBox.Show("Some of the selected files already exist in the file. Duplicate file names were rejected.");
                    }
                    else
                    {
                        MessageBox.Show("All of the selected files already exist in the file. No new file names were added to the file.");
                    }
                }
            }
        }
        /// <summary>
        /// After a Yes/No confirmation, performs the same append as
        /// CopySelectedProjectsToOtherFile. It then drops the selected rows from the table and
        /// rewrites the file at EditTabFilePathName with the rows that remain. The removal does not
        /// depend on what was appended: even when every selected path was already in the target,
        /// those rows leave the table and the source file. EditTabFilePathName has to name the list
        /// file being shown, because that file is overwritten from the table.
        /// </summary>
        public void MoveSelectedProjectsToOtherFile()
        {
            // actually just copies to a target file, but then deletes from the CurrentTab selected ones
            #region get list of selected
            bool isAnySelected = false;
            foreach (BatchProjectItem bpi in BatchImportProjectList)
            {
                if (bpi.Selected)
                {
                    isAnySelected = true;
                    break;
                }
            }

            if (!isAnySelected)
            {
                MessageBox.Show("No projects are selected.");
                return;
            }
            #endregion
            // confirm that this is what they want to do
            if (MessageBox.Show("This will cause the selected projects to be removed from the list, and also from the file which is displayed above the list. The selected projects will be appended to the project file list which you select. Are you sure you want to do this?", "Move selected project names to another project list file", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }

            // configure save file dialog box
            SaveFileDialog dlg3 = new SaveFileDialog();

            #region setup

            dlg3.DefaultExt = ".rmpl";
            dlg3.Filter = "Rimap Project List (.rmpl)|*.rmpl";
            dlg3.Title = "Select file to copy these projects to...";
            dlg3.OverwritePrompt = false;
            #endregion

            // show save file dialog box
            Nullable<bool> result = dlg3.ShowDialog();
            if (result == true)
            {
                #region checks if exists and open that file and read all projects
                string tempFileName = dlg3.FileName;
                if (!File.Exists(tempFileName))
                {
                    MessageBox.Show("The file does not exist, so nothing can be appended to it.");
                    return;
                }
                if (tempFileName == EditTabFilePathName) // just a second if statement probably isn't really needed
                {
                    MessageBox.Show("The selected file is the same as the file whose contents are currently listed.");
                    return;
                }
                string[] copyToProjects = System.IO.File.ReadAllLines(tempFileName);
                #endregion

                //prepare to write to file
                string tempString;
                bool anyAlreadyListed = false;
                bool appendedSome = false;

                using (StreamWriter writer = new StreamWriter(dlg3.FileName, true))
                {
                    foreach (BatchProjectItem bpi in BatchImportProjectList)
                    {
                        if (bpi.Selected)
                        {
                            tempString = bpi.ProjectFilePath + "\\" + bpi.ProjectFileName;
                            if (copyToProjects.Contains(tempString))
                            {
                                anyAlreadyListed = true;
                                // already exists
                            }
                            else
                            {
                                #region write to file
                                writer.WriteLine(tempString);
                                appendedSome = true;
                                #endregion
                            }
                        }
                    }
                }

                #region messages stating what happened
                if (anyAlreadyListed)
                {
                    if (appendedSome)
                    {
                        MessageBox.Show("Some of the selected files already exist in the file. Duplicate file names were rejected.");
                    }
                    else
                    {
                        MessageBox.Show("All of the selected files already exist in the file. No new file names were added to the file.");
                    }
                }
                #endregion

                //now clear the selected and set what's left to be the own file's list
                #region do the assignment to clear selected

                //now "write" to the CurrentTab file (overwrite)
                ObservableCollection<BatchProjectItem> editTabList = new ObservableCollection<BatchProjectItem>();
                foreach (BatchProjectItem bpi in BatchImportProjectList)
                {
                    if (!bpi.Selected)
                    {
                        editTabList.Add(bpi);
                    }
                }
                // The collection is replaced before writing, so the loop below writes exactly the
                // rows that stay visible.
                BatchImportProjectList = editTabList;
                #endregion
                #region then write to file
                // Without the append flag the writer truncates the file. Rows dropped from the
                // table earlier, for example by DeleteSelectedProjects, therefore disappear from
                // the file at this point too.
                using (StreamWriter writer = new StreamWriter(EditTabFilePathName))
                {
                    foreach (BatchProjectItem bpi in BatchImportProjectList)
                    {
                        tempString = bpi.ProjectFilePath + "\\" + bpi.ProjectFileName;
                        writer.WriteLine(tempString);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Returns false if any selected project file no longer exists, showing one message for
        /// each missing file. An empty table returns true. When no row is selected but at least one
        /// row exists, every row is selected first, so an empty selection means the whole list.
        /// </summary>
        internal bool VerifyList()
        {
            log.Info("..Verify List..");
            bool isSelect = false;
            bool unselected = false;
            bool validated = true;
            foreach (BatchProjectItem bpiSel in BatchImportProjectList)
            {
                if (bpiSel.Selected)
                {
                    log.Info("Selected found");
                    isSelect = true;
                }
                else
                {
                    log.Info("unselected found");
                    unselected = true;
                }
            }
            // Example: with 4 rows and none checked, all 4 become checked and all 4 have their
            // files checked in the next loop.
            if (!isSelect && unselected)
            {
                foreach (BatchProjectItem bpiSel in BatchImportProjectList)
                {
                    bpiSel.Selected = true;
                }
            }
            foreach (BatchProjectItem bpi in BatchImportProjectList)
            {
                if (bpi.Selected)
                {
                    // verify project exists
                    if (!File.Exists(bpi.ProjectFilePath + "\\" + bpi.ProjectFileName))
                    {
                        // project does not exist (this was verified before, but the project might have been moved since)
                        validated = false;
                        log.Warn("Something went wrong. " + bpi.ProjectFileName + " could not be found in the specified location. Please check you have access to the file at the given location.");
                        MessageBox.Show("Something went wrong. " + bpi.ProjectFileName + " could not be found in the specified location. Please check you have access to the file at the given location.");
                    }
                }
            }
            log.Info("__Verify List__");
            SetProjectTableSummaryText();
            return validated;
        }
        /// <summary>
        /// Besides returning the count, it stores the count in MainModule.TotalBatchProjects, so
        /// every call also updates the shared total.
        /// </summary>
        internal int NumOfSelectedProjects()
        {
            int total = 0;
            foreach (BatchProjectItem bpi in BatchImportProjectList)
            {
                if (bpi.Selected)
                {
                    // project is selected. add to total count
                    total++;
                }
            }
            MainModule.TotalBatchProjects = total;
            return total;
        }
        /// <summary>
        /// Counts selected projects whose project name, read from the project file, already exists
        /// in the geodatabase at MainModule.GeodatabasePath, and records their file names in
        /// _alreadyExistProjectNames. Each project is loaded into MainModule's shared state in
        /// turn, so the last one stays loaded afterwards. It returns 0 when the geodatabase cannot
        /// be opened. A project whose file cannot be read or checked is logged at debug level and
        /// counted as not existing.
        /// </summary>
        internal async Task<int> DetermineProjectsAlreadyExist()
        {
            _alreadyExistProjectNames.Clear();

            var projectFolder = Project.Current.HomeFolderPath;

            Geodatabase gdbRiMAP = null;
            try
            {
                await QueuedTask.Run(() =>
                {
                    // A path ending in .sde is opened as a database connection file; anything else
                    // is opened as a file geodatabase path. The Uri needs an absolute path. A
                    // relative path, or a path shorter than four characters, throws inside the try
                    // and makes the method return 0.
                    if (MainModule.GeodatabasePath.Substring(MainModule.GeodatabasePath.Length - 4) == ".sde")
                    {
                        gdbRiMAP = new Geodatabase(
                        new DatabaseConnectionFile(new Uri(MainModule.GeodatabasePath, UriKind.Absolute)));
                    }
                    else
                    {
                        gdbRiMAP = new Geodatabase(
                        new FileGeodatabaseConnectionPath(new Uri(MainModule.GeodatabasePath, UriKind.Absolute)));
                    }
                });

            }
            catch (Exception ex) // if was not found
            {
                log.Debug("No gdb was found...");
                return 0;
            }

            int projectsAlreadyExist = 0;
            foreach (BatchProjectItem proj in BatchImportProjectList)
            {
                if (proj.Selected)
                {
                    try
                    {
                        // read the file
                        MainModule.ImportMode = "Batch";
                        MainModule.ClearLists();
                        proj.ProjectFilePath.Replace('\\', '\\');
                        // Assigning RppItemPath runs its setter, which also moves the pane's
                        // current folder to this project's folder.
                        RppItemPath = proj.ProjectFilePath + "\\" + proj.ProjectFileName;
                        // The version text from the file is split on dots, and its second part
                        // picks the reader: "1.4" gives 4 and PopulateProjectInfo4, while a second
                        // part of 5 or more uses PopulateProjectInfo5. Version text without a dot,
                        // or with a non-numeric second part, throws and lands in the catch below.
                        MainModule.MainRppItemPath = proj.ProjectFilePath + "\\" + proj.ProjectFileName;
                        // choose populate method based on version # given in the *.rpp file
                        if (int.Parse(Regex.Split(MainModule.GetRppVersions(RppItemPath), @"\.")[1]) < 5)
                        {
                            await MainModule.PopulateProjectInfo4(RppItemPath);
                        }
                        else
                        {
                            await MainModule.PopulateProjectInfo5(RppItemPath);
                        }
                        //PROJECT NAME
                        if (MainModule.ListOfProjectInfo.Count > 0)
                        {
                            // there is atleast one project .scanposes.rdbx file
                            bool projectExists = Task.Run(async () => { return await GeodataLibrary.ProjectExists(gdbRiMAP, MainModule.ListOfProjectInfo[0].ProjectName); }).Result;
                            // The check uses the project name read from the file's contents, but
                            // the recorded entry is the file name, which is what the report
                            // writers compare against.
                            if (projectExists)
                            {
                                projectsAlreadyExist++;
                                _alreadyExistProjectNames.Add(proj.ProjectFileName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Debug("error analyzing if projects exist..." + ex);
                    }
                }
            }
            SetProjectTableSummaryText();
            return projectsAlreadyExist;
        }
        /// <summary>
        /// Repeats the existence check of DetermineProjectsAlreadyExist, but collects full paths
        /// into editListProjNoKeep and then unselects those rows. It returns 0 when the geodatabase
        /// cannot be opened, leaving the selection and the previous contents of editListProjNoKeep
        /// untouched, and 1 otherwise. Here the RppItemPath assignment sits outside the try, and
        /// read failures are logged as errors.
        /// </summary>
        internal async Task<int> UnselectProjectsWhichAlreadyExist()
        {
            var projectFolder = Project.Current.HomeFolderPath;

            Geodatabase gdbRiMAP = null;
            try
            {
                await QueuedTask.Run(() =>
                {
                    if (MainModule.GeodatabasePath.Substring(MainModule.GeodatabasePath.Length - 4) == ".sde")
                    {
                        gdbRiMAP = new Geodatabase(
                        new DatabaseConnectionFile(new Uri(MainModule.GeodatabasePath, UriKind.Absolute)));
                    }
                    else
                    {
                        gdbRiMAP = new Geodatabase(
                        new FileGeodatabaseConnectionPath(new Uri(MainModule.GeodatabasePath, UriKind.Absolute)));
                    }
                });

            }
            catch (Exception ex) // if was not found
            {
                return 0;
            }
            // Cleared only after the geodatabase has opened, so the unselect step acts only on the
            // matches found in this call.
            editListProjNoKeep.Clear();

            foreach (BatchProjectItem proj in BatchImportProjectList)
            {
                if (proj.Selected)
                {
                    // read the file
                    MainModule.ImportMode = "Batch";
                    MainModule.ClearLists();
                    proj.ProjectFilePath.Replace('\\', '\\');
                    RppItemPath = proj.ProjectFilePath + "\\" + proj.ProjectFileName;
                    MainModule.MainRppItemPath = proj.ProjectFilePath + "\\" + proj.ProjectFileName;
                    // choose populate method based on version # given in the *.rpp file
                    try
                    {
                        if (int.Parse(Regex.Split(MainModule.GetRppVersions(RppItemPath), @"\.")[1]) < 5)
                        {
                            await MainModule.PopulateProjectInfo4(RppItemPath);
                        }
                        else
                        {
                            await MainModule.PopulateProjectInfo5(RppItemPath);
                        }
                        //PROJECT NAME
                        if (MainModule.ListOfProjectInfo.Count > 0)
                        {
                            // there is atleast one project .scanposes.rdbx file
                            bool projectExists = Task.Run(async () => { return await GeodataLibrary.ProjectExists(gdbRiMAP, MainModule.ListOfProjectInfo[0].ProjectName); }).Result;
                            if (projectExists)
                            {
                                editListProjNoKeep.Add(proj.ProjectFilePath + "\\" + proj.ProjectFileName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("ERROR caught in UnselectProjectsWhichAlreadyExist: " + ex);
                    }
                }
            }

            // UnselectSpecificProjectsInList refreshes the summary and the checkbox itself. When
            // nothing matched, the summary is refreshed below.
            if (editListProjNoKeep.Count > 0)
            {
                UnselectSpecificProjectsInList();
            }
            SetProjectTableSummaryText();
            return 1;
        }
        /// <summary>
        /// Asks the user what to do about projects that already exist and returns 1 to go on, 0 to
        /// stop. projTotal is the selected count the caller took before the check. When every
        /// selected project exists, a Yes/No dialog decides, worded for one project or several.
        /// Otherwise a three-button dialog offers to unselect the existing ones, keep them to be
        /// overwritten, or cancel. Example: 2 existing of 5 selected gives the three-button dialog,
        /// and choosing Remove unselects those 2 and returns 1.
        /// </summary>
        internal int HandleProjectsAlreadyExist(int projAlreadyExist, int projTotal)
        {

            if (projAlreadyExist == projTotal)
            {
                // ALL of the selected projects already exist. confirm to overwrite all of them or not
                if (projTotal == 1)
                {
                    MessageBoxResult result = MessageBox.Show("The selected project already exists in this workspace. Do you want to continue and overwrite it?", "Project Already Exists", MessageBoxButton.YesNo);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            // user wants to overwrite even though all of the selected projects already exist
                            return 1;

                        case MessageBoxResult.No:
                            // user does not want to overwrite since all of the selected projects already exist
                            return 0;
                    }
                }
                else
                {
                    MessageBoxResult result = MessageBox.Show("All of the selected projects already exist in this workspace. Do you want to continue and overwrite them?", "Projects Already Exist", MessageBoxButton.YesNo);
                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            // user wants to overwrite even though all of the selected projects already exist
                            return 1;

                        case MessageBoxResult.No:
                            // user does not want to overwrite since all of the selected projects already exist
                            return 0;
                    }
                }
            }
            else
            {
                // not all of the selected projects already exist. confirm to take them off the list or not. and then remaining ones are overwritten
                MessageBoxManager.Cancel = "Cancel";
                // The captions are set and registered only around this one dialog. The result
                // values are still Yes, No and Cancel, so Yes stands for the button labelled
                // Remove and No for the one labelled Include.
                MessageBoxManager.Yes = "Remove";
                MessageBoxManager.No = "Include";
                MessageBoxManager.Register();
                MessageBoxResult result = MessageBox.Show("Some (but not all) of the selected projects already exist in this workspace. Do you want to remove these existing projects from the list?", "Projects Already Exist", MessageBoxButton.YesNoCancel);
                MessageBoxManager.Unregister();

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        //remove ALL of those existing projects from the import list
                        _ = Task.Run(async () => { return await UnselectProjectsWhichAlreadyExist(); }).Result;
                        // The unselect step has finished before this return, so the caller goes on
                        // with the reduced selection.
                        return 1;

                    case MessageBoxResult.No:
                        // all projects will be overwritten
                        return 1;

                    case MessageBoxResult.Cancel:
                        // do not proceed with the payload
                        return 0;
                }
            }
            // Reached when a Yes/No dialog returns something other than Yes or No, which is
            // treated as stop.
            return 0;
        }
        /// <summary>
        /// Returns true when two or more selected rows share a file name, and then leaves only the
        /// first row of each such name, in list order, selected. Example: a.rpp selected in two
        /// folders plus b.rpp selected gives 2 distinct names for 3 rows, so the second a.rpp is
        /// unselected. Rows in different folders count as duplicates when their file names match.
        /// </summary>
        internal async Task<bool> DetermineProjectDupeNamesExist()
        {

            bool dupesexist = false;

            ObservableCollection<BatchProjectItem> selectedProj = new ObservableCollection<BatchProjectItem>();
            foreach (BatchProjectItem proj in BatchImportProjectList)
            {
                if (proj.Selected)
                {
                    // add to a test list
                    selectedProj.Add(proj);
                }
            }

            // A HashSet with the default string comparer, so names that differ only in letter case
            // count as different.
            HashSet<string> distinctProjNames = new HashSet<string>(selectedProj.Select(p => p.ProjectFileName));

            if (distinctProjNames.Count < selectedProj.Count)
            {
                dupesexist = true;
                //clean up the dupes and make sure their selected property is not set in the source list
                int count;
                foreach (string projName in distinctProjNames)
                {
                    count = 0;
                    foreach (BatchProjectItem projFromCompleteList in BatchImportProjectList)
                    {
                        if (projFromCompleteList.ProjectFileName == projName)
                        {
                            count++;
                            // The second and later rows with this name are unselected, and the
                            // first keeps its current state.
                            if (count > 1)
                            {
                                projFromCompleteList.Selected = false;
                            }
                        }
                    }
                }
            }
            return dupesexist;
        }

        /// <summary>
        /// Validates each selected project in turn and returns a status code. It returns 0 when a
        /// selected file has gone missing and 4 when the user declined to continue over existing
        /// projects. Otherwise it returns 2 when all projects are valid, 5 when all can be imported
        /// but some have warnings, 3 when none are valid, and 1 when only some are. Before the
        /// per-project loop it handles existing projects, which may unselect some rows, and it
        /// unselects duplicate names. Each project gets group-start, title, summary and group-end
        /// entries in MainModule.BatchErrorList for the report writer.
        /// </summary>
        internal async Task<int> ValidateProjectBatch()
        {
            log.Info(".Validate Project Batch.");
            #region VALIDATING

            // set up for validation or log

            List<string> BatchValidProjectNames = new List<string>();
            List<string> BatchIssuesProjectNames = new List<string>();
            List<string> BatchInvalidProjectNames = new List<string>();
            MainModule.BatchErrorList.Clear();
            MainModule.lastStatement = "";
            MainModule.batchProcessPhase = "Validate";
            BindCopyTo = false;

            int thisBatchIsValid = 1; // 1=false, 2=true, 3=false, 4=need overwrite, 5= true with issues

            int validityIssues = 0;

            // VerifyList may also select every row when none was selected, so the counts below
            // include those rows.
            if (!VerifyList())
            {
                BindCopyTo = true;
                return 0;
            }
            int projExists = 0;
            // Taken before existing or duplicate projects can be unselected, so it can be higher
            // than the number actually validated. It is also the number shown in the log headings
            // and in the partial-failure message.
            int totalCountInt = NumOfSelectedProjects();
            string totalCount = NumOfSelectedProjects().ToString();

            // The existence check runs only when a geodatabase is found at the workspace folder
            // combined with the selected database name. Otherwise projExists stays 0 and no
            // overwrite question is asked.
            string gdbPath = System.IO.Path.Combine(MainModule.WorkspaceFolder, MainModule.SelectedDatabaseName);
            Task<bool> checkgdbExistence = GeodataLibrary.GDBExistsAsync(gdbPath);
            await checkgdbExistence;
            if (checkgdbExistence.Result)
            {
                // gdb was found...now check if project exists
                log.Debug("gdb was found...now checking if project exists...");
                Task<int> projAlreadyExist = DetermineProjectsAlreadyExist();
                await projAlreadyExist;
                projExists = projAlreadyExist.Result;
                log.Debug(" and it is..." + projExists);
            }
            if (projExists > 0)
            {
                // A 0 from the dialog re-enables the buttons and stops before any project file is
                // read.
                if (HandleProjectsAlreadyExist(projExists, totalCountInt) == 0)
                {
                    EnableForProcessing();
                    return 4; // user clicked no to overwrite
                }
            }

            //confirm that there aren't dupe names in the import list
            log.Debug("checking for duplicate rpp names...");
            Task<bool> projDupeNamesExist = DetermineProjectDupeNamesExist();
            await projDupeNamesExist;
            // Duplicate rows are already unselected at this point, and refreshing the checkbox
            // shows that.
            if (projDupeNamesExist.Result)
            {
                MessageBox.Show("Duplicate project names exist in the selected list of projects. RiMAP will only import the first project with the same name.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                SetSelectAllCheckbox();
            }

            log.Info("Starting Batch Validation of " + totalCount + " Welnenex RPP files.");
            MainModule.LogToBatch("Normal", "=============================================================");
            MainModule.LogToBatch("Normal", "Starting Batch Validation of " + totalCount + " Welnenex RPP files.");

            // Cleared here and filled with the full paths of projects that fail validation.
            editListProjNoKeep.Clear();
            foreach (BatchProjectItem bpi in BatchImportProjectList)
            {
                if (bpi.Selected)
                {
                    bpi.ProjectFilePath.Replace('\\', '\\');
                    MainModule.ImportMode = "Batch";
                    // The setter also writes MainModule.MainRppItemPath, so the group-start and
                    // title entries below carry this project's path. The file name passed as the
                    // statement is what the report writer matches against the name lists.
                    RppItemPath = bpi.ProjectFilePath + "\\" + bpi.ProjectFileName;
                    log.Info("---------------------------------------------------------------------------------------");
                    MainModule.AddToBatchErrorList("Validate", MainModule.MainRppItemPath, bpi.ProjectFileName, "", "project group start");
                    MainModule.AddToBatchErrorList("Validate", MainModule.MainRppItemPath, bpi.ProjectFileName, "", "title");
                    log.Info("Validating Project: " + RppItemPath);

                    MainModule.MainRppItemPath = bpi.ProjectFilePath + "\\" + bpi.ProjectFileName;

                    MainModule.LogToBatch("Normal", "=============================================================");
                    MainModule.LogToBatch("Normal", "Validating project: " + RppItemPath);

                    // PopulateLists runs inside QueuedTask.Run. An exception from it is only
                    // logged, and the outcome is then judged from MainModule._populateProblem and
                    // the warning and error flags as they stand afterwards.
                    MainModule.ClearLists();
                    //first validate the specified list of rpp projects
                    await QueuedTask.Run(() =>
                    {
                        try
                        {
                            MainModule.PopulateLists();
                        }
                        catch
                        {
                            log.Info("error with populateProblem from importBatch");
                        }
                    });

                    // The outcome follows the flags. No problem text and both flags at zero means
                    // valid. A zero error flag with the warning flag set goes to the issues list.
                    // Any error flag makes the project invalid and adds its path to
                    // editListProjNoKeep. A project with problem text but both flags at zero lands
                    // in none of the three lists.
                    if ((String.IsNullOrEmpty(MainModule._populateProblem)) && MainModule._warningflag == 0 && MainModule._errorflag == 0)
                    {
                        log.Info("    No problems were detected for this .rpp project. This project can be imported.");
                        MainModule.AddToBatchErrorList("Validate", MainModule.MainRppItemPath, "No problems were detected for this project. This project can be imported.", MainModule._populateProblem, "summary");
                        BatchValidProjectNames.Add(bpi.ProjectFileName);
                    }
                    else if (MainModule._errorflag == 0)
                    {
                        if (MainModule._warningflag != 0)
                        {
                            MainModule.AddToBatchErrorList("Validate", MainModule.MainRppItemPath, "Some irregularities were detected with this project, but it can still be imported.", MainModule._populateProblem, "summary");
                            BatchIssuesProjectNames.Add(bpi.ProjectFileName);
                        }
                    }
                    else
                    {
                        MainModule.AddToBatchErrorList("Validate", MainModule.MainRppItemPath, "Problems were detected with this project, it cannot be imported.", MainModule._populateProblem, "summary");
                        validityIssues++;
                        editListProjNoKeep.Add(bpi.ProjectFilePath + "\\" + bpi.ProjectFileName);
                        BatchInvalidProjectNames.Add(bpi.ProjectFileName);
                    }
                    // Every project group ends with this entry. The report writers have no case
                    // for this entry type, so it adds nothing to the report.
                    MainModule.AddToBatchErrorList("Validate", MainModule.MainRppItemPath, "", MainModule._populateProblem, "project group end");
                }
            }
            MainModule.LogToBatch("Normal", "=============================================================");
            MainModule.LogToBatch("Normal", "");
            log.Info("---------------------------------------------------------------------------------------");

            // determine thisBatchIsValid and give message
            if (validityIssues==0)
            {
                //batch is totally valid
                MessageBox.Show("All selected projects in the batch are valid.");
                log.Info("All selected projects in the batch are valid.");
                // Example: 4 selected with none invalid and 1 with warnings gives 5. With no
                // warnings it gives 2.
                if (BatchIssuesProjectNames.Count > 0)
                {
                    thisBatchIsValid = 5;
                }
                else
                {
                    thisBatchIsValid = 2; // activate the run button to import if all projects in the selected list are valid
                }
                BatchLogAvailable = true;
            }
            else if (validityIssues==NumOfSelectedProjects())
            {
                // Reached when the invalid count equals a fresh selected count, which may be lower
                // than totalCount if rows were unselected earlier. Example: 3 selected and 3
                // invalid gives 3.
                MessageBox.Show("None of the projects in the batch are valid. Please review the batch validation report.");
                log.Info("None of the projects in the batch are valid.");
                thisBatchIsValid = 3;
            }
            else
            {
                // Example: 5 selected with 2 invalid shows "2 of 5 projects in the batch are NOT
                // valid".
                MessageBox.Show(validityIssues + " of " + totalCount + " projects in the batch are NOT valid. These projects will be unselected from the list. Please review the batch validation report.");
                log.Info(validityIssues + " of " + totalCount + " projects in the batch are NOT valid. These projects have been unselected from the list.");
                thisBatchIsValid = 1; // continue "import" process - which actually just tells it the specifics of the validation failures
            }
            // The XAML report is built inside QueuedTask.Run. The text summary goes to the batch
            // log after it.
            await QueuedTask.Run(() =>
            {
                WriteBatchValidateReport(BatchValidProjectNames, BatchIssuesProjectNames, BatchInvalidProjectNames);
            });
            WriteBatchValidateSummary(BatchValidProjectNames, BatchIssuesProjectNames, BatchInvalidProjectNames);

            #endregion

            // The buttons are re-enabled on every path that reaches the end. The early 0 return
            // restores only BindCopyTo, and the early 4 return calls this method itself.
            EnableForProcessing();
            log.Info("_Validate Project Batch_done");
            return thisBatchIsValid;
        }

        /// <summary>
        /// Imports each selected project in list order and reports the results. Because it is async
        /// void, control returns to the caller at the first await and the caller cannot wait for it
        /// to finish. The buttons are disabled first and re-enabled in the finally block. A project
        /// whose file name was already imported successfully in this run is skipped and counted as
        /// a failure. Any other selected project is loaded with PopulateLists and handed to
        /// RunImportForBatchAsync. The finally block writes the log summary and the report file,
        /// opens a map, and shows a result message and the report window.
        /// </summary>
        internal async void ValidateAndImportProjectBatch()
        {
            #region set up for this batch
            log.Info(".Import Project Batch.");
            DisableForProcessing();
            MainModule.BatchErrorList.Clear();
            MainModule.BatchProjOverwritesList.Clear();
            MainModule.lastStatement = "";
            MainModule.batchProcessPhase = "Import";

            List<string> BatchGoodProjectNames = new List<string>();
            List<string> BatchBadProjectNames = new List<string>();
            List<string> BatchDupeNameProjectNames = new List<string>();

            BindCopyTo = false;

            CancelableProgressorSource cps;

            Action<CancelableProgressor> cancelableProgressorAction = null;

            // The progressor source is built with a null action. Its Max is the full row count,
            // including unselected rows, and it advances once for each selected project.
            cps = new CancelableProgressorSource(cancelableProgressorAction);

            cps.Max = (uint)BatchImportProjectList.Count;
            cps.Status = "Importing";
            cps.Message = "Importing...";
            cps.Value += 1;

            var prog = cps.Progressor;

            int batchProjNumber = 0;
            List<string> projNamesImported = new List<string>();
            int failuresCount = 0;

            // The batch-wide bar runs from 0 to the selected count. PPPrefValue rises by one as
            // each selected project starts, and CancelableProgressorAction adds the fraction of
            // the current import to it.
            MaxPPProgressValue = NumOfSelectedProjects();

            PPProgressValue = 0;
            PPPrefValue = 0;

            string total = MaxPPProgressValue.ToString();

            #endregion

            log.Info("");
            log.Info("---------------------------------------------------------------------------------------");
            log.Info("Starting Batch Import of " + total + " Welnenex RPP files.");
            MainModule.LogToBatch("Normal", "");
            MainModule.LogToBatch("Normal", "=============================================================");
            MainModule.LogToBatch("Normal", "Starting Batch Import of " + total + " Welnenex RPP files.");

            try
            {
                try
                {
                    ShowProgress = true;

                    #region loop to import each in the batch

                    foreach (BatchProjectItem bpi in BatchImportProjectList)
                    {
                        #region is it selected? start the import
                        if (bpi.Selected)
                        {
                            #region is project duplicated and already imported in this batch? if yes, then skip it
                            // projNamesImported holds only names that imported successfully, so a
                            // same-named project that follows a failed one is still attempted.
                            if (projNamesImported.Contains(bpi.ProjectFileName))
                            {
                                // A skipped duplicate still advances PPPrefValue, so the batch bar
                                // and the "project n of total" count stay in line with the
                                // selected rows.
                                failuresCount++;
                                PPPrefValue += 1;
                                MainModule.logBatch.Info("=============================================================");
                                MainModule.logBatch.Info("Importing project: " + bpi.ProjectFileName);
                                MainModule.logBatch.Info("    IMPORT RESULT: ");
                                MainModule.logBatch.Info("    Project was not imported because another project with the same name has already been imported in this batch.");
                                BatchDupeNameProjectNames.Add(bpi.ProjectFileName);
                            }
                            #endregion
                            #region otherwise, project is new, so go ahead and import it
                            else
                            {
                                bpi.ProjectFilePath.Replace('\\', '\\');
                                log.Info("---------------------------------------------------------------------------------------");

                                // batchProjNumber counts successes so far, so while the first
                                // project imports the message reads 0 of the total.
                                cps.Message = "Importing batch project: " + batchProjNumber + " of " + total + "...";
                                UpdatePPStatus = "Importing project: " + bpi.ProjectFileName;

                                // PPPrefValue becomes the 1-based index of this project among
                                // those started. Example: the third selected project shows
                                // "...project 3 of 5..." when 5 are selected.
                                PPPrefValue += 1;
                                PPProgressText = "...project " + PPPrefValue + " of " + total + "..."; //clear eveytime, at the start of each in batch

                                MainModule.ImportMode = "Batch";
                                RppItemPath = bpi.ProjectFilePath + "\\" + bpi.ProjectFileName;
                                MainModule.MainRppItemPath = bpi.ProjectFilePath + "\\" + bpi.ProjectFileName;
                                log.Info("Importing project: " + RppItemPath);
                                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, bpi.ProjectFileName, "", "project group start");
                                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, bpi.ProjectFileName, "", "title");

                                MainModule.ClearLists();

                                #region do the import,, mostly copied from main module's main import module function

                                MainModule.logBatch.Info("=============================================================");
                                MainModule.logBatch.Info("Importing project: " + bpi.ProjectFileName);

                                // PopulateLists has no per-project guard here. An exception from
                                // it or from the import leaves the foreach, skips the remaining
                                // projects and lands in the catch below, which counts them as not
                                // imported; the finally block still runs.
                                await QueuedTask.Run(() =>
                                {
                                    MainModule.PopulateLists();
                                });

                                // Assigned again after PopulateLists, right before the import
                                // reads the shared path.
                                MainModule.MainRppItemPath = bpi.ProjectFilePath + "\\" + bpi.ProjectFileName;

                                Task<bool> importerRes = RunImportForBatchAsync();
                                await importerRes;
                                // A false result counts as a failure, and the loop goes on with
                                // the next project.
                                if (importerRes.Result)
                                {
                                    batchProjNumber++;
                                    projNamesImported.Add(bpi.ProjectFileName);
                                    BatchGoodProjectNames.Add(bpi.ProjectFileName);
                                }
                                else
                                {
                                    failuresCount++;
                                    BatchBadProjectNames.Add(bpi.ProjectFileName);
                                }
                                MainModule.AddToBatchErrorList("Import", MainModule.MainRppItemPath, bpi.ProjectFileName, "", "project group end");
                                #endregion
                            }
                            // Advanced for every selected project, skipped duplicates included.
                            cps.Value += 1;
                            #endregion
                        }
                        #endregion
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    log.Error("An error was caught while processing the Batch: " + ex);
                    // Every selected project not imported so far counts as not imported.
                    failuresCount = (int)MaxPPProgressValue - batchProjNumber;
                }
            }
            finally
            {
                // This runs even after an exception in the loop, so partial results are written.
                // The report file replaces the one left by the last validation.
                WriteBatchImportSummary(BatchGoodProjectNames, BatchBadProjectNames, BatchDupeNameProjectNames);
                WriteBatchImportReport(BatchGoodProjectNames, BatchBadProjectNames, BatchDupeNameProjectNames);

                #region back on UI thread, report the results
                await ProLibrary.OpenMapAndFL("After Import"); //for now just going to open a map and the FL that way
                ShowProgress = false;
                BatchLogAvailable = true;

                // failuresCount covers failed imports, duplicate-name skips and the projects an
                // error left unimported, while batchProjNumber counts successes only. Example: 5
                // selected, 3 imported, 1 failed and 1 skipped gives "3 projects in the batch have
                // been imported successfully. 2 projects were not imported."
                if (failuresCount > 0)
                {
                    string importedText = "";
                    switch (batchProjNumber)
                    {
                        case 0:
                            importedText = "No projects in the batch were imported successfully. ";
                            break;
                        case 1:
                            importedText = "1 project in the batch has been imported successfully. ";
                            break;
                        default:
                            importedText = batchProjNumber + " projects in the batch have been imported successfully. ";
                            break;
                    }
                    string notImportedText = "";
                    if (failuresCount == 1)
                    {
                        notImportedText = "1 project in the batch was not imported. ";
                    }
                    else
                    {
                        notImportedText = failuresCount + " projects were not imported.";
                    }
                    MessageBox.Show(importedText + notImportedText);
                }
                else if (batchProjNumber == 1)
                {
                    // Reached with no failures. A batchProjNumber of 1 gives the singular wording;
                    // any other count, including 0 when nothing was selected, gives the plural
                    // wording.
                    MessageBox.Show("The " + batchProjNumber + " project in the batch has been imported successfully.");
                }
                else
                {
                    MessageBox.Show("All " + batchProjNumber + " projects in the batch have been imported successfully.");
                }

                log.Info("---------------------------------------------------------------------------------------");
                log.Info("Completed Batch Import of " + total + " selected Welnenex RPP files.");
                log.Info("---------------------------------------------------------------------------------------");

                // Does nothing if a report window is already open.
                DisplayThisBatchReport();

                #endregion

                ArcGIS.Desktop.Framework.FrameworkApplication.DockPaneManager.Find("esri_core_contentsDockPane").Activate();

                // Reset so that the shared total does not carry over into the next run.
                MainModule.TotalBatchProjects = 0;
                EnableForProcessing();

                log.Info("_Import Project Batch_done");
            }
        }

        #region batch log files stuff
        /// <summary>
        /// Writes the validation outcome as plain lines to MainModule.logBatch, in sections for
        /// valid, with-issues, about-to-be-overwritten and invalid projects; each section appears
        /// only when it has entries. A project counts as about to be overwritten when it is valid
        /// or has issues and its file name is in _alreadyExistProjectNames. That list is refreshed
        /// only when ValidateProjectBatch found the geodatabase; otherwise it still holds the names
        /// from the last check.
        /// </summary>
        internal void WriteBatchValidateSummary(List<string> good, List<string> issues, List<string> bad)
        {
            List<string> aboutToOverwrite = new List<string>();

            MainModule.logBatch.Info("");
            MainModule.logBatch.Info("=============================================================");
            MainModule.logBatch.Info("===================== VALIDATE SUMMARY ======================");
            MainModule.logBatch.Info("");


            if (good.Count > 0)
            {
                MainModule.logBatch.Info("The following " + good.Count + " projects are valid and can be imported:");
                foreach (string project in good)
                {
                    MainModule.logBatch.Info("    " + project);
                    // Invalid projects are never listed as about to be overwritten, because only
                    // the good and issues lists are checked.
                    if (_alreadyExistProjectNames.Contains(project))
                    {
                        aboutToOverwrite.Add(project);
                    }
                }

                MainModule.logBatch.Info("");
            }
            if (issues.Count > 0)
            {
                MainModule.logBatch.Info("The following " + issues.Count + " projects have issues but can still be imported:");
                foreach (string project in issues)
                {
                    MainModule.logBatch.Info("    " + project);
                    if (_alreadyExistProjectNames.Contains(project))
                    {
                        aboutToOverwrite.Add(project);
                    }
                }

                MainModule.logBatch.Info("");
            }
            if(aboutToOverwrite.Count > 0)
            {
                MainModule.logBatch.Info("The following " + aboutToOverwrite.Count + " projects already exist in this workspace and will be overwritten:");
                foreach (string project in aboutToOverwrite)
                {
                    MainModule.logBatch.Info("    " + project);
                }

                MainModule.logBatch.Info("");
            }

            if (bad.Count > 0)
            {
                MainModule.logBatch.Info("The following " + bad.Count + " projects are invalid and cannot be imported:");
                foreach (string project in bad)
                {
                    MainModule.logBatch.Info("    " + project);
                }
                MainModule.logBatch.Info("");
            }

            MainModule.logBatch.Info("More details are provided above in the report for each project.");
            MainModule.logBatch.Info("=============================================================");
        }
        /// <summary>
        /// Builds the same sections as the text summary, as a FlowDocument, and then adds
        /// per-project detail sections for invalid projects and projects with issues, taken from
        /// MainModule.BatchErrorList. Valid projects get no detail section. The document is saved
        /// as XAML to a fixed report file under the local application data folder, replacing any
        /// earlier report.
        /// </summary>
        internal void WriteBatchValidateReport(List<string> good, List<string> issues, List<string> bad)
        {
            //GENERAL FORMATTING
            System.Windows.Media.FontFamily font_family = new System.Windows.Media.FontFamily("Verdana");
            FlowDocument fd = new FlowDocument();
            fd.PagePadding = new Thickness(0, 0, 0, 0); //reduce page margins
            List<string> aboutToOverwriteProjectNames = new List<string>();

            //.     title     .
            Paragraph baseHead = new Paragraph();
            baseHead.Inlines.Add(new Bold(new Run("Batch Validate Summary Report (" + DateTime.Now + ")")));
            baseHead.FontSize = 20;
            SolidColorBrush br = new SolidColorBrush();
            br.Color = Color.FromArgb(255, 255, 140, 26);
            baseHead.Foreground = br;
            baseHead.FontFamily = font_family;
            baseHead.Padding = new Thickness(10, 10, 0, 0);
            fd.Blocks.Add(baseHead);

            if (good.Count > 0)
            {
                // add good paragraph to document
                Paragraph goodHead = new Paragraph();
                goodHead.Inlines.Add(new Bold(new Run("The following " + good.Count + " projects are valid and can be imported:")));
                goodHead.FontFamily = font_family;
                goodHead.Foreground = br;
                goodHead.Padding = new Thickness(10, 10, 0, 0);
                fd.Blocks.Add(goodHead);

                //add good list, to the document
                List goodList = new List();
                List<Paragraph> subGoodList = new List<Paragraph>();
                foreach (string project in good)
                {
                    subGoodList.Add(new Paragraph(new Run(project)));
                    // Each Paragraph becomes the only block of one ListItem. The helper list just
                    // keeps hold of the paragraph created last.
                    goodList.ListItems.Add(new ListItem(subGoodList[subGoodList.Count - 1]));
                    goodList.FontFamily = font_family;

                    if(_alreadyExistProjectNames.Contains(project))
                    {
                        aboutToOverwriteProjectNames.Add(project);
                    }
                }
                goodList.Padding = new Thickness(40, 0, 0, 0);
                fd.Blocks.Add(goodList);
            }

            if (issues.Count > 0)
            {
                // add issues paragraph to document
                Paragraph issuesHead = new Paragraph();
                issuesHead.Inlines.Add(new Bold(new Run("The following " + issues.Count + " projects have issues but can still be imported:")));
                issuesHead.FontFamily = font_family;
                issuesHead.Foreground = br;
                issuesHead.Padding = new Thickness(10, 10, 0, 0);
                fd.Blocks.Add(issuesHead);

                //add issues list, to the document
                List issuesList = new List();
                List<Paragraph> subissuesList = new List<Paragraph>();
                foreach (string project in issues)
                {
                    subissuesList.Add(new Paragraph(new Run(project)));
                    subissuesList[subissuesList.Count - 1].Padding = new Thickness(0, 2, 0, 0);
                    issuesList.ListItems.Add(new ListItem(subissuesList[subissuesList.Count - 1]));
                    issuesList.FontFamily = font_family;

                    if (_alreadyExistProjectNames.Contains(project))
                    {
                        aboutToOverwriteProjectNames.Add(project);
                    }
                }
                issuesList.Padding = new Thickness(40, 0, 0, 0);
                fd.Blocks.Add(issuesList);
            }

            if (aboutToOverwriteProjectNames.Count > 0)
            {
                // add existing projects paragraph to document
                Paragraph existingHead = new Paragraph();
                existingHead.Inlines.Add(new Bold(new Run("The following " + aboutToOverwriteProjectNames.Count + " projects already exist in this workspace and will be overwritten:")));
                existingHead.FontFamily = font_family;
                existingHead.Foreground = br;
                existingHead.Padding = new Thickness(10, 10, 0, 0);
                fd.Blocks.Add(existingHead);

                //add exsiting list, to the document
                List existingList = new List();
                List<Paragraph> subexistingList = new List<Paragraph>();
                foreach (string project in aboutToOverwriteProjectNames)
                {
                    subexistingList.Add(new Paragraph(new Run(project)));
                    subexistingList[subexistingList.Count - 1].FontFamily = font_family;
                    subexistingList[subexistingList.Count - 1].Padding = new Thickness(0, 2, 0, 0);
                    existingList.ListItems.Add(new ListItem(subexistingList[subexistingList.Count - 1]));
                }
                existingList.Padding = new Thickness(40, 0, 0, 0);
                fd.Blocks.Add(existingList);
            }

            if (bad.Count > 0)
            {
                // add bad paragraph to document
                Paragraph badHead = new Paragraph();
                badHead.Inlines.Add(new Bold(new Run("The following " + bad.Count + " projects are invalid and cannot be imported:")));
                badHead.FontFamily = font_family;
                badHead.Foreground = br;
                badHead.Padding = new Thickness(10.0, 10, 0, 0);
                fd.Blocks.Add(badHead);

                //add bad list, to the document
                List badList = new List();
                List<Paragraph> subbadList = new List<Paragraph>();
                foreach (string project in bad)
                {
                    subbadList.Add(new Paragraph(new Run(project)));
                    subbadList[subbadList.Count - 1].FontFamily = font_family;
                    subbadList[subbadList.Count - 1].Padding = new Thickness(0, 2, 0, 0);
                    badList.ListItems.Add(new ListItem(subbadList[subbadList.Count - 1]));
                }
                badList.Padding = new Thickness(40, 0, 0, 0);
                fd.Blocks.Add(badList);
            }

            Paragraph end = new Paragraph();

            List<Object> baseBadList = new List<Object>();
            bool baseBad = false;

            List<Object> baseIssuesList = new List<Object>();
            bool baseIssues = false;

            // Entries arrive grouped per project. A "project group start" entry, whose statement
            // is the file name, decides which detail lists the following entries join, until the
            // next group start. Example: for an invalid a.rpp, its title, path line, detail lines
            // and summary all go into baseBadList.
            for (int i = 0; i < MainModule.BatchErrorList.Count; i++)
            {
                if (MainModule.BatchErrorList[i].contentType == "project group start")
                {
                    baseBad = false;
                    if (bad.Contains(MainModule.BatchErrorList[i].statement))
                    {
                        baseBad = true;
                    }

                    baseIssues = false;
                    if (issues.Contains(MainModule.BatchErrorList[i].statement))
                    {
                        baseIssues = true;
                    }
                }

                Paragraph basePart = new Paragraph();
                switch (MainModule.BatchErrorList[i].contentType)
                {
                    #region NON FORMATTED
                    // A title produces two paragraphs: the bold file name and, below it, the
                    // project path in parentheses.
                    case "title":
                        basePart.FontFamily = font_family;
                        basePart.Inlines.Add(new Bold(new Run(MainModule.BatchErrorList[i].statement)));
                        basePart.Padding = new Thickness(20, 20, 0, 0);
                        basePart.Foreground = br;
                        basePart.FontSize = 16;

                        if (baseBad) { baseBadList.Add(basePart); }
                        if (baseIssues) { baseIssuesList.Add(basePart); }

                        Paragraph basePath1 = new Paragraph();
                        basePath1.FontFamily = font_family;
                        basePath1.Foreground = br;
                        basePath1.Inlines.Add(new Run("(" + MainModule.BatchErrorList[i].projectPath + ")"));
                        basePath1.Padding = new Thickness(40, 0, 0, 0);
                        basePath1.FontSize = 14;

                        if (baseBad) { baseBadList.Add(basePath1); }
                        if (baseIssues) { baseIssuesList.Add(basePath1); }

                        break;

                    case "rpp fail":
                        basePart.FontFamily = font_family;
                        basePart.Inlines.Add(new Run(MainModule.BatchErrorList[i].statement));
                        basePart.Padding = new Thickness(40, 0, 0, 0);
                        basePart.FontSize = 14;

                        Paragraph rpp1 = new Paragraph();
                        rpp1.FontFamily = font_family;
                        rpp1.Inlines.Add(new Run("The file " + MainModule.BatchErrorList[i].projectPath + " cannot be read."));
                        rpp1.Padding = new Thickness(40, 0, 0, 0);
                        rpp1.FontSize = 14;

                        if (baseBad){baseBadList.Add(rpp1);}
                        if (baseIssues) { baseIssuesList.Add(rpp1); }

                        break;

                    case "detail":
                        basePart.FontFamily = font_family;
                        basePart.Inlines.Add(new Run(MainModule.BatchErrorList[i].statement));
                        basePart.Padding = new Thickness(40, 0, 0, 0);
                        basePart.FontSize = 14;

                        if (baseBad) { baseBadList.Add(basePart); }
                        if (baseIssues) { baseIssuesList.Add(basePart); }
                        break;

                    #endregion
                    #region END OF FILE SUMMARY

                    case "summary":
                        basePart.FontFamily = font_family;
                        basePart.Inlines.Add(new Underline(new Run(MainModule.BatchErrorList[i].statement)));
                        basePart.Padding = new Thickness(40, 5, 0, 0);
                        basePart.FontSize = 14;

                        if (baseBad) { baseBadList.Add(basePart); }
                        if (baseIssues) { baseIssuesList.Add(basePart); }

                        break;
                        #endregion
                }
            }
            // A detail section appears only when at least one paragraph was gathered for it. The
            // count in its heading is the size of the name list, not the number of paragraphs
            // gathered.
            if (baseBadList.Count > 0)
            {
                // add bad detail paragraph to document
                Paragraph baseBadHead = new Paragraph();
                baseBadHead.Inlines.Add(new Bold(new Run("Details for the " + bad.Count + " projects which are invalid and cannot be imported:")));
                baseBadHead.FontFamily = font_family;
                baseBadHead.FontSize = 20;
                baseBadHead.Foreground = br;
                baseBadHead.Padding = new Thickness(10, 20, 0, 0);
                fd.Blocks.Add(baseBadHead);

                foreach (Paragraph par in baseBadList)
                {
                    fd.Blocks.Add(par);
                }
            }

            if (baseIssuesList.Count > 0)
            {
                // add issues detail paragraph to document
                Paragraph baseIssuesHead = new Paragraph();
                baseIssuesHead.Inlines.Add(new Bold(new Run("Details for the " + issues.Count + " projects which have issues but can still be imported:")));
                baseIssuesHead.FontFamily = font_family;
                baseIssuesHead.FontSize = 20;
                baseIssuesHead.Foreground = br;
                baseIssuesHead.Padding = new Thickness(10, 20, 0, 0);
                fd.Blocks.Add(baseIssuesHead);

                foreach (Paragraph par in baseIssuesList)
                {
                    fd.Blocks.Add(par);
                }
            }
            // add end marker to doc
            end.Inlines.Add(new Bold(new Run("")));
            // The empty bold run at the end leaves padded space after the last section.
            end.FontFamily = font_family;
            end.FontSize = 20;
            end.Foreground = br;
            end.Padding = new Thickness(10, 20, 0, 20);
            fd.Blocks.Add(end);

            //write to output
            string filePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\WELNENEX\RiMAP\Log\ThisBatchReport.log";
            // The old file is deleted first because FileMode.OpenOrCreate does not truncate; a
            // longer previous report would otherwise leave its tail after the new content. The
            // folder must already exist, since FileStream does not create it.
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }

            using (FileStream file = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                TextRange range = new TextRange(fd.ContentStart, fd.ContentEnd);
                // TextRange.Save with DataFormats.Xaml writes the document as XAML markup, even
                // though the file name ends in .log.
                range.Save(file, DataFormats.Xaml);
            }
        }
        /// <summary>
        /// Writes the import outcome to MainModule.logBatch in sections for imported, failed,
        /// overwritten and duplicate-name projects, each only when it has entries.
        /// </summary>
        internal void WriteBatchImportSummary(List<string> good, List<string> bad, List<string> dupe)
        {
            MainModule.logBatch.Info("");
            MainModule.logBatch.Info("=============================================================");
            MainModule.logBatch.Info("====================== IMPORT SUMMARY =======================");
            MainModule.logBatch.Info("");


            if (good.Count > 0)
            {
                MainModule.logBatch.Info("The following projects were successfully imported:");
                foreach (string project in good)
                {
                    MainModule.logBatch.Info("    " + project);
                }
                MainModule.logBatch.Info("");
            }
            if (bad.Count > 0)
            {
                MainModule.logBatch.Info("The following projects could not be imported:");
                foreach (string project in bad)
                {
                    MainModule.logBatch.Info("    " + project);
                }
                MainModule.logBatch.Info("");
            }
            // This section lists whatever MainModule.BatchProjOverwritesList holds.
            // ValidateAndImportProjectBatch clears that list at the start of each run.
            if (MainModule.BatchProjOverwritesList.Count > 0)
            {
                MainModule.logBatch.Info("The following projects were overwritten:");
                foreach (string project in MainModule.BatchProjOverwritesList)
                {
                    MainModule.logBatch.Info("    " + project);
                }
                MainModule.logBatch.Info("");
            }
            if (dupe.Count > 0)
            {
                MainModule.logBatch.Info("The following projects were not imported because another project with the same name was already imported in this batch:");
                foreach (string project in dupe)
                {
                    MainModule.logBatch.Info("    " + project);
                }
                MainModule.logBatch.Info("");
            }
            MainModule.logBatch.Info("More details are provided above in the report for each project.");
            MainModule.logBatch.Info("=============================================================");
        }
        /// <summary>
        /// Has the same report structure as WriteBatchValidateReport, but for an import run:
        /// imported, failed, overwritten and skipped-duplicate sections, then detail paragraphs for
        /// failed projects only, taken from MainModule.BatchErrorList. It is saved to the same file
        /// path as the validation report and replaces it.
        /// </summary>
        internal void WriteBatchImportReport(List<string> good, List<string> bad, List<string> dupe)
        {
            //GENERAL FORMATTING
            System.Windows.Media.FontFamily font_family = new System.Windows.Media.FontFamily("Verdana");
            FlowDocument fd = new FlowDocument();
            fd.PagePadding = new Thickness(0, 0, 0, 0); //reduce page margins

            //.     title     .
            Paragraph baseHead = new Paragraph();
            baseHead.Inlines.Add(new Bold(new Run("Batch Import Summary Report (" + DateTime.Now + ")")));
            baseHead.FontSize = 20;
            SolidColorBrush br = new SolidColorBrush();
            br.Color = Color.FromArgb(255, 255, 140, 26);
            baseHead.Foreground = br;
            baseHead.FontFamily = font_family;
            baseHead.Padding = new Thickness(10, 10, 0, 0);
            fd.Blocks.Add(baseHead);

            if (good.Count > 0)
            {
                // add good paragraph to document
                Paragraph goodHead = new Paragraph();
                goodHead.Inlines.Add(new Bold(new Run("The following " + good.Count + " projects were successfully imported:")));
                goodHead.FontFamily = font_family;
                goodHead.Foreground = br;
                goodHead.Padding = new Thickness(10, 10, 0, 0);
                fd.Blocks.Add(goodHead);

                //add good list, to the document
                List goodList = new List();
                List<Paragraph> subGoodList = new List<Paragraph>();
                foreach (string project in good)
                {
                    subGoodList.Add(new Paragraph(new Run(project)));
                    goodList.ListItems.Add(new ListItem(subGoodList[subGoodList.Count - 1]));
                    goodList.FontFamily = font_family;
                }
                goodList.Padding = new Thickness(40, 0, 0, 10);
                fd.Blocks.Add(goodList);
            }

            if (bad.Count > 0)
            {
                // add bad paragraph to document
                Paragraph badHead = new Paragraph();
                badHead.Inlines.Add(new Bold(new Run("The following " + bad.Count + " projects could not be imported:")));
                badHead.FontFamily = font_family;
                badHead.Foreground = br;
                badHead.Padding = new Thickness(10.0, 10, 0, 0);
                fd.Blocks.Add(badHead);

                //add bad list, to the document
                List badList = new List();
                List<Paragraph> subbadList = new List<Paragraph>();
                foreach (string project in bad)
                {
                    subbadList.Add(new Paragraph(new Run(project)));
                    subbadList[subbadList.Count - 1].FontFamily = font_family;
                    badList.ListItems.Add(new ListItem(subbadList[subbadList.Count - 1]));
                }
                fd.Blocks.Add(badList);
            }

            // add overwrite paragraph to document
            if (MainModule.BatchProjOverwritesList.Count > 0)
            {
                Paragraph overwriteHead = new Paragraph();
                overwriteHead.Inlines.Add(new Bold(new Run("The following " + MainModule.BatchProjOverwritesList.Count + " projects were overwritten:")));
                overwriteHead.FontFamily = font_family;
                overwriteHead.Foreground = br;
                overwriteHead.Padding = new Thickness(10.0, 10, 0, 0);
                fd.Blocks.Add(overwriteHead);

                //add overwrite list, to the document
                List overwriteList = new List();
                List<Paragraph> subOverwriteList = new List<Paragraph>();
                foreach (string project in MainModule.BatchProjOverwritesList)
                {
                    subOverwriteList.Add(new Paragraph(new Run(project)));
                    subOverwriteList[subOverwriteList.Count - 1].FontFamily = font_family;
                    overwriteList.ListItems.Add(new ListItem(subOverwriteList[subOverwriteList.Count - 1]));
                }
                fd.Blocks.Add(overwriteList);
            }

            // add dupe paragraph to document
            if (dupe.Count > 0)
            {
                Paragraph dupeHead = new Paragraph();
                dupeHead.Inlines.Add(new Bold(new Run("The following projects were not imported because another project with the same name was already imported in this batch:")));
                dupeHead.FontFamily = font_family;
                dupeHead.Foreground = br;
                dupeHead.Padding = new Thickness(10.0, 10, 0, 0);
                fd.Blocks.Add(dupeHead);

                //add dupe list, to the document
                List dupeList = new List();
                List<Paragraph> subDupeList = new List<Paragraph>();
                foreach (string project in dupe)
                {
                    subDupeList.Add(new Paragraph(new Run(project)));
                    subDupeList[subDupeList.Count - 1].FontFamily = font_family;
                    dupeList.ListItems.Add(new ListItem(subDupeList[subDupeList.Count - 1]));
                }
                fd.Blocks.Add(dupeList);
            }

            //details for each project for the entire batch import process

            List<Object> baseDetDatList = new List<Object>();
            bool baseDet = false;

            // The same grouping walk as in the validation report, with one flag: entries join the
            // detail list only while the current group's file name is in bad. Skipped duplicates
            // never get group entries, so they have no details.
            for (int i = 0; i < MainModule.BatchErrorList.Count; i++)
            {
                if (MainModule.BatchErrorList[i].contentType == "project group start")
                {
                    baseDet = false;
                    if (bad.Contains(MainModule.BatchErrorList[i].statement))
                    {
                        baseDet = true;
                    }
                }
                Paragraph basePart = new Paragraph();

                switch (MainModule.BatchErrorList[i].contentType)
                {
                    #region NON FORMATTED
                    case "title":
                        basePart.FontFamily = font_family;
                        basePart.Inlines.Add(new Bold(new Run(MainModule.BatchErrorList[i].statement)));
                        basePart.Padding = new Thickness(20, 20, 0, 0);
                        basePart.Foreground = br;
                        basePart.FontSize = 16;

                        if (baseDet)
                        {
                            baseDetDatList.Add(basePart);
                        }
                        Paragraph basePath1 = new Paragraph();
                        basePath1.FontFamily = font_family;
                        basePath1.Foreground = br;
                        basePath1.Inlines.Add(new Run("(" + MainModule.BatchErrorList[i].projectPath + ")"));
                        basePath1.Padding = new Thickness(40, 0, 0, 0);
                        basePath1.FontSize = 14;
                        if (baseDet)
                        {
                            baseDetDatList.Add(basePath1);
                        }
                        break;

                    // For this entry type only the line naming the unreadable file is produced,
                    // not the statement text.
                    case "rpp fail":
                        basePart.FontFamily = font_family;
                        basePart.Inlines.Add(new Run("The file " + MainModule.BatchErrorList[i].projectPath + " cannot be read."));
                        basePart.Padding = new Thickness(40, 0, 0, 0);
                        basePart.FontSize = 14;
                        if (baseDet)
                        {
                            baseDetDatList.Add(basePart);
                        }
                        break;

                    case "detail":
                        basePart.FontFamily = font_family;
                        basePart.Inlines.Add(new Run(MainModule.BatchErrorList[i].statement));
                        basePart.Padding = new Thickness(40, 0, 0, 0);
                        basePart.FontSize = 14;
                        if (baseDet)
                        {
                            baseDetDatList.Add(basePart);
                        }
                        break;

                    #endregion
                    #region END OF FILE SUMMARY
                    case "summary":
                        basePart.FontFamily = font_family;
                        basePart.Inlines.Add(new Underline(new Run(MainModule.BatchErrorList[i].statement)));
                        basePart.Padding = new Thickness(40, 5, 0, 0);
                        basePart.FontSize = 14;
                        if (baseDet)
                        {
                            baseDetDatList.Add(basePart);
                        }
                        break;
                        #endregion
                }
            }

            if (baseDetDatList.Count > 0)
            {
                // add bad detail paragraph to document
                Paragraph baseBadHead = new Paragraph();
                baseBadHead.Inlines.Add(new Bold(new Run("Details for the " + bad.Count + " projects which could not be imported:")));
                baseBadHead.FontFamily = font_family;
                baseBadHead.Foreground = br;
                baseBadHead.Padding = new Thickness(10, 10, 0, 0);
                fd.Blocks.Add(baseBadHead);

                List baseBadDatList = new List();

                foreach (Paragraph par in baseDetDatList)
                {
                    fd.Blocks.Add(par);
                }

                fd.Blocks.Add(baseBadDatList);
            }

            // add end marker to doc
            Paragraph end = new Paragraph();
            end.Inlines.Add(new Bold(new Run("")));
            end.FontFamily = font_family;
            end.FontSize = 20;
            end.Foreground = br;
            end.Padding = new Thickness(10, 20, 0, 20);
            fd.Blocks.Add(end);

            //write to output
            string filePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\WELNENEX\RiMAP\Log\ThisBatchReport.log";
            // The same delete-then-write sequence as in WriteBatchValidateReport, for the same
            // reason.
            if (System.IO.File.Exists(filePath))
            {
                System.IO.File.Delete(filePath);
            }

            using (FileStream file = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                TextRange range = new TextRange(fd.ContentStart, fd.ContentEnd);
                range.Save(file, DataFormats.Xaml);
            }
        }
        #endregion

        #region Import Actions
        /// <summary>
        /// Imports the currently loaded project of the batch into the geodatabase
        /// </summary>
        internal async Task<bool> RunImportForBatchAsync()
        {
            // Returns true only when preparation and import both report success. The project must
            // already be loaded into MainModule, because the progress maximum comes from
            // MainModule.ListOfScanRecords. If the library check fails, its message is shown and
            // false is returned without any import being attempted. An exception during
            // preparation or import is logged and gives false.
            log.Info(".Run Import for Batch Async.");
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            log.Info(".....................RUN SELECTED.....................");
            bool functionReturnValue = false;
            IsRunValid = false;
            //first make sure dll and rdbx exist
            Tuple<bool, string> rdblibResult = RppLibrary.CheckRdblib();
            if (rdblibResult.Item1)
            {
                try
                {
                    try
                    {
                        ShowProgress = true;

                        #region setup cps and message labels
                        var cps = new CancelableProgressorSource(CancelableProgressorAction);

                        // Maximum steps are one per scan record plus one. Add 11 when a new
                        // geodatabase will be created, or 9 for an .sde path where the pre-check
                        // and MainModule.ProjectTblExists both come back false. Example: 4 scan
                        // records into a new geodatabase gives 5 + 11 = 16.
                        cps.Max = Convert.ToUInt32(MainModule.ListOfScanRecords.Count + 1);
                        cps.Status = "Importing";

                        cps.Message = "Importing...";

                        #region adding some to the max to accomodate for geodata creation / rel tables / proj tables
                        if (MainModule.FlagCreateNewGdb)
                        {
                            cps.Max = cps.Max + 11;
                        }
                        else
                        {
                            #region check if project table exists...its absence means this gdb doesnt have RiMAP data yet
                            if (MainModule.GeodatabasePath.Substring(MainModule.GeodatabasePath.Length - 4) == ".sde")
                            {
                                Task<bool> projTblExist0 = GeodataLibrary.GDBpreCheckAsync();
                                await projTblExist0;

                                if (!projTblExist0.Result)
                                {
                                    if (!MainModule.ProjectTblExists)
                                    {
                                        cps.Max = cps.Max + 9;
                                    }
                                }
                            }
                            #endregion
                        }
                        #endregion

                        ProgressText = "0%";
                        cps.Value += 1;
                        #endregion

                        var prog = cps.Progressor;

                        #region checking if gdb exists, if it does not, create one, then load all the relevant tables into the target database
                        // Preparation returns a success flag and the opened geodatabase. The
                        // import runs only on success, reusing that geodatabase and the same
                        // progressor, so both phases advance the one bar.
                        Task<(bool, Geodatabase)> prepAsyncRes = GeodataLibrary.PrepareForImportAsync(rdblibResult.Item2, MainModule.PofxFullAvailable, MainModule.PofxIndiAvailable, prog);
                        await prepAsyncRes;
                        if (prepAsyncRes.Result.Item1)
                        {
                            #region the real import
                            Task<bool> importAsyncRes = GeodataLibrary.ImportOnlyAsync(rdblibResult.Item2, prepAsyncRes.Result.Item2, MainModule.PofxFullAvailable, MainModule.PofxIndiAvailable, prog);
                            await importAsyncRes;
                            if (importAsyncRes.Result)
                            {
                                UpdateStatus = "";
                                ProgressValue = 0;
                                ProgressText = "Complete";
                                functionReturnValue = true;
                            }
                            else
                            {
                                functionReturnValue = false;
                            }
                            #endregion
                        }
                        else
                        {
                            functionReturnValue = false; // could not create/connect to geodatabase
                        }
                        #endregion

                        cps.Dispose();
                        cps = null;
                    }
                    catch (Exception ex)
                    {
                        log.Error("An error was caught on MAIN run: " + ex);
                        functionReturnValue = false;
                    }
                }
                finally
                {
                    // Runs after success, failure or exception, and refreshes
                    // MainModule.ProjTrajCounts from the database path in the saved settings.
                    var taskWspCounts = UtilitiesLibrary.GetWspInfoCounts(Properties.Settings.Default.RiMAP_SelectedDatabase_Path);
                    await taskWspCounts;
                    MainModule.ProjTrajCounts = taskWspCounts.Result;

                    IsRunValid = true; // NEEDS TO BE TRUE to RESET the RUN button
                    taskWspCounts = null;
                }
            }
            else
            {
                MessageBox.Show(rdblibResult.Item2, "Error");
            }

            stopWatch.Stop();
            TimeSpan ts = stopWatch.Elapsed;
            log.Info("Total Running Time: " + ts.TotalMilliseconds);
            log.Info("_Run Import for Batch Async_done");
            log.Info("________________________________________________________IMPORT DONE________________________________________________________");

            return functionReturnValue;
        }

        /// <summary>
        /// Maps each progress callback onto the bound properties. PPProgressValue gets the position
        /// within the batch, and ProgressValue, MaxProgressValue, ProgressText and UpdateStatus get
        /// the per-project bar. The work runs inline when already on the UI dispatcher; otherwise
        /// it is queued there with the values captured at call time. A changed maximum only updates
        /// MaxProgressValue on that call, and the value is picked up on the next call.
        /// </summary>
        internal void CancelableProgressorAction(CancelableProgressor p_cp) //called from an async function from within the dockpane viewmodel
        {
            int iProgressValue = (int)p_cp.Value;
            int iProgressMax = (int)p_cp.Max;
            string sText = p_cp.Message;

            // PPProgressValue = PPPrefValue + value/max - 1. Example: the third project
            // (PPPrefValue 3) at 5 of 10 steps gives 3 + 0.5 - 1 = 2.5 on a scale from 0 to the
            // selected count.
            double preValue = (double)iProgressValue / (double)iProgressMax;
            PPProgressValue = PPPrefValue + preValue - 1;
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                if (_iProgressMax != iProgressMax)
                {
                    MaxProgressValue = iProgressMax;
                }
                else
                {
                    if (_iProgressValue != iProgressValue)
                    {
                        ProgressValue = iProgressValue;
                        // The percent uses integer division and truncates: 5 of 12 gives 500/12 =
                        // 41, shown as "41%". When value equals max, the text is "Done".
                        ProgressText = (iProgressValue == iProgressMax) ? "Done" : string.Format("{0:0}%", (iProgressValue * 100 / iProgressMax));
                    }
                }

                if (sText != _previousText)
                {
                    UpdateStatus = sText;
                }
                // The stored values are updated after every call, so the next call compares
                // against this one.
                _previousText = sText;

                _iProgressValue = iProgressValue;
                _iProgressMax = iProgressMax;
                return;
            }

            // At Background priority, work queued on the dispatcher at higher priority runs first.
            // This block repeats the inline branch above, and the two must be kept in step.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background,
                new System.Action(() =>
                {
                    if (_iProgressMax != iProgressMax)
                    {
                        MaxProgressValue = iProgressMax;
                    }
                    else
                    {
                        if (_iProgressValue != iProgressValue)
                        {
                            ProgressValue = iProgressValue;
                            ProgressText = (iProgressValue == iProgressMax) ? "Done" : string.Format("{0:0}%", (iProgressValue * 100 / iProgressMax));
                        }
                    }

                    if (sText != _previousText)
                    {
                        UpdateStatus = sText;
                    }
                    _previousText = sText;

                    _iProgressValue = iProgressValue;
                    _iProgressMax = iProgressMax;
                }));
        }

        #endregion

        /// <summary>
        /// Opens at most one report window. If any open window is named ThisBatchReportWindow, it
        /// returns without touching that window.
        /// </summary>
        internal void DisplayThisBatchReport()
        {
            if (Application.Current.Windows.OfType<Window>().Any(w => w.Name.Equals("ThisBatchReportWindow")))
            {
                //BatchReport window is already open, dont open another one
                return;
            }
            //not already open, open up a new bathc report window
            BatchReportWin batchReportWindow = new BatchReportWin();
            batchReportWindow.Show();
        }

        /// <summary>
        /// Turns off copy, validation, the list buttons, the shared import and back buttons, and
        /// the log link for the duration of a run.
        /// </summary>
        public void DisableForProcessing()
        {
            BindCopyTo = false;
            MainModule.ActivateImportBtn = false;
            MainModule.ActivateBackBtn = false;
            BindEnableBatchValidate = false;
            BindEnableButtonsForImport = false;
            BatchLogAvailable = false;
        }
        /// <summary>
        /// Restores the same set except MainModule.ActivateImportBtn, which stays off until other
        /// code sets it.
        /// </summary>
        internal void EnableForProcessing()
        {
            BindCopyTo = true;
            MainModule.ActivateBackBtn = true;
            BindEnableBatchValidate = true;
            BindEnableButtonsForImport = true;
            BatchLogAvailable = true;
        }
    }
}
