// Stand-in for the Agora RTC SDK's Agora.Rtc.VideoEncoderConfiguration (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>Video encoder settings.</summary>
    public class VideoEncoderConfiguration
    {
        public VideoDimensions dimensions = new VideoDimensions();
        public VIDEO_MIRROR_MODE_TYPE mirrorMode = VIDEO_MIRROR_MODE_TYPE.VIDEO_MIRROR_MODE_DISABLED;
    }
}
