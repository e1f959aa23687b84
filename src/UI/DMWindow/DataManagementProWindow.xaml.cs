/*
 * Code-behind for an ArcGIS Pro window that builds its own DMProWindowViewModel, makes it the
 * DataContext and forwards most UI events to it. Handlers cast DataContext back to the view model
 * to toggle the folder popup, track folder-name input and folder-creation mode, confirm and delete
 * checked projects, react to table checkbox changes and gate publishing. On closing, the window
 * confirms with the user and cancels the view model's token source. It also stretches the fourth
 * grid column to fill the remaining width.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace RiMAP.UI.DMWindow;

/// <summary>
/// Interaction logic for DataManagementProWindow.xaml
/// </summary>
public partial class DataManagementProWindow : ProWindow
{
    /// <summary>
    /// Single view-model instance for the window; handlers reach it through DataContext rather than
    /// through this field.
    /// </summary>
    private DMProWindowViewModel? DMProWindowViewModel = new();
    private string? inputStringName1 { get; set; }
    private bool newText { get; set; }

    Visibility infotask = Visibility.Collapsed;

    public DataManagementProWindow()
    {
        // Assigned before InitializeComponent so the XAML bindings resolve against the view model
        // while the window loads.
        DataContext = DMProWindowViewModel;
    

        InitializeComponent();
        var ViewModel = (DMProWindowViewModel)DataContext;
        this.Closing += ViewModel.OnWindowClosing;
      
        // Lists are filled first, then the deleted-projects and update-all displays start switched
        // off.
        ViewModel.SetUpDMLists();
        ViewModel.DisplayDeletedProjectNames = false;
        ViewModel.DisplayUpdateAllLocalNotUTD = false;
    }

    private void DMclosing(object sender, CancelEventArgs e)
    {
        var vm = (DMProWindowViewModel)DataContext;
        // The token is cancelled only after the user confirms closing, so the running work
        // continues if the user answers No and the window stays open.
        if (System.Windows.MessageBox.Show("DM window cancelled. Close without saving?",
       "DM", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
        {
            e.Cancel = true;
        }
        else
        {
            vm.cps.CancellationTokenSource.Cancel();
        }
    }

    #region Folder creation
    private void ToggleButton_Click(object sender, RoutedEventArgs e)
    {
        var ViewModel = (DMProWindowViewModel)DataContext;
        ViewModel.IsPopupOpen = !ViewModel.IsPopupOpen;    // Toggling the popup
    }

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        var TBViewModel = (DMProWindowViewModel)DataContext;
        TextBox? tb = sender as TextBox;
        inputStringName1 = tb.Text;

        // Hidden rather than Collapsed keeps the accept hint's layout space, so the surrounding
        // controls do not shift as text is cleared.
        if (inputStringName1 != string.Empty)
        {
            TBViewModel.AcceptInfo = Visibility.Visible;
        }

        else
        {
            TBViewModel.AcceptInfo = Visibility.Hidden;
        }

        newText = true;
    }

    private async void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
        DMProWindowViewModel v = (DMProWindowViewModel)this.DataContext;
        if (e.Key == Key.Enter)
        {
            // If the typed text equals the current DisplayItem, Enter does nothing and the key
            // event stays unhandled.
            if (folderText.Text == v.DisplayItem)
                return;

            v.AcceptInfo = Visibility.Hidden;
            // Pushes the TextBox's current text into its bound view-model property at the moment
            // Enter is pressed.
            this.folderText.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateSource();
            e.Handled = true;
        }
    }

    private void btnCreateFolder_Click(object sender, RoutedEventArgs e)
    {
        var cpvm = (DMProWindowViewModel)DataContext;

        cpvm.IsPopupOpen = false;

        // Focusing and selecting all lets the user's typing replace the existing folder name at
        // once.
        folderText.Focus();
        folderText.SelectAll();
    }

    private void folderText_MouseDown(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // Moves focus off the text box; the finally block resets newText even if Focus throws.
            folderGrid.Focus();
        }
        finally
        {
            newText = false;
        }
    }

    private void folderText_TextChanged(object sender, TextChangedEventArgs e)
    {
        var cpvm = (DMProWindowViewModel)DataContext;
        // Any edit of the folder name switches the view model into folder-creation mode.
        cpvm.CreateFolder = true;
    }

    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var cpvm = (DMProWindowViewModel)DataContext;
        // Choosing an existing folder leaves creation mode and drops any typed name.
        cpvm.CreateFolder = false;
        cpvm.InputFolderName = null;
    }
    #endregion

    private void btnDelProj_Click(object sender, RoutedEventArgs e)
    {
    }

    private void DeleteCheckBoxClicked(object sender, RoutedEventArgs e)
    {
        var vm = (DMProWindowViewModel)DataContext;
        vm.HandleDeleteCheckBoxClicked();
    }

    private void DeleteProjectsClicked(object sender, RoutedEventArgs e)
    {
        var vm = (DMProWindowViewModel)DataContext;
        int projCheckedToDelete = 0;
        // Counts rows marked for deletion only to choose the wording: 1 gives "Project", 2 or more
        // give "Projects", and 0 also gives "Project".
        foreach (var item in vm._PDL)
        {
            if (item.delete_proj == true)
            {
                projCheckedToDelete++;
            }
        }
        string pl = "Project";
        if (projCheckedToDelete > 1)
        {
            pl = "Projects";
        }
        MessageBoxResult result = ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Are you sure you want to delete the selected " + pl + "?",
            "Delete " + pl, MessageBoxButton.YesNo);

        // Any answer other than Yes aborts before the view model deletes anything.
        if (result != MessageBoxResult.Yes) { return; }

        vm.DelSelectedProjs();
    }

    private void DM_DataGrid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        var vm = (DMProWindowViewModel)this.DataContext;

        // Verify clicked cell's column.
        if (sender is not DataGridCell cell)
            return;
        // The header text carries a trailing space, so the comparison must include it or every
        // click is ignored.
        if (cell.Column.Header.ToString() != "Up-To-Date ") // Notice the space!
            return;

        var checkBox = cell.Content;
        var item = cell.DataContext;
        string projName = (string)item.GetType().GetProperty("project_name").GetValue(item, null);
        string projPath = (string)item.GetType().GetProperty("project_path").GetValue(item, null);
    }

    private void projStat1_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
             
    }

    private void ComboBox_units(object sender, SelectionChangedEventArgs e)
    {

    }

    private void pbMain_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {

    }

    // Opens the hyperlink target in the default browser.
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute lets the operating system open the URI with its default handler instead
        // of treating it as an executable path.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)
        {
            UseShellExecute = true
        });
        // Marking the event handled stops WPF from navigating the hyperlink itself.
        e.Handled = true;
    }

    private void CheckBox_Changed(object sender, RoutedEventArgs e)
    {

        var vm = (DMProWindowViewModel)this.DataContext;
        MainModule.Log.Debug("THE CHECK BOX HAS BEEN CHANGED AND WE RECOGNIZED IT!");
        // The counter is bumped before ChangesMadeInTable runs, so that call sees the new value.
        vm.flag = vm.flag + 1;
        vm.ChangesMadeInTable();
     
    }

    private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var myListView = sender as DataGrid;
        // Column 3 is the fourth column; it receives whatever width the others leave. Example:
        // width 800, scrollbar 17, other columns 100+150+200+80=530, so it becomes 783-530=253.
        int colToBeResized = 3; //notice zero-based
        double colToBeResizedWidth = 0;

        double listViewWidth = myListView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

        for (int x = 0; x < myListView.Columns.Count; x++)
        {
            if (x != colToBeResized)
            {
                colToBeResizedWidth += myListView.Columns[x].ActualWidth;
            }
        }
        myListView.Columns[colToBeResized].Width = listViewWidth - colToBeResizedWidth;
    }

    private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
    {
        var cpvm = (DMProWindowViewModel)DataContext;
        // Switching this selection clears PSV and the typed folder name.
        cpvm.PSV.Clear();
        cpvm.InputFolderName = null;
    }

    private void ComboBox_SelectionChanged_2(object sender, SelectionChangedEventArgs e)
    {
    }

    private void CheckBox_Create_Changed2(object sender, RoutedEventArgs e)
    {
        var cpvm = (DMProWindowViewModel)DataContext;

        // The rest of the table is set only while the window is in folder-creation mode.
        if (cpvm.CreateFolder)
        {
            cpvm.SetRestOfTable();
        }
    }

    private void TextBoxFolderName_SelectionChanged(object sender, RoutedEventArgs e) 
    {
        var cpvm = (DMProWindowViewModel)DataContext;

        if (sender != null)
        {
            string text = (sender as TextBox).Text;

            // Publishing is allowed only in creation mode with a non-empty folder name; otherwise
            // it is switched off.
            if (cpvm.CreateFolder && text != String.Empty)
            {
                cpvm.IsPublishValid = true;

            }
            else 
            {
                cpvm.IsPublishValid = false;
            }
        }
    }

}
