namespace Scripts.Hotfix
{
    /// <summary>
    /// Which build of the app is running. A PanDaBao build without kids content asks for data on
    /// behalf of a student (the xstudentId query).
    /// </summary>
    public enum AppSourceEnum
    {
        /// <summary>The app's own build.</summary>
        Default,
        PanDaBao,
    }
}
