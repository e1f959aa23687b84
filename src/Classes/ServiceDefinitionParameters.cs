namespace RiMAP
{
    /// <summary>
    /// Spatial reference of a REST geometry or extent.
    /// </summary>
    public class SpatRef
    {
        public int wkid;
        public int latestWkid;
    }

    /// <summary>
    /// Extent of a REST service definition.
    /// </summary>
    public class ServiceExtent
    {
        public double xmin;
        public double ymin;
        public double xmax;
        public double ymax;
        public SpatRef spatialReference;
    }

    /// <summary>
    /// Body of the admin updateDefinition call: the service's new initial extent.
    /// </summary>
    public class UpdateServiceDefinitionParameters
    {
        public ServiceExtent initialExtent = new ServiceExtent();
    }
}
