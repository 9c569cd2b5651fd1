/*
 * Runs frame-counted and unscaled-time timers from a lazily created singleton hooked to
 * AppModule.onUpdate. The Frame* and Time* methods take a TimerEvent from a pool, give it a fresh
 * nonzero id and place it in the running map. That id is the handle for Pause, Resume and Clear,
 * and ClearAll removes every timer registered with a given handler. Each update first advances all
 * timers and queues their due callbacks, then drops finished timers from the map, invokes the
 * queued callbacks, and finally returns the finished timers to the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class TimerEvent
    {
        public int id;
        public bool isFrameEvent;
        public float timeInterval;
        public float curTime;
        public int frameInterval;
        public int curFrame;
        /// <summary>
        /// loopTimes -1 repeats forever; otherwise the timer finishes after that many calls.
        /// runtimes counts the calls made so far and is the value passed to callback1.
        /// </summary>
        public int loopTimes;
        public int runtimes;
        /// <summary>
        /// handler is compared by reference in ClearAll, so one owner can cancel all of its timers
        /// at once.
        /// </summary>
        public object handler;
        public Action callback;
        public Action<int> callback1;
        /// <summary>
        /// A paused timer accumulates neither time nor frames, so it resumes where it stopped.
        /// </summary>
        public bool isPause;

        public TimerEvent()
        {
            Reset();
        }

        public void Reset( )
        {
            id = 0;
            isFrameEvent = false;
            timeInterval = 0;
            curTime = 0;
            frameInterval = 0;
            curFrame = 0;
            loopTimes = 0;
            runtimes = 0;
            handler = null;
            callback = null;
            callback1 = null;
            isPause = false;
        }
    }

    public class TimerSystem
    {
        private static TimerSystem s_TimerSystem;

        public static TimerSystem Instance
        {
            get
            {
                if (s_TimerSystem == null)
                {
                    s_TimerSystem = new TimerSystem();
                    s_TimerSystem.OnInitialize();
                }
                return s_TimerSystem;
            }
        }
        private Stack<TimerEvent> stack;
        private Dictionary<int, TimerEvent> runningEventMap;
        private int runningCount;

        private TimerSystem()
        {
        }

        private void OnInitialize()
        {
            AppModule.onUpdate += Update;
            runningCount = 0;
            stack = new Stack<TimerEvent>();
            runningEventMap = new Dictionary<int, TimerEvent>();
            needRecycleEvts = new List<TimerEvent>();
            needDoCallbackEvts = new List<TimerEvent>();
            needDoCallbackEvtParams = new List<int>();
        }

        List<TimerEvent> needRecycleEvts = null;
        List<TimerEvent> needDoCallbackEvts = null;
        List<int> needDoCallbackEvtParams = null;
        private void Update()
        {
            needRecycleEvts.Clear();
            needDoCallbackEvts.Clear();
            needDoCallbackEvtParams.Clear();
            // Callbacks are only queued here and run after the loop, so a callback may start or
            // clear timers without changing runningEventMap during enumeration.
            foreach (var kv in runningEventMap)
            {
                TimerEvent evt = kv.Value;
                if (evt.isPause)
                    continue;
                if(evt.isFrameEvent)
                {
                    ++evt.curFrame;
                    // With frameInterval 3, curFrame reaches 1, 2 and 3 on successive updates and
                    // fires on the third. A frameInterval of 0 or 1 fires every update.
                    if (evt.curFrame < evt.frameInterval)
                        continue;
                    ++evt.runtimes;
                    evt.curFrame = 0;

                    needDoCallbackEvts.Add(evt);
                    needDoCallbackEvtParams.Add(evt.runtimes);

                    if (evt.loopTimes == -1)
                        continue;
                    if (evt.runtimes < evt.loopTimes)
                        continue;
                    needRecycleEvts.Add(evt);
                }
                else
                {
                    // Unscaled time keeps time timers running when Time.timeScale is 0 or changed.
                    evt.curTime += Time.unscaledDeltaTime;
                    if (evt.curTime < evt.timeInterval)
                        continue;
                    // Catches up after long frames: with an interval of 0.5 and 1.3s accumulated,
                    // there are 2 calls with counts runtimes+1 and +2, and 0.3 carries over. A
                    // timeInterval of 0 or less fires once per update.
                    int cur_runtimes = evt.timeInterval > 0 ? (int)(evt.curTime / evt.timeInterval) : 1;
                    if (evt.loopTimes != -1)
                    {
                        // Caps the calls at the remaining count: with loopTimes 3, runtimes 2 and
                        // four intervals accumulated, only one call is queued before the timer
                        // finishes.
                        cur_runtimes = Math.Min(cur_runtimes, evt.loopTimes - evt.runtimes);
                    }
                    var tmp = evt.runtimes;
                    evt.runtimes += cur_runtimes;
                    evt.curTime = evt.curTime - (evt.timeInterval * cur_runtimes);

                    for(int i = 0; i < cur_runtimes; i++)
                    {
                        needDoCallbackEvts.Add(evt);
                        needDoCallbackEvtParams.Add(tmp + i + 1);
                    }

                    if (evt.loopTimes == -1)
                        continue;
                    if (evt.runtimes < evt.loopTimes)
                        continue;
                    needRecycleEvts.Add(evt);
                }
            }

            // Finished timers leave the map before the callbacks, so inside its last callback the
            // timer's id is already free and may be reused by a new timer. They return to the
            // pool only after all callbacks have run.
            for (int i = 0; i < needRecycleEvts.Count; i++)
            {
                runningEventMap.Remove(needRecycleEvts[i].id);
            }
            for (int i = 0; i < needDoCallbackEvts.Count; i++)
            {
                // Once timers use callback, and loop timers use callback1, which receives the call
                // count, e.g. 1, 2 and 3 for a three-loop timer.
                needDoCallbackEvts[i].callback?.Invoke();
                needDoCallbackEvts[i].callback1?.Invoke(needDoCallbackEvtParams[i]);
            }
            for (int i = 0; i < needRecycleEvts.Count; i++)
            {
                stack.Push(needRecycleEvts[i]);
            }
            
        }

        /// <summary>
        /// FrameOnce and TimeOnce set loopTimes to 1 and use callback. FrameLoop and TimeLoop take
        /// loopTimes, with -1 meaning endless, and use callback1.
        /// </summary>
        public int FrameOnce(object handler, int frameInterval, Action callback = null)
        {
            var evt = Allocate();
            evt.isFrameEvent = true;
            evt.frameInterval = frameInterval;
            evt.handler = handler;
            evt.callback = callback;
            evt.loopTimes = 1;
            return evt.id;
        }

        public int FrameLoop(object handler,int frameInterval,int loopTimes = -1,Action<int> callback = null)
        {
            var evt = Allocate();
            evt.isFrameEvent = true;
            evt.frameInterval = frameInterval;
            evt.handler = handler;
            evt.callback1 = callback;
            evt.loopTimes = loopTimes;
            return evt.id;
        }

        /// <summary>
        /// timeInterval is in seconds of unscaled time, and a value of 0 or less fires on the next
        /// update.
        /// </summary>
        public int TimeOnce(object handler, float timeInterval, Action callback = null)
        {
            var evt = Allocate();
            evt.isFrameEvent = false;
            evt.timeInterval = timeInterval;
            evt.handler = handler;
            evt.callback = callback;
            evt.loopTimes = 1;
            return evt.id;
        }

        public int TimeLoop(object handler, float timeInterval, int loopTimes = -1, Action<int> callback = null)
        {
            var evt = Allocate();
            evt.isFrameEvent = false;
            evt.timeInterval = timeInterval;
            evt.handler = handler;
            evt.callback1 = callback;
            evt.loopTimes = loopTimes;
            return evt.id;
        }

        public void Pause(int eventId)
        {
            // Unknown or finished ids are ignored.
            if (runningEventMap.ContainsKey(eventId))
            {
                runningEventMap[eventId].isPause = true;
            }
        }

        public void Resume(int eventId)
        {
            if (runningEventMap.ContainsKey(eventId))
            {
                runningEventMap[eventId].isPause = false;
            }
        }

        public void Clear(int eventId)
        {
            // Id 0 is never handed out, so callers can keep 0 as "no timer" and pass it here
            // harmlessly.
            if (eventId == 0)
                return;
            if (runningEventMap.ContainsKey(eventId))
            {
                // After this the id may be given to a new timer, so callers should drop it once it
                // is cleared.
                Recycle(runningEventMap[eventId]);
            }
        }

        public void ClearAll(object handler)
        {
            // Matches are collected first because removing entries from the dictionary inside its
            // foreach would throw.
            List<TimerEvent> removeKey = new List<TimerEvent>();
            foreach (var kv in runningEventMap)
            {
                if (kv.Value.handler == handler)
                {
                    removeKey.Add(kv.Value);
                }
            }
            for (int i = removeKey.Count - 1; i >= 0; --i)
            {
                Clear(removeKey[i].id);
            }
        }

        public void Dispose()
        {
            // Pending timers are discarded without their callbacks running.
            AppModule.onUpdate -= Update;
            stack.Clear();
            runningEventMap.Clear();
            runningCount = 0;
        }

        private TimerEvent Allocate()
        {
            TimerEvent evt;
            if (stack.Count > 0)
            {
                evt = stack.Pop();
                // Reset wipes the values left by the previous use, including its id.
                evt.Reset();
            }
            else
            {
                evt = new TimerEvent();
            }
            AllocateEventId();
            evt.id = runningCount;
            // The timer is added right away, so one created inside a callback starts counting on
            // the next update.
            runningEventMap.Add(evt.id, evt);
            return evt;
        }

        /// <summary>
        /// Moves to the next free id. When an id is still in use the counter keeps searching
        /// upward, going back to 1 at the top of the range.
        /// </summary>
        private void AllocateEventId()
        {
            runningCount++;
            while(true)
            {
                // The check runs before any increment can overflow, and int.MaxValue itself is
                // never used as an id.
                if(runningCount >= int.MaxValue)
                {
                    runningCount = 0;
                    runningCount++;
                    continue;
                }
                // With ids 5 and 6 running and the counter at 4, the search ends at 7.
                if(!runningEventMap.ContainsKey(runningCount))
                {
                    break;
                }
                runningCount++;
            }
        }

        private void Recycle(TimerEvent evt)
        {
            // The same TimerEvent object goes back to the pool and may return under a new id, so
            // callers should keep only ids, not event objects.
            runningEventMap.Remove(evt.id);
            stack.Push(evt);
        }
    }
}
