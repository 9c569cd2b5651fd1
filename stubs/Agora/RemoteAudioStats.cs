// Stand-in for the Agora RTC SDK's Agora.Rtc.RemoteAudioStats (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>Stats of a remote user's audio stream.</summary>
    public class RemoteAudioStats
    {
        public uint uid;
        public int quality;
        public int totalFrozenTime;
    }
}
