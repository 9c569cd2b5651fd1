using System;
using Newtonsoft.Json;
using Scripts.Application.Models;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The code-IDE data of a lesson: submits the learner's code answer to the server.
    /// </summary>
    public class PythonSoftProxy : VeryProxy
    {
        public const string NAME = "PythonSoftProxy";

        public override string ProxyName
        {
            get { return NAME; }
        }

        /// <summary>
        /// Posts the answer built from <paramref name="builder"/> (as JSON) to the gateway's C++
        /// submit address. True when the server answered; false for no builder or a failed request.
        /// </summary>
        public async FSTask<bool> SubmitCppCode(AnswerBuildParam.Builder builder)
        {
            if (builder == null)
            {
                return false;
            }
            try
            {
                string body = JsonConvert.SerializeObject(builder.Build());
                string url = GlobalSettings.HttpGatewayUrl.TrimEnd('/') + "/cpp/answer/submit";
                string reply = await HttpRequest.Instance.SendRequest(url, body, "POST", false, "application/json",
                    requireToken: true);
                return !string.IsNullOrEmpty(reply);
            }
            catch (Exception e)
            {
                IL2Log.LogError("SubmitCppCode: " + e.Message, NAME);
                return false;
            }
        }
    }
}
