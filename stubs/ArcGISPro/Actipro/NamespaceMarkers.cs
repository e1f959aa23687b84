// Stand-in for the Actipro controls that come with ArcGIS Pro: docking namespaces the add-in names in
// using lines but takes no type from. One internal type in each puts the namespace in the assembly.
namespace ActiproSoftware.Windows.Controls.Docking { internal static class NamespaceMarker { } }
namespace ActiproSoftware.Windows.Controls.Docking.Serialization { internal static class NamespaceMarker { } }
