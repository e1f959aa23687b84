// Stand-in for ArcGIS Pro: the window class that the add-in's pro windows derive from.
using System.Windows;

namespace ArcGIS.Desktop.Framework.Controls
{
    public class ProWindow : Window
    {
    }
}
