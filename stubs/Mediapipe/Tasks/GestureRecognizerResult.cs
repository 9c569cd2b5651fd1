// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Vision.GestureRecognizer.GestureRecognizerResult
// (MediaPipe is not here): gestures, handedness and landmarks of each hand found.
using System.Collections.Generic;
using Mediapipe.Tasks.Components.Containers;

namespace Mediapipe.Tasks.Vision.GestureRecognizer
{
    /// <summary>What the recogniser found in one image.</summary>
    public struct GestureRecognizerResult
    {
        public List<Classifications> gestures;
        public List<Classifications> handedness;
        public List<NormalizedLandmarks> handLandmarks;
        public List<Landmarks> handWorldLandmarks;
    }
}
