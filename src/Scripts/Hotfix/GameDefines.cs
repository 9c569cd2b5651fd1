namespace Scripts.Hotfix
{
    /// <summary>
    /// Hosts and routes of the game server (the learner's drafts and answers).
    /// </summary>
    public static class GameDefines
    {
        /// <summary>The host of the learning-record service: the API host of the current
        /// environment.</summary>
        public static string API_LuendApiHost
        {
            get { return WebAPI.GetWebUrl; }
        }

        /// <summary>Route: the learner's drafts (materials) of a chapter.</summary>
        public const string getDrfatsInChapter = "/game/v1/material/chapter/drafts";

        /// <summary>Route: the learner's last answers, unit by unit.</summary>
        public const string examGetUserAnswerByUnitStat = "/game/v1/exam/answers/by-unit";
    }
}
