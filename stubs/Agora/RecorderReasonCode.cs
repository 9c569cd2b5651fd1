// Stand-in for the Agora RTC SDK's Agora.Rtc.RecorderReasonCode (the SDK is not here).
namespace Agora.Rtc
{
    public enum RecorderReasonCode
    {
        RECORDER_REASON_NONE = 0,
        RECORDER_REASON_WRITE_FAILED = 1,
        RECORDER_REASON_NO_STREAM = 2,
        RECORDER_REASON_OVER_MAX_DURATION = 3,
        RECORDER_REASON_CONFIG_CHANGED = 4
    }
}
