// Stand-in for Tencent's TRTC SDK type trtc.TRTCQuality (the SDK is not here).
namespace trtc
{
    public enum TRTCQuality
    {
        TRTCQuality_Unknown = 0,
        TRTCQuality_Excellent = 1,
        TRTCQuality_Good = 2,
        TRTCQuality_Poor = 3,
        TRTCQuality_Bad = 4,
        TRTCQuality_Vbad = 5,
        TRTCQuality_Down = 6
    }
}
