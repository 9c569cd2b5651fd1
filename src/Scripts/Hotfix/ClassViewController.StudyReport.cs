using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class ClassViewController
    {
        /// <summary>Number of questions of the chapter done so far.</summary>
        public int QuestionCount { get; set; }

        /// <summary>Index of the present question in its chapter.</summary>
        public int QuestionPosition { get; set; }

        /// <summary>The work bytes recorded last.</summary>
        public byte[] RecordedCreation { get; private set; }

        public bool IsStudyOver { get; private set; }
        public bool StudyOverRight { get; private set; }

        /// <summary>Ends the chapter's study.</summary>
        public void StudyOver(bool isRight, bool isQuit)
        {
            IsStudyOver = true;
            StudyOverRight = isRight;
            HotLog.Info($"[ClassView] study over right={isRight} quit={isQuit}");
        }

        /// <summary>Reports a homework question's end with the time spent on its code (seconds).</summary>
        public FSTask StudyHomeworkReport(ReportType type, int codeCheckTime)
        {
            HotLog.Info($"[ClassView] homework report {type} time={codeCheckTime}");
            return FSTask.CompletedTask;
        }

        /// <summary>Reports a question's end with the time spent on its code (seconds).</summary>
        public FSTask StudyQuestionCompleteReport(ReportType type, int codeCheckTime)
        {
            HotLog.Info($"[ClassView] question report {type} time={codeCheckTime}");
            return FSTask.CompletedTask;
        }

        /// <summary>Keeps the bytes of the student's work.</summary>
        public void RecordCreations(byte[] projectData)
        {
            RecordedCreation = projectData;
        }
    }
}
