using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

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

        /// <summary>
        /// Reads the message. A missing distributeType is manual and an unknown one None, as with
        /// the distribution the server hands out; without a userIds list the questions go to
        /// everyone, with one only to the listed learners.
        /// </summary>
        public void FromJson(JsonData json)
        {
            classId = json.ReadInt("classId", 0);
            unitId = json.ReadInt("unitId", 0);
            chapterId = json.ReadInt("chapterId", 0);
            nodeId = json.ReadInt("nodeId", 0);
            calculusKey = json.ReadString("calculusKey", string.Empty);
            switch (json.ReadString("distributeType", "manual"))
            {
                case "manual":
                    distributeType = eQuestionDistributeType.Manual;
                    break;
                case "auto":
                    distributeType = eQuestionDistributeType.Auto;
                    break;
                default:
                    distributeType = eQuestionDistributeType.None;
                    break;
            }
            questionIds = new List<int>();
            if (json.ContainsKey("questionIdList") && json["questionIdList"] != null && json["questionIdList"].IsArray)
            {
                foreach (JsonData questionId in json["questionIdList"])
                {
                    questionIds.Add((int)questionId);
                }
            }
            isToMe = true;
            if (json.ContainsKey("userIds") && json["userIds"] != null && json["userIds"].IsArray)
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                string me = appProxy != null ? appProxy.UserId.ToString() : string.Empty;
                JsonData userIds = json["userIds"];
                isToMe = false;
                for (int i = 0; i < userIds.Count; i++)
                {
                    if (userIds[i].ToString() == me)
                    {
                        isToMe = true;
                        break;
                    }
                }
            }
        }
    }
}
