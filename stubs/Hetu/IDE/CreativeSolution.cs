// Stand-in for the block IDE's creative solution (the block IDE is not here): the projects of one
// lesson and the resource files they use, read from and written to JSON.
using System.Collections.Generic;
using LitJson;

namespace Hetu.IDE
{
    /// <summary>
    /// The projects of one lesson, the uuid of the one to start with, the material library and
    /// the stored resource files.
    /// Saved form: {"init": uuid, "projects": [project…], "library": [node…], "storage": [node…]}.
    /// </summary>
    public class CreativeSolution
    {
        public string init = string.Empty;
        public List<CreativeProject> projects = new List<CreativeProject>();
        public List<ResourceNode> library = new List<ResourceNode>();
        public List<ResourceNode> storage = new List<ResourceNode>();

        /// <summary>A deep copy of a node list.</summary>
        public List<ResourceNode> CloneJson(List<ResourceNode> nodes)
        {
            var list = new List<ResourceNode>();
            if (nodes != null)
            {
                foreach (var n in nodes)
                {
                    list.Add(ResourceNode.FromJson(n.ToJson()));
                }
            }
            return list;
        }

        /// <summary>The library and stored resource files, each hash once (the library first).</summary>
        public ResourceNode[] ResourceMapToResourceNodes()
        {
            var seen = new HashSet<string>();
            var list = new List<ResourceNode>();
            foreach (var n in library)
            {
                if (n.Hash == null || seen.Add(n.Hash))
                {
                    list.Add(n);
                }
            }
            foreach (var n in storage)
            {
                if (n.Hash == null || seen.Add(n.Hash))
                {
                    list.Add(n);
                }
            }
            return list.ToArray();
        }

        /// <summary>Writes the solution.</summary>
        public JsonData ToJson()
        {
            var json = new JsonData();
            json["init"] = init ?? string.Empty;
            json["projects"] = ToArray(projects, p => p.ToJson());
            json["library"] = ToArray(library, n => n.ToJson());
            json["storage"] = ToArray(storage, n => n.ToJson());
            return json;
        }

        /// <summary>Reads a solution written by <see cref="ToJson"/>.</summary>
        public static CreativeSolution FromJson(JsonData json)
        {
            var solution = new CreativeSolution();
            if (json.ContainsKey("init") && json["init"] != null)
            {
                solution.init = json["init"].ToString();
            }
            if (json.ContainsKey("projects") && json["projects"] != null)
            {
                var arr = json["projects"];
                for (int i = 0; i < arr.Count; i++)
                {
                    var p = new CreativeProject();
                    p.FromJson(arr[i]);
                    solution.projects.Add(p);
                }
            }
            ReadNodes(json, "library", solution.library);
            ReadNodes(json, "storage", solution.storage);
            return solution;
        }

        private static void ReadNodes(JsonData json, string key, List<ResourceNode> into)
        {
            if (json.ContainsKey(key) && json[key] != null)
            {
                var arr = json[key];
                for (int i = 0; i < arr.Count; i++)
                {
                    into.Add(ResourceNode.FromJson(arr[i]));
                }
            }
        }

        private static JsonData ToArray<T>(List<T> items, System.Func<T, JsonData> write)
        {
            var arr = new JsonData();
            arr.SetJsonType(JsonType.Array);
            foreach (var item in items)
            {
                arr.Add(write(item));
            }
            return arr;
        }
    }
}
