namespace Scripts.Hotfix
{
    /// <summary>The pages of the video player's "waiting" animation controller.</summary>
    public enum WaitingState
    {
        /// <summary>No waiting animation.</summary>
        Idle = 0,

        /// <summary>The video is loading or seeking.</summary>
        Wait = 1,
    }
}
