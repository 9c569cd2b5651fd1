// Stand-in for Tencent's TRTC SDK type trtc.TRTCAudioQuality (the SDK is not here).
namespace trtc
{
    public enum TRTCAudioQuality
    {
        TRTCAudioQualitySpeech = 1,
        TRTCAudioQualityDefault = 2,
        TRTCAudioQualityMusic = 3
    }
}
