// Stand-in for Unity's UnityEngine.Profiling.Profiler (the engine is not here): memory figures read
// from the .NET runtime (managed heap and process working set).
using System;
using System.Diagnostics;

namespace UnityEngine.Profiling
{
    /// <summary>Memory and sampling information.</summary>
    public static class Profiler
    {

        /// <summary>Bytes of managed memory in use.</summary>
        public static long GetMonoUsedSizeLong()
        {
            return GC.GetTotalMemory(false);
        }

        /// <summary>Bytes of the managed heap.</summary>
        public static long GetMonoHeapSizeLong()
        {
            return GC.GetGCMemoryInfo().HeapSizeBytes;
        }

        /// <summary>Bytes the process has allocated (its working set).</summary>
        public static long GetTotalAllocatedMemoryLong()
        {
            using (Process p = Process.GetCurrentProcess())
            {
                return p.WorkingSet64;
            }
        }

        /// <summary>Bytes the process has reserved (its virtual memory).</summary>
        public static long GetTotalReservedMemoryLong()
        {
            using (Process p = Process.GetCurrentProcess())
            {
                return p.PrivateMemorySize64;
            }
        }
    }
}
