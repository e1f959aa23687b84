namespace RiMAP;

/// <summary>
/// A layer or table of the RiMAP feature service: its name and its sublayer id
/// (MainModule.FSlayers, read by UtilitiesLibrary.getFSlayerID).
/// </summary>
public class PortalFeatureServiceLayer
{
    public string name;
    public int id;
}
