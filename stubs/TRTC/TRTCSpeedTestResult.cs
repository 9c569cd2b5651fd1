// Stand-in for Tencent's TRTC SDK type trtc.TRTCSpeedTestResult (the SDK is not here).
namespace trtc
{
    /// <summary>Result of a network speed test.</summary>
    public class TRTCSpeedTestResult
    {
        public bool success;
        public string errMsg = "";
    }
}
