namespace Scripts.Hotfix
{
    /// <summary>When the learner last studied a subject's course category (from the mistakes' course replay list).</summary>
    public class LatestCourseInfo
    {
        public int subjectId;
        public int courseCategoryId;
    }
}
