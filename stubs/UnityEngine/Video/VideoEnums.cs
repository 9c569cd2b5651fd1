// Stand-in for Unity's UnityEngine.Video enums (the engine is not here): VideoSource, VideoRenderMode,
// VideoAspectRatio and VideoAudioOutputMode.
namespace UnityEngine.Video
{
    /// <summary>Where a VideoPlayer's content comes from.</summary>
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    /// <summary>Where a VideoPlayer's picture goes.</summary>
    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    /// <summary>How the picture fits its target.</summary>
    public enum VideoAspectRatio
    {
        NoScaling = 0,
        FitVertically = 1,
        FitHorizontally = 2,
        FitInside = 3,
        FitOutside = 4,
        Stretch = 5
    }

    /// <summary>Where a VideoPlayer's sound goes.</summary>
    public enum VideoAudioOutputMode
    {
        None = 0,
        AudioSource = 1,
        Direct = 2,
        APIOnly = 3
    }
}
