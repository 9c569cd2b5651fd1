// Stand-in for the Agora RTC SDK's media player (the SDK is not here; no decoder either): a source
// opens when it can be fetched (the video player stand-ins' MediaClock), has no picture, lasts
// HOTFIX_VIDEO_SECONDS seconds, and plays as a clock on the frame loop at the playback speed,
// reporting its position each frame and its end to the observer.
using System.Threading;
using RenderHeads.Media.AVProVideo;

namespace Agora.Rtc
{
    /// <summary>A media player that plays an opened source as a clock of its length.</summary>
    internal sealed class RtcMediaPlayer : IMediaPlayer
    {
        private readonly int id;
        private readonly SynchronizationContext context;
        private readonly MediaClock clock;
        private IMediaPlayerSourceObserver observer;
        private float speed = 1f;
        private bool opened;

        internal RtcMediaPlayer(int id, SynchronizationContext context)
        {
            this.id = id;
            this.context = context;
            clock = new MediaClock(() => speed, () => false, OnEnded);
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

        /// <summary>Opens <paramref name="url"/> at <paramref name="startPos"/> ms; the observer hears OPEN_COMPLETED or FAILED.</summary>
        public int Open(string url, long startPos)
        {
            Stop();
            MediaClock.Open(url, error =>
            {
                opened = error == null;
                clock.Seek(startPos / 1000f);
                Report(opened ? MEDIA_PLAYER_STATE.PLAYER_STATE_OPEN_COMPLETED : MEDIA_PLAYER_STATE.PLAYER_STATE_FAILED,
                    opened ? MEDIA_PLAYER_REASON.PLAYER_REASON_NONE : MEDIA_PLAYER_REASON.PLAYER_REASON_NO_RESOURCE);
            });
            return 0;
        }

        public int Play()
        {
            if (!opened)
            {
                return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
            }
            clock.Play();
            UnityEngine.EngineLoop.FrameStarted -= OnFrame;
            UnityEngine.EngineLoop.FrameStarted += OnFrame;
            Report(MEDIA_PLAYER_STATE.PLAYER_STATE_PLAYING, MEDIA_PLAYER_REASON.PLAYER_REASON_NONE);
            return 0;
        }

        public int Pause()
        {
            if (clock.Playing)
            {
                clock.Pause();
                UnityEngine.EngineLoop.FrameStarted -= OnFrame;
                Report(MEDIA_PLAYER_STATE.PLAYER_STATE_PAUSED, MEDIA_PLAYER_REASON.PLAYER_REASON_NONE);
            }
            return 0;
        }

        public int Resume()
        {
            return Play();
        }

        public int Stop()
        {
            clock.Pause();
            UnityEngine.EngineLoop.FrameStarted -= OnFrame;
            if (opened)
            {
                opened = false;
                clock.Seek(0f);
                Report(MEDIA_PLAYER_STATE.PLAYER_STATE_STOPPED, MEDIA_PLAYER_REASON.PLAYER_REASON_NONE);
            }
            return 0;
        }

        public int Seek(long newPos)
        {
            if (!opened)
            {
                return -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
            }
            clock.Seek(newPos / 1000f);
            return 0;
        }

        /// <summary>
        /// Ignored: no volume is applied, where the SDK sets the player's playout volume.
        /// </summary>
        public int AdjustPlayoutVolume(int volume)
        {
            return 0;
        }

        /// <summary>The speed in percent (100 is normal).</summary>
        public int SetPlaybackSpeed(int speed)
        {
            this.speed = speed / 100f;
            return 0;
        }

        public int GetPlayPosition(ref long pos)
        {
            pos = (long)(clock.Position * 1000f);
            return opened ? 0 : -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
        }

        public int GetDuration(ref long duration)
        {
            // Every source gets the same fixed length, not one read from the media as the SDK
            // does.
            duration = opened ? (long)(MediaClock.Duration * 1000f) : 0;
            return opened ? 0 : -(int)ERROR_CODE_TYPE.ERR_NOT_READY;
        }

        /// <summary>
        /// Every option is accepted and ignored.
        /// </summary>
        public int SetPlayerOption(string key, int value)
        {
            return 0;
        }

        public void Dispose()
        {
            clock.Pause();
            UnityEngine.EngineLoop.FrameStarted -= OnFrame;
            observer = null;
        }

        private void OnFrame()
        {
            IMediaPlayerSourceObserver o = observer;
            if (o != null && clock.Playing)
            {
                long pos = (long)(clock.Position * 1000f);
                RtcDispatch.Post(context, () => o.OnPositionChanged(pos, 0));
            }
        }

        private void OnEnded()
        {
            UnityEngine.EngineLoop.FrameStarted -= OnFrame;
            IMediaPlayerSourceObserver o = observer;
            if (o != null)
            {
                long pos = (long)(clock.Position * 1000f);
                RtcDispatch.Post(context, () => o.OnPositionChanged(pos, 0));
            }
            Report(MEDIA_PLAYER_STATE.PLAYER_STATE_PLAYBACK_ALL_LOOPS_COMPLETED, MEDIA_PLAYER_REASON.PLAYER_REASON_NONE);
        }

        private void Report(MEDIA_PLAYER_STATE state, MEDIA_PLAYER_REASON reason)
        {
            IMediaPlayerSourceObserver o = observer;
            if (o != null)
            {
                RtcDispatch.Post(context, () => o.OnPlayerSourceStateChanged(state, reason));
            }
        }
    }
}
