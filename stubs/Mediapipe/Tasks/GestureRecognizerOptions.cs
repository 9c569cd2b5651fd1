// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Vision.GestureRecognizer.GestureRecognizerOptions
// (MediaPipe is not here): the settings of a gesture recogniser.
using Mediapipe.Tasks.Components.Containers;
using Mediapipe.Tasks.Core;
using Mediapipe.Tasks.Vision.Core;

namespace Mediapipe.Tasks.Vision.GestureRecognizer
{
    /// <summary>Settings of a gesture recogniser.</summary>
    public sealed class GestureRecognizerOptions
    {
        /// <summary>Receives results in LIVE_STREAM mode.</summary>
        public delegate void ResultCallback(GestureRecognizerResult gestureRecognitionResult, Image image, long timestampMillisec);

        public GestureRecognizerOptions(BaseOptions baseOptions, RunningMode runningMode = RunningMode.IMAGE, int numHands = 1,
            float minHandDetectionConfidence = 0.5f, float minHandPresenceConfidence = 0.5f, float minTrackingConfidence = 0.5f,
            ClassifierOptions cannedGesturesClassifierOptions = null, ClassifierOptions customGesturesClassifierOptions = null,
            ResultCallback resultCallback = null)
        {
            this.baseOptions = baseOptions;
            this.runningMode = runningMode;
            this.numHands = numHands;
            this.minHandDetectionConfidence = minHandDetectionConfidence;
            this.minHandPresenceConfidence = minHandPresenceConfidence;
            this.minTrackingConfidence = minTrackingConfidence;
            this.cannedGesturesClassifierOptions = cannedGesturesClassifierOptions;
            this.customGesturesClassifierOptions = customGesturesClassifierOptions;
            this.resultCallback = resultCallback;
        }

        public BaseOptions baseOptions { get; }

        public RunningMode runningMode { get; }

        public int numHands { get; }

        public float minHandDetectionConfidence { get; }

        public float minHandPresenceConfidence { get; }

        public float minTrackingConfidence { get; }

        public ClassifierOptions cannedGesturesClassifierOptions { get; }

        public ClassifierOptions customGesturesClassifierOptions { get; }

        public ResultCallback resultCallback { get; }
    }
}
