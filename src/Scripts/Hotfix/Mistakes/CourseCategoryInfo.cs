namespace Scripts.Hotfix
{
    /// <summary>A course category (direction) of a subject in the mistakes book.</summary>
    public class CourseCategoryInfo
    {
        public int courseCategoryId;
        public string courseCategoryName;
    }
}
