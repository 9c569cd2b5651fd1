// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Components.Containers.Landmark (MediaPipe is not
// here): a point in world coordinates (metres).
namespace Mediapipe.Tasks.Components.Containers
{
    /// <summary>A landmark in world coordinates.</summary>
    public struct Landmark
    {
        public float x;
        public float y;
        public float z;
    }
}
