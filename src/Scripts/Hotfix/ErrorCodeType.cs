namespace Scripts.Hotfix
{
    /// <summary>
    /// Error codes sent with MortonLearningProxy.TrackError. Only the member the screens use is
    /// here; its number is the enum's natural order (the server's numbering is not known).
    /// </summary>
    public enum ErrorCodeType
    {
        /// <summary>A failure that has no summary of its own (e.g. a screen capture that threw).</summary>
        NotSummary = 0,
    }
}
