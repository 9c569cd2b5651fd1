// Stand-in for Tencent's TRTC SDK type trtc.TRTCDeviceState (the SDK is not here).
namespace trtc
{
    public enum TRTCDeviceState
    {
        TXMediaDeviceStateAdd = 0,
        TXMediaDeviceStateRemove = 1,
        TXMediaDeviceStateActive = 2
    }
}
