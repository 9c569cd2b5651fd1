// Stand-in for Tencent's TRTC SDK type trtc.TRTCVideoResolution (the SDK is not here).
namespace trtc
{
    public enum TRTCVideoResolution
    {
        TRTCVideoResolution_160_90 = 100,
        TRTCVideoResolution_256_144 = 102,
        TRTCVideoResolution_320_180 = 104,
        TRTCVideoResolution_480_270 = 106,
        TRTCVideoResolution_640_360 = 108,
        TRTCVideoResolution_960_540 = 110,
        TRTCVideoResolution_1280_720 = 112,
        TRTCVideoResolution_1920_1080 = 114
    }
}
