// Stand-in for the block IDE's Hetu.IDE.AssetLibrary (the block IDE is not here): the materials a
// creative project may use, and the resource files they need.
using System.Collections.Generic;

namespace Hetu.IDE
{
    /// <summary>The materials of a project by kind and name, and the known resource files by hash.</summary>
    public class AssetLibrary
    {
        private static readonly Dictionary<string, ResourceNode> sResources = new Dictionary<string, ResourceNode>();

        /// <summary>The next id for a material made on this device (counts down from -1).</summary>
        public static int LocalIdGenerator = -1;

        private readonly List<MaterialAsset> mAssets = new List<MaterialAsset>();

        /// <summary>Makes a resource file known, by its hash.</summary>
        public static void InitResource(ResourceNode node)
        {
            if (node?.Hash != null)
            {
                sResources[node.Hash] = node;
            }
        }

        /// <summary>The name of the scene's root object in a scene file: the file name without folder and extension.</summary>
        public static string GetSceneName(string sceneUrl)
        {
            if (string.IsNullOrEmpty(sceneUrl))
            {
                return sceneUrl;
            }
            var name = sceneUrl.Replace('\\', '/');
            var slash = name.LastIndexOf('/');
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
            }
            var dot = name.IndexOf('.');
            return dot > 0 ? name.Substring(0, dot) : name;
        }

        /// <summary>Adds a material (one of the same kind and name is replaced).</summary>
        public void AddAsset(MaterialAsset asset)
        {
            if (asset == null)
            {
                return;
            }
            mAssets.RemoveAll(a => a.Type == asset.Type && a.Name == asset.Name);
            mAssets.Add(asset);
        }

        /// <summary>The material of <paramref name="type"/> named <paramref name="name"/>, or null.</summary>
        public MaterialAsset GetAsset(MaterialType type, string name)
        {
            return mAssets.Find(a => a.Type == type && a.Name == name);
        }

        /// <summary>The material with id <paramref name="id"/>, or null.</summary>
        public MaterialAsset GetAsset(int id)
        {
            return mAssets.Find(a => a.ID == id);
        }

        /// <summary>One category per kind in <paramref name="types"/>, each with that kind's materials.</summary>
        public MaterialCategoryData[] AllCategories(params MaterialType[] types)
        {
            var list = new List<MaterialCategoryData>();
            foreach (var type in types)
            {
                var data = new MaterialCategoryData { name = type.ToString(), type = type };
                data.assets.AddRange(mAssets.FindAll(a => a.Type == type));
                list.Add(data);
            }
            return list.ToArray();
        }

        /// <summary>Removes every material.</summary>
        public void Clear()
        {
            mAssets.Clear();
        }
    }
}
