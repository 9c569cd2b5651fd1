/*
 * Completion condition that is met once the watched seconds reach RequiredSeconds, and it stores
 * the last watched time for the event payload.
 */
namespace Scripts.Hotfix
{
    public sealed class WatchDurationSecondsCondition : QuestCompletionCondition
    {
        public float RequiredSeconds { get; set; }
        public float WatchedSeconds { get; private set; }

        public override QuestCompletionConditionType ConditionType => QuestCompletionConditionType.WatchDurationSeconds;

        public override string Desc
        {
            get
            {
                // Fractional seconds are dropped only for the text, while IsSatisfied compares the
                // full float.
                var sec = (int)RequiredSeconds;
                if (sec < 60)
                {
                    // Numbers are padded to two digits, so 5 becomes 05.
                    return $"学满{sec:D2}秒";
                }
                else
                {
                    // For example, 90 seconds gives 01 minutes and 30 seconds. Minutes are not
                    // capped, so 3700 seconds gives 61 minutes and 40 seconds.
                    return $"学满{(sec / 60):D2}分钟{(sec % 60):D2}秒";
                }
            }
        }

        public override bool IsSatisfied(QuestCompletionContext context)
        {
            if (context == null)
            {
                return false;
            }

            WatchedSeconds = context.WatchedSeconds;
            return context.WatchedSeconds >= RequiredSeconds;
        }

        public override LitJson.JsonData BuildEventData()
        {
            var json = base.BuildEventData();
            json["conditionType"] = "WATCH_DURATION";
            json["watchProgressDuration"] = WatchedSeconds;
            json["passed"] = WatchedSeconds >= RequiredSeconds;
            return json;
        }
    }
}
