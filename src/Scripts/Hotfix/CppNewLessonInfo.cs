namespace Scripts.Hotfix
{
    /// <summary>The C++ lesson's IDE settings.</summary>
    public class CppNewLessonInfo
    {
        /// <summary>The IDE version the lesson is made for (names its grammar files).</summary>
        public string Version;

        /// <summary>The platform the lesson runs on (picks the course's hardware code).</summary>
        public int PlatformType;

        /// <summary>Whether the lesson's judgement file is checked before the IDE starts.</summary>
        public bool ManageDebug;
    }
}
