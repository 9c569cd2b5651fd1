/*
 * Holds the answer state for one checkpoint node: timing, commit flags, per-user quiz answers, and
 * the path taken through a branching checkpoint. ResetAnswerData returns every field except the
 * node identity to its starting value, so one instance can be reused for a new attempt.
 */
#region

using System.Collections.Generic;

#endregion

namespace Scripts.Hotfix.LiveCourseMorton
{
    public class LiveCourseNodeAnswer
    {
        public int    nodeId;
        public string checkpointKey;
        public string checkpointType;
        public int    rightNum;
        public long   startTime;
        public long   endTime;
        public int    isCommit;
        public bool   isLocalCommit;

        #region Student

        public LiveCourseQuizStatus status { get; set; } = LiveCourseQuizStatus.Unstart;

        public Dictionary<long, LiveCourseUserAnswerData> userAnswers = new();

        #endregion

        #region Branch

        /// <summary>
        /// -1 is the value before any branch is recorded, and the reset restores it.
        /// </summary>
        public int                    branchIndex          = -1;
        public Dictionary<int, string> cachedNodesIdKeyDic = new Dictionary<int, string>();
        public List<int>               completedNodes      = new List<int>(); //完成的有效节点
        public List<int>               entryNodes          = new List<int>(); //当前条件下，进入过的节点

        #endregion

        public LiveCourseNodeAnswer(int nodeId, string checkpointKey, string checkpointType)
        {
            this.nodeId        = nodeId;
            this.checkpointKey = checkpointKey;
            this.checkpointType = checkpointType;
        }

        /// <summary>
        /// userAnswers is emptied in place, so any holder of that dictionary sees it empty. The
        /// branch collections are replaced with new instances instead, so lists held elsewhere keep
        /// their old entries.
        /// </summary>
        public void ResetAnswerData()
        {
            status       = LiveCourseQuizStatus.Unstart;
            rightNum     = 0;
            startTime    = 0;
            endTime      = 0;
            isCommit      = 0;
            isLocalCommit = false;
            userAnswers.Clear();

            branchIndex          = -1;
            cachedNodesIdKeyDic  = new Dictionary<int, string>();
            completedNodes       = new List<int>();
            entryNodes           = new List<int>();
        }
    }

    public class LiveCourseUserAnswerData
    {
        public long                    userId;
        public string                  nickName;
        public string                  avatar;
        public bool                    isCommit;
        public int                     isRight;
        public int                     score;
        public int                     ideRunCnt;
        public int                     costSecs;
        public string                  projectUrl;
        public string                  captureUrl;
        public bool                    isOnline;
        public long                    beginTime;
        public int                     isEnd;
        /// <summary>
        /// Starts empty, so answers can be appended without a null check.
        /// </summary>
        public List<LiveCourseAnswerData> answerDatas = new();
    }

    public class LiveCourseAnswerData
    {
        public LiveCourseQestionType quizType;
        public string                answer;
        public bool                  isRight;
        public List<string>          answers = new();
    }
}
