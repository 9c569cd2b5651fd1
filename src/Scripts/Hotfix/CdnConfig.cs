using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One group of CDN domains that serve the same files (an entry of the server's "cdn_list"):
    /// a download from one of them may be retried on the others, starting at the default one.
    /// </summary>
    public class CdnConfig
    {
        /// <summary>The group's domains, in the order they are tried.</summary>
        public List<string> domains = new List<string>();

        /// <summary>The domain tried first (an index into <see cref="domains"/>; out of range: the request's own).</summary>
        public int default_idx = -1;

        /// <summary>Reads an entry: <c>{"domains": [...], "default_idx": n}</c>.</summary>
        public CdnConfig(JsonData json)
        {
            if (json == null)
            {
                return;
            }
            if (json.ContainsKey("domains") && json["domains"] != null && json["domains"].IsArray)
            {
                foreach (JsonData domain in json["domains"])
                {
                    if (domain != null)
                    {
                        domains.Add(domain.ToString());
                    }
                }
            }
            default_idx = VeryFS.Framework.Runtime.Utils.ReadInt(json, "default_idx", -1);
        }
    }
}
