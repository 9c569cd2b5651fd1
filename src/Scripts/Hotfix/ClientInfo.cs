/*
 * Holds the app version and OS and serializes them to LitJson along with a fixed appId string;
 * busiBody is not written to the output.
 */
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// app端基本信息
    /// </summary>
    public class ClientInfo
    {
        public string appVersion;
        public string os;
        public string busiBody;

        public JsonData ToJsonData()
        {
            var jsonData = new JsonData();
            jsonData["appVersion"] = appVersion;
            jsonData["os"] = os;
            jsonData["appId"] = "YOUR_APP_ID";
            return jsonData;
        }
    }
}
