using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Sends a run's code and settings to the judge service over the app's requests and gives
    /// back its answer JSON (the code names no route of its own, so it sits beside the judge's
    /// other routes); empty when no answer comes.
    /// </summary>
    public static class OJ2CSSendMediator
    {
        /// <summary>
        /// The judge's answer for the run described by <paramref name="parameters"/> (by position:
        /// source, table, question, course task, user, preset data, OS, ...); empty when there is none.
        /// </summary>
        public static async FSTask<string> SendCodeAndConfigData(object[] parameters, bool isLocalMode, string code, string preCode)
        {
            var body = new JsonData();
            body["parameters"] = JsonMapper.ToObject(JsonMapper.ToJson(parameters ?? new object[0]));
            body["isLocalMode"] = isLocalMode;
            body["code"] = code ?? string.Empty;
            body["preCode"] = preCode ?? string.Empty;
            string answer = await HttpRequest.Instance.SendRequest(WebAPI.Instance.strHost + "/online-judge-service/self/oj/v1/codeAndConfig", body, "POST", true);
            return answer ?? string.Empty;
        }
    }
}
