namespace Scripts.Hotfix
{
    public abstract partial class CodeQuestionTemplate
    {
        /// <summary>True when the question is judged by a win or a loss of the program, not by its output.</summary>
        public bool isWinLose;
    }
}
