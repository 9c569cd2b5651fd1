using IDEGUI.Data;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The answer that the course records for the open IDE: the learner's project text, how
    /// often they ran it, the recorded answer it started from and where its upload went.
    /// </summary>
    public class CourseAnswerContent
    {
        /// <summary>How many times the learner ran (downloaded) the code.</summary>
        public int actionCount;

        /// <summary>The learner and their saved project text.</summary>
        public DataUser User = new DataUser();

        /// <summary>The recorded answer the IDE started from.</summary>
        public RecordAnswerInfo recordAnswerInfo = new RecordAnswerInfo();

        /// <summary>The url of the last uploaded project text (empty: none yet).</summary>
        public string projectUrl = string.Empty;
    }
}
