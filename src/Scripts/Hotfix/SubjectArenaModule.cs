using LitJson;
using VeryFS.Framework.App;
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
        /// Loads the arena's resource configuration from the app's server; its answer's "data"
        /// object holds the arena's values (the code names no route, so it is the module's own
        /// name under the API host). When it can't be had, the values loaded before stay (none
        /// at first: every value reads as its default, e.g. a course id of 0, which callers take
        /// as "no server value").
        /// </summary>
        public async FSTask<SubjectArenaResourceConfig> LoadSubjectArenaResourceConfig()
        {
            Config = Config ?? new SubjectArenaResourceConfig();
            string answer = await HttpRequest.Instance.SendRequest(WebAPI.Instance.strHost + "/subject-arena/v1/resource/config", (JsonData)null, "GET", true);
            try
            {
                JsonData json = string.IsNullOrEmpty(answer) ? null : JsonMapper.ToObject(answer);
                if (json != null && json.IsObject && json.ContainsKey("data") && json["data"] != null && json["data"].IsObject)
                {
                    Config.IsArenaFinish = json["data"];
                }
            }
            catch (JsonException e)
            {
                HotLog.Warn("[SubjectArena] resource config not read: " + e.Message);
            }
            return Config;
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
