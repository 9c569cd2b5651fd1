/*
 * Keeps the game's clock, formats durations, runs interval callbacks and measures "active" time
 * with pauses taken out. SyncServerTime fetches a server timestamp and stores it with both a UTC
 * and a realtime-since-startup anchor. The timestamp getters then add the time elapsed since that
 * anchor, or fall back to the local clock until a sync has succeeded. OnUpdate must be called once
 * per frame to drive the callbacks registered with AddUpdate. The pause, reset and no-input
 * methods share one "pause began" marker and one running total, which GetActiveTimeSecond
 * subtracts from real time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LitJson;

using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public static partial class TimeUtil
    {
        /// <summary>
        /// Groups every callback registered for one interval; timer holds the milliseconds built up
        /// toward that interval.
        /// </summary>
        class UpdateEvent
        {
            public int timer;
            public List<Action> OnEventList = new List<Action>();
            public UpdateEvent(int timer)
            {
                this.timer = timer;
            }
        }
        //1970.1.1
        public static DateTime timeStampStartTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        //获取时间戳 毫秒
        public static long GetTimestampMillisecond()
        {
            //获取相对于1970年1月1日00:00:00的时间
            if (ServerTimeAdjusted)
            {
                // The server seconds become milliseconds, and wall-clock time elapsed since the
                // sync is added; e.g. serverTime 1000 synced 2.5 s ago gives 1002500.
                return serverTime * 1000 + (long)(DateTime.UtcNow - _sLastServerTimeCheck).TotalMilliseconds;
            }
            else
                return (long)(DateTime.UtcNow - timeStampStartTime).TotalMilliseconds;
        }

        /// <summary>
        /// Same as the millisecond variant but in seconds; the elapsed part is truncated toward
        /// zero.
        /// </summary>
        public static long GetTimestampSecond()
        {
            if (ServerTimeAdjusted)
            {
                return serverTime + (long)(DateTime.UtcNow - _sLastServerTimeCheck).TotalSeconds;
            }
            else
                return (long)(DateTime.UtcNow - timeStampStartTime).TotalSeconds;
        }

        /// <summary>
        /// Server Unix seconds from the last successful sync; stays 0 until then, which
        /// IsClockOffsetOutOfRange uses as "never synced".
        /// </summary>
        static long serverTime = 0;
        private static DateTime _sLastServerTimeCheck = DateTime.MinValue;
        private static float lastCheckRealtimeSinceStartup;

        public static long GetTimestampSecondBySinceStartup()
        {
            if (ServerTimeAdjusted)
            {
                // Uses Unity's realtime counter instead of the system clock, so a change to the
                // device clock after the sync does not shift the result.
                return serverTime + (long)(Time.realtimeSinceStartup - lastCheckRealtimeSinceStartup);
            }
            else
                return (long)(DateTime.UtcNow - timeStampStartTime).TotalSeconds;
        }

        public static DateTime TimeStampMillisecondsToDateTime(long timeStamp)
        {
            // The epoch goes through SystemUtil.GetLocalTime before the milliseconds are added, so
            // the result is relative to whatever that conversion returns.
            return SystemUtil.GetLocalTime(new DateTime(1970, 1, 1, 0, 0, 0)).AddMilliseconds(timeStamp);
        }

        public static DateTime TimeStampSecondsToDateTime(long timeStamp)
        {
            return SystemUtil.GetLocalTime(new DateTime(1970, 1, 1, 0, 0, 0)).AddSeconds(timeStamp);
        }

        /// <summary>
        /// Inverse of TimeStampSecondsToDateTime: whole seconds from the same converted epoch to
        /// dt, with the fraction truncated.
        /// </summary>
        public static long DateTimeToTimeStampSeconds(DateTime dt)
        {
            DateTime start = SystemUtil.GetLocalTime(new DateTime(1970, 1, 1, 0, 0, 0));
            long timeStamp = (long)(dt - start).TotalSeconds;
            return timeStamp;
        }


        public static async FSTask SyncServerTime(bool retry = false)
        {
            // Cleared before the await so the getters use the local clock while the request is in
            // flight and after a failure.
            ServerTimeAdjusted = false;
            var api = WebAPI.Instance;
            await api.RequestServerTime(retry);
            try
            {
                // 返回值是0说明请求成功
                if (api.errorCode == 0)
                {
                    var dataJson = api.requestedData["data"];
                    if (dataJson.ContainsKey("timestamp"))
                    {
                        long timestamp = (long)dataJson["timestamp"];
                        // Server minus local, in seconds as the Adjusted* getters use it; e.g.
                        // server 1000 and local 990 give +10.
                        ServerTimeDistance = timestamp - TimeSource.UnixTime();
                        ServerTimeAdjusted = true;
                        serverTime = timestamp;
                        // Both anchors are taken together with serverTime, so the wall-clock and
                        // the realtime getters measure elapsed time from the same moment.
                        lastCheckRealtimeSinceStartup = Time.realtimeSinceStartup;
                        _sLastServerTimeCheck = DateTime.UtcNow;
                    }
                    else
                    {
                        // Thrown into the local catch below, so a missing field ends up as the
                        // same reset-and-log path as a server error.
                        throw new Exception("data doesn't contain timestamp");
                    }
                    dataJson = null;//销毁
                }
                else
                {
                    throw new Exception(string.Format("errorcode={0}, errorMsg={1}", api.errorCode, api.errorMsg));
                }
            }
            catch (Exception e)
            {
                // On any failure the offset is zeroed and the adjusted flag stays false;
                // serverTime and the anchors keep their earlier values.
                ServerTimeDistance = 0;
                ServerTimeAdjusted = false;
                HotLog.Error("SyncServerTime exception {0}", e.Message);
            }

            HotLog.Info("serverTimeDistance " + ServerTimeDistance);
        }

        /// <summary>
        /// 本地时间与服务器时间的差值 
        /// </summary>
        public static long ServerTimeDistance { get; private set; }

        /// <summary>
        /// 本地时间是否根据服务器时间校准
        /// </summary>
        public static bool ServerTimeAdjusted { get; private set; }

        /// <summary>
        /// 校准后时间戳(秒)
        /// </summary>
        private static long AdjustedTimestampInSecond
        {
            get
            {
                // Local Unix seconds moved by the stored server offset.
                return TimeSource.UnixTime() + ServerTimeDistance;
            }
        }

        /// <summary>
        /// 校准后时间戳(ms)
        /// </summary>
        private static long AdjustedTimestampInMs
        {
            get
            {
                // The offset is in seconds, so it is scaled by 1000 before it is added to local
                // milliseconds.
                return TimeSource.UnixTimeMilliseconds() + ServerTimeDistance * 1000;
            }
        }

        /// <summary>
        /// 172800 seconds, two days.
        /// </summary>
        public static int ClockRangeInterval = 172800; //48 hours
        public static bool IsClockOffsetOutOfRange()
        {
            long localTimestamp = TimeSource.UtcLoacalTime();

            // Server time projected forward with the realtime counter, as in
            // GetTimestampSecondBySinceStartup.
            long serverTimestamp = serverTime + (long)(Time.realtimeSinceStartup - lastCheckRealtimeSinceStartup);

            long offset = localTimestamp - serverTimestamp;

            Debug.Log("serverTimestamp = " + serverTimestamp + ",utcLoacalTime=" + localTimestamp + ",localOffset = " + offset + ", interval=" + ClockRangeInterval);

            // False until a sync has set serverTime; after that true when the local clock is at
            // least ClockRangeInterval ahead of or behind the server.
            return serverTime > 0 && Math.Abs(offset) >= ClockRangeInterval;
        }


        /// <summary>
        /// Formats both values as minutes:seconds joined by a slash; e.g. 75 and 200 give
        /// "01:15/03:20".
        /// </summary>
        public static string FormatTime(int current, int total)
        {
            TimeSpan timespan1 = TimeSpan.FromSeconds(current);
            TimeSpan timespan2 = TimeSpan.FromSeconds(total);
            string videotimetext_;
            string videototaltimetext_;
            videotimetext_ = timespan1.ToString("mm\\:ss");
            videototaltimetext_ = timespan2.ToString("mm\\:ss");
            return videotimetext_ + "/" + videototaltimetext_;
        }

        /// <summary>
        /// Splits milliseconds into hours, minutes and seconds and drops leading zero units; e.g.
        /// 125000 gives 125 s, then 2 min 5 s, and prints "2分5秒".
        /// </summary>
        public static string FormatTimeStr(int milliSeconds)
        {
            string str = "";
            int hour = 0;
            int min = 0;
            int sec = 0;
            sec = milliSeconds / 1000;
            if (sec > 60)
            {
                min = sec / 60;
                sec = sec % 60;
            }
            if (min > 60)
            {
                hour = min / 60;
                min = min % 60;
            }
            if (hour > 0)
            {
                return string.Format("{0}小时{1}分{2}秒", hour, min, sec);
            }
            else if (min > 0)
            {
                return string.Format("{0}分{1}秒", min, sec);

            }
            return string.Format("{0}秒", sec);
        }
        private static Dictionary<int, UpdateEvent> onUpdateDic = new Dictionary<int, UpdateEvent>();
        /// <summary>
        /// The interval in milliseconds is the key, so callbacks with the same interval share one
        /// timer and fire together.
        /// </summary>
        public static void AddUpdate(int milliseconds, Action callback)
        {
            if (onUpdateDic.ContainsKey(milliseconds))
            {
                onUpdateDic[milliseconds].OnEventList.Add(callback);
            }
            else
            {
                var events = new UpdateEvent(milliseconds);
                events.OnEventList.Add(callback);
                onUpdateDic.Add(milliseconds, events);
            }
        }
        /// <summary>
        /// Drops the interval's entry, and its built-up timer, once its last callback is removed.
        /// </summary>
        public static void RemoveUpdate(int milliseconds, Action callback)
        {
            if (onUpdateDic.ContainsKey(milliseconds))
            {
                var update = onUpdateDic[milliseconds];
                var action = update.OnEventList;
                if (action.Contains(callback))
                {
                    action.Remove(callback);
                    if (action.Count == 0)
                    {
                        onUpdateDic.Remove(milliseconds);
                    }
                }
            }
        }
        public static void OnUpdate()
        {
            // Walks the entries by index with ElementAt because the loop needs both the key and
            // its entry.
            for (int i = 0; i < onUpdateDic.Keys.Count; i++)
            {
                var kvp = onUpdateDic.ElementAt(i);
                var key = kvp.Key;
                var val = onUpdateDic[key];
                // Frame delta in milliseconds, truncated per frame; e.g. 16.7 ms adds 16.
                val.timer += (int)(Time.deltaTime * 1000);
                if (val.timer >= key)
                {
                    // Subtracts instead of zeroing so any overshoot carries into the next cycle;
                    // it fires at most once per frame even if several intervals have passed.
                    val.timer -= key;
                    // Iterates over a copy so a callback can add or remove callbacks on this list
                    // without breaking the loop.
                    foreach (var action in val.OnEventList.ToArray()) action?.Invoke();
                }
            }
        }

        /// <summary>
        /// Realtime at which the current pause began, or -1 when not paused; any value above 0
        /// means "paused".
        /// </summary>
        private static float _lastPausedBegin = -1.0f;
        private static string _pausedType = "START";
        /// <summary>
        /// Seconds of pause gathered so far; GetActiveTimeSecond subtracts it from real time.
        /// </summary>
        private static float _pausedTime = 0.0f;
        public static void OnApplicationPaused(bool paused)
        {
            Debug.LogFormat("time util record paused status {0}", paused);

            // Any pause still open is closed into the total first, so a second "paused" without a
            // resume in between is still counted once.
            if (_lastPausedBegin > 0)
            {
                _pausedTime += Time.realtimeSinceStartup - _lastPausedBegin;
            }

            if (paused)
            {
                if (_lastPausedBegin > 0)
                {
                    Debug.LogFormat("devuser--- paused but already has begin time {0} by {1}",
                            _lastPausedBegin, _pausedType);
                }

                _lastPausedBegin = Time.realtimeSinceStartup;
                _pausedType = "APP_PAUSED";
            }
            else
            {
                if (_lastPausedBegin < 0)
                {
                    Debug.LogFormat("devuser--- resume but no paused begin time by {0}", _pausedType);
                }

                _lastPausedBegin = -1;
                _pausedType = "APP_RESUME";
            }
        }

        /// <summary>
        /// Drops an open pause without adding its length to the total, so that span is counted as
        /// active time.
        /// </summary>
        public static void ResetPaused()
        {
            if (_lastPausedBegin > 0)
            {
                Debug.LogFormat("devuser--- reset paused status (enter morton) but already is paused by {0}", _pausedType);
            }

            _lastPausedBegin = -1;
            _pausedType = "RESET";
        }

        /// <summary>
        /// While paused the value is frozen at the pause start; e.g. 5 s paused in total and
        /// realtime 100 give 95.
        /// </summary>
        public static float GetActiveTimeSecond()
        {
            if (_lastPausedBegin > 0)
            {
                return _lastPausedBegin - _pausedTime;
            }
            else
            {
                return Time.realtimeSinceStartup - _pausedTime;
            }
        }
        /// <summary>
        /// A negative start means "not started" and yields 0; otherwise it is active time elapsed
        /// since activeTimeBegin, rounded to milliseconds.
        /// </summary>
        public static int GetActiveTimeCostMillisecond(float activeTimeBegin)
        {
            if (activeTimeBegin < 0)
            {
                return 0;
            }

            return (int)Math.Round((GetActiveTimeSecond() - activeTimeBegin) * 1000);
        }
        public static int GetActiveTimeCostSecond(float activeTimeBegin)
        {
            if (activeTimeBegin < 0)
            {
                return 0;
            }

            return (int)Math.Round(GetActiveTimeSecond() - activeTimeBegin);
        }

        /// <summary>
        /// An open pause is closed into the total before the no-input span starts, so the two are
        /// not counted twice.
        /// </summary>
        public static void NoInputStart()
        {
            if (_lastPausedBegin > 0)
            {
                Debug.LogFormat("devuser--- no input start but has already in pause {0} by {1}",
                    _lastPausedBegin, _pausedType);
                _pausedTime += Time.realtimeSinceStartup - _lastPausedBegin;
            }

            _lastPausedBegin = Time.realtimeSinceStartup;
            _pausedType = "NO_INPUT";
        }

        /// <summary>
        /// Adds the no-input span to the total and clears the marker; with no open span only a log
        /// line is written.
        /// </summary>
        public static void NoInputEnd()
        {
            if (_lastPausedBegin > 0)
            {
                _pausedTime += Time.realtimeSinceStartup - _lastPausedBegin;
            }
            else
            {
                Debug.LogFormat("devuser--- no input end but no begin bu {0}", _pausedType);
            }

            _lastPausedBegin = -1;
            _pausedType = "NO_INPUT_FINISH";
        }
    }
}
