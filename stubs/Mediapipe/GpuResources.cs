// Stand-in for the MediaPipe Unity plugin's Mediapipe.GpuResources (the native MediaPipe runtime is not here):
// the GPU context tasks run on (never made here).
namespace Mediapipe
{
    /// <summary>GPU resources of the MediaPipe runtime.</summary>
    public class GpuResources
    {
        private GpuResources()
        {
        }
    }
}
