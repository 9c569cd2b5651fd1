using Newtonsoft.Json.Linq;

namespace Scripts.Hotfix
{
    /// <summary>Reads JSON text of the code projects.</summary>
    public static class PythonJsonParse
    {
        /// <summary>The JSON object in <paramref name="text"/>; null when the text is not one.</summary>
        public static JObject GetJObject(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || !text.TrimStart().StartsWith("{"))
            {
                return null;
            }
            try
            {
                return JObject.Parse(text);
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }
    }
}
