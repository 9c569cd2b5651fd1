namespace VeryFS.Framework.Utility
{
    /// <summary>How starting the microphone went.</summary>
    public enum MicrophoneError
    {
        NoError = 0,
        NoMicrophoneFound = 1,
        DeviceNotFound = 2,
        StartFailed = 3,
    }
}
