// Stand-in for the Agora RTC SDK's Agora.Rtc.RecorderState (the SDK is not here).
namespace Agora.Rtc
{
    public enum RecorderState
    {
        RECORDER_STATE_START = 2,
        RECORDER_STATE_STOP = 3,
        RECORDER_STATE_ERROR = 4
    }
}
