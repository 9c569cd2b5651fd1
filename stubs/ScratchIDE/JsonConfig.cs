// Stand-in for the block IDE's ScratchIDE.JsonConfig (the block IDE is not here): reads a material's
// settings from JSON.
using LitJson;

namespace ScratchIDE
{
    /// <summary>Reads named settings from a JSON object; missing keys read as defaults.</summary>
    public class JsonConfig
    {
        public JsonConfig(JsonData json)
        {
            Json = json ?? new JsonData();
        }

        /// <summary>The JSON read.</summary>
        public JsonData Json { get; }

        public bool Has(string key)
        {
            return Json.IsObject && Json.ContainsKey(key) && Json[key] != null;
        }

        public string ReadString(string key, string defaultValue = "")
        {
            return Has(key) ? Json[key].ToString() : defaultValue;
        }

        public int ReadInt(string key, int defaultValue = 0)
        {
            if (!Has(key))
            {
                return defaultValue;
            }
            var v = Json[key];
            if (v.IsInt)
            {
                return (int)v;
            }
            return int.TryParse(v.ToString(), out var i) ? i : defaultValue;
        }
    }
}
