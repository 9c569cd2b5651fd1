namespace Scripts.Hotfix
{
    /// <summary>Names of the class-center events fired through <see cref="AppProxy.Event"/>.</summary>
    public static class ClassCenterEvent
    {

        /// <summary>The live classes going on now, from the homepage reply (argument: List of LiveClassInfo).</summary>
        public const string FireActiveLiveClasses = "ClassCenterEvent.FireActiveLiveClasses";

        /// <summary>The ad campaign's flags and posters changed (argument: the posters by entry).</summary>
        public const string FireAdCampaignRefresh = "ClassCenterEvent.FireAdCampaignRefresh";
    }
}
