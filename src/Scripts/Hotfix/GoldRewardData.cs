/*
 * Plain containers for a unit's coin rewards: one attendance reward plus an ordered list of
 * per-chapter challenge rewards, which LessonProxyModel stores and returns by a composite key.
 * Lookups scan the list linearly by chapterId, and the final list entry doubles as the unit's
 * completion reward.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class AttendClassReward
    {
        public bool isHit = false;
        public bool isReceived = false;
        public int coinNum = 0;
        public bool isDouble = false;
    }

    public class ChallengeReward
    {
        public int chapterId = 0;
        public bool isReceived = false;
        public int coinNum = 0;
        public bool isHit = false;
        public bool isLastChapter = false;
    }

    public class GoldRewardDataItem
    {
        public AttendClassReward attendClassReward = new AttendClassReward();

        public List<ChallengeReward> challengeRewards = new List<ChallengeReward>();
        /// <summary>
        /// Gives the same result as GetLastChallengeReward: the last list entry, or null when the
        /// list is empty. The finishing reward therefore has to be the last one appended.
        /// </summary>
        public ChallengeReward unitFinishReward
        {
            get
            {
                int count = challengeRewards.Count;
                if (count > 0)
                {
                    return challengeRewards[count - 1];
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the position of the first entry with a matching chapterId. When none matches it
        /// returns 0, so a result of 0 does not by itself show that the chapter is present.
        /// </summary>
        public int IndexOf(int chapterId)
        {
            int index = 0;
            foreach (var cr in challengeRewards)
            {
                if (cr.chapterId == chapterId)
                {
                    return index;
                }
                index++;
            }
            return 0;
        }

        public ChallengeReward GetReward(int chapterId)
        {
            foreach (var cr in challengeRewards)
            {
                if (cr.chapterId == chapterId)
                {
                    return cr;
                }
            }
            return null;
        }

        public ChallengeReward GetLastChallengeReward()
        {
            int count = challengeRewards.Count;
            if (count > 0)
            {
                return challengeRewards[count - 1];
            }

            return null;
        }
    }
}
