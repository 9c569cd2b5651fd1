/*
 * Records the class, course, level, unit, chapter and item identifiers of the lesson in progress,
 * and writes all seven integer fields into a LitJson object keyed by field name.
 */
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// App当前正在进行的授课课程信息
    /// </summary>
    public class LearningInfo
    {
        public int classId;
        public int courseId;
        public int courseLevel;
        public int unitId;
        public int unitSequence;
        public int chapterId;
        public int itemId;

        public JsonData ToJsonData()
        {
            var jsonData = new JsonData();
            jsonData["classId"] = classId;
            jsonData["courseId"] = courseId;
            jsonData["courseLevel"] = courseLevel;
            jsonData["unitId"] = unitId;
            jsonData["unitSequence"] = unitSequence;
            jsonData["chapterId"] = chapterId;
            jsonData["itemId"] = itemId;
            return jsonData;
        }
    }
}
