// Stand-in for the Agora RTC SDK's Agora.Rtc.EAR_MONITORING_FILTER_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum EAR_MONITORING_FILTER_TYPE
    {
        EAR_MONITORING_FILTER_NONE = 1,
        EAR_MONITORING_FILTER_BUILT_IN_AUDIO_FILTERS = 2,
        EAR_MONITORING_FILTER_NOISE_SUPPRESSION = 4
    }
}
