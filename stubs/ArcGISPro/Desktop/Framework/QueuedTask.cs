// Stand-in for ArcGIS Pro: its worker thread (QueuedTask) and the progressors that jobs on it report to.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace ArcGIS.Desktop.Framework.Threading.Tasks
{
    /// <summary>
    /// Runs work on one long-lived worker thread that takes it from a queue. Work started on the
    /// worker runs at once, in line; awaits inside work come back to the worker.
    /// </summary>
    public static class QueuedTask
    {
        private static readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        [ThreadStatic] private static bool _onWorker;

        static QueuedTask()
        {
            new Thread(() =>
            {
                _onWorker = true;
                SynchronizationContext.SetSynchronizationContext(new WorkerContext());
                foreach (Action work in _queue.GetConsumingEnumerable())
                    work();
            }) { IsBackground = true, Name = "QueuedTask worker" }.Start();
        }

        public static bool OnWorker => _onWorker;

        public static Task Run(Action action, CancelableProgressor progressor = null, TaskCreationOptions creationOptions = TaskCreationOptions.None)
            => Start(() => { action(); return true; });

        public static Task Run(Action action, TaskCreationOptions creationOptions)
            => Run(action, null, creationOptions);

        public static Task<T> Run<T>(Func<T> function, CancelableProgressor progressor = null, TaskCreationOptions creationOptions = TaskCreationOptions.None)
            => Start(function);

        public static Task Run(Func<Task> function, CancelableProgressor progressor = null, TaskCreationOptions creationOptions = TaskCreationOptions.None)
            => Start(function).Unwrap();

        public static Task<T> Run<T>(Func<Task<T>> function, CancelableProgressor progressor = null, TaskCreationOptions creationOptions = TaskCreationOptions.None)
            => Start(function).Unwrap();

        private static Task<T> Start<T>(Func<T> function)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action work = () =>
            {
                try { completion.SetResult(function()); }
                catch (Exception e) { completion.SetException(e); }
            };
            if (_onWorker)
                work();
            else
                _queue.Add(work);
            return completion.Task;
        }

        /// <summary>Sends the continuations of awaits made on the worker back to its queue.</summary>
        private sealed class WorkerContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => _queue.Add(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_onWorker) d(state);
                else Start(() => { d(state); return true; }).Wait();
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>The progress a job reports: value, max, message and status, and its cancellation token.</summary>
    public class CancelableProgressor
    {
        private readonly Action _changed;
        private uint _value;
        private uint _max;
        private string _message;
        private string _status;

        internal CancelableProgressor(CancellationToken token, Action changed)
        {
            CancellationToken = token;
            _changed = changed;
        }

        public CancellationToken CancellationToken { get; }
        public uint Value { get => _value; set { _value = value; _changed(); } }
        public uint Max { get => _max; set { _max = value; _changed(); } }
        public string Message { get => _message; set { _message = value; _changed(); } }
        public string Status { get => _status; set { _status = value; _changed(); } }
    }

    /// <summary>
    /// Makes a progressor and the token source that cancels it. The action given is called with the
    /// progressor each time its value, max, message or status is set.
    /// </summary>
    public class CancelableProgressorSource : IDisposable
    {
        public CancelableProgressorSource() : this((Action<CancelableProgressor>)null) { }

        public CancelableProgressorSource(ProgressDialog progressDialog) : this((Action<CancelableProgressor>)null)
        {
            Progressor.Message = progressDialog?.Message;
        }

        public CancelableProgressorSource(Action<CancelableProgressor> progressorAction)
        {
            Progressor = new CancelableProgressor(CancellationTokenSource.Token, () => progressorAction?.Invoke(Progressor));
        }

        public CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();
        public CancelableProgressor Progressor { get; }
        public uint Value { get => Progressor.Value; set => Progressor.Value = value; }
        public uint Max { get => Progressor.Max; set => Progressor.Max = value; }
        public string Message { get => Progressor.Message; set => Progressor.Message = value; }
        public string Status { get => Progressor.Status; set => Progressor.Status = value; }

        public void Dispose() => CancellationTokenSource.Dispose();
    }

    /// <summary>A progress dialog; the stand-in shows nothing and keeps its message.</summary>
    public class ProgressDialog
    {
        public ProgressDialog(string message, bool option = false)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
