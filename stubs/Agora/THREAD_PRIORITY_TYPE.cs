// Stand-in for the Agora RTC SDK's Agora.Rtc.THREAD_PRIORITY_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum THREAD_PRIORITY_TYPE
    {
        LOWEST = 0,
        LOW = 1,
        NORMAL = 2,
        HIGH = 3,
        HIGHEST = 4,
        CRITICAL = 5
    }
}
