using System.Collections.Generic;
using LitJson;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Asks the app's AI service about a run's errors: whether the error is the OJ's, and its
    /// explanation. Requests go through <see cref="AppWebAPI"/>; the answers are kept per kind.
    /// </summary>
    public class AIManager
    {
        public static readonly AIManager Instance = new AIManager();

        private const string JsToOjPath = "/ai/js-to-oj";
        private const string ExplainPath = "/ai/explain-error";

        private readonly Dictionary<int, List<string>> _jsToOjValues = new Dictionary<int, List<string>>();

        /// <summary>Sends the run's messages; returns the answer's priority (0: none).</summary>
        public async FSTask<int> JsToOJ(Dictionary<string, List<string>> messages, int kind)
        {
            JsonData answer = await Post(JsToOjPath, messages);
            var values = new List<string>();
            int priority = 0;
            if (answer != null && answer.IsObject)
            {
                if (answer.ContainsKey("values") && answer["values"].IsArray)
                {
                    for (int i = 0; i < answer["values"].Count; i++) values.Add(answer["values"][i].ToString());
                }
                if (answer.ContainsKey("priority") && answer["priority"].IsInt) priority = (int)answer["priority"];
            }
            _jsToOjValues[kind == 2 ? 1 : kind] = values;
            return priority;
        }

        /// <summary>The answer of the last <see cref="JsToOJ"/> of a kind; null before one.</summary>
        public List<string> GetJsToOjValue(int kind)
        {
            return _jsToOjValues.TryGetValue(kind, out var values) ? values : null;
        }

        /// <summary>The explanation of an error (empty when the service gives none).</summary>
        public async FSTask<string> RegManualExplainError(Dictionary<string, List<string>> messages, string error)
        {
            JsonData answer = await Post(ExplainPath, messages);
            if (answer != null && answer.IsObject && answer.ContainsKey("explain")) return answer["explain"].ToString();
            return string.Empty;
        }

        /// <summary>Waits the short pause before the AI's answer is read out.</summary>
        public FSTask GenAISoundInterval()
        {
            return FSTask.Delay(300);
        }

        private static async FSTask<JsonData> Post(string path, Dictionary<string, List<string>> messages)
        {
            string body = JsonMapper.ToJson(messages);
            byte[] bytes = await AppWebAPI.RequestAsync(path, HttpMethodType.POST, Scripts.Application.Models.GlobalSettings.HttpGatewayUrl, body, false, true);
            if (bytes == null || bytes.Length == 0) return null;
            try
            {
                return JsonMapper.ToObject(System.Text.Encoding.UTF8.GetString(bytes));
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
