/*
 * Measures the milliseconds between paired Start and Stop calls that share a tag, and logs the
 * result to Unity's console. Start creates a running stopwatch and stores it under its tag in a
 * shared dictionary. Stop looks the tag up, stops and removes the stopwatch, and logs its elapsed
 * time, so a tag must be started before it is stopped and can be reused once stopped. The
 * overloads with isOpen do the same work only when the flag is true. Two helpers build a memory
 * summary and append a line to a log file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine.Profiling;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public static class CodeTimer
    {
        private static Stack<Stopwatch> stopwatchStack = new Stack<Stopwatch>();
        private static Stack<string> tagStack = new Stack<string>();
        /// <summary>
        /// Holds the running stopwatches by tag; an entry lives from its Start to its matching
        /// Stop. The empty string is a valid key, so untagged calls share one slot, and a null tag
        /// makes the dictionary lookup throw.
        /// </summary>
        private static Dictionary<string, Stopwatch> stopwatchDic = new Dictionary<string, Stopwatch>();

        public static void Start(string tag = "")
        {
            var sw = new Stopwatch();
            sw.Start();
            // If the tag is already running, the new stopwatch is dropped and the earlier one
            // keeps its original start time, so a repeated Start does not reset the timing.
            if (!stopwatchDic.ContainsKey(tag))
            {
                stopwatchDic.Add(tag, sw);
            }

            if (!string.IsNullOrEmpty(tag))
                Debug.Log($"[CodeTimer]--[Start] {tag}");
        }

        public static void Stop(string tag = "")
        {
            // Both the empty-dictionary case and the missing-tag case log the same message and
            // return without throwing.
            if (stopwatchDic.Count == 0)
            {
                Debug.Log("[CodeTimer]--[Stop] 没有对应的计时器可以停止。");
                return;
            }
            else if (!stopwatchDic.ContainsKey(tag))
            {
                Debug.Log("[CodeTimer]--[Stop] 没有对应的计时器可以停止。");
                return;
            }

            var sw = stopwatchDic[tag];
            sw.Stop();

            // Removing the entry lets the same tag be started again from zero.
            stopwatchDic.Remove(tag);

            var currentTime = DateTime.Now;
            var formattedTime = currentTime.ToString("HH:mm:ss.fff");
            
            var logInfo = $"[CodeTimer]--[End] {tag} 耗时：{sw.ElapsedMilliseconds} ms";
            Debug.Log(logInfo);
        }

        public static void Start(string tag = "", bool isOpen = false)
        {
            // When isOpen is false, this call and the Stop with the same flag leave the dictionary
            // untouched. The flag must match on both calls, or a tag is left running or reported
            // missing.
            if (isOpen)
            {
                var sw = new Stopwatch();
                sw.Start();
                if (!stopwatchDic.ContainsKey(tag))
                {
                    stopwatchDic.Add(tag, sw);
                }

                if (!string.IsNullOrEmpty(tag))
                    Debug.Log($"[CodeTimer]--[Start] {tag}");
            }
        }

        public static void Stop(string tag = "", bool isOpen = false)
        {
            if (isOpen)
            {
                if (stopwatchDic.Count == 0)
                {
                    Debug.Log("[CodeTimer]--[Stop] 没有对应的计时器可以停止。");
                    return;
                }
                else if (!stopwatchDic.ContainsKey(tag))
                {
                    Debug.Log("[CodeTimer]--[Stop] 没有对应的计时器可以停止。");
                    return;
                }

                var sw = stopwatchDic[tag];
                sw.Stop();

                stopwatchDic.Remove(tag);

                var currentTime = DateTime.Now;
                var formattedTime = currentTime.ToString("HH:mm:ss.fff");

                var logInfo = $"[CodeTimer]--[End] {tag} 耗时：{sw.ElapsedMilliseconds} ms";
                Debug.Log(logInfo);
            }
        }

        static string LogUnityMemory()
        {
            // Integer division truncates to whole megabytes, so 1,572,864 bytes becomes 1 MB.
            long usedMemory = Profiler.GetMonoUsedSizeLong() / 1024 / 1024; // 转换为MB
            long heapSize = Profiler.GetMonoHeapSizeLong() / 1024 / 1024; // 转换为MB
            long reservedMemory = Profiler.GetTotalReservedMemoryLong() / 1024 / 1024; // 转换为MB
            long allocatedMemory = Profiler.GetTotalAllocatedMemoryLong() / 1024 / 1024; // 转换为MB

            var currentProcess = Process.GetCurrentProcess();
            long workingSet = currentProcess.WorkingSet64 / 1024 / 1024; // 转换为MB
            Debug.Log($"[Task Manager] Working Set (memory column): {workingSet} MB");

            string logMessage = $"Mono Used: {usedMemory} MB, Mono Heap: {heapSize} MB" +
                                $"   Unity Reserved: {reservedMemory} MB, Allocated: {allocatedMemory} MB," +
                                $"        TaskManager{workingSet} MB";
            return logMessage;
        }

        static void WriteToFile(string logInfo)
        {
            // 使用Application.persistentDataPath获取设备的持久化数据路径
            string path = Path.Combine(UnityEngine.Application.persistentDataPath, "time");

            // 确保目录存在
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // 创建或附加到指定文件
            string filePath = Path.Combine(path, "timer.log");

            // Append mode adds one line per call and creates timer.log if it is absent.
            using (StreamWriter writer = new StreamWriter(filePath, true)) // true表示追加到文件
            {
                writer.WriteLine(logInfo);
            }
        }
    }
}
