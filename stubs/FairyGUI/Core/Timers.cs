// Stand-in for FairyGUI's Timers (the UI library is not here): repeated and delayed callbacks,
// moved on by the frame loop (Stage.inst.Tick).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A timer's callback; param is the value given to Add (or the callback itself).</summary>
    public delegate void TimerCallback(object param);

    /// <summary>Calls back after an interval, a number of times (0: until removed).</summary>
    public class Timers
    {
        private class Entry
        {
            public float interval;
            public int repeat;
            public TimerCallback callback;
            public object param;
            public float elapsed;
            public bool deleted;
        }

        private static Timers _inst;
        private readonly List<Entry> _items = new List<Entry>();

        public static int repeat;
        public static float time;
        public static bool catchCallbackExceptions = true;

        public static Timers inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = new Timers();
                    Stage.Instantiate();
                }

                return _inst;
            }
        }

        public TimerCallback Add(float interval, int repeat, TimerCallback callback)
        {
            return Add(interval, repeat, callback, null);
        }

        /// <summary>Adds (or resets) a timer; returns the callback, which Remove takes.</summary>
        public TimerCallback Add(float interval, int repeat, TimerCallback callback, object callbackParam)
        {
            if (callback == null)
            {
                return null;
            }

            Entry e = Find(callback);
            if (e == null)
            {
                e = new Entry();
                e.callback = callback;
                _items.Add(e);
            }

            e.interval = interval;
            e.repeat = repeat;
            e.param = callbackParam ?? callback;
            e.elapsed = 0;
            e.deleted = false;
            return callback;
        }

        public void CallLater(TimerCallback callback)
        {
            Add(0.001f, 1, callback);
        }

        public void CallLater(TimerCallback callback, object callbackParam)
        {
            Add(0.001f, 1, callback, callbackParam);
        }

        public void Remove(TimerCallback callback)
        {
            Entry e = Find(callback);
            if (e != null)
            {
                e.deleted = true;
                _items.Remove(e);
            }
        }

        /// <summary>Removes the timer whose callback or param this is (a callback gets its own timer as param).</summary>
        public void Remove(object callbackOrParam)
        {
            if (callbackOrParam is TimerCallback cb)
            {
                Remove(cb);
                return;
            }

            foreach (Entry e in _items.ToArray())
            {
                if (ReferenceEquals(e.param, callbackOrParam))
                {
                    e.deleted = true;
                    _items.Remove(e);
                }
            }
        }

        /// <summary>Completes after the given seconds of frame time.</summary>
        public Task SecondsAsync(float seconds)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            TimerCallback cb = null;
            cb = p => tcs.TrySetResult(true);
            Add(seconds, 1, cb);
            return tcs.Task;
        }

        /// <summary>Moves every timer on by dt seconds (called by Stage.inst.Tick).</summary>
        internal void Update(float dt)
        {
            time += dt;
            foreach (Entry e in _items.ToArray())
            {
                if (e.deleted)
                {
                    continue;
                }

                e.elapsed += dt;
                if (e.elapsed < e.interval)
                {
                    continue;
                }

                e.elapsed = e.interval > 0 ? e.elapsed % e.interval : 0;
                if (e.repeat > 0)
                {
                    e.repeat--;
                    if (e.repeat == 0)
                    {
                        e.deleted = true;
                        _items.Remove(e);
                    }
                }

                repeat = e.repeat;
                try
                {
                    e.callback(e.param);
                }
                catch (Exception ex)
                {
                    if (!catchCallbackExceptions)
                    {
                        throw;
                    }

                    Debug.LogWarning("FairyGUI: timer(internal=" + e.interval + ", repeat=" + e.repeat + ") callback error > " + ex);
                }
            }
        }

        private Entry Find(TimerCallback callback)
        {
            foreach (Entry e in _items)
            {
                if (e.callback == callback)
                {
                    return e;
                }
            }

            return null;
        }
    }
}
