namespace Scripts.Hotfix
{
    /// <summary>
    /// The ad campaign configuration (<see cref="Scripts.Application.Models.GlobalSettings.AdCampaignUrl"/>):
    /// whether the campaign runs, and for each of its four entries whether it shows and its poster.
    /// </summary>
    public class AdCampaignResult
    {
        /// <summary>The campaign's id.</summary>
        public long adCampaignId;

        /// <summary>1 when the campaign runs; 0 hides all four entries.</summary>
        public int adCampaignEnable;

        /// <summary>1 shows the teaching-plan entry.</summary>
        public int fun1Enable;

        /// <summary>1 shows the product-test entry.</summary>
        public int fun2Enable;

        /// <summary>1 shows the self-learning course entry.</summary>
        public int fun3Enable;

        /// <summary>1 shows the camp course entry.</summary>
        public int fun4Enable;

        public string fun1PosterImageUrl;
        public string fun2PosterImageUrl;
        public string fun3PosterImageUrl;
        public string fun4PosterImageUrl;
    }
}
