// Stand-in for the block IDE's IDEGUI.WebRequestHelper (the block IDE is not here): fetches the
// IDE's images by md5 from its asset host. Fetching goes through CloudFile, so only the local disk
// and 127.0.0.1 are reached.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Storage;
using UnityEngine;
using VeryFS.Creation.Common;

namespace IDEGUI
{
    /// <summary>Fetches images by md5 from an asset host ({host}/{md5}), decoded to textures.</summary>
    public class WebRequestHelper : IDisposable
    {
        /// <summary>One image request; Task gives the image, or null when it cannot be had.</summary>
        public class ImageRequest
        {
            internal ImageRequest(Task<TextureAsset> task)
            {
                Task = task;
            }

            public Task<TextureAsset> Task { get; }
        }

        private readonly string mHost;
        private readonly CancellationTokenSource mDisposed = new CancellationTokenSource();
        private readonly Dictionary<string, Task<TextureAsset>> mCache = new Dictionary<string, Task<TextureAsset>>();

        public WebRequestHelper(string host)
        {
            mHost = (host ?? string.Empty).TrimEnd('/');
        }

        /// <summary>Requests the image with <paramref name="md5"/> (each md5 is fetched once).</summary>
        public ImageRequest RequestImage(string md5, CancellationToken token)
        {
            if (!mCache.TryGetValue(md5 ?? string.Empty, out var task))
            {
                task = Fetch(md5, token);
                mCache[md5 ?? string.Empty] = task;
            }
            return new ImageRequest(task);
        }

        private async Task<TextureAsset> Fetch(string md5, CancellationToken token)
        {
            var file = CloudStorage.Instance.Create<CloudFile>(mHost + "/" + md5);
            await file.LoadFromCloud();
            if (token.IsCancellationRequested || mDisposed.IsCancellationRequested || file.state != Hetu.IDE.StorageState.Completed)
            {
                return null;
            }
            var texture = new Texture2D(2, 2);
            return texture.LoadImage(file.file.GetBytes()) ? new TextureAsset(texture) { assetId = md5 } : null;
        }

        /// <summary>Stops the requests still running; their images come back null.</summary>
        public void Dispose()
        {
            mDisposed.Cancel();
            mCache.Clear();
        }
    }
}
