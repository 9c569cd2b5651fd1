// Stand-in for the UnityMainThreadDispatcher helper, PimDeWitte.UnityMainThreadDispatcher (the
// helper is not here): queues actions from any thread to run on the main thread at the next frame
// of the stand-in engine.
using System;
using UnityEngine;

namespace PimDeWitte.UnityMainThreadDispatcher
{
    /// <summary>Runs actions on the main thread.</summary>
    public class UnityMainThreadDispatcher
    {
        private static readonly UnityMainThreadDispatcher instance = new UnityMainThreadDispatcher();

        /// <summary>The dispatcher.</summary>
        public static UnityMainThreadDispatcher Instance()
        {
            return instance;
        }

        /// <summary>Queues <paramref name="action"/> for the next frame (thread-safe).</summary>
        public void Enqueue(Action action)
        {
            if (action != null)
            {
                EngineLoop.Post(action);
            }
        }
    }
}
