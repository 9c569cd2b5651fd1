// Stand-in for the MediaPipe Tasks API's Mediapipe.Tasks.Vision.Core.RunningMode (MediaPipe is not here).
namespace Mediapipe.Tasks.Vision.Core
{
    /// <summary>How a vision task gets its images.</summary>
    public enum RunningMode
    {
        IMAGE = 1,
        VIDEO = 2,
        LIVE_STREAM = 3
    }
}
