namespace Scripts.Hotfix
{
    /// <summary>The study class (group) the user learns in, and when its data was last uploaded.</summary>
    public class StudyClass
    {
        public int studyClassId;

        /// <summary>The time of the last upload, as the server writes it (yyyy-MM-dd HH:mm:ss).</summary>
        public string updateTime;
    }
}
