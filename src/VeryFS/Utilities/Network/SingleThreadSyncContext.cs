using System.Threading;
using UnityEngine;

namespace VeryFS.Utilities.Network
{
    /// <summary>
    /// The main (engine) thread as a synchronization context: work posted from any thread, such as a
    /// socket or audio thread, runs on the main thread at the start of the next frame.
    /// </summary>
    public sealed class SingleThreadSyncContext : SynchronizationContext
    {
        private static readonly SingleThreadSyncContext instance = new SingleThreadSyncContext();

        private SingleThreadSyncContext()
        {
        }

        /// <summary>The one context of the main thread.</summary>
        public static SingleThreadSyncContext Instance
        {
            get { return instance; }
        }

        /// <summary>Queues <paramref name="d"/> to run on the main thread in the next frame.</summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            EngineLoop.Post(() => d(state));
        }
    }
}
