namespace Scripts.Hotfix.Proxies
{
    /// <summary>The session and level of the running course, as the hardware IDE's tracking reads them.</summary>
    public partial class CourseProxy
    {
        /// <summary>The session of the running course unit (the app's unit session id).</summary>
        public string CurSessionId => appProxy?.unitSessionId ?? string.Empty;

        /// <summary>The level of the running course (0: none set).</summary>
        public int CurLevelId { get; set; }
    }
}
