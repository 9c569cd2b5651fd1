using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Turns the judge's error answer into the IDE's error info: the error text (the answer's
    /// "error_info" or "msg", under "data" or at the top, else the answer as it is), its lines
    /// joined by the split text.
    /// </summary>
    public static class RegexErrorController
    {
        public static CPPNewErrorInfo ProcessError(string responseBody, PythonSoftType softType,
            Dictionary<string, string> codeFiles, string inputCode, bool colored, int lineOffset,
            string splitChar, PythonSoftType targetType)
        {
            string text = responseBody ?? string.Empty;
            if (text.TryGetJObject(out JToken token))
            {
                JObject json = token.TryGetJObject("data", out JObject data) ? data : (JObject)token;
                string info = json.TryGetValueAsString("error_info", null) ?? json.TryGetValueAsString("msg", null);
                if (info != null)
                {
                    text = info;
                }
            }
            text = text.Replace("\r\n", "\n");
            if (!string.IsNullOrEmpty(splitChar) && splitChar != "\n")
            {
                text = text.Replace("\n", splitChar);
            }
            if (colored)
            {
                text = "<color=#ff0000>" + text + "</color>";
            }
            return new CPPNewErrorInfo
            {
                ErrorContent = text,
                Info_SourceContent = inputCode,
                errorType = PythonErrorType.OjError,
            };
        }
    }
}
