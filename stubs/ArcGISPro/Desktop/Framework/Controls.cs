// Stand-in for ArcGIS Pro: the tab item that a pane's header strip lists.
namespace ArcGIS.Desktop.Framework.Controls
{
    public class TabControl
    {
        public string Text { get; set; }
        public bool IsVisible { get; set; }
    }
}
