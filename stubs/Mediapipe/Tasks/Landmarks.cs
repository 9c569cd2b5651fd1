// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Components.Containers.Landmarks (MediaPipe is not
// here): the world landmarks of one hand.
using System.Collections.Generic;

namespace Mediapipe.Tasks.Components.Containers
{
    /// <summary>One hand's landmarks in world coordinates.</summary>
    public struct Landmarks
    {
        public List<Landmark> landmarks;
    }
}
