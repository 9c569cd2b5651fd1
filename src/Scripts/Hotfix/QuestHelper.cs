/*
 * Maps each QuestType to a UI package icon path and a display name; Quest's Icon and TypeName
 * properties call these methods.
 */
namespace Scripts.Hotfix
{
    public static class QuestHelper
    {
        public static string GetIconByType(QuestType questType)
        {
            switch (questType)
            {
                case QuestType.PreClassPreview:
                    return "ui://Universal/quest-preview";
                case QuestType.PreClassPractice:
                    return "ui://Universal/quest-preprac";
                case QuestType.PostClassSummary:
                    return "ui://Universal/quest-postsum";
                case QuestType.ConsolidationPractice:
                    return "ui://Universal/quest-conso";
                case QuestType.CorrectMistake:
                    return "ui://Universal/quest-correct";
            }

            // Any type not listed above gets an empty icon path.
            return "";
        }

        public static string GetNameByType(QuestType questType)
        {
            switch (questType)
            {
                case QuestType.PreClassPreview:
                    return "课前预习";
                case QuestType.PreClassPractice:
                    return "课前练习";
                case QuestType.PostClassSummary:
                    return "课后总结";
                case QuestType.ConsolidationPractice:
                    return "巩固练习";
                case QuestType.CorrectMistake:
                    return "错题订正";
            }

            // Any type not listed gets a fixed label rather than an empty string, so
            // Quest.TypeName is never empty.
            return "未知类型";
        }
    }
}
