// Stand-in for UniTask's static waits (the library is not here): DelayFrame, Yield, WaitUntil and
// the thread switches, resumed by PlayerLoopHelper's frame tick or the thread pool.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    public readonly partial struct UniTask
    {
        /// <summary>A task that has already completed.</summary>
        public static readonly UniTask CompletedTask = new UniTask(Task.CompletedTask);

        /// <summary>Completes after <paramref name="delayFrameCount"/> frames.</summary>
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken))
        {
            int left = Math.Max(0, delayFrameCount);
            if (left == 0)
            {
                return CompletedTask;
            }
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            PlayerLoopHelper.AddAction(delayTiming, () =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    tcs.TrySetCanceled(cancellationToken);
                    return false;
                }
                left--;
                if (left > 0)
                {
                    return true;
                }
                tcs.TrySetResult(true);
                return false;
            });
            return new UniTask(tcs.Task);
        }

        /// <summary>Resumes on the next frame.</summary>
        public static YieldAwaitable Yield()
        {
            return new YieldAwaitable(PlayerLoopTiming.Update);
        }

        /// <summary>Resumes on the next frame at <paramref name="timing"/>.</summary>
        public static YieldAwaitable Yield(PlayerLoopTiming timing)
        {
            return new YieldAwaitable(timing);
        }

        /// <summary>Resumes on a thread-pool thread.</summary>
        public static SwitchToThreadPoolAwaitable SwitchToThreadPool()
        {
            return new SwitchToThreadPoolAwaitable();
        }

        /// <summary>Resumes on the main thread, at the next frame tick.</summary>
        public static YieldAwaitable SwitchToMainThread(CancellationToken cancellationToken = default(CancellationToken))
        {
            return new YieldAwaitable(PlayerLoopTiming.Update);
        }

        /// <summary>Awaits the next frame tick.</summary>
        public readonly struct YieldAwaitable
        {
            private readonly PlayerLoopTiming timing;

            internal YieldAwaitable(PlayerLoopTiming timing)
            {
                this.timing = timing;
            }

            public Awaiter GetAwaiter()
            {
                return new Awaiter(timing);
            }

            /// <summary>Resumes its continuation on the next frame tick.</summary>
            public readonly struct Awaiter : ICriticalNotifyCompletion
            {
                private readonly PlayerLoopTiming timing;

                internal Awaiter(PlayerLoopTiming timing)
                {
                    this.timing = timing;
                }

                public bool IsCompleted
                {
                    get { return false; }
                }

                public void GetResult()
                {
                }

                public void OnCompleted(Action continuation)
                {
                    PlayerLoopHelper.AddContinuation(timing, continuation);
                }

                public void UnsafeOnCompleted(Action continuation)
                {
                    PlayerLoopHelper.AddContinuation(timing, continuation);
                }
            }
        }

        /// <summary>Awaits a move to the thread pool.</summary>
        public readonly struct SwitchToThreadPoolAwaitable
        {
            public Awaiter GetAwaiter()
            {
                return new Awaiter();
            }

            /// <summary>Resumes its continuation on a thread-pool thread.</summary>
            public readonly struct Awaiter : ICriticalNotifyCompletion
            {
                public bool IsCompleted
                {
                    get { return false; }
                }

                public void GetResult()
                {
                }

                public void OnCompleted(Action continuation)
                {
                    ThreadPool.QueueUserWorkItem(_ => continuation());
                }

                public void UnsafeOnCompleted(Action continuation)
                {
                    ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null);
                }
            }
        }
    }
}
