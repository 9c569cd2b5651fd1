using System;
using System.Collections.Generic;
using System.Linq;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using FairyGUI;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>Members of AppProxy that AppProxy.LiveCourseRebuild.cs and AppProxy.Login.cs use.</summary>
    public partial class AppProxy
    {
        /// <summary>PlayerPrefs key of the area code of the last verify-code login (LoginMediator reads it).</summary>
        public const string LOGINEDARECODEKEY = "LOGINEDARECODEKEY";

        /// <summary>Notification sent with the verification page's result (PopupVerfyViewMediator listens).</summary>
        public const string WEBCALLBACK = "WEBCALLBACK";

        /// <summary>The platform bridge, made on first use by <see cref="PlatformBridge"/>.</summary>
        private Platforms.PlatformBridge platformBridge;

        /// <summary>The context that routes the verification page's answers to this proxy.</summary>
        private VerifyWebContext Context
        {
            get { return VerifyWebContext.Instance; }
        }

        #region live course unit data

        /// <summary>The local file data of each live course unit, by unit id.</summary>
        private readonly Dictionary<int, LiveCourseUnitUrlData> liveCourseUnitUrlDataCache = new Dictionary<int, LiveCourseUnitUrlData>();

        /// <summary>The units whose courseware the live course uses (rebuilt from the learning data).</summary>
        private readonly List<UnitItemMoton> liveCourseResourceData = new List<UnitItemMoton>();

        /// <summary>The version number of <paramref name="version"/> (-1 when there is none).</summary>
        private int GetCourseVersion(CourseVersion version)
        {
            return version == null ? -1 : version.number;
        }

        /// <summary>
        /// The kept file data of unit <paramref name="unitId"/>: false (data null) when none is
        /// kept; <paramref name="isComplete"/> tells whether the kept data is complete.
        /// </summary>
        private bool LiveCourseGetUnitUrlDataFromCache(int unitId, out LiveCourseUnitUrlData urlData, out bool isComplete)
        {
            isComplete = false;
            if (!liveCourseUnitUrlDataCache.TryGetValue(unitId, out urlData) || urlData == null)
            {
                urlData = null;
                return false;
            }

            isComplete = urlData.IsComplete;
            return true;
        }

        /// <summary>
        /// Keeps <paramref name="urlData"/> for unit <paramref name="unitId"/>; refuses (false) no
        /// data, a unit id of 0 or less, or data older than the kept data.
        /// </summary>
        private bool LiveCourseSetUnitUrlDataToCache(int unitId, LiveCourseUnitUrlData urlData)
        {
            if (urlData == null || unitId <= 0)
            {
                return false;
            }

            LiveCourseUnitUrlData kept;
            if (liveCourseUnitUrlDataCache.TryGetValue(unitId, out kept) && kept != null && kept.version > urlData.version)
            {
                return false;
            }

            liveCourseUnitUrlDataCache[unitId] = urlData;
            return true;
        }

        /// <summary>
        /// Rebuilds <paramref name="resourceData"/> from the units of <paramref name="data"/>
        /// (each unit once, in order); false when there are no units.
        /// </summary>
        private bool LiveCourseRebuildResourceData(List<UnitItemMoton> resourceData, LiveCourseMorton.learningData data)
        {
            resourceData.Clear();
            if (data == null || data.units == null)
            {
                return false;
            }

            foreach (var unit in data.units)
            {
                if (unit != null && !resourceData.Any(u => u.unitId == unit.unitId))
                {
                    resourceData.Add(unit);
                }
            }

            return resourceData.Count > 0;
        }

        /// <summary>
        /// Checks the kept file data of <paramref name="unit"/> against the unit's version:
        /// <paramref name="isNeedUpdate"/> is true when no complete data of that version (or newer)
        /// is kept. False (no update) for no unit or a unit id of 0 or less.
        /// <paramref name="chapterId"/> and <paramref name="schoolLevelText"/> are logged.
        /// </summary>
        private bool LiveCourseRebuildUnitResourceData(UnitItemMoton unit, int chapterId, string schoolLevelText, out bool isNeedUpdate)
        {
            isNeedUpdate = false;
            if (unit == null || unit.unitId <= 0)
            {
                return false;
            }

            LiveCourseUnitUrlData urlData;
            bool isComplete;
            bool kept = LiveCourseGetUnitUrlDataFromCache(unit.unitId, out urlData, out isComplete);
            isNeedUpdate = !kept || !isComplete || urlData.version < GetCourseVersion(unit.version);
            UnityEngine.Debug.Log($"[Live Course] Rebuild unit {unit.unitId} (chapter {chapterId}, {schoolLevelText ?? ""}): need update {isNeedUpdate}.");
            return true;
        }

        /// <summary>Gives the sub window of the two-window mode the whole root view again.</summary>
        private void LiveCourseResizeWindowValue()
        {
            if (!UIModule.IsSubWindowMode)
            {
                return;
            }

            MortonMultiWindowUtils.ResizeSubWindow(GRoot.inst.size, GRoot.inst.xy, learningData != null ? learningData.subjectId : 0);
        }

        /// <summary>
        /// Tells the view <paramref name="viewName"/> to close by sending
        /// <paramref name="closeEvent"/> with the view name, at once when
        /// <paramref name="immediately"/>, else with the next notifications.
        /// </summary>
        public void DoHideUI(string viewName, string closeEvent, bool immediately)
        {
            if (string.IsNullOrEmpty(closeEvent))
            {
                return;
            }

            if (immediately)
            {
                Facade.SendNotificationImmediately(closeEvent, viewName);
            }
            else
            {
                Facade.SendNotification(closeEvent, viewName);
            }
        }

        #endregion

        #region live course branch course

        // 解析支线直播课节点数据，并重建支线直播课程数据
        /// <summary>
        /// As the normal parse, for a course with branches: the key path runs from the start node
        /// through every node that all branches pass; at a node with several children, each
        /// child's chain (following first children) up to the node where the branches join is one
        /// branch path of that node. Then the key nodes are parsed and the branch course rebuilt.
        /// </summary>
        private void LiveCourseParseAndRebuildBranchCourse(CourseProxy courseProxy, MortonPlayer player, Course course)
        {
            LiveCourseParseNodeCheckpoints(courseProxy, player, course);

            var keyNodes = new List<CourseNode>();
            var branchNodePaths = new Dictionary<int, List<List<CourseNode>>>();
            var seen = new HashSet<CourseNode>();
            var node = course.startNode;
            while (node != null && seen.Add(node))
            {
                if (node.nodeType == CourseNode.Type.End || node.children.Count <= 0)
                {
                    keyNodes.Add(node);
                    break;
                }

                if (node.children.Count == 1)
                {
                    if (!node.hideInSelectList) keyNodes.Add(node);
                    node = node.children[0];
                    continue;
                }

                // A branch root is always a key node.
                keyNodes.Add(node);
                var join = LiveCourseFindBranchJoin(node);
                var paths = new List<List<CourseNode>>();
                foreach (var child in node.children)
                {
                    var path = new List<CourseNode>();
                    var step = child;
                    var pathSeen = new HashSet<CourseNode>();
                    while (step != null && step != join && step.nodeType != CourseNode.Type.End && pathSeen.Add(step))
                    {
                        path.Add(step);
                        step = step.children.Count > 0 ? step.children[0] : null;
                    }
                    paths.Add(path);
                }
                branchNodePaths[node.id] = paths;
                node = join;
            }
            keyNodes = keyNodes.Distinct().ToList();

            var keyPathQuizNodes = keyNodes.Where(n => branchNodePaths.ContainsKey(n.id)
                || (n.nodeType == CourseNode.Type.Scene && LiveCourseNodeIsQuizNode(player, course, n, out _, out _))).ToList();

            LiveCourseParseKeyNodesData(courseProxy, player, course, keyNodes, branchNodePaths);
            LiveCourseRebuildBranchCourse(courseProxy, player, course, keyNodes, keyPathQuizNodes);
        }

        /// <summary>
        /// The first node on the first child's chain that every child of
        /// <paramref name="root"/> reaches: where its branches join (null if they never do).
        /// </summary>
        private static CourseNode LiveCourseFindBranchJoin(CourseNode root)
        {
            var reach = root.children.Select(LiveCourseReachableNodes).ToList();
            var step = root.children[0];
            var seen = new HashSet<CourseNode>();
            while (step != null && seen.Add(step))
            {
                var candidate = step;
                if (reach.All(r => r.Contains(candidate)))
                {
                    return candidate;
                }

                step = step.children.Count > 0 ? step.children[0] : null;
            }

            return null;
        }

        /// <summary>Every node reachable from <paramref name="from"/>, itself included.</summary>
        private static HashSet<CourseNode> LiveCourseReachableNodes(CourseNode from)
        {
            var result = new HashSet<CourseNode>();
            var stack = new Stack<CourseNode>();
            stack.Push(from);
            while (stack.Count > 0)
            {
                var n = stack.Pop();
                if (n == null || !result.Add(n)) continue;
                foreach (var c in n.children) stack.Push(c);
            }

            return result;
        }

        #endregion
    }
}
