namespace Scripts.Hotfix.Api
{
    /// <summary>Paths of the API server's endpoints, appended to WebAPI.strHost.</summary>
    public static class ApiUrls
    {
        /// <summary>Client heartbeat; answers the delay before the next one.</summary>
        public const string HeartBeatReport = "/learning-event/v1/report/heartBeat";

        /// <summary>Learning events of a course unit.</summary>
        public const string LearningEvent = "/learning-event/v1/report/learning";

        /// <summary>Learning events of the strengthening practice.</summary>
        public const string StrengthenReport = "/learning-event/v1/report/strengthen";

        /// <summary>Learning events of a homework.</summary>
        public const string HomeworkLearningEvent = "/learning-event/v1/report/homework";

        /// <summary>Learning events of a homework's strengthening practice.</summary>
        public const string HomeworkLearningEventStrengthen = "/learning-event/v1/report/homework/strengthen";

        /// <summary>The server's current time.</summary>
        public const string CurrentTime = "/client-prepare-service/v1/systemTime";

        /// <summary>A login QR code and its session id.</summary>
        public const string SSOGetQRCodeUrl = "/login/v3/sso/qrcode";

        /// <summary>Whether the login QR code of a session has been scanned.</summary>
        public const string SSOCheckQRCodeUrl = "/login/v3/sso/qrcode/check";

        /// <summary>The home page's entrances.</summary>
        public const string EntranceDetail = "/client-prepare-service/v1/entrance/detail";

        /// <summary>The reminders of current activities.</summary>
        public const string GetActivityRemindList = "/client-prepare-service/v1/activity/remind/list";

        /// <summary>The extension courses.</summary>
        public const string ExtendCourseList = "/courseware/course/list-extend";

        /// <summary>A QR code for binding the account to a messenger account.</summary>
        public const string WXBindGetQRCodeUrl = "/login/v3/account/bind/wx/qrcode";
    }
}
