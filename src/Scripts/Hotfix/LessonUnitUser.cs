/*
 * Holds one user's state for a lesson unit: class, category, course and template ids, lock and
 * finish flags, timing values and a card status. FromJson and ToJson map these fields to JSON keys
 * of the same names. LessonProxyModel builds its memory-unit and gold-reward cache keys from
 * templateId, courseId, unitId, subjectId and classId.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LessonUnitUser
    {
        public long attendTime = 0;
        public int classId = 0;
        public int courseCategoryId = 0;
        /// <summary>
        /// Fills the level slot of the cache keys in LessonProxyModel. Callers of GetMemoryUnitData
        /// and GetGoldRewardData must pass this value as levelId to find entries added from a unit
        /// user.
        /// </summary>
        public int courseId = 0;
        public int courseLevel = 0;
        public long finishTime = 0;
        public bool finishFlag = false;
        public long leftTime = 0;
        public bool locked = false;
        public long openTime = 0;
        public int subjectId = 0;
        public int templateId = 0;
        public int unitId = 0;
        public int unitSequence = 0;
        public string cardStatus = string.Empty;
        /// <summary>
        /// A missing key yields 0, false or an empty string; the four time values are read as long.
        /// </summary>
        public void FromJson(JsonData json)
        {
            attendTime = json.ReadLong("attendTime", 0);
            classId = json.ReadInt("classId", 0);
            courseCategoryId = json.ReadInt("courseCategoryId", 0);
            courseId = json.ReadInt("courseId", 0);
            courseLevel = json.ReadInt("courseLevel", 0);
            finishTime = json.ReadLong("finishTime", 0);
            finishFlag = json.ReadBool("finishFlag", false);
            leftTime = json.ReadLong("leftTime", 0);
            locked = json.ReadBool("locked", false);
            openTime = json.ReadLong("openTime", 0);
            subjectId = json.ReadInt("subjectId", 0);
            templateId = json.ReadInt("templateId", 0);
            unitId = json.ReadInt("unitId", 0);
            unitSequence = json.ReadInt("unitSequence", 0);
            cardStatus = json.ReadString("cardStatus", string.Empty);
        }
        
        public JsonData ToJson()
        {
            JsonData json = new JsonData();

            json["attendTime"] = attendTime;
            json["classId"] = classId;
            json["courseCategoryId"] = courseCategoryId;
            json["courseId"] = courseId;
            json["courseLevel"] = courseLevel;
            json["finishTime"] = finishTime;
            json["finishFlag"] = finishFlag;
            json["leftTime"] = leftTime;
            json["locked"] = locked;
            json["openTime"] = openTime;
            json["subjectId"] = subjectId;
            json["templateId"] = templateId;
            json["unitSequence"] = unitSequence;

            return json;
        }
    }
}
