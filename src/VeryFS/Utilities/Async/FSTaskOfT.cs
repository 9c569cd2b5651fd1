using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace VeryFS.Utilities.Async
{
    /// <summary>
    /// An <see cref="FSTask"/> with a result: <c>async FSTask&lt;T&gt;</c> methods are built by
    /// <see cref="TaskMethodBuilder{T}"/>.
    /// </summary>
    [AsyncMethodBuilder(typeof(TaskMethodBuilder<>))]
    public class FSTask<T> : FSTask
    {
        private T _result;

        internal FSTask()
        {
        }

        /// <summary>The result; throws if the task failed or is still running.</summary>
        public T Result
        {
            get
            {
                ThrowIfFailed();
                return _result;
            }
        }

        /// <summary>A pending task that <see cref="SetResult(T)"/> completes.</summary>
        public static new FSTask<T> Create()
        {
            return new FSTask<T>();
        }

        /// <summary>A task completed with the value of the function, called now.</summary>
        public static FSTask<T> Create(Func<T> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }
            var task = new FSTask<T>();
            try
            {
                task.TrySetResult(function());
            }
            catch (Exception e)
            {
                task.TrySetException(e);
            }
            return task;
        }

        /// <summary>Completes a pending task with the result; later calls do nothing.</summary>
        public void SetResult(T result)
        {
            TrySetResult(result);
        }

        internal bool TrySetResult(T result)
        {
            return Complete(1, null, () => _result = result);
        }

        /// <summary>The same work as a System.Threading.Tasks.Task.</summary>
        public new Task<T> AsTask()
        {
            var source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            OnCompleted(() =>
            {
                if (IsCanceled)
                {
                    source.TrySetCanceled();
                }
                else if (IsFaulted)
                {
                    MarkObserved();
                    source.TrySetException(Exception);
                }
                else
                {
                    source.TrySetResult(_result);
                }
            });
            return source.Task;
        }

        /// <summary>The task itself: its continuations always come back on the context that was
        /// current at the await (the main thread), whatever the flag says.</summary>
        public new FSTask<T> ConfigureAwait(bool continueOnCapturedContext)
        {
            return this;
        }

        public new Awaiter GetAwaiter()
        {
            return new Awaiter(this);
        }

        /// <summary>The awaiter of <see cref="FSTask{T}"/>.</summary>
        public new readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly FSTask<T> _task;

            internal Awaiter(FSTask<T> task)
            {
                _task = task;
            }

            public bool IsCompleted
            {
                get { return _task == null || _task.IsCompleted; }
            }

            public T GetResult()
            {
                if (_task == null)
                {
                    return default(T);
                }
                return _task.Result;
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
