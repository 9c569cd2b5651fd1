/*
 * Collects frame, submission, result, drop and failure counts plus timing samples, and turns them
 * into per-second rates and averages over windows of at least one second. Callers may record in
 * any order between calls to TickFrame, which is the only place a window closes: it publishes the
 * finished window's figures to the public properties and opens a new window at the same timestamp.
 * Last values reflect the latest call, Total counters grow until Reset, and rates and averages
 * keep the previous window's figures until the next window closes. Millisecond inputs are cleaned
 * so that NaN, infinity or negatives count as zero.
 */
using UnityEngine;

namespace Scripts.Hotfix.MediaPipe
{
    /// <summary>
    /// Captures one-second throughput and latency windows for the MediaPipe hand-gesture prototype.
    /// </summary>
    public sealed class MediaPipePerformanceStats
    {
        /// <summary>
        /// Minimum window length. A window closes on the first tick at or after this many seconds,
        /// so its real length is usually a little longer.
        /// </summary>
        private const float WindowSeconds = 1f;

        private float _windowStartTime;
        private int _windowAppFrameCount;
        private int _windowCameraFrameCount;
        private int _windowSubmissionCount;
        private int _windowResultCount;
        private int _windowDroppedFrameCount;
        private int _windowLatencySampleCount;
        private float _windowSubmissionMilliseconds;
        private float _windowResultLatencyMilliseconds;
        private float _windowMaxSubmissionMilliseconds;
        private float _windowMaxResultLatencyMilliseconds;
        /// <summary>
        /// False until Reset or the first TickFrame; it lets TickFrame open a window on its own
        /// when Reset was never called.
        /// </summary>
        private bool _windowStarted;

        /// <summary>
        /// Becomes true once the first window completes; before that, every rate and average reads
        /// zero.
        /// </summary>
        public bool HasWindowSample { get; private set; }
        public float WindowDurationSeconds { get; private set; }
        public float AppFps { get; private set; }
        public float CameraFps { get; private set; }
        public float SubmissionFps { get; private set; }
        public float ResultFps { get; private set; }
        public float DroppedFrameFps { get; private set; }
        public float LastConversionMilliseconds { get; private set; }
        public float LastSendMilliseconds { get; private set; }
        public float LastSubmissionMilliseconds { get; private set; }
        public float AverageSubmissionMilliseconds { get; private set; }
        public float MaxSubmissionMilliseconds { get; private set; }
        public float LastResultLatencyMilliseconds { get; private set; }
        public float AverageResultLatencyMilliseconds { get; private set; }
        public float MaxResultLatencyMilliseconds { get; private set; }
        public float LastRenderMilliseconds { get; private set; }
        public float LastLogMilliseconds { get; private set; }
        public int TotalSubmissionCount { get; private set; }
        public int TotalResultCount { get; private set; }
        public int TotalDroppedFrameCount { get; private set; }
        public int TotalFailureCount { get; private set; }

        public void Reset(float realtimeSeconds)
        {
            HasWindowSample = false;
            WindowDurationSeconds = 0f;
            AppFps = 0f;
            CameraFps = 0f;
            SubmissionFps = 0f;
            ResultFps = 0f;
            DroppedFrameFps = 0f;
            LastConversionMilliseconds = 0f;
            LastSendMilliseconds = 0f;
            LastSubmissionMilliseconds = 0f;
            AverageSubmissionMilliseconds = 0f;
            MaxSubmissionMilliseconds = 0f;
            LastResultLatencyMilliseconds = 0f;
            AverageResultLatencyMilliseconds = 0f;
            MaxResultLatencyMilliseconds = 0f;
            LastRenderMilliseconds = 0f;
            LastLogMilliseconds = 0f;
            TotalSubmissionCount = 0;
            TotalResultCount = 0;
            TotalDroppedFrameCount = 0;
            TotalFailureCount = 0;
            // Marked as started here so the next TickFrame does not reset the window a second
            // time.
            _windowStarted = true;
            ResetWindow(realtimeSeconds);
        }

        public void TickFrame(float realtimeSeconds, bool cameraUpdated)
        {
            // If no window was open yet, window counts recorded before this first tick are zeroed
            // and the window starts now, while the Total counters keep those counts.
            EnsureWindow(realtimeSeconds);
            // The window closes before this frame is counted, so the frame that crosses the
            // boundary is the first one counted in the new window.
            TryCompleteWindow(realtimeSeconds);
            _windowAppFrameCount++;
            if (cameraUpdated)
            {
                _windowCameraFrameCount++;
            }
        }

        public void RecordSubmission(float conversionMilliseconds, float sendMilliseconds, float submissionMilliseconds)
        {
            LastConversionMilliseconds = SanitizeMilliseconds(conversionMilliseconds);
            LastSendMilliseconds = SanitizeMilliseconds(sendMilliseconds);
            LastSubmissionMilliseconds = SanitizeMilliseconds(submissionMilliseconds);

            _windowSubmissionCount++;
            // The window average later divides this sum by the submission count, and the window
            // maximum covers only submissions made since the window started.
            _windowSubmissionMilliseconds += LastSubmissionMilliseconds;
            _windowMaxSubmissionMilliseconds = Mathf.Max(_windowMaxSubmissionMilliseconds, LastSubmissionMilliseconds);
            TotalSubmissionCount++;
        }

        public void RecordResults(
            int resultCount,
            int latencySampleCount,
            float latencyTotalMilliseconds,
            float latencyMaxMilliseconds,
            float latestLatencyMilliseconds,
            float renderMilliseconds,
            float logMilliseconds)
        {
            // A call with no results is ignored completely, including its latency, render and log
            // figures, so the Last values keep the previous batch.
            if (resultCount <= 0)
            {
                return;
            }

            LastResultLatencyMilliseconds = SanitizeMilliseconds(latestLatencyMilliseconds);
            LastRenderMilliseconds = SanitizeMilliseconds(renderMilliseconds);
            LastLogMilliseconds = SanitizeMilliseconds(logMilliseconds);

            _windowResultCount += resultCount;
            // The latency average divides by samples rather than results, because a batch may
            // carry fewer latency samples than results; a negative sample count adds nothing.
            _windowLatencySampleCount += Mathf.Max(0, latencySampleCount);
            _windowResultLatencyMilliseconds += SanitizeMilliseconds(latencyTotalMilliseconds);
            _windowMaxResultLatencyMilliseconds = Mathf.Max(
                _windowMaxResultLatencyMilliseconds,
                SanitizeMilliseconds(latencyMaxMilliseconds)
            );
            TotalResultCount += resultCount;
        }

        public void RecordDroppedFrames(int droppedFrameCount)
        {
            if (droppedFrameCount <= 0)
            {
                return;
            }

            _windowDroppedFrameCount += droppedFrameCount;
            TotalDroppedFrameCount += droppedFrameCount;
        }

        public void RecordFailure()
        {
            // Failures are only totalled; they have no window count or rate.
            TotalFailureCount++;
        }

        private void EnsureWindow(float realtimeSeconds)
        {
            if (!_windowStarted)
            {
                _windowStarted = true;
                ResetWindow(realtimeSeconds);
            }
        }

        private void TryCompleteWindow(float realtimeSeconds)
        {
            // Elapsed time comes from the caller's timestamps. Example: 61 counted ticks and 30
            // results in a window that closes at 1.02 seconds give AppFps 59.8 and ResultFps 29.4.
            float elapsedSeconds = realtimeSeconds - _windowStartTime;
            if (elapsedSeconds < WindowSeconds)
            {
                return;
            }

            WindowDurationSeconds = elapsedSeconds;
            AppFps = _windowAppFrameCount / elapsedSeconds;
            CameraFps = _windowCameraFrameCount / elapsedSeconds;
            SubmissionFps = _windowSubmissionCount / elapsedSeconds;
            ResultFps = _windowResultCount / elapsedSeconds;
            DroppedFrameFps = _windowDroppedFrameCount / elapsedSeconds;
            // Three submissions totalling 45 ms give an average of 15 ms; an empty window reports
            // 0 instead of dividing by zero.
            AverageSubmissionMilliseconds = _windowSubmissionCount > 0
                ? _windowSubmissionMilliseconds / _windowSubmissionCount
                : 0f;
            AverageResultLatencyMilliseconds = _windowLatencySampleCount > 0
                ? _windowResultLatencyMilliseconds / _windowLatencySampleCount
                : 0f;
            MaxSubmissionMilliseconds = _windowMaxSubmissionMilliseconds;
            MaxResultLatencyMilliseconds = _windowMaxResultLatencyMilliseconds;
            HasWindowSample = true;

            // The new window starts at the closing timestamp, so no time falls between windows.
            ResetWindow(realtimeSeconds);
        }

        private void ResetWindow(float realtimeSeconds)
        {
            _windowStartTime = realtimeSeconds;
            _windowAppFrameCount = 0;
            _windowCameraFrameCount = 0;
            _windowSubmissionCount = 0;
            _windowResultCount = 0;
            _windowDroppedFrameCount = 0;
            _windowLatencySampleCount = 0;
            _windowSubmissionMilliseconds = 0f;
            _windowResultLatencyMilliseconds = 0f;
            _windowMaxSubmissionMilliseconds = 0f;
            _windowMaxResultLatencyMilliseconds = 0f;
        }

        private static float SanitizeMilliseconds(float value)
        {
            return float.IsNaN(value) || float.IsInfinity(value) ? 0f : Mathf.Max(0f, value);
        }
    }
}
