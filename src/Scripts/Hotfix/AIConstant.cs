namespace Scripts.Hotfix
{
    /// <summary>The answers of the AI error check.</summary>
    public static class AIConstant
    {
        public const string No = "no";
        public const string PressEnter = "press_enter";
    }
}
