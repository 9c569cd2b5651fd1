using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;

namespace Scripts.Hotfix
{
    /// <summary>The outside libraries' helpers the IDE calls: zlib inflate and JSON reading.</summary>
    public static class ThridPartyAPI
    {
        /// <summary>Inflates zlib-wrapped data.</summary>
        public static byte[] ZInflate(byte[] data)
        {
            using (var input = new MemoryStream(data))
            using (var zlib = new ZLibStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                zlib.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>Reads JSON into plain objects (a JObject, read with obj["key"]).</summary>
        public static object DeserializeObject(string json, JsonSerializerSettings settings)
        {
            return JsonConvert.DeserializeObject(json, settings);
        }
    }
}
