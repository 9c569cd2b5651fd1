/*
 * Plain data carrier passed to each condition's IsSatisfied, and each shown condition reads only
 * the fields relevant to it.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// 通关条件的判断/事件打点数据
    /// </summary>
    public sealed class QuestCompletionContext
    {
        public float WatchedSeconds { get; set; }

        /// <summary>
        /// Compared directly against RequiredPercent, so the two values must be on the same scale.
        /// </summary>
        public float WatchedPercent { get; set; }

        public bool IsFinished { get; set; }

        public int ContentId { get; set; }

        public int TotalMistakeCount {  get; set; }

        public int RemainingMistakeCount  {  get; set; }

        public long LastModifyTime {get;set;}

    }
}
