namespace Scripts.Hotfix
{
    /// <summary>
    /// Switches of the little-code (block) lessons' commands.
    /// </summary>
    public static class LittleCodeCommand
    {
        /// <summary>Whether the music blocks are offered (an A/B experiment).</summary>
        public static bool EnableMusic { get; set; }
    }
}
