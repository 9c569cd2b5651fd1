// Stand-in for the Agora RTC SDK's Agora.Rtc.RtcConnection (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>A channel and the local user id in it.</summary>
    public class RtcConnection
    {
        public string channelId;
        public uint localUid;

        public RtcConnection()
        {
            channelId = "";
        }

        public RtcConnection(string channelId, uint localUid)
        {
            this.channelId = channelId;
            this.localUid = localUid;
        }
    }
}
