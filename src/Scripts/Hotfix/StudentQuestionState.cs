namespace Scripts.Hotfix
{
    /// <summary>
    /// The learner's state on a question as sent in an answer's IsRight field (0 wrong, 1 right,
    /// like the other IsRight codes).
    /// </summary>
    public enum StudentQuestionState
    {
        Wrong = 0,
        Right = 1,
    }
}
