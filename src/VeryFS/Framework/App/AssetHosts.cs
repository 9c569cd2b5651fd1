using System;
using System.Collections.Generic;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// The hosts a download may come from, in the order they are tried. An item's address is put
    /// after each host in turn ("cdn1.example.com" + "/course/1/a.bundle"); with no hosts the
    /// item's address is used as it is.
    /// </summary>
    public class AssetHosts
    {
        private readonly List<string> _hosts = new List<string>();

        /// <summary>Adds a host (a domain, or an address that items are appended to); a repeat is ignored.</summary>
        public void AddHostDirectly(string host)
        {
            if (!string.IsNullOrEmpty(host) && !_hosts.Contains(host))
            {
                _hosts.Add(host);
            }
        }

        /// <summary>The full addresses to try for <paramref name="url"/>, first host first.</summary>
        internal List<string> GetUrls(string url)
        {
            List<string> urls = new List<string>();
            if (_hosts.Count == 0)
            {
                urls.Add(url);
                return urls;
            }
            foreach (string host in _hosts)
            {
                urls.Add(Join(host, url));
            }
            return urls;
        }

        private static string Join(string host, string url)
        {
            string prefix = host.IndexOf("://", StringComparison.Ordinal) >= 0 ? host : "https://" + host;
            if (string.IsNullOrEmpty(url))
            {
                return prefix;
            }
            return prefix.TrimEnd('/') + "/" + url.TrimStart('/');
        }
    }
}
