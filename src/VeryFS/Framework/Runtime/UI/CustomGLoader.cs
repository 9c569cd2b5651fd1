using System;
using FairyGUI;
using UnityEngine;
using UnityEngine.Networking;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The app's image loader: a FairyGUI loader that downloads web images (through the multi-CDN
    /// downloader when <see cref="useMultiCDN"/> is set and one is plugged in) and loads local
    /// ones from the app's resources, then tells <see cref="DownloadCallback"/>.
    /// </summary>
    public class CustomGLoader : GLoader
    {
        /// <summary>Starts a multi-CDN download (url, finish callback, kind); gives the request's id.</summary>
        public static Func<string, AbstractResourceLoader.FinishCallback, WwwLoader.LoadType, int> MultiDownloadMgrReq;

        /// <summary>Lets go of a multi-CDN download by its id.</summary>
        public static Action<int> OnMultiReqRelease;

        private int _multiRequestId = -1;
        private int _loadVersion;

        /// <summary>Whether web images go through the multi-CDN downloader.</summary>
        public bool useMultiCDN;

        /// <summary>Told whether each load worked, with the texture (null if it failed).</summary>
        public Action<bool, Texture2D> DownloadCallback;

        protected override void LoadExternal()
        {
            string target = url;
            int version = ++_loadVersion;
            bool web = target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || target.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            if (!web)
            {
                AssetLoader.StartLoad(target, (ok, asset) => Finish(version, asset as Texture2D));
                return;
            }
            AbstractResourceLoader.FinishCallback done = (ok, result) =>
            {
                UnityWebRequest request = result as UnityWebRequest;
                DownloadHandlerTexture handler = request != null ? request.downloadHandler as DownloadHandlerTexture : null;
                Finish(version, ok && handler != null ? handler.texture : null);
            };
            if (useMultiCDN && MultiDownloadMgrReq != null)
            {
                _multiRequestId = MultiDownloadMgrReq(target, done, WwwLoader.LoadType.Texture);
            }
            else
            {
                WwwLoader.StartLoad(target, done, 0f, WwwLoader.LoadType.Texture);
            }
        }

        private void Finish(int version, Texture2D loaded)
        {
            if (version != _loadVersion || isDisposed)
            {
                return;
            }
            if (loaded != null)
            {
                onExternalLoadSuccess(new NTexture(loaded));
            }
            else
            {
                onExternalLoadFailed();
            }
            DownloadCallback?.Invoke(loaded != null, loaded);
        }

        protected override void FreeExternal(NTexture texture)
        {
            ReleaseMultiRequest();
        }

        /// <summary>Drops the image and any download in flight at once.</summary>
        public void ReleaseImmediate()
        {
            _loadVersion++;
            ReleaseMultiRequest();
            texture = null;
        }

        private void ReleaseMultiRequest()
        {
            if (_multiRequestId >= 0)
            {
                OnMultiReqRelease?.Invoke(_multiRequestId);
                _multiRequestId = -1;
            }
        }
    }
}
