using LitJson;

namespace Scripts.Application.Proxies.Teach
{
    /// <summary>Objects from JSON texts.</summary>
    public static class IOJsonStringUtility
    {
        /// <summary>The object of the JSON text; default (null) for an empty or unreadable text.</summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            try
            {
                return JsonMapper.ToObject<T>(json);
            }
            catch (JsonException)
            {
                return default(T);
            }
        }
    }
}
