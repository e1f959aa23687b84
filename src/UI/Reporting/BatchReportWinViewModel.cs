/*
 * Declares a view model with no fields or behavior beyond an empty parameterless constructor.
 */
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Controls;
using System.Windows;

namespace RiMAP.UI.Reporting;
internal class BatchReportWinViewModel
{
    public BatchReportWinViewModel()
    {

    }
}
