namespace Scripts.Hotfix
{
    /// <summary>
    /// App-wide switches and facts about the learner's code that the IDE answers report: whether
    /// code was pasted, whether the first code was opened, whether error types are shown.
    /// </summary>
    public class GameManager
    {
        public static GameManager Shared { get; } = new GameManager();

        /// <summary>Whether the IDE shows the error type itself instead of the reformatted message.</summary>
        public bool EnableShowErrorType;
    }
}
