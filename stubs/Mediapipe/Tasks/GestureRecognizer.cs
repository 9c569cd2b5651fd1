// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Vision.GestureRecognizer.GestureRecognizer
// (the native MediaPipe runtime is not here): a recogniser cannot be made, so CreateFromOptions
// throws NotSupportedException.
using System;
using Mediapipe.Tasks.Vision.Core;

namespace Mediapipe.Tasks.Vision.GestureRecognizer
{
    /// <summary>Finds hands and their gestures (not available here).</summary>
    public sealed class GestureRecognizer : IDisposable
    {
        private GestureRecognizer()
        {
        }

        /// <summary>Makes a recogniser: fails, there is no MediaPipe runtime.</summary>
        public static GestureRecognizer CreateFromOptions(GestureRecognizerOptions options, GpuResources gpuResources = null)
        {
            throw new NotSupportedException("the MediaPipe runtime is not in this build: gesture recognition is unavailable");
        }

        public GestureRecognizerResult Recognize(Image image, ImageProcessingOptions? imageProcessingOptions = null)
        {
            throw new NotSupportedException("the MediaPipe runtime is not in this build");
        }

        public GestureRecognizerResult RecognizeForVideo(Image image, long timestampMillisec, ImageProcessingOptions? imageProcessingOptions = null)
        {
            throw new NotSupportedException("the MediaPipe runtime is not in this build");
        }

        public void RecognizeAsync(Image image, long timestampMillisec, ImageProcessingOptions? imageProcessingOptions = null)
        {
            throw new NotSupportedException("the MediaPipe runtime is not in this build");
        }

        public void Dispose()
        {
        }
    }
}
