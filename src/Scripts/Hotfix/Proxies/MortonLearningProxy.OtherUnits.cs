/*
 * Loads learning data for the other units a course refers to. HandleOtherUnitsAsync asks the
 * course proxy for the referenced units, then clears the learning proxy's other-unit cache and
 * variable list. It then fetches each unit's course summary and learning info one unit at a time,
 * stores the result by unit id, and records each unit's variable name once.
 */
#region

using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

#endregion

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy : ILearningProxy
    {
        public async FSTask HandleOtherUnitsAsync(CourseProxy proxy, int unitId)
        {
            var otherUnits = new List<OtherUnitVarDef>();

            proxy.VisitOtherUnits(unitId, otherUnits);

            proxy.LearningProxy.OtherUnitsLearningInfo.Clear();
            proxy.LearningProxy.OtherUnitVars.Clear();

            if (otherUnits.Count > 0)
            {
                var handle         = AppProxyHandle;
                var userId         = handle.UserId;
                var unitInfoVersion = AppProxy.UnitInfoVersionKey;

                for (var i = 0; i < otherUnits.Count; i++)
                {
                    var unit = otherUnits[i];

                    // A repeated unit id is not fetched again, but its variable name is still
                    // recorded.
                    if (proxy.LearningProxy.OtherUnitsLearningInfo.ContainsKey(unit.unitId))
                    {
                        if (!proxy.LearningProxy.OtherUnitVars.Contains(unit.varName))
                        {
                            proxy.LearningProxy.OtherUnitVars.Add(unit.varName);
                        }

                        continue;
                    }

                    // The tenant starts at 1, takes the prepare-course launch argument's value
                    // when that argument is present, and is forced to 11 for live units.
                    var tenantId = 1;

                    if (AppModule.LaunchArgument is PrepareCourseArgument prepareCourseArgument)
                        tenantId = prepareCourseArgument.data.tenantId;

                    if (unit.live)
                        tenantId = 11;

                    var courseInfo = await handle.GetCourseSummary(userId, unit.unitId, tenantId);

                    // When no summary comes back, nothing is cached, so a later entry with the
                    // same unit id tries the fetch again. The variable name is recorded either
                    // way.
                    if (courseInfo != null)
                    {
                        var unitLearningInfo = await handle.GetUnitLearningInfo(userId, courseInfo.classId, courseInfo.subjectId, courseInfo.templateId, unit.unitId, unitInfoVersion, "");

                        proxy.LearningProxy.OtherUnitsLearningInfo.Add(unit.unitId, unitLearningInfo);
                    }

                    if (!proxy.LearningProxy.OtherUnitVars.Contains(unit.varName))
                    {
                        proxy.LearningProxy.OtherUnitVars.Add(unit.varName);
                    }
                }
            }
        }
    }
}
