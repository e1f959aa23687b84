/*
 * Code-behind for a WPF control that lets the user pick a folder of .rpp files, builds a project
 * list from it, and lets the user invert, filter and save that list. Each handler casts
 * DataContext to ListBatchSubPanelViewModel, hands the work to it, and then usually refreshes the
 * summary text. The view model's CreateTabFilePathName is the shared state. Once a load sets it,
 * the create buttons are enabled and the subfolder checkbox can reload the list, so a folder must
 * be chosen first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using RiMAP.Common;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using SelectionChangedEventArgs = System.Windows.Controls.SelectionChangedEventArgs;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace RiMAP.UI.BatchGUI;

/// <summary>
///     Interaction logic for ListBatchSubPanel.xaml
/// </summary>
public partial class ListBatchSubPanelView : UserControl
{
    public ListBatchSubPanelView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The `as` cast yields null for any other DataContext. The handlers below use a direct cast,
    /// which throws InvalidCastException instead.
    /// </summary>
    internal ListBatchSubPanelViewModel ViewModel => DataContext as ListBatchSubPanelViewModel;

    private void btnSelectFolder_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = (ListBatchSubPanelViewModel)DataContext;
        var folderPath = "";

        var openFolderDialog = new FolderPicker();
        openFolderDialog.Title = "Select folder containing .rpp files.";
        // ShowDialog returns a nullable bool, and only true continues. Cancel or null returns
        // before the view model is touched.
        var result = openFolderDialog.ShowDialog(null, false);

        if (result == true)
            folderPath = openFolderDialog.ResultPath;
        else
            return;

        viewModel.LoadProjList(folderPath);
        // A non-null CreateTabFilePathName after loading marks the list as ready. Otherwise both
        // create buttons keep their current enabled state.
        if (viewModel.CreateTabFilePathName != null)
        {
            btnCreateSelectInvert.IsEnabled = true;
            btnCreateSaveList.IsEnabled = true;
        }

        viewModel.SetProjectTableSummaryText();
    }

    private void btnCreateSelectInvertProjects_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = (ListBatchSubPanelViewModel)DataContext;

        viewModel.InvertAllProjectsCreate();

        viewModel.SetProjectTableSummaryText();
    }

    private void btnCreateSaveProjectList_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = (ListBatchSubPanelViewModel)DataContext;

        viewModel.SaveProjectListCreate();
    }

    private void txtDropEH(object sender, DragEventArgs e)
    {
        MessageBox.Show("something was dropped.");
    }

    private void txtEnterEH(object sender, DragEventArgs e)
    {
        MessageBox.Show("something was entered.");
    }

    private void txtOverEH(object sender, DragEventArgs e)
    {
        MessageBox.Show("something was over.");
    }

    private void txtLeaveEH(object sender, DragEventArgs e)
    {
        MessageBox.Show("something was leave.");
    }

    private void ProjectsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    private void rmplPath_TextChanged(object sender, TextChangedEventArgs e)
    {
        var viewModel = (ListBatchSubPanelViewModel)DataContext;

        // A cleared box returns early, so an empty path never reaches EvaluateRMPLtext.
        if (rmplPath.Text == "") return;

        // If logging throws, the handler logs the failure and returns without evaluating the path
        // or refreshing the summary.
        try
        {
            MainModule.Log.Debug("rmplPath.Text: " + rmplPath.Text);
        }
        catch (Exception)
        {
            MainModule.Log.Debug("failed to get rmplPath");
            return;
        }

        viewModel.EvaluateRMPLtext(rmplPath.Text);

        viewModel.SetProjectTableSummaryText();
    }

    private void chBoxTable_Click(object sender, RoutedEventArgs e)
    {
        var viewModel = (ListBatchSubPanelViewModel)DataContext;
        // A row checkbox click first recomputes the select-all checkbox from the rows, then
        // updates the summary counts.
        viewModel.SetSelectAllCheckbox();
        viewModel.SetProjectTableSummaryText();
    }

    private void CheckboxSubFolder_Checked(object sender, RoutedEventArgs e)
    {
        var viewModel = (ListBatchSubPanelViewModel)DataContext;
        // only do something if this is being called after the batch maker is prepared
        if (viewModel.CreateTabFilePathName != null)
        {
            // Reloads the list from the stored CreateTabFilePathName, so toggling the subfolder
            // option takes effect without picking the folder again.
            viewModel.LoadProjList(viewModel.CreateTabFilePathName);
            viewModel.SetProjectTableSummaryText();
        }
    }

    private void searchFolderPath_TextChanged(object sender, TextChangedEventArgs e)
    {
    }
}
