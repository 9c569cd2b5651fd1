// Stand-in for the Agora RTC SDK's Agora.Rtc.IMediaRecorder (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>Records a channel's stream to a file.</summary>
    public interface IMediaRecorder
    {
        int SetMediaRecorderObserver(IMediaRecorderObserver callback);

        int StartRecording(MediaRecorderConfiguration config);

        int StopRecording();
    }
}
