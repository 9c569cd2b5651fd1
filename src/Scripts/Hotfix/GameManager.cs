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

        /// <summary>Set by the editor when the learner pastes code.</summary>
        public bool PastedCode;

        /// <summary>Set by the editor when the learner opens the first (template) code.</summary>
        public bool OpenedFirstCode;

        public bool GetPasteCodeStatus()
        {
            return PastedCode;
        }

        public bool GetIsOpenedFirstCode()
        {
            return OpenedFirstCode;
        }

        /// <summary>The code as it travels in answers: Base64 of its UTF-8 text.</summary>
        public string GetCodeActualString(string code)
        {
            return new Base64Util().Encode(code);
        }
    }
}
