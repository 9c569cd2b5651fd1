using System.Text;
using Newtonsoft.Json.Linq;

namespace Scripts.Hotfix
{
    /// <summary>Helpers for the Morton code files.</summary>
    public static class MortonUtils
    {
        /// <summary>Number of parts that <see cref="CodeToArrayString"/> returns.</summary>
        public const int PartCount = 5;

        /// <summary>
        /// Splits a saved code file into its parts: [0] front code, [1] student code, [2] end code,
        /// [3] code type, [4] file name. A file that is a JSON object is read by those keys
        /// (frontCode, studentCode, endCode, codeType, fileName); any other file is all student
        /// code. (The part order follows the callers, which read [1] as the code and [4] as the
        /// file name; the key names are a guess.)
        /// </summary>
        public static string[] CodeToArrayString(byte[] data)
        {
            var parts = new string[PartCount];
            for (int i = 0; i < PartCount; i++) parts[i] = string.Empty;
            if (data == null || data.Length == 0) return parts;

            var text = Encoding.UTF8.GetString(data);
            if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);

            var trimmed = text.TrimStart();
            if (trimmed.StartsWith("{"))
            {
                try
                {
                    var json = JObject.Parse(trimmed);
                    parts[0] = (string)json["frontCode"] ?? string.Empty;
                    parts[1] = (string)json["studentCode"] ?? string.Empty;
                    parts[2] = (string)json["endCode"] ?? string.Empty;
                    parts[3] = json["codeType"]?.ToString() ?? string.Empty;
                    parts[4] = (string)json["fileName"] ?? string.Empty;
                    return parts;
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    // Not JSON after all: fall through and keep it as plain code.
                }
            }
            parts[1] = text;
            return parts;
        }
    }
}
