namespace Scripts.Hotfix.LiveCourseMorton
{
    public enum EnterMortonFaildReason
    {
        None,
        CoursePackageError,
    }

    public enum LiveCourseCachedQuizMsgType
    {
        None,
        Heartbeat,
        Status,
    }

    public enum LiveCourseCheckpointType
    {
        NONE,
        NORMAL,
        IDE,
        CLASS_EXAM,
        SUB_PROBLEMS_1_QUESTIONS,
    }

    public enum LiveCourseIDESaveStatus
    {
        Unsave,
        Saving,
        Saved,
        Failed,
    }

    /// <summary>
    /// SCRATCH and SCRATCH_HARD are both 1, so they compare equal and cannot be told apart after a
    /// cast or a switch. Converting 1 to text gives only one of the two names.
    /// </summary>
    public enum LiveCourseIDEType
    {
        NONE = 0,
        SCRATCH = 1,
        SCRATCH_HARD = 1,
        PYTHON = 2,
        PYTHON_HARD = 3,
        CPP = 4,
    }

    /// <summary>
    /// Order matters because the values follow declaration order, starting with None at 0.
    /// </summary>
    public enum LiveCourseMortonDataVersion
    {
        None,
        SmallNormal,
        BigNormal,
        SmallBranch,
        BigBranch,
        // The data versions that AppProxy stamps on a live course's data when no quiz node gives
        // one; the server's numbers are not known here, so they follow on in order.
        MORTON_V3,
        MORTON_V4_BIG_CLASS,
    }

    public enum LiveCourseMortonQuizStatus
    {
        None,
        Start,
        Submit,
        OutOfTime,
    }

    public enum LiveCourseQestionType
    {
        NONE,
        CHOICE,
        OTHERS,
    }

    public enum LiveCourseQuizStatus
    {
        Unstart,
        InProgress,
        Completed,
    }
}
