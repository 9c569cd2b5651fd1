// Stand-in for the Agora RTC SDK's Agora.Rtc.MediaRecorderStreamType (the SDK is not here).
namespace Agora.Rtc
{
    public enum MediaRecorderStreamType
    {
        STREAM_TYPE_AUDIO = 1,
        STREAM_TYPE_VIDEO = 2,
        STREAM_TYPE_BOTH = 3
    }
}
