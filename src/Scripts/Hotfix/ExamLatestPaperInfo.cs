/*
 * Holds the lesson, unit, subject and paper type of the latest answered exam paper, copied field
 * by field from JSON by FromJson. createTime is read as a long, and examPaperType stays null until
 * FromJson runs.
 */
using Type = System.Type;
using VeryFS.Framework.App;
using Object = System.Object;
using VeryFS.Framework.Runtime;


namespace Scripts.Hotfix
{
    /// <summary>
    /// 最新作答的试卷信息
    /// </summary>
    public class ExamLatestPaperInfo
    {
        public int extendedLessonId = 0;
        public int unitId = 0;
        public int unitType = 0;
        public int subjectId = 0;
        public string examPaperType = null;
        public long createTime = 0;

        public void FromJson(LitJson.JsonData json) {
            extendedLessonId = json.ReadInt("extendedLessonId");
            unitId = json.ReadInt("unitId");
            unitType = json.ReadInt("unitType");
            subjectId = json.ReadInt("subjectId");
            examPaperType = json.ReadString("examPaperType");
            createTime = json.ReadLong("createTime");
        }
    }
}
