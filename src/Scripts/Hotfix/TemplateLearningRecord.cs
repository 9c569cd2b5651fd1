namespace Scripts.Hotfix
{
    /// <summary>When the learner last learned in a course template.</summary>
    public class TemplateLearningRecord
    {
        /// <summary>The time of the last learning, in <see cref="System.DateTime.Ticks"/>.</summary>
        public long LastLearnTime { get; set; }
    }
}
