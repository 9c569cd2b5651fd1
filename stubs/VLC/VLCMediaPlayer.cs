// Stand-in for the app's VLC video plugin's player (libVLC, an outside native library, is not
// here): it draws nothing into its texture. Preparing or playing a file or URL that is there
// (MediaClock) reports prepareCompleted on a later frame, then started; the video plays on the
// frame clock for the set length and reports completed, or starts over when looping. Media that
// is not there reports errorReceived.
using System;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// A VLC media player drawing into a texture of a fixed size. Its events tell when a video is
    /// prepared, starts, has been sought, ends, or failed; they are raised on the frame loop.
    /// </summary>
    public class VLCMediaPlayer
    {
        private readonly RenderTexture _texture;
        private readonly MediaClock _clock;
        private string _url;
        private bool _paused;
        private bool _opening;
        private bool _playWhenPrepared;

        public VLCMediaPlayer(int width, int height)
        {
            _texture = new RenderTexture(width, height, 0);
            _clock = new MediaClock(() => rate, () => isLooping, () => completed?.Invoke());
        }

        /// <summary>Whether a seek jumps to the nearest key frame (faster) instead of the exact time; shared by all players.</summary>
        public static bool FastSeek { get; set; }

        /// <summary>Raised when the video has ended.</summary>
        public event Action completed;

        /// <summary>Raised when the video is ready to play.</summary>
        public event Action prepareCompleted;

        /// <summary>Raised when playing starts.</summary>
        public event Action started;

        /// <summary>Raised with the player and the error when a video cannot be played.</summary>
        public event Action<VLCMediaPlayer, string> errorReceived;

        /// <summary>Raised when a seek has ended.</summary>
        public event Action seekCompleted;

        /// <summary>The media to play; setting another stops what plays and unprepares the player.</summary>
        public string url
        {
            get { return _url; }
            set
            {
                if (_url == value)
                {
                    return;
                }
                Stop();
                _url = value;
                _opening = false;
                isPrepared = false;
            }
        }

        /// <summary>The play position in seconds, kept within the length; setting it seeks (seekCompleted follows).</summary>
        public float time
        {
            get { return _clock.Position; }
            set
            {
                _clock.Seek(value);
                EngineLoop.Post(() => seekCompleted?.Invoke());
            }
        }

        /// <summary>The video's length, in seconds (0: none prepared).</summary>
        public float length
        {
            get { return isPrepared ? MediaClock.Duration : 0f; }
        }

        /// <summary>The output volume (0 to 1).</summary>
        public float volume { get; set; } = 1f;

        /// <summary>The playback speed (1: normal).</summary>
        public float rate { get; set; } = 1f;

        /// <summary>Whether the video starts again when it ends.</summary>
        public bool isLooping { get; set; }

        /// <summary>Whether a video is prepared.</summary>
        public bool isPrepared { get; private set; }

        /// <summary>Whether a video plays.</summary>
        public bool isPlaying
        {
            get { return _clock.Playing; }
        }

        /// <summary>Whether the video is paused.</summary>
        public bool isPaused
        {
            get { return _paused; }
        }

        /// <summary>Always false: a seek ends at once (seekCompleted follows on the next frame).</summary>
        public bool isSeeking
        {
            get { return false; }
        }

        /// <summary>The texture the video is drawn into (nothing is drawn here).</summary>
        public Texture texture
        {
            get { return _texture; }
        }

        /// <summary>Whether the texture is upside down (not so here: nothing is drawn).</summary>
        public bool RequiresFlipY()
        {
            return false;
        }

        /// <summary>Prepares the video at <see cref="url"/> without playing it.</summary>
        public void Prepare()
        {
            Open();
        }

        /// <summary>Plays the video at <see cref="url"/>, preparing it first if need be.</summary>
        public void Play()
        {
            _paused = false;
            if (isPrepared)
            {
                Start();
                return;
            }
            _playWhenPrepared = true;
            Open();
        }

        /// <summary>Pauses the video.</summary>
        public void Pause()
        {
            if (_clock.Playing)
            {
                _clock.Pause();
                _paused = true;
            }
        }

        /// <summary>Stops the video and goes back to its start.</summary>
        public void Stop()
        {
            _clock.Pause();
            _clock.Seek(0f);
            _paused = false;
            _playWhenPrepared = false;
        }

        /// <summary>Called once a frame by the owner; there are no frames to take here.</summary>
        public void Update()
        {
        }

        private void Open()
        {
            if (isPrepared || _opening)
            {
                return;
            }
            _opening = true;
            string opening = _url;
            MediaClock.Open(opening, error =>
            {
                if (_url != opening || !_opening)
                {
                    return;
                }
                _opening = false;
                if (error != null)
                {
                    _playWhenPrepared = false;
                    errorReceived?.Invoke(this, error);
                    return;
                }
                isPrepared = true;
                prepareCompleted?.Invoke();
                if (_playWhenPrepared)
                {
                    _playWhenPrepared = false;
                    Start();
                }
            });
        }

        private void Start()
        {
            if (_clock.Playing)
            {
                return;
            }
            _clock.Play();
            started?.Invoke();
        }
    }
}
