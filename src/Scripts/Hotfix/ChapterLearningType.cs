/*
 * Numbers chapter learning types from 0 to 14, with None as -1, so a default enum value of 0 means
 * PREPARATION rather than unset.
 */
namespace Scripts.Hotfix
{
    public enum ChapterLearningType
    {
        None = -1,
        PREPARATION = 0,
        LEARNING_LINK = 1,
        WRITE_HOMEWORK = 2,
        PACKAGE_HOMEWORK = 3,
        LEARNING_REPORT = 4,
        PRACTICE = 5,
        READ_STORY = 6,
        TALK_ABOUT = 7,
        DRAW_A_PICTURE = 8,
        KNOWLEDGE_DEVELOPMENT = 9,
        EXPRESSION_GAS_STATION = 10,
        EXPRESSION_TIME = 11,
        REST_TIME = 12,
        LIVE_STREAMING = 13,
        PRACTICE_AFTER_CLASS = 14
    }
}
