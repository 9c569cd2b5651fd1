// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Components.Containers.NormalizedLandmarks
// (MediaPipe is not here): the landmarks of one hand.
using System.Collections.Generic;

namespace Mediapipe.Tasks.Components.Containers
{
    /// <summary>One hand's landmarks in image coordinates.</summary>
    public struct NormalizedLandmarks
    {
        public List<NormalizedLandmark> landmarks;
    }
}
