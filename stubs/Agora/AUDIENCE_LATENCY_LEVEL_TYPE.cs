// Stand-in for the Agora RTC SDK's Agora.Rtc.AUDIENCE_LATENCY_LEVEL_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum AUDIENCE_LATENCY_LEVEL_TYPE
    {
        AUDIENCE_LATENCY_LEVEL_LOW_LATENCY = 1,
        AUDIENCE_LATENCY_LEVEL_ULTRA_LOW_LATENCY = 2
    }
}
