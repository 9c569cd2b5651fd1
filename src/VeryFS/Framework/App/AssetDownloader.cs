using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// Downloads one file to disk, trying its addresses in order (one per host, see
    /// <see cref="AssetHosts"/>) until one answers.
    /// </summary>
    public class AssetDownloader
    {
        /// <summary>
        /// Told the result of a download after it moved from <paramref name="lastUrl"/> (which
        /// failed) to <paramref name="curUrl"/>.
        /// </summary>
        public delegate void TrackMultiCdn(bool isSuccess, string failMsg, string lastUrl, string curUrl);

        private readonly List<string> _urls;
        private readonly string _savePath;
        private readonly ulong _size;
        private UnityWebRequest _request;
        private ulong _finishedBytes;

        internal AssetDownloader(List<string> urls, string savePath, ulong size)
        {
            _urls = urls;
            _savePath = savePath;
            _size = size;
        }

        /// <summary>How many downloads (of all) went on to another host after one failed.</summary>
        public static int UseFallbackHostTimes { get; private set; }

        /// <summary>The bytes received so far.</summary>
        public ulong downloadedBytes
        {
            get { return _request != null ? _request.downloadedBytes : _finishedBytes; }
        }

        /// <summary>Whether the file was saved.</summary>
        public bool success { get; private set; }

        /// <summary>Why the download failed (null if it worked).</summary>
        public string error { get; private set; }

        /// <summary>
        /// Downloads the file (each address gets <paramref name="timeout"/> seconds, 0: none) and
        /// saves it; a file of the wrong size counts as a failure.
        /// </summary>
        internal async FSTask Run(float timeout, TrackMultiCdn track)
        {
            string lastUrl = null;
            string lastError = null;
            for (int i = 0; i < _urls.Count; i++)
            {
                string url = _urls[i];
                if (i == 1)
                {
                    UseFallbackHostTimes++;
                }
                UnityWebRequest request = UnityWebRequest.Get(url);
                if (timeout > 0)
                {
                    request.timeout = Mathf.CeilToInt(timeout);
                }
                _request = request;
                request.SendWebRequest();
                while (!request.isDone)
                {
                    await FSTask.NextFrame();
                }
                byte[] data = request.result == UnityWebRequest.Result.Success ? request.downloadHandler.data : null;
                string failure = data == null ? (request.error ?? "download failed")
                    : _size > 0 && (ulong)data.Length != _size ? $"size {data.Length}, expected {_size}" : null;
                if (failure == null)
                {
                    failure = Save(data);
                }
                _finishedBytes = data != null ? (ulong)data.Length : 0;
                _request = null;
                request.Dispose();
                if (lastUrl != null)
                {
                    track?.Invoke(failure == null, failure, lastUrl, url);
                }
                if (failure == null)
                {
                    success = true;
                    error = null;
                    return;
                }
                Debug.LogWarning($"[AssetDownloader] {url}: {failure}");
                lastUrl = url;
                lastError = failure;
            }
            success = false;
            error = lastError ?? "no address";
        }

        private string Save(byte[] data)
        {
            try
            {
                string folder = Path.GetDirectoryName(_savePath);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllBytes(_savePath, data);
                return null;
            }
            catch (IOException e)
            {
                return e.Message;
            }
            catch (System.UnauthorizedAccessException e)
            {
                return e.Message;
            }
        }
    }
}
