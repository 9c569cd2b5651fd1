namespace Scripts.Hotfix
{
    /// <summary>
    /// The judged state of an answer as sent in its IsRight field. Wrong and Right follow the
    /// other IsRight codes (0 error, 1 right); Stop (the learner stopped the run) takes the next
    /// number, as the server's value is not known here.
    /// </summary>
    public enum QuestionAnswerIsRightType
    {
        Wrong = 0,
        Right = 1,
        Stop = 2,
    }
}
