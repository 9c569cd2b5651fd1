// Stand-in for Tencent's TRTC SDK type trtc.TRTCVideoResolutionMode (the SDK is not here).
namespace trtc
{
    public enum TRTCVideoResolutionMode
    {
        TRTCVideoResolutionModeLandscape = 0,
        TRTCVideoResolutionModePortrait = 1
    }
}
