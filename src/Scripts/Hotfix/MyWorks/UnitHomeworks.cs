using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A unit's works in the subject's works list (WebAPI.GetSubjectHomeworkV2): null works when
    /// the unit has none.
    /// </summary>
    public class UnitHomeworks
    {
        public int unitId;
        /// <summary>The unit's works, in the order the server lists them.</summary>
        public List<MyWorkShowData> homeworkIds;
    }
}
