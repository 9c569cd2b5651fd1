/*
 * Describes the questions handed out for one exam node: where the exam sits, which key it belongs
 * to, how the questions were distributed, and their ids and raw JSON. GetUniqId gives the key
 * under which ExamDistributeData stores it.
 */
using Dravilix.Morton3D.Player;
using LitJson;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class OneExamDistribute
    {
        public int classId;
        public int unitId;
        public int chapterId;
        public int nodeId;
        public long time;
        public string calculusKey;
        public eQuestionDistributeType questionDistributeType = eQuestionDistributeType.None;
        public List<int> questionIds = new List<int>();
        public List<JsonData> questions = new List<JsonData>();
        public OneExamDistribute(int classId, int unitId, int chapterId, int nodeId, string calculusKey,eQuestionDistributeType questionDistributeType)
        {
            this.classId = classId;
            this.unitId = unitId;
            this.chapterId = chapterId;
            this.nodeId = nodeId;
            this.calculusKey = calculusKey;
            this.questionDistributeType = questionDistributeType;
        }

        /// <summary>
        /// Joins the five identifying fields with underscores; for example, class 1, unit 2,
        /// chapter 3, node 4 and key "abc" give "1_2_3_4_abc". Distributions that match on all five
        /// replace each other in the cache.
        /// </summary>
        public string GetUniqId()
        {
            string uniqId = $"{classId}_{unitId}_{chapterId}_{nodeId}_{calculusKey}";

            return uniqId;
        }
    }
}
