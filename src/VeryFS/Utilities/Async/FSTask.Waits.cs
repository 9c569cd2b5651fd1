using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace VeryFS.Utilities.Async
{
    /// <summary>The waits of <see cref="FSTask"/>: time, frames, conditions, threads, groups.</summary>
    public partial class FSTask
    {
        /// <summary>Completes on the first frame that starts at least the given number of
        /// milliseconds of engine (unscaled) time later; at the earliest on the next frame, so a
        /// zero delay still lets a frame pass.</summary>
        public static FSTask Delay(int millisecondsDelay)
        {
            return Delay(millisecondsDelay, CancellationToken.None);
        }

        public static FSTask Delay(TimeSpan delay)
        {
            return Delay((int)Math.Max(0, Math.Min(int.MaxValue, delay.TotalMilliseconds)), CancellationToken.None);
        }

        public static FSTask Delay(int millisecondsDelay, CancellationToken cancellationToken)
        {
            if (millisecondsDelay <= 0)
            {
                return DelayFrame(1, cancellationToken);
            }
            var task = new FSTask();
            double due = Time.unscaledTime + millisecondsDelay / 1000d;
            FSTaskLoop.Add(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    task.TrySetCanceled();
                    return true;
                }
                if (Time.unscaledTime < due)
                {
                    return false;
                }
                task.TrySetResult();
                return true;
            });
            return task;
        }

        /// <summary>Completes on the next frame.</summary>
        public static FSTask NextFrame()
        {
            return DelayFrame(1, CancellationToken.None);
        }

        /// <summary>Completes on the next frame.</summary>
        public static FSTask Yield()
        {
            return DelayFrame(1, CancellationToken.None);
        }

        /// <summary>Completes after the given number of frames (at least one).</summary>
        public static FSTask DelayFrame(int frames)
        {
            return DelayFrame(frames, CancellationToken.None);
        }

        public static FSTask DelayFrame(int frames, CancellationToken cancellationToken)
        {
            var task = new FSTask();
            int left = Math.Max(1, frames);
            FSTaskLoop.Add(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    task.TrySetCanceled();
                    return true;
                }
                left--;
                if (left > 0)
                {
                    return false;
                }
                task.TrySetResult();
                return true;
            });
            return task;
        }

        /// <summary>Completes on the first frame (this one included) on which the condition holds;
        /// the condition is checked once a frame on the caller's thread.</summary>
        public static FSTask When(Func<bool> condition)
        {
            return WaitUntil(condition, CancellationToken.None);
        }

        /// <summary>Completes on the first frame (this one included) on which the condition holds.</summary>
        public static FSTask WaitUntil(Func<bool> condition)
        {
            return WaitUntil(condition, CancellationToken.None);
        }

        public static FSTask WaitUntil(Func<bool> condition, CancellationToken cancellationToken)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }
            if (condition())
            {
                return CompletedInstance;
            }
            var task = new FSTask();
            FSTaskLoop.Add(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    task.TrySetCanceled();
                    return true;
                }
                bool done;
                try
                {
                    done = condition();
                }
                catch (Exception e)
                {
                    task.TrySetException(e);
                    return true;
                }
                if (done)
                {
                    task.TrySetResult();
                }
                return done;
            });
            return task;
        }

        /// <summary>Completes on the first frame on which the condition no longer holds.</summary>
        public static FSTask WaitWhile(Func<bool> condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }
            return WaitUntil(() => !condition(), CancellationToken.None);
        }

        /// <summary>Runs the action on a new background thread; the task completes when it ends.</summary>
        public static FSTask ThreadStart(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            var task = new FSTask();
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                    task.TrySetResult();
                }
                catch (Exception e)
                {
                    task.TrySetException(e);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return task;
        }

        public static FSTask WhenAll(params FSTask[] tasks)
        {
            return WhenAllCore(new List<FSTask>(tasks));
        }

        public static FSTask<T[]> WhenAll<T>(IEnumerable<FSTask<T>> tasks)
        {
            return WhenAllCore(new List<FSTask<T>>(tasks));
        }

        private static async FSTask WhenAllCore(List<FSTask> tasks)
        {
            foreach (var task in tasks)
            {
                await task;
            }
        }

        private static async FSTask<T[]> WhenAllCore<T>(List<FSTask<T>> tasks)
        {
            var results = new T[tasks.Count];
            for (int i = 0; i < tasks.Count; i++)
            {
                results[i] = await tasks[i];
            }
            return results;
        }
    }
}
