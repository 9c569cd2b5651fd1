using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix.ConceptVerse
{
    /// <summary>
    /// The other units ("modules") a course unit refers to through its variables
    /// (var_out_live_Unit…): the batch actions that ask about the unit (its dependences, special
    /// branches and variables) and about the learning events of each module, and where their
    /// answers are kept (on the <see cref="CourseProxy"/>).
    /// </summary>
    public static class Units
    {
        private const string UnitApi = "/learning-business-gateway/v1/unit/";
        private const string EventApi = "/learning-event/";

        /// <summary>The other units that the course's variables of <paramref name="unitId"/> refer to, each once.</summary>
        public static List<int> GetDependenceModuleIds(int unitId)
        {
            List<OtherUnitVarDef> vars = new List<OtherUnitVarDef>();
            CourseProxy.Instance?.VisitOtherUnits(unitId, vars);
            return vars.Select(v => v.unitId).Distinct().ToList();
        }

        /// <summary>Asks what the learning unit depends on ("oldLgcModuleIds": modules whose events are in the older form).</summary>
        public static BatchAction GetUnitDependenceInfoAction()
        {
            return UnitAction("dependence");
        }

        /// <summary>Asks the special branches of the learning unit.</summary>
        public static BatchAction GetUnitSpecialBranchInfoAction()
        {
            return UnitAction("specialBranch");
        }

        /// <summary>Asks the user's variables of the learning unit.</summary>
        public static BatchAction GetUnitVariablesAction()
        {
            return UnitAction("variables");
        }

        public static void ApplyUnitDependenceInfo(CourseProxy proxy, int unitId, BatchActionResult item)
        {
            Apply(proxy?.UnitDependenceInfos, unitId, item);
        }

        public static void ApplyUnitSpecialBranchInfo(CourseProxy proxy, int unitId, BatchActionResult item)
        {
            Apply(proxy?.UnitSpecialBranchInfos, unitId, item);
        }

        public static void ApplyUnitVariables(CourseProxy proxy, int unitId, BatchActionResult item)
        {
            Apply(proxy?.UnitVariableInfos, unitId, item);
        }

        /// <summary>True when a dependence info kept on the proxy names the module among those with events in the older form.</summary>
        public static bool UsingOldLgc(CourseProxy proxy, int module)
        {
            if (proxy == null)
            {
                return false;
            }
            foreach (JsonData info in proxy.UnitDependenceInfos.Values)
            {
                if (info == null || !info.IsObject || !info.ContainsKey("oldLgcModuleIds") || !info["oldLgcModuleIds"].IsArray)
                {
                    continue;
                }
                foreach (JsonData id in info["oldLgcModuleIds"])
                {
                    if (id != null && id.ToString() == module.ToString())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Asks the module's learning events in the older form (a count list); the answer's data goes to <paramref name="handler"/>.</summary>
        public static BatchAction GetUnitEventV2Action(Action<JsonData> handler, int moduleId)
        {
            return EventAction("v2", handler, moduleId, true);
        }

        /// <summary>Asks the module's learning events (encrypted protobuf, "learningEvents"); the answer's data goes to <paramref name="handler"/>.</summary>
        public static BatchAction GetUnitEventAction(Action<JsonData> handler, int moduleId)
        {
            return EventAction("v3", handler, moduleId, false);
        }

        /// <summary>The module an answer of a learning-event action is for (null for another answer).</summary>
        public static string GetModuleIdFromUnitLearningEventRsp(BatchActionResult item)
        {
            return item?.Action?.Key;
        }

        /// <summary>True when the answer is to a request of the older form of learning events.</summary>
        public static bool RequestModuleUsedOldLearningEvent(BatchActionResult item)
        {
            return item != null && item.Action != null && item.Action.IsOld;
        }

        /// <summary>Keeps on the proxy how many learning events the module has.</summary>
        public static void SetRequestEventCount(CourseProxy proxy, string module, int count)
        {
            if (proxy != null && module != null)
            {
                proxy.OtherUnitEventCounts[module] = count;
            }
        }

        private static void Apply(Dictionary<int, JsonData> store, int unitId, BatchActionResult item)
        {
            if (store != null && item != null && item.Code == 0)
            {
                store[unitId] = item.Json;
            }
        }

        private static AppProxy App
        {
            get { return VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy; }
        }

        private static BatchAction UnitAction(string what)
        {
            AppProxy app = App;
            int unitId = app != null ? app.GetLearningUnitId() : 0;
            long userId = app != null ? app.UserId : 0;
            return new BatchAction
            {
                Path = string.Format("{0}{1}?unitId={2}&userId={3}", UnitApi, what, unitId, userId),
                Key = what,
            };
        }

        private static BatchAction EventAction(string version, Action<JsonData> handler, int moduleId, bool old)
        {
            AppProxy app = App;
            long userId = app != null ? app.UserId : 0;
            return new BatchAction
            {
                Path = string.Format("{0}{1}/unit/events?unitId={2}&userId={3}", EventApi, version, moduleId, userId),
                Key = moduleId.ToString(),
                Handler = handler,
                IsOld = old,
            };
        }
    }
}
