namespace Scripts.Hotfix
{
    /// <summary>
    /// The isRight value of a code answer beyond BaseQuestionAnswer.RESULT_STATE (1 right, 0 wrong,
    /// 2 skipped): a plain run that is not judged is invalid.
    /// </summary>
    public enum QuestionAnswerStatus
    {
        /// <summary>Not an answer (e.g. the code was only run).</summary>
        INVALID = -1,

        RIGHT = 1,
    }
}
