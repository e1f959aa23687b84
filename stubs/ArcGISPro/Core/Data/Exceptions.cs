// Stand-in for ArcGIS Pro: the geodatabase exceptions (ArcGIS.Core.Data.Exceptions).
using System;

namespace ArcGIS.Core.Data.Exceptions
{
    public class GeodatabaseException : Exception
    {
        public GeodatabaseException(string message) : base(message) { }
    }

    /// <summary>A table, feature class or relationship class that does not exist (or is not of the asked kind).</summary>
    public class GeodatabaseCatalogDatasetException : GeodatabaseException
    {
        public GeodatabaseCatalogDatasetException(string message) : base(message) { }
    }

    public class GeodatabaseFieldException : GeodatabaseException
    {
        public GeodatabaseFieldException(string message) : base(message) { }
    }

    public class GeodatabaseEnterpriseException : GeodatabaseException
    {
        public GeodatabaseEnterpriseException(string message) : base(message) { }
    }

    public class GeodatabaseNotFoundOrOpenedException : GeodatabaseException
    {
        public GeodatabaseNotFoundOrOpenedException(string message) : base(message) { }
    }
}
