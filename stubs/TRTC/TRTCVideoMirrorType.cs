// Stand-in for Tencent's TRTC SDK type trtc.TRTCVideoMirrorType (the SDK is not here).
namespace trtc
{
    public enum TRTCVideoMirrorType
    {
        TRTCVideoMirrorType_Auto = 0,
        TRTCVideoMirrorType_Enable = 1,
        TRTCVideoMirrorType_Disable = 2
    }
}
