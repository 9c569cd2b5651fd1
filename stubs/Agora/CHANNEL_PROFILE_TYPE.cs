// Stand-in for the Agora RTC SDK's Agora.Rtc.CHANNEL_PROFILE_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum CHANNEL_PROFILE_TYPE
    {
        CHANNEL_PROFILE_COMMUNICATION = 0,
        CHANNEL_PROFILE_LIVE_BROADCASTING = 1
    }
}
