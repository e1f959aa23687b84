/*
 * Holds one workspace's settings as plain string properties, with no validation or change
 * notification.
 */
namespace RiMAP
{
    public class WorkspaceConfig
    {
        public string WorkspaceName { get; set; }
        public string WorkspaceFolder { get; set; }
        public string FileGDBPath { get; set; }
        public string DbPlatform { get; set; }
        public string DbConnectionPath { get; set; }
        public string RegisteredPortalPath { get; set; }
        public string PortalFolder { get; set; }
        public string Accessible { get; set; }
    }
}
