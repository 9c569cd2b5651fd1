// Stand-in for the Agora RTC SDK's Agora.Rtc.MediaRecorderConfiguration (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>Settings of a recording.</summary>
    public class MediaRecorderConfiguration
    {
        public string storagePath;
        public MediaRecorderStreamType streamType = MediaRecorderStreamType.STREAM_TYPE_BOTH;
        public int maxDurationMs = 120000;
        public int recorderInfoUpdateInterval;
    }
}
