/*
 * Names the three string values, PROJECT, EXAM and VIDEO, that mark a task item's type.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// 任务条目类型
    /// </summary>
    public class TaskItemTypeDef
    {
        public const string Project = "PROJECT";
        public const string Exam = "EXAM";
        public const string Video = "VIDEO";
    }
}
