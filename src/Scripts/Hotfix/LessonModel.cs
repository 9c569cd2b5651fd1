/*
 * Holds client-side lesson data parsed from LitJson: a recommended unit, per-level frames, list
 * rows, cached frame/detail/recommend models keyed by subject and course category, the levels of a
 * course, and two lookup tables for live classes and related extension courses. Parsing flows
 * top-down: NormalLessonFrameModel.FromJson builds one LevelFrame per array element, and
 * NormalLessonRecommend.FromJson hands its nested unitData on to LessonLevelUnitData. Most stores
 * build string keys by joining integers with underscores, so a lookup must pass the same ids in
 * the same order as the matching store call. Setting an entry replaces any earlier value for that
 * key, and null values passed to the set or add methods are ignored rather than removing entries.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A recommended unit read from JSON; ToLocationUnit turns its nested unit data into a
    /// LocationUnitData.
    /// </summary>
    public class NormalLessonRecommend : Model
    {
        public string avatar;
        public string comments;
        public int courseId;
        public string description;
        public int grade;
        public int id;
        public int level;
        public string name;
        public int userId;
        /// <summary>
        /// Created up front so FromJson and ToLocationUnit can use it even when the JSON has no
        /// "unitData" key.
        /// </summary>
        public LessonLevelUnitData unitData = new LessonLevelUnitData();

        /// <summary>
        /// Overwrites every scalar field from the named keys on each call, and a null json leaves
        /// the object unchanged. unitData is refilled only when the "unitData" key is present, so
        /// without that key the previous unit data stays.
        /// </summary>
        public void FromJson(JsonData json)
        {
            if (json == null) return;
            name = json.ReadString("name");
            avatar = json.ReadString("avatar");
            description = json.ReadString("description");
            id = json.ReadInt("id");
            level = json.ReadInt("level");
            comments = json.ReadString("comments");
            grade = json.ReadInt("grade");
            courseId = json.ReadInt("courseId");
            userId = json.ReadInt("userId");
            if (json.ContainsKey("unitData"))
            {
                unitData.FromJson(json["unitData"]);
            }
        }

        // 因为后端暂时没有虚拟单元状态机相关的内容, 所以这里装配LocationUnitData带过去
        public LocationUnitData ToLocationUnit()
        {
            // A unitId of zero or less counts as no unit, and null is returned.
            if (unitData != null && unitData.unitUser.unitId > 0)
            {
                var unitUser = unitData.unitUser;
                var location = new LocationUnitData();
                location.subjectId = unitUser.subjectId;
                location.templateId = unitUser.templateId;
                // levelId takes the unit's courseId; NormalLessonFrameModel.GetLevelFrame uses the
                // same pairing, matching a levelId against LevelFrame.courseId.
                location.levelId = unitUser.courseId;
                location.courseCategoryId = unitUser.courseCategoryId;
                location.unitId = unitUser.unitId;
                return location;
            }

            return null;
        }
    }

    /// <summary>
    /// One level of a course frame: its ids, template, level number and the ordered unit ids it
    /// contains.
    /// </summary>
    public class LevelFrame
    {
        public int courseCategoryId;
        public int courseId;
        public int level;
        public int subjectId;
        public int templateId;
        public List<int> unitIds = new List<int>();
        /// <summary>
        /// Not touched by FromJson, so it stays false until other code sets it.
        /// </summary>
        public bool liveDataRequested;

        /// <summary>
        /// Exceptions are caught and logged, so a malformed element leaves the frame holding only
        /// the fields read before the failure, and the caller's loop over the array carries on.
        /// </summary>
        public void FromJson(JsonData json)
        {
            try
            {
                courseCategoryId = json.ReadInt("courseCategoryId");
                courseId = json.ReadInt("courseId");
                level = json.ReadInt("level");
                subjectId = json.ReadInt("subjectId");
                templateId = json.ReadInt("templateId");

                // unitIds is cleared only when the key holds a value; with the key absent or null
                // the existing list is kept. Each element goes through LitJson's explicit int
                // conversion, which throws for a non-integer value and leaves the ids added so
                // far.
                if (json.ContainsKey("unitIds") && json["unitIds"] != null)
                {
                    JsonData unitIdArrayJson = json["unitIds"];
                    unitIds.Clear();
                    foreach (JsonData unitIdJson in unitIdArrayJson)
                    {
                        unitIds.Add((int) unitIdJson);
                    }
                }
            }
            catch (Exception e)
            {
                HotLog.Error("LevelFrame FromJson exception: {0}", e.ToString());
            }
        }
    }

    /// <summary>
    /// One row of a lesson list, naming the subject, course category, template and level it belongs
    /// to, plus the unit ids it shows.
    /// </summary>
    public class NormalLessonListItem
    {
        public int subjectId;
        public int ccId;
        public int templateId;
        public int levelId;
        /// <summary>
        /// Starts as Unit but is overwritten by the constructor.
        /// </summary>
        public NormalLessonListItemType itemType = NormalLessonListItemType.Unit;

        public List<int> unitIds = new List<int>();

        public NormalLessonListItem(NormalLessonListItemType itemType, int subjectId, int ccId, int templateId,
            int levelId)
        {
            this.itemType = itemType;
            this.subjectId = subjectId;
            this.ccId = ccId;
            this.templateId = templateId;
            this.levelId = levelId;
        }

        /// <summary>
        /// Copies the array into the existing list, so later changes to the caller's array do not
        /// reach this item, and references already held to unitIds see the new contents.
        /// </summary>
        public void SetUnitIds(int[] unitIds)
        {
            this.unitIds.Clear();
            this.unitIds.AddRange(unitIds);
        }
    }


    /// <summary>
    /// Cache of frame, detail and recommend models, each dictionary keyed by "{subjectId}_{ccId}";
    /// for example subject 3 with course category 12 gives "3_12".
    /// </summary>
    public class LessonDataCache
    {
        public Dictionary<string, NormalLessonFrameModel> subjectLessonFrameDic =
            new Dictionary<string, NormalLessonFrameModel>();

        public Dictionary<string, NormalLessonLevelsModel> subjectLessonDetailDic =
            new Dictionary<string, NormalLessonLevelsModel>();

        public Dictionary<string, NormalLessonRecommend> recommendDic = new Dictionary<string, NormalLessonRecommend>();

        /// <summary>
        /// Inserts or replaces the frame for the key; a null frame is ignored, so it cannot clear
        /// an entry. SetLessonDetail and SetLessonRecommend follow the same rules.
        /// </summary>
        public void SetLessonFrame(int subjectId, int ccId, NormalLessonFrameModel frame)
        {
            if (frame == null) return;

            var key = $"{subjectId}_{ccId}";
            if (!subjectLessonFrameDic.ContainsKey(key))
            {
                subjectLessonFrameDic.Add(key, frame);
            }
            else
            {
                subjectLessonFrameDic[key] = frame;
            }
        }

        public void SetLessonDetail(int subjectId, int ccId, NormalLessonLevelsModel detail)
        {
            if (detail == null) return;
            var key = $"{subjectId}_{ccId}";
            if (!subjectLessonDetailDic.ContainsKey(key))
            {
                subjectLessonDetailDic.Add(key, detail);
            }
            else
            {
                subjectLessonDetailDic[key] = detail;
            }
        }

        public void SetLessonRecommend(int subjectId, int ccId, NormalLessonRecommend recommend)
        {
            if (recommend == null) return;
            var key = $"{subjectId}_{ccId}";
            if (!recommendDic.ContainsKey(key))
            {
                recommendDic.Add(key, recommend);
            }
            else
            {
                recommendDic[key] = recommend;
            }
        }

        /// <summary>
        /// Returns null when nothing was stored for the pair; GetDetail and GetRecommend behave the
        /// same way.
        /// </summary>
        public NormalLessonFrameModel GetFrame(int subjectId, int ccId)
        {
            var key = $"{subjectId}_{ccId}";
            if (subjectLessonFrameDic.TryGetValue(key, out var data))
            {
                return data;
            }

            return null;
        }

        public NormalLessonLevelsModel GetDetail(int subjectId, int ccId)
        {
            var key = $"{subjectId}_{ccId}";
            if (subjectLessonDetailDic.TryGetValue(key, out var data))
            {
                return data;
            }

            return null;
        }

        public NormalLessonRecommend GetRecommend(int subjectId, int ccId)
        {
            var key = $"{subjectId}_{ccId}";
            if (recommendDic.TryGetValue(key, out var data))
            {
                return data;
            }

            return null;
        }
    }

    /// <summary>
    /// The ordered LevelFrames of one subject and course category, parsed from a JSON array.
    /// </summary>
    public class NormalLessonFrameModel : Model
    {
        public LevelFrame[] levelFrames = Array.Empty<LevelFrame>();

        /// <summary>
        /// Resets to an empty array first, so an empty JSON array leaves no frames from the
        /// previous parse. Each element goes through LevelFrame.FromJson, which logs its own
        /// failures, so one bad element gives a partly filled frame instead of stopping the array.
        /// </summary>
        public void FromJson(JsonData json)
        {
            levelFrames = Array.Empty<LevelFrame>();
            if (json.Count > 0)
            {
                levelFrames = new LevelFrame[json.Count];
                for (int i = 0; i < levelFrames.Length; i++)
                {
                    levelFrames[i] = new LevelFrame();
                    levelFrames[i].FromJson(json[i]);
                }
            }
        }

        /// <summary>
        /// Matches on the level number (LevelFrame.level), not on an id; the first frame in array
        /// order wins, and null means no match.
        /// </summary>
        public LevelFrame GetLevelFrameBySequence(int templateId, int courseLevel)
        {
            foreach (LevelFrame frame in levelFrames)
            {
                if (frame.templateId == templateId && frame.level == courseLevel)
                {
                    return frame;
                }
            }

            return null;
        }

        /// <summary>
        /// Bounds-checked positional access: any index outside 0 to Length-1 gives null instead of
        /// throwing.
        /// </summary>
        public LevelFrame GetLevelFrameByIndex(int index)
        {
            if (index >= 0 && index < levelFrames.Length)
            {
                return levelFrames[index];
            }

            return null;
        }

        /// <summary>
        /// Compares levelId with LevelFrame.courseId; linear search, and the first match in array
        /// order wins.
        /// </summary>
        public LevelFrame GetLevelFrame(int levelId)
        {
            foreach (LevelFrame frame in levelFrames)
            {
                if (frame.courseId == levelId)
                {
                    return frame;
                }
            }

            return null;
        }

        public LevelFrame GetLevelFrame(int templateId, int levelId)
        {
            foreach (LevelFrame frame in levelFrames)
            {
                if (frame.templateId == templateId && frame.courseId == levelId)
                {
                    return frame;
                }
            }

            return null;
        }

        /// <summary>
        /// Counts runs of consecutive frames that share a templateId and returns the zero-based run
        /// in which templateId first appears. Example: templateIds 5,5,7,9 and a query of 7: the
        /// first 5 opens run 0, the 7 opens run 1 and breaks, giving 1. With no match the loop runs
        /// to the end and returns the last run index (2 in the example); with no frames it returns
        /// -1. Since curTemplateId starts at 0, leading frames whose templateId is 0 open no run.
        /// </summary>
        public int GetTemplateIndex(int templateId)
        {
            int result = -1;
            int curTemplateId = 0;
            foreach (LevelFrame frame in levelFrames)
            {
                if (curTemplateId != frame.templateId)
                {
                    result++;
                    curTemplateId = frame.templateId;
                }

                if (templateId == frame.templateId)
                {
                    break;
                }
            }

            return result;
        }

        public void ClearData()
        {
            levelFrames = Array.Empty<LevelFrame>();
        }
    }

    /// <summary>
    /// The levels of one subject and course category, keyed by LessonLevel.id.
    /// </summary>
    public class NormalLessonLevelsModel : Model
    {
        public Dictionary<int, LessonLevel> levelsDic = new Dictionary<int, LessonLevel>();

        /// <summary>
        /// Counts as filled as soon as one level is stored.
        /// </summary>
        public override bool isFilled => levelsDic.Count > 0;

        /// <summary>
        /// Inserts or replaces by level.id; null is ignored.
        /// </summary>
        public void Add(LessonLevel level)
        {
            if (level == null) return;

            if (levelsDic.ContainsKey(level.id))
            {
                levelsDic[level.id] = level;
            }
            else
                levelsDic.Add(level.id, level);
        }

        public LessonLevel GetLevel(int levelId)
        {
            if (levelsDic.ContainsKey(levelId)) return levelsDic[levelId];
            return null;
        }

        /// <summary>
        /// Uses the courseLevel of the first unit's user data when the level has units, and falls
        /// back to LessonLevel.level only when it has none. Values are walked in Dictionary order,
        /// which the Dictionary contract does not fix, so when several levels match, the one
        /// returned is not tied to insertion order.
        /// </summary>
        public LessonLevel GetLevelByCourseLevel(int templateId, int courseLevel)
        {
            foreach (LessonLevel level in levelsDic.Values)
            {
                if (level.templateId == templateId)
                {
                    if (level.unitsData.Length == 0)
                    {
                        if (level.level == courseLevel)
                        {
                            return level;
                        }
                    }
                    else
                    {
                        if (level.unitsData[0].unitUser.courseLevel == courseLevel)
                        {
                            return level;
                        }
                    }
                }
            }

            return null;
        }

        public void ClearData()
        {
            levelsDic.Clear();
        }

        /// <summary>
        /// Flags every stored level as dirty; the levels stay in the dictionary.
        /// </summary>
        public void SetDirty()
        {
            foreach (LessonLevel level in levelsDic.Values)
            {
                level.isDirty = true;
            }
        }
    }

    /// <summary>
    /// Live class info per unit, keyed by "{templateId}_{courseLevel}_{unitSequence}"; for example
    /// template 4, level 2, unit 7 gives "4_2_7".
    /// </summary>
    public class LessonRelatedLiveModel : Model
    {
        public Dictionary<string, LiveClassInfo> liveClassDic = new Dictionary<string, LiveClassInfo>();
        public override bool isNetwork => false;
        public override bool isFilled => liveClassDic.Count > 0;

        /// <summary>
        /// Inserts or replaces; a null liveClass is ignored.
        /// </summary>
        public void Set(int templateId, int courseLevel, int unitSequence, LiveClassInfo liveClass)
        {
            if (liveClass == null)
            {
                return;
            }

            var key = $"{templateId}_{courseLevel}_{unitSequence}";
            if (liveClassDic.ContainsKey(key))
            {
                liveClassDic[key] = liveClass;
            }
            else
                liveClassDic.Add(key, liveClass);
        }

        /// <summary>
        /// While the quest manager reports a weekly quest this returns null, which hides cached
        /// live classes without removing them. The AppProxy is fetched by name on each call, and if
        /// that lookup yields no AppProxy the quest check is skipped.
        /// </summary>
        public LiveClassInfo Get(int templateId, int courseLevel, int unitSequence)
        {
            var appProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (appProxy != null && appProxy.QuestManager.IsInWeeklyQuest())
            {
                return null;
            }
            
            var key = $"{templateId}_{courseLevel}_{unitSequence}";
            if (liveClassDic.TryGetValue(key, out var value))
            {
                return value;
            }

            return null;
        }
    }

    /// <summary>
    /// Related extension courses keyed by
    /// "{relatedTemplateId}_{relatedCourseLevel}_{relatedUnitSequence}", plus the time of the last
    /// request per template and level.
    /// </summary>
    public class RelatedExtendCourseModel : Model
    {
        public Dictionary<string, LessonData> relatedCourseDic = new Dictionary<string, LessonData>();
        /// <summary>
        /// Keyed by "{templateId}_{levelSeq}", only two parts, kept apart from the three-part
        /// course keys.
        /// </summary>
        private readonly Dictionary<string, long> requestTimeDic = new();
        public override bool isNetwork => false;
        public override bool isFilled => relatedCourseDic.Count > 0;

        /// <summary>
        /// Returns the stored timestamp, or -1000 when no request was recorded for the pair.
        /// </summary>
        public long GetRequestTime(int templateId, int levelSeq)
        {
            var key = $"{templateId}_{levelSeq}";
            if (requestTimeDic.TryGetValue(key, out var result))
            {
                return result;
            }
            return -1000;
        }
        
        /// <summary>
        /// Overwrites any earlier time for the same pair.
        /// </summary>
        public void AddRequestTime(int templateId, int levelSeq, long timeStamp)
        {
            var key = $"{templateId}_{levelSeq}";
            requestTimeDic[key] = timeStamp;
        }
        
        /// <summary>
        /// The key comes from the course's own related fields, so Get finds it only when called
        /// with its relatedTemplateId, relatedCourseLevel and relatedUnitSequence. Null is ignored.
        /// </summary>
        public void Add(LessonData relatedCourse)
        {
            if (relatedCourse == null)
            {
                return;
            }

            var key = $"{relatedCourse.relatedTemplateId}_{relatedCourse.relatedCourseLevel}_{relatedCourse.relatedUnitSequence}";
            if (relatedCourseDic.ContainsKey(key))
            {
                relatedCourseDic[key] = relatedCourse;
            }
            else
                relatedCourseDic.Add(key, relatedCourse);
        }

        public LessonData Get(int templateId, int courseLevel, int unitSequence)
        {
            var key = $"{templateId}_{courseLevel}_{unitSequence}";
            if (relatedCourseDic.TryGetValue(key, out var value))
            {
                return value;
            }

            return null;
        }

        /// <summary>
        /// Keys are gathered first and removed in a second loop, because removing from a Dictionary
        /// while enumerating it throws.
        /// </summary>
        public void DeleteCourseLevel(int templateId, int courseLevel)
        {
            List<string> shouldDeleteIds = new List<string>();
            foreach (var kv in relatedCourseDic)
            {
                var data = relatedCourseDic[kv.Key];
                if (data.relatedTemplateId == templateId && data.relatedCourseLevel == courseLevel)
                {
                    shouldDeleteIds.Add(kv.Key);
                }
            }
            foreach (var id in shouldDeleteIds)
            {
                relatedCourseDic.Remove(id);
            }
        }

        /// <summary>
        /// Returns a new list, empty when nothing matches, in Dictionary enumeration order.
        /// </summary>
        public List<LessonData> GetExtendCourses(int templateId, int courseLevel)
        {
            List<LessonData> result = new List<LessonData>();
            foreach (var kv in relatedCourseDic)
            {
                var data = kv.Value;
                if (data.relatedTemplateId == templateId && data.relatedCourseLevel == courseLevel)
                {
                    result.Add(data);
                }
            }
            return result;
        }

        /// <summary>
        /// Removing a key that is not present does nothing.
        /// </summary>
        public void RemoveLesson(int templateId, int courseLevel, int unitSequence)
        {
            var key = $"{templateId}_{courseLevel}_{unitSequence}";
            relatedCourseDic.Remove(key);
        }

        /// <summary>
        /// Drops every course whose cardStatus is exactly "DONE" (ordinal, case-sensitive), with
        /// the same two-pass removal as DeleteCourseLevel.
        /// </summary>
        public void RemoveFinishedLesson()
        {
            var shouldDeleteIds = new List<string>();
            foreach (var kv in relatedCourseDic)
            {
                var value = kv.Value;
                if (value.cardStatus == "DONE")
                {
                    shouldDeleteIds.Add(kv.Key);
                }
            }

            foreach (var id in shouldDeleteIds)
            {
                relatedCourseDic.Remove(id);
            }
        }
    }
}
