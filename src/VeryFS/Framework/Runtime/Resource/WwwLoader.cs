using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Downloads a URL with a <see cref="UnityWebRequest"/>; the finish callback gets the request
    /// (its download handler holds the bytes, or the texture for <see cref="LoadType.Texture"/>).
    /// Loaders are cached by URL (see <see cref="AbstractResourceLoader.ReleaseNow"/>).
    /// </summary>
    public class WwwLoader : AbstractResourceLoader
    {
        /// <summary>What the download is read as.</summary>
        public enum LoadType
        {
            Bytes,
            Texture,
            LoadTexture = Texture,
        }

        private readonly List<FinishCallback> _callbacks = new List<FinishCallback>();
        private bool _started;

        public WwwLoader(string url, LoadType loadType = LoadType.Bytes, float timeout = 0f)
            : base(url)
        {
            Type = loadType;
            Timeout = timeout;
        }

        /// <summary>
        /// Starts a new download of <paramref name="url"/> (each caller gets its own request, which
        /// it may dispose); the loader is kept in the cache under its URL until freed.
        /// </summary>
        public static WwwLoader StartLoad(string url, FinishCallback callback = null, float timeout = 0f, LoadType loadType = LoadType.Bytes)
        {
            WwwLoader loader = new WwwLoader(url, loadType, timeout);
            GetTypeDict(typeof(WwwLoader))[url ?? string.Empty] = loader;
            loader.Start(callback);
            return loader;
        }

        public LoadType Type { get; }

        /// <summary>Seconds (0: none).</summary>
        public float Timeout { get; }

        /// <summary>The request (set once started).</summary>
        public UnityWebRequest Request { get; private set; }

        /// <summary>How far the download is, 0 to 1 (1 once done).</summary>
        public float progress
        {
            get { return isCompleted ? 1f : Request != null ? Request.downloadProgress : 0f; }
        }

        /// <summary>The downloaded bytes (null until done, or if it failed).</summary>
        public byte[] data { get; private set; }

        /// <summary>The downloaded texture (for <see cref="LoadType.Texture"/>).</summary>
        public Texture2D texture { get; private set; }

        /// <summary>Takes the loader and calls <paramref name="callback"/> when it is done (at once if it is).</summary>
        public void Start(FinishCallback callback)
        {
            Retain();
            if (isCompleted)
            {
                callback?.Invoke(isSuccess, Request);
                return;
            }
            if (callback != null)
            {
                _callbacks.Add(callback);
            }
            if (!_started)
            {
                _started = true;
                Run();
            }
        }

        private async void Run()
        {
            UnityWebRequest request = Type == LoadType.Texture ? UnityWebRequestTexture.GetTexture(url) : UnityWebRequest.Get(url);
            if (Timeout > 0)
            {
                request.timeout = Mathf.CeilToInt(Timeout);
            }
            Request = request;
            request.SendWebRequest();
            while (!request.isDone)
            {
                await FSTask.NextFrame();
            }
            isSuccess = request.result == UnityWebRequest.Result.Success;
            error = isSuccess ? null : request.error;
            if (isSuccess)
            {
                data = request.downloadHandler.data;
                DownloadHandlerTexture textureHandler = request.downloadHandler as DownloadHandlerTexture;
                texture = textureHandler != null ? textureHandler.texture : null;
            }
            isCompleted = true;
            FinishCallback[] callbacks = _callbacks.ToArray();
            _callbacks.Clear();
            foreach (FinishCallback callback in callbacks)
            {
                try
                {
                    callback(isSuccess, request);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        protected override void DoDispose()
        {
            data = null;
            texture = null;
            Request = null;
        }
    }
}
