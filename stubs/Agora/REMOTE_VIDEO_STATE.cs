// Stand-in for the Agora RTC SDK's Agora.Rtc.REMOTE_VIDEO_STATE (the SDK is not here).
namespace Agora.Rtc
{
    public enum REMOTE_VIDEO_STATE
    {
        REMOTE_VIDEO_STATE_STOPPED = 0,
        REMOTE_VIDEO_STATE_STARTING = 1,
        REMOTE_VIDEO_STATE_DECODING = 2,
        REMOTE_VIDEO_STATE_FROZEN = 3,
        REMOTE_VIDEO_STATE_FAILED = 4
    }
}
