namespace Scripts.Hotfix
{
    /// <summary>
    /// The result that EVENT_COMMIT_HOMEWORK carries as a boxed int: 0 submitted, 1 already
    /// marked, any other value failed.
    /// </summary>
    public static class CommitResult
    {
        /// <summary>The homework could not be submitted.</summary>
        public const int Fail = 2;
    }
}
