namespace Scripts.Hotfix
{
    /// <summary>Whether an answer is right, as answers send it (isRight): 0 wrong, 1 right, 2 not judged.</summary>
    public static class AnswerIsRightStatus
    {
        public const int Error = 0;
        public const int Right = 1;
    }
}
