// Stand-in for Tencent's TRTC SDK type trtc.TRTCStatistics (the SDK is not here).
namespace trtc
{
    /// <summary>Call statistics.</summary>
    public class TRTCStatistics
    {
        public uint upLoss;
        public uint downLoss;
        public uint rtt;
        public ulong sentBytes;
        public ulong receivedBytes;
    }
}
