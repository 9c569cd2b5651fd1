namespace Scripts.Hotfix
{
    /// <summary>Which tip the "next" button of a free practice shows: go on (next) or finish.</summary>
    public static class NextTipSetter
    {
        /// <summary>True when the tip says "next", false when it says "finish".</summary>
        public static bool FreePracticeIsNext { get; private set; } = true;

        public static void SetFreePracticeNextTip(bool isNext)
        {
            FreePracticeIsNext = isNext;
        }
    }
}
