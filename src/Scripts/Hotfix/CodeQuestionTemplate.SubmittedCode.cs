namespace Scripts.Hotfix
{
    public abstract partial class CodeQuestionTemplate
    {
        /// <summary>The code the learner last submitted on this question; null before any.</summary>
        public string SubmitedCode;
    }
}
