/*
 * Carries the class, unit, chapter and node to jump to, along with a time, and can be filled from
 * LitJson data.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class JumpToNodeData
    {
        public int classId;
        public int unitId;
        public int chapterId;
        public long time;
        public int nodeId;
        public JumpToNodeData() { }
        public JumpToNodeData(int classId,int unitId,int chapterId,int nodeId,long time)
        {
            this.classId = classId;
            this.unitId = unitId;
            this.chapterId = chapterId;
            this.nodeId = nodeId;
            this.time = time;
        }

        /// <summary>
        /// Every missing key reads as 0, so a partial payload gives zero ids rather than an error.
        /// </summary>
        public void FromJson(JsonData jsonData)
        {
            classId = jsonData.ReadInt("classId", 0);
            unitId = jsonData.ReadInt("unitId", 0);
            nodeId = jsonData.ReadInt("nodeId", 0);
            chapterId = jsonData.ReadInt("chapterId", 0);
            time = jsonData.ReadLong("time", 0);
        }
    }
}
