// Stand-in for Tencent's TRTC SDK type trtc.TXCameraCaptureMode (the SDK is not here).
namespace trtc
{
    public enum TXCameraCaptureMode
    {
        TXCameraResolutionStrategyAuto = 0,
        TXCameraResolutionStrategyPerformance = 1,
        TXCameraResolutionStrategyHighQuality = 2,
        TXCameraCaptureManual = 3
    }
}
