namespace Scripts.Hotfix
{
    /// <summary>
    /// What a creation screen hands on when the child leaves a question: how it was finished and
    /// which question it was.
    /// </summary>
    public class ScratchCreationAnswerBuilder
    {
        /// <summary>How the question was finished; null when not known.</summary>
        public ScratchViewController.FinishType? FinishType;

        /// <summary>The question answered.</summary>
        public QuestionData QuestionInfo;

        /// <summary>Which question an answer is for.</summary>
        public class QuestionData
        {
            public int questionId;
        }
    }
}
