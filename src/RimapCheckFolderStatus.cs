namespace RiMAP;

/// <summary>
/// What UtilitiesLibrary.CheckForRiMAPItems counts in a portal folder, as the number of items
/// tagged "RiMAPItem": none (publish), or the full set that a publish creates (synchronize): the
/// feature service, the projects and searcher web maps, the status and projects dashboards and the
/// searcher app. Any other count is a partial folder.
/// </summary>
internal static class RimapCheckFolderStatus
{
    public const int NoRiMAPItems = 0;
    public const int FullRiMAPItems = 6;
}
