// Stand-in for the block IDE's Hetu.IDE.ResourceNode (the block IDE is not here): one resource file
// of a creative project, known by its content hash.
using System.Collections.Generic;
using LitJson;

namespace Hetu.IDE
{
    /// <summary>One resource file of a project: id, name, content hash, size and kind.</summary>
    public class ResourceNode
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }
        public MaterialType Type { get; set; }

        /// <summary>The local path of the kept file, or "" when it is not kept.</summary>
        public string FilePath => LocalResourceStore.Has(Hash) ? LocalResourceStore.PathOf(Hash) : string.Empty;

        /// <summary>Where the file can be fetched from (may be empty).</summary>
        public string Url { get; set; }

        /// <summary>Adds a download of this file to <paramref name="downloads"/> when it is not kept yet and has a URL.</summary>
        public void VisitDownloadUnits(List<DownloadUnit> downloads)
        {
            if (!LocalResourceStore.Has(Hash) && !string.IsNullOrEmpty(Url))
            {
                downloads.Add(new DownloadUnit { url = Url, size = Size, hash = Hash });
            }
        }

        /// <summary>Reads a node from its saved form (keys id, name, hash, size, type).</summary>
        public static ResourceNode FromJson(JsonData json)
        {
            var node = new ResourceNode();
            if (json == null || !json.IsObject)
            {
                return node;
            }
            if (json.ContainsKey("id") && json["id"] != null && json["id"].IsInt)
            {
                node.Id = (int)json["id"];
            }
            if (json.ContainsKey("name") && json["name"] != null)
            {
                node.Name = json["name"].ToString();
            }
            if (json.ContainsKey("hash") && json["hash"] != null)
            {
                node.Hash = json["hash"].ToString();
            }
            if (json.ContainsKey("size") && json["size"] != null)
            {
                long.TryParse(json["size"].ToString(), out var size);
                node.Size = size;
            }
            if (json.ContainsKey("url") && json["url"] != null)
            {
                node.Url = json["url"].ToString();
            }
            if (json.ContainsKey("type") && json["type"] != null && json["type"].IsInt)
            {
                node.Type = (MaterialType)(int)json["type"];
            }
            return node;
        }

        /// <summary>Writes the node in its saved form.</summary>
        public JsonData ToJson()
        {
            var json = new JsonData();
            json["id"] = Id;
            json["name"] = Name ?? string.Empty;
            json["hash"] = Hash ?? string.Empty;
            json["size"] = Size;
            json["type"] = (int)Type;
            json["url"] = Url ?? string.Empty;
            return json;
        }

        public override string ToString()
        {
            return $"{Name}#{Id}({Hash})";
        }
    }
}
