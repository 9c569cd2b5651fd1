using System;
using Newtonsoft.Json;

namespace Scripts.Hotfix
{
    /// <summary>Reads JSON text into the app's data classes.</summary>
    public static class JsonSerializationExtension
    {
        /// <summary>
        /// <paramref name="json"/> read into a <typeparamref name="T"/> by field and property
        /// names, or <paramref name="fallback"/> when the text is empty or not such an object.
        /// </summary>
        public static T ReadToClass<T>(string json, T fallback)
        {
            if (string.IsNullOrEmpty(json))
            {
                return fallback;
            }
            try
            {
                T value = JsonConvert.DeserializeObject<T>(json);
                return value == null ? fallback : value;
            }
            catch (JsonException e)
            {
                UnityEngine.Debug.LogWarning($"[Json] cannot read {typeof(T).Name}: {e.Message}");
                return fallback;
            }
        }
    }
}
