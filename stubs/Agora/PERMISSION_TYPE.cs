// Stand-in for the Agora RTC SDK's Agora.Rtc.PERMISSION_TYPE (the SDK is not here).
namespace Agora.Rtc
{
    public enum PERMISSION_TYPE
    {
        RECORD_AUDIO = 0,
        CAMERA = 1,
        SCREEN_CAPTURE = 2
    }
}
