namespace Scripts.Hotfix
{
    /// <summary>The answer to <see cref="WoolSpotRankingListRequest"/>.</summary>
    public class WoolSpotRankingListResponse
    {
        public Data data;

        /// <summary>The learner's own place in the ranking list.</summary>
        public class Data
        {
            public CurrentUser currentUser;
        }

        /// <summary>One learner in the list: the name and the place (0: not ranked).</summary>
        public class CurrentUser
        {
            public string name;
            public int orders;
        }
    }
}
