// Stand-in for the Agora RTC SDK's Agora.Rtc.RecorderStreamInfo (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>The stream a media recorder records.</summary>
    public class RecorderStreamInfo
    {
        public string channelId;
        public uint uid;

        public RecorderStreamInfo()
        {
        }

        public RecorderStreamInfo(string channelId, uint uid)
        {
            this.channelId = channelId;
            this.uid = uid;
        }
    }
}
