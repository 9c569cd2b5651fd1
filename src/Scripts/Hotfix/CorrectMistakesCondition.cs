/*
 * Completion condition that is met when no uncorrected mistakes remain. Each IsSatisfied call
 * copies the context's mistake counts and timestamp into public fields, and BuildEventData reports
 * those fields, so the event data reflects the most recent check.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// 订正错题条件
    /// </summary>
    public sealed class CorrectMistakesCondition : QuestCompletionCondition
    {
        public int TotalCount;
        public int RemainingCount;
        public long LastModifyTime;

        public override QuestCompletionConditionType ConditionType => QuestCompletionConditionType.CorrectMistakes;

        public override string Desc
        {
            get
            {
                return $"订正全部错题";
            }
        }

        public override bool IsSatisfied(QuestCompletionContext context)
        {
            // These are snapshots kept for BuildEventData, and a condition that was never checked
            // reports zeros.
            TotalCount = context.TotalMistakeCount;
            RemainingCount = context.RemainingMistakeCount;
            LastModifyTime = context.LastModifyTime;
            // The total count is not consulted, so zero remaining passes even when the total is
            // also zero.
            return context.RemainingMistakeCount == 0;
        }

        public override LitJson.JsonData BuildEventData()
        {
            var json = base.BuildEventData();
            json["conditionType"] = "correctQuestion";
            json["total"] = TotalCount;
            json["remaining"] = RemainingCount;
            json["lastCorrectQuestionTime"] = LastModifyTime;
            return json;
        }
    }
}
