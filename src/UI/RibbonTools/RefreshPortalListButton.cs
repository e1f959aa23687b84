/*
 * Rebuilds the portal list on click through the portal combo box registered on MainModule, and
 * does nothing if none has registered.
 */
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
    protected override void OnClick()
    {
        MainModule.PortalChosenComboBox?.UpdateCombo();
    }
}
