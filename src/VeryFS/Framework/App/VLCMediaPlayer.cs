using System;
using UnityEngine;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// The app's VLC media player, which draws a URL's video into a texture of a fixed size. The
    /// VLC library is not here, so there is no decoder: a URL prepares as a video of unknown
    /// content and no length, so playing it ends at once (or starts over when looping); with no
    /// URL playing reports an error. Events are raised on the frame loop, as the library's are.
    /// </summary>
    public class VLCMediaPlayer
    {
        private bool _playing;
        private bool _paused;
        private float _time;

        /// <summary>A player that draws into a <paramref name="width"/> x <paramref name="height"/> texture.</summary>
        public VLCMediaPlayer(int width, int height)
        {
            texture = new RenderTexture(width, height, 0);
        }

        /// <summary>Whether a seek jumps to the nearest key frame (faster) instead of the exact time; shared by all players.</summary>
        public static bool FastSeek { get; set; }

        public event Action completed;
        public event Action prepareCompleted;
        public event Action started;
        public event Action seekCompleted;
        public event Action<VLCMediaPlayer, string> errorReceived;

        /// <summary>The texture the video is drawn into.</summary>
        public Texture texture { get; }

        /// <summary>The media to play; setting it stops what plays and unprepares the player.</summary>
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
                isPrepared = false;
            }
        }

        private string _url;

        public bool isPrepared { get; private set; }

        public bool isPlaying
        {
            get { return _playing && !_paused; }
        }

        public bool isPaused
        {
            get { return _playing && _paused; }
        }

        public bool isLooping { get; set; }

        /// <summary>Always false: a seek ends at once (seekCompleted follows on the next frame).</summary>
        public bool isSeeking
        {
            get { return false; }
        }

        /// <summary>The length in seconds (0: without a decoder the length is unknown).</summary>
        public float length
        {
            get { return 0f; }
        }

        /// <summary>The play position in seconds, kept within the length; setting it seeks.</summary>
        public float time
        {
            get { return _time; }
            set
            {
                _time = Mathf.Clamp(value, 0f, length);
                EngineLoop.Post(() => seekCompleted?.Invoke());
            }
        }

        /// <summary>The volume (0 to 1).</summary>
        public float volume { get; set; } = 1f;

        /// <summary>The play speed (1 is normal).</summary>
        public float rate { get; set; } = 1f;

        /// <summary>Whether the texture holds the picture upside down (not so here: nothing is drawn).</summary>
        public bool RequiresFlipY()
        {
            return false;
        }

        /// <summary>Plays the URL: prepares it first, then raises started; the end follows at once.</summary>
        public void Play()
        {
            if (_playing && _paused)
            {
                _paused = false;
                return;
            }
            if (string.IsNullOrEmpty(_url))
            {
                EngineLoop.Post(() => errorReceived?.Invoke(this, "VLC: no media to play"));
                return;
            }
            _playing = true;
            _paused = false;
            string playing = _url;
            EngineLoop.Post(() =>
            {
                if (!_playing || _url != playing)
                {
                    return;
                }
                if (!isPrepared)
                {
                    isPrepared = true;
                    prepareCompleted?.Invoke();
                }
                started?.Invoke();
                _time = length;
                if (isLooping)
                {
                    _time = 0f;
                    return;
                }
                _playing = false;
                completed?.Invoke();
            });
        }

        /// <summary>Prepares the URL without playing it; prepareCompleted (or errorReceived) follows on the frame loop.</summary>
        public void Prepare()
        {
            string preparing = _url;
            EngineLoop.Post(() =>
            {
                if (string.IsNullOrEmpty(preparing))
                {
                    errorReceived?.Invoke(this, "VLC: no media to prepare");
                    return;
                }
                if (_url != preparing || isPrepared)
                {
                    return;
                }
                isPrepared = true;
                prepareCompleted?.Invoke();
            });
        }

        /// <summary>The per-frame step that copies the decoded picture into the texture (no decoder here: nothing to copy).</summary>
        public void Update()
        {
        }

        public void Pause()
        {
            if (_playing)
            {
                _paused = true;
            }
        }

        public void Stop()
        {
            _playing = false;
            _paused = false;
            _time = 0f;
        }
    }
}
