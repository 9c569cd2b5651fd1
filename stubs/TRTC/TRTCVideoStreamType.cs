// Stand-in for Tencent's TRTC SDK type trtc.TRTCVideoStreamType (the SDK is not here).
namespace trtc
{
    public enum TRTCVideoStreamType
    {
        TRTCVideoStreamTypeBig = 0,
        TRTCVideoStreamTypeSmall = 1,
        TRTCVideoStreamTypeSub = 2
    }
}
