namespace Scripts.Hotfix
{
    /// <summary>The pages of the video player's "isPlaying" controller.</summary>
    public enum PlayingState
    {
        Paused = 0,
        Playing = 1,
    }
}
