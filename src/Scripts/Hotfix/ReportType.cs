namespace Scripts.Hotfix
{
    /// <summary>How a question or homework is reported as ended. Numbers follow the members' order.</summary>
    public enum ReportType
    {
        RIGHT = 0,
        UNFINISH = 1,
    }
}
