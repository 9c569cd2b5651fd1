/*
 * Holds course category, subject and unit ids plus a long createTime. FromJson reads each from the
 * JSON key of the same name and overwrites all four fields.
 */
using Type = System.Type;
using VeryFS.Framework.App;
using Object = System.Object;
using VeryFS.Framework.Runtime;


#region Einstein Framework Define
namespace Scripts.Hotfix
{
    /// <summary>
    /// 试卷用户数据
    /// </summary>
    public struct ExamUnitUser
    {
        public int courseCategoryId;
        public int subjectId;
        public int unitId;

        public long createTime;

        public void FromJson(LitJson.JsonData json) {
            courseCategoryId = (int)json.ReadInt("courseCategoryId");
            subjectId = (int)json.ReadInt("subjectId");
            unitId = (int)json.ReadInt("unitId");

            createTime = (long)json.ReadLong("createTime");
        }
    }
}
#endregion
