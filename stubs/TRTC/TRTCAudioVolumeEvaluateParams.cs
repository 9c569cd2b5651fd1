// Stand-in for Tencent's TRTC SDK type trtc.TRTCAudioVolumeEvaluateParams (the SDK is not here).
namespace trtc
{
    /// <summary>How often and how volumes are reported.</summary>
    public class TRTCAudioVolumeEvaluateParams
    {
        public uint interval;
        public bool enableVadDetection;
    }
}
