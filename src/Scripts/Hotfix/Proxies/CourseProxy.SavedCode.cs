using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>The homework action and the code IDE's saved code of the current question.</summary>
    public partial class CourseProxy
    {
        /// <summary>What the homework screen does next (empty: nothing pending).</summary>
        public string HomeworkAction { get; private set; } = string.Empty;

        /// <summary>The saved code of the current question as the server last sent it (empty: none).</summary>
        public string CodeData { get; private set; } = string.Empty;

        public void SetHomeworkAction(string action)
        {
            HomeworkAction = action ?? string.Empty;
        }

        /// <summary>
        /// Fetches the saved code of the current question for an IDE type and keeps it in
        /// <see cref="CodeData"/>; on failure CodeData stays as it was. (The request path is a
        /// guess: the route is nowhere in the code.)
        /// </summary>
        public async FSTask GetCodeData(PythonSoftIdeType ideType)
        {
            var report = _learningProxy != null ? _learningProxy.StudyReportInProcess : null;
            if (report == null) return;
            string url = WebAPI.Instance.strHost + "/learning-business-gateway/v1/codeIde/code"
                + "?courseId=" + report.courseId + "&chapterId=" + report.chapterId
                + "&questionId=" + report.questionId + "&ideType=" + (int)ideType;
            string response = await HttpRequest.Instance.SendRequest(url, (JsonData)null, "GET", true);
            if (!string.IsNullOrEmpty(response))
            {
                CodeData = response;
            }
        }

        /// <summary>
        /// Uploads the student's code of the report as the question's code file and marks the
        /// file as sent. (The request path is a guess.)
        /// </summary>
        public async FSTask UploadCodeIdeFile()
        {
            var report = _learningProxy != null ? _learningProxy.StudyReportInProcess : null;
            if (report == null || !report.hasUploadFile) return;
            JsonData body = new JsonData();
            body["courseId"] = report.courseId;
            body["chapterId"] = report.chapterId;
            body["questionId"] = report.questionId;
            body["studentCode"] = report.studentCode;
            string url = WebAPI.Instance.strHost + "/learning-business-gateway/v1/codeIde/upload";
            string response = await HttpRequest.Instance.SendRequest(url, body, "POST", true);
            if (!string.IsNullOrEmpty(response))
            {
                report.hasUploadFile = false;
            }
        }
    }
}
