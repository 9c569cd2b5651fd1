using LitJson;

namespace VeryFS.Framework.Runtime
{
    /// <summary>Any value as JSON text, for logs (public fields and properties, lists, dictionaries).</summary>
    public static class ObjectJsonExtensions
    {
        /// <summary>The value as JSON text ("null" for null).</summary>
        public static string ToJsonString(this object value)
        {
            return value == null ? "null" : JsonMapper.ToJson(value);
        }
    }
}
