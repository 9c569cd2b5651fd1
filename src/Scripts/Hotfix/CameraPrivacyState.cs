namespace Scripts.Hotfix
{
    /// <summary>Whether the system lets the app use the camera.</summary>
    public enum CameraPrivacyState
    {
        Denied = 0,
        Authorized = 1,
    }
}
