// Stand-in for the Agora RTC SDK's Agora.Rtc.IMediaRecorderObserver (the SDK is not here): the
// media recorder's callbacks; the base does nothing.
namespace Agora.Rtc
{
    /// <summary>Receives a media recorder's events.</summary>
    public class IMediaRecorderObserver
    {
        public virtual void OnRecorderStateChanged(string channelId, uint uid, RecorderState state, RecorderReasonCode reason)
        {
        }

        public virtual void OnRecorderInfoUpdated(string channelId, uint uid, RecorderInfo info)
        {
        }
    }
}
