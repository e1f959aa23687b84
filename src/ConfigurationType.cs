namespace RiMAP;

/// <summary>
/// Where a RimapConfiguration was read from: the local workspace geodatabase or the portal folder.
/// </summary>
public enum ConfigurationType
{
    Local,
    Portal
}
