// Stand-in for Tencent's TRTC SDK type trtc.TRTCVolumeInfo (the SDK is not here).
namespace trtc
{
    /// <summary>One user's volume (0..100).</summary>
    public class TRTCVolumeInfo
    {
        public string userId = "";
        public uint volume;
    }
}
