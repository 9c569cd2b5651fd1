namespace Scripts.Hotfix
{
    /// <summary>The state of the last run of a question's code.</summary>
    public enum CodeRunState
    {
        /// <summary>Not run yet (or the result was cleared).</summary>
        None = 0,

        /// <summary>The code ran and passed.</summary>
        Success = 1,
    }
}
