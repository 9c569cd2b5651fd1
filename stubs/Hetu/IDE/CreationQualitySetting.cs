// Stand-in for the block IDE's Hetu.IDE.CreationQualitySetting (the 3D creation engine is not here):
// one set of 3D quality choices.
namespace Hetu.IDE
{
    /// <summary>One set of 3D quality choices.</summary>
    public class CreationQualitySetting
    {
        /// <summary>The quality level (see CreationQualitySettings.QualityLevel).</summary>
        public int Quality;

        /// <summary>Multisample count: 0, 2 or 4.</summary>
        public int Antialiasing;

        /// <summary>Target frames per second.</summary>
        public int Fps = 30;

        public bool EnableOutline;
        public bool EnableBloom;
        public bool DebugFps;
        public bool DebugMem;

        /// <summary>A copy of this setting.</summary>
        public CreationQualitySetting Clone()
        {
            return (CreationQualitySetting)MemberwiseClone();
        }

        /// <summary>Whether <paramref name="other"/> differs in anything that changes the picture or speed (debug flags do not count).</summary>
        public bool IsImportantDiff(CreationQualitySetting other)
        {
            if (other == null)
            {
                return true;
            }
            return Quality != other.Quality || Antialiasing != other.Antialiasing || Fps != other.Fps
                || EnableOutline != other.EnableOutline || EnableBloom != other.EnableBloom;
        }
    }
}
