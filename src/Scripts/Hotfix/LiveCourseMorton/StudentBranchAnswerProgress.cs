/*
 * Keeps the progress records a student's client uses for quizzes and lesson playback. QuizNodeInfo
 * tracks which nodes of one quiz have ended, decides when the quiz counts as committed, and builds
 * dash-joined node keys from completed and ended nodes. learningData carries the playback position
 * and converts it to and from JSON. StudentBranchAnswerProgress records the entry path through a
 * branching quiz and writes it to PlayerPrefs each time AddEntryNode adds a new node.
 */
#region

using System.Collections.Generic;
using System.Linq;
using System.Text;
using LitJson;
using VeryFS.Framework.App;
using UnityEngine;

#endregion

namespace Scripts.Hotfix.LiveCourseMorton
{
    /// <summary>
    /// 学生端逻辑树——答题进度保存类
    /// </summary>
    public class QuizNodeInfo
    {
        public int  unitId;
        public int  chapterId;
        public int  nodeId;
        public int  sceneId;
        public int  questionStage; // 题目阶段
        
        public bool isBranch;
        public int  branchIndex;
        public bool daqa;

        public CourseInfo courseInfo;
 
        public string dataVersion                                 = "";
        public List<int> branchIds                                = null;
        public List<int> completedNodes = new List<int>(); //完成的有效节点
        public List<int> entryNodes = new List<int>(); //进入过的节点
        public bool isCommit { get; private set; }
 
        public bool isSpBranch => isBranch && branchIds is { Count: > 0 };

        public Dictionary<int, string> cachedNodeIdKeyDic = new Dictionary<int, string>();

        private Dictionary<int, bool> endNodesDic = new Dictionary<int, bool>();
        private List<int> commitNodes = new List<int>();

        private static List<int> tempList = new List<int>();
        private static StringBuilder sb = new();

        /// <summary>
        /// Lists and the dictionary passed in are kept by reference, so later edits are shared with
        /// the caller. Any that are omitted fall back to fresh empty collections.
        /// </summary>
        public QuizNodeInfo(CourseInfo courseInfo, List<int> entryNodes = null, List<int> completedNodes = null, Dictionary<int, string> nodesIdKeyDic = null ,string dataVesrsion = "")
        {
            this.courseInfo = courseInfo;
            daqa = courseInfo.disableAnswerQuestionAnimation;

            unitId    = courseInfo.unitId;
            chapterId = courseInfo.chapterId;
            nodeId    = courseInfo.parentSourceId;
            questionStage = courseInfo.questionStage;
            dataVersion = dataVesrsion;

            branchIndex = courseInfo.branchIndex;

            isBranch  = courseInfo.type == "branch";

            // Ids are de-duplicated into a new list only when the course reports exactly one
            // branch. Otherwise branchIds stays null and isSpBranch is false.
            if (courseInfo.branchCount == 1)
                branchIds = new List<int>(courseInfo.branchIds.Distinct());

            if (nodesIdKeyDic != null)
                cachedNodeIdKeyDic = nodesIdKeyDic;
            
            if (completedNodes != null)
                this.completedNodes = completedNodes;

            // A non-branch quiz has a single end, its own node, so ending that node with no
            // successor commits it. For branch quizzes the ends come from UpdateEndNodes.
            if (!isBranch)
            {
                endNodesDic[nodeId] = true;
            }

            if(entryNodes != null)
                this.entryNodes = entryNodes;
        }

        /// <summary>
        /// Ignored for non-branch quizzes, whose only end is set in the constructor. A repeated id
        /// just overwrites the same entry.
        /// </summary>
        public void UpdateEndNodes(List<int> endNodes)
        {
            if (!isBranch) return;

            foreach (var n in endNodes)
            {
                endNodesDic[n] = true;
            }
        }

        /// <summary>
        /// Negative ids are ignored. The quiz is marked committed only when an end node finishes
        /// with a negative next id, and the flag is never cleared. For example, OnNodeEnd(12, -1)
        /// commits if 12 is an end node, while OnNodeEnd(12, 0) does not. Every non-negative ended
        /// id is recorded once for GetBranchNodeKey.
        /// </summary>
        public void OnNodeEnd(int nodeId, int nextNodeId)
        {
            if (nodeId < 0) return;
            
            if (endNodesDic.ContainsKey(nodeId) && nextNodeId < 0)
            {
                isCommit = true;
            }
            if(!commitNodes.Contains(nodeId))
            {
                commitNodes.Add(nodeId);
            }
        }

        /// <summary>
        /// Reports whether the id is an end node, not whether that node has been reached.
        /// </summary>
        public bool IsFinish(int nodeId) => endNodesDic.ContainsKey(nodeId);

        /// <summary>
        /// Lists completed nodes in their order, then ended nodes not already present, then nodeId
        /// if absent, and joins them with dashes. With completed 5 and 8, ended 8 and 9, and nodeId
        /// 11, the key is 5-8-9-11. nodeId guarantees at least one entry, so the trailing-dash trim
        /// always has something to remove. The static list and builder are shared by all instances
        /// and cleared before reuse.
        /// </summary>
        public string GetBranchNodeKey(int nodeId)
        {
            tempList.Clear();

            if (completedNodes != null && completedNodes.Count > 0)
                tempList.AddRange(completedNodes);

            foreach (var n in commitNodes)
            {
                if (!tempList.Contains(n))
                    tempList.Add(n);
            }

            if (!tempList.Contains(nodeId))
                tempList.Add(nodeId);

            sb.Clear();

            foreach (var n in tempList)
            {
                sb.Append(n.ToString()).Append("-");
            }

            sb.Remove(sb.Length - 1, 1);

            var key = sb.ToString();
            sb.Clear();

            return key;
        }
    }

    /// <summary>
    /// 课程播放进度保存类
    /// </summary>
    [System.Serializable]
    public class learningData
    {
        public string liveId;

        public int classId;

        public int subjectId;

        public int templateId;

        public int levelId;

        public int unitId;

        public int chapterId;

        public int nodeId;

        public int sceneId;

        //是否有效节点
        public bool nodeValid => chapterValid && nodeId > 0 && sceneId > 0;

        /// <summary>
        /// Both ids must be positive. nodeValid additionally needs positive nodeId and sceneId, so
        /// a default zero in any of them makes the position invalid.
        /// </summary>
        public bool chapterValid => unitId > 0 && chapterId > 0;

        /// <summary>
        /// 存储打点信息
        /// </summary>
        public int checkpointId;

        /// <summary>
        /// 存储打点信息
        /// </summary>
        public string checkpointKey;

        /// <summary>
        /// 存储打点信息
        /// </summary>
        public string checkpointType;

        /// <summary>
        /// The unit's resource files (a student loads the entry of type MortonPack).
        /// </summary>
        public List<UnitFile> unitFile = new List<UnitFile>();

        /// <summary>
        /// The unit's file manifest as JSON, checked against the local files before a teacher
        /// downloads the unit.
        /// </summary>
        public string fileManifestJson;

        /// <summary>
        /// The units of the live course, whose unit and courseware data are fetched before the
        /// lesson starts; filled by the caller, not read from or written to JSON.
        /// </summary>
        public List<Scripts.Hotfix.UnitItemMoton> units = new List<Scripts.Hotfix.UnitItemMoton>();

        /// <summary>The school level (e.g. primary or middle school) of the class, as text; not in JSON.</summary>
        public string schoolLevelText;

        public learningData()
        {

        }

        /// <summary>
        /// A null source leaves every field at its default, so chapterValid reports false. Only the
        /// twelve scalar fields are read here; the lists, manifest and school level stay as
        /// initialized.
        /// </summary>
        public learningData(JsonData data)
        {
            if (data == null) return;

            liveId = data.ReadString("liveId");
            classId = data.ReadInt("classId");
            subjectId = data.ReadInt("subjectId");
            templateId = data.ReadInt("templateId");
            levelId = data.ReadInt("levelId");
            unitId = data.ReadInt("unitId");
            chapterId = data.ReadInt("chapterId");
            nodeId = data.ReadInt("nodeId");
            sceneId = data.ReadInt("sceneId");
            checkpointId = data.ReadInt("checkpointId");
            checkpointKey = data.ReadString("checkpointKey");
            checkpointType = data.ReadString("checkpointType");
        }

        /// <summary>
        /// Null strings are written as empty strings, so a null liveId is stored as an empty
        /// string. Unit files, manifest, units and school level are not written.
        /// </summary>
        public string ToJsonString()
        {
            var jsonData = new JsonData();

            jsonData["liveId"] = liveId ?? "";
            jsonData["classId"] = classId;
            jsonData["subjectId"] = subjectId;
            jsonData["templateId"] = templateId;
            jsonData["levelId"] = levelId;
            jsonData["unitId"] = unitId;
            jsonData["chapterId"] = chapterId;
            jsonData["nodeId"] = nodeId;
            jsonData["sceneId"] = sceneId;
            jsonData["checkpointId"] = checkpointId;

            jsonData["checkpointKey"] = checkpointKey ?? "";
            jsonData["checkpointType"] = checkpointType ?? "";
            return jsonData.ToJson();
        }
    }

    public class StudentBranchAnswerProgress
    {
        public string liveId;

        public int unitId;

        public int chapterId;

        public int nodeId;
        
        public int questionStage;
        

        public List<int> entryNodeList = new List<int>();

        /// <summary>
        /// entryNodeList must not be null and is kept by reference. A questionStage of zero or less
        /// becomes 1, matching the default in IsSameQuiz. The quiz's own nodeId is put first when
        /// missing, so entryNodeList [6, 9] with nodeId 4 becomes [4, 6, 9].
        /// </summary>
        public StudentBranchAnswerProgress(string liveId, int unitId, int chapterId, int nodeId,
                                           List<int> entryNodeList, int questionStage = 0)
        {
            this.liveId       = liveId;
            this.unitId       = unitId;
            this.chapterId    = chapterId;
            this.nodeId       = nodeId;
            this.entryNodeList = entryNodeList;
            this.questionStage = questionStage > 0 ? questionStage : 1;

            if (!this.entryNodeList.Contains(nodeId)) this.entryNodeList.Insert(0, nodeId);
        }

        /// <summary>
        /// 缓存记录
        /// </summary>
        public StudentBranchAnswerProgress(JsonData data)
        {
            // A null source returns early, leaving an empty entry list that does not include
            // nodeId.
            if (data == null) return;

            liveId    = data.ReadString("liveId");
            unitId    = data.ReadInt("unitId");
            chapterId = data.ReadInt("chapterId");
            nodeId    = data.ReadInt("nodeId");
            // Records with no questionStage, or a non-positive one, are treated as stage 1, so
            // they still match IsSameQuiz called with its default.
            questionStage = data.ContainsKey("questionStage")
                    ? data.ReadInt("questionStage")
                    : 1;
            if (questionStage <= 0) questionStage = 1;
            
            if (data.ContainsKey("entryNodeList") && data["entryNodeList"].IsArray)
            {
                var items = data["entryNodeList"];
                // Each element is converted to int through LitJson's explicit conversion.
                foreach (JsonData item in items)
                {
                    entryNodeList.Add((int)item);
                }
            }

            if (!entryNodeList.Contains(nodeId)) entryNodeList.Insert(0, nodeId);
        }

        public string ToJsonString()
        {
            var entryNodes = new JsonData();
            // The array type is set up front so that an empty entry list is still written as an
            // array.
            entryNodes.SetJsonType(JsonType.Array);
            
            foreach (var v in entryNodeList) entryNodes.Add(v);
            
            var jsonData = new JsonData();

            jsonData["liveId"]        = liveId ?? "";
            jsonData["unitId"]        = unitId;
            jsonData["chapterId"]     = chapterId;
            jsonData["nodeId"]        = nodeId;
            jsonData["questionStage"]  = questionStage;
            jsonData["entryNodeList"] = entryNodes;

            return jsonData.ToJson();
        }

        /// <summary>
        /// other must not be null. All five identity fields, questionStage included, must match.
        /// </summary>
        public bool IsSameQuiz(StudentBranchAnswerProgress other) =>
                IsSameQuiz(other.liveId, other.unitId, other.chapterId, other.nodeId, other.questionStage);

        public bool IsSameQuiz(string liveId, int unitId, int chapterId, int nodeId,
                               int questionStage = 1) =>
                this.liveId == liveId && this.unitId == unitId && this.chapterId == chapterId &&
                this.nodeId == nodeId && this.questionStage == questionStage;

        /// <summary>
        /// Returns true when the given path is a prefix of the stored one. With stored [4, 6, 9],
        /// [4, 6] matches and [4, 9] does not. An empty list always matches, and a null one never
        /// does.
        /// </summary>
        public bool IsSameBranch(List<int> entryNodes)
        {
            if (entryNodes  == null ||
                entryNodeList == null ||
                entryNodeList.Count < entryNodes.Count) return false;

            for (var i = 0; i < entryNodes.Count; i++)
            {
                if (entryNodes[i] != entryNodeList[i]) return false;
            }

            return true;
        }

        /// <summary>
        /// Duplicates and ids of zero or less are ignored. Each accepted id is appended, and the
        /// whole record is saved immediately.
        /// </summary>
        public void AddEntryNode(int nodeId)
        {
            if (!entryNodeList.Contains(nodeId) && nodeId > 0)
            {
                entryNodeList.Add(nodeId);

                WriteLocal();
            }
        }

        /// <summary>
        /// Called when the live course is disposed. This progress subscribes to no events, so
        /// there is nothing to take off.
        /// </summary>
        public void RemoveEvents()
        {
        }

        /// <summary>
        /// Uses one fixed PlayerPrefs key, so each save replaces the previous record, even one
        /// written for a different quiz.
        /// </summary>
        public void WriteLocal()
        {
            var json = ToJsonString();
            
            PlayerPrefs.SetString("LiveCourseBranchQuizAnswerInfo", json);
            
            Debug.Log("[Live Course] [branch quiz] cahce data: " + (json ?? "null"));
        }
    }
}
