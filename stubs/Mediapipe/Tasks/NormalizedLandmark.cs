// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Components.Containers.NormalizedLandmark
// (MediaPipe is not here): a point in image coordinates from 0 to 1.
namespace Mediapipe.Tasks.Components.Containers
{
    /// <summary>A landmark in normalised image coordinates.</summary>
    public struct NormalizedLandmark
    {
        public float x;
        public float y;
        public float z;
    }
}
