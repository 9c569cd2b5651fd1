/*
 * Holds whether a paper's homework was submitted, whether it was correct, and its finish time, all
 * read by FromJson. finishTime is read as an int, unlike createTime in ExamUnitUser, which is a
 * long.
 */
using Type = System.Type;
using VeryFS.Framework.App;
using Object = System.Object;
using VeryFS.Framework.Runtime;


#region Einstein Framework Define
namespace Scripts.Hotfix
{
    /// <summary>
    /// 试卷对应作业数据
    /// </summary>
    public struct ExamUnitHomework
    {   
        //是否提交了作业
        public bool isCommitted;
        //作业是否正确
        public bool isCorrect;
        //提交完成时间
        public int finishTime;

        public void FromJson(LitJson.JsonData json) {
            isCommitted = (bool)json.ReadBool("isCommitted");
            isCorrect = (bool)json.ReadBool("isCorrect");
            finishTime = (int)json.ReadInt("finishTime");
        }
    }
}
#endregion
