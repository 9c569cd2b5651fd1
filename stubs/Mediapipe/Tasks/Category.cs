// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Components.Containers.Category (MediaPipe is
// not here): one classification label and its score.
namespace Mediapipe.Tasks.Components.Containers
{
    /// <summary>A label with its score.</summary>
    public struct Category
    {
        public int index;
        public float score;
        public string categoryName;
    }
}
