/*
 * Drives the batch pane's "Create Project List" sub-pane. The user picks a folder, and
 * LoadProjList searches it and all of its subfolders for .rpp files on the ArcGIS queued worker
 * thread. The results are filtered into a table of checkable project rows, and
 * SaveProjectListCreate writes the full paths of the checked rows to a .rmpl file, one per line.
 * Alternatively the user can browse to a .rmpl file or type its path. State is shared through
 * MainModule: the RmplPath setter, ShowTable and EvaluateRMPLtext keep MainModule.MainListItemPath
 * and HaveCurrentListM in step, and NumOfSelectedProjects publishes the checked count to
 * MainModule.TotalBatchProjects. Showing the table clears any chosen list path, and browsing to a
 * list hides the table.
 */
using ActiproSoftware.Windows.Input;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RiMAP.UI.BatchGUI
{
    internal class ListBatchSubPanelViewModel : SubPaneViewModelBase
    {
        /// <summary>
        /// Static logger that each constructor call reassigns from MainModule.Log; members that
        /// log, such as SelectedListPath, rely on at least one instance having been constructed
        /// first.
        /// </summary>
        public static log4net.ILog log;
        private bool _showTable;
        public override string SubPaneDisplayName => "Create Project List";

        private string _createTabFilePathName;
        private bool _includeSubsCheck;
        /// <summary>
        /// Returns the path shared in MainModule rather than this instance's RmplPath; that shared
        /// value is written by the RmplPath setter and by EvaluateRMPLtext. Every read also writes
        /// a debug log entry.
        /// </summary>
        public override string SelectedListPath
        {
            get
            {
                log.Debug($"in selected list path Listdockpane");
                return MainModule.MainListItemPath;
            }
        }

        /// <summary>
        /// Backing field for RmplPath; it starts empty rather than null.
        /// </summary>
        private string _rmplPath = string.Empty;
        /// <summary>
        /// Starts true, which matches a freshly loaded table where every row begins selected.
        /// </summary>
        private bool _allChecksSelected = true;
        private bool _haveCurrentList;
        private bool _showListSelectionExpand;
        private ObservableCollection<BatchProjectItem> _batchCreateProjectList;
        /// <summary>
        /// Together with the selected count below, this feeds ProjectTotalText. Only LoadProjList
        /// sets the total, so SetProjectTableSummaryText does nothing until a folder has produced
        /// at least one project.
        /// </summary>
        private int _numTotalProjectsInList;
        private int _numSelectedProjectsInList;
        private string _ProjectTotalText;
        private Visibility _folderLoadAnimation;
        private RelayCommand _cmdBrowse;

        /// <summary>
        /// Takes the logger from MainModule and configures logging under the batch list label
        /// before anything else here logs; the busy indicator starts hidden.
        /// </summary>
        public ListBatchSubPanelViewModel()
        {
            log = MainModule.Log;
            UtilitiesLibrary.ConfigureLogging("BATCH List Data Import");

            FolderLoadAnimation = Visibility.Hidden;

            // The command parameter is unboxed to bool, so the bound control must pass a boolean
            // such as a checkbox's checked state; a null or non-bool parameter throws. Every row
            // is set to that value, and then the summary text is recomputed.
            CheckAllCreateCommand = new DelegateCommand<object>((param) =>
            {
                if (BatchCreateProjectList != null)
                {
                    foreach (var blitem in BatchCreateProjectList)
                    {
                        if ((bool)param)
                            blitem.Selected = true;
                        else
                            blitem.Selected = false;
                    }
                }
                // Runs even when no list exists yet; SetProjectTableSummaryText only recounts once
                // a load has produced a non-zero total.
                SetProjectTableSummaryText();
            });
        }

        
        /// <summary>
        /// Visibility of the busy indicator; LoadProjList shows it during the folder search and
        /// collapses it on every exit path after the search.
        /// </summary>
        public Visibility FolderLoadAnimation
        {
            get { return _folderLoadAnimation; }
            set
            {
                SetProperty(ref _folderLoadAnimation, value,
                    () => FolderLoadAnimation);
            }
        }
        
        public bool ShowTable
        {
            get { return _showTable; }
            set
            {
                // Setting this to true empties RmplPath and MainModule's shared path. Because the
                // RmplPath setter then sees a path that does not exist, it also sets
                // HaveCurrentListM to false, so the folder table becomes the only active
                // selection.
                SetProperty(ref _showTable, value, () => ShowTable);
                if (ShowTable == true)
                {
                    RmplPath = string.Empty;
                    MainModule.MainListItemPath = string.Empty;
                }
            }
        }


        /// <summary>
        /// Drives the select-all checkbox; SetSelectAllCheckbox recomputes it after changes to
        /// individual rows.
        /// </summary>
        public bool AllChecksSelected
        {
            get { return _allChecksSelected; }
            set { SetProperty(ref _allChecksSelected, value, ()=> AllChecksSelected); }
        }

        public bool ShowListSelectionExpand
        {
            get { return _showListSelectionExpand; }
            set
            {
                SetProperty(ref _showListSelectionExpand, value, () => ShowListSelectionExpand);
            }
        }

        public string CreateTabFilePathName
        {
            get { return _createTabFilePathName; }
            set
            {
                SetProperty(ref _createTabFilePathName, value, () => CreateTabFilePathName);
            }
        }

        /// <summary>
        /// When true, LoadProjList also adds projects found in subfolders beneath a folder that
        /// already holds a listed project.
        /// </summary>
        public bool includeSubsCheck
        {
            get { return _includeSubsCheck; }
            set
            {
                SetProperty(ref _includeSubsCheck, value, () => includeSubsCheck);
            }
        }

        public string ProjectTotalText
        {
            get { return _ProjectTotalText; }
            set { SetProperty(ref _ProjectTotalText, value, () => ProjectTotalText); }
        }

        public string RmplPath
        {
            get { return _rmplPath; }
            // The new value is stored first, and then MainModule is updated. A path to an existing
            // file becomes the shared list path and sets HaveCurrentListM to true. Any path that
            // does not exist, including an empty or null one, clears both. The extension is not
            // checked here.
            set { SetProperty(ref _rmplPath, value, () => RmplPath);
                if (File.Exists(value))
                {
                    // Writes to MainModule only when the value actually changes.
                    if (MainModule.MainListItemPath != value)
                    {
                        MainModule.MainListItemPath = value;
                    }

                    if (_rmplPath == null || _rmplPath == "")
                        MainModule.HaveCurrentListM = false;
                    else
                        MainModule.HaveCurrentListM = true;

                }
                else
                {
                    MainModule.HaveCurrentListM = false;
                    MainModule.MainListItemPath = "";
                }
            }
        }

        /// <summary>
        /// Sets AllChecksSelected to true only when no row is unchecked, so an empty list also
        /// yields true; the list must already exist, or the loop throws.
        /// </summary>
        public void SetSelectAllCheckbox()
        {
            int numUncheckedProj = 0;
            foreach (BatchProjectItem bgitem in BatchCreateProjectList)
            {
                if (bgitem.Selected == false)
                {
                    numUncheckedProj++;
                }
            }

            if (numUncheckedProj == 0)
            {
                AllChecksSelected = true;
            }
            else AllChecksSelected = false;
        }

        public ObservableCollection<BatchProjectItem> BatchCreateProjectList
        {
            get { return _batchCreateProjectList; }
            set { SetProperty(ref _batchCreateProjectList, value, () => BatchCreateProjectList); }
        }

        public ICommand BrowseCommand
        {
            get
            {
                // Created once, on first read. RelayCommand passes the command parameter to
                // BrowseToRmpl, which acts only on the string "RmplPath".
                return _cmdBrowse ?? (_cmdBrowse = new RelayCommand(BrowseToRmpl, () => { return true; }));
            }
        }

        /// <summary>
        /// Assigned in the constructor; its parameter must be a bool.
        /// </summary>
        public ICommand CheckAllCreateCommand { get; set; }


        /// <summary>
        /// Flips the selection of every row, then re-derives the select-all checkbox state from the
        /// result.
        /// </summary>
        public void InvertAllProjectsCreate()
        {
            foreach (BatchProjectItem li in BatchCreateProjectList)
            {
                if (li.Selected)
                {
                    li.Selected = false;
                }
                else
                {
                    li.Selected = true;
                }
            }
            SetSelectAllCheckbox();
            
        }


        /// <summary>
        /// Shows a message and opens no dialog when nothing is checked. Otherwise each checked row
        /// is written as its folder, a backslash and its file name; for example, folder C:\Proj\P1
        /// and file P1.rpp give the line C:\Proj\P1\P1.rpp. Only checked rows are written, in table
        /// order.
        /// </summary>
        public void SaveProjectListCreate()
        {
            bool anySelected = false;

            foreach (BatchProjectItem bitem in BatchCreateProjectList)
            {
                if (bitem.Selected == true)
                {
                    anySelected = true;
                    break;
                }      
            }

            if (anySelected == false)
            {
                MessageBox.Show("No projects are selected.");
            } else
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.FileName = "list";
                dlg.DefaultExt = ".rmpl";
                dlg.Title = "Type or select a filename to save to...";
                dlg.Filter = "Rimap Project List (.rmpl)|*.rmpl";
                if (dlg.ShowDialog() == true)
                {
                    string pathAndName = dlg.FileName;
                    string projFilePath;
                    // A StreamWriter opened with just a path creates the file or overwrites an
                    // existing one. The using block closes the file before RmplPath is assigned,
                    // so the file is complete by the time the setter checks that it exists.
                    using (StreamWriter outputFile = new StreamWriter(pathAndName))
                    {
                        foreach (BatchProjectItem bitem in BatchCreateProjectList)
                        {
                            if (bitem.Selected)
                            {
                                projFilePath = bitem.ProjectFilePath + "\\" + bitem.ProjectFileName;
                                outputFile.WriteLine(projFilePath);
                            }
                        }
                    }

                    // Because the file now exists, the setter records it as MainModule's current
                    // list and sets HaveCurrentListM; the list-selection section is then expanded.
                    RmplPath = pathAndName;
                    ShowListSelectionExpand = true;

                }
            }
        }

        //CODE to populate batch list on create tab
        public async void LoadProjList(string selectedPath)
        {
            string thisFolder;

            // Because the method is async void, callers cannot await it or catch its exceptions. A
            // null or empty path returns before anything is changed.
            if (selectedPath == null || selectedPath == "")
                return;

            string[] dirFileList = new string[0];

            // The chosen folder is stored first, because the search below reads it back from this
            // property.
            CreateTabFilePathName = selectedPath;

            // A new, empty collection replaces the old one before searching, so the table is
            // already cleared if the search then fails or finds nothing.
            BatchCreateProjectList = new ObservableCollection<BatchProjectItem>();
            try
            {
                // The recursive search runs on the ArcGIS queued worker thread, which also sets
                // the busy indicator. An exception thrown there surfaces at the await and is
                // handled by the catch below.
                await QueuedTask.Run(() =>
                {
                    FolderLoadAnimation = Visibility.Visible;
                    dirFileList = Directory.GetFiles(CreateTabFilePathName, "*.rpp", System.IO.SearchOption.AllDirectories);
                });
            }
            catch (Exception ex)
            {
                // Any search failure, such as a missing folder or a subfolder that cannot be read,
                // hides the indicator, logs the error, tells the user, and leaves the emptied list
                // in place.
                FolderLoadAnimation = Visibility.Collapsed;
                log.Error($"Folder search failed: {ex.Message}");
                MessageBox.Show("The selected folder could not be read: " + ex.Message);
                return;
            }

            FolderLoadAnimation = Visibility.Collapsed;

            ObservableCollection<BatchProjectItem> ProjectListInFolder = new ObservableCollection<BatchProjectItem>();

            // When no .rpp file exists anywhere under the folder, the user is told, the folder
            // path is cleared and the table is hidden.
            if (dirFileList.Length < 1)
            {
                MessageBox.Show("No rpp files were found in the selected folder. Please choose a different folder.");
                CreateTabFilePathName = string.Empty;
                ShowTable = false;
                return;
            }

            // Setting this to true also clears any chosen .rmpl file through the ShowTable setter.
            ShowTable = true;
            string rppname;

            foreach (var fileString in dirFileList)
            {
                // Each file's folder becomes the row's project path, and its name becomes the
                // project file name.
                thisFolder = Path.GetDirectoryName(fileString);
                rppname = Path.GetFileName(fileString);

                bool addtolist = false;
                //filter out received folders
                if (!thisFolder.Contains("08_RECEIVED"))
                {
                    // This tests whether the folder is, or lies under, a folder already listed, so
                    // Root\P10 does not count as lying under Root\P1. The result depends on the order
                    // Directory.GetFiles returns files, because a parent folder only excludes
                    // subfolders visited after it.
                    if (!ProjectListInFolder.Any(x => thisFolder == x.ProjectFilePath || thisFolder.StartsWith(x.ProjectFilePath.TrimEnd('\\') + "\\", StringComparison.Ordinal)))
                    {
                        // A folder that is neither the same as nor beneath any listed folder is
                        // always added.
                        addtolist = true;
                    }
                    else if (includeSubsCheck == true)
                    {
                        // With subfolders included, a project nested beneath a listed folder is
                        // added as well.
                        addtolist = true;
                    }
                    else if (ProjectListInFolder.Any(x => x.ProjectFilePath == thisFolder))
                    {
                        // Otherwise, only further .rpp files in the very same folder as a listed
                        // project are added, and deeper ones are dropped. For example, with
                        // Root\P1 listed, Root\P1\b.rpp is added but Root\P1\Old\c.rpp is not.
                        addtolist = true;
                    }
                }

                if (addtolist == true)
                {
                    BatchProjectItem newbpi = new BatchProjectItem();
                    newbpi.ProjectFileName = rppname;
                    newbpi.ProjectFilePath = thisFolder;
                    newbpi.Selected = true;
                    ProjectListInFolder.Add(newbpi);
                }
            }

            // Rows are copied one at a time into the bound collection, and each Add raises a
            // collection-change notification.
            foreach (var proj in ProjectListInFolder)
            {
                BatchCreateProjectList.Add(proj);
            }
            
            // Every row starts selected, so the selected and total counts are equal; four projects
            // give "4/4 projects selected." This path does not update
            // MainModule.TotalBatchProjects, which only NumOfSelectedProjects sets.
            _numTotalProjectsInList = ProjectListInFolder.Count;
            AllChecksSelected = true;
            _numSelectedProjectsInList = ProjectListInFolder.Count;
            ProjectTotalText = $"{this._numSelectedProjectsInList}/{this._numTotalProjectsInList} projects selected.";
            FolderLoadAnimation = Visibility.Collapsed;

        }

        /// <summary>
        /// Recounts the checked rows, which also publishes the count to MainModule, and then
        /// rewrites the summary text; while the total is still zero, nothing happens.
        /// </summary>
        public void SetProjectTableSummaryText()
        {
            //update list of projects selected box
            if (_numTotalProjectsInList > 0)
            {
                _numSelectedProjectsInList = NumOfSelectedProjects();
                ProjectTotalText = $"{this._numSelectedProjectsInList}/{this._numTotalProjectsInList} projects selected.";
            }
        }
        /// <summary>
        /// Counts the checked rows and stores the count in MainModule.TotalBatchProjects as a side
        /// effect; the list must already exist, or the loop throws.
        /// </summary>
        internal int NumOfSelectedProjects()
        {
            int numprojs = 0;
            foreach (BatchProjectItem blitem in BatchCreateProjectList)
            {
                if (blitem.Selected)
                {
                    numprojs++;
                }
            }
            MainModule.TotalBatchProjects = numprojs;
            return numprojs;
        }

        /// <summary>
        /// Only the parameter "RmplPath" sets the .rmpl filter, default extension and title. Any
        /// other non-null value opens the dialog with an empty filter and extension and then
        /// ignores the result.
        /// </summary>
        public void BrowseToRmpl(object param)
        {
            if (param == null)
                return;
            
            string titleText = "Browse";
            string filter = "";
            string defaultext = "";

            if (param.ToString() == "RmplPath")
            {
                defaultext = ".rmpl";
                filter = "RiMAP Project List|*.rmpl";
                titleText = "Browse to item";
            }

            // MainModule shows the dialog; a null result is treated as no selection.
            string fileNameOpen = MainModule.OpenBrowseDialog(titleText, filter, defaultext);

            // Acts only when a name came back and it differs from the current RmplPath.
            if (param.ToString() == "RmplPath" && fileNameOpen != null && fileNameOpen != RmplPath)
            {
                // Compares the last four characters with "rmpl", so the dot is not checked and the
                // match is case-sensitive: a.rmpl passes, but a.RMPL does not.
                if (fileNameOpen.Substring(fileNameOpen.Length - 4) == "rmpl")
                {
                    // Choosing a list clears the folder path and hides the table, which makes the
                    // list file the active selection.
                    RmplPath = fileNameOpen;
                    CreateTabFilePathName = string.Empty;
                    ShowTable = false;
                }
                else
                {
                    if (fileNameOpen.Substring(fileNameOpen.Length - 4) != "rmpl")
                    {
                        // A file of the wrong type empties RmplPath, and the setter then clears
                        // MainModule's list state as well.
                        RmplPath = string.Empty;
                        MessageBox.Show("Please select an *.rmpl file", "Invalid file selection");
                    }
                }
            }
        }

        /// <summary>
        /// Handles path text typed into the textbox. Input shorter than five characters is ignored
        /// and leaves MainModule untouched. Text ending in "rmpl" goes through the RmplPath setter,
        /// which still requires the file to exist. Anything else clears the shared list state; for
        /// example, "x.rpp" ends in ".rpp", so it clears it.
        /// </summary>
        public void EvaluateRMPLtext(string inputString)
        {
            if (inputString.Length < 5)
            {
                return;
            }

            if (inputString.Substring(inputString.Length - 4) == "rmpl")
            {
                RmplPath = inputString;
                return;
            } else
            {
                MainModule.HaveCurrentListM = false;
                MainModule.MainListItemPath = "";
                log.Debug($"the inputString in the rmpl textbox does not have a rmpl filename");
            }


        }
    }
}
