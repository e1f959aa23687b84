/*
 * Holds three camera texts for binding; each setter passes its field to
 * PropertyChangedBase.SetProperty, which stores the value and raises PropertyChanged under the
 * name taken from the property lambda.
 */
using ArcGIS.Desktop.Framework.Contracts;

namespace RiMAP;

/// <summary>
/// Bindable camera device description read from the system section of the .rpp.
/// </summary>
public class rppCamDescription : PropertyChangedBase
{
    #region Class Members
    private string _cameraName;
    private string _cameraType;
    private string _cameraSerialNumber;
    #endregion

    public string CameraName
    {
        get => _cameraName;
        set
        {
            // The lambda has to name this same property; bound views listen for that name, so
            // naming another property would notify the wrong binding.
            SetProperty(ref _cameraName, value, () => CameraName);
        }
    }

    public string CameraType
    {
        get => _cameraType;
        set
        {
            SetProperty(ref _cameraType, value, () => CameraType);
        }
    }

    public string CameraSerialNumber
    {
        get => _cameraSerialNumber;
        set
        {
            SetProperty(ref _cameraSerialNumber, value, () => CameraSerialNumber);
        }
    }
}
