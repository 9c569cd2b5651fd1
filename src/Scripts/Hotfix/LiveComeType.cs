namespace Scripts.Hotfix
{
    /// <summary>
    /// Where the learner entered a live class from (AppProxy.EnterLiveMode); the live room reports
    /// popup, list and course as the entry source and no source for the others.
    /// </summary>
    public enum LiveComeType
    {
        Popup = 0,
        List = 1,
        Course = 2,
        /// <summary>The live card of the home page.</summary>
        Universal = 3,
    }
}
