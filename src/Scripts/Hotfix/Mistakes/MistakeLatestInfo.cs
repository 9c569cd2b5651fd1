namespace Scripts.Hotfix
{
    /// <summary>The subject and course category of the learner's latest mistake, and when it was made.</summary>
    public class MistakeLatestInfo
    {
        public int subjectId;
        public int courseCategoryId;
        /// <summary>Time of the mistake as the server sends it.</summary>
        public string timestamp;
    }
}
