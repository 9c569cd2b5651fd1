using System;
using System.Net.NetworkInformation;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
    /// <summary>The course navigation and hosting members that the C++ IDE calls.</summary>
    public partial class CourseProxy
    {
        public const string EVENT_NAVIGATION = "EVENT_NAVIGATION";
        public const string EVENT_NOVICE_FORCE_GO_HOME = "EVENT_NOVICE_FORCE_GO_HOME";
        public const string EVENT_CHECK_SERVER = "EVENT_CHECK_SERVER";

        private static CourseType _currentCourseType = CourseType.KTBJ;

        /// <summary>The URLs of the course's web pages.</summary>
        public UrlStorage _UrlStorage { get; } = new UrlStorage();

        /// <summary>The learning proxy of a model popup, when one is open.</summary>
        public ModelPupupLearningProxy ModelPupupLearningProxy { get; } = new ModelPupupLearningProxy();

        /// <summary>The version of the IDE's JS code on the server (empty until told).</summary>
        public string JsVersion { get; set; } = string.Empty;

        /// <summary>The kind of the current course.</summary>
        public static CourseType CurrentCourseType()
        {
            return _currentCourseType;
        }

        /// <summary>Whether the H5 pages are served by the app on this machine.</summary>
        public bool IsSelfHostH5()
        {
            string url = _UrlStorage.cppH5Url;
            return !string.IsNullOrEmpty(url) && (url.Contains("127.0.0.1") || url.Contains("localhost"));
        }

        public FSTask<string> GetJsVersion()
        {
            return FSTask.FromResult(JsVersion);
        }

        /// <summary>Tells the app that the IDE's web server starts (or stops) serving a page kind.</summary>
        public FSTask PostCheckServerByUrl(bool start, string kind, string url, Action callback)
        {
            SendNotification(EVENT_CHECK_SERVER, new object[] { start, kind, url });
            callback?.Invoke();
            return FSTask.CompletedTask;
        }

        public FSTask NewNavigation(string page, int id)
        {
            SendNotification(EVENT_NAVIGATION, new object[] { page, id });
            return FSTask.CompletedTask;
        }

        public void NoviceCourseForceGoHome(int courseId, int unitId)
        {
            SendNotification(EVENT_NOVICE_FORCE_GO_HOME, new[] { courseId, unitId });
        }
    }
}
