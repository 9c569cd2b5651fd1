using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The JSON body of the game server's learner queries (drafts of a chapter, last answers of
    /// units); fields a query does not use keep their defaults.
    /// </summary>
    public class PostReqestJsonData
    {
        public int userId;
        public int classId;
        public int subjectId;
        public int templateId;
        public int tenantId;
        public int unitId;
        public int chapterId;
        public List<int> unitIds;
    }
}
