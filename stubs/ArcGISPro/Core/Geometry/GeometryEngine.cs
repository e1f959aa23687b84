// Stand-in for ArcGIS Pro: GeometryEngine with plain behaviour (projection between WGS84 and Web Mercator only), and Esri JSON geometry reading/writing.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ArcGIS.Core.Geometry
{
    public enum JsonImportFlags { jsonImportDefaults = 0, jsonImportNonTrusted = 1 }
    public enum LeftOrRightSide { LeftSide, RightSide }
    public enum LineCapType { Butt, Round, Square }

    public sealed class GeometryEngine
    {
        public static GeometryEngine Instance { get; } = new GeometryEngine();

        private GeometryEngine() { }

        public Geometry ImportFromJson(JsonImportFlags flags, string json) => GeometryJson.Read(json);

        private const double EarthRadius = 6378137.0;

        /// <summary>Projects between WGS84 and Web Mercator with the spherical formulas; other pairs keep their coordinates.</summary>
        public Geometry Project(Geometry geometry, SpatialReference outputSpatialReference)
        {
            if (geometry == null)
                throw new ArgumentNullException(nameof(geometry));
            int from = geometry.SpatialReference?.Wkid ?? 0, to = outputSpatialReference?.Wkid ?? 0;
            if (from == 4326 && to == 3857)
                return geometry.WithSpatialReference(outputSpatialReference, c => new Coordinate3D(
                    EarthRadius * c.X * Math.PI / 180, EarthRadius * Math.Log(Math.Tan(Math.PI / 4 + c.Y * Math.PI / 360)), c.Z));
            if (from == 3857 && to == 4326)
                return geometry.WithSpatialReference(outputSpatialReference, c => new Coordinate3D(
                    c.X / EarthRadius * 180 / Math.PI, (2 * Math.Atan(Math.Exp(c.Y / EarthRadius)) - Math.PI / 2) * 180 / Math.PI, c.Z));
            return geometry.WithSpatialReference(outputSpatialReference, c => c);
        }

        /// <summary>A plain polygon around the line: its extent widened by the distance.</summary>
        public Geometry SideBuffer(Geometry geometry, double distance, LeftOrRightSide side, LineCapType caps)
        {
            if (geometry == null)
                throw new ArgumentNullException(nameof(geometry));
            Envelope env = geometry.Extent.Expand(Math.Abs(distance), Math.Abs(distance), false);
            return new Polygon(new[] { env.Ring() }, false, geometry.SpatialReference);
        }

        public Geometry Union(Geometry geometry1, Geometry geometry2) => Union(new[] { geometry1, geometry2 });

        /// <summary>Merges the parts of the geometries (rings stay as they are, no dissolving).</summary>
        public Geometry Union(IEnumerable<Geometry> geometries)
        {
            var list = geometries.Where(g => g != null && !g.IsEmpty).ToList();
            if (list.Count == 0)
                return null;
            SpatialReference sr = list[0].SpatialReference;
            bool hasZ = list.All(g => g.HasZ);
            if (list.All(g => g is Envelope))
                return list.Cast<Envelope>().Aggregate((a, b) => a.Union(b));
            if (list.All(g => g is Polyline))
                return new Polyline(list.Cast<Multipart>().SelectMany(g => g.Parts3D), hasZ, sr);
            var rings = new List<IEnumerable<Coordinate3D>>();
            foreach (Geometry g in list)
            {
                if (g is Polygon pg)
                    rings.AddRange(pg.Parts3D);
                else if (g is Envelope env)
                    rings.Add(env.Ring());
                else
                    throw new ArgumentException("Union: geometries of different dimensions.");
            }
            return new Polygon(rings, hasZ, sr);
        }

        /// <summary>The centre of the geometry's extent.</summary>
        public MapPoint Centroid(Geometry geometry)
        {
            if (geometry == null)
                throw new ArgumentNullException(nameof(geometry));
            return geometry.Extent.Center;
        }

        /// <summary>No simplification: the geometry as it is.</summary>
        public Geometry Generalize(Geometry geometry, double maxDeviation, bool removeDegenerateParts, bool preserveCurves) => geometry;
    }

    internal static class GeometryJson
    {
        internal static string Write(Geometry g)
        {
            var o = new JObject();
            switch (g)
            {
                case MapPoint p:
                    o["x"] = p.X;
                    o["y"] = p.Y;
                    if (p.HasZ)
                        o["z"] = p.Z;
                    break;
                case Envelope e:
                    o["xmin"] = e.XMin;
                    o["ymin"] = e.YMin;
                    o["xmax"] = e.XMax;
                    o["ymax"] = e.YMax;
                    break;
                case Multipart m:
                    if (m.HasZ)
                        o["hasZ"] = true;
                    o[m is Polygon ? "rings" : "paths"] = new JArray(m.Parts3D.Select(part =>
                        new JArray(part.Select(c => m.HasZ ? new JArray(c.X, c.Y, c.Z) : new JArray(c.X, c.Y)))));
                    break;
            }
            if (g.SpatialReference != null)
            {
                int wkid = g.SpatialReference.Wkid;
                o["spatialReference"] = wkid == 3857 ? new JObject { ["wkid"] = 102100, ["latestWkid"] = 3857 } : new JObject { ["wkid"] = wkid };
            }
            return o.ToString(Newtonsoft.Json.Formatting.None);
        }

        internal static Geometry Read(string json)
        {
            JObject o = JObject.Parse(json);
            SpatialReference sr = null;
            if (o["spatialReference"] is JObject jsr)
            {
                JToken id = jsr["latestWkid"] ?? jsr["wkid"];
                if (id != null && id.Type == JTokenType.Integer)
                    sr = SpatialReference.Get((int)id);
            }
            bool hasZ = (bool?)o["hasZ"] ?? false;
            if (o["x"] != null)
            {
                if (o["x"].Type == JTokenType.Null)
                    return new MapPoint(double.NaN, double.NaN, double.NaN, false, sr);
                return new MapPoint((double)o["x"], (double)o["y"], (double?)o["z"] ?? 0, o["z"] != null, sr);
            }
            if (o["xmin"] != null)
                return new Envelope((double)o["xmin"], (double)o["ymin"], (double)o["xmax"], (double)o["ymax"], sr);
            if (o["rings"] is JArray rings)
                return new Polygon(Parts(rings), hasZ, sr);
            if (o["paths"] is JArray paths)
                return new Polyline(Parts(paths), hasZ, sr);
            throw new ArgumentException("Unsupported JSON geometry.");
        }

        private static IEnumerable<IEnumerable<Coordinate3D>> Parts(JArray parts) =>
            parts.Select(part => ((JArray)part).Select(pt =>
                new Coordinate3D((double)pt[0], (double)pt[1], ((JArray)pt).Count > 2 && pt[2].Type != JTokenType.Null ? (double)pt[2] : 0)).ToList()).ToList();
    }
}
