namespace Scripts.Hotfix
{
    /// <summary>
    /// Kinds of exam question, as the number in <see cref="QuestionContent.questionType"/>: 2 is a
    /// choice with one answer (its options share one controller, so picking one drops the others),
    /// 3 is a blank filled in with text.
    /// </summary>
    public static class QuestionType
    {
        public const int SINGLE_ANSWER = 2;
        public const int FILL_IN_THE_BLANK = 3;
    }
}
