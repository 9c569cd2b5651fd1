/*
 * Samples FPS reports from an FPSProfiler. The first five reports are ignored and the next ten are
 * summed. On the fifteenth report, IsLow is set if their average is below 28. Reset restarts the
 * sampling and Stop unsubscribes from the profiler.
 */
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public class CreationLowFpsDetector
    {
        public const int LowFps = 28;
        public const int LastTimes = 10;
        public const int WaitTimes = 5;

        int fpsDetectCounter;
        int fpsTotal;
        public CreationLowFpsDetector(FPSProfiler profiler)
        {
            profiler.OnFpsUpdated += HandleFpsUpdated;
            this.profiler = profiler;
        }
        public void Reset()
        {
            fpsDetectCounter = 0;
            fpsTotal = 0;
            IsLow = false;
        }
        public void Stop()
        {
            if (this.profiler != null)
                this.profiler.OnFpsUpdated -= HandleFpsUpdated;
        }

        void HandleFpsUpdated(int fps)
        {
            // After fifteen reports, every further update is ignored until Reset clears the
            // counter.
            if (fpsDetectCounter >= LastTimes + WaitTimes)
                return;
            fpsDetectCounter++;
            if (fpsDetectCounter <= WaitTimes)
                return;

            fpsTotal += fps;
            if (fpsDetectCounter == LastTimes + WaitTimes)
            {
                Debug.Log($"[Creation3D]Fps average={fpsTotal / 10f}");
                // For example, a total of 250 gives 25.0, which is below 28, so IsLow becomes
                // true.
                IsLow = fpsTotal / 10f < LowFps;
            }
        }


        public bool IsLow { get; private set; }
        private FPSProfiler profiler;
    }

}
