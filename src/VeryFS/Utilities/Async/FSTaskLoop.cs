using System;
using System.Collections.Generic;
using System.Threading;

namespace VeryFS.Utilities.Async
{
    /// <summary>
    /// The frame clock of <see cref="FSTask"/>'s frame waits (NextFrame, DelayFrame, When): every
    /// <see cref="FrameMilliseconds"/> it posts one step of the waiting checks to each waiter's
    /// SynchronizationContext (the main thread's, pumped by the frame loop), at most one post
    /// outstanding per context, so a check never runs twice in one pump. Waiters registered with
    /// no context are stepped on the clock's own thread.
    /// </summary>
    internal static class FSTaskLoop
    {
        /// <summary>The frame length of the clock, about 60 frames a second.</summary>
        public const int FrameMilliseconds = 16;

        private sealed class Lane
        {
            public readonly SynchronizationContext Context;
            public List<Func<bool>> Waiting = new List<Func<bool>>();
            public bool Posted;

            public Lane(SynchronizationContext context)
            {
                Context = context;
            }
        }

        private static readonly object Gate = new object();
        private static readonly List<Lane> Lanes = new List<Lane>();
        private static Timer _clock;
        private static bool _running;

        /// <summary>Adds a check that runs once a frame until it returns true.</summary>
        public static void Add(Func<bool> step)
        {
            var context = SynchronizationContext.Current;
            lock (Gate)
            {
                Lane lane = null;
                foreach (var item in Lanes)
                {
                    if (item.Context == context)
                    {
                        lane = item;
                        break;
                    }
                }
                if (lane == null)
                {
                    lane = new Lane(context);
                    Lanes.Add(lane);
                }
                lane.Waiting.Add(step);
                if (_clock == null)
                {
                    _clock = new Timer(OnClock, null, Timeout.Infinite, Timeout.Infinite);
                }
                if (!_running)
                {
                    _running = true;
                    _clock.Change(FrameMilliseconds, FrameMilliseconds);
                }
            }
        }

        private static void OnClock(object state)
        {
            var due = new List<Lane>();
            lock (Gate)
            {
                bool any = false;
                foreach (var lane in Lanes)
                {
                    if (lane.Waiting.Count == 0)
                    {
                        continue;
                    }
                    any = true;
                    if (!lane.Posted)
                    {
                        lane.Posted = true;
                        due.Add(lane);
                    }
                }
                if (!any && _running)
                {
                    _running = false;
                    _clock.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            foreach (var lane in due)
            {
                if (lane.Context == null)
                {
                    Step(lane);
                }
                else
                {
                    lane.Context.Post(s => Step((Lane)s), lane);
                }
            }
        }

        private static void Step(Lane lane)
        {
            List<Func<bool>> steps;
            lock (Gate)
            {
                steps = lane.Waiting;
                lane.Waiting = new List<Func<bool>>();
                lane.Posted = false;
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
                    // Steps added while these ran come after them, as they were added later.
                    keep.AddRange(lane.Waiting);
                    lane.Waiting = keep;
                }
            }
        }
    }
}
