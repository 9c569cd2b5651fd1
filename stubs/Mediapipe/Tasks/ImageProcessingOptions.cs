// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Vision.Core.ImageProcessingOptions (MediaPipe is
// not here): the rotation to apply before a task looks at an image.
namespace Mediapipe.Tasks.Vision.Core
{
    /// <summary>How to turn an image before processing.</summary>
    public readonly struct ImageProcessingOptions
    {
        public readonly int rotationDegrees;

        public ImageProcessingOptions(int rotationDegrees = 0)
        {
            this.rotationDegrees = rotationDegrees;
        }
    }
}
