using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Hotfix.Tests
{
    /// <summary>
    /// The main thread's context while a test runs frames itself, as the host's does: what is
    /// posted (an await coming back) runs at the next frame.
    /// </summary>
    internal sealed class FrameContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            posted.Enqueue((d, state));
        }

        /// <summary>Runs one frame of a tenth of a second.</summary>
        public void Frame()
        {
            Pump();
            EngineLoop.Tick(0.1f);
            Pump();
            Thread.Sleep(2);
        }

        private void Pump()
        {
            int count = posted.Count;
            for (int i = 0; i < count && posted.TryDequeue(out var item); i++)
            {
                item.Item1(item.Item2);
            }
        }
    }
}
