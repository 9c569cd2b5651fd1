namespace Scripts.Hotfix
{
    /// <summary>How a judge request went (server numbers unknown: natural order).</summary>
    public enum OJRequestErrorStatus
    {
        NoError,
        NetworkError,
        ServerError,
    }
}
