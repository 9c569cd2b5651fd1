// Stand-in for the MediaPipe Unity plugin's Mediapipe.Unity.RotationAngle (the plugin is not here).
namespace Mediapipe.Unity
{
    /// <summary>A clockwise rotation in degrees.</summary>
    public enum RotationAngle
    {
        Rotation0 = 0,
        Rotation90 = 90,
        Rotation180 = 180,
        Rotation270 = 270
    }
}
