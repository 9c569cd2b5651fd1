namespace Scripts.Hotfix
{
    /// <summary>
    /// A reward (homework) project that the Python IDE opens for editing: the unit it belongs
    /// to, its tid and the project's urls (the IDE's own, per desktop platform, and read-only).
    /// </summary>
    public class CourseRewardInfo
    {
        public long rewardUnitId;
        public long rewardTid;
        public string readOnlyProjectUrl;
        public string projectUrlIde;
        public string projectUrlIdeMac;
        public string projectUrlIdeWin;
    }
}
