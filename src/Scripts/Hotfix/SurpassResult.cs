namespace Scripts.Hotfix
{
    /// <summary>What the result screen shows: whether the question was passed, and passed beyond the ideal answer.</summary>
    public class SurpassResult
    {
        public bool isPassed;
        public bool isSurpassIdeal;

        /// <summary>Whether the screen plays its entrance.</summary>
        public bool showAnimation;
    }
}
