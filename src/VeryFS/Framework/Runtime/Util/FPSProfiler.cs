using System;
using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Counts frames: each <see cref="End"/> is one frame; once a second of real time has passed,
    /// <see cref="FPS"/> becomes the frames counted in that span per second and
    /// <see cref="OnFpsUpdated"/> is raised with it.
    /// </summary>
    public class FPSProfiler
    {
        private float _spanStart = -1f;
        private int _frames;

        /// <param name="name">What the profiler measures, for logs.</param>
        public FPSProfiler(string name)
        {
            Name = name;
        }

        /// <summary>What the profiler measures.</summary>
        public string Name { get; }

        /// <summary>Whether frames are counted; while off, Begin and End do nothing.</summary>
        public bool enable { get; set; } = true;

        /// <summary>The frames per second of the last full span (0 before the first).</summary>
        public int FPS { get; private set; }

        /// <summary>Raised with the new <see cref="FPS"/> after each span.</summary>
        public event Action<int> OnFpsUpdated;

        /// <summary>Marks the start of a measured frame (starts the first span).</summary>
        public void Begin()
        {
            if (!enable)
            {
                return;
            }
            if (_spanStart < 0f)
            {
                _spanStart = Time.realtimeSinceStartup;
                _frames = 0;
            }
        }

        /// <summary>Marks the end of a measured frame; updates the rate once a second has passed.</summary>
        public void End()
        {
            if (!enable || _spanStart < 0f)
            {
                return;
            }
            _frames++;
            float now = Time.realtimeSinceStartup;
            float elapsed = now - _spanStart;
            if (elapsed >= 1f)
            {
                FPS = Mathf.RoundToInt(_frames / elapsed);
                _frames = 0;
                _spanStart = now;
                OnFpsUpdated?.Invoke(FPS);
            }
        }
    }
}
