using ArcGIS.Core.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RiMAP;

/// <summary>
/// What one side of RiMAP holds: the projects plus, for Local, the geodatabase path and the
/// overview and trajectory fields, and for Portal, the folder, the item ids and urls and the field
/// counts of the feature service layers. Members the other side does not fill stay null or 0.
/// </summary>
public class RimapConfiguration
{
    public ConfigurationType ConfigurationType { get; set; }
    public ObservableCollection<WelnenexProject> Projects { get; } = new ObservableCollection<WelnenexProject>();

    #region Local
    public string GeodatabasePath { get; set; }
    public IReadOnlyList<Field> OverviewFields { get; set; }
    public IReadOnlyList<Field> TrajectoryFields { get; set; }
    #endregion

    #region Portal
    public string RiMAPFolderID { get; set; }
    public string FeatureServiceItemId { get; set; }
    public string FeatureServiceUrl { get; set; }
    public string ProjectsWebMapItemId { get; set; }
    public string ProjectsWebMapUrl { get; set; }
    public string SearcherWebMapItemId { get; set; }
    public string SearcherWebMapUrl { get; set; }
    public string SearcherWebAppItemId { get; set; }
    public string SearcherWebAppUrl { get; set; }
    public string ProjectsDashboardItemId { get; set; }
    public string ProjectsDashboardUrl { get; set; }
    /// <summary>
    /// Ids of the projects whose status dashboard link is in the projects dashboard.
    /// </summary>
    public string[] StashDashinProjDashIdList { get; set; }
    public int OverviewFieldCount { get; set; }
    public int TrajectoryFieldCount { get; set; }
    #endregion
}
