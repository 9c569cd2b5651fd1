// Stand-in for the block IDE's Hetu.IDE.CreationQualitySettings (the 3D creation engine is not
// here). It lives in src/, not stubs/, because it is one of the app's MonoSingleton objects. It keeps
// the default and current 3D quality; lowering steps down one level at a time.
using System;
using VeryFS.Framework.Runtime;

namespace Hetu.IDE
{
    /// <summary>The default and current 3D quality of creative projects.</summary>
    public class CreationQualitySettings : MonoSingleton<CreationQualitySettings>
    {
        /// <summary>The quality levels, lowest first.</summary>
        public enum QualityLevel
        {
            Low = 0,
            Medium = 1,
            High = 2,
        }

        /// <summary>Tells the quality level that suits the device (set by the app).</summary>
        public Func<int> QualityDetector;

        /// <summary>Whether the frame rate is shown.</summary>
        public bool debugFps;

        /// <summary>Whether the memory use is shown.</summary>
        public bool debugMem;

        /// <summary>Whether the quality may be lowered on its own when frames are slow.</summary>
        public bool autoSelectQuality = true;

        /// <summary>The quality a device starts with.</summary>
        public CreationQualitySetting Default { get; private set; } = new CreationQualitySetting
        {
            Quality = (int)QualityLevel.Medium,
            Antialiasing = 2,
            Fps = 30,
            EnableOutline = true,
        };

        private CreationQualitySetting mCurrent;

        /// <summary>The quality in use (the default until set).</summary>
        public CreationQualitySetting Current => mCurrent ?? (mCurrent = Default.Clone());

        /// <summary>Uses a copy of <paramref name="setting"/>.</summary>
        public void Set(CreationQualitySetting setting)
        {
            if (setting != null)
            {
                mCurrent = setting.Clone();
                debugFps = mCurrent.DebugFps;
                debugMem = mCurrent.DebugMem;
            }
        }

        /// <summary>Whether the quality may still be lowered on its own.</summary>
        public bool CanAutoSelectQuality()
        {
            return autoSelectQuality && Current.Quality > (int)QualityLevel.Low;
        }

        /// <summary>The setting one level lower than the current one (no antialiasing at the lowest), or null at the lowest.</summary>
        public CreationQualitySetting NextQualitySetting()
        {
            if (Current.Quality <= (int)QualityLevel.Low)
            {
                return null;
            }
            var next = Current.Clone();
            next.Quality = Current.Quality - 1;
            if (next.Quality == (int)QualityLevel.Low)
            {
                next.Antialiasing = 0;
                next.EnableBloom = false;
            }
            return next;
        }
    }
}
