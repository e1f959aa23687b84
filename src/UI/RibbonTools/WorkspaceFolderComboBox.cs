/*
 * Holds workspace folder choices in a ribbon combo box that registers itself on MainModule and
 * restores the saved workspace path when constructed. Items are added and selected through
 * AddItem, a null or empty choice deactivates the active_state_gdb state, and any other choice
 * calls MainModule.ClearRibbon.
 */
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Core;
using RiMAP.Properties;
using System.Windows.Media.Converters;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks.Progress;

namespace RiMAP.UI.RibbonTools;

internal class WorkspaceFolderComboBox : ComboBox
{
    internal WorkspaceFolderComboBox()
    {
        MainModule.WorkspaceFolderComboBox = this;
        Enabled = true;
        CheckPersist();
    }

    public void CheckPersist()
    {
        // This is only a null check, so an empty saved path is still copied.
        if (Settings.Default.RiMAP_SelectedWorkspace_Path is not null)
        {
            MainModule.WorkspaceFolder = Settings.Default.RiMAP_SelectedWorkspace_Path;
        }
    }

    internal void AddItem(object comboitem)
    {
        Add(comboitem);
        SelectedItem = comboitem;
        if (MainModule.AllSet)
        {
            SelectedItem = comboitem;
        }
    }

    internal void ClearItems()
    {
        Clear();
    }

    protected override async void OnSelectionChange(ComboBoxItem item)
    {
        if (item == null)
        {
            FrameworkApplication.State.Deactivate("active_state_gdb");
            return;
        }

        else
        {
            if (string.IsNullOrEmpty(item.Text))
            {
                FrameworkApplication.State.Deactivate("active_state_gdb");
                return;
            }
        }

        // Runs only for a non-empty item and leaves the gdb state as it was.
        MainModule.ClearRibbon();
    }
}
