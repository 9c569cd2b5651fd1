/*
 * Holds one lesson level read from JSON and looks up its units. FromJson fills the level's scalar
 * fields, using defaults for missing keys, and parses teacherInfo. It then builds unitsData and
 * copies the level's template group and label into every unit. The lookup methods scan unitsData
 * in order, return the first match, and treat a null or empty array as having no units.
 */
using System.Collections.Generic;
using VeryFS.Framework.App;
using UnityEngine;
using VeryFS.Framework;
using LitJson;


namespace Scripts.Hotfix
{
    public class LessonLevel
	{
		public LessonLevelTeacherInfo teacherInfo = new LessonLevelTeacherInfo();

        public int subjectId;
        public int templateId;
        public string avatar;
        public string comments;
        public int courseId;

        public string description;
        public int grade;
        public int id;
        public int level;
        public string name;

        public string templateShowName;
        
        public int templateCourseGroup; //课程群组
        public string templateLabel;
        
        /// <summary>
        /// Null until FromJson sees a "unitsData" key; the lookups below check for this.
        /// </summary>
        public LessonLevelUnitData[] unitsData;

        public bool isDirty;

        /// <summary>The course category (ccid) of the level, as text, and the name it is shown under.</summary>
        public string ccId;
        public string cglName;

        /// <summary>The level's content.</summary>
        public string content;

        /// <summary>The kind of module the level is.</summary>
        public int moduleType;

        /// <summary>The level's units.</summary>
        public List<UnitItemMoton> units = new List<UnitItemMoton>();

        /// <summary>
        /// Fields not read here, such as subjectId, templateId, ccId, cglName, content, moduleType
        /// and units, keep whatever values they already had.
        /// </summary>
        public void FromJson(JsonData json)
		{
            this.avatar = JsonDataExtension.ReadString(json, "avatar", "");
            this.comments = JsonDataExtension.ReadString(json, "comments", "");
            this.courseId = JsonDataExtension.ReadInt(json, "courseId", 0);
            this.description = JsonDataExtension.ReadString(json, "description", "");
            this.grade = JsonDataExtension.ReadInt(json, "grade", 0);
            this.id = JsonDataExtension.ReadInt(json, "id", 0);
            this.level = JsonDataExtension.ReadInt(json, "level", 0);
            this.name = JsonDataExtension.ReadString(json, "name", "");
            this.teacherInfo.FromJson(json["teacherInfo"]);

            this.templateShowName = JsonDataExtension.ReadString(json, "templateShowName", "");

            // These are read before the unit loop because each unit copies both values, and
            // IsGoldRewardUnit and isFunnyCUnit on the unit test them.
            this.templateCourseGroup = JsonDataExtension.ReadInt(json, "templateCourseGroup", 0);
            this.templateLabel = JsonDataExtension.ReadString(json, "templateLabel", "");
            

            if (json.ContainsKey("unitsData"))
            {
                var jsonDatas = json["unitsData"];
                // The array is sized to the JSON element count, so an empty "unitsData" gives a
                // zero-length array rather than null.
                this.unitsData = new LessonLevelUnitData[jsonDatas.Count];
                for (int i = 0; i < jsonDatas.Count; i++)
                {
                    this.unitsData[i] = new LessonLevelUnitData();
                    this.unitsData[i].FromJson(jsonDatas[i]);
                    this.unitsData[i].templateCourseGroup = this.templateCourseGroup;
                    this.unitsData[i].templateLabel = this.templateLabel;
                }
            }
		}

        /// <summary>
        /// Returns the first unit whose unitUser.unitId equals unitId, or null when none matches or
        /// there are no units.
        /// </summary>
        public LessonLevelUnitData GetUnit(int unitId)
        {
            if (this.unitsData == null || this.unitsData.Length == 0)
                return null;
            foreach (var unitData in this.unitsData)
            {
                if (unitData.unitUser.unitId == unitId)
                {
                    return unitData;
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as GetUnit, keyed on unitUser.unitSequence.
        /// </summary>
        public LessonLevelUnitData GetUnitByUnitSequence(int unitSequence)
        {
            if (this.unitsData == null || this.unitsData.Length == 0)
                return null;
            foreach (var unitData in this.unitsData)
            {
                if (unitData.unitUser.unitSequence == unitSequence)
                {
                    return unitData;
                }
            }
            return null;
        }

        /// <summary>
        /// True as soon as one unit has an attendTime of 0; false for null or empty unitsData.
        /// </summary>
        public bool HaveUnAttendedUnit()
        {
            if (this.unitsData == null || this.unitsData.Length == 0)
                return false;
            foreach (var unitData in this.unitsData)
            {
                if (unitData.unitUser.attendTime == 0)
                {
                    return true;
                }
            }
            return false;
		}
	}
}
