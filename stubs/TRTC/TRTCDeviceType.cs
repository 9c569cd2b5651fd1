// Stand-in for Tencent's TRTC SDK type trtc.TRTCDeviceType (the SDK is not here).
namespace trtc
{
    public enum TRTCDeviceType
    {
        TXMediaDeviceTypeUnknown = -1,
        TXMediaDeviceTypeMic = 0,
        TXMediaDeviceTypeSpeaker = 1,
        TXMediaDeviceTypeCamera = 2
    }
}
