/*
 * Data holders for portal results: one wraps a user's portal content object, and two mirror group
 * and folder-listing records as public fields, the folder record carrying four long counters and
 * an item array.
 */
using ArcGIS.Desktop.Core.Portal;

namespace RiMAP;

public class CurrentPortalData
{
    public PortalUserContent portalUserContent { get; set; }
}

public class PortalGroup
{
    public string id;
    public string title;
    public bool isInvitationOnly;
    public string owner;
    public string description;
    public string snippet;
    public string[] tags;
    public string phone;
    public string thumbnail;
    public string access;
}

public class PortalFolderContent
{
    public string username;
    public long total;
    public long start;
    public long num;
    public long nextStart;
    public PortalFolder currentFolder;
    public PortalItem[] items;
}
