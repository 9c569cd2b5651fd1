using System.Text;

namespace Scripts.Hotfix
{
    /// <summary>The launch settings handed to the IDE's web server, as one JSON object.</summary>
    public class ConfigInfo
    {
        public string projectUrl;
        public string deviceFlag;
        public string appVersion;
        public string chainId;
        public string studentKey;
        public string apiEnv;
        public string srcProjectCode;
        public string programType;
        public string appChannel;
        public string token;
        /// <summary>Raw JSON: a quoted id or null.</summary>
        public string projectHomeworkId = "null";
        /// <summary>Raw JSON (quoted by the caller).</summary>
        public string type = "null";
        /// <summary>Raw JSON (quoted by the caller).</summary>
        public string studentId = "null";
        /// <summary>Raw JSON; empty means null.</summary>
        public string extendJson;
        public string currentTime;

        /// <summary>The settings as JSON: plain fields quoted, the raw ones as given.</summary>
        public string ConvertToString()
        {
            var sb = new StringBuilder("{");
            Add(sb, "projectUrl", Quote(projectUrl));
            Add(sb, "deviceFlag", Quote(deviceFlag));
            Add(sb, "appVersion", Quote(appVersion));
            Add(sb, "chainId", Quote(chainId));
            Add(sb, "studentKey", Quote(studentKey));
            Add(sb, "apiEnv", Quote(apiEnv));
            Add(sb, "srcProjectCode", Quote(srcProjectCode));
            Add(sb, "programType", Quote(programType));
            Add(sb, "appChannel", Quote(appChannel));
            Add(sb, "token", Quote(token));
            Add(sb, "projectHomeworkId", Raw(projectHomeworkId));
            Add(sb, "type", Raw(type));
            Add(sb, "studentId", Raw(studentId));
            Add(sb, "extendJson", Raw(extendJson));
            Add(sb, "currentTime", Quote(currentTime));
            sb.Length--;
            return sb.Append('}').ToString();
        }

        private static void Add(StringBuilder sb, string key, string json)
        {
            sb.Append('"').Append(key).Append("\":").Append(json).Append(',');
        }

        private static string Raw(string value) => string.IsNullOrEmpty(value) ? "null" : value;

        private static string Quote(string value)
        {
            return value == null ? "null" : "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }
}
