using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Loads the bytes of a file from a URL (http/https through UnityWebRequest) or from a local
    /// path (with or without "file://"), with a time limit and an optional in-memory cache.
    /// </summary>
    public class LoaderManager
    {
        private static LoaderManager _instance;

        /// <summary>The one loader of the app.</summary>
        public static LoaderManager Instance
        {
            get { return _instance ?? (_instance = new LoaderManager()); }
        }

        private readonly Dictionary<string, byte[]> _cache = new Dictionary<string, byte[]>();

        /// <summary>
        /// Returns the file's bytes, or null when it can't be had within <paramref name="timeoutMs"/>.
        /// There is no retry dialog here: <paramref name="isShowRetry"/> only logs a failure.
        /// With <paramref name="useLocalCache"/> a loaded file is kept and served again, unless
        /// <paramref name="forceDownload"/> asks for a fresh copy.
        /// </summary>
        public async FSTask<byte[]> LoadFileBytes(string url, int timeoutMs, bool reportError = true, bool isShowRetry = false,
            bool useLocalCache = false, Action<float> onProgress = null, bool forceDownload = false)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            byte[] data;
            if (useLocalCache && !forceDownload && _cache.TryGetValue(url, out data))
            {
                return data;
            }
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                var request = UnityWebRequest.Get(url);
                request.timeout = Math.Max(1, timeoutMs / 1000);
                request.SendWebRequest();
                var start = DateTime.UtcNow;
                while (!request.isDone)
                {
                    onProgress?.Invoke(request.downloadProgress);
                    if ((DateTime.UtcNow - start).TotalMilliseconds > timeoutMs)
                    {
                        break;
                    }
                    await FSTask.NextFrame();
                }
                data = request.isDone && request.result == UnityWebRequest.Result.Success ? request.downloadHandler.data : null;
                request.Dispose();
            }
            else
            {
                var path = url;
                if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    path = path.Substring("file://".Length);
                    // "file:///C:/x" leaves "/C:/x": drop the slash before a drive letter.
                    if (path.Length > 2 && path[0] == '/' && path[2] == ':')
                    {
                        path = path.Substring(1);
                    }
                }
                data = File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            if (data == null)
            {
                if (reportError || isShowRetry)
                {
                    UnityEngine.Debug.LogError("[LoaderManager] load failed: " + url);
                }
                return null;
            }
            onProgress?.Invoke(1f);
            if (useLocalCache)
            {
                _cache[url] = data;
            }
            return data;
        }
    }
}
