// Stand-in for the Agora RTC SDK's Agora.Rtc.VIDEO_OBSERVER_FRAME_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>The pixel layout of observed video frames.</summary>
    public enum VIDEO_OBSERVER_FRAME_TYPE
    {
        FRAME_TYPE_YUV420 = 0,
        FRAME_TYPE_RGBA = 2
    }
}
