namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Sound states that a mini game page takes through MiniGameTemplate.SetAudioStatus
    /// (0 plays sound normally, 1 mutes it).
    /// </summary>
    public static class AudioPlayStatus
    {
        /// <summary>The game's sound is off.</summary>
        public const int Stopped = 1;
    }
}
