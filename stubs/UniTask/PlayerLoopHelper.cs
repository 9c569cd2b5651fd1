// Stand-in for UniTask's Cysharp.Threading.Tasks.PlayerLoopHelper (the library is not here): the
// queue of frame-based waits (DelayFrame, Yield, WaitUntil, SwitchToMainThread). Update runs once a
// frame on the main thread from the stand-in engine's frame loop (UnityEngine.EngineLoop); waits
// resume inside that call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>Runs frame-based continuations on the main thread's frame tick.</summary>
    public static class PlayerLoopHelper
    {
        private static readonly object gate = new object();
        private static List<Func<bool>> waiting = new List<Func<bool>>();
        private static List<Func<bool>> spare = new List<Func<bool>>();

        static PlayerLoopHelper()
        {
            EngineLoop.FrameStarted += Update;
        }

        /// <summary>How many frames <see cref="Update"/> has run.</summary>
        public static long FrameCount { get; private set; }

        /// <summary>
        /// Queues a check that runs once every frame until it returns false (thread-safe). The
        /// first run is on the next frame.
        /// </summary>
        public static void AddAction(PlayerLoopTiming timing, Func<bool> moveNext)
        {
            lock (gate)
            {
                waiting.Add(moveNext);
            }
        }

        /// <summary>Runs <paramref name="continuation"/> once on the next frame (thread-safe).</summary>
        public static void AddContinuation(PlayerLoopTiming timing, Action continuation)
        {
            AddAction(timing, () =>
            {
                continuation();
                return false;
            });
        }

        /// <summary>Runs one frame of queued waits (the engine's frame loop calls it once a frame).</summary>
        public static void Update()
        {
            FrameCount++;
            List<Func<bool>> current;
            lock (gate)
            {
                current = waiting;
                waiting = spare;
                spare = current;
            }
            List<Func<bool>> again = new List<Func<bool>>();
            foreach (Func<bool> f in current)
            {
                bool keep;
                try
                {
                    keep = f();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("[UniTask] continuation failed: " + e);
                    keep = false;
                }
                if (keep)
                {
                    again.Add(f);
                }
            }
            current.Clear();
            lock (gate)
            {
                waiting.InsertRange(0, again);
            }
        }
    }
}
