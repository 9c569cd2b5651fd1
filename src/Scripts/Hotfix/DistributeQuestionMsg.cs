using System.Collections.Generic;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 下发题目: questions handed out to learners of an offline class, for a node of a chapter.
    /// </summary>
    public class DistributeQuestionMsg : CustomMsgBody
    {
        public int classId;
        public int unitId;
        public int chapterId;
        public int nodeId;
        public string calculusKey;
        public eQuestionDistributeType distributeType;
        public List<int> questionIds = new List<int>();
        /// <summary>Whether this learner is one of those the questions go to.</summary>
        public bool isToMe;
    }
}
