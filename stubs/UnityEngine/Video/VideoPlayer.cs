// Stand-in for Unity's UnityEngine.Video.VideoPlayer (the engine is not here): there is no video
// decoder, so a source prepares as a video of unknown content: its length is the clip's recorded
// length (0 for a URL), play time follows the frame loop, and reaching the end raises
// loopPointReached (at once for a URL source). Events are raised on the frame loop. Also the
// UnityEngine.Video enums VideoSource, VideoRenderMode, VideoAspectRatio and VideoAudioOutputMode.
using System;

namespace UnityEngine.Video
{
    /// <summary>Plays a video clip or URL (without decoding: see the file comment).</summary>
    public sealed class VideoPlayer : Behaviour
    {
        private bool prepared;
        private bool playing;
        private bool paused;
        private double playTime;
        private bool frameHooked;

        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);

        public event EventHandler prepareCompleted;

        public event EventHandler loopPointReached;

        public event EventHandler started;

        public event EventHandler seekCompleted;

        public event ErrorEventHandler errorReceived;

        public event FrameReadyEventHandler frameReady;

        public VideoSource source { get; set; }

        public string url { get; set; }

        public VideoClip clip { get; set; }

        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.RenderTexture;

        public RenderTexture targetTexture { get; set; }

        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;

        public bool playOnAwake { get; set; } = true;

        public bool waitForFirstFrame { get; set; } = true;

        public bool skipOnDrop { get; set; } = true;

        public bool sendFrameReadyEvents { get; set; }

        public bool isLooping { get; set; }

        public float playbackSpeed { get; set; } = 1f;

        public bool isPrepared
        {
            get { return prepared; }
        }

        public bool isPlaying
        {
            get { return playing && !paused; }
        }

        public bool isPaused
        {
            get { return paused; }
        }

        public bool canSetTime
        {
            // Always true in this stub, whereas Unity's canSetTime is false for sources that
            // cannot seek.
            get { return true; }
        }

        public double time
        {
            get { return playTime; }
            set
            {
                playTime = Math.Max(0.0, Math.Min(value, length > 0 ? length : value));
                EngineLoop.Post(() => Raise(seekCompleted));
            }
        }

        public long frame
        {
            get { return (long)(playTime * frameRate); }
            set { time = frameRate > 0 ? value / frameRate : 0.0; }
        }

        /// <summary>Length in seconds: the clip's recorded length; unknown (0) for a URL.</summary>
        public double length
        {
            // A URL source gives 0 in this stub, unlike Unity, which reports the video's real
            // length once it is prepared.
            get { return source == VideoSource.VideoClip && clip != null ? clip.length : 0.0; }
        }

        public float frameRate
        {
            // A URL source also gives 0 here, where Unity reports the video's frame rate, so frame
            // stays 0 and frameReady is never raised for a URL.
            get { return source == VideoSource.VideoClip && clip != null ? (float)clip.frameRate : 0f; }
        }

        /// <summary>
        /// Width and height are 0 for a URL source in this stub, unlike Unity, which gives the
        /// picture's size after preparing.
        /// </summary>
        public uint width
        {
            get { return source == VideoSource.VideoClip && clip != null ? clip.width : 0u; }
        }

        public uint height
        {
            get { return source == VideoSource.VideoClip && clip != null ? clip.height : 0u; }
        }

        private readonly float[] volumes = { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f };

        public float GetDirectAudioVolume(ushort trackIndex)
        {
            return trackIndex < volumes.Length ? volumes[trackIndex] : 1f;
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            if (trackIndex < volumes.Length)
            {
                volumes[trackIndex] = Mathf.Clamp01(volume);
            }
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>Prepares the source; prepareCompleted (or errorReceived) follows on the frame loop.</summary>
        public void Prepare()
        {
            bool hasSource = source == VideoSource.Url ? !string.IsNullOrEmpty(url) : clip != null;
            EngineLoop.Post(() =>
            {
                if (!hasSource)
                {
                    ErrorEventHandler error = errorReceived;
                    if (error != null)
                    {
                        error(this, "VideoPlayer has no source to prepare");
                    }
                    return;
                }
                prepared = true;
                Raise(prepareCompleted);
            });
        }

        public void Play()
        {
            if (!prepared)
            {
                Prepare();
            }
            paused = false;
            if (!playing)
            {
                playing = true;
                EngineLoop.Post(() => Raise(started));
            }
            if (!frameHooked)
            {
                frameHooked = true;
                EngineLoop.FrameStarted += Advance;
            }
        }

        public void Pause()
        {
            if (playing)
            {
                paused = true;
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            playTime = 0.0;
            prepared = false;
            Unhook();
        }

        private void Unhook()
        {
            if (frameHooked)
            {
                frameHooked = false;
                EngineLoop.FrameStarted -= Advance;
            }
        }

        /// <summary>Each frame while playing: time moves on; at the end the loop point is reached.</summary>
        private void Advance()
        {
            if (destroyed)
            {
                Unhook();
                return;
            }
            if (!prepared || !playing || paused)
            {
                return;
            }
            playTime += Time.deltaTime * playbackSpeed;
            if (sendFrameReadyEvents && frameReady != null && frameRate > 0)
            {
                frameReady(this, frame);
            }
            if (playTime >= length)
            {
                Raise(loopPointReached);
                if (isLooping && length > 0)
                {
                    playTime = 0.0;
                }
                else
                {
                    playTime = length;
                    playing = false;
                    Unhook();
                }
            }
        }

        internal override void OnDestroyInternal(bool wasAwoken)
        {
            Unhook();
        }
    }

    /// <summary>Where a VideoPlayer's content comes from.</summary>
    public enum VideoSource
    {
        VideoClip = 0,
        Url = 1
    }

    /// <summary>Where a VideoPlayer's picture goes.</summary>
    public enum VideoRenderMode
    {
        CameraFarPlane = 0,
        CameraNearPlane = 1,
        RenderTexture = 2,
        MaterialOverride = 3,
        APIOnly = 4
    }

    /// <summary>How the picture fits its target.</summary>
    public enum VideoAspectRatio
    {
        NoScaling = 0,
        FitVertically = 1,
        FitHorizontally = 2,
        FitInside = 3,
        FitOutside = 4,
        Stretch = 5
    }
}
