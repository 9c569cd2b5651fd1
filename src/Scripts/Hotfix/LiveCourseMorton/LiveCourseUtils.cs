namespace Scripts.Hotfix.LiveCourseMorton
{
    /// <summary>
    /// What the live-course code shares between its screens.
    /// </summary>
    public static class LiveCourseUtils
    {
        /// <summary>
        /// Error codes sent with MortonLearningProxy.TrackError; the numbers are the ones the other
        /// IDEs' save paths send for the same failures.
        /// </summary>
        public enum LiveClassErrorType
        {
            /// <summary>An upload of the code came back without a URL ("提交失败").</summary>
            Save = 2003,
            /// <summary>A save threw.</summary>
            SaveException = 2007,
        }
    }
}
