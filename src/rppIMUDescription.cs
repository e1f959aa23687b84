using ArcGIS.Desktop.Framework.Contracts;

namespace RiMAP;

/// <summary>
/// Bindable IMU (navigation device) description read from the system section of the .rpp or from
/// the .risd text. Values are stored as given; IMUSerialNumber stays null where the source has none.
/// </summary>
public class rppIMUDescription : PropertyChangedBase
{
    #region Class Members
    private string _imuName;
    private string _imuType;
    private string _imuSerialNumber;
    #endregion

    public string IMUName
    {
        get => _imuName;
        set
        {
            SetProperty(ref _imuName, value, () => IMUName);
        }
    }

    public string IMUType
    {
        get => _imuType;
        set
        {
            SetProperty(ref _imuType, value, () => IMUType);
        }
    }

    public string IMUSerialNumber
    {
        get => _imuSerialNumber;
        set
        {
            SetProperty(ref _imuSerialNumber, value, () => IMUSerialNumber);
        }
    }
}
