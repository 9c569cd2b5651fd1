// Stand-in for Unity's UnityEngine.AudioSource (the engine is not here): plays clips on no sound
// device; playing state and position follow real time (scaled by pitch), so a clip ends when its
// length has passed, and loops if asked.
namespace UnityEngine
{
    /// <summary>Plays an AudioClip (silently: there is no sound device).</summary>
    public class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private float startedAt;
        private float startOffset;

        public AudioClip clip { get; set; }

        public float volume { get; set; } = 1f;

        public float pitch { get; set; } = 1f;

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        public float spatialBlend { get; set; }

        private float Elapsed
        {
            // A pitch of zero or below counts as 1 in this stub, so the position still moves
            // forward; in Unity, a pitch of zero holds playback still and a negative pitch plays
            // the clip backwards.
            get { return (Time.realtimeSinceStartup - startedAt) * (pitch <= 0f ? 1f : pitch); }
        }

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get
            {
                if (!playing && !paused)
                {
                    return 0f;
                }
                float len = clip != null ? clip.length : 0f;
                float t = paused ? startOffset : startOffset + Elapsed;
                if (len > 0f && loop)
                {
                    t %= len;
                }
                return len > 0f ? Mathf.Min(t, len) : 0f;
            }
            set
            {
                startOffset = value;
                startedAt = Time.realtimeSinceStartup;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (!playing || paused || clip == null)
                {
                    return false;
                }
                if (loop)
                {
                    return true;
                }
                if (startOffset + Elapsed >= clip.length)
                {
                    playing = false;
                    return false;
                }
                return true;
            }
        }

        public void Play()
        {
            playing = clip != null;
            paused = false;
            startOffset = 0f;
            startedAt = Time.realtimeSinceStartup;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            startOffset = 0f;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                startOffset = time;
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                startedAt = Time.realtimeSinceStartup;
            }
        }
    }
}
