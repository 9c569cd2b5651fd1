// Stand-in for Tencent's TRTC SDK type trtc.TRTCRenderParams (the SDK is not here).
namespace trtc
{
    /// <summary>How the local video is drawn.</summary>
    public class TRTCRenderParams
    {
        public TRTCVideoMirrorType mirrorType;
    }
}
