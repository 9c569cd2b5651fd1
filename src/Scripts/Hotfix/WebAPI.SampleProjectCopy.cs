using System;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// Asks the server to copy the sample project <paramref name="zipName"/> as a new project of
        /// the user for game <paramref name="gameId"/>. The result's courseId is -1 when nothing was
        /// copied. (The API path is not known from the callers; it is a plain guess.)
        /// </summary>
        public async FSTask<AISampleResult> CreateNewProjectBy(string gameId, string zipName)
        {
            var result = new AISampleResult();
            var url = $"{this.strHost}/api/project/copyFromSample";
            var body = new JsonData();
            body["gameId"] = gameId ?? string.Empty;
            body["zipName"] = zipName ?? string.Empty;
            string text = await HttpRequest.Instance.SendRequest(url, body, "POST");
            if (string.IsNullOrEmpty(text))
            {
                return result;
            }
            try
            {
                JsonData json = JsonMapper.ToObject(text);
                if (json.IsObject && json.ContainsKey("data") && json["data"] != null && json["data"].IsObject)
                {
                    JsonData data = json["data"];
                    if (data.ContainsKey("courseId") && data["courseId"] != null)
                    {
                        result.courseId = Convert.ToInt64(data["courseId"].ToString());
                    }
                    if (data.ContainsKey("projectCode") && data["projectCode"] != null)
                    {
                        result.projectCode = data["projectCode"].ToString();
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"CreateNewProjectBy: {e.Message}");
                result.courseId = -1;
            }
            return result;
        }
    }
}
