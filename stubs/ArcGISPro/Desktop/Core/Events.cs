// Stand-in for ArcGIS Pro: project and portal events; each keeps its subscribers and the host publishes it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ArcGIS.Desktop.Core.Events
{
    /// <summary>The subscribers of one event. Subscribe returns a token whose Dispose unsubscribes.</summary>
    internal sealed class Subscribers<T> where T : Delegate
    {
        /// <summary>
        /// The list keeps a strong reference to every handler, so a subscriber stays alive until it
        /// is removed; ArcGIS Pro keeps only a weak reference unless the subscriber passes
        /// keepSubscriberAlive as true.
        /// </summary>
        private readonly List<T> _list = new List<T>();

        public IDisposable Add(T handler)
        {
            lock (_list) _list.Add(handler);
            return new Token(() => Remove(handler));
        }

        public void Remove(T handler) { lock (_list) _list.Remove(handler); }

        public T[] Snapshot() { lock (_list) return _list.ToArray(); }

        private sealed class Token : IDisposable
        {
            private Action _dispose;
            public Token(Action dispose) { _dispose = dispose; }
            public void Dispose() { _dispose?.Invoke(); _dispose = null; }
        }
    }

    public class ProjectEventArgs : EventArgs
    {
        public ProjectEventArgs(Project project) { Project = project; }
        public Project Project { get; }
    }

    public class ProjectClosingEventArgs : ProjectEventArgs
    {
        public ProjectClosingEventArgs(Project project) : base(project) { }
        public bool Cancel { get; set; }
    }

    public class ActivePortalChangedEventArgs : EventArgs
    {
        public ActivePortalChangedEventArgs(ArcGISPortal activePortal) { ActivePortal = activePortal; }
        public ArcGISPortal ActivePortal { get; }
    }

    public class PortalSignOnChangedEventArgs : EventArgs
    {
        public PortalSignOnChangedEventArgs(ArcGISPortal portal, bool isSignedOn) { Portal = portal; IsSignedOn = isSignedOn; }
        public ArcGISPortal Portal { get; }
        public bool IsSignedOn { get; }
    }

    public static class ProjectOpenedEvent
    {
        private static readonly Subscribers<Action<ProjectEventArgs>> _subs = new Subscribers<Action<ProjectEventArgs>>();
        public static IDisposable Subscribe(Action<ProjectEventArgs> action) => _subs.Add(action);
        public static void Unsubscribe(Action<ProjectEventArgs> action) => _subs.Remove(action);
        public static void Publish(ProjectEventArgs args) { foreach (var a in _subs.Snapshot()) a(args); }
    }

    public static class ProjectClosingEvent
    {
        private static readonly Subscribers<Func<ProjectClosingEventArgs, Task>> _subs = new Subscribers<Func<ProjectClosingEventArgs, Task>>();
        public static IDisposable Subscribe(Func<ProjectClosingEventArgs, Task> func) => _subs.Add(func);
        public static void Unsubscribe(Func<ProjectClosingEventArgs, Task> func) => _subs.Remove(func);
        public static async Task Publish(ProjectClosingEventArgs args) { foreach (var f in _subs.Snapshot()) await f(args); }
    }

    public static class ActivePortalChangedEvent
    {
        private static readonly Subscribers<Action<ActivePortalChangedEventArgs>> _subs = new Subscribers<Action<ActivePortalChangedEventArgs>>();
        public static IDisposable Subscribe(Action<ActivePortalChangedEventArgs> action) => _subs.Add(action);
        public static void Unsubscribe(Action<ActivePortalChangedEventArgs> action) => _subs.Remove(action);
        public static void Publish(ActivePortalChangedEventArgs args) { foreach (var a in _subs.Snapshot()) a(args); }
    }

    public static class PortalSignOnChangedEvent
    {
        private static readonly Subscribers<Action<PortalSignOnChangedEventArgs>> _subs = new Subscribers<Action<PortalSignOnChangedEventArgs>>();
        public static IDisposable Subscribe(Action<PortalSignOnChangedEventArgs> action) => _subs.Add(action);
        public static void Unsubscribe(Action<PortalSignOnChangedEventArgs> action) => _subs.Remove(action);
        public static void Publish(PortalSignOnChangedEventArgs args) { foreach (var a in _subs.Snapshot()) a(args); }
    }
}
