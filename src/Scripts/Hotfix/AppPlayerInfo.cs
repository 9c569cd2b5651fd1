namespace Scripts.Hotfix
{
    /// <summary>The app run's own facts and the ad campaign's switches (see <see cref="APP.playerInfo"/>).</summary>
    public class AppPlayerInfo
    {
        /// <summary>The app version reported with logs.</summary>
        public string AppVerion = UnityEngine.Application.version;

        /// <summary>The ad campaign last fetched.</summary>
        public long CurrentAdCampaignId;

        /// <summary>Whether the teaching-plan entry is shown.</summary>
        public bool IsShowTeachingPlan;

        /// <summary>Whether the product-test entry is shown.</summary>
        public bool IsShowProductTest;

        /// <summary>Whether the self-learning-course entry is shown.</summary>
        public bool IsShowSelfLearningCourse;

        /// <summary>Whether the camp-course entry is shown.</summary>
        public bool IsShowCampCourse;
    }
}
