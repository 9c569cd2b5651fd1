using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>The current question and the uploaded work of the code IDEs' study report.</summary>
    public partial class MortonLearningProxy
    {
        /// <summary>The question being done (the course proxy's current question).</summary>
        public Question CurQuestion
        {
            get { return CourseProxy != null ? CourseProxy.CurQuestion : null; }
        }

        /// <summary>The id of the chapter being learnt.</summary>
        public int CurChapterId
        {
            get { return _chapterId; }
        }

        /// <summary>The id of the question being done (0: none).</summary>
        public int CurQuestionId
        {
            get { return CurQuestion != null ? CurQuestion.id : 0; }
        }

        /// <summary>Keeps the id of the work uploaded for the question in the report.</summary>
        public void SetStudentCodeWorkId(int workId)
        {
            _studyReport.workId = workId;
        }

        /// <summary>Keeps the title of the uploaded work in the report.</summary>
        public void SetWorkTitle(string title)
        {
            _studyReport.workTitle = title ?? string.Empty;
        }

        /// <summary>Whether the questions of the report are all done (the report's question is done).</summary>
        public bool CheckAllQuestionsDone()
        {
            return _studyReport.isDone;
        }

        /// <summary>Whether none of the report's questions is done yet.</summary>
        public bool CheckAllQuestionsNotDone()
        {
            return !_studyReport.isDone;
        }

        /// <summary>
        /// Sends the report of a normal question (data type 1) to the server; a look-back (debug)
        /// run sends nothing.
        /// </summary>
        public void Report(bool isLookBack)
        {
            if (isLookBack) return;
            _ = ReportCodeIdeData(1);
        }
    }
}
