using LitJson;
using Newtonsoft.Json;

namespace VeryFS.Framework.Runtime
{
    /// <summary>Any value as JSON text, for logs and for handing data on as a string.</summary>
    public static class ObjectJsonExtensions
    {
        /// <summary>
        /// <paramref name="obj"/> as JSON text: "null" for null, a browser JSON node or LitJson data
        /// as its own JSON, anything else serialized by its public fields and properties.
        /// </summary>
        public static string ToJsonString(this object obj)
        {
            if (obj == null)
            {
                return "null";
            }
            if (obj is ZenFulcrum.EmbeddedBrowser.JSONNode node)
            {
                return node.AsJSON;
            }
            if (obj is JsonData data)
            {
                return data.ToJson();
            }
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }
    }
}
