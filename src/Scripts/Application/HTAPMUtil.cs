using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Scripts.Application
{
    /// <summary>
    /// Performance figures the app reports with its events (when reporting is switched on): the
    /// process's memory and CPU use, and how long named stretches of work took.
    /// </summary>
    public static class HTAPMUtil
    {
        /// <summary>Whether performance figures are reported (set at start-up, e.g. for automated test runs).</summary>
        public static bool isNeedUploadPerformanceData;

        private static readonly Dictionary<string, Stopwatch> Scopes = new Dictionary<string, Stopwatch>();
        private static DateTime _lastSampleTime = DateTime.MinValue;
        private static TimeSpan _lastCpuTime;
        private static float _lastCpuPercent;

        /// <summary>The process's memory in use, in MB.</summary>
        public static float GetAppMemoryUsage()
        {
            using (var process = Process.GetCurrentProcess())
            {
                return process.WorkingSet64 / (1024f * 1024f);
            }
        }

        /// <summary>
        /// The process's CPU use since the previous call, in percent of one core (0 on the first
        /// call).
        /// </summary>
        public static float GetCpuUsagePercent()
        {
            using (var process = Process.GetCurrentProcess())
            {
                var now = DateTime.UtcNow;
                var cpu = process.TotalProcessorTime;
                if (_lastSampleTime != DateTime.MinValue)
                {
                    double wall = (now - _lastSampleTime).TotalMilliseconds;
                    if (wall > 0)
                    {
                        _lastCpuPercent = (float)((cpu - _lastCpuTime).TotalMilliseconds / wall * 100.0);
                    }
                }
                _lastSampleTime = now;
                _lastCpuTime = cpu;
                return _lastCpuPercent;
            }
        }

        /// <summary>Starts timing the named stretch of work.</summary>
        public static void StartPerfScope(string name)
        {
            if (name == null)
            {
                return;
            }
            Scopes[name] = Stopwatch.StartNew();
        }

        /// <summary>Ends timing the named stretch of work and logs how long it took (when reporting is on).</summary>
        public static void EndPerfScope(string name)
        {
            if (name == null || !Scopes.TryGetValue(name, out var watch))
            {
                return;
            }
            Scopes.Remove(name);
            watch.Stop();
            if (isNeedUploadPerformanceData)
            {
                UnityEngine.Debug.Log("[Perf] " + name + " " + watch.ElapsedMilliseconds + "ms");
            }
        }
    }
}
