// Stand-in for Unity's UnityEngine.Time (the engine is not here): game and real time, advanced by
// EngineLoop.Tick once a frame.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>Frame timing, driven by EngineLoop.Tick.</summary>
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static float scale = 1f;

        /// <summary>Scaled seconds since the start, as of the beginning of this frame.</summary>
        public static float time { get; private set; }

        /// <summary>Scaled seconds the last frame took.</summary>
        public static float deltaTime { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        /// <summary>Frames run so far.</summary>
        public static int frameCount { get; private set; }

        /// <summary>Real seconds since the program started.</summary>
        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        public static double realtimeSinceStartupAsDouble
        {
            get { return clock.Elapsed.TotalSeconds; }
        }

        /// <summary>Moves time on by one frame of the given real length.</summary>
        internal static void Advance(float realDelta)
        {
            if (realDelta < 0f)
            {
                realDelta = 0f;
            }
            frameCount++;
            unscaledDeltaTime = realDelta;
            unscaledTime += realDelta;
            float scaled = (realDelta > maximumDeltaTime ? maximumDeltaTime : realDelta) * scale;
            deltaTime = scaled;
            time += scaled;
        }
    }
}
