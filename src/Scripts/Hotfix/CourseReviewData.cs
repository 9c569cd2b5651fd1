namespace Scripts.Hotfix
{
    /// <summary>A review group of the course: its id and the units it reviews.</summary>
    public class CourseReviewData
    {
        public int id;
        public CourseReviewUnit[] units;
    }
}
