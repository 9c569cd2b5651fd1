using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>A JSON answer of the IDE's web page, read by key (a missing key reads as null).</summary>
    public class IL2JsonData
    {
        public JsonData Data;

        public IL2JsonData()
        {
        }

        public IL2JsonData(JsonData data)
        {
            Data = data;
        }

        public JsonData this[string key]
        {
            get { return Data != null && Data.IsObject && Data.ContainsKey(key) ? Data[key] : null; }
        }

        /// <summary>Reads the page's JSON text; null when it is not JSON.</summary>
        public static IL2JsonData Parse(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                return new IL2JsonData(JsonMapper.ToObject(json));
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
