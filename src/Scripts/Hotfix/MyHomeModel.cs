/*
 * Defines plain data objects filled from server JSON or push parameters, plus one request builder.
 * Several classes have a static TryParse that copies each key that is present with an explicit
 * cast, leaves absent keys at their defaults, and on any exception returns null rather than a
 * partly filled object, most of them after logging. LocationUnitData parses from either a string
 * dictionary or JSON without catching errors. SubjectRequest goes the other way and turns its
 * fields into a JSON request body. TreasureBoxData also picks a reward tier from its
 * rewardCountMap by elapsed time.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// VIP单个入口类
    /// </summary>
    public class VIPEntryItem
    {
        /// <summary>
        /// 模块Id
        /// </summary>
        public int modeId;

        /// <summary>
        /// 描述
        /// </summary>
        public string desc;

        /// <summary>
        /// 是否可进入
        /// </summary>
        public bool canEnter;

        /// <summary>
        /// 标题
        /// </summary>
        public string title;

        /// <summary>
        /// 文本
        /// </summary>
        public string text;

        /// <summary>
        /// 解析VIP入口类单个条目
        /// </summary>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        public static VIPEntryItem TryParse(JsonData jsonData)
        {
            // A key whose JSON value has another type makes its cast throw, so one bad field loses
            // the whole item.
            try
            {
                VIPEntryItem item = new VIPEntryItem();
                if (jsonData.ContainsKey("modeId")) item.modeId = (int)jsonData["modeId"];
                if (jsonData.ContainsKey("desc")) item.desc = (string)jsonData["desc"];
                if (jsonData.ContainsKey("canEnter")) item.canEnter = (bool)jsonData["canEnter"];
                if (jsonData.ContainsKey("title")) item.title = (string)jsonData["title"];
                if (jsonData.ContainsKey("text")) item.text = (string)jsonData["text"];
                return item;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("VIPEntryItem TryParse exception : {0}", e.Message);
                return null;
            }
        }
    }

  

    /// <summary>
    /// 定位单元数据（用于推送跳转）
    /// </summary>
    public class LocationUnitData
    {
        /// <summary>
        /// 学科id
        /// </summary>
        public int subjectId;

        /// <summary>
        /// 阶段id
        /// </summary>
        public int templateId;

        /// <summary>
        /// 课时id
        /// </summary>
        public int levelId;

        /// <summary>
        /// 单元Id
        /// </summary>
        public int unitId;

        /// <summary>
        /// 是否自动进入
        /// </summary>
        public bool autoEnter;

        /// <summary>
        /// 是否解锁
        /// </summary>
        public bool unlocked;
        
        /// <summary>
        ///  课程分类ccId
        /// </summary>
        public int courseCategoryId;
        
        /// <summary>
        /// 课程分类类型
        /// One2Two(0),
        /// One2Many(1),
        /// OneVip(2),
        /// LittleClass(3),
        /// QuestionClass(4),
        /// SmallLoopClass(5),
        /// GrayScaleTestClass(6),
        /// RecombinationClass(7);
        /// </summary>
        public int categoryType;
        
        /// <summary>
        /// LiveCourseInfo相关
        /// </summary>
        public LiveCourseInfo liveCourseInfo;

        /// <summary>
        /// 是否是从班级进来的
        /// </summary>
        public bool fromClass;
        
        /// <summary>
        /// 是否处于当前单元
        /// </summary>
        public bool isHere;

        /// <summary>
        /// 是否自动跳转到课时
        /// </summary>
        public bool autoJumpToChapter;
        
        /// <summary>
        /// Reads only the five id fields; the flags, categoryType and liveCourseInfo stay at their
        /// defaults. int.Parse throws on a non-numeric value, and nothing here catches it.
        /// </summary>
        public static LocationUnitData Parse(Dictionary<string, string> parameters)
        {
            if(parameters == null) return null;
            
            LocationUnitData data = new LocationUnitData();
            if (parameters.TryGetValue("subjectId", out var subjectId))
            {
                data.subjectId = int.Parse(subjectId);
            }
            if (parameters.TryGetValue("templateId", out var templateId))
            {
                data.templateId = int.Parse(templateId);
            }
            if (parameters.TryGetValue("levelId", out var levelId))
            {
                data.levelId = int.Parse(levelId);
            }
            if (parameters.TryGetValue("unitId", out var unitId))
            {
                data.unitId = int.Parse(unitId);
            }
            if (parameters.TryGetValue("courseCategoryId", out var courseCategoryId))
            {
                data.courseCategoryId = int.Parse(courseCategoryId);
            }

            return data;
        }

        /// <summary>
        /// Example: subjectId 3, templateId 7, levelId 12 and no unitId leave unitId at 0, so this
        /// is false. courseCategoryId is not checked.
        /// </summary>
        public bool isValid() => subjectId > 0 && templateId > 0 && levelId > 0 && unitId > 0;
        
        /// <summary>
        /// Reads the same five fields as the dictionary overload; a cast that fails on a mistyped
        /// value propagates to the caller.
        /// </summary>
        public static LocationUnitData Parse(JsonData jsonData)
        {
            if(jsonData == null) return null;
            
            LocationUnitData data = new LocationUnitData();
            if(jsonData.ContainsKey("subjectId")) data.subjectId = (int)jsonData["subjectId"];
            if(jsonData.ContainsKey("templateId")) data.templateId = (int)jsonData["templateId"];
            if(jsonData.ContainsKey("levelId")) data.levelId = (int)jsonData["levelId"];
            if(jsonData.ContainsKey("unitId")) data.unitId = (int)jsonData["unitId"];
            if(jsonData.ContainsKey("courseCategoryId")) data.courseCategoryId = (int)jsonData["courseCategoryId"];

            return data;
        }
        
        /// <summary>
        /// 当前所处单元是否是指定的单元
        /// </summary>
        /// <param name="templateId"></param>
        /// <param name="levelId"></param>
        /// <param name="unitId"></param>
        /// <returns></returns>
        public bool IsHereUnit(int templateId, int levelId, int unitId)
        {
            // False whenever isHere is unset, however the ids compare; subjectId is not part of
            // the match.
            return isHere && (this.templateId == templateId && this.levelId == levelId && this.unitId == unitId);
        }

        public override string ToString()
        {
            // courseCategoryId and the flags are left out of this text.
            return $"subjectId:{subjectId}, templateId:{templateId}, levelId:{levelId}, unitId:{unitId}";
        }
    }
    
     /// <summary>
    /// 下节课推荐进的课
    /// </summary>
    public class LeaveClassRecommendUnit
    {
        /// <summary>
        /// 班级id(没有班级0)
        /// </summary>
        public int classId;

        /// <summary>
        /// 学生id
        /// </summary>
        public int userId;

        /// <summary>
        /// 学科
        /// </summary>
        public int subjectId;

        /// <summary>
        /// 课时
        /// </summary>
        public int courseLevel;

        /// <summary>
        /// 课程id，MC2使用，MC3不适用
        /// </summary>
        public int courseId;

        /// <summary>
        /// 课时下的课程id
        /// </summary>
        public int unitId;

        /// <summary>
        /// 课时下的课程顺序
        /// </summary>
        public int unitSequence;

        /// <summary>
        /// 上课时间
        /// </summary>
        public long courseTime;

        /// <summary>
        /// 开课时间
        /// </summary>
        public long courseOpenTime;

        /// <summary>
        /// 阶段id
        /// </summary>
        public int templateId;

        /// <summary>
        /// 分类id
        /// </summary>
        public int courseCategoryId;

        /// <summary>
        /// 课程名
        /// </summary>
        public string unitName;

        /// <summary>
        /// 是否解锁
        /// </summary>
        public bool isUnlock;

        //MC3 的游戏类型
        public string unitContentType;

        public string forwardType;  //1 网页 0 原生url

        public string subjectName;

        /// <summary>
        /// 解析推荐课程单个条目
        /// </summary>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        public static LeaveClassRecommendUnit TryParse(JsonData jsonData)
        {
            try
            {
                // subjectName is not read from JSON and stays null after parsing.
                LeaveClassRecommendUnit item = new LeaveClassRecommendUnit();
                if (jsonData.ContainsKey("classId")) item.classId = (int)jsonData["classId"];
                if (jsonData.ContainsKey("userId")) item.userId = (int)jsonData["userId"];
                if (jsonData.ContainsKey("subjectId")) item.subjectId = (int)jsonData["subjectId"];
                if (jsonData.ContainsKey("courseLevel")) item.courseLevel = (int)jsonData["courseLevel"];
                if (jsonData.ContainsKey("courseId")) item.courseId = (int)jsonData["courseId"];
                if (jsonData.ContainsKey("unitId")) item.unitId = (int)jsonData["unitId"];
                if (jsonData.ContainsKey("unitSequence")) item.unitSequence = (int)jsonData["unitSequence"];
                // courseTime and courseOpenTime use long casts; the other numeric keys use int.
                if (jsonData.ContainsKey("courseTime")) item.courseTime = (long)jsonData["courseTime"];
                if (jsonData.ContainsKey("courseOpenTime")) item.courseOpenTime = (long)jsonData["courseOpenTime"];
                if (jsonData.ContainsKey("templateId")) item.templateId = (int)jsonData["templateId"];
                if (jsonData.ContainsKey("courseCategoryId")) item.courseCategoryId = (int)jsonData["courseCategoryId"];
                if (jsonData.ContainsKey("unitName")) item.unitName = (string)jsonData["unitName"];
                if (jsonData.ContainsKey("isUnlock")) item.isUnlock = (bool)jsonData["isUnlock"];
                if (jsonData.ContainsKey("unitContentType")) item.unitContentType = (string)jsonData["unitContentType"];
                if (jsonData.ContainsKey("forwardType")) item.forwardType = (string)jsonData["forwardType"];
                return item;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("VIPEntryItem TryParse exception : {0}", e.Message);
                return null;
            }
        }
    }
    

    // 后端仅返回部分字段
    public class HomeworkReddot
    {
        public int homeworkId;
        public int subjectId;
        public int courseCategoryId;
        public int templateId;
        public int courseId;
        public long finishTime;
        public int unitId;
        public int questionId;
        public string examPaperType;

        /// <summary>
        /// Absent fields stay 0 or null, which a caller cannot tell apart from a real 0 sent by the
        /// server.
        /// </summary>
        public static HomeworkReddot TryParse(JsonData jsonData)
        {
            try
            {
                HomeworkReddot item = new HomeworkReddot();

                if (jsonData.ContainsKey("homeworkId")) item.homeworkId = (int)jsonData["homeworkId"];
                if (jsonData.ContainsKey("subjectId")) item.subjectId = (int)jsonData["subjectId"];
                if (jsonData.ContainsKey("courseCategoryId")) item.courseCategoryId = (int)jsonData["courseCategoryId"];
                if (jsonData.ContainsKey("templateId")) item.templateId = (int)jsonData["templateId"];
                if (jsonData.ContainsKey("courseId")) item.courseId = (int)jsonData["courseId"];
                if (jsonData.ContainsKey("finishTime")) item.finishTime = (long)jsonData["finishTime"];
                if (jsonData.ContainsKey("unitId")) item.unitId = (int)jsonData["unitId"];
                if (jsonData.ContainsKey("questionId")) item.questionId = (int)jsonData["questionId"];
                if (jsonData.ContainsKey("examPaperType")) item.examPaperType = (string)jsonData["examPaperType"];

                return item;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("HomeworkReddot TryParse exception : {0}", e.Message);
                return null;
            }
        }
    }
    
    /// <summary>
    /// 购课场景查看课程表用到的数据，支持不同学科不同课程
    /// </summary>
    public class SubjectRequest
    {
        public int subjectId;

        /// <summary>The class asked about (0 when the request is for the subject as a whole).</summary>
        public int classId;

        /// <summary>The class's learning template (0 when none is given).</summary>
        public int templateId;

        public int[] ccIds;

        public string[] unitContentTypes;

        /// <summary>
        /// Sets only subjectId, ccIds and unitContentTypes; classId and templateId stay 0 unless
        /// assigned afterwards.
        /// </summary>
        public SubjectRequest(int subjectId, int[] ccids, string[] unitContentTypes)
        {
            this.subjectId = subjectId;
            this.ccIds = ccids;
            this.unitContentTypes = unitContentTypes;
        }

        /// <summary>
        /// Writes only subjectId, ccIds and unitContentTypes; classId and templateId are never
        /// sent. Example: subjectId 2, ccIds {5, 6} and null types give
        /// {"subjectId":2,"ccIds":[5,6],"unitContentTypes":[]}.
        /// </summary>
        public JsonData ToJsonData()
        {
            JsonData jsonData = new JsonData();

            jsonData["subjectId"] = subjectId;

            JsonData arrayJsonData = new JsonData();
            // Setting the array type up front makes a null or empty ccIds still serialize as an
            // empty array; the same is done for unitContentTypes below.
            arrayJsonData.SetJsonType(JsonType.Array);
            if (this.ccIds != null)
            {
                foreach (var ccid in this.ccIds)
                {
                    arrayJsonData.Add(ccid);
                }
            }

            jsonData["ccIds"] = arrayJsonData;

            JsonData contenttype = new JsonData();
            contenttype.SetJsonType(JsonType.Array);
            if (this.unitContentTypes != null)
            {
                foreach (var contenttypeItem in this.unitContentTypes)
                {
                    contenttype.Add(contenttypeItem);
                }
            }

            jsonData["unitContentTypes"] = contenttype;

            return jsonData;
        }
    }

    // 服务端返回的奖励档次的数据结构
    public class RewardCountCell
    {
        /// <summary>
        /// GetRewardCountCell multiplies these by 1000 before comparing them with milliseconds, so
        /// they are read as seconds.
        /// </summary>
        public long min_duration;
        public long max_duration;
        public int count;

        /// <summary>
        /// Any exception gives null with no log, and TreasureBoxData.TryParse then skips that tier.
        /// </summary>
        public static RewardCountCell TryParse(JsonData jsonData)
        {
            try
            {
                RewardCountCell item = new RewardCountCell();
                item.min_duration = jsonData.ReadLong("min_duration");
                item.max_duration = jsonData.ReadLong("max_duration");
                item.count = jsonData.ReadInt("count");

                return item;
            }
            catch
            {
                return null;
            }
        }
    }
    public class TreasureBoxData
    {
        public bool isHit;
        public string keyName;
        public string checkType;
        public long userId;      // 用户编号
        public int subjectId;    // 科目ID
        public int classId;      // 班级ID
        public int unitId;       // 单元ID
        public int chapterId;    // 课时ID
        public int eventType;
        public string rewardMode;
        public int rewardType;
        public int rewardCount;
        public JsonData rewardList;
        /// <summary>
        /// True once marked opened locally, or once the server's rewardList holds at least one
        /// element.
        /// </summary>
        public bool isOpened
        {
            get { return this.isLocalOpened || (this.rewardList != null && this.rewardList.Count != 0); }
        }
        /// <summary>
        /// Reward tiers in server order; GetRewardCountCell returns the first one that covers a
        /// duration.
        /// </summary>
        public List<RewardCountCell> rewardCountMap = new List<RewardCountCell>();
        /// <summary>
        /// When set, isOpened reports true regardless of rewardList.
        /// </summary>
        public bool isLocalOpened = false;

        /// <summary>The boxes left to open, as the learning data counts them.</summary>
        public int left;
        /// <summary>When the count was last updated (second timestamp).</summary>
        public int lastUpdateTimestamp;
        /// <summary>True when the count could not be had from the server nor the cache.</summary>
        public bool isNetworkFailed;

        /// <summary>
        /// Used by TryParse; left, lastUpdateTimestamp and isNetworkFailed stay at their defaults.
        /// </summary>
        public TreasureBoxData()
        {
        }

        /// <summary>A count of boxes left, updated at <paramref name="lastUpdateTimestamp"/>.</summary>
        public TreasureBoxData(int left, int lastUpdateTimestamp, bool isNetworkFailed = false)
        {
            this.left = left;
            this.lastUpdateTimestamp = lastUpdateTimestamp;
            this.isNetworkFailed = isNetworkFailed;
        }

        /// <summary>
        /// Negative input is clamped to 0 first. Both bounds are inclusive, so with tiers [0, 300]
        /// and [300, 600] seconds, 300000 ms matches the first tier and 450000 ms the second, while
        /// 700000 ms matches none and returns null.
        /// </summary>
        public RewardCountCell GetRewardCountCell(long unitOpenedMilliseconds)
        {
            if (unitOpenedMilliseconds < 0)
            {
                unitOpenedMilliseconds = 0;
            }

            foreach (var cell in this.rewardCountMap)
            {
                if (cell.min_duration * 1000 <= unitOpenedMilliseconds && unitOpenedMilliseconds <= cell.max_duration * 1000)
                {
                    return cell;
                }
            }

            return null;
        }
        public static TreasureBoxData TryParse(JsonData jsonData)
        {
            try
            {
                TreasureBoxData item = new TreasureBoxData();

                if (jsonData.ContainsKey("isHit")) item.isHit = (bool)jsonData["isHit"];
                if (jsonData.ContainsKey("keyName")) item.keyName = (string)jsonData["keyName"];
                if (jsonData.ContainsKey("checkType")) item.checkType = (string)jsonData["checkType"];
                // userId is read as a long, unlike the int ids around it.
                if (jsonData.ContainsKey("userId")) item.userId = (long)jsonData["userId"];
                if (jsonData.ContainsKey("subjectId")) item.subjectId = (int)jsonData["subjectId"];
                if (jsonData.ContainsKey("unitId")) item.unitId = (int)jsonData["unitId"];
                if (jsonData.ContainsKey("chapterId")) item.chapterId = (int)jsonData["chapterId"];
                if (jsonData.ContainsKey("classId")) item.classId = (int)jsonData["classId"];
                if (jsonData.ContainsKey("eventType")) item.eventType = (int)jsonData["eventType"];
                if (jsonData.ContainsKey("rewardMode")) item.rewardMode = (string)jsonData["rewardMode"];
                if (jsonData.ContainsKey("rewardType")) item.rewardType = (int)jsonData["rewardType"];
                if (jsonData.ContainsKey("rewardCount")) item.rewardCount = (int)jsonData["rewardCount"];
                if (jsonData.ContainsKey("rewardList")) item.rewardList = jsonData["rewardList"];
                if (jsonData.ContainsKey("rewardCountMap"))
                {
                    // 当前一节课预计会获得的奖励金钥匙（奖励档次）
                    var data = jsonData["rewardCountMap"];
                    // A missing or non-array rewardCountMap leaves the list empty; entries that
                    // fail RewardCountCell.TryParse are dropped, and the rest keep their order.
                    if (data != null && data.IsArray)
                    {
                        foreach (JsonData json in data)
                        {
                            var scope = RewardCountCell.TryParse(json);
                            if (scope != null)
                            {
                                item.rewardCountMap.Add(scope);
                            }
                        }
                    }
                }
                return item;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("HomeworkReddot TryParse exception : {0}", e.Message);
                return null;
            }
        }
    }
    
    /// <summary>
    /// Adds no members; TreasureBoxData.TryParse creates the base type, so it never yields this
    /// subclass.
    /// </summary>
    public class AttendClassGoldRewardConfig : TreasureBoxData
    {
        
    }

    public class UserOrderGrade
    {
        public int grade;
        public int originGrade;

        /// <summary>
        /// Both grades start at int.MinValue. Default is one shared, writable instance, so changing
        /// its fields changes it for every reader.
        /// </summary>
        public static UserOrderGrade Default = new UserOrderGrade
        {
            grade = int.MinValue,
            originGrade = int.MinValue
        };
    }

    public class AIDogData
    {
        public bool faceRecorded;
    }
}
