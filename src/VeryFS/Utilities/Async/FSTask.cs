using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace VeryFS.Utilities.Async
{
    /// <summary>
    /// The framework's task-like type: <c>async FSTask</c> methods are built by
    /// <see cref="TaskMethodBuilder"/>. A task completes once, with success or an exception, and
    /// then runs each waiting continuation on the SynchronizationContext that was current when
    /// the await began (inline when that is the current one, or when there was none), as
    /// <c>await</c> on a Task does; on the main thread that is the context the frame loop pumps.
    /// </summary>
    [AsyncMethodBuilder(typeof(TaskMethodBuilder))]
    public partial class FSTask
    {
        private struct Continuation
        {
            public Action Action;
            public SynchronizationContext Context;
        }

        private static readonly FSTask CompletedInstance = new FSTask(1);

        private readonly object _gate = new object();
        private List<Continuation> _continuations;
        private int _state; // 0 pending, 1 succeeded, 2 faulted, 3 canceled
        private ExceptionDispatchInfo _error;
        private bool _observed;

        internal FSTask()
        {
        }

        private FSTask(int state)
        {
            _state = state;
        }

        /// <summary>Called with every exception of a task that nobody awaited by the next frame
        /// after it failed; when no handler is set it goes to the engine console
        /// (Debug.LogException).</summary>
        public static event Action<Exception> UnobservedException;

        /// <summary>A completed task.</summary>
        public static FSTask CompletedTask
        {
            get { return CompletedInstance; }
        }

        /// <summary>A completed task (another name of <see cref="CompletedTask"/>).</summary>
        public static FSTask Completed
        {
            get { return CompletedInstance; }
        }

        /// <summary>A completed task (another name of <see cref="CompletedTask"/>).</summary>
        public static FSTask Empty
        {
            get { return CompletedInstance; }
        }

        /// <summary>A completed task (another name of <see cref="CompletedTask"/>).</summary>
        public static FSTask Done
        {
            get { return CompletedInstance; }
        }

        public bool IsCompleted
        {
            get { return Volatile.Read(ref _state) != 0; }
        }

        public bool IsFaulted
        {
            get { return Volatile.Read(ref _state) == 2; }
        }

        public bool IsCanceled
        {
            get { return Volatile.Read(ref _state) == 3; }
        }

        /// <summary>The exception the task failed with, or null.</summary>
        public Exception Exception
        {
            get { return _error == null ? null : _error.SourceException; }
        }

        /// <summary>A pending task that <see cref="SetResult"/> completes.</summary>
        public static FSTask Create()
        {
            return new FSTask();
        }

        /// <summary>Completes a pending task; later calls do nothing.</summary>
        public void SetResult()
        {
            TrySetResult();
        }

        public static FSTask<T> FromResult<T>(T result)
        {
            var task = new FSTask<T>();
            task.TrySetResult(result);
            return task;
        }

        /// <summary>Runs the action after this task completes successfully.</summary>
        public FSTask ContinueWith(Action continuation)
        {
            return ContinueWithCore(this, continuation);
        }

        /// <summary>Runs the asynchronous continuation after this task completes successfully and
        /// completes when the continuation does.</summary>
        public FSTask ContinueWith(Func<FSTask> continuation)
        {
            return ContinueWithCore(this, continuation);
        }

        private static async FSTask ContinueWithCore(FSTask task, Action continuation)
        {
            await task;
            continuation();
        }

        private static async FSTask ContinueWithCore(FSTask task, Func<FSTask> continuation)
        {
            await task;
            await continuation();
        }

        /// <summary>Lets the task run without awaiting it; a failure is still reported.</summary>
        public void Forget()
        {
            lock (_gate)
            {
                if (_state == 0)
                {
                    AddContinuation(new Continuation { Action = ReportIfFaulted, Context = null });
                    return;
                }
            }
            ReportIfFaulted();
        }

        /// <summary>Another name of <see cref="Forget"/>.</summary>
        public void FireAndForget()
        {
            Forget();
        }

        /// <summary>The same work as a System.Threading.Tasks.Task.</summary>
        public Task AsTask()
        {
            var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            OnCompleted(() =>
            {
                if (IsCanceled)
                {
                    source.TrySetCanceled();
                }
                else if (IsFaulted)
                {
                    _observed = true;
                    source.TrySetException(Exception);
                }
                else
                {
                    source.TrySetResult(true);
                }
            });
            return source.Task;
        }

        public Awaiter GetAwaiter()
        {
            return new Awaiter(this);
        }

        internal bool TrySetResult()
        {
            return Complete(1, null, null);
        }

        internal bool TrySetException(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }
            return Complete(exception is OperationCanceledException ? 3 : 2, ExceptionDispatchInfo.Capture(exception), null);
        }

        internal bool TrySetCanceled()
        {
            return Complete(3, ExceptionDispatchInfo.Capture(new OperationCanceledException()), null);
        }

        /// <summary>Throws the stored exception, if any (the await's GetResult).</summary>
        internal void ThrowIfFailed()
        {
            if (!IsCompleted)
            {
                throw new InvalidOperationException("The FSTask has not completed yet.");
            }
            _observed = true;
            if (_error != null)
            {
                _error.Throw();
            }
        }

        internal void OnCompleted(Action continuation)
        {
            if (continuation == null)
            {
                throw new ArgumentNullException(nameof(continuation));
            }
            var item = new Continuation { Action = continuation, Context = SynchronizationContext.Current };
            lock (_gate)
            {
                if (_state == 0)
                {
                    AddContinuation(item);
                    return;
                }
            }
            Run(item);
        }

        /// <summary>Completes the task unless it already is (first calling
        /// <paramref name="onCompleting"/> under the lock, which stores a result); then runs the
        /// continuations.</summary>
        private protected bool Complete(int state, ExceptionDispatchInfo error, Action onCompleting)
        {
            List<Continuation> toRun;
            lock (_gate)
            {
                if (_state != 0)
                {
                    return false;
                }
                _error = error;
                if (onCompleting != null)
                {
                    onCompleting();
                }
                Volatile.Write(ref _state, state);
                toRun = _continuations;
                _continuations = null;
            }
            if (toRun == null)
            {
                // Nobody waits yet: if nobody has looked by the next frame, the fault is reported,
                // as it would otherwise pass unseen (fire-and-forget calls).
                if (state == 2)
                {
                    FSTaskLoop.Add(() =>
                    {
                        ReportIfFaulted();
                        return true;
                    });
                }
                return true;
            }
            foreach (var item in toRun)
            {
                Run(item);
            }
            return true;
        }

        private void AddContinuation(Continuation item)
        {
            if (_continuations == null)
            {
                _continuations = new List<Continuation>(1);
            }
            _continuations.Add(item);
        }

        /// <summary>Marks a failure as seen by someone (so it is not reported).</summary>
        internal void MarkObserved()
        {
            _observed = true;
        }

        private void ReportIfFaulted()
        {
            if (Volatile.Read(ref _state) == 2 && !_observed)
            {
                _observed = true;
                ReportUnobserved(_error.SourceException);
            }
        }

        private static void Run(Continuation item)
        {
            if (item.Context == null || item.Context == SynchronizationContext.Current)
            {
                try
                {
                    item.Action();
                }
                catch (Exception e)
                {
                    ReportUnobserved(e);
                }
            }
            else
            {
                item.Context.Post(state => ((Action)state)(), item.Action);
            }
        }

        internal static void ReportUnobserved(Exception exception)
        {
            if (exception is OperationCanceledException)
            {
                return;
            }
            var handler = UnobservedException;
            if (handler != null)
            {
                handler(exception);
            }
            else
            {
                UnityEngine.Debug.LogException(exception);
            }
        }

        /// <summary>The awaiter of <see cref="FSTask"/>.</summary>
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly FSTask _task;

            internal Awaiter(FSTask task)
            {
                _task = task;
            }

            public bool IsCompleted
            {
                get { return _task == null || _task.IsCompleted; }
            }

            public void GetResult()
            {
                if (_task != null)
                {
                    _task.ThrowIfFailed();
                }
            }

            public void OnCompleted(Action continuation)
            {
                if (_task == null)
                {
                    continuation();
                    return;
                }
                _task.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                OnCompleted(continuation);
            }
        }
    }
}
