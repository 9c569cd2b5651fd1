// Stand-in for the Agora RTC SDK's Agora.Rtc.MEDIA_PLAYER_REASON (the SDK is not here).
namespace Agora.Rtc
{
    public enum MEDIA_PLAYER_REASON
    {
        PLAYER_REASON_NONE = 0,
        PLAYER_REASON_INVALID_ARGUMENTS = -1,
        PLAYER_REASON_INTERNAL = -2,
        PLAYER_REASON_NO_RESOURCE = -3,
        PLAYER_REASON_INVALID_MEDIA_SOURCE = -4,
        PLAYER_REASON_URL_NOT_FOUND = -7,
        PLAYER_REASON_SRC_BUFFER_UNDERFLOW = -11
    }
}
