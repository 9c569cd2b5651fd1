// Stand-in for the Agora RTC SDK's Agora.Rtc.AUDIO_RECORDING_QUALITY_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum AUDIO_RECORDING_QUALITY_TYPE
    {
        AUDIO_RECORDING_QUALITY_LOW = 0,
        AUDIO_RECORDING_QUALITY_MEDIUM = 1,
        AUDIO_RECORDING_QUALITY_HIGH = 2
    }
}
