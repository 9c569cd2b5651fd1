namespace Dravilix.Morton3D.Player.Requirement
{
    /// <summary>The state of a device a question needs (the microphone of an audio question).</summary>
    public enum Status
    {
        Normal,
        NoAuth,
        NoMic,
    }
}
