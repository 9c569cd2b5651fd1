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
    }
}
