// Stand-in for Tencent's TRTC SDK type trtc.TXLiteAVWarning (the SDK is not here).
namespace trtc
{
    public enum TXLiteAVWarning
    {
        WARNING_HW_ENCODER_START_FAIL = 1103,
        WARNING_VIDEO_PLAY_LAG = 2110
    }
}
