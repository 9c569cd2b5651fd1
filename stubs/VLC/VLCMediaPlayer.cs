// Stand-in for the app's VLC video plugin's player (libVLC, an outside native library, is not
// here): it keeps its settings and a black texture of its size; as no library is loaded, asking it
// to prepare or play a video reports an error, so the callers fall back to another player.
using System;
using UnityEngine;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// A VLC media player drawing into a texture of a fixed size. Its events tell when a video is
    /// prepared, starts, has been sought, ends, or failed.
    /// </summary>
    public class VLCMediaPlayer
    {
        private const string NotLoaded = "libVLC is not loaded";

        private readonly RenderTexture _texture;

        public VLCMediaPlayer(int width, int height)
        {
            _texture = new RenderTexture(width, height, 0);
        }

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

        /// <summary>The video's address.</summary>
        public string url { get; set; }

        /// <summary>The position, in seconds.</summary>
        public float time { get; set; }

        /// <summary>The video's length, in seconds (0: none prepared).</summary>
        public float length { get; private set; }

        /// <summary>The output volume (0 to 1).</summary>
        public float volume { get; set; } = 1f;

        /// <summary>The playback speed (1: normal).</summary>
        public float rate { get; set; } = 1f;

        /// <summary>Whether the video starts again when it ends.</summary>
        public bool isLooping { get; set; }

        /// <summary>Whether a video is prepared.</summary>
        public bool isPrepared { get; private set; }

        /// <summary>Whether a video plays.</summary>
        public bool isPlaying { get; private set; }

        /// <summary>Whether the video is paused.</summary>
        public bool isPaused { get; private set; }

        /// <summary>Whether a seek is going on.</summary>
        public bool isSeeking { get; private set; }

        /// <summary>The texture the video is drawn into.</summary>
        public Texture texture
        {
            get { return _texture; }
        }

        /// <summary>Whether the texture is upside down (VLC draws bottom-up; nothing is drawn here).</summary>
        public bool RequiresFlipY()
        {
            return false;
        }

        /// <summary>Prepares the video at <see cref="url"/>: fails, as libVLC is not loaded.</summary>
        public void Prepare()
        {
            Fail();
        }

        /// <summary>Plays the video at <see cref="url"/>: fails, as libVLC is not loaded.</summary>
        public void Play()
        {
            Fail();
        }

        /// <summary>Pauses the video.</summary>
        public void Pause()
        {
            if (isPlaying)
            {
                isPlaying = false;
                isPaused = true;
            }
        }

        /// <summary>Stops the video and goes back to its start.</summary>
        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
            isPrepared = false;
            time = 0f;
        }

        /// <summary>Called once a frame by the owner; there are no frames to take here.</summary>
        public void Update()
        {
        }

        private void Fail()
        {
            isPrepared = false;
            isPlaying = false;
            if (!string.IsNullOrEmpty(url))
            {
                errorReceived?.Invoke(this, NotLoaded);
            }
        }
    }
}
