using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>The study report of the code IDEs' questions.</summary>
    public partial class MortonLearningProxy
    {
        /// <summary>The notification that shows the submit view of a code question.</summary>
        public const string ShowSubmitViewEvent = "EVENT_SHOW_CODE_SUBMIT_VIEW";

        private StudyReport _studyReport = new StudyReport();

        /// <summary>The study report of the question being done.</summary>
        public StudyReport StudyReportInProcess
        {
            get { return _studyReport; }
        }

        /// <summary>Whether a submit of the same code as before is checked (and not taken as a change).</summary>
        private bool _checkSameCode = true;

        public bool GetCheckSameCode()
        {
            return _checkSameCode;
        }

        /// <summary>Keeps the student's present code in the report.</summary>
        public void SetStudentCode(string code)
        {
            _studyReport.studentCode = code ?? string.Empty;
        }

        /// <summary>
        /// Saves the report of the current question with the lines of code counted (-1: not
        /// counted yet): the student is done and has a file to upload when there is code.
        /// </summary>
        public void SaveReport(int codeLineNum)
        {
            _studyReport.courseId = CourseProxy != null && CourseProxy.Player != null && CourseProxy.Player.Course != null ? CourseProxy.Player.Course.id : 0;
            _studyReport.chapterId = _chapterId;
            _studyReport.questionId = CourseProxy != null && CourseProxy.CurQuestion != null ? CourseProxy.CurQuestion.id : 0;
            _studyReport.codeLineNum = codeLineNum;
            _studyReport.isDone = !string.IsNullOrEmpty(_studyReport.studentCode);
            _studyReport.hasUploadFile = _studyReport.isDone;
        }

        public bool IsStudentDone()
        {
            return _studyReport.isDone;
        }

        /// <summary>Takes back the done mark of the question's report (the student has not done it).</summary>
        public void ClearQuestionComplete(Question question)
        {
            if (question == null || question.id == _studyReport.questionId)
            {
                _studyReport.isDone = false;
            }
        }

        /// <summary>Shows the submit view of the code question.</summary>
        public void ShowSubmitView()
        {
            VeryFacade.Instance.SendNotification(ShowSubmitViewEvent, _studyReport);
        }

        public bool HasUploadCodeIdeFile()
        {
            return _studyReport.hasUploadFile;
        }

        public bool CheckRebuildProjectData()
        {
            return _studyReport.rebuildProjectData;
        }

        /// <summary>Counts one more check of the code for a submit.</summary>
        public void UpdateReportCodeAndErrorCount()
        {
            _studyReport.submitCount++;
        }

        /// <summary>
        /// Sends the report (<paramref name="dataType"/>: 2 homework, 1 a question) to the server;
        /// failures are logged.
        /// </summary>
        public async FSTask ReportCodeIdeData(int dataType)
        {
            JsonData body = new JsonData();
            body["userId"] = AppProxyHandle.UserId;
            body["dataType"] = dataType;
            body["courseId"] = _studyReport.courseId;
            body["chapterId"] = _studyReport.chapterId;
            body["questionId"] = _studyReport.questionId;
            body["codeLineNum"] = _studyReport.codeLineNum;
            body["submitCount"] = _studyReport.submitCount;
            body["isDone"] = _studyReport.isDone;
            body["studentCode"] = _studyReport.studentCode;
            string url = WebAPI.Instance.strHost + "/learning-business-gateway/v1/codeIde/report";
            string response = await HttpRequest.Instance.SendRequest(url, body, "POST", true);
            if (string.IsNullOrEmpty(response))
            {
                Log.Warning(TAG + "code IDE report not sent");
            }
        }
    }
}
