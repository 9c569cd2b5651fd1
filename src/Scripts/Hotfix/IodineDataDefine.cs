namespace Scripts.Hotfix
{
    /// <summary>Keys of the properties a course keeps (see CourseProxy.GetProperty).</summary>
    public static class IodineDataDefine
    {
        public const string MogoLogDataService = "MogoLogDataService";
    }
}
