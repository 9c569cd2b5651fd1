using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Scripts.Hotfix
{
    /// <summary>Reading JSON text and objects without exceptions.</summary>
    public static class JsonTokenExtensions
    {
        /// <summary>Parses the text as a JSON object; false (and null) if it is not one.</summary>
        public static bool TryGetJObject(this string text, out JToken json)
        {
            json = null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            try
            {
                json = JToken.Parse(text) as JObject;
            }
            catch (JsonException)
            {
                json = null;
            }
            return json != null;
        }

        /// <summary>The object under <paramref name="key"/>; false (and null) if there is none.</summary>
        public static bool TryGetJObject(this JToken token, string key, out JObject json)
        {
            json = (token as JObject)?[key] as JObject;
            return json != null;
        }

        /// <summary>The value under <paramref name="key"/> as text, or <paramref name="defaultValue"/> when missing or null.</summary>
        public static string TryGetValueAsString(this JObject json, string key, string defaultValue)
        {
            JToken value = json?[key];
            if (value == null || value.Type == JTokenType.Null)
            {
                return defaultValue;
            }
            return value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
        }
    }
}
