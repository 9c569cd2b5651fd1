// Stand-in for the Agora RTC SDK's Agora.Rtc.IMediaPlayerSourceObserver (the SDK is not here): the
// media player's callbacks; the base does nothing.
namespace Agora.Rtc
{
    /// <summary>Receives a media player's events.</summary>
    public class IMediaPlayerSourceObserver
    {
        public virtual void OnPlayerSourceStateChanged(MEDIA_PLAYER_STATE state, MEDIA_PLAYER_REASON reason)
        {
        }

        public virtual void OnPositionChanged(long positionMs, long timestampMs)
        {
        }

        public virtual void OnPlayerEvent(MEDIA_PLAYER_EVENT eventCode, long elapsedTime, string message)
        {
        }
    }
}
