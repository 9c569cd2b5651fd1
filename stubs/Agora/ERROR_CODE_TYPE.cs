// Stand-in for the Agora RTC SDK's Agora.Rtc.ERROR_CODE_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>Error numbers the stand-in reports.</summary>
    public enum ERROR_CODE_TYPE
    {
        ERR_OK = 0,
        ERR_FAILED = 1,
        ERR_NOT_READY = 3,
        ERR_NOT_SUPPORTED = 4,
        ERR_NOT_INITIALIZED = 7,
        ERR_NET_DOWN = 14,
        ERR_JOIN_CHANNEL_REJECTED = 17
    }
}
