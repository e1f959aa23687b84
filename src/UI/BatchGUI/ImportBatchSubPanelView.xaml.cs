/*
 * Code-behind for the batch import sub-panel. Each handler casts the DataContext to
 * ImportBatchSubPanelViewModel and delegates the work to it, refreshing the project summary text
 * where the selection may have changed. Validation runs the view model's async check to
 * completion, then maps its integer result to whether a report is shown and whether the shared
 * MainModule import and back buttons are enabled. Changing the grid selection disables import
 * again, so validation must be rerun before importing.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ArcGIS.Core.Internal.CIM;


namespace RiMAP.UI.BatchGUI {
  /// <summary>
  /// This file harbours the listeners and associated code for button handling for the gui.
  /// </summary>
  public partial class ImportBatchSubPanelView : UserControl {
    public ImportBatchSubPanelView() {
      InitializeComponent();
    }

    private void ProjectsDataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
      // Any selection change invalidates the last validation, so import stays off until the batch
      // is validated again.
      MainModule.ActivateImportBtn = false;
    }

    private void btnCreateSelectInvertProjects_Click(object sender, RoutedEventArgs e) {
      ImportBatchSubPanelViewModel ctx = (ImportBatchSubPanelViewModel)DataContext;
      ctx.InvertAllProjectsSelect();
      ctx.SetProjectTableSummaryText();
    }

    private void btnCreateSaveProjectList_Click(object sender, RoutedEventArgs e) {
      ImportBatchSubPanelViewModel ctx = (ImportBatchSubPanelViewModel)DataContext;
      ctx.SaveProjectListSelect();
    }

    private void chBoxTable_Click(object sender, RoutedEventArgs e) {
      ImportBatchSubPanelViewModel ctx = (ImportBatchSubPanelViewModel)DataContext;
      ctx.SetSelectAllCheckbox();
      ctx.SetProjectTableSummaryText();
    }

    private void btnValidateBatch_Click(object sender, RoutedEventArgs e) {
      ImportBatchSubPanelViewModel ctx = (ImportBatchSubPanelViewModel)DataContext;
      ctx.DisableForProcessing();
      Mouse.OverrideCursor = Cursors.Wait;
      // Task.Run(...).Result blocks the UI thread until ValidateProjectBatch finishes, which is
      // why the wait cursor is set just before and cleared after.
      int result = Task.Run(async () => {
        return await ctx.ValidateProjectBatch();
      }).Result;
      Mouse.OverrideCursor = null;
      // Known codes are 0 to 5; any other value leaves both buttons unchanged, though the summary
      // text is still refreshed.
      switch (result) {
        case 1: {
            // has Table Errors
            ctx.DisplayThisBatchReport();
            // Projects are unselected only when validation recorded some in editListProjNoKeep.
            if (ctx.editListProjNoKeep.Count > 0) {
              ctx.UnselectSpecificProjectsInList();
            };
            MainModule.ActivateImportBtn = true;
            break;
          }
        case 2: {
            // all good.
            MainModule.ActivateImportBtn = true;
            break;
          }
        case 3: { // tableErrorsNoOptions
            ctx.DisplayThisBatchReport();
            MainModule.ActivateImportBtn = false;
            break;
          }
        case 4: { // swmmReportFail
            MainModule.ActivateImportBtn = false;
            MainModule.ActivateBackBtn = true;
            break;
          }
        case 0: { // user chose to ignore any potential SWMM or table errors and terminate.
            ctx.DisplayThisBatchReport();
            MainModule.ActivateImportBtn = false;
            MainModule.ActivateBackBtn = true;
            break;
          }
        case 5: { // User chose to view Batch Report after modal User Alert about Table errors and SWMM Info errors.
            ctx.DisplayThisBatchReport();
            MainModule.ActivateImportBtn = true;
            break;
          }
      }
      // Runs after every case, so the summary reflects any unselection done in case 1.
      ctx.SetProjectTableSummaryText();
    }

    private void btnViewBatchReport_Click(object sender, RoutedEventArgs e) {
      ImportBatchSubPanelViewModel ctx = (ImportBatchSubPanelViewModel)DataContext;
      ctx.DisplayThisBatchReport();
    }

    private void btnViewBatchLog_Click(object sender, RoutedEventArgs e) {
      // Each click opens another non-modal log window.
      BatchLogWin batchLogWindow = new BatchLogWin();
      batchLogWindow.Show();
    }
  }
}
