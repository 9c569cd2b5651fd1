namespace Scripts.Hotfix
{
    /// <summary>
    /// Switches of the learning profile. <see cref="CodeNoTooltip"/>: a submit of unchanged code
    /// shows the question's "haveTooltip" hint.
    /// </summary>
    public static class Profile
    {
        public static bool CodeNoTooltip { get; set; }

        public static bool IsCodeNo_Tooltip()
        {
            return CodeNoTooltip;
        }
    }
}
