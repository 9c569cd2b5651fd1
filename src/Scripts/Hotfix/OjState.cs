namespace Scripts.Hotfix
{
    /// <summary>
    /// Pages of the C++ screen's "ojRunState" controller. Only the terminal page is named by the
    /// code; it is page 2, as the screen's other terminal switch sets it by number.
    /// </summary>
    public enum OjState
    {
        Terminal = 2,
    }
}
