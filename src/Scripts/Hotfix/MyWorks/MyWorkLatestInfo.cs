namespace Scripts.Hotfix
{
    /// <summary>Where the pupil's latest homework is: subject, course category, template, course and level.</summary>
    public class MyWorkLatestInfo
    {
        public int subjectId;
        public int courseCategoryId;
        public int templateId;
        public int courseId;

        /// <summary>The latest homework's id (0 when only the place is known).</summary>
        public int homeworkId;

        public int courseLevel;
    }
}
