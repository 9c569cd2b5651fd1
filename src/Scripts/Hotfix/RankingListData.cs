/*
 * Plain data for a ranking list: an entry per user with score, rank and best counts, the viewer's
 * own entry kept apart, and two ranking-mode names as string constants.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class UserRankScoreData
    {
        public int userId;
        public string userName;
        public string userAvatar;
        public int score = 0;
        public int rank = -1;
        public int minTimeCost = -1;
        public int minBlockNum = -1;
        public string starType = "0";

        /// <summary>
        /// Puts back the field initializer values, so one entry can be reused for another user.
        /// </summary>
        public void Reset()
        {
            userId = 0;
            userName = "";
            userAvatar = "";
            score = 0;
            rank = -1;
            minTimeCost = -1;
            minBlockNum = -1;
            starType = "0";
        }
    }

    public class RankingListData
    {
        public UserRankScoreData myScoreData;
        public List<UserRankScoreData> allUserScoreDatas = new List<UserRankScoreData>();
    }

    public class RankingListString
    {
        public const string CalculateBoardSum = "calculateBoardSum";
        public const string CalculateBoardMax = "calculateBoardMax";
    }
}
