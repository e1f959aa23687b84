// Stand-in for ArcGIS Pro: ArcGIS.Core's thread exception, event token and licence level.
using System;

namespace ArcGIS.Core
{
    /// <summary>Thrown by calls that must run on the worker thread (QueuedTask) when made on another thread.</summary>
    public class CalledOnWrongThreadException : Exception
    {
        public CalledOnWrongThreadException() : base("This method or property must be called on the thread this object was created on.") { }
        public CalledOnWrongThreadException(string message) : base(message) { }
    }

    internal static class WorkerThread
    {
        /// <summary>Throws CalledOnWrongThreadException off the QueuedTask worker thread.</summary>
        internal static void Check()
        {
            if (!ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.OnWorker)
                throw new CalledOnWrongThreadException();
        }
    }
}

namespace ArcGIS.Core.Events
{
    /// <summary>What a Subscribe call hands back, to unsubscribe with later.</summary>
    public class SubscriptionToken
    {
        public SubscriptionToken() { Id = Guid.NewGuid(); }
        public Guid Id { get; }
    }
}

namespace ArcGIS.Core.Licensing
{
    public enum LicenseLevels { Basic, Standard, Advanced }

    public static class LicenseInformation
    {
        /// <summary>The licence level the host runs under; the host sets it.</summary>
        public static LicenseLevels Level { get; set; } = LicenseLevels.Basic;
    }
}

namespace ArcGIS.Core.Data.Raster
{
    // The add-in names this namespace in using lines only; this keeps the namespace in the assembly.
    internal static class NamespaceAnchor { }
}

namespace ArcGIS.Core.Data.UtilityNetwork
{
    // The add-in names this namespace in using lines only; this keeps the namespace in the assembly.
    internal static class NamespaceAnchor { }
}

namespace ArcGIS.Core.Internal.CIM
{
    // The add-in names this namespace in using lines only; this keeps the namespace in the assembly.
    internal static class NamespaceAnchor { }
}
