namespace Scripts.Hotfix
{
    /// <summary>Whether the system lets the app use the microphone.</summary>
    public enum MicrophonePrivacyState
    {
        Denied = 0,
        Authorized = 1,
    }
}
