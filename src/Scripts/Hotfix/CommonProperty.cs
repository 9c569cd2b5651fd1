namespace Scripts.Hotfix
{
    /// <summary>App-wide flags.</summary>
    public static class CommonProperty
    {
        /// <summary>Whether the app was opened from the learning page.</summary>
        public static bool isLearningPage;
    }
}
