// Stand-in for the Agora RTC SDK's Agora.Rtc.CLIENT_ROLE_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum CLIENT_ROLE_TYPE
    {
        CLIENT_ROLE_BROADCASTER = 1,
        CLIENT_ROLE_AUDIENCE = 2
    }
}
