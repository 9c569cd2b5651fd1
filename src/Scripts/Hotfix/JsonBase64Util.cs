using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Writes lists of strings as JSON arrays, plain or base64 (UTF-8).
    /// </summary>
    public static class JsonBase64Util
    {
        public static string BuildJsonArrayString(List<string> items)
        {
            return JsonConvert.SerializeObject(items ?? new List<string>());
        }

        public static string BuildJsonArrayBase64(List<string> items)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(BuildJsonArrayString(items)));
        }
    }
}
