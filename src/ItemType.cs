namespace RiMAP;

/// <summary>
/// The kind of portal item whose extent PortalLibrary.UpdateAnExtentAsync writes.
/// </summary>
public enum ItemType
{
    Webmap,
    WebApp
}
