/*
* 常用定义
*/

namespace Scripts.Hotfix
{
    /// <summary>
    /// Holds string and integer constants. Because they are const, their values are compiled into
    /// every place that uses them, so changing one means rebuilding those places.
    /// </summary>
    public static class ConstDefine
    {
        ///<summary>
        ///校正类型AUTO
        /// </summary>
        public const string CorrectTypeAuto = "AUTO";

        ///<summary>
        ///校正类型MANUAL
        /// </summary>
        public const string CorrectTypeManual = "MANUAL";

        ///<summary>
        ///PAGES链接目的-作业
        /// </summary>
        public const string PAGES_FROM_HOMEWORK = "homework";
        
        ///<summary>
        ///PAGES链接目的-课程表
        /// </summary>
        public const string PAGES_FROM_LEVELUNITLIST = "levelUnitList";
        
        ///<summary>
        ///PAGES链接目的-任务
        /// </summary>
        public const string PAGES_FROM_TASK = "task";
        
        ///<summary>
        ///PAGES链接目的-错题本
        /// </summary>
        public const string PAGES_FROM_MISTACKBOOK = "mistakeBook";

        /// <summary>
        /// The card status values are upper-case, so an ordinal comparison against a lower-case
        /// status will not match.
        /// </summary>
        public const string CardStatus_Locked = "LOCKED";
        public const string CardStatus_New = "NEW";
        public const string CardStatus_Learning = "LEARNING";
        public const string CardStatus_Done = "DONE";

        /// <summary>
        /// Project and contest kinds; each CONTEST_ entry is a plain kind with a CONTEST_ prefix,
        /// so both forms exist as separate values.
        /// </summary>
        public const string SOFT_PROJECT = "SOFT_PROJECT";
        public const string HARDWARE_PROJECT = "HARDWARE_PROJECT";
        public const string CONTEST = "CONTEST";
        public const string CONTEST_SOFT_PROJECT = "CONTEST_SOFT_PROJECT";
        public const string CONTEST_HARDWARE_PROJECT = "CONTEST_HARDWARE_PROJECT";
        public const string STAGE = "STAGE";
        /// <summary>
        /// These two are key names in Pascal case, not upper-case values like those above.
        /// </summary>
        public const string ISTESTINGENV = "IsTestingEnv";
        public const string IST0 = "IsT0";

        public const string DRAFT = "DRAFT";
        public const string PUBLISHED = "PUBLISHED";
        
        /// <summary>
        /// Unit show types 0, 1 and 2; the name of type 2 says it combines the AI and live types.
        /// </summary>
        public const int UNIT_SHOW_TYPE_AI = 0;
        public const int UNIT_SHOW_TYPE_LIVE = 1;
        public const int UNIT_SHOW_TYPE_AI_AND_LIVE = 2;
        
        /// <summary>
        /// 课程目录，全课
        /// </summary>
        public const int COURSE_GROUP_L1 = 1;
        
        /// <summary>
        /// 课程目录，年度计划
        /// </summary>
        public const int COURSE_GROUP_YEAR = 2;
        
        
        /// <summary>
        /// Course group values jump from 2 to 7, and the values in between have no constant here.
        /// </summary>
        public const int COURSE_GROUP_SPECIAL = 7;
        
        /// <summary>
        /// OJ 跳转外链地址
        /// </summary>
        public const string OJ_CPP_CLICKED = "OJ_CPP_CLICKED";
        
        /// <summary>
        /// 消息有消费
        /// </summary>
        public const string TAG_MESSAGE_COST = "[MessageCost]";
        
        /// <summary>
        /// Upper bound of 10 on live course question stages.
        /// </summary>
        public const int MAX_LIVE_COURSE_QUESTION_STAGE = 10;

        ///<summary>
        ///界面变化通知 (sent when a screen's layout has changed)
        /// </summary>
        public const string NotificationOnUIChange = "NotificationOnUIChange";
    }
}
