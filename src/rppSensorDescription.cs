/*
 * Holds one scanner's description as bindable properties, each setter storing through SetProperty
 * so that PropertyChanged fires for bound views. The class does not declare IEnumerable, yet its
 * public GetEnumerator lets foreach walk the characters of ScannerName.
 */
using ArcGIS.Desktop.Framework.Contracts;
using System.Collections;

namespace RiMAP;

public class rppSensorDescription : PropertyChangedBase
{
    #region Class Members
    private string _scannerName;
    private string _scannerType;
    private double _scannerBufferValue;
    private string _scannerBufferUnit;
    private string _scannerCategory;
    private string _scanPattern;
    private int _numberOfScanChannels;
    private int _numberOfSensors;
    private string _scannerSerialNumber;
    #endregion

    public string ScannerName
    {
        get => _scannerName;
        set
        {
            SetProperty(ref _scannerName, value, () => ScannerName);
        }
    }

    public string ScannerType
    {
        get => _scannerType;
        set
        {
            SetProperty(ref _scannerType, value, () => ScannerType);
        }
    }

    /// <summary>
    /// The numeric buffer value and its unit are separate properties; nothing here converts the
    /// value or checks it against ScannerBufferUnit.
    /// </summary>
    public double ScannerBufferValue 
    { 
        get => _scannerBufferValue;
        set
        {
            SetProperty(ref _scannerBufferValue, value, () => ScannerBufferValue);
        }
    }

    public string ScannerBufferUnit
    {
        get => _scannerBufferUnit;
        set
        {
            SetProperty(ref _scannerBufferUnit, value, () => ScannerBufferUnit);
        }
    }

    public string ScannerCategory { 
        get => _scannerCategory;
        set
        {
            SetProperty(ref _scannerCategory, value, () => ScannerCategory);
        }
    }

    public string ScanPattern
    {
        get => _scanPattern;
        set
        {
            SetProperty(ref _scanPattern, value, () => ScanPattern);
        }
    }

    /// <summary>
    /// Channel and sensor counts are plain ints that default to 0 and accept negative values,
    /// because no setter validates.
    /// </summary>
    public int NumberOfScanChannels
    {
        get => _numberOfScanChannels;
        set
        {
            SetProperty(ref _numberOfScanChannels, value, () => NumberOfScanChannels);
        }
    }

    public int NumberOfSensors
    {
        get => _numberOfSensors;
        set
        {
            SetProperty(ref _numberOfSensors, value, () => NumberOfSensors);
        }
    }

    public string ScannerSerialNumber
    {
        get => _scannerSerialNumber;
        set
        {
            SetProperty(ref _scannerSerialNumber, value, () => ScannerSerialNumber);
        }
    }

    #region Methods
    /// <summary>
    /// foreach finds this method by pattern, but the object cannot be passed where IEnumerable is
    /// required; a null ScannerName throws NullReferenceException.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        return ((IEnumerable)ScannerName).GetEnumerator();
    }
    #endregion Methods
}
