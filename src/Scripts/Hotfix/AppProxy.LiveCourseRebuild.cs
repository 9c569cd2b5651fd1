/*
 * Recovers a live course after a break: quiz messages received meanwhile are cached per chapter,
 * and the course graph is rebuilt so a student resumes at the current quiz node.
 * ParseAndRebuildCourse is the entry point. The normal path first records checkpoint tuples for
 * every scene node, then walks a key-node chain and refills the shared liveCourse* collections,
 * then rewires course.nodes and course.edges through LiveCourseCreateNodeEdge. These steps read
 * shared fields such as learningData.chapterId, currentQuizNodeId, currentQuizNode and isStudent,
 * so those must be set before a rebuild. Async helpers download unit files, derive cover, option
 * and video paths, wait for unit rebuild counters, and close quiz windows.
 */
using System;
using System.Linq;
using DG.Tweening;
using FairyGUI;
using LitJson;
using VeryFS.Framework.Runtime.MVC;
using Dravilix.Morton3D.Player;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using System.Collections;
using Newtonsoft.Json;
using VeryFS.Creation.Editor;
using Dravilix.Morton3D.Player.Config;
using System.Text.RegularExpressions;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix {
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle {

        #region 直播课切断数据缓存和流程重建的处理

        // 缓存切断期间的数据
        private void LiveCourseCacheQuizMsg(LiveCourseMorton.LiveCourseCachedQuizMsgType msgType, int chapterId, int nodeId, JsonData data) {
            // Messages with null data or a non-positive chapter or node id are dropped; nodeId is
            // otherwise used only in the log line.
            if (data == null || chapterId <= 0 || nodeId <= 0) return;
            // The chapter's list is created on first use; messages then accumulate in arrival
            // order and duplicates are kept.
            if (!cachedLiveCourseQuizMsg.ContainsKey(chapterId)) cachedLiveCourseQuizMsg[chapterId] = new List<(int, JsonData)>();
            // The message is serialized and parsed again, so the cached JsonData is a new object
            // built from the text; the enum is stored as its int value.
            cachedLiveCourseQuizMsg[chapterId].Add(((int)msgType, JsonMapper.ToObject(data.ToJson())));
            Debug.Log($"[Live Course] Cache quiz msg. msgType: {msgType}, chapter: {chapterId}, node: {nodeId}, msg: {data?.ToJson() ?? "null"}");
        }

        // 处理测试重载
        private void LiveCourseDealQuizReload(JsonData quizInfo) {
            // Only students reload a quiz; for any other role this returns at once.
            if (!isStudent) return;
            if (quizInfo == null || !quizInfo.ContainsKey("courseInfo")) {
                Debug.Log($"[Live Course Reload Quiz] Data error. {quizInfo?.ToJson()}");
                return;
            }

            var courseProxy = base.Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            // A reload only makes sense while a quiz is running and the course player exists.
            if (!isInQuizStatus || courseProxy.Player == null) {
                Debug.Log($"[Live Course Reload Quiz] Not in quiz status.");
                return;
            }

            // The parent source id inside courseInfo selects which live-course node to reload.
            var courseInfo = new LiveCourseMorton.CourseInfo(quizInfo["courseInfo"]);
            var node = GetLiveCourseNode(courseInfo.parentSourceId);
            // Only a non-empty H5 node can be retried; any other node is logged and left alone.
            if (node == null || node.isEmpty || !node.isH5) {
                Debug.Log($"[Live Course Reload Quiz] Not h5 node. nodeId: {courseInfo.parentSourceId}");
                return;
            }

            // The node's H5 object is asked to retry against the current player.
            node?.soH5?.Retry(courseProxy.Player);
        }

        // 处理重建课程数据
        private void ParseAndRebuildCourse(CourseProxy courseProxy) {
            Debug.Log("[Live Course] Start rebuild course.");
            // Null-conditional access lets a missing proxy, player or course end in one error log
            // instead of an exception.
            var player = courseProxy?.Player;
            var course = player?.Course;
            if (player == null || course == null) {
                Debug.LogError("[Live Course] Course build: player or course is null!");
                return;
            }
            // Any exception from the parse and rebuild steps is logged and swallowed, and whatever
            // those steps already changed stays in place.
            try {
                // 如果是小班中小学课程
                if (course.isBranch && CurLiveClassInfo?.isSmallClassLive == true) {
                    // The branch path needs both a branch course and a small-class live; a branch
                    // course in another class type takes the normal path, which sets isBranch to
                    // false.
                    LiveCourseParseAndRebuildBranchCourse(courseProxy, player, course);
                } else {
                    LiveCourseParseAndRebuildNormalCourse(courseProxy, player, course);
                }

                // For non-students, cached quiz messages of the current chapter are replayed and
                // node-data init is broadcast, after the node collections have been refilled.
                if (!isStudent) {
                    LiveCourseProcessChachedQuizMsg(learningData.chapterId);
                    base.Facade.SendNotificationImmediately("EVT_COURSE_NODE_DATA_INIT");
                }

                // 如果是大班课则需要特殊处理，保存多版本的数据
                LiveCourseInitLiveDataVersion(course.isBranch, CurLiveClassInfo?.isBigClassLive ?? false);
            } catch (System.Exception err) {
                Debug.LogError($"[Live Course] Rebuild course exception : {err.Message}. trace: {err.StackTrace}");
            }
        }

        // 解析普通直播课节点数据，并重建普通直播课程数据
        private void LiveCourseParseAndRebuildNormalCourse(CourseProxy courseProxy, MortonPlayer player, Course course) {
            // 解析检查点配置
            LiveCourseParseNodeCheckpoints(courseProxy, player, course);

            // 普通直播课沿着每个节点的第一个子节点解析关键节点
            var keyNodes = new List<CourseNode>();
            // Key nodes are found by following only the first child from the start node.
            var startNode = course.startNode;
            // A start node without children yields an empty list, and the later keyNodes.Last()
            // call then throws inside LiveCourseParseKeyNodesData, which logs it.
            if (startNode.children.Count > 0) {
                var child = startNode;
                while (child != null) {
                    // The walk stops at an End node or a leaf, and that node is always added even
                    // when hidden; for start → A(hidden) → B → End the list is [start, B, End].
                    if (child.nodeType == CourseNode.Type.End || child.children.Count <= 0) {
                        keyNodes.Add(child);
                        break;
                    }
                    // Hidden nodes are left out unless they end the chain.
                    if (!child.hideInSelectList) keyNodes.Add(child);
                    // Only the first child is followed, so other branches never contribute key
                    // nodes.
                    child = child.children[0];
                }
            }
            // Distinct keeps the first occurrence of each node and preserves the walk order.
            keyNodes = keyNodes.Distinct().ToList();

            // 解析节点数据
            LiveCourseParseKeyNodesData(courseProxy, player, course, keyNodes);

            // 重建普通课程流程
            LiveCourseRebuildNormalCourse(courseProxy, player, course);
        }

        // 解析直播课程节点检查点配置
        private void LiveCourseParseNodeCheckpoints(CourseProxy courseProxy, MortonPlayer player, Course course) {
            // Checkpoint tuples are stored per chapter and kept across rebuilds, so a node already
            // recorded is never recomputed.
            if (!allChaptersNodeCheckpointsDic.ContainsKey(learningData.chapterId)) {
                allChaptersNodeCheckpointsDic[learningData.chapterId] = new Dictionary<int, (string, string, int)>();
            }
            var nodesCheckpoints = allChaptersNodeCheckpointsDic[learningData.chapterId];
            // An explicit stack visits every node reachable from the start node depth-first; null
            // children are skipped.
            var nodesStack = new Stack<CourseNode>();
            nodesStack.Push(course.startNode);
            while (nodesStack.TryPop(out var node)) {
                foreach (var child in node.children) {
                    if (child == null) continue;
                    nodesStack.Push(child);
                }

                // The first tuple recorded for a node id wins, so nodes reached by several paths
                // and later rebuilds keep the earlier entry.
                if (nodesCheckpoints.ContainsKey(node.id)) continue;
                // Only scene nodes get a tuple; start, end and other node types are traversed but
                // not recorded.
                if (node.nodeType != CourseNode.Type.Scene) continue;
                // The out board and exam decide the tuple written below.
                bool isQuizNode = this.LiveCourseNodeIsQuizNode(player, course, node, out var calculusBoard, out var exam);
                // The local helper turns a missing exam or attribute into an empty string, so
                // writeType is never null.
                string tryGetExamAttributeValue(string key) {
                    string result = exam?.attributes.GetStringValue(key);
                    if (result == null) result = string.Empty;
                    return result;
                }
                string writeType = tryGetExamAttributeValue("writeCheckpointType");
                // The tuple is (calculusKey, write type, checkpointId) when both board and exam
                // exist, with an empty write type becoming "NORMAL"; otherwise it is ("", "", 0).
                nodesCheckpoints[node.id] = (calculusBoard != null && exam != null) ? (calculusBoard.calculusKey, string.IsNullOrEmpty(writeType)? "NORMAL": writeType ,calculusBoard.checkpointId) : ("", "", 0);
                // The two special page types overwrite the tuple with ("", "LiveWindow", 0) or
                // ("", "ChoiceQuestion", 0), whatever board the node holds.
                switch (node.scene.subPageType) {
                    case "视频上台":
                        nodesCheckpoints[node.id] = ("", "LiveWindow", 0);
                        break;
                    case "选择投票":
                        nodesCheckpoints[node.id] = ("", "ChoiceQuestion", 0);
                        break;
                }
            }
        }

        // 直播课程节点策略
        private bool LiveCourseNodeIsQuizNode(MortonPlayer player, Course course, CourseNode node, out SoCalculusBoard calculusBoard, out Examination exam) {
            // Both outs are cleared first, so every false return, and the special-page or H5 true
            // returns, leave them null.
            calculusBoard = null;
            exam = null;

            // 如果是选择投票或者视频上台则直接可以处理
            if (node.scene.subPageType == "视频上台" || node.scene.subPageType == "选择投票") return true;

            // Candidates are H5 objects, calculus boards and only those videos that allow
            // personalized replacement.
            var h5Boards = LiveCourseTryGetNodeCalculusBoards<SoH5>(node, player, course);
            var calculusBoards = LiveCourseTryGetNodeCalculusBoards<SoCalculusBoard>(node, player, course);
            int calculusNum = (h5Boards.Item1 ? h5Boards.Item2.Count : 0) + (calculusBoards.Item1 ? calculusBoards.Item2.Count : 0);
            var soVideoBoards = LiveCourseTryGetNodeCalculusBoards<SoVideo>(node, player, course);
            if (soVideoBoards.Item1) {
                for (int i = 0; i < soVideoBoards.Item2.Count; i++) {
                    var v = soVideoBoards.Item2[i] as SoVideo;
                    if (v != null && v.allowPersonalizedReplacement) calculusNum++;
                }
            }
            // Exactly one candidate is required; one H5 plus one replaceable video gives 2 and
            // fails, and none gives 0 and fails.
            if (calculusNum != 1) return false;

            // 如果是 calculusBoards 则要先试着解析成 exam 来查看是否是合法的 exam
            if (calculusBoards.Item1) {
                // With a total of one and a non-empty board list, that single candidate is this
                // board; an H5 node skips this block with null outs.
                calculusBoard = calculusBoards.Item2.First() as SoCalculusBoard;
                var examinations = player.GetExaminations();
                // The board's key must map to an examination that has a question list; otherwise
                // the node is not a quiz.
                if (!examinations.TryGetValue(calculusBoard.calculusKey, out exam) || exam == null || exam.questions == null) {
                    exam = null;
                    calculusBoard = null;
                    return false;
                }

                // 根据 exam 来判断
                if (exam.questions.Any(o => (o.template is CodeQuestionTemplate x && x.IsHomework) || (o.template is CustomQuestionTemplate y && y.IsHomework))) {
                    // Any homework code or custom question disqualifies the node and clears both
                    // outs.
                    exam = null;
                    calculusBoard = null;
                    return false;
                }
            }

            // 其他的组件如果有会话或者不可个性化替换的视频则不认为是
            foreach (var obj in node.scene.objects) {
                // Any dialogue group or non-replaceable video disqualifies the node, even if its
                // single candidate was valid.
                if (obj is SoVideo || obj is SoDialogueGroup) {
                    var video = obj as SoVideo;
                    if (video != null && video.allowPersonalizedReplacement) {
                        continue;
                    }
                    exam = null;
                    calculusBoard = null;
                    return false;
                }
            }

            // Reaching here means one candidate and no blocking components; for an H5 node board
            // and exam stay null.
            return true;
        }

        // 解析直播课程的关键节点/路径数据
        private void LiveCourseParseKeyNodesData(CourseProxy courseProxy, MortonPlayer player, Course course, List<CourseNode> keyNodes, Dictionary<int, List<List<CourseNode>>> branchNodePaths = null) {
            // Any exception is logged and the collections keep whatever was added before the
            // failure.
            try {
                // All five shared collections are cleared first, so they describe only this call's
                // key nodes.
                liveCourseAllNodesDic.Clear();
                liveCourseAllKeyNodes.Clear();
                liveCourseAllQuizNodes.Clear();
                liveCourseKeyPathNodes.Clear();
                liveCourseBranchNodes.Clear();

                // Branch handling applies only when a non-empty path dictionary is passed.
                bool isBranchCourse = branchNodePaths != null && branchNodePaths.Count > 0;
                // The last key node is used as "next" for the final entry.
                var endNode = keyNodes.Last();
                for (int i = 0; i < keyNodes.Count; i++) {
                    var node = keyNodes[i];

                    // 如果是起始或者结束节点则不需要额外处理是否是测试节点
                    if (node.nodeType != CourseNode.Type.Scene) {
                        // Start and End nodes get a NONE checkpoint and no answer info; they go
                        // into the dictionary and key list but not into the key path or quiz
                        // lists.
                        var liveCourseNode = new LiveCourseMorton.LiveCourseNode(learningData.chapterId, node, LiveCourseMorton.LiveCourseCheckpointType.NONE, null);
                        liveCourseAllNodesDic[node.id] = liveCourseNode;
                        liveCourseAllKeyNodes.Add(liveCourseNode);
                        continue;
                    }

                    // 测试节点处理
                    bool isBranchQuizNode = isBranchCourse && branchNodePaths.ContainsKey(node.id);
                    LiveCourseMorton.LiveCourseNode nodeData = null;
                    // The quiz check runs for branch roots too, because its exam is used below to
                    // fill question data.
                    bool isQuizNode = this.LiveCourseNodeIsQuizNode(player, course, node, out var calculusBoard, out var exam);
                    if (isBranchQuizNode) {
                        // 支线测试节点的特殊处理
                        var nodePaths = branchNodePaths[node.id];
                        // The node after the root in key order is passed on, or the last key node
                        // when the root is the final entry.
                        var nextNode = i < (keyNodes.Count - 1) ? keyNodes[i + 1] : endNode;
                        nodeData = CreateLiveCourseBranchRoot(learningData.chapterId, node, nextNode, nodePaths);
                    }
                    else {
                        // 正常节点
                        var nodeAnswerInfo = isQuizNode ? GetLiveCourseNodeAnswer(node.id) : null;
                        // Answer info is fetched only for quiz nodes; other scene nodes carry
                        // null.
                        nodeData = new LiveCourseMorton.LiveCourseNode(learningData.chapterId, node, LiveCourseGetNodeCheckPointType(node.id), nodeAnswerInfo);
                    }

                    // 存储数据
                    if (isQuizNode || isBranchQuizNode) {
                        // Branch roots count as quiz nodes even when the quiz check failed.
                        liveCourseAllQuizNodes.Add(nodeData);
                        // 解析节点的测试配置类型
                        if (exam != null) {
                            // Only exam-backed nodes get question data; H5 quiz nodes keep the
                            // NONE type.
                            foreach (var question in exam.questions) {
                                // Questions are tried in order until one converts to a type other
                                // than NONE; a question whose type converts to NONE is overwritten
                                // by the next.
                                if (nodeData.liveCourseQestionType == LiveCourseMorton.LiveCourseQestionType.NONE) {
                                    nodeData.questionType = question.attributes.GetStringValue("questionType");
                                    if (question.template is Dravilix.Morton3D.Player.TypingGameTemplate typingGame)
                                    {
                                        nodeData.IsNewTypingGame = typingGame.IsNewTypingGame;
                                    }
                                    nodeData.liveCourseQestionType = LiveCourseConvertString2QustionType(nodeData.questionType);
                                    nodeData.questionId = question.id;
                                }
                                // For IDE checkpoints, the IDE type comes from the first question
                                // whose template maps to something other than NONE.
                                if (nodeData.checkpointEnumType == LiveCourseMorton.LiveCourseCheckpointType.IDE && nodeData.liveCourseIDEType == LiveCourseMorton.LiveCourseIDEType.NONE) {
                                    nodeData.liveCourseIDEType = LiveCourseConvertTeamplate2IDEType(question.template);
                                }
                                // Non-students collect the analysis of every question, in question
                                // order.
                                if (!isStudent) {
                                    nodeData.quizAnalysis.Add(question.analyze);
                                }
                            }
                        }
                    }

                    // Every scene node, quiz or not, lands in the dictionary, the key list and the
                    // key path list.
                    liveCourseAllNodesDic[node.id] = nodeData;
                    liveCourseAllKeyNodes.Add(nodeData);
                    liveCourseKeyPathNodes.Add(nodeData);
                }
            }
            catch (Exception err) {
                Debug.LogError($"[Live Course] Rebuild branch course exception : {err.Message}. trace: {err.StackTrace}");
            }
        }

        // 重建普通直播课流程
        private void LiveCourseRebuildNormalCourse(CourseProxy courseProxy, MortonPlayer player, Course course) {
            try {
                // Both flags are reset for every role; only students then get the graph rewired.
                player.Course.isBranch = false;
                player.Course.hasFinishClassFlag = false;
                if (!isStudent) return;
                // The current quiz node must exist in this course, otherwise the graph is left
                // untouched.
                var currentQuizNode = course.GetNodeById(currentQuizNodeId);
                if (currentQuizNode == null) return;

                // 构建边
                var edges = new List<CourseEdge>();

                // 使用课程的开始节点作为流程的起点
                var beginNode = course.startNode;
                // The start node's old children are dropped, so the student can only enter the
                // quiz node.
                beginNode.children.Clear();
                beginNode.children.Add(currentQuizNode);
                edges.Add(LiveCourseCreateNodeEdge(beginNode, currentQuizNode));

                // 构建之后的节点
                var lastNode = liveCourseAllKeyNodes.Last().node;
                // The quiz node then leads only to the last key node, giving the flow start → quiz
                // → last key node.
                currentQuizNode.children.Clear();
                currentQuizNode.children.Add(lastNode);
                edges.Add(LiveCourseCreateNodeEdge(currentQuizNode, lastNode));
                
                // 赋值
                course.nodes = new CourseNode[] { beginNode, currentQuizNode, lastNode };
                // The edge list is replaced, not merged, so only these two edges remain.
                course.edges = edges.ToArray();
                // The quiz scene's finishClass is cleared.
                if (currentQuizNode.scene != null) currentQuizNode.scene.finishClass = null;
            }
            catch (Exception err) {
                Debug.LogError($"[Live Course] Rebuild branch course exception : {err.Message}. trace: {err.StackTrace}");
            }
        }

        // 重建支线直播课流程
        private void LiveCourseRebuildBranchCourse(CourseProxy courseProxy, MortonPlayer player, Course course, List<CourseNode> keyPath, List<CourseNode> keyPathQuizNodes) {
            try {
                // The finish flag is reset for every role; only students continue.
                player.Course.hasFinishClassFlag = false;
                if (!isStudent) return;
                // A missing or empty node falls back to the normal three-node rebuild.
                var currentNode = GetLiveCourseNode(currentQuizNodeId);
                if (currentNode == null || currentNode.isEmpty) {
                    Debug.LogError($"[Live Course] Rebuild branch course error: node is null. nodeId: {currentQuizNodeId}");
                    LiveCourseRebuildNormalCourse(courseProxy, player, course);
                    return;
                }
                // Both the stored quiz node and the looked-up node must be branch nodes, otherwise
                // the normal rebuild is used.
                if (!currentQuizNode.isBranch || !currentNode.isBranch) {
                    LiveCourseRebuildNormalCourse(courseProxy, player, course);
                    return;
                }
                // Answer info is refreshed before completed nodes and progress are read below.
                LiveCourseUpdateBranchQuizAnswerInfo();

                // 构建边
                var edges = new List<CourseEdge>();

                // 构建之后的节点
                var lastNode = keyPath.Last();
                var entryNodes = branchAnswerProgress?.entryNodeList ?? currentQuizNode.entryNodes;
                // 确认是否已经完成了前置的分支节点数据
                if (currentQuizNode.isSpBranch && currentQuizNode.branchIds.Count > 0) {
                    var beginNode = course.startNode;
                    string branchKey = null;
                    foreach (var branchId in currentQuizNode.branchIds) {
                        // Keys accumulate the ids joined by "-": ids [3, 7, 9] give "3", "3-7",
                        // "3-7-9"; completed branches still extend the key but are not linked.
                        branchKey = string.IsNullOrEmpty(branchKey) ? $"{branchId}" : $"{branchKey}-{branchId}";
                        if (currentQuizNode.completedNodes != null && currentQuizNode.completedNodes.Contains(branchId)) continue;
                        var branchNode = GetLiveCourseBranchNode(branchKey);
                        // A missing branch node is skipped and the chain continues from the
                        // previous node.
                        if (branchNode == null || branchNode.isEmpty) {
                            Debug.LogError($"[Live Course] Rebuild branch course error: node is null. nodeId: {branchId}. key: {branchKey ?? ""}");
                            continue;
                        }
                        
                        // Finish events are cleared so that no intermediate branch node ends the
                        // class.
                        branchNode.node.finishClassEvent = null;
                        if (branchNode.node.scene != null) {
                            branchNode.node.scene.finishClass = null;
                        }
                        
                        // Each step replaces the previous node's children with the single next
                        // branch node.
                        beginNode.children.Clear();
                        beginNode.children.Add(branchNode.node);
                        edges.Add(LiveCourseCreateNodeEdge(beginNode, branchNode.node));
                        
                        beginNode = branchNode.node;
                    }
                    // The last linked node, or the start node if none was linked, leads to
                    // lastNode; course.nodes is not replaced here.
                    beginNode.children.Clear();
                    beginNode.children.Add(lastNode);
                    edges.Add(LiveCourseCreateNodeEdge(beginNode, lastNode));
                    course.edges = edges.ToArray();
                    // The quiz node's end nodes become the id of the last node in the chain.
                    currentQuizNode.UpdateEndNodes(new List<int>() { beginNode.id });
                }
                else {
                    // The current node must be on the key path, because the next key node is
                    // needed for redirection below.
                    var currentKeyIndex = keyPath.IndexOf(currentNode.node);
                    if (currentKeyIndex < 0) {
                        Debug.LogError($"[Live Course] Rebuild branch course error: node is not in key path. nodeId: {currentNode.node.id}");
                        LiveCourseRebuildNormalCourse(courseProxy, player, course);
                        return;
                    }
                    var endNodeIdList = new List<int>();
                    // Each branch path ends at its last node, and those ids become the quiz node's
                    // end nodes.
                    foreach (var path in currentNode.branches) endNodeIdList.Add(path.Last().id);
                    currentQuizNode.UpdateEndNodes(endNodeIdList);
                    // -1 means no branch has been completed yet.
                    var lastCompleteBranch = (currentQuizNode.completedNodes != null && currentQuizNode.completedNodes.Count > 0) ? currentQuizNode.completedNodes.Last() : -1;
                    var lastEntryNodeId = (branchAnswerProgress.entryNodeList != null && branchAnswerProgress.entryNodeList.Count > 0) ? branchAnswerProgress.entryNodeList.Last() : -1;
                    // The last entry node wins over the last completed branch; entry list [12, 15]
                    // with completed [8] gives 15, and only positive ids are used.
                    var availableNodeId = (lastEntryNodeId > 0 ? lastEntryNodeId : lastCompleteBranch);
                    if (availableNodeId > 0) {
                        // A node id missing from the cached key map gives an empty key; the lookup
                        // then fails, is logged, and currentNode is kept.
                        var key = currentQuizNode.cachedNodeIdKeyDic.ContainsKey(availableNodeId) ? currentQuizNode.cachedNodeIdKeyDic[availableNodeId] : "";
                        var branchNode = GetLiveCourseBranchNode(key);
                        if (branchNode == null || branchNode.isEmpty) {
                            Debug.LogError($"[Live Course] Rebuild branch course error: last completed node is null. nodeId: {availableNodeId} key: {key ?? ""}");
                        }
                        else {
                            currentNode = branchNode;
                        }
                    }

                    // 构建
                    var beginNode = course.startNode;
                    beginNode.children.Clear();
                    beginNode.children.Add(currentNode.node);
                    // This is null when the current node is the last key node, and then no edge is
                    // redirected.
                    var nextNode = (currentKeyIndex < (keyPath.Count - 1)) ? keyPath[currentKeyIndex + 1] : null;

                    // 递归更新节点
                    var stack = new Stack<CourseNode>();
                    stack.Push(beginNode);
                    // Depth-first from the start node, every reachable node has its finish events
                    // cleared and each parent-child edge is collected, reusing the course's edge
                    // or creating one.
                    while (stack.TryPop(out var node)) {
                        if (node == null) continue;
                        node.finishClassEvent = null;
                        if (node.scene != null) {
                            node.scene.finishClass = null;
                        }
                        if (node.children == null || node.children.Count == 0) continue;
                        // Children are pushed in reverse, so the first child is popped first.
                        for (int i = node.children.Count - 1; i >= 0; i--) {
                            var child = node.children[i];
                            if (child == null) continue;
                            var edge = (course.GetEdge(node, child) ?? LiveCourseCreateNodeEdge(node, child));
                            // Links into the next key node are redirected to lastNode, so branches
                            // skip the remaining key nodes; lastNode is not pushed, so its own
                            // edges are not collected.
                            if (nextNode != null && child.id == nextNode.id) {
                                // The edge from course.GetEdge is changed in place before it is
                                // added.
                                edge.to = lastNode.id;
                                edges.Add(edge);
                                node.children[i] = lastNode;
                                continue;
                            }
                            edges.Add(edge);
                            stack.Push(child);
                        }
                    }
                    // The collected edges replace the course's edge list.
                    course.edges = edges.ToArray();
                }
            }
            catch (Exception err) {
                Debug.LogError($"[Live Course] Rebuild branch course exception : {err.Message}. trace: {err.StackTrace}");
            }
        }

        // 解锁直播课所有的节点
        private void LiveCourseUnlockAllNodes(CourseProxy courseProxy) {
            Debug.Log("[Live Course] Start unlock all node.");
            // A new record for the learning proxy's chapter replaces any previous one at the end
            // of this method.
            var learningProcess = new ChapterLearningProcess() { chapterId = courseProxy.LearningProxy.ChapterId };

            // 判断需要解锁的场景和最后学习的场景
            if (isStudent) {
                // Students get -1 and no unlocked scenes.
                learningProcess.lastSceneId = -1;
            } else {
                var course = courseProxy.Player.Course;
                // Teachers unlock every scene node currently in course.nodes.
                foreach (var node in course.nodes) {
                    if (node.nodeType == CourseNode.Type.Scene && node.scene != null) {
                        learningProcess.unLockScenes.Add(node.scene.id);
                    }
                }
                // The fallback scene is the first key path node's scene, or -1 if the list is
                // empty.
                int lessSceneId = (liveCourseKeyPathNodes != null && liveCourseKeyPathNodes.Count > 0) ? liveCourseKeyPathNodes[0].node.sceneId : -1;
                if (isInQuizStatus) {
                    var node = GetLiveCourseNode(currentQuizNodeId);
                    // The quiz node's scene is used only when the quiz belongs to the same
                    // chapter; otherwise the fallback applies.
                    bool isSameCharpter = (node != null && (learningProcess.chapterId == currentQuizNode.chapterId));
                    learningProcess.lastSceneId = isSameCharpter ? node.node.sceneId : lessSceneId;
                } else {
                    // The saved scene is used only when it belongs to this chapter and is not 0.
                    learningProcess.lastSceneId = (learningData.chapterId == learningProcess.chapterId && learningData.sceneId != 0) ? learningData.sceneId : lessSceneId;
                }
            }

            // 设置课程记录数据
            courseProxy.LearningProxy.ChapterLearningProcess = learningProcess;
        }

        #endregion

        #region 直播课解析策略的一些处理

        // 尝试获取节点中包含的演算板组件
        private (bool, List<SceneObject>) LiveCourseTryGetNodeCalculusBoards<T> (CourseNode node, MortonPlayer player, Course course) where T : SceneObject {
            // Non-scene nodes or a missing scene or object array give (false, null); callers check
            // Item1 before reading Item2.
            if (node.nodeType != CourseNode.Type.Scene || node.scene == null || node.scene.objects == null) return (false, null);
            // The type test also matches subclasses of T, and the list keeps scene order.
            var calculusBoards = node.scene.objects.Where(i => i is T).ToList();
            return (calculusBoards.Count > 0, calculusBoards);
        }

        #endregion

        #region 直播课相关辅助方法
        /// <summary>
        /// One JsonData template field is built once and has its source and target rewritten on
        /// each later call before an edge is made from it.
        /// </summary>
        private CourseEdge LiveCourseCreateNodeEdge(CourseNode from, CourseNode to) {
            // The template has a default name, one listen var "default" and the condition script
            // "1 === 1".
            if (defaultEdgeJsonData == null) {
                defaultEdgeJsonData = new JsonData() {
                    ["sourceNodeId"] = from.id,
                    ["targetNodeId"] = to.id,
                    ["name"] = "liveCourseDefault",
                    ["listenVars"] = new JsonData(),
                    ["conditionCodeScript"] = "1 === 1"
                };
                // Add on the empty JsonData makes listenVars an array holding "default".
                defaultEdgeJsonData["listenVars"].Add("default");
            } else {
                defaultEdgeJsonData["sourceNodeId"] = from.id;
                defaultEdgeJsonData["targetNodeId"] = to.id;
            }
            var edge = new CourseEdge(new JsonConfig(defaultEdgeJsonData));
            // from and to are also set directly on the edge object.
            edge.from = from.id;
            edge.to = to.id;
            return edge;
        }
        #endregion

        /// <summary>Whether <paramref name="path"/> names a file that exists and is not empty.</summary>
        private static bool LiveCourseIsAvailableFile(string path)
        {
            // A zero-byte file, such as an interrupted write, counts as unavailable.
            return !string.IsNullOrEmpty(path) && System.IO.File.Exists(path) && new System.IO.FileInfo(path).Length > 0;
        }

        /// <summary>
        /// Sends <paramref name="request"/> and waits for it to end; the caller still checks the
        /// response code and disposes the request.
        /// </summary>
        public async FSTask<WebRequestResult> SendRequest(UnityWebRequest request)
        {
            var result = new WebRequestResult();
            // The send operation is awaited as a task; the request itself is not disposed here.
            await VeryFS.Framework.Runtime.UnityAsyncExtensions.AsTask(request.SendWebRequest());
            result.error = request.error;
            // Success only means no error string; HTTP status is not checked here, which is why
            // callers also test for a 2xx response code.
            result.success = string.IsNullOrEmpty(request.error);
            // A missing download handler gives empty text instead of null.
            result.responseText = request.downloadHandler?.text ?? string.Empty;
            return result;
        }

        // 下载数据
        private async FSTask LiveCourseFillUnitUrlData(CourseProxy courseProxy, UnitItemMoton unitData) {
            // 检查缓存记录
            if (LiveCourseGetUnitUrlDataFromCache(unitData.unitId, out var urlData, out bool isComplete) && isComplete) return;
            // A complete cache entry ends the call; an entry older than the unit's version is
            // logged as an error and nothing is downloaded.
            if (urlData != null && urlData.version < GetCourseVersion(unitData.version)) {
                Debug.LogError($"[Live Course] Live course unit url data version error. \ncache: {JsonMapper.ToJson(urlData)} \ndata version: {unitData.version}");
                return;
            }

            // 因为现在缺少一个简易的根据 unitId 换取单元数据的 API，先使用替换方法获取数据
            var courseCachePath = $"{CourseVersionExtends.ProxyLocalCoursePath}/{unitData.unitId}-{unitData.version}";
            // unit.json in the folder named "unitId-version" decides whether a download is needed.
            var courseFilePath = $"{courseCachePath}/unit.json";
            if (!LiveCourseIsAvailableFile(courseFilePath)) {
                // A fixed index resource is fetched first; its text becomes the unit link once the
                // unit id is put in.
                var resource = "https://static.example/courses/selu_100/unitLink.txt";
                var request = UnityWebRequest.Get(resource);
                var result = await this.SendRequest(request);
                // Each step needs both no error and a 2xx response code before continuing.
                if (!result.success || request.responseCode < 200 || request.responseCode >= 300) {
                    Debug.LogError($"[Live Course Unit] Get m3d data error.");
                    return;
                }
                // Every occurrence of the placeholder in the response is replaced with the unit
                // id.
                var re = System.Text.RegularExpressions.Regex.Replace(result.responseText, @"selu_100", $"{unitData.unitId}");
                // A second request to the same resource must also succeed before continuing.
                var rerequest = UnityWebRequest.Get(resource);
                var rerequestResult = await this.SendRequest(rerequest);
                if (!rerequestResult.success || rerequest.responseCode < 200 || rerequest.responseCode >= 300) {
                    Debug.LogError($"[Live Course Unit] Replace value {unitData.unitId} error.");
                    return;
                }
                // The rewritten text is used directly as the URL of the unit data.
                var reRequest2 = UnityWebRequest.Get(re);
                var rerequestResult2 = await this.SendRequest(reRequest2);
                if (!rerequestResult2.success || reRequest2.responseCode < 200 || reRequest2.responseCode >= 300) {
                    Debug.LogError($"[Live Course Unit] Get unit path data error.");
                    return;
                }
                JsonData courseInfo = null;
                try {
                    // The JSON is passed to the CourseManager in the scene to be saved; without a
                    // manager nothing is saved and the file check below fails.
                    courseInfo = JsonMapper.ToObject(rerequestResult2.responseText);
                    var courseManager = GameObject.FindObjectOfType<CourseManager>();
                    if (courseManager) courseManager.SaveCourse(courseInfo, re, CourseVersionExtends.ProxyLocalCourseName, unitData.unitId, unitData.version.CompatibleString, null);
                } catch (System.Exception err) {
                    Debug.LogError($"[Live Course Unit] Get unit m3d data from zip error. {err.Message}");
                    return;
                }
            }
            // The file is checked again because the download path does not itself guarantee that
            // unit.json was written.
            if (!LiveCourseIsAvailableFile(courseFilePath)) {
                Debug.LogError($"[Live Course] Not available course unit file.");
                return;
            }

            // 获取并解析出对应需要的数据
            urlData = new LiveCourseUnitUrlData();
            // The new entry carries the unit's current version, so the version check above passes
            // next time.
            urlData.version = GetCourseVersion(unitData.version);
            var structure = courseProxy.Player.Course;
            // Scene nodes are scanned in course order for questionnaires and videos.
            for (int i = 0; i < structure.nodes.Length; i++) {
                var node = structure.nodes[i];
                if (node == null || node.nodeType != CourseNode.Type.Scene || node.scene == null || node.scene.objects == null) continue;
                for (int j = 0; j < node.scene.objects.Length; j++) {
                    var so = node.scene.objects[j];
                    if (so is SoQuestionnaire questionnaire) {
                        // The cover is filled once, from the first questionnaire whose file
                        // exists.
                        if (string.IsNullOrEmpty(urlData.coverUrl)) {
                            var path = $"{unitData.unitId}/img/first_page.png";
                            var url = LiveCourseUnitUrlData.GetCourseFileFormat(CourseVersionExtends.ProxyLocalCourseName, courseCachePath, path, $"{questionnaire.id}");
                            if (LiveCourseIsAvailableFile(url.path)) {
                                urlData.coverUrl = url.path;
                            }
                        }
                        
                        // The option-region path is overwritten by each later questionnaire with
                        // an existing file, so the last one scanned wins.
                        var optionPath = $"{unitData.unitId}/img/scenes_{questionnaire.id}_anchorPoint.png";
                        var optionUrl = LiveCourseUnitUrlData.GetCourseFileFormat(CourseVersionExtends.ProxyLocalCourseName, courseCachePath, optionPath, $"{questionnaire.id}");
                        if (LiveCourseIsAvailableFile(optionUrl.path)) {
                            urlData.optionRegionsUrl = optionUrl.path;
                        }
                    }
                    else if (so is SoVideo video) {
                        // The first existing video file is kept.
                        if (string.IsNullOrEmpty(urlData.videoUrl)) {
                            var path = $"{unitData.unitId}/mp4/{video.id}.mp4";
                            var url = LiveCourseUnitUrlData.GetCourseFileFormat(CourseVersionExtends.ProxyLocalCourseName, courseCachePath, path, $"{video.id}");
                            if (LiveCourseIsAvailableFile(url.path)) {
                                urlData.videoUrl = url.path;
                            }
                        }
                    }
                }
                // Scanning stops after the node in which a cover was found, so a video only
                // present in later nodes stays empty.
                if (!string.IsNullOrEmpty(urlData.coverUrl)) break;
            }
            Debug.Log($"[Test CurUnitId {unitData.unitId}], [Live Course] filename urlData videoUrl: {urlData.videoUrl} {System.Environment.NewLine} coverUrl: {urlData.coverUrl}");
            // A failed cache write is only logged.
            if (LiveCourseSetUnitUrlDataToCache(unitData.unitId, urlData)) {
                Debug.Log($"[Live Course] Live course unit url data : {urlData.ToString()}.");
            } else {
                Debug.LogWarning($"[Live Course] Live course set unit url data to cache failed.");
            }
        }

        // 下载直播课 单元数据/课件数据
        private async FSTask LiveCourseFillLiveCourseUnitData(LiveCourseMorton.learningData learningData) {
            // 重建课件数据
            if (LiveCourseRebuildResourceData(liveCourseResourceData, learningData)) {
                // The count is logged only when the resource rebuild reports success.
                Debug.Log($"[Live Course] Rebuild resources count: {liveCourseResourceData.Count}");
            }

            // 重建单元数据
            bool error = false;
            // requestCount is the number of units; tempRequestCount rises once for each unit,
            // and once more for a unit whose rebuild fails.
            var requestCount = learningData.units.Count;
            var tempRequestCount = 0;
            for (int i = 0; i < learningData.units.Count; i++) {
                // 先做重建的操作，如果没有需要更新则可以继续下一个单元
                if (!LiveCourseRebuildUnitResourceData(learningData.units[i], learningData.chapterId, learningData.schoolLevelText, out var isNeedUpdate)) {
                    tempRequestCount++;
                    Debug.LogWarning($"[Live Course] Live course rebuild unit({learningData.units[i].unitId}) data failed.");
                }
                if (!isNeedUpdate) {
                    tempRequestCount++;
                    continue;
                }
                tempRequestCount++;
            }
            // Every unit raises the count at least once, so tempRequestCount already reaches
            // requestCount and the loop ends after the first 50 ms delay, even with no units.
            while (!error) {
                await FSTask.Delay(50);
                if (requestCount <= tempRequestCount) break;
            }
            if (error) {
                Debug.LogError($"[Live Course] Get live course unit data error.");
            }
        }
        

        //  离开测试流程
        private async FSTask  LeaveLiveCourseMortonQuiz(bool disposeMultiWindow, bool disposeMortonLiveCourse) {
            // 释放其他界面
            LiveCourseResizeWindowValue();
            // The side panel is hidden only when asked; the window resize runs every time.
            if (disposeMultiWindow) CreationGui.SidePanel.Hide();

            // 释放当前界面
            var view = CreationGui.OpenedUIView.Current;
            // The current view is closed only on request and when one is open; after hiding
            // CourseParent and disposing the view, the task waits 550 ms before completing.
            if (disposeMortonLiveCourse && view != null) {
                ((AppProxy)Facade.RetrieveProxy("AppProxy")).DoHideUI("CourseParent", "EVT_CLOSE_COURSE_VIEW", true);
                ((CreationGui.OpenedUIView)view)?.Dispose();
                await FSTask.Delay(550);
            }
        }
    }
}
