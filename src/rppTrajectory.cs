/*
 * Describes one trajectory with bindable properties and builds its path from a comma-separated
 * point file. ImportPoints runs on the ArcGIS worker thread and reads rows into 3D coordinates. It
 * connects them in file order into a WGS84 polyline held in Shape, and sets MaxAlt and MinAlt
 * through their setters so listeners hear of the change. ToDict packs the shape, name, times and
 * altitude range for export, and enumeration walks the characters of TrajName.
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

public class rppTrajectory : PropertyChangedBase, IEnumerable
{
    #region Class Members
    private int _trajNumber;
    private string _trajName;
    private string _pofxCurrentPath;
    private string _pofxId;
    private string _pofxFullPathinRPP;
    private string _poqPath;
    private string _poqId;
    private string _startTime;
    private string _stopTime;
    private string _trajDuration;
    private double _maxAlt;
    private double _minAlt;
    private Polyline _shape;
    #endregion

    #region Properties
    /// <summary>
    /// TrajNumber defaults to 0 and is not tied to any row ids read by ImportPoints.
    /// </summary>
    public int TrajNumber
    {
        get => _trajNumber;
        set
        {
            SetProperty(ref _trajNumber, value, () => TrajNumber);
        }
    }

    public string TrajName
    {
        get => _trajName;
        set
        {
            SetProperty(ref _trajName, value, () => TrajName);
        }
    }

    public string POFxCurrentPath
    {
        get => _pofxCurrentPath;
        set
        {
            SetProperty(ref _pofxCurrentPath, value, () => POFxCurrentPath);
        }
    }

    public string POFxId
    {
        get => _pofxId;
        set
        {
            SetProperty(ref _pofxId, value, () => POFxId);
        }
    }

    public string POFxFullPathinRPP
    {
        get => _pofxFullPathinRPP;
        set
        {
            SetProperty(ref _pofxFullPathinRPP, value, () => POFxFullPathinRPP);
        }
    }

    public string POQPath
    {
        get => _poqPath;
        set
        {
            SetProperty(ref _poqPath, value, () => POQPath);
        }
    }

    public string POQId
    {
        get => _poqId;
        set
        {
            SetProperty(ref _poqId, value, () => POQId);
        }
    }

    /// <summary>
    /// StartTime, StopTime and TrajDuration are stored strings, and the duration is not computed
    /// from the two times.
    /// </summary>
    public string StartTime
    {
        get => _startTime;
        set
        {
            SetProperty(ref _startTime, value, () => StartTime);
        }
    }

    public string StopTime
    {
        get => _stopTime;
        set
        {
            SetProperty(ref _stopTime, value, () => StopTime);
        }
    }

    public string TrajDuration
    {
        get => _trajDuration;
        set
        {
            SetProperty(ref _trajDuration, value, () => TrajDuration);
        }
    }

    public double MaxAlt
    {
        get => _maxAlt;
        set
        {
            SetProperty(ref _maxAlt, value, () => MaxAlt);
        }
    }

    public double MinAlt
    {
        get => _minAlt;
        set
        {
            SetProperty(ref _minAlt, value, () => MinAlt);
        }
    }

    /// <summary>
    /// Shape has no setter and stays null until ImportPoints reads at least one data row.
    /// </summary>
    public Polyline Shape => _shape;

    #endregion
    #region Class Methods
    /// <summary>
    /// Throws CalledOnWrongThreadException unless called from the worker, for example inside
    /// QueuedTask.Run. Returns the number of data rows, which is 0 for a header-only file.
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
            csvParse.SetDelimiters(",");
            // no valid delimiters here but we need "," still for other routines 
            csvParse.HasFieldsEnclosedInQuotes = false;
            // Skip the row with the column names as in from TrajectoryPts.TXT the first row.
            csvParse.ReadFields();

            var coords = new List<Coordinate3D>();
            var ids = new List<int>();

            while (!csvParse.EndOfData)
            {
                // Rows need four fields or fields[3] throws. Columns are 0 id, 1 y, 2 x, 3
                // altitude, and unparsable values become 0. Example: the row 3,48.1,16.2,420
                // becomes the vertex (16.2, 48.1, 420).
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

            if (coords.Count > 0)
            {

                // Vertices are joined in row order, so rows out of sequence produce a line that
                // jumps between them.
                var poly = PolylineBuilder.CreatePolyline(coords, SpatialReferences.WGS84);
                _shape = poly;
                MaxAlt = coords.Max((c) => c.Z);
                MinAlt = coords.Min((c) => c.Z);
            }
            return coords.Count();
        }
    }
    #endregion Class Methods
    #region Methods
    /// <summary>
    /// Shape is null and MaxAlt and MinAlt are 0 before an import; the keys Max_Alt and Min_Alt
    /// match the ones rppProject.ToDict uses.
    /// </summary>
    public Dictionary<string, object> ToDict()
    {
        return new Dictionary<string, object>
        {
            { "Shape", Shape },
            {"TrajectoryName", TrajName },
            {"StartTime", StartTime },
            {"StopTime", StopTime},
            {"Max_Alt", MaxAlt},
            {"Min_Alt", MinAlt}
        };
    }

    /// <summary>
    /// Iterator over elements
    /// </summary>
    public IEnumerator GetEnumerator()
    {
        // The elements are the characters of TrajName, and a null name throws
        // NullReferenceException.
        return ((IEnumerable)TrajName).GetEnumerator();
    }
    #endregion Methods
}
