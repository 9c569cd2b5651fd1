// Stand-in for the MediaPipe Unity plugin's Mediapipe.Unity.GpuManager (the native MediaPipe runtime is not
// here): there is no GPU runtime, so initialisation ends without resources.
using System.Collections;

namespace Mediapipe.Unity
{
    /// <summary>Sets up MediaPipe's GPU resources (none here).</summary>
    public static class GpuManager
    {
        /// <summary>Whether GPU resources are ready (never).</summary>
        public static bool IsInitialized { get; private set; }

        /// <summary>The GPU resources (null: no GPU runtime).</summary>
        public static GpuResources GpuResources
        {
            get { return null; }
        }

        /// <summary>Coroutine that tries to set up the GPU: ends at once, leaving it uninitialised.</summary>
        public static IEnumerator Initialize()
        {
            yield break;
        }
    }
}
