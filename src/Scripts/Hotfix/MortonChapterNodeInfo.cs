namespace Scripts.Hotfix
{
    /// <summary>
    /// One node of a class arrangement: the node and chapter it is, and the join, class, unit,
    /// course (arrangement) and chapter group it belongs to.
    /// </summary>
    public class MortonChapterNodeInfo
    {
        public int nodeId;
        public long chapterId;
        public long juId;
        public int classId;
        public int unitId;
        public int courseId;
        public int chapterGroup;
    }
}
