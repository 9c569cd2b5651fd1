// Stand-in for Tencent's TRTC SDK type trtc.TXMediaDeviceType (the SDK is not here).
namespace trtc
{
    public enum TXMediaDeviceType
    {
        TXMediaDeviceTypeUnknown = -1,
        TXMediaDeviceTypeMic = 0,
        TXMediaDeviceTypeSpeaker = 1,
        TXMediaDeviceTypeCamera = 2
    }
}
