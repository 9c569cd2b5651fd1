// Stand-in for the Agora RTC SDK's Agora.Rtc.VIDEO_SOURCE_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum VIDEO_SOURCE_TYPE
    {
        VIDEO_SOURCE_CAMERA_PRIMARY = 0,
        VIDEO_SOURCE_CAMERA = 0,
        VIDEO_SOURCE_CAMERA_SECONDARY = 1,
        VIDEO_SOURCE_SCREEN_PRIMARY = 2,
        VIDEO_SOURCE_REMOTE = 9,
        VIDEO_SOURCE_MEDIA_PLAYER = 15
    }
}
