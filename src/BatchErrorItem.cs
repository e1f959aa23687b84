namespace RiMAP;

/// <summary>
/// One entry of MainModule.BatchErrorList (AddToBatchErrorList). contentType groups the entries
/// for the batch report: "project group start", "title", "detail", "summary", "rpp fail",
/// "project group end".
/// </summary>
public class BatchErrorItem
{
    public string processPhase { get; set; }
    public string projectPath { get; set; }
    public string statement { get; set; }
    public string errorVerbose { get; set; }
    public string contentType { get; set; }
}
