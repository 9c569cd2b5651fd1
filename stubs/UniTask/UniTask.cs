// Stand-in for UniTask's Cysharp.Threading.Tasks.UniTask (the library is not here): an awaitable
// task with its own async method builder, backed by System.Threading.Tasks.Task; frame-based waits
// resume on PlayerLoopHelper's frame tick.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    /// <summary>An awaitable operation without a result.</summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        private readonly Task task;

        /// <summary>Wraps a task.</summary>
        public UniTask(Task task)
        {
            this.task = task;
        }

        /// <summary>The awaiter (a null task counts as completed).</summary>
        public Awaiter GetAwaiter()
        {
            return new Awaiter(task ?? Task.CompletedTask);
        }

        /// <summary>Lets the task run on without awaiting it; a failure is written to the console.</summary>
        public void Forget()
        {
            Task t = task;
            if (t != null)
            {
                t.ContinueWith(x => Console.Error.WriteLine("[UniTask] forgotten task failed: " + x.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>Waits for the task to end.</summary>
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            private readonly TaskAwaiter awaiter;

            internal Awaiter(Task task)
            {
                awaiter = task.GetAwaiter();
            }

            public bool IsCompleted
            {
                get { return awaiter.IsCompleted; }
            }

            public void GetResult()
            {
                awaiter.GetResult();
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
