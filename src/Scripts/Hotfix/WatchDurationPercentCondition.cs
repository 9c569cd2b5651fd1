/*
 * Completion condition that is met when the watched percent reaches RequiredPercent. IsSatisfied
 * stores the last percent it saw, and BuildEventData reports that value.
 */
using UnityEngine;

namespace Scripts.Hotfix
{
    public sealed class WatchDurationPercentCondition : QuestCompletionCondition
    {
        public float RequiredPercent { get; set; }
        public float WatchedPercent { get; private set; }

        public override QuestCompletionConditionType ConditionType => QuestCompletionConditionType.WatchDurationPercent;

        public override string Desc
        {
            get
            {
                // The percent is rounded up for display, so 49.2 shows as 50.
                return $"看完{Mathf.CeilToInt(RequiredPercent)}%";
            }
        }

        public override bool IsSatisfied(QuestCompletionContext context)
        {
            if (context == null)
            {
                // A null context fails without changing WatchedPercent.
                return false;
            }

            WatchedPercent = context.WatchedPercent;
            return context.WatchedPercent >= RequiredPercent;
        }

        public override LitJson.JsonData BuildEventData()
        {
            var json = base.BuildEventData();
            json["conditionType"] = "WATCH_PROGRESS";
            // The percent is truncated for the payload, so 79.9 is sent as 79, while passed
            // compares the unrounded value.
            json["watchProgressPercent"] = (int)WatchedPercent;
            json["passed"] = WatchedPercent >= RequiredPercent;
            return json;
        }
    }
}
