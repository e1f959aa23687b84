using System;

namespace RiMAP;

/// <summary>
/// Local state of one project-table row for the data management table. GlobalId is kept without
/// braces so it can be parsed as a Guid.
/// </summary>
public class WelnenexProjectStatus
{
    public long ObjectId { get; set; }
    public string ProjectName { get; set; }
    public string ProjectPath { get; set; }
    public string ProjectType { get; set; }
    public int NumOfRecords { get; set; }
    public int NumOfTrajectories { get; set; }
    public DateTime RppLastModifiedDate { get; set; }
    public string GlobalId { get; set; }
}
