// Stand-in for the Agora RTC SDK's Agora.Rtc.MEDIA_DEVICE_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum MEDIA_DEVICE_TYPE
    {
        UNKNOWN_AUDIO_DEVICE = -1,
        AUDIO_PLAYOUT_DEVICE = 0,
        AUDIO_RECORDING_DEVICE = 1,
        VIDEO_RENDER_DEVICE = 2,
        VIDEO_CAPTURE_DEVICE = 3
    }
}
