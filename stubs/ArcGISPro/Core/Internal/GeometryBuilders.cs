// Stand-in for ArcGIS Pro: the geometry builders the add-in calls (ArcGIS.Core.Internal.Geometry); they keep the coordinates they are given.
using System.Collections.Generic;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Core.Internal.Geometry
{
    public static class EnvelopeBuilder
    {
        /// <summary>The same corners with the given spatial reference.</summary>
        public static Envelope CreateEnvelope(Envelope envelope, SpatialReference spatialReference) =>
            (Envelope)envelope.WithSpatialReference(spatialReference, c => c);
    }

    public static class PolygonBuilder
    {
        public static Polygon CreatePolygon(IEnumerable<Coordinate3D> coordinates, SpatialReference spatialReference) =>
            new Polygon(new[] { coordinates }, true, spatialReference);

        /// <summary>The envelope's outline as one ring.</summary>
        public static Polygon CreatePolygon(Envelope envelope) =>
            new Polygon(new[] { envelope.Ring() }, false, envelope.SpatialReference);
    }

    public static class PolylineBuilder
    {
        public static Polyline CreatePolyline(IEnumerable<Coordinate3D> coordinates, SpatialReference spatialReference) =>
            new Polyline(new[] { coordinates }, true, spatialReference);
    }
}
