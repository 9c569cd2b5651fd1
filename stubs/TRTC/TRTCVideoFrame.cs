// Stand-in for Tencent's TRTC SDK type trtc.TRTCVideoFrame (the SDK is not here).
namespace trtc
{
    /// <summary>A video frame.</summary>
    public class TRTCVideoFrame
    {
        public TRTCVideoPixelFormat videoFormat;
        public uint width;
        public uint height;
        public int rotation;
    }
}
