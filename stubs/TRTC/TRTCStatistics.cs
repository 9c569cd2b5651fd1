// Stand-in for Tencent's TRTC SDK type trtc.TRTCStatistics (the SDK is not here).
namespace trtc
{
    /// <summary>Call statistics.</summary>
    public class TRTCStatistics
    {
    }
}
