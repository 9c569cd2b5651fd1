/*
 * Completion condition that is always satisfied, because IsSatisfied ignores the context and
 * returns true, so any quest using it completes immediately.
 */
namespace Scripts.Hotfix
{
    public sealed class AllCompleteCondition : QuestCompletionCondition
    {
        public override QuestCompletionConditionType ConditionType => QuestCompletionConditionType.AllComplete;

        public override string Desc => "完成学习";

        public override bool IsSatisfied(QuestCompletionContext context)
        {
            return true;
        }
    }
}
