using System;
using System.Windows;
using System.Windows.Interop;

namespace RiMAP.Common;

/// <summary>
/// Folder selection dialog. Set Title, call ShowDialog and, when it returns true, read ResultPath.
/// Cancel gives false; a dialog that fails to open gives null unless throwOnError is set.
/// </summary>
public class FolderPicker
{
    public string Title { get; set; }
    public string ResultPath { get; private set; }

    public bool? ShowDialog(Window owner = null, bool throwOnError = false)
    {
        var dialog = new System.Windows.Forms.FolderBrowserDialog
        {
            Description = Title ?? string.Empty,
            UseDescriptionForTitle = true,
            ShowNewFolderButton = true
        };
        var ownerWindow = new System.Windows.Forms.NativeWindow();
        try
        {
            if (owner != null)
                ownerWindow.AssignHandle(new WindowInteropHelper(owner).Handle);

            var result = owner != null ? dialog.ShowDialog(ownerWindow) : dialog.ShowDialog();
            if (result != System.Windows.Forms.DialogResult.OK)
                return false;

            ResultPath = dialog.SelectedPath;
            return true;
        }
        catch (Exception ex)
        {
            MainModule.Log.Error("Folder picker could not be shown: " + ex);
            if (throwOnError)
                throw;
            return null;
        }
        finally
        {
            ownerWindow.ReleaseHandle();
            dialog.Dispose();
        }
    }
}
