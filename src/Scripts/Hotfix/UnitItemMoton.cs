/*
 * Holds one unit of a course level, and the level that groups such units. CourseLevel.TryParse
 * reads the level's own id, name and sequence. TryParseUnits then builds a UnitItemMoton per entry
 * of "userLevelUnitItems", stamps the level's subject, id, template, category and sequence onto
 * each, and sorts them by sequence. Unit details, live classes and related extended lessons live
 * in per-level dictionaries. UnitItemMoton derives display values such as CompletePercent and
 * ClassCenterName from its parsed fields, and GetCourseOutline reads the course loaded in the
 * player.
 */
using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework;
using VeryFS.Framework.Runtime;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class UnitItemMoton
    {
        /// <summary>
        /// The fields from here to extendedLessonId are not read by TryParse, and the copy
        /// constructor copies only courseLevel among them.
        /// </summary>
        public string fromViewName;
        public bool studyHere;
        public int courseLevel;
        public bool extendLesson;
        public int categoryType;
        public LessonLevelUnitData lessonLevelUnitData;
        public long teacherId;
        public bool autoJumpToChapter;
        public int extendedLessonCategoryId = 0;
        public int extendedLessonId = 0;

        public int unitId;
        public string name;
        public int sequence = 0;
        public int clientSequence;
        public bool locked;
        public long beginTime;
        public int unitType;
        public string unitContentType = "";
        public string avatar;
        public int classId = 0;
        public bool finishFlag;
        public bool isCurr;
        public string description;
        public string ext;
        public int subjectId;
        public int templateId;
        public int levelId;
        public long firstAttendTime;
        public int completePercent;
        public int categoryId;
        public int learningReportType;
        /// <summary>
        /// The value stays -1 when the unit data has no "version" key, and version wraps whatever
        /// value is stored here.
        /// </summary>
        public int unitVersion = -1;

        /// <summary>The unit's course version, made from <see cref="unitVersion"/>.</summary>
        public CourseVersion version
        {
            get { return new CourseVersion(unitVersion); }
        }
        /// <summary>
        /// Not filled by TryParse; IsLowAge reads it and gives false while it is null.
        /// </summary>
        public UnitItemDetailInfo detailInfo;
        public int unitShowType;
        /// <summary>Whether the unit is of the elite (honour) teaching material.</summary>
        public bool isHonor;
        /// <summary>The unit's learning type (0: the usual).</summary>
        public int learningType;
        public UnitShowName unitShowName;

        /// <summary>
        /// The parsed tag behind unitContentSubjectIdTag, used only when no lesson unit info is
        /// attached.
        /// </summary>
        private int _unitContentSubjectIdTag;

        public UnitItemMoton()
        {
        }

        /// <summary>A copy of <paramref name="other"/>'s unit data (not its detail or lesson data).</summary>
        public UnitItemMoton(UnitItemMoton other)
        {
            // Not copied: the fields above the id block apart from courseLevel, plus detailInfo,
            // isHonor, learningType, totalChapter and completeChapter; these keep their defaults
            // in the copy.
            unitId = other.unitId;
            name = other.name;
            sequence = other.sequence;
            clientSequence = other.clientSequence;
            locked = other.locked;
            beginTime = other.beginTime;
            unitType = other.unitType;
            unitContentType = other.unitContentType;
            avatar = other.avatar;
            classId = other.classId;
            finishFlag = other.finishFlag;
            isCurr = other.isCurr;
            description = other.description;
            ext = other.ext;
            subjectId = other.subjectId;
            templateId = other.templateId;
            levelId = other.levelId;
            firstAttendTime = other.firstAttendTime;
            completePercent = other.completePercent;
            categoryId = other.categoryId;
            courseLevel = other.courseLevel;
            learningReportType = other.learningReportType;
            unitVersion = other.unitVersion;
            unitShowType = other.unitShowType;
            // UnitShowName is a class, so the copy shares the same UnitShowName object as other.
            unitShowName = other.unitShowName;
            _unitContentSubjectIdTag = other._unitContentSubjectIdTag;
        }

        /// <summary>
        /// These counts feed CompletePercent for subject 1 units; TryParse sets neither of them.
        /// </summary>
        public int totalChapter { get; set; }
        public int completeChapter { get; set; }

        public int unitContentSubjectIdTag
        {
            get
            {
                // Prefers the tag of the attached lesson unit info. The parsed tag is the fallback
                // when either link is null.
                if (lessonLevelUnitData != null && lessonLevelUnitData.unitInfo != null)
                    return lessonLevelUnitData.unitInfo.unitContentSubjectIdTag;
                return _unitContentSubjectIdTag;
            }
        }

        public int CompletePercent
        {
            get
            {
                // For subject 1 the percent comes from the chapter counts with integer division,
                // so 3 of 7 gives 300 / 7 = 42, and a zero total gives 0. Other subjects use the
                // server's completePercent.
                if (subjectId == 1)
                {
                    return totalChapter == 0 ? 0 : completeChapter * 100 / totalChapter;
                }

                return completePercent;
            }
        }

        /// <summary>
        /// Some keys differ from the field names: "lock" fills locked, "curr" fills isCurr and
        /// "version" fills unitVersion. subjectId, levelId, templateId, categoryId and courseLevel
        /// are not read here; CourseLevel.TryParseUnits sets them after this call.
        /// </summary>
        public bool TryParse(JsonData jsonData)
        {
            try
            {
                if (jsonData.ContainsKey("unitId")) unitId = (int) jsonData["unitId"];
                if (jsonData.ContainsKey("name")) name = (string) jsonData["name"];
                if (jsonData.ContainsKey("sequence")) sequence = (int) jsonData["sequence"];
                if (jsonData.ContainsKey("lock")) locked = (bool) jsonData["lock"];
                if (jsonData.ContainsKey("beginTime")) beginTime = (long) jsonData["beginTime"];
                if (jsonData.ContainsKey("unitType")) unitType = (int) jsonData["unitType"];
                if (jsonData.ContainsKey("unitContentType")) unitContentType = (string) jsonData["unitContentType"];
                if (jsonData.ContainsKey("avatar")) avatar = (string) jsonData["avatar"];
                if (jsonData.ContainsKey("classId")) classId = (int) jsonData["classId"];
                if (jsonData.ContainsKey("finishFlag")) finishFlag = (bool) jsonData["finishFlag"];
                if (jsonData.ContainsKey("curr")) isCurr = (bool) jsonData["curr"];
                if (jsonData.ContainsKey("description")) description = (string) jsonData["description"];
                if (jsonData.ContainsKey("firstAttendTime")) firstAttendTime = (long) jsonData["firstAttendTime"];
                if (jsonData.ContainsKey("completePercent")) completePercent = (int) jsonData["completePercent"];
                if (jsonData.ContainsKey("unitShowName")) unitShowName = UnitShowName.TryParse(jsonData["unitShowName"]);
                if (jsonData.ContainsKey("version")) unitVersion = (int) jsonData["version"];
                // Unlike the fields above, the tag is assigned on every call, with 0 passed as the
                // fallback.
                _unitContentSubjectIdTag = jsonData.ReadInt("unitContentSubjectIdTag", 0);

                return true;
            }
            catch (Exception e)
            {
                HotLog.Error("UnitItemMoton TryParse error : " + e.Message);
                return false;
            }
        }

        public string ClassCenterName
        {
            get
            {
                var showName = name;
                // The level-list label replaces the plain name only when it is non-empty. A null
                // UnitShowName or an empty label falls back to name.
                if (unitShowName != null && !string.IsNullOrEmpty(unitShowName.levelUnitList))
                {
                    showName = unitShowName.levelUnitList;
                }

                return showName;
            }
        }

        public bool IsLowAge()
        {
            if (detailInfo != null)
                return detailInfo.useLowAgeUI;

            return false;
        }

        /// <summary>
        /// The scene nodes of this unit's course in sequence order, when that course is the one
        /// loaded in the player; null otherwise.
        /// </summary>
        public List<Dravilix.Morton3D.Player.Config.CourseNode> GetCourseOutline()
        {
            var courseProxy = Proxies.CourseProxy.Instance;
            var course = courseProxy?.Player?.Course;
            // The outline is built only when the player has a loaded course, a learning proxy
            // exists, and that proxy's UnitId equals this unit's id.
            if (course == null || courseProxy.LearningProxy == null || courseProxy.LearningProxy.UnitId != unitId)
                return null;
            var nodes = Dravilix.Morton3D.Player.Config.CourseNode.GetAllNodes(course.startNode);
            if (nodes == null)
                return null;
            var outline = new List<Dravilix.Morton3D.Player.Config.CourseNode>();
            foreach (var node in nodes)
            {
                if (node.nodeType == Dravilix.Morton3D.Player.Config.CourseNode.Type.Scene)
                    outline.Add(node);
            }
            // Only Scene nodes are kept, ordered by ascending sequenceNo. List.Sort is not stable,
            // so nodes with equal sequenceNo may come out in either order.
            outline.Sort((a, b) => a.sequenceNo.CompareTo(b.sequenceNo));
            return outline;
        }
    }

    /// <summary>
    /// A course level: its units in sequence order, plus per-unit caches keyed by unit id or, for
    /// related extended lessons, by unit sequence.
    /// </summary>
    public class CourseLevel
    {
        public int id;
        public string name;
        public int sequence; // 课程级别排序号
        
        public bool isCurrent;
        public int subjectId;
        public int templateId;
        public int courseCategoryId;

        /// <summary>The level's course category as the course database names it.</summary>
        public string CcId { get; set; }

        /// <summary>The level's content.</summary>
        public string Content { get; set; }

        /// <summary>The kind of module the level is.</summary>
        public int LevelType { get; set; }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public List<UnitItemMoton> Units
        {
            get { return units; }
            // Assigning null stores a new empty list, so a value set through Units is never null.
            set { units = value ?? new List<UnitItemMoton>(); }
        }
        
        public UnitItemMoton GetUnitByIndex(int index)
        {
            // Out-of-range indices, negatives included, give null instead of throwing.
            if (index >= 0 && index < units.Count)
                return units[index];
            else
                return null;
        }

        /// <summary>
        /// Linear scan; the first unit with that sequence wins.
        /// </summary>
        public UnitItemMoton GetUnitBySequence(int sequence)
        {
            foreach (var unit in units)
            {
                if (unit.sequence == sequence)
                {
                    return unit;
                }
            }

            return null;
        }
        
        public UnitItemMoton GetUnitById(int id)
        {
            foreach (var unit in units)
            {
                if (unit.unitId == id)
                {
                    return unit;
                }
            }

            return null;
        }

        /// <summary>
        /// The level that stands for a course taken offline (see <see cref="CourseData.CurLevel"/>);
        /// it belongs to no template.
        /// </summary>
        public static readonly CourseLevel Offline = new CourseLevel { id = -1, name = "Offline" };

        /// <summary>
        /// Sorted by ascending sequence after a successful TryParseUnits.
        /// </summary>
        public List<UnitItemMoton> units = new List<UnitItemMoton>();
        /// <summary>
        /// Keyed by UnitItemDetailInfo.id; AddUnitDetail replaces any earlier detail with the same
        /// id.
        /// </summary>
        public Dictionary<int, UnitItemDetailInfo> unitDetailsDic = new Dictionary<int, UnitItemDetailInfo>();
        /// <summary>
        /// One list per unit id; GetLiveClassInfo reads only the first entry.
        /// </summary>
        public Dictionary<int, List<LiveClassInfo>> LiveClasses = new Dictionary<int, List<LiveClassInfo>>();
        /// <summary>
        /// Keyed by unit sequence, not by unit id.
        /// </summary>
        public Dictionary<int, LessonData> relatedExtendLesson = new Dictionary<int, LessonData>();

        /// <summary>
        /// Only id, name and sequence come from this data. subjectId, templateId and
        /// courseCategoryId must be set before TryParseUnits, which copies them into each unit.
        /// </summary>
        public bool TryParse(JsonData jsonData)
        {
            try
            {
                if (jsonData.ContainsKey("id")) id = (int) jsonData["id"];
                if (jsonData.ContainsKey("name")) name = (string) jsonData["name"];
                if (jsonData.ContainsKey("sequence")) sequence = (int) jsonData["sequence"];

                return true;
            }
            catch (Exception e)
            {
                HotLog.Debug("CourseLevel TryParse error : "+ e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Returns false, leaving units unchanged, when "userLevelUnitItems" is missing or is not
        /// an array. Otherwise units is replaced, and each entry is added even when its own
        /// TryParse failed.
        /// </summary>
        public bool TryParseUnits(JsonData jsonData)
        {
            try
            {
                if (jsonData.ContainsKey("userLevelUnitItems") &&
                    jsonData["userLevelUnitItems"].IsArray)
                {
                    units.Clear();
                    foreach (JsonData unit in jsonData["userLevelUnitItems"])
                    {
                        var unitItem = new UnitItemMoton();

                        var result = unitItem.TryParse(unit);
                        // The unit's TryParse does not read these fields, so the level stamps its
                        // own values onto every unit here.
                        unitItem.subjectId = subjectId;
                        unitItem.levelId = id;
                        unitItem.templateId = templateId;
                        unitItem.categoryId = courseCategoryId;
                        unitItem.courseLevel = sequence;
                        units.Add(unitItem);
                    }

                    // 进行排序
                    units.Sort((UnitItemMoton a, UnitItemMoton b) =>
                    {
                        if (a.sequence < b.sequence) return -1;
                        else if (a.sequence > b.sequence) return 1;
                        else return 0;
                    });

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                HotLog.Debug("TryParseUnits error : "+ e.Message);
                return false;
            }
        }
        
        public void AddUnitDetail(UnitItemDetailInfo detail)
        {
            if (detail == null)
                return;
            
            // Removing first turns the Add into a replace; Add alone throws on a second detail
            // with the same id.
            unitDetailsDic.Remove(detail.id);
            unitDetailsDic.Add(detail.id, detail);
        }

        public UnitItemDetailInfo GetUnitDetail(int unitId)
        {
            UnitItemDetailInfo detail = null;
            if (unitDetailsDic.TryGetValue(unitId, out detail))
            {
                return detail;
            }
            else
                return null;
        }

        // 判断该Level下是否有被锁的单元
        public bool HaveLockedUnit()
        {
            foreach (var unit in units)
            {
                if (unit.locked) return true;
            }

            return false;
        }
        
        // 判断该Level下是否有尚未开始学习的单元
        public bool HaveUnAttendedUnit()
        {
            foreach (var unit in units)
            {
                // A firstAttendTime of 0 counts as not yet attended.
                if (unit.firstAttendTime == 0) return true;
            }

            return false;
        }

        // 判断该Level下是否有未完成的单元
        public bool HaveUnFinishedUnit()
        {
            foreach (var unit in units)
            {
                // Uses the parsed completePercent field, not the CompletePercent property, so
                // subject 1 units are judged by the server value here too.
                if (unit.completePercent != 100) return true;
            }

            return false;
        }

        public LiveClassInfo GetLiveClassInfo(int unitId)
        {
            List<LiveClassInfo> list;
            if (LiveClasses.TryGetValue(unitId, out list))
            {
                // A unit id that maps to an empty list counts as having no live class.
                if(list.Count > 0) return list[0];
                return null;
            }
            else
                return null;
        }

        // 根据Unit序列号获取相关联的课程包课程数据
        public LessonData GetRelatedExtendLesson(int unitSequence)
        {
            LessonData lesson;
            if (relatedExtendLesson.TryGetValue(unitSequence, out lesson))
            {
                return lesson;
            }
            else
                return null;
        }
        
        // 删除相关联的已完成课程包课程数据
        public void RemoveFinishedRelatedExtendedLesson()
        {
            // Keys are collected first and removed afterwards, because removing from the
            // dictionary while enumerating its keys can invalidate the enumerator.
            List<int> list = new List<int>();
            foreach (var unitSeq in relatedExtendLesson.Keys)
            {
                // Only an exact "DONE" cardStatus counts as finished.
                if (relatedExtendLesson[unitSeq].cardStatus == "DONE")
                {
                    list.Add(unitSeq);
                }
            }

            foreach (var unitSeq in list)
            {
                relatedExtendLesson.Remove(unitSeq);
            }
        }
    }
}
