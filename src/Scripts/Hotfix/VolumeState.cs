namespace Scripts.Hotfix
{
    /// <summary>The pages of the course player's "volume" controller.</summary>
    public enum VolumeState
    {
        /// <summary>Sound on (the speaker icon).</summary>
        Soud = 0,

        /// <summary>Muted (the crossed-out speaker icon).</summary>
        Mute = 1,
    }
}
