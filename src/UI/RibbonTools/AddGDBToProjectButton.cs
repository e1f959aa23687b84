/*
 * Ribbon button whose click only calls MainModule.AddGDBandOpenMap. It keeps no state of its own,
 * so all of its behaviour lives in that module method.
 */
using Microsoft.VisualBasic.FileIO;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data.DDL;
using RiMAP.Common;
using ArcGIS.Desktop.Core;
using log4net;
using log4net.Core;


namespace RiMAP.UI.RibbonTools
{
    internal class AddGDBToProjectButton : Button
    {
        protected override void OnClick()
        {
            MainModule.AddGDBandOpenMap();
        }
    }
}
