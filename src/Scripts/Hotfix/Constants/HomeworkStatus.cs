namespace Scripts.Hotfix
{
    /// <summary>
    /// Result of submitting homework, sent as the body of EVENT_COMMIT_HOMEWORK; the submit
    /// popup reads it as a number: 0 success, 1 already submitted, anything else failure.
    /// </summary>
    public enum HomeworkStatus
    {
        Success = 0,
        /// <summary>A submission exists already and would be covered (replaced).</summary>
        Cover = 1,
        Fail = 2,
        Error = 3
    }
}
