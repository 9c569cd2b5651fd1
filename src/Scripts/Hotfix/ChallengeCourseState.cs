namespace Scripts.Hotfix
{
    /// <summary>Whether the learner may take the challenge course.</summary>
    public class ChallengeCourseState
    {
        /// <summary>1: its entrance shows; 0: it stays hidden.</summary>
        public int ShowEntrance { get; set; }
    }
}
