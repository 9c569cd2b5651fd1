// Stand-in for the Agora RTC SDK's media player (the SDK is not here): nothing can be decoded, so
// opening a source reports PLAYER_STATE_FAILED to the observer.
using System.Threading;

namespace Agora.Rtc
{
    /// <summary>A media player that cannot play (no decoder here).</summary>
    internal sealed class RtcMediaPlayer : IMediaPlayer
    {
        private readonly int id;
        private readonly SynchronizationContext context;
        private IMediaPlayerSourceObserver observer;

        internal RtcMediaPlayer(int id, SynchronizationContext context)
        {
            this.id = id;
            this.context = context;
        }

        public int GetId()
        {
            return id;
        }

        public int InitEventHandler(IMediaPlayerSourceObserver engineEventHandler)
        {
            observer = engineEventHandler;
            return 0;
        }

        public int Open(string url, long startPos)
        {
            IMediaPlayerSourceObserver o = observer;
            if (o != null)
            {
                RtcDispatch.Post(context, () => o.OnPlayerSourceStateChanged(MEDIA_PLAYER_STATE.PLAYER_STATE_FAILED,
                    MEDIA_PLAYER_REASON.PLAYER_REASON_NO_RESOURCE));
            }
            return 0;
        }

        public int Play()
        {
            return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
        }

        public int Pause()
        {
            return 0;
        }

        public int Resume()
        {
            return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
        }

        public int Stop()
        {
            return 0;
        }

        public int Seek(long newPos)
        {
            return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
        }

        public int AdjustPlayoutVolume(int volume)
        {
            return 0;
        }

        public int SetPlaybackSpeed(int speed)
        {
            return 0;
        }

        /// <summary>Nothing is open: the position stays 0.</summary>
        public int GetPlayPosition(ref long pos)
        {
            pos = 0;
            return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
        }

        /// <summary>Nothing is open: the duration is 0.</summary>
        public int GetDuration(ref long duration)
        {
            duration = 0;
            return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
        }

        public int SetPlayerOption(string key, int value)
        {
            return 0;
        }

        public void Dispose()
        {
            observer = null;
        }
    }
}
