using System;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>The quick-login log call that AppProxy's verification window makes.</summary>
    public partial class WebAPI
    {
        /// <summary>
        /// Reports a step of the quick login (1: the verification page was opened) to the server,
        /// without waiting and without reading the answer. The path is not known from any caller;
        /// it is a plain guess beside the other login calls.
        /// </summary>
        public void UploadQuickLoginLog(int step)
        {
            JsonData body = new JsonData();
            body["step"] = step;
            body["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            ApiRequestPostNoWait(strHost + "/login/v1/quickLogin/log", body.ToJson());
        }
    }
}
