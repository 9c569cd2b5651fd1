/*
 * Parses lesson-related records from LitJson data: lesson extension details, teacher display info,
 * and course categories with their nested lessons. Each reader falls back to zero, false or an
 * empty string for a missing key, so a partial payload still produces a usable object.
 * CategoryData builds its extendedLesson array by passing each JSON row to LessonData.Parse.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LessonExtend
    {
        public bool attended = false;
        public int categoryId = 0;
        public string categoryName = "";
        public int learningReportType = 0;
        public int lessonId = 0;
        public int unlockCourseLevel = 0;
        public int unlockDelayMinutes = 0;
        public int unlockUnitSequence = 0;
        
        public void FromJson(JsonData json)
        {
            attended = json.ReadBool("attended", false);
            categoryId = json.ReadInt("categoryId", 0);
            categoryName = json.ReadString("categoryName", "");
            learningReportType = json.ReadInt("learningReportType", 0);
            lessonId = json.ReadInt("lessonId", 0);
            unlockCourseLevel = json.ReadInt("unlockCourseLevel", 0);
            unlockDelayMinutes = json.ReadInt("unlockDelayMinutes", 0);
            unlockUnitSequence = json.ReadInt("unlockUnitSequence", 0);
        }
    }
    
    public class LessonLevelTeacherInfo
    {
        public long id = 0;
        public string teacherAvatar = "";
        public string teacherNickName = "";

        public void FromJson(JsonData json)
        {
            id = json.ReadLong("id", 0);
            teacherAvatar = json.ReadString("teacherAvatar", "");
            teacherNickName = json.ReadString("teacherNickName", "");
        }
    }

    /// <summary>
    /// This is a struct, so Parse fills the instance it is called on. Calling it on a copy, such as
    /// a value taken out of an array or returned by a property, leaves the original unchanged.
    /// </summary>
    public struct CategoryData
    {
        public string courseType;
        public LessonData[] extendedLesson;
        public int id;
        public string imageUrl;
        public string name;
        public string remindType;
        public int subjectId;
        public void Parse(JsonData data)
        {
            // Any exception during parsing is logged and swallowed. Fields read before the failure
            // keep their new values and the rest keep what they held, so the result can be a
            // partly filled category.
            try
            {
                courseType = data.ReadString("courseType", "");
                id = data.ReadInt("id", 0);
                imageUrl = data.ReadString("imageUrl", "");
                name = data.ReadString("name", "");
                remindType = data.ReadString("remindType", "");
                subjectId = data.ReadInt("subjectId", 0);
                // Reset first, so a category whose lesson lookup yields nothing or fails never
                // keeps lessons from an earlier Parse.
                extendedLesson = null;
                JsonData json_data = data["extendedLesson"];
                if (json_data != null)
                {
                    extendedLesson = new LessonData[json_data.Count];
                    for (var rowIndex = 0; rowIndex < json_data.Count; rowIndex++)
                    {
                        LessonData _config = new LessonData();
                        _config.Parse(json_data[rowIndex]);
                        extendedLesson[rowIndex] = _config;
                    }
                }
            }
            catch (System.Exception e)
            {
                HotLog.Error(e);
            }
        }
    }
}
