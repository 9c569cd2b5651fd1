using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The student's work in a code IDE reported to the app's server, and the similarity check of
    /// the submitted code, both for the current question of the study report (the code names no
    /// route of its own, so they sit beside the code IDE's report).
    /// </summary>
    public static class PythonAction
    {
        private const string Route = "/learning-business-gateway/v1/codeIde/";

        /// <summary>Reports the question's code and submits; a debug (look-back) run reports nothing.</summary>
        public static void Report(bool isDebugMode)
        {
            if (!isDebugMode)
            {
                _ = Send("action");
            }
        }

        /// <summary>
        /// Asks for the similarity check of the submitted code; the answer's data goes out as
        /// <see cref="NotificationConstants.CHECK_SIMILARITY_RESULT"/>.
        /// </summary>
        public static async void CheckSimilarity()
        {
            string answer = await Send("similarity");
            JsonData json = string.IsNullOrEmpty(answer) ? null : JsonMapper.ToObject(answer);
            if (json != null && json.IsObject && json.ContainsKey("data"))
            {
                VeryFacade.Instance.SendNotification(NotificationConstants.CHECK_SIMILARITY_RESULT, json["data"]);
            }
        }

        private static FSTask<string> Send(string path)
        {
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy;
            if (courseProxy?.LearningProxy == null || appProxy == null)
            {
                return FSTask.FromResult(string.Empty);
            }
            StudyReport report = courseProxy.LearningProxy.StudyReportInProcess;
            var body = new JsonData();
            body["userId"] = appProxy.UserId;
            body["questionId"] = report.questionId;
            body["submitCount"] = report.submitCount;
            body["studentCode"] = report.studentCode;
            return HttpRequest.Instance.SendRequest(WebAPI.Instance.strHost + Route + path, body, "POST", true);
        }
    }
}
