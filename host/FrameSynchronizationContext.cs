using System;
using System.Collections.Generic;
using System.Threading;

namespace Host
{
    /// <summary>
    /// The main thread's SynchronizationContext, as the engine has one: posted continuations queue
    /// up and run when the frame loop pumps them, so an <c>await</c> comes back to the main thread.
    /// </summary>
    public sealed class FrameSynchronizationContext : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        private readonly int mainThreadId = Thread.CurrentThread.ManagedThreadId;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue((d, state));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { d(s); done.Set(); }, state);
                done.Wait();
            }
        }

        /// <summary>Runs what has been posted so far; what those post in turn waits for the next frame.</summary>
        public void Pump()
        {
            int count;
            lock (queue)
            {
                count = queue.Count;
            }
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback callback, object state) item;
                lock (queue)
                {
                    item = queue.Dequeue();
                }
                try
                {
                    item.callback(item.state);
                }
                catch (Exception e)
                {
                    // As in the engine, an exception thrown by an async void continuation is
                    // logged and the frame goes on.
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
