// Stand-in for the Agora RTC SDK's Agora.Rtc.LOCAL_VIDEO_STREAM_STATE (the SDK is not here).
namespace Agora.Rtc
{
    public enum LOCAL_VIDEO_STREAM_STATE
    {
        LOCAL_VIDEO_STREAM_STATE_STOPPED = 0,
        LOCAL_VIDEO_STREAM_STATE_CAPTURING = 1,
        LOCAL_VIDEO_STREAM_STATE_ENCODING = 2,
        LOCAL_VIDEO_STREAM_STATE_FAILED = 3
    }
}
