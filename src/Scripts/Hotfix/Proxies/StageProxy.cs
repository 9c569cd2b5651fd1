using Newtonsoft.Json.Linq;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>
    /// The state of the stage that plays a creation question: its counters (e.g. wrongTimes,
    /// CodeErrorTimes) and whether the last JS test failed.
    /// </summary>
    public class StageProxy : VeryProxy
    {
        public const string NAME = "StageProxy";

        /// <summary>The notification type of stage changes made while debugging (running) the code.</summary>
        public const string STAGE_ISDEBUG = "STAGE_ISDEBUG";

        /// <summary>The playing creation question's data, by name; missing counters read as 0.</summary>
        public JObject DatePlayingCreationMorton { get; } = new JObject();

        /// <summary>Whether the last test of the code in the web editor failed.</summary>
        public bool JSTestFail { get; set; }

        public StageProxy() : base(NAME)
        {
        }
    }
}
