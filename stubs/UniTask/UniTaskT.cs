// Stand-in for UniTask's Cysharp.Threading.Tasks.UniTask<T> (the library is not here): an awaitable
// task with a result and its own async method builder, backed by System.Threading.Tasks.Task<T>.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    /// <summary>An awaitable operation with a result.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> task;

        /// <summary>Wraps a task.</summary>
        public UniTask(Task<T> task)
        {
            this.task = task;
        }

        /// <summary>A task that has already completed with <paramref name="result"/>.</summary>
        public UniTask(T result)
        {
            task = Task.FromResult(result);
        }

        /// <summary>The awaiter (a null task completes with the default value).</summary>
        public Awaiter GetAwaiter()
        {
            return new Awaiter(task ?? Task.FromResult(default(T)));
        }

        /// <summary>This task as a System.Threading.Tasks.Task.</summary>
        public Task<T> AsTask()
        {
            return task ?? Task.FromResult(default(T));
        }

        /// <summary>Lets the task run on without awaiting it; a failure is written to the console.</summary>
        public void Forget()
        {
            new UniTask(task).Forget();
        }

        /// <summary>A task that completes when this one does, or is cancelled by <paramref name="token"/>.</summary>
        public UniTask<T> AttachExternalCancellation(CancellationToken token)
        {
            return new UniTask<T>(AsTask().WaitAsync(token));
        }

        /// <summary>Drops the result.</summary>
        public static implicit operator UniTask(UniTask<T> t)
        {
            return new UniTask(t.AsTask());
        }

        /// <summary>Waits for the task and gives its result.</summary>
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly TaskAwaiter<T> awaiter;

            internal Awaiter(Task<T> task)
            {
                awaiter = task.GetAwaiter();
            }

            public bool IsCompleted
            {
                get { return awaiter.IsCompleted; }
            }

            public T GetResult()
            {
                return awaiter.GetResult();
            }

            public void OnCompleted(Action continuation)
            {
                awaiter.OnCompleted(continuation);
            }

            public void UnsafeOnCompleted(Action continuation)
            {
                awaiter.UnsafeOnCompleted(continuation);
            }
        }
    }
}
