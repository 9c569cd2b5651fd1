// Stand-in for the 3D creation engine's VeryFS.Creation.Common.CloudFile (the engine is not here):
// a file loaded from a URL. Here it is read from the local disk (a path or file:// URL) or over
// HTTP from this machine, a host off it going to the server stand-in (HOTFIX_SERVER) or failing.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Hetu.IDE;

namespace VeryFS.Creation.Common
{
    /// <summary>A file loaded from a URL (local disk, this machine or the server stand-in).</summary>
    public class CloudFile : IStorage
    {
        /// <summary>What the file is for.</summary>
        public enum Type
        {
            Data,
            Scene,
            Solution,
            Temporary,
        }

        private static readonly HttpClient sHttp = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public string Url { get; private set; } = string.Empty;

        /// <summary>The version key given when made.</summary>
        public string Version { get; private set; } = string.Empty;

        public StorageState state { get; private set; } = StorageState.Invalid;

        /// <summary>Why the last load failed (empty after a success).</summary>
        public string Error { get; private set; } = string.Empty;

        /// <summary>The loaded contents (null until loaded).</summary>
        public StorageData file { get; private set; }

        /// <summary>The local file the contents were read from ("" when fetched over HTTP or not loaded).</summary>
        public string localUrl { get; private set; } = string.Empty;

        /// <summary>What the file is for.</summary>
        public Type FileType { get; private set; } = Type.Data;

        /// <summary>Whether a cached copy is checked against the cloud's version.</summary>
        public bool CheckVersion { get; private set; } = true;

        internal void Init(string url, string version)
        {
            Url = url ?? string.Empty;
            Version = version ?? string.Empty;
        }

        public CloudFile SetType(Type type)
        {
            FileType = type;
            return this;
        }

        public CloudFile SetCheckVersion(bool check)
        {
            CheckVersion = check;
            return this;
        }

        /// <summary>
        /// Loads the file. A loaded file is not loaded again unless <paramref name="force"/>.
        /// </summary>
        public async Task<IStorage> LoadFromCloud(bool force = false)
        {
            if (state == StorageState.Completed && !force)
            {
                return this;
            }
            Error = string.Empty;
            if (string.IsNullOrEmpty(Url))
            {
                state = StorageState.Invalid;
                Error = "No url";
                return this;
            }
            try
            {
                if (Uri.TryCreate(Url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, uri);
                    request.RequestUri = Best.HTTP.LoopbackGuard.Route(uri, (k, v) => request.Headers.TryAddWithoutValidation(k, v));
                    var response = await sHttp.SendAsync(request);
                    response.EnsureSuccessStatusCode();
                    var bytes = await response.Content.ReadAsByteArrayAsync();
                    file = new StorageData(bytes);
                }
                else
                {
                    var path = uri != null && uri.IsFile ? uri.LocalPath : Url;
                    if (!File.Exists(path))
                    {
                        state = StorageState.Unavailable;
                        Error = "File not found: " + path;
                        return this;
                    }
                    file = new StorageData(File.ReadAllBytes(path));
                    localUrl = path;
                }
                state = StorageState.Completed;
            }
            catch (Exception e)
            {
                state = StorageState.Failed;
                Error = e.Message;
            }
            return this;
        }
    }
}
