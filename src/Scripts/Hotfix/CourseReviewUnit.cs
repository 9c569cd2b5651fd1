namespace Scripts.Hotfix
{
    /// <summary>A unit that a review group reviews.</summary>
    public class CourseReviewUnit
    {
        public int unitId;
    }
}
