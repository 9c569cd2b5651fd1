using UnityEngine.Profiling;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The engine's memory, read on <see cref="Update"/>: what is allocated and what the engine
    /// holds in reserve, in bytes.
    /// </summary>
    public class MemoryProfiler
    {
        /// <summary>Bytes allocated by the engine at the last <see cref="Update"/>.</summary>
        public long unityTotalAllocatedMem { get; private set; }

        /// <summary>Bytes the engine had reserved at the last <see cref="Update"/>.</summary>
        public long unityTotalReservedMemory { get; private set; }

        /// <summary>Reads the figures again.</summary>
        public void Update()
        {
            unityTotalAllocatedMem = Profiler.GetTotalAllocatedMemoryLong();
            unityTotalReservedMemory = Profiler.GetTotalReservedMemoryLong();
        }
    }
}
