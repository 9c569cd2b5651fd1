using Newtonsoft.Json.Linq;

namespace Scripts.Hotfix
{
    /// <summary>The gold-task mission popup: reading the error message out of a server answer.</summary>
    public partial class GoldTaskMissionPopupViewController
    {
        /// <summary>
        /// The message of an error answer: its "msg" (at the top or under "data"), else the
        /// answer's text as it is.
        /// </summary>
        public static string GetErrorMsg(string responseBody)
        {
            if (string.IsNullOrEmpty(responseBody) || !responseBody.TryGetJObject(out JToken token) || !(token is JObject json))
            {
                return responseBody ?? string.Empty;
            }
            if (json.TryGetValue("msg", out JToken msg))
            {
                return msg.ToString();
            }
            if (json.TryGetJObject("data", out JObject data) && data.TryGetValue("msg", out JToken dataMsg))
            {
                return dataMsg.ToString();
            }
            return responseBody;
        }
    }
}
