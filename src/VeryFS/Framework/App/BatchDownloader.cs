using System;
using System.Collections.Generic;
using System.IO;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// Downloads a list of files, one after another, each from the hosts of an
    /// <see cref="AssetHosts"/> and saved under a root folder.
    /// </summary>
    public class BatchDownloader
    {
        private readonly AssetHosts _hosts;
        private readonly string _rootPath;
        private readonly List<AssetDownloader> _pending = new List<AssetDownloader>();
        private ulong _finishedBytes;
        private AssetDownloader _current;

        /// <summary>
        /// A downloader for files saved under <paramref name="rootPath"/>.
        /// <paramref name="notPackage"/> tells plain files from asset bundles; both are saved as
        /// they come.
        /// </summary>
        public BatchDownloader(AssetHosts hosts, string rootPath, bool notPackage = false)
        {
            _hosts = hosts ?? new AssetHosts();
            _rootPath = rootPath ?? string.Empty;
            NotPackage = notPackage;
        }

        /// <summary>Whether the files are plain files rather than asset bundles.</summary>
        public bool NotPackage { get; }

        /// <summary>Told of each download that moved on to another host.</summary>
        public AssetDownloader.TrackMultiCdn TrackMultiCdnCallback { get; set; }

        /// <summary>Files added and not downloaded yet.</summary>
        public int pendingCount
        {
            get { return _pending.Count; }
        }

        /// <summary>Files that have been downloaded (or failed) in <see cref="Download"/>.</summary>
        public int completedCount { get; private set; }

        /// <summary>The bytes received in <see cref="Download"/> so far.</summary>
        public ulong downloadedBytes
        {
            get { return _finishedBytes + (_current != null ? _current.downloadedBytes : 0); }
        }

        /// <summary>Whether every file of the last <see cref="Download"/> was saved.</summary>
        public bool success { get; private set; }

        /// <summary>
        /// Adds a file: <paramref name="url"/> (put after each host), saved at
        /// <paramref name="savePath"/> under the root. <paramref name="size"/> (0: unknown) must
        /// match what arrives; <paramref name="hash"/> names the version and
        /// <paramref name="convertToStream"/> asks for a streamed copy, and both leave the download
        /// itself the same.
        /// </summary>
        public void AddDownloadItem(string url, string hash, ulong size, string savePath, bool convertToStream = false)
        {
            string relative = (savePath ?? string.Empty).TrimStart('/', '\\');
            string path = string.IsNullOrEmpty(_rootPath) ? relative : Path.Combine(_rootPath, relative);
            _pending.Add(new AssetDownloader(_hosts.GetUrls(url), path, size));
        }

        /// <summary>
        /// Downloads the added files (each address waits up to <paramref name="timeout"/> seconds);
        /// <paramref name="onProgress"/> is called with this downloader once a frame.
        /// </summary>
        public async FSTask Download(float timeout, Action<BatchDownloader> onProgress)
        {
            List<AssetDownloader> items = new List<AssetDownloader>(_pending);
            _pending.Clear();
            completedCount = 0;
            _finishedBytes = 0;
            bool allSaved = true;
            foreach (AssetDownloader item in items)
            {
                _current = item;
                FSTask run = item.Run(timeout, TrackMultiCdnCallback);
                while (!run.IsCompleted)
                {
                    onProgress?.Invoke(this);
                    await FSTask.NextFrame();
                }
                await run;
                _finishedBytes += item.downloadedBytes;
                _current = null;
                completedCount++;
                allSaved &= item.success;
            }
            success = allSaved;
            onProgress?.Invoke(this);
        }
    }
}
