// Stand-in for the Agora RTC SDK's Agora.Rtc.MEDIA_DEVICE_STATE_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum MEDIA_DEVICE_STATE_TYPE
    {
        MEDIA_DEVICE_STATE_IDLE = 0,
        MEDIA_DEVICE_STATE_ACTIVE = 1,
        MEDIA_DEVICE_STATE_DISABLED = 2,
        MEDIA_DEVICE_STATE_NOT_PRESENT = 4,
        MEDIA_DEVICE_STATE_UNPLUGGED = 8
    }
}
