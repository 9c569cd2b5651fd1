// Stand-in for Tencent's TRTC SDK type trtc.TRTCVideoEncParam (the SDK is not here).
namespace trtc
{
    /// <summary>Video encoder settings.</summary>
    public struct TRTCVideoEncParam
    {
        public TRTCVideoResolution videoResolution;
        public TRTCVideoResolutionMode resMode;
        public uint videoFps;
        public uint videoBitrate;
    }
}
