namespace Scripts.Hotfix
{
    /// <summary>The player's runtime as the IDE screens reach it.</summary>
    public static class RuntimePlayer
    {
        /// <summary>The runtime of the course player: its profiles by kind.</summary>
        public static MortonRuntime MortonRuntime { get; } = new MortonRuntime();
    }
}
