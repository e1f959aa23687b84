using ArcGIS.Desktop.Framework.Contracts;

namespace RiMAP;

/// <summary>
/// Bindable row of a batch project list: the .rpp file name, its folder and whether it is ticked.
/// The full path is ProjectFilePath + "\" + ProjectFileName, built by the callers.
/// </summary>
public class BatchProjectItem : PropertyChangedBase
{
    #region Class Members
    private string _projectFileName;
    private string _projectFilePath;
    private bool _selected;
    #endregion

    public string ProjectFileName
    {
        get => _projectFileName;
        set
        {
            SetProperty(ref _projectFileName, value, () => ProjectFileName);
        }
    }

    public string ProjectFilePath
    {
        get => _projectFilePath;
        set
        {
            SetProperty(ref _projectFilePath, value, () => ProjectFilePath);
        }
    }

    public bool Selected
    {
        get => _selected;
        set
        {
            SetProperty(ref _selected, value, () => Selected);
        }
    }
}
