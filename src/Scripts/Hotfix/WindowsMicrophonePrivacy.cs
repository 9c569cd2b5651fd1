namespace Scripts.Hotfix
{
    /// <summary>Windows' privacy switch for the microphone.</summary>
    public static class WindowsMicrophonePrivacy
    {
        /// <summary>Authorized unless the user turned microphone access off for apps.</summary>
        public static MicrophonePrivacyState GetState()
        {
            return WindowsPrivacyConsent.IsAllowed("microphone") ? MicrophonePrivacyState.Authorized : MicrophonePrivacyState.Denied;
        }
    }
}
