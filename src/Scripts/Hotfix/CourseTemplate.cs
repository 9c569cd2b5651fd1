/*
 * Holds one course template's descriptive fields and its levels, filled in two steps. TryParse
 * copies the template fields from JSON and empties the level collections. TryParseLevelItems then
 * builds a CourseLevel for each userTemplateLevelItems entry, stamps it with the template's
 * subject, template and category ids, and stores it both in a dictionary keyed by level id and in
 * a list sorted by id. Because TryParse clears the levels and TryParseLevelItems copies ids from
 * the template, TryParse must run first. Levels can be looked up by id, list index, sequence, or
 * subject plus category.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;


namespace Scripts.Hotfix
{
    /// <summary>
    /// 阶段对象
    /// </summary>
    public class CourseTemplate
    {
        /// <summary>
        /// TryParse does not read this; it is set through GetDefaultCourseTemplateConfig or
        /// directly, and it is copied onto each parsed level.
        /// </summary>
        public int subjectId;
        public int templateId;
        public int courseCategoryId;
        public string templateName;
        public string templateNameForUser;
        public int templateGroup;
        /// <summary>
        /// Stays -1 when the JSON has no classId.
        /// </summary>
        public int classId = -1;
        public string avatarUrl;
        public string description;

        /// <summary>
        /// Keyed by CourseLevel.id; a duplicate id makes Dictionary.Add throw inside
        /// TryParseLevelItems.
        /// </summary>
        public Dictionary<int, CourseLevel> courseLevelsDic = new Dictionary<int, CourseLevel>();

        /// <summary>
        /// Holds the same levels as courseLevelsDic, sorted ascending by id after parsing.
        /// </summary>
        public List<CourseLevel> courseLevelList = new List<CourseLevel>(); // 课时列表

        private CourseLevelConfig _levelConfig;

        /// <summary>The template's levels, and the units of the level last loaded.</summary>
        public CourseLevelConfig LevelConfig => _levelConfig ?? (_levelConfig = new CourseLevelConfig(this));

        /// <summary>When the learner last learned in this template.</summary>
        public TemplateLearningRecord RecordLearningProgress { get; } = new TemplateLearningRecord();

        /// <summary>
        /// A template of the subject with nothing loaded yet, to be filled from the server; its
        /// last-learn time is now.
        /// </summary>
        public static CourseTemplate GetDefaultCourseTemplateConfig(int subjectId, int templateId)
        {
            var template = new CourseTemplate();
            template.subjectId = subjectId;
            template.templateId = templateId;
            template.RecordLearningProgress.LastLearnTime = System.DateTime.Now.Ticks;
            return template;
        }

        /// <summary>
        /// 用于界面显示的阶段名称，为空时取templateName
        /// </summary>
        public string TemplateNameForUser =>
            string.IsNullOrEmpty(templateNameForUser) ? templateName : templateNameForUser;

        /**解析阶段数据*/
        public bool TryParse(JsonData jsonData)
        {
            // A value of the wrong JSON type makes its cast throw; fields assigned before that key
            // keep their new values, and the method returns false.
            try
            {
                // Clearing here drops any levels parsed earlier, so TryParseLevelItems has to be
                // called after this.
                courseLevelList.Clear();
                courseLevelsDic.Clear();
                if (jsonData.ContainsKey("templateId")) templateId = (int)jsonData["templateId"];
                if (jsonData.ContainsKey("templateName")) templateName = (string)jsonData["templateName"];
                if (jsonData.ContainsKey("templateNameForUser")) templateNameForUser = (string)jsonData["templateNameForUser"];
                if (jsonData.ContainsKey("templateGroup")) templateGroup = (int)jsonData["templateGroup"];
                if (jsonData.ContainsKey("classId")) classId = (int)jsonData["classId"];
                if (jsonData.ContainsKey("avatarUrl")) avatarUrl = (string)jsonData["avatarUrl"];
                if (jsonData.ContainsKey("description")) description = (string)jsonData["description"];
                if (jsonData.ContainsKey("courseCategoryId")) courseCategoryId = (int)jsonData["courseCategoryId"];
                return true;
            }
            catch (System.Exception e)
            {
                HotLog.Debug("CourseTemplate TryParse error : " + e.Message);
                return false;
            }
        }

        /**解析课时*/
        public bool TryParseLevelItems(JsonData jsonData)
        {
            try
            {
                // Returns false when the key is missing or not an array. This method does not
                // clear existing levels, so a second call adds to them.
                if (jsonData.ContainsKey("userTemplateLevelItems") && jsonData["userTemplateLevelItems"].IsArray)
                {
                    foreach (JsonData courseJsonData in jsonData["userTemplateLevelItems"])
                    {
                        CourseLevel newLevel = new CourseLevel();
                        bool isSucc = newLevel.TryParse(courseJsonData);
                        if (isSucc)
                        {
                            // Overwrites whatever the level parsed for these three ids with the
                            // template's own values.
                            newLevel.subjectId = subjectId;
                            newLevel.templateId = templateId;
                            newLevel.courseCategoryId = courseCategoryId;
                            // A second level with the same id throws here; the catch returns
                            // false, leaving the earlier levels in both collections and the list
                            // unsorted.
                            courseLevelsDic.Add(newLevel.id, newLevel);

                            courseLevelList.Add(newLevel);
                        }
                    }

                    // Example: ids 5, 2, 9 become 2, 5, 9, so index 0 in GetCourseLevelByIndex is
                    // the lowest id.
                    courseLevelList.Sort((a, b) => { return a.id < b.id ? -1 : a.id > b.id ? 1 : 0; });
                    return true;
                }
            }
            catch (System.Exception e)
            {
                HotLog.Debug("TryParseLevelItems error : " + e.Message);
                return false;
            }

            return false;
        }


        /**获取课时*/
        public CourseLevel GetCourseLevel(int levelId)
        {
            if (courseLevelsDic.TryGetValue(levelId, out var courseLevel))
            {
                return courseLevel;
            }

            return null;
        }

        /**获取课时*/
        public CourseLevel GetCourseLevelByIndex(int index)
        {
            // Indexes out of range, negative ones included, return null instead of throwing.
            if (index >= 0 && index < courseLevelList.Count)
                return courseLevelList[index];

            return null;
        }

        /**获取课时*/
        public CourseLevel GetCourseLevelBySequence(int sequence)
        {
            // Linear scan in id order; the first level with a matching sequence wins.
            foreach (var courseLevel in courseLevelList)
            {
                if (sequence == courseLevel.sequence)
                {
                    return courseLevel;
                }
            }

            return null;
        }

        /// <summary>
        /// TryParseLevelItems gives every level the template's subjectId and courseCategoryId, so
        /// for those levels this returns the lowest-id level when both match and null otherwise.
        /// </summary>
        public CourseLevel GetCourseLevel(int subjectId, int ccId)
        {
            foreach (var courseLevel in courseLevelList)
            {
                if (subjectId == courseLevel.subjectId && ccId == courseLevel.courseCategoryId)
                {
                    return courseLevel;
                }
            }

            return null;
        }
    }
}
