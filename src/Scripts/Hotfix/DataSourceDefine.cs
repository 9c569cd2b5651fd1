/*
 * Groups string constants that name content categories: an HTTP content type, single-page kinds,
 * checkpoint kinds, question layer kinds and chapter learning stages. Each value is a const
 * string. C# copies it into every referencing assembly at compile time, so a changed value takes
 * effect only once those callers are rebuilt. Apart from the content type and the three page-kind
 * labels, each value spells out its own field name.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// http 请求 content type
    /// </summary>
    public class HttpContentTypeDef
    {
        /// <summary>
        /// The standard MIME type for a JSON body. It carries no charset parameter.
        /// </summary>
        public const string APPLICATION_JSON = "application/json";
    }

    /// <summary>
    /// 单页判断页面类型
    /// </summary>
    public class SceneSubPageTypeDef
    {
        /// <summary>
        /// These values are the Chinese labels themselves rather than codes. Editing the text
        /// changes the value that any code holding these constants sees.
        /// </summary>
        public const string ChoiceQuestion = "选择投票";
        public const string LiveWindow = "视频上台";
        public const string H5BrowserGame = "H5浏览器游戏";
    }

    /// <summary>
    /// 题目考查点类型
    /// </summary>
    public class CheckPointTypeDef
    {
        //课堂作业
        public const string HOMEWORK = "HOMEWORK";
        //甜品时间
        public const string CLASS_EXAM = "CLASS_EXAM";
        //测试时间
        public const string RECOMMENDATION = "RECOMMENDATION";
        public const string QUICK_ANSWER = "QUICK_ANSWER";
        //随堂小问
        public const string SUB_PROBLEMS_1_QUESTIONS = "SUB_PROBLEMS_1_QUESTIONS";
    }


    /// <summary>
    /// 对应HTD语言中的 l layer 类型
    /// </summary>
    public class QuestionTypeDef
    {
        /// <summary>
        /// Each value is its field name in upper case. Ordinal string equality in C# is
        /// case-sensitive, so "choice" would not equal CHOICE.
        /// </summary>
        public const string CHOICE = "CHOICE";
        public const string CONNECT = "CONNECT";
        public const string DRAG = "DRAG";
        public const string COMPLETION = "COMPLETION";
        public const string READCODE = "READCODE";
        public const string PYTHON = "PYTHON";
        public const string CPP = "CPP";
        public const string CUSTOM = "CUSTOM";
        public const string RECORD = "RECORD";
        public const string DEBUG = "DEBUG";
        public const string TYPING = "TYPING";
        public const string SURVEY = "SURVEY";
        public const string SCALE = "SCALE";

        public const string FINDERROR = "FINDERROR";
    }

    /// <summary>
    /// 课程正序阶段
    /// 这个对应的不是HTD语言中的关键字，我们的左侧课程进度条会增加若干种显示样式，标题名来源于这里定义的字段，后台实现也有此类定义，与后台推进行强耦合
    /// </summary>
    public class ChapterLearningTypeDef
    {
        /// <summary>
        /// Each field name and its value are identical. Renaming one without the other breaks that
        /// match.
        /// </summary>
        public const string PREPARATION = "PREPARATION";
        public const string LEARNING_LINK = "LEARNING_LINK";
        public const string WRITE_HOMEWORK = "WRITE_HOMEWORK";
        public const string PACKAGE_HOMEWORK = "PACKAGE_HOMEWORK";
        public const string LEARNING_REPORT = "LEARNING_REPORT";
        public const string PRACTICE = "PRACTICE";
        //英语课程
        public const string READ_STORY = "READ_STORY";
        public const string TALK_ABOUT = "TALK_ABOUT";
        public const string DRAW_A_PICTURE = "DRAW_A_PICTURE";
        public const string KNOWLEDGE_DEVELOPMENT = "KNOWLEDGE_DEVELOPMENT";

        public const string EXPRESSION_GAS_STATION = "EXPRESSION_GAS_STATION";//口语加油站
        public const string EXPRESSION_TIME = "EXPRESSION_TIME";//表现时间
        public const string REST_TIME = "REST_TIME";//休息一下
        public const string LIVE_STREAMING = "LIVE_STREAMING";//直播环节
        public const string PRACTICE_AFTER_CLASS = "PRACTICE_AFTER_CLASS";//课后练习
    }
}
