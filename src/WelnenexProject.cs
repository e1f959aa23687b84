using System;

namespace RiMAP;

/// <summary>
/// One row of the project table, read from the local geodatabase or from the feature service
/// (UtilitiesLibrary.GetRieglProjectsAsync). Id is the 1-based position in the read order, not the
/// object id. The visibility flags are only read from the portal; local projects leave them 0.
/// </summary>
public class WelnenexProject
{
    public int Id { get; set; }
    public long ObjectId { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; }
    public string ProjectType { get; set; }
    /// <summary>
    /// Text as written by the reader, so local and portal values compare equal only when both were
    /// formatted the same way.
    /// </summary>
    public string RppLastModifiedDateTime { get; set; }
    public int TrajectoryCount { get; set; }
    public int AvInProjectsDash { get; set; }
    public int AvInSearcher { get; set; }
}
