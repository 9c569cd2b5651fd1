using System;
using System.Collections.Generic;
using System.Text;
using LitJson;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A checklist of asset files: UTF-8 JSON <c>{"bundles":[{"name":…,"hash":…,"size":…}]}</c>.
    /// Two checklists give the files to download (<see cref="GetDiffFiles"/>); a downloaded one is
    /// merged into the app's (<see cref="Merge"/>).
    /// </summary>
    public class ResourceManifest
    {
        private readonly Dictionary<string, ResourceManifestFile> _byName = new Dictionary<string, ResourceManifestFile>();

        public ResourceManifest()
        {
            bundles = new ResourceManifestFile[0];
        }

        /// <summary>Reads a checklist from its bytes.</summary>
        public ResourceManifest(byte[] data)
        {
            List<ResourceManifestFile> files = new List<ResourceManifestFile>();
            if (data != null && data.Length > 0)
            {
                JsonData root = JsonMapper.ToObject(Encoding.UTF8.GetString(data).TrimStart('\uFEFF'));
                JsonData list = root.IsArray ? root : (root.ContainsKey("bundles") ? root["bundles"] : null);
                if (list != null && list.IsArray)
                {
                    foreach (JsonData item in list)
                    {
                        files.Add(new ResourceManifestFile
                        {
                            name = item.ContainsKey("name") ? item["name"].ToString() : string.Empty,
                            hash = item.ContainsKey("hash") ? item["hash"].ToString() : string.Empty,
                            size = item.ContainsKey("size") ? Convert.ToUInt64(item["size"].ToString()) : 0,
                        });
                    }
                }
            }
            bundles = files.ToArray();
            Index();
        }

        /// <summary>The files of the checklist.</summary>
        public ResourceManifestFile[] bundles { get; private set; }

        /// <summary>The file of a path (null if it is not listed).</summary>
        public ResourceManifestFile Find(string name)
        {
            ResourceManifestFile file;
            return name != null && _byName.TryGetValue(name, out file) ? file : null;
        }

        /// <summary>The files of <paramref name="server"/> that <paramref name="local"/> lacks or has with another hash.</summary>
        public static ResourceManifestFile[] GetDiffFiles(ResourceManifest local, ResourceManifest server)
        {
            List<ResourceManifestFile> diff = new List<ResourceManifestFile>();
            foreach (ResourceManifestFile file in server.bundles)
            {
                ResourceManifestFile mine = local != null ? local.Find(file.name) : null;
                if (mine == null || mine.hash != file.hash)
                {
                    diff.Add(file);
                }
            }
            return diff.ToArray();
        }

        /// <summary>Adds the files of <paramref name="other"/>, replacing those of the same path.</summary>
        public void Merge(ResourceManifest other)
        {
            if (other == null)
            {
                return;
            }
            foreach (ResourceManifestFile file in other.bundles)
            {
                _byName[file.name] = file;
            }
            bundles = new List<ResourceManifestFile>(_byName.Values).ToArray();
        }

        private void Index()
        {
            foreach (ResourceManifestFile file in bundles)
            {
                _byName[file.name] = file;
            }
        }
    }
}
