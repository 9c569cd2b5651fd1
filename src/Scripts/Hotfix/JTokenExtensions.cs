using System;
using Newtonsoft.Json.Linq;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Typed reads of a JSON.NET object's members by key. A missing key, or a value of another
    /// kind, reads as null (objects and arrays) or 0 (numbers).
    /// </summary>
    public static class JTokenExtensions
    {
        /// <summary>The member under key when it is an object, else null.</summary>
        public static JObject GetJObject(this JToken token, string key)
        {
            return token?[key] as JObject;
        }

        /// <summary>The member under key when it is an array, else null.</summary>
        public static JArray GetJArray(this JToken token, string key)
        {
            return token?[key] as JArray;
        }

        /// <summary>The member under key as an int; numbers and numeric strings are read.</summary>
        public static int GetInt(this JToken token, string key)
        {
            return token?[key].ToInt() ?? 0;
        }

        /// <summary>The token as an int; numbers and numeric strings are read, anything else is 0.</summary>
        public static int ToInt(this JToken value)
        {
            if (value == null)
            {
                return 0;
            }
            if (value.Type == JTokenType.Integer || value.Type == JTokenType.Float)
            {
                return Convert.ToInt32(((JValue)value).Value);
            }
            int parsed;
            return value.Type == JTokenType.String && int.TryParse((string)value, out parsed) ? parsed : 0;
        }
    }
}
