/*
 * Holds one project's descriptive values as bindable properties and builds its outline from a
 * comma-separated point file. ImportPoints must run on the ArcGIS worker thread. It reads rows
 * into 3D coordinates, turns them into a WGS84 polygon held in Shape, and writes the altitude
 * range through the MinimumAltitude and MaximumAltitude setters so listeners are notified. ToDict
 * then packs the shape, name and altitude range into a keyed dictionary, and enumeration walks the
 * characters of ProjectName.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Microsoft.VisualBasic.FileIO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RiMAP;

public class rppProject : PropertyChangedBase, IEnumerable
{
    #region Class Members
    /// <summary>
    /// Every public setter below writes these backing fields through SetProperty, which raises
    /// PropertyChanged for the named property; assigning a field directly updates the value without
    /// notifying bound views.
    /// </summary>
    private string _acquisitionSoftware;
    private string _acquistionDate;
    private string _acquistionDateTime;
    private string _lastModifiedSoftware;
    private string _riprocessVersion;
    private string _lastModifiedDate;
    private string _popMatrix;
    private string _projectName;
    private string _atmosphericConditions;
    private string _importcrsName;
    private string _importcrsCode;
    private string _porjectcrsName;
    private string _exportcrsName;
    private string _exportcrsCode;
    private string _projectcrsCode;
    private double _minALt;
    private double _maxALt;
    private double _rawRXPCount;
    private double _rdbCount;
    private double _tieObjects;
    private double _controlObjects;
    private double _imageryCount;
    private double _waveformsAvailable;
    /// <summary>
    /// _shape has no setter, and only ImportPoints assigns it, so Shape stays null until an import
    /// finds at least one data row.
    /// </summary>
    private List<string> _boundBox;
    private Polygon _shape;
    #endregion

    #region Class Methods
    /// <summary>
    /// Returns the number of data rows read. Callers must run it inside QueuedTask.Run, because the
    /// OnWorker check throws CalledOnWrongThreadException before the file is opened.
    /// </summary>
    internal int ImportPoints(string path)
    {
        if (QueuedTask.OnWorker != true)
        {
            throw new ArcGIS.Core.CalledOnWrongThreadException();
        }
        using (TextFieldParser csvParse = new Microsoft.VisualBasic.FileIO.TextFieldParser(path))
        {
            csvParse.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
            // With quote handling off, quote characters stay in the field text, so a quoted number
            // fails TryParse and is read as 0.
            csvParse.SetDelimiters(",");
            // no valid delimiters here but we need "," still for other routines 
            csvParse.HasFieldsEnclosedInQuotes = false;
            // Skip the row with the column names as in from TrajectoryPts.TXT the first row.
            csvParse.ReadFields();

            var coords = new List<Coordinate3D>();
            var ids = new List<int>();

            while (!csvParse.EndOfData)
            {
                // Each row needs at least four fields, or indexing fields[3] throws
                // IndexOutOfRangeException. Columns map as 0 id, 1 y, 2 x, 3 altitude, and a field
                // that fails to parse stays 0 rather than stopping the import. Example: the row
                // 7,48.2,16.3,350 gives the coordinate (16.3, 48.2, 350), with x as longitude
                // under WGS84.
                int id = 0; double x = 0, y = 0, alt = 0;
                string[] fields = csvParse.ReadFields();

                int.TryParse(fields[0], out id); // Row id
                double.TryParse(fields[2], out x);
                double.TryParse(fields[1], out y);
                double.TryParse(fields[3], out alt);

                var pair = new Coordinate3D(x, y, alt);
                ids.Add(id);
                coords.Add(pair);
            }

            // The guard keeps Max and Min off an empty list, where they would throw
            // InvalidOperationException; a file with only the header row returns 0 and leaves the
            // shape and altitudes as they were.
            if (coords.Count > 0)
            {

                // The polygon's vertices follow the row order of the file, so reordering rows
                // changes the outline.
                var poly = PolygonBuilder.CreatePolygon(coords, SpatialReferences.WGS84);
                _shape = poly;
                // Assigning through the properties rather than the fields raises change
                // notifications for both altitudes.
                MaximumAltitude = coords.Max((c) => c.Z);
                MinimumAltitude = coords.Min((c) => c.Z);
            }
            return coords.Count();
        }
    }
    #endregion

    #region PROJECT
    public string AcquisitionSoftware
    {
        get => _acquisitionSoftware;
        set
        {
            SetProperty(ref _acquisitionSoftware, value, () => AcquisitionSoftware);
        }
    }

    public string AcquisitionDate
    {
        get => _acquistionDate;
        set
        {
            SetProperty(ref _acquistionDate, value, () => AcquisitionDate);
        }
    }

    public string AcquisitionDateTime
    {
        get => _acquistionDateTime;
        set
        {
            SetProperty(ref _acquistionDateTime, value, () => AcquisitionDateTime);
        }
    }

    public string LastModifiedSoftware
    {
        get => _lastModifiedSoftware;
        set
        {
            SetProperty(ref _lastModifiedSoftware, value, () => LastModifiedSoftware);
        }
    }

    public string RiPROCESSVersion
    {
        get => _riprocessVersion;
        set
        {
            SetProperty(ref _riprocessVersion, value, () => RiPROCESSVersion);
        }
    }

    public string LastModifiedDate
    {
        get => _lastModifiedDate;
        set
        {
            SetProperty(ref _lastModifiedDate, value, () => LastModifiedDate);
        }
    }

    public string POPMatrix
    {
        get => _popMatrix;
        set
        {
            SetProperty(ref _popMatrix, value, () => POPMatrix);
        }
    }

    public string ProjectName
    {
        get => _projectName;
        set
        {
            SetProperty(ref _projectName, value, () => ProjectName);
        }
    }

    public string AtmosphericConditions
    {
        get => _atmosphericConditions;
        set
        {
            SetProperty(ref _atmosphericConditions, value, () => AtmosphericConditions);
        }
    }

    public string ImportCRSName
    {
        get => _importcrsName;
        set
        {
            SetProperty(ref _importcrsName, value, () => ImportCRSName);
        }
    }

    public string ImportCRSCode
    {
        get => _importcrsCode;
        set
        {
            SetProperty(ref _importcrsCode, value, () => ImportCRSCode);
        }
    }

    public string ProjectCRSName
    {
        get => _porjectcrsName;
        set
        {
            SetProperty(ref _porjectcrsName, value, () => ProjectCRSName);
        }
    }

    public string ExportCRSName
    {
        get => _exportcrsName;
        set
        {
            SetProperty(ref _exportcrsName, value, () => ExportCRSName);
        }
    }

    public string ExportCRSCode
    {
        get => _exportcrsCode;
        set
        {
            SetProperty(ref _exportcrsCode, value, () => ExportCRSCode);
        }
    }

    public string ProjectCRSCode
    {
        get => _projectcrsCode;
        set
        {
            SetProperty(ref _projectcrsCode, value, () => ProjectCRSCode);
        }
    }

    public double MinimumAltitude
    {
        get => _minALt;
        set
        {
            SetProperty(ref _minALt, value, () => MinimumAltitude);
        }
    }

    public double MaximumAltitude
    {
        get => _maxALt;
        set
        {
            SetProperty(ref _maxALt, value, () => MaximumAltitude);
        }
    }

    public double RawRXPCount
    {
        get => _rawRXPCount;
        set
        {
            SetProperty(ref _rawRXPCount, value, () => RawRXPCount);
        }
    }

    public double RDBCount
    {
        get => _rdbCount;
        set
        {
            SetProperty(ref _rdbCount, value, () => RDBCount);
        }
    }

    public double TieObjects
    {
        get => _tieObjects;
        set
        {
            SetProperty(ref _tieObjects, value, () => TieObjects);
        }
    }

    public double ControlObjects
    {
        get => _controlObjects;
        set
        {
            SetProperty(ref _controlObjects, value, () => ControlObjects);
        }
    }

    public double ImageryCount
    {
        get => _imageryCount;
        set
        {
            SetProperty(ref _imageryCount, value, () => ImageryCount);
        }
    }

    public double WaveformsAvailable
    {
        get => _waveformsAvailable;
        set
        {
            SetProperty(ref _waveformsAvailable, value, () => WaveformsAvailable);
        }
    }

    /// <summary>
    /// Replacing the list through the setter notifies, but adding to or removing from the current
    /// list in place does not.
    /// </summary>
    public List<string> BoundBox
    {
        get => _boundBox;
        set
        {
            SetProperty(ref _boundBox, value, () => BoundBox);
        }
    }

    public Polygon Shape => _shape;

    #region Methods
    /// <summary>
    /// Shape is null and the altitudes are 0 when no import has run; the keys Max_Alt and Min_Alt
    /// are the names consumers see, not the property names.
    /// </summary>
    public Dictionary<string, object> ToDict()
    {
        return new Dictionary<string, object>
        {
            {"Shape", Shape },
            {"ProjectName", ProjectName },
            {"Max_Alt", MaximumAltitude},
            {"Min_Alt", MinimumAltitude}
        };
    }

    /// <summary>
    /// Casting the string to IEnumerable makes foreach yield the characters of ProjectName, one per
    /// step; a null ProjectName throws NullReferenceException.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        return ((IEnumerable)ProjectName).GetEnumerator();
    }
    #endregion Methods
    #endregion PROJECT
}
