namespace Scripts.Hotfix
{
    /// <summary>
    /// The settings panel's notification names, sent by the popups opened from it.
    /// </summary>
    public static class UINotificationPanelMediator
    {
        /// <summary>Closes the settings panel and every settings popup still open.</summary>
        public const string CLOSESETTINGS = "CLOSESETTINGS";
    }
}
