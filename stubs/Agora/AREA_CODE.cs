// Stand-in for the Agora RTC SDK's Agora.Rtc.AREA_CODE (the SDK is not here).
namespace Agora.Rtc
{
    public enum AREA_CODE : uint
    {
        AREA_CODE_CN = 0x00000001,
        AREA_CODE_GLOB = 0xFFFFFFFF
    }
}
