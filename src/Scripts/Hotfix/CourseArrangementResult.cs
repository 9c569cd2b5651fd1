namespace Scripts.Hotfix
{
    /// <summary>The current class arrangement as the server gave it (data is null when none came).</summary>
    public class CourseArrangementResult
    {
        public CourseArrangement data;
    }
}
