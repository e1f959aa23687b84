using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data.DDL;
using RiMAP.Properties;

namespace RiMAP.UI.RibbonTools;

internal class RefreshPortalListButton : Button
{
    /// <summary>
    /// Clicking does nothing; the portal list refreshes when its drop-down opens.
    /// </summary>
    protected override void OnClick()
    {
    }
}
