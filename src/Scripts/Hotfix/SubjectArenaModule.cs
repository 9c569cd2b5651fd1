using System;
using LitJson;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The subject arena: holds the demo course unit the assistant (teacher mode) runs, and the
    /// arena's resource configuration.
    /// </summary>
    public class SubjectArenaModule
    {
        private static SubjectArenaModule _instance;

        /// <summary>The one module.</summary>
        public static SubjectArenaModule Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SubjectArenaModule();
                }

                return _instance;
            }
        }

        /// <summary>The unit id of the demo course; 0 when none is set.</summary>
        public static int UnitDemoCourseId;

        /// <summary>The configuration loaded last; null before the first load.</summary>
        public SubjectArenaResourceConfig Config { get; private set; }

        /// <summary>
        /// Loads the arena's resource configuration. No source of it is known here, so the
        /// configuration is empty: every value in it reads as its default (e.g. a course id of 0,
        /// which callers take as "no server value").
        /// </summary>
        public FSTask<SubjectArenaResourceConfig> LoadSubjectArenaResourceConfig()
        {
            if (Config == null)
            {
                Config = new SubjectArenaResourceConfig();
            }

            return FSTask.FromResult(Config);
        }
    }

    /// <summary>The arena's resource configuration.</summary>
    public class SubjectArenaResourceConfig
    {
        /// <summary>
        /// The arena's finish state and course values (e.g. "CurrentAssistantCourseID"); an empty
        /// object when nothing is known.
        /// </summary>
        public JsonData IsArenaFinish = JsonMapper.ToObject("{}");
    }
}
