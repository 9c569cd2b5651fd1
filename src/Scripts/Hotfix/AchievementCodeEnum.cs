namespace Scripts.Hotfix
{
    /// <summary>
    /// The app's outcome codes reported with a run's answer and track events. Only the member
    /// used is here; its number (0, the natural order) is a guess until the server's are known.
    /// </summary>
    public enum AchievementCodeEnum
    {
        StartSucceed,
    }
}
