/*
 * Pairs a live course with its live class, both parsed from one JSON object.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LessonUnitLive
    {
        public LiveCourseInfo courseInfo = new LiveCourseInfo();
        public LiveClassInfo liveInfo = new LiveClassInfo();

        public static LessonUnitLive FromJson(JsonData json)
        {
            // Returns null unless both the course and liveInfo keys are present. The live class
            // then points at the same course object, and recordUrl defaults to an empty string.
            if (json.ContainsKey("course") && json.ContainsKey("liveInfo"))
            {
                LessonUnitLive live = new LessonUnitLive();
                live.courseInfo.FromJson(json["course"]);
                live.liveInfo.FromJson(json["liveInfo"]);
                live.liveInfo.courseInfo = live.courseInfo;
                live.liveInfo.recordUrl = json.ContainsKey("recordUrl") ? (string)json["recordUrl"] : "";
                return live;
            }
            return null;
        }

        public bool IsValid()
        {
            return courseInfo.IsValid() && liveInfo.IsValid();
        }
    }
}
