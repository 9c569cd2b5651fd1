using System;
using LitJson;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>Reports the cloud code's make records to the app's server.</summary>
    public static class CloudCodeManager
    {
        private const string RecordPath = "/cloud-code/make-record";

        private static Action<int> _onReport;
        private static Action<int> _onFail;

        /// <summary>The callbacks of the next report: done (0 on success, else the error code) and failed.</summary>
        public static void ReportMakeRecord(Action<int> onReport, Action<int> onFail)
        {
            _onReport = onReport;
            _onFail = onFail;
        }

        /// <summary>Sends the program made in a unit's lesson; calls the report callbacks with the outcome.</summary>
        public static void SetCardiacRootMeneurProgram(int unitId, object lessonId, string program, string extra)
        {
            Send(unitId, lessonId, program, extra).Forget();
        }

        private static async FSTask Send(int unitId, object lessonId, string program, string extra)
        {
            var body = new JsonData();
            body["unitId"] = unitId;
            body["lessonId"] = lessonId?.ToString() ?? string.Empty;
            body["program"] = program ?? string.Empty;
            body["extra"] = extra ?? string.Empty;
            byte[] answer = await AppWebAPI.RequestAsync(RecordPath, HttpMethodType.POST, Scripts.Application.Models.GlobalSettings.HttpGatewayUrl, body.ToJson(), false, true);
            int code = answer == null ? -1 : 0;
            _onReport?.Invoke(code);
            if (code != 0) _onFail?.Invoke(code);
        }
    }
}
