using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 跳转节点: the teacher lets the learners of an offline class jump to a node of a chapter.
    /// </summary>
    public class JumpToNodeMsg : CustomMsgBody
    {
        public int classId;
        public int unitId;
        public int chapterId;
        public int nodeId;
        public long time;

        /// <summary>Reads the message; a missing field reads as 0 (as with <see cref="JumpToNodeData"/>).</summary>
        public void FromJson(JsonData json)
        {
            classId = json.ReadInt("classId", 0);
            unitId = json.ReadInt("unitId", 0);
            chapterId = json.ReadInt("chapterId", 0);
            nodeId = json.ReadInt("nodeId", 0);
            time = json.ReadLong("time", 0);
        }
    }
}
