// Stand-in for ArcGIS Pro: the display unit environment (the project's default map linear unit).
namespace ArcGIS.Desktop.Internal.Core
{
    public class DisplayUnit
    {
        public DisplayUnit(string displayName) { DisplayName = displayName; }
        public string DisplayName { get; }
    }

    public class DisplayUnitEnvironment
    {
        public static DisplayUnitEnvironment GetEnvironment { get; } = new DisplayUnitEnvironment();

        /// <summary>A new project's default map linear unit: metres.</summary>
        public DisplayUnit DefaultMapLinearUnit { get; set; } = new DisplayUnit("Meter");
    }
}
