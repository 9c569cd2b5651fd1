using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The answer to <see cref="GetLevelBestScores"/>: the learner's best score in each unit of a level.</summary>
    public class LevelBestScore
    {
        public List<UnitBestScore> CGSData { get; set; } = new List<UnitBestScore>();

        /// <summary>The best score of one unit.</summary>
        public class UnitBestScore
        {
            public string CGSName { get; set; }
            public int UnitId { get; set; }
            public string UnitName { get; set; }
            public int BestLevelScore { get; set; }

            /// <summary>The share of learners whose best score is below 97 points.</summary>
            public float Rank_97Fen { get; set; }
        }
    }
}
