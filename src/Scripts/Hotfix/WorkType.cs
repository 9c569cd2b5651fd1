namespace Scripts.Hotfix
{
    /// <summary>
    /// The work pages whose opening AppProxy reports.
    /// </summary>
    public enum WorkType
    {
        /// <summary>The mistakes book.</summary>
        MistakeList,
        /// <summary>The learner's study works (homework).</summary>
        StudyWork,
    }
}
