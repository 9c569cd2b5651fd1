namespace Scripts.Hotfix
{
    /// <summary>
    /// The isRight value of a committed code answer (see AnswerBuildParam.Builder.SetIsRight);
    /// 0 wrong and 2 skipped are BaseQuestionAnswer.RESULT_STATE's.
    /// </summary>
    public enum AnswerIsRightEnum
    {
        /// <summary>The answer passed.</summary>
        pass = 1,

        /// <summary>A save while the question is still being worked on (not judged yet).</summary>
        passing = 3,
    }
}
