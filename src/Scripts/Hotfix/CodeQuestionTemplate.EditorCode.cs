namespace Scripts.Hotfix
{
    /// <summary>The code a code question's editor holds, as the error reports send it.</summary>
    public abstract partial class CodeQuestionTemplate
    {
        /// <summary>The code last in the question's editor; null before any.</summary>
        public string editorCode;
    }
}
