// Stand-in for the Agora RTC SDK's Agora.Rtc.VIDEO_MIRROR_MODE_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum VIDEO_MIRROR_MODE_TYPE
    {
        VIDEO_MIRROR_MODE_AUTO = 0,
        VIDEO_MIRROR_MODE_ENABLED = 1,
        VIDEO_MIRROR_MODE_DISABLED = 2
    }
}
