namespace RiMAP.SharingDataContracts
{
    /// <summary>
    /// Answer of portals/self: id is the organization id.
    /// </summary>
    public class PortalSelf
    {
        public string id;
        public string name;
        public string urlKey;
    }

    /// <summary>
    /// Answer of portals/{orgId}/isServiceNameAvailable.
    /// </summary>
    public class AvailableResult
    {
        public bool available;
    }
}
