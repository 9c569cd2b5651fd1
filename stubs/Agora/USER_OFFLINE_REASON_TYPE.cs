// Stand-in for the Agora RTC SDK's Agora.Rtc.USER_OFFLINE_REASON_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum USER_OFFLINE_REASON_TYPE
    {
        USER_OFFLINE_QUIT = 0,
        USER_OFFLINE_DROPPED = 1,
        USER_OFFLINE_BECOME_AUDIENCE = 2
    }
}
