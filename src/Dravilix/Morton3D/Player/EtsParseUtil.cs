using System;
using Dravilix.Morton3D.Player.Config;
using LitJson;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// Builds course objects from their ETS config JSON.
    /// </summary>
    public static class EtsParseUtil
    {
        /// <summary>
        /// Builds a <typeparamref name="T"/> from <paramref name="json"/>: through its
        /// constructor taking an <see cref="IConfig"/> where it has one, else by mapping the
        /// JSON's fields.
        /// </summary>
        public static T ParseJson<T>(string json)
        {
            if (typeof(T).GetConstructor(new[] { typeof(IConfig) }) != null)
            {
                var config = new JsonConfig(JsonMapper.ToObject(json));
                return (T)Activator.CreateInstance(typeof(T), config);
            }
            return JsonMapper.ToObject<T>(json);
        }
    }
}
