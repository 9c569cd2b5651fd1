namespace Scripts.Hotfix
{
    /// <summary>The pages of the old Scratch course screen's "mode" controller.</summary>
    public enum CourseMode
    {
        /// <summary>Nothing shown.</summary>
        Null = 0,

        /// <summary>The course video.</summary>
        Video = 1,

        /// <summary>The course's exam.</summary>
        Exam = 2,

        /// <summary>Loading the next part.</summary>
        Loading = 3,
    }
}
