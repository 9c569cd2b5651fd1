// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Vision.GestureRecognizer.GestureRecognizer
// (the native MediaPipe runtime and its model are not here): a recogniser is made from its
// options, and no model runs, so it finds no hand in any image: every result is empty. In
// LIVE_STREAM mode the empty result goes to the options' callback on a worker thread, as
// MediaPipe calls it from its own.
using System.Collections.Generic;
using System.Threading.Tasks;
using Mediapipe.Tasks.Components.Containers;
using Mediapipe.Tasks.Vision.Core;

namespace Mediapipe.Tasks.Vision.GestureRecognizer
{
    /// <summary>Finds hands and their gestures (none here).</summary>
    public sealed class GestureRecognizer : System.IDisposable
    {
        private readonly GestureRecognizerOptions options;

        private GestureRecognizer(GestureRecognizerOptions options)
        {
            this.options = options;
        }

        /// <summary>Makes a recogniser with <paramref name="options"/>.</summary>
        public static GestureRecognizer CreateFromOptions(GestureRecognizerOptions options, GpuResources gpuResources = null)
        {
            return new GestureRecognizer(options);
        }

        /// <summary>The hands in <paramref name="image"/>: none.</summary>
        public GestureRecognizerResult Recognize(Image image, ImageProcessingOptions? imageProcessingOptions = null)
        {
            return NoHand();
        }

        /// <summary>The hands in a video frame: none.</summary>
        public GestureRecognizerResult RecognizeForVideo(Image image, long timestampMillisec, ImageProcessingOptions? imageProcessingOptions = null)
        {
            return NoHand();
        }

        /// <summary>Sends a live frame; its (empty) result goes to the options' callback.</summary>
        public void RecognizeAsync(Image image, long timestampMillisec, ImageProcessingOptions? imageProcessingOptions = null)
        {
            GestureRecognizerOptions.ResultCallback callback = options.resultCallback;
            if (callback != null)
            {
                Task.Run(() => callback(NoHand(), image, timestampMillisec));
            }
        }

        public void Dispose()
        {
        }

        private static GestureRecognizerResult NoHand()
        {
            return new GestureRecognizerResult
            {
                gestures = new List<Classifications>(),
                handedness = new List<Classifications>(),
                handLandmarks = new List<NormalizedLandmarks>(),
                handWorldLandmarks = new List<Landmarks>()
            };
        }
    }
}
