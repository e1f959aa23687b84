// Stand-in for ArcGIS Pro: ArcGIS.Core.Geometry types that keep their coordinates and spatial reference.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ArcGIS.Core.Geometry
{
    /// <summary>
    /// Geometry types that keep only coordinates and a spatial reference. SpatialReference holds
    /// nothing but a well-known id and is shared as one instance per id. Each shape can be rebuilt
    /// under another reference through a coordinate map.
    /// </summary>
    public enum GeometryType { Unknown, Point, Envelope, Multipoint, Polyline, Polygon, Multipatch, GeometryBag }

    public struct Coordinate3D
    {
        public Coordinate3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    /// <summary>A coordinate system known by its well-known id; one instance per wkid.</summary>
    public sealed class SpatialReference
    {
        private static readonly Dictionary<int, SpatialReference> _known = new Dictionary<int, SpatialReference>();

        private SpatialReference(int wkid) { Wkid = wkid; }

        public int Wkid { get; }
        public int LatestWkid => Wkid;
        /// <summary>
        /// Geographic is judged here only from the id (4326 or 4000 to 4999), whereas ArcGIS Pro
        /// reads it from the coordinate system definition.
        /// </summary>
        public bool IsGeographic => Wkid == 4326 || (Wkid >= 4000 && Wkid < 5000);
        /// <summary>
        /// The name is known only for 4326 and 3857, and any other id gives WKID_ plus the id,
        /// unlike ArcGIS Pro, which returns the coordinate system's own name. LatestWkid likewise
        /// just repeats Wkid.
        /// </summary>
        public string Name => Wkid == 4326 ? "GCS_WGS_1984" : Wkid == 3857 ? "WGS_1984_Web_Mercator_Auxiliary_Sphere" : "WKID_" + Wkid;
        /// <summary>The default tolerance: 0.001 m projected, its equivalent in degrees geographic.</summary>
        public double XYTolerance => IsGeographic ? 8.983152841195215E-09 : 0.001;

        internal static SpatialReference Get(int wkid)
        {
            // 102100, 102113 and 900913 are the older ids of Web Mercator.
            if (wkid == 102100 || wkid == 102113 || wkid == 900913)
                wkid = 3857;
            lock (_known)
            {
                if (!_known.TryGetValue(wkid, out SpatialReference sr))
                    _known[wkid] = sr = new SpatialReference(wkid);
                return sr;
            }
        }
    }

    public static class SpatialReferenceBuilder
    {
        public static SpatialReference CreateSpatialReference(int wkid)
        {
            if (wkid <= 0)
                throw new ArgumentException("Invalid wkid: " + wkid);
            return SpatialReference.Get(wkid);
        }
    }

    public static class SpatialReferences
    {
        public static SpatialReference WGS84 => SpatialReference.Get(4326);
        public static SpatialReference WebMercator => SpatialReference.Get(3857);
    }

    public abstract class Geometry
    {
        protected Geometry(SpatialReference sr) { SpatialReference = sr; }

        public SpatialReference SpatialReference { get; }
        public abstract GeometryType GeometryType { get; }
        public abstract Envelope Extent { get; }
        public abstract bool IsEmpty { get; }
        public bool HasZ { get; protected set; }

        /// <summary>Writes the geometry as Esri JSON.</summary>
        public string ToJson() => GeometryJson.Write(this);

        /// <summary>The geometry with each coordinate passed through map, under the given spatial reference.</summary>
        internal abstract Geometry WithSpatialReference(SpatialReference sr, Func<Coordinate3D, Coordinate3D> map);
    }

    public sealed class MapPoint : Geometry
    {
        internal MapPoint(double x, double y, double z, bool hasZ, SpatialReference sr) : base(sr)
        {
            X = x; Y = y; Z = z; HasZ = hasZ;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public override GeometryType GeometryType => GeometryType.Point;
        public override bool IsEmpty => double.IsNaN(X);
        public override Envelope Extent => new Envelope(X, Y, X, Y, SpatialReference);

        internal override Geometry WithSpatialReference(SpatialReference sr, Func<Coordinate3D, Coordinate3D> map)
        {
            Coordinate3D c = map(new Coordinate3D(X, Y, Z));
            return new MapPoint(c.X, c.Y, c.Z, HasZ, sr);
        }
    }

    public sealed class Envelope : Geometry
    {
        internal Envelope(double xmin, double ymin, double xmax, double ymax, SpatialReference sr) : base(sr)
        {
            XMin = Math.Min(xmin, xmax); XMax = Math.Max(xmin, xmax);
            YMin = Math.Min(ymin, ymax); YMax = Math.Max(ymin, ymax);
        }

        public double XMin { get; }
        public double YMin { get; }
        public double XMax { get; }
        public double YMax { get; }
        public double Width => XMax - XMin;
        public double Height => YMax - YMin;
        public MapPoint Center => new MapPoint((XMin + XMax) / 2, (YMin + YMax) / 2, 0, false, SpatialReference);
        public override GeometryType GeometryType => GeometryType.Envelope;
        public override bool IsEmpty => double.IsNaN(XMin);
        public override Envelope Extent => this;

        /// <summary>With asRatio the width and height are scaled about the centre, otherwise dx and dy are added on each side.</summary>
        public Envelope Expand(double dx, double dy, bool asRatio)
        {
            double hw = asRatio ? Width * dx / 2 : Width / 2 + dx;
            double hh = asRatio ? Height * dy / 2 : Height / 2 + dy;
            double cx = (XMin + XMax) / 2, cy = (YMin + YMax) / 2;
            return new Envelope(cx - hw, cy - hh, cx + hw, cy + hh, SpatialReference);
        }

        public Envelope Union(Envelope other)
        {
            if (other == null || other.IsEmpty)
                return this;
            return new Envelope(Math.Min(XMin, other.XMin), Math.Min(YMin, other.YMin), Math.Max(XMax, other.XMax), Math.Max(YMax, other.YMax), SpatialReference);
        }

        internal override Geometry WithSpatialReference(SpatialReference sr, Func<Coordinate3D, Coordinate3D> map)
        {
            Coordinate3D min = map(new Coordinate3D(XMin, YMin, 0)), max = map(new Coordinate3D(XMax, YMax, 0));
            return new Envelope(min.X, min.Y, max.X, max.Y, sr);
        }

        internal List<Coordinate3D> Ring() => new List<Coordinate3D>
        {
            new Coordinate3D(XMin, YMin, 0), new Coordinate3D(XMin, YMax, 0), new Coordinate3D(XMax, YMax, 0),
            new Coordinate3D(XMax, YMin, 0), new Coordinate3D(XMin, YMin, 0)
        };
    }

    /// <summary>Polyline and polygon: parts (paths or rings) of coordinates.</summary>
    public abstract class Multipart : Geometry
    {
        internal Multipart(IEnumerable<IEnumerable<Coordinate3D>> parts, bool hasZ, SpatialReference sr) : base(sr)
        {
            Parts3D = parts.Select(p => (IReadOnlyList<Coordinate3D>)p.ToList()).Where(p => p.Count > 0).ToList();
            HasZ = hasZ;
        }

        internal IReadOnlyList<IReadOnlyList<Coordinate3D>> Parts3D { get; }
        public override bool IsEmpty => Parts3D.Count == 0;

        public override Envelope Extent
        {
            get
            {
                var all = Parts3D.SelectMany(p => p).ToList();
                if (all.Count == 0)
                    return new Envelope(double.NaN, double.NaN, double.NaN, double.NaN, SpatialReference);
                return new Envelope(all.Min(c => c.X), all.Min(c => c.Y), all.Max(c => c.X), all.Max(c => c.Y), SpatialReference);
            }
        }
    }

    public sealed class Polyline : Multipart
    {
        internal Polyline(IEnumerable<IEnumerable<Coordinate3D>> paths, bool hasZ, SpatialReference sr) : base(paths, hasZ, sr) { }
        public override GeometryType GeometryType => GeometryType.Polyline;
        internal override Geometry WithSpatialReference(SpatialReference sr, Func<Coordinate3D, Coordinate3D> map) => new Polyline(Parts3D.Select(p => p.Select(map)), HasZ, sr);
    }

    public sealed class Polygon : Multipart
    {
        /// <summary>Rings are closed: a ring whose last point differs from its first gets the first point again.</summary>
        internal Polygon(IEnumerable<IEnumerable<Coordinate3D>> rings, bool hasZ, SpatialReference sr) : base(rings.Select(Close), hasZ, sr) { }
        public override GeometryType GeometryType => GeometryType.Polygon;
        internal override Geometry WithSpatialReference(SpatialReference sr, Func<Coordinate3D, Coordinate3D> map) => new Polygon(Parts3D.Select(p => p.Select(map)), HasZ, sr);

        private static IEnumerable<Coordinate3D> Close(IEnumerable<Coordinate3D> ring)
        {
            var list = ring.ToList();
            if (list.Count > 1 && (list[0].X != list[list.Count - 1].X || list[0].Y != list[list.Count - 1].Y))
                list.Add(list[0]);
            return list;
        }
    }
}
