// Stand-in for the Agora RTC SDK's Agora.Rtc.MEDIA_SOURCE_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum MEDIA_SOURCE_TYPE
    {
        AUDIO_PLAYOUT_SOURCE = 0,
        AUDIO_RECORDING_SOURCE = 1,
        PRIMARY_CAMERA_SOURCE = 2
    }
}
