namespace Scripts.Hotfix
{
    /// <summary>Windows' privacy switch for the camera.</summary>
    public static class WindowsCameraPrivacy
    {
        /// <summary>Authorized unless the user turned camera access off for apps.</summary>
        public static CameraPrivacyState GetState()
        {
            return WindowsPrivacyConsent.IsAllowed("webcam") ? CameraPrivacyState.Authorized : CameraPrivacyState.Denied;
        }
    }
}
