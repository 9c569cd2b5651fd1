// Stand-in for Tencent's TRTC SDK type trtc.TXCameraCaptureParam (the SDK is not here).
namespace trtc
{
    /// <summary>Camera capture settings.</summary>
    public class TXCameraCaptureParam
    {
        public TXCameraCaptureMode mode;
        public int width;
        public int height;
    }
}
