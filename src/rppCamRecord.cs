using ArcGIS.Desktop.Framework.Contracts;

namespace RiMAP;

/// <summary>
/// Bindable camera record, one per camdevice object of the .rpp. AcquisitionCamera holds the
/// device type text as read.
/// </summary>
public class rppCamRecord : PropertyChangedBase
{
    #region Class Members
    private string _cameraName;
    private string _acquisitionCamera;
    private bool _isSelected;
    #endregion

    public string CameraName
    {
        get => _cameraName;
        set
        {
            SetProperty(ref _cameraName, value, () => CameraName);
        }
    }

    public string AcquisitionCamera
    {
        get => _acquisitionCamera;
        set
        {
            SetProperty(ref _acquisitionCamera, value, () => AcquisitionCamera);
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            SetProperty(ref _isSelected, value, () => IsSelected);
        }
    }
}
