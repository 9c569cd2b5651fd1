// Stand-in for Tencent's TRTC SDK type trtc.TRTCVideoPixelFormat (the SDK is not here).
namespace trtc
{
    public enum TRTCVideoPixelFormat
    {
        TRTCVideoPixelFormat_Unknown = 0,
        TRTCVideoPixelFormat_I420 = 1,
        TRTCVideoPixelFormat_Texture_2D = 2,
        TRTCVideoPixelFormat_BGRA32 = 4,
        TRTCVideoPixelFormat_RGBA32 = 5
    }
}
