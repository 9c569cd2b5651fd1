// Stand-in for Tencent's TRTC SDK type trtc.TRTCAudioRoute (the SDK is not here).
namespace trtc
{
    public enum TRTCAudioRoute
    {
        TRTCAudioRouteSpeakerphone = 0,
        TRTCAudioRouteEarpiece = 1
    }
}
