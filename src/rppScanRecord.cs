/*
 * Describes one scan record as bindable properties: names and paths of its data files, a selection
 * flag, acquisition details, timing, filter flags and flight statistics. Each setter stores into a
 * private field through SetProperty, which raises PropertyChanged so bound views refresh. No
 * property is derived from another or validated here, so each value holds whatever callers assign.
 * Enumerating the object walks the characters of RecordName.
 */
using ArcGIS.Desktop.Framework.Contracts;
using System.Collections;

namespace RiMAP;

public class rppScanRecord : PropertyChangedBase, IEnumerable
{
    #region Class Members
    /// <summary>
    /// Backing fields keep their defaults (null strings, 0 numbers, false flags) until a setter
    /// runs, and writing them directly skips the change notification.
    /// </summary>
    private string _rdbName;
    private string _lasDataName;
    private string _recordName;
    private string _rdbxName;
    private string _rdbFullPath;
    private string _fileExt;
    private string _rdbPofxIndiPath;
    private bool _isSelected;
    private string _scanDataName;
    private string _lasAcquisitionDevice;
    private string _originalTrajRef;
    private int _trajectoryReference;
    private string _fileSourceID;
    private double _prr;
    private string _foa;
    private string _cameraDataName;
    private string _acquisitionCamera;
    private int _scannerReference;
    private int _projectReference;
    private int _numTiePoints;
    private string _trajStartTime;
    private string _trajStopTime;
    private string _scanDuration;
    private string _rdbCreated;
    private string _rdbModified;
    private bool _noiseRemoval;
    private bool _isColorized;
    private bool _classified;
    private string _classCodes;
    private bool _hasWaveform;
    private double _altStart;
    private double _altStop;
    private double _altAve;
    private double _startGSpeed;
    private double _stopGSpeed;
    private double _aveGSpeed;
    private double _scanLength;
    private int _rxpReference;
    #endregion

    /// <summary>
    /// RDBName, RDBXName and RDBFullPath are stored separately; setting one does not update the
    /// others, so callers must keep them consistent.
    /// </summary>
    public string RDBName
    {
        get => _rdbName;
        set
        {
            SetProperty(ref _rdbName, value, () => RDBName);
        }
    }

    public string LASDataName
    {
        get => _lasDataName;
        set
        {
            SetProperty(ref _lasDataName, value, () => LASDataName);
        }
    }
    
    public string RecordName
    {
        get => _recordName;
        set
        {
            SetProperty(ref _recordName, value, () => RecordName);
        }
    }

    public string RDBXName
    {
        get => _rdbxName;
        set
        {
            SetProperty(ref _rdbxName, value, () => RDBXName);
        }
    }
    public string RDBFullPath
    {
        get => _rdbFullPath;
        set
        {
            SetProperty(ref _rdbFullPath, value, () => RDBFullPath);
        }
    }

    /// <summary>
    /// FileExt is a free string, and nothing here checks it against the extension in RDBFullPath.
    /// </summary>
    public string FileExt
    {
        get => _fileExt;
        set
        {
            SetProperty(ref _fileExt, value, () => FileExt);
        }
    }

    public string RDBPofxIndiPath
    {
        get => _rdbPofxIndiPath;
        set
        {
            SetProperty(ref _rdbPofxIndiPath, value, () => RDBPofxIndiPath);
        }
    }

    /// <summary>
    /// IsSelected is a stored flag with no side effects here; toggling it only raises
    /// PropertyChanged.
    /// </summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            SetProperty(ref _isSelected, value, () => IsSelected);
        }
    }
    #region RiPROCESS

    public string ScanDataName
    {
        get => _scanDataName;
        set
        {
            SetProperty(ref _scanDataName, value, () => ScanDataName);
        }
    }

    public string LASAcquisitionDevice
    {
        get => _lasAcquisitionDevice;
        set
        {
            SetProperty(ref _lasAcquisitionDevice, value, () => LASAcquisitionDevice);
        }
    }

    /// <summary>
    /// OriginalTrajRef is a string held apart from the int TrajectoryReference, and neither is
    /// converted into the other.
    /// </summary>
    public string OriginalTrajRef
    {
        get => _originalTrajRef;
        set
        {
            SetProperty(ref _originalTrajRef, value, () => OriginalTrajRef);
        }
    }

    /// <summary>
    /// The reference properties are plain ints that default to 0, so an unset reference cannot be
    /// told apart from one set to 0.
    /// </summary>
    public int TrajectoryReference
    {
        get => _trajectoryReference;
        set
        {
            SetProperty(ref _trajectoryReference, value, () => TrajectoryReference);
        }
    }

    public string FileSourceID
    {
        get => _fileSourceID;
        set
        {
            SetProperty(ref _fileSourceID, value, () => FileSourceID);
        }
    }

    /// <summary>
    /// PRR is a double, and no unit or range is enforced here.
    /// </summary>
    public double PRR
    {
        get => _prr;
        set
        {
            SetProperty(ref _prr, value, () => PRR);
        }
    }

    public string FieldOfApplication
    {
        get => _foa;
        set
        {
            SetProperty(ref _foa, value, () => FieldOfApplication);
        }
    }

    public string CameraDataName
    {
        get => _cameraDataName;
        set
        {
            SetProperty(ref _cameraDataName, value, () => CameraDataName);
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

    public int ScannerReference
    {
        get => _scannerReference;
        set
        {
            SetProperty(ref _scannerReference, value, () => ScannerReference);
        }
    }

    public int ProjectReference
    {
        get => _projectReference;
        set
        {
            SetProperty(ref _projectReference, value, () => ProjectReference);
        }
    }

    public int NumTiePoints
    {
        get => _numTiePoints;
        set
        {
            SetProperty(ref _numTiePoints, value, () => NumTiePoints);
        }
    }

    /// <summary>
    /// Start, stop and duration are strings stored as given. ScanDuration is not computed from
    /// TrajStartTime and TrajStopTime, and no format is parsed or checked.
    /// </summary>
    public string TrajStartTime
    {
        get => _trajStartTime;
        set
        {
            SetProperty(ref _trajStartTime, value, () => TrajStartTime);
        }
    }

    public string TrajStopTime
    {
        get => _trajStopTime;
        set
        {
            SetProperty(ref _trajStopTime, value, () => TrajStopTime);
        }
    }

    public string ScanDuration
    {
        get => _scanDuration;
        set
        {
            SetProperty(ref _scanDuration, value, () => ScanDuration);
        }
    }

    /// <summary>
    /// RDBCreated and RDBModified are text as well, so any date arithmetic needs them parsed first.
    /// </summary>
    public string RDBCreated
    {
        get => _rdbCreated;
        set
        {
            SetProperty(ref _rdbCreated, value, () => RDBCreated);
        }
    }

    public string RDBModified
    {
        get => _rdbModified;
        set
        {
            SetProperty(ref _rdbModified, value, () => RDBModified);
        }
    }

    #region Filter Criteria

    /// <summary>
    /// Filter flags default to false, so a record that was never filled in reads as not denoised,
    /// not colorized, not classified and without waveform.
    /// </summary>
    public bool NoiseRemoval
    {
        get => _noiseRemoval;
        set
        {
            SetProperty(ref _noiseRemoval, value, () => NoiseRemoval);
        }
    }

    public bool IsColorized
    {
        get => _isColorized;
        set
        {
            SetProperty(ref _isColorized, value, () => IsColorized);
        }
    }

    public bool Classified
    {
        get => _classified;
        set
        {
            SetProperty(ref _classified, value, () => Classified);
        }
    }

    /// <summary>
    /// ClassCodes is one string rather than a list. Classified and ClassCodes are set
    /// independently, so one can be true or non-empty without the other.
    /// </summary>
    public string ClassCodes
    {
        get => _classCodes;
        set
        {
            SetProperty(ref _classCodes, value, () => ClassCodes);
        }
    }

    public bool HasWaveform
    {
        get => _hasWaveform;
        set
        {
            SetProperty(ref _hasWaveform, value, () => HasWaveform);
        }
    }
    #endregion Filter Criteria
    #region Flight Campaign Analytics

    /// <summary>
    /// The altitude and ground-speed averages are stored values, not computed from their start and
    /// stop partners; AltAve set to 0 stays 0 even when AltStart and AltStop are set.
    /// </summary>
    public double AltStart
    {
        get => _altStart;
        set
        {
            SetProperty(ref _altStart, value, () => AltStart);
        }
    }

    public double AltStop
    {
        get => _altStop;
        set
        {
            SetProperty(ref _altStop, value, () => AltStop);
        }
    }

    public double AltAve
    {
        get => _altAve;
        set
        {
            SetProperty(ref _altAve, value, () => AltAve);
        }

    }

    public double StartGSpeed
    {
        get => _startGSpeed;
        set
        {
            SetProperty(ref _startGSpeed, value, () => StartGSpeed);
        }
    }

    public double StopGSpeed
    {
        get => _stopGSpeed;
        set
        {
            SetProperty(ref _stopGSpeed, value, () => StopGSpeed);
        }
    }

    public double AveGSpeed
    {
        get => _aveGSpeed;
        set
        {
            SetProperty(ref _aveGSpeed, value, () => AveGSpeed);
        }
    }

    /// <summary>
    /// ScanLength is likewise an independent value with no unit enforced here.
    /// </summary>
    public double ScanLength
    {
        get => _scanLength;
        set
        {
            SetProperty(ref _scanLength, value, () => ScanLength);
        }
    }

    #endregion Flight Campaign Analytics
    #endregion RiPROCESS
    #region RAW
    public int RXPReference
    {
        get => _rxpReference;
        set
        {
            SetProperty(ref _rxpReference, value, () => RXPReference);
        }
    }
    #endregion RAW
    #region Methods
    /// <summary>
    /// Casting RecordName to IEnumerable yields its characters in order, so foreach over a record
    /// visits letters, not properties; a null RecordName throws NullReferenceException.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        return ((IEnumerable)RecordName).GetEnumerator();
    }
    #endregion Methods
}
