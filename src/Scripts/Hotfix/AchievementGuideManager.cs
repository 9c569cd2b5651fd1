namespace Scripts.Hotfix
{
    /// <summary>The guide that points the learner at a newly unlocked achievement.</summary>
    public static class AchievementGuideManager
    {
        /// <summary>The PlayerPrefs key of how many times the guide has been shown.</summary>
        public const string ShowCountKey = "achievement_guide_show_count";
    }
}
