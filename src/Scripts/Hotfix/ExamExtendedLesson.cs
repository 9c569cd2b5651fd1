/*
 * Stores the lesson id read from a JSON object's lessonId field; it starts at 0 and FromJson
 * overwrites it.
 */
using Type = System.Type;
using VeryFS.Framework.App;
using Object = System.Object;
using VeryFS.Framework.Runtime;


namespace Scripts.Hotfix
{
    /// <summary>
    /// 拓展课ID
    /// </summary>
    public class ExamExtendedLesson
    {
        public int extendedLessonId = 0;

        public void FromJson(LitJson.JsonData json) {
            extendedLessonId = json.ReadInt("lessonId");
        }
    }
}
