// Stand-in for Tencent's TRTC SDK type trtc.TRTCQualityInfo (the SDK is not here).
namespace trtc
{
    /// <summary>One user's network quality.</summary>
    public class TRTCQualityInfo
    {
        public string userId = "";
        public TRTCQuality quality;
    }
}
