// Stand-in for the Agora RTC SDK's Agora.Rtc.RemoteVideoStats (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>Stats of a remote user's video stream.</summary>
    public class RemoteVideoStats
    {
        public uint uid;
        public int width;
        public int height;
        public int totalFrozenTime;
    }
}
