using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Keeps the details of the reviewed units, by review group and unit.</summary>
    public class ReviewProxy : VeryProxy
    {
        public const string Name = "ReviewProxy";

        public override string ProxyName => Name;

        private readonly Dictionary<(int groupId, int unitId), ReviewUnitDetailInfo> details =
            new Dictionary<(int groupId, int unitId), ReviewUnitDetailInfo>();

        /// <summary>The detail of the unit in the review group, or null when none is known.</summary>
        public FSTask<ReviewUnitDetailInfo> GetUnitDetailInfo(int groupId, int unitId)
        {
            details.TryGetValue((groupId, unitId), out var info);
            return FSTask.FromResult(info);
        }
    }
}
