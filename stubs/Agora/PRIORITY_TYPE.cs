// Stand-in for the Agora RTC SDK's Agora.Rtc.PRIORITY_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum PRIORITY_TYPE
    {
        PRIORITY_HIGH = 50,
        PRIORITY_NORMAL = 100
    }
}
