/*
 * Base class for quest completion conditions. Subclasses report their type and description, judge
 * a QuestCompletionContext, and extend the JSON object that this class starts as an event payload.
 */
using LitJson;

namespace Scripts.Hotfix
{
    public abstract class QuestCompletionCondition
    {
        public abstract QuestCompletionConditionType ConditionType { get; }

        public abstract string Desc { get; }

        public abstract bool IsSatisfied(QuestCompletionContext context);

        public virtual JsonData BuildEventData()
        {
            var result = new JsonData();
            result.SetJsonType(JsonType.Object);
            return result;
        }
    }
}
