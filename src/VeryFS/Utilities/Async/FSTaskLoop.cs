using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeryFS.Utilities.Async
{
    /// <summary>
    /// The frame clock of <see cref="FSTask"/>'s frame waits (NextFrame, DelayFrame, When): each
    /// waiting check runs once a frame, at the start of the engine's frame
    /// (<see cref="EngineLoop.FrameStarted"/>, on the main thread), until it reports done. A check
    /// added during a frame first runs on the next one.
    /// </summary>
    internal static class FSTaskLoop
    {
        private static readonly object Gate = new object();
        private static List<Func<bool>> _waiting = new List<Func<bool>>();
        private static bool _hooked;

        /// <summary>Adds a check that runs once a frame until it returns true (thread-safe).</summary>
        public static void Add(Func<bool> step)
        {
            lock (Gate)
            {
                _waiting.Add(step);
                if (!_hooked)
                {
                    _hooked = true;
                    EngineLoop.FrameStarted += Step;
                }
            }
        }

        private static void Step()
        {
            List<Func<bool>> steps;
            lock (Gate)
            {
                if (_waiting.Count == 0)
                {
                    return;
                }
                steps = _waiting;
                _waiting = new List<Func<bool>>();
            }
            var keep = new List<Func<bool>>();
            foreach (var step in steps)
            {
                bool done;
                try
                {
                    done = step();
                }
                catch (Exception e)
                {
                    FSTask.ReportUnobserved(e);
                    done = true;
                }
                if (!done)
                {
                    keep.Add(step);
                }
            }
            if (keep.Count > 0)
            {
                lock (Gate)
                {
                    // Checks added while these ran come after them, as they were added later.
                    keep.AddRange(_waiting);
                    _waiting = keep;
                }
            }
        }
    }
}
