// Stand-in for Tencent's TRTC SDK type trtc.TRTCVideoFrame (the SDK is not here).
namespace trtc
{
    /// <summary>A video frame.</summary>
    public class TRTCVideoFrame
    {
        public TRTCVideoPixelFormat videoFormat;
        public TRTCVideoBufferType bufferType;
        public byte[] data;
        public int textureId;
        public uint length;
        public uint width;
        public uint height;
        public ulong timestamp;
        public int rotation;
    }
}
