// Stand-in for Tencent's TRTC SDK type trtc.TRTCVideoBufferType (the SDK is not here).
namespace trtc
{
    public enum TRTCVideoBufferType
    {
        TRTCVideoBufferType_Unknown = 0,
        TRTCVideoBufferType_Buffer = 1,
        TRTCVideoBufferType_Texture = 3
    }
}
