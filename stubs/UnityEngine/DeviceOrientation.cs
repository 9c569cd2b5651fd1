// Stand-in for Unity's UnityEngine.DeviceOrientation (the engine is not here): how the device is held.
namespace UnityEngine
{
    /// <summary>The physical orientation of the device.</summary>
    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }
}
