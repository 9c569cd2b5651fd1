/*
 * Parses live-course JSON messages into plain data objects with LitJson. Every message class reads
 * its fields in its constructor from one JsonData object. Most of them hand a nested "courseInfo"
 * object ("info" for the heartbeat) to CourseInfo, which reads the node's ids, question stage,
 * drawing windows and branch data. HeartBeatInfo also rebuilds the completed and entry node lists
 * from dash-separated keys and checks that the completed list leads the entry list.
 * QuizAnswerDetailInfo builds one UserDetailInfo per answer and drops those whose user id is 0.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
namespace Scripts.Hotfix.LiveCourseMorton
{
    //一个节点里的各种状态
    public class CourseInfo
    {
        //机构id
        public int classId;
        //课程单元id
        public int unitId;
        //章节id
        public int chapterId;
        //课程节点父id
        public int parentSourceId;
        //课程节点id
        public int sourceId;
        //题目阶段
        public int questionStage;
        //课程节点key
        public string businessKey;
        //课程节点类型
        public string businessType;
        //课程节点是否分组
        public bool needGrouping;
        //图纸资源列表
        public List<(string windowType, string url, string fileName, int objectId, long playeruid, string playerId)>
            objWindows;
        //分支类型
        public string type;
        //分支总数量
        public int branchCount;
        //当前分支索引
        public int branchIndex;
        //分支父节点id序列
        public List<int> branchIds;
        //答题时，禁止播放动画（答题后自动隐藏控制台和增益栏的操作）
        public bool disableAnswerQuestionAnimation;

        /// <summary>
        /// objWindows is always created, though it may stay empty, while branchIds stays null
        /// unless branchCount is 1.
        /// </summary>
        public CourseInfo(JsonData jsonData)
        {
            //机构id
            classId = jsonData.ReadInt("classId");
            //课程单元id
            unitId = jsonData.ReadInt("unitId");
            //章节id
            chapterId = jsonData.ReadInt("chapterId");
            //课程节点父id
            parentSourceId = jsonData.ReadInt("parentSourceId");
            //课程节点id
            sourceId = jsonData.ReadInt("sourceId");
            //题目阶段
            questionStage = jsonData.ContainsKey("questionStage") ? jsonData.ReadInt("questionStage") : 1;
            // A missing questionStage gives 1, and any value of 0 or below is raised to 1 (for
            // example, -2 becomes 1), so the stage is always at least 1.
            if (questionStage <= 0) questionStage = 1;
            //课程节点key
            businessKey = jsonData.ReadString("businessKey");
            //课程节点类型
            businessType = jsonData.ReadString("businessType");
            //课程节点状态是否支持分组
            if (jsonData.ContainsKey("needGrouping")) {
                // Read only when the key exists; otherwise needGrouping keeps its default of
                // false.
                needGrouping = jsonData.ReadBool("needGrouping");
            }
            
            //答题时，禁止播放动画
            disableAnswerQuestionAnimation = jsonData.ReadBool("disableAnswerQuestionAnimation");

            //图纸资源列表
            objWindows = new List<(string, string, string, int, long, string)>();
            //读取图纸资源
            if (jsonData.ContainsKey("objectList"))
            {
                JsonData objList = jsonData["objectList"];
                // Anything other than a JSON array under objectList leaves objWindows empty.
                if (objList != null && objList.IsArray)
                {
                    for (int firstIndex = 0; firstIndex < objList.Count; ++firstIndex)
                    {
                        JsonData firstItem = objList[firstIndex];
                        // Entries are kept only when businessType is "LiveWindow"; every other
                        // type leaves the list empty even when an objectList is present.
                        if (businessType == "LiveWindow")
                        {
                            JsonData windowList = firstItem["windowList"];
                            // An item with a missing, non-array or empty windowList adds nothing.
                            if (windowList!=null && windowList.IsArray && windowList.Count > 0)
                            {
                                // Only the first entry of each item's windowList is taken, so an
                                // objectList of three items yields at most three tuples. The local
                                // type here is the window's type and does not touch the type
                                // field, which is read further down.
                                JsonData itemData = windowList[0];
                                string type = itemData.ReadString("type");
                                string url = itemData.ReadString("fileUrl");
                                string fileName = itemData.ReadString("fileName");
                                int objectId = itemData.ReadInt("objectId");
                                long playeruid = itemData.ReadLong("playeruid");
                                string playerId = itemData.ReadString("playerId");
                                objWindows.Add((type, url, fileName, objectId, playeruid, playerId));
                            }
                        }
                    }
                }
            }
            //分支类型
            type = jsonData.ReadString("type", "singleNode");
            //当前分支索引
            branchIndex = jsonData.ReadInt("branchIndex", -1);
            //分支总数量
            branchCount = jsonData.ReadInt("branchCount");
            // Branch parent ids are collected only when branchCount is 1; for any other count,
            // branchIds stays null. When the count is 1, a missing or malformed branchList leaves
            // it empty and logs an error.
            if (branchCount == 1)
            {
                //分支父节点id序列
                branchIds = new List<int>();
                if (jsonData.ContainsKey("branchList"))
                {
                    if (jsonData["branchList"].IsArray && jsonData["branchList"].Count > 0)
                    {
                        // Only the first element of branchList is walked. Its items'
                        // parentSourceId values are kept in first-seen order without repeats, so
                        // 5, 7, 5 gives [5, 7].
                        foreach (JsonData jsonItemList in jsonData["branchList"][0])
                        {
                            int branchParentSourceId = jsonItemList.ReadInt("parentSourceId");
                            if (!branchIds.Contains(branchParentSourceId)) branchIds.Add(branchParentSourceId);
                        }
                    }
                    else
                    {
                        Debug.LogError("[Live Course] CourseInfo branchList data format error!");
                    }
                }
                else
                {
                    Debug.LogError("[Live Course] CourseInfo branchList data error!");
                }
            }
        }
    }

    //老师答题开始
    public class QuizStatusChangeInfo
    {
        //当前状态
        public string status; //[change-当前状态,isFirst是否为老师刚开启答题]
        // 答题开始时间
        public long startTime;
        // 答题结束时间
        public long endTime;

        public string dataVersion;

        //课程信息
        public CourseInfo courseInfo;

        /// <summary>
        /// The times arrive as strings and are parsed with long.TryParse, so a non-numeric value
        /// leaves 0. courseInfo is null when the message has none.
        /// </summary>
        public QuizStatusChangeInfo(JsonData jsonData)
        {
            //当前状态
            status = jsonData.ReadString("status");
            //数据版本
            dataVersion = jsonData.ReadString("dataVersion");
            // 答题开始时间
            long.TryParse(jsonData.ReadString("startTime", "0"), out startTime);
            // 答题结束时间
            long.TryParse(jsonData.ReadString("endTime", "0"), out endTime);
            //课程信息
            courseInfo = jsonData.ContainsKey("courseInfo") ? new CourseInfo(jsonData["courseInfo"]) : null;
        }
    }

    //截图开始
    public class ScreenCaptureInfo
    {
        //当前状态
        public string status; //[capture_start-当前状态]
        //摸底状态 0 非摸底，1摸底
        public int math;
        //课程信息
        public CourseInfo courseInfo;
        //答题结束后图片上传地址
        public string captureUrl;
        //直播房间id
        public string liveRoomId;

        /// <summary>
        /// courseInfo is null when the message has no courseInfo key; math is read as an integer
        /// flag.
        /// </summary>
        public ScreenCaptureInfo(JsonData jsonData)
        {
            //当前状态
            status = jsonData.ReadString("status");
            math = jsonData.ReadInt("math");
            //课程信息
            courseInfo = jsonData.ContainsKey("courseInfo") ? new CourseInfo(jsonData["courseInfo"]) : null;
            //答题结束后图片上传地址
            captureUrl = jsonData.ReadString("captureUrl");
            //直播房间id
            liveRoomId = jsonData.ReadString("liveRoomId");
        }
    }

    //题目状态心跳
    public class HeartBeatInfo
    {
        //课程信息
        public CourseInfo info;

        //题目节点心跳key集合
        public Dictionary<int, string> cachedNodesIdKeyDic = new Dictionary<int, string>();
        //题目节点心跳id集合
        public List<int> completedNodes = new List<int>();

        //答题开始时间
        public long startTime;
        //答题完成时间
        public long endTime;
        //状态设定：0 初始状态, 1 心跳状态, 2 截图状态
        public string status;
        //是否提交
        public int isCommit;
        public string dataVersion;
        
        /// <summary>
        /// Holds node ids in the order the entry keys arrive; the constructor may replace it with a
        /// copy of completedNodes.
        /// </summary>
        public List<int> entryNodes = new List<int>();

        /// <summary>
        /// Node keys are dash-separated strings whose last segment is the node id, so "q-3-12" maps
        /// to id 12. Keys whose last segment is not an integer are skipped.
        /// </summary>
        public HeartBeatInfo(JsonData jsonData)
        {
            //课程信息
            info = jsonData.ContainsKey("info") ? new CourseInfo(jsonData["info"]) : null;
            // 答题开始时间
            long.TryParse(jsonData.ReadString("startTime", "0"), out startTime);
            // 答题完成时间
            long.TryParse(jsonData.ReadString("endTime", "0"), out endTime);
            //状态设定：0 初始状态, 1 心跳状态, 2 截图状态
            status = jsonData.ReadString("status");
            //是否提交
            isCommit = jsonData.ReadInt("isCommit");
            dataVersion = jsonData.ReadString("dataVersion");
            
            // completedNodes is filled first, so its key wins in cachedNodesIdKeyDic when an id
            // appears in both lists. A repeated id overwrites the stored key but is listed only
            // once.
            if (jsonData.ContainsKey("completedNodes"))
            {
                foreach (JsonData node in jsonData["completedNodes"])
                {
                    string key = node.ToString();
                    string[] array = key.Split('-');
                    if (array.Length != 0 && int.TryParse(array[array.Length - 1], out int nodeId))
                    {
                        cachedNodesIdKeyDic[nodeId] = key;
                        if (!completedNodes.Contains(nodeId)) completedNodes.Add(nodeId);
                        if (AppDefines.IsTesting) Debug.Log($"[Live Course HeartBeat] init completedNodes node -- id: {nodeId}, key: {key}");
                    }
                }
            }
            
            if (jsonData.ContainsKey("entryNodes"))
            {
                foreach (JsonData node in jsonData["entryNodes"])
                {
                    string key = node.ToString();
                    string[] array = key.Split('-');
                    if (array.Length != 0 && int.TryParse(array[array.Length - 1], out int nodeId))
                    {
                        if (!entryNodes.Contains(nodeId)) entryNodes.Add(nodeId);
                        // Fills only ids that are not already cached, which keeps the key taken
                        // from completedNodes.
                        if (!cachedNodesIdKeyDic.ContainsKey(nodeId)) cachedNodesIdKeyDic[nodeId] = key;
                        if (AppDefines.IsTesting) Debug.Log($"[Live Course HeartBeat] init entry node -- id: {nodeId}, key: {key}");
                    }
                }
            }

            //数据校验
            if (completedNodes.Count > entryNodes.Count)
            {
                // More completed ids than entered ids cannot hold, so the entry list is replaced
                // by a copy of the completed one.
                entryNodes = new List<int>(completedNodes);
                Debug.LogError("[Live Course] Quiz heartbeat entryNodes count error !. " + jsonData.ToJson());
            }
            else
            {
                // Otherwise completedNodes must match the start of entryNodes element by element.
                // For example, completed [3, 4] against entry [3, 5, 6] mismatches at index 1, so
                // entryNodes becomes [3, 4]. After a replacement every remaining comparison
                // matches, so this loop logs at most once.
                for (int i = 0; i < completedNodes.Count; ++i)
                {
                    if (completedNodes[i] != entryNodes[i])
                    {
                        entryNodes = new List<int>(completedNodes);
                        Debug.LogError("[Live Course] Quiz heartbeat entryNodes sequenece error !. " + jsonData.ToJson());
                    }
                }
            }
        }
    }

    //答题结果数据-详情（客户端向学生端推送【答题分析状态
    public class QuizAnswerDetailInfo
    {
        //课程信息
        public CourseInfo courseInfo;
        //正确人数
        public int rightNum;

        //回答结果列表
        public List<UserDetailInfo> userDetails;

        /// <summary>
        /// courseInfo is null when absent, and userDetails stays null when the message has no
        /// userDetails key.
        /// </summary>
        public QuizAnswerDetailInfo(JsonData jsonData)
        {
            //课程信息
            courseInfo = jsonData.ContainsKey("courseInfo") ? new CourseInfo(jsonData["courseInfo"]) : null;

            rightNum = jsonData.ReadInt("rightNum");
            JsonData itemUserDetails = jsonData.ContainsKey("userDetails") ? jsonData["userDetails"] : null;
            if (itemUserDetails != null)
            {
                //回答结果列表
                userDetails = new List<UserDetailInfo>();

                foreach (JsonData item in itemUserDetails)
                {
                    UserDetailInfo info = new UserDetailInfo(item);
                    
                    // A user id of 0, which is also what an unparsable "user" string turns into,
                    // is logged and the entry is dropped.
                    if (info.user == 0)
                    {
                        Debug.LogError("[Live Course] [Quiz Answer] user id error. " + item.ToJson());
                        continue;
                    }
                    
                    userDetails.Add(info);
                }
            }
        }
    }

    //答案列表项
    public class UserDetailInfo
    {
        //id
        public long user;
        //昵称
        public string nickName;
        //学生头像
        public string avatar;
        //提交状态 0 未提交、1 已提交
        public int isCommit;
        //是否回答正确 0错误、1正确
        public int isRight;
        //回答内容，老 srcData字段
        public JsonData answer;
        //时间
        public int costSecond;
        // 分数（摸底题目才有）
        public int score;
        // 运行代码次数
        public int ideRunCnt;
        // 代码运行记录
        public string projectUrl;
        // 截图
        public string captureUrl;
        // 创建时间
        public long beginTime;
        // 是否提交 0 未提交,1 已提交
        public int isEnd;

        /// <summary>
        /// user arrives as a string and is parsed, leaving 0 on failure. answer keeps the raw
        /// JsonData node, or null when absent. projectUrl has every leading '[' and trailing ']'
        /// stripped, so "[a.json]" gives "a.json".
        /// </summary>
        public UserDetailInfo(JsonData jsonData)
        {
            //id
            long.TryParse(jsonData.ReadString("user"), out user);
            //昵称
            nickName = jsonData.ReadString("nickName");
            //学生头像
            avatar = jsonData.ReadString("avatar");
            //提交状态 0 未提交、1 已提交
            isCommit = jsonData.ReadInt("isCommit");
            //是否回答正确 0错误、1正确
            isRight = jsonData.ReadInt("isRight");
            //回答内容，老 srcData字段
            answer = jsonData.ContainsKey("answer") ? jsonData["answer"] : null;
            //分数（摸底题目才有）
            score = jsonData.ReadInt("score");
            // 运行代码次数
            ideRunCnt = jsonData.ReadInt("ideRunCnt");
            //时间
            costSecond = jsonData.ReadInt("costSecond");
            // 代码运行记录
            projectUrl = jsonData.ReadString("projectUrl").TrimStart('[').TrimEnd(']');
            // 截图
            captureUrl = jsonData.ReadString("captureUrl");
            // 创建时间
            beginTime = jsonData.ReadLong("beginTime");
            // 是否提交 0 未提交,1 已提交
            isEnd = jsonData.ReadInt("isEnd");
            
            // The stored value is the read value divided by 1000 with integer truncation, so 45300
            // becomes 45.
            costSecond = (int)(costSecond / 1000);
        }
    }

    //答题流程信息处理
    public class QuizUpdateInfo
    {
        //状态 输入了消息 inputUpdate 、 答案分析 RESULT_UPDATE、出结果 ANALYSISING 、完成答题 END_QUIZ_SUCCESS 、
        public string status;
        //课程信息
        public CourseInfo courseInfo;
        //直播房间id
        public string liveRoomId;

        public QuizUpdateInfo(JsonData jsonData)
        {
            // status is read with "resultUpdate" passed alongside the key; courseInfo is null when
            // the message has none.
            status = jsonData.ReadString("status", "resultUpdate");
            //课程信息
            courseInfo = jsonData.ContainsKey("courseInfo") ? new CourseInfo(jsonData["courseInfo"]) : null;
            //直播房间id
            liveRoomId = jsonData.ReadString("liveRoomId");
        }
    }
}
