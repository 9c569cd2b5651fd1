using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Loads one asset by path: a web address, a file URL or a resource path (found by
    /// <see cref="ResourceModule"/>, or in the bundles folder where downloaded packages lie). The
    /// bytes are kept; text files (.txt, .json, .bytes, …) also give a <see cref="TextAsset"/>,
    /// images a <see cref="Texture2D"/> and prefabs a <see cref="GameObject"/> of their name:
    /// empty, or built from the hierarchy that the file holds as JSON (<c>{"children": [{"name":
    /// "StageRoot", "components": ["Camera"], "children": [...]}]}</c>). A prefab is kept out of
    /// the scene (under an inactive holder), as the engine keeps its assets, so only its instances
    /// are found by name.
    /// </summary>
    public class AssetLoader
    {
        private static GameObject _prefabs;
        private readonly FSTaskCompletionSource<UnityEngine.Object> _done = new FSTaskCompletionSource<UnityEngine.Object>();
        private Action<bool, UnityEngine.Object> _callback;
        private bool _started;

        protected AssetLoader(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Starts loading <paramref name="url"/>; <paramref name="callback"/> gets whether it
        /// worked and the asset. With <paramref name="autoRelease"/> the bytes are let go once
        /// the callback ran.
        /// </summary>
        public static AssetLoader StartLoad(string url, Action<bool, UnityEngine.Object> callback = null, bool autoRelease = false, bool async = true)
        {
            AssetLoader loader = new AssetLoader(url);
            loader._callback = callback;
            loader.AutoRelease = autoRelease && callback != null;
            loader.StartLoading();
            return loader;
        }

        /// <summary>Starts loading (once).</summary>
        protected void StartLoading()
        {
            if (!_started)
            {
                _started = true;
                Run();
            }
        }

        /// <summary>The path or address loaded.</summary>
        public string url;

        /// <summary>Whether loading has ended.</summary>
        public bool isCompleted { get; private set; }

        /// <summary>Whether the asset was found.</summary>
        public bool isSuccess { get; private set; }

        /// <summary>Why loading failed (null if it worked).</summary>
        public string error { get; private set; }

        /// <summary>The asset's bytes (null until loaded, or after <see cref="Release"/>).</summary>
        public byte[] bytes { get; private set; }

        /// <summary>The asset made from the bytes (null for kinds that have none).</summary>
        public UnityEngine.Object asset { get; private set; }

        /// <summary>The bytes as UTF-8 text.</summary>
        public string text
        {
            get { return bytes != null ? Encoding.UTF8.GetString(bytes) : null; }
        }

        /// <summary>Whether the bytes are let go after the callback.</summary>
        public bool AutoRelease { get; private set; }

        /// <summary>Completes with the asset (null if it failed) when loading has ended.</summary>
        public FSTask<UnityEngine.Object> WaitForCompletion()
        {
            return _done.Task;
        }

        /// <summary>Lets go of the bytes and the asset.</summary>
        public virtual void Release()
        {
            bytes = null;
            asset = null;
        }

        private async void Run()
        {
            try
            {
                bytes = await ReadBytesAsync(url);
                if (bytes != null)
                {
                    asset = MakeAsset(url, bytes);
                    isSuccess = true;
                }
                else if (error == null)
                {
                    error = "not found: " + url;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            isCompleted = true;
            OnLoaded();
            try
            {
                _callback?.Invoke(isSuccess, asset);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (AutoRelease)
            {
                bytes = null;
            }
            _done.TrySetResult(asset);
        }

        /// <summary>Called when loading has ended, before the callback.</summary>
        protected virtual void OnLoaded()
        {
        }

        /// <summary>The bytes at a web address, file URL or resource path (null if there are none).</summary>
        protected async FSTask<byte[]> ReadBytesAsync(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                UnityWebRequest request = UnityWebRequest.Get(path);
                request.SendWebRequest();
                while (!request.isDone)
                {
                    await FSTask.NextFrame();
                }
                if (request.result != UnityWebRequest.Result.Success)
                {
                    error = request.error;
                    return null;
                }
                return request.downloadHandler.data;
            }
            string file = path.StartsWith(ResourceModule.FileProtocol, StringComparison.Ordinal) ? path.Substring(ResourceModule.FileProtocol.Length) : null;
            if (file == null && Path.IsPathRooted(path) && File.Exists(path))
            {
                file = path;
            }
            if (file == null)
            {
                ResourceModule.GetResourceFullPath(path, false, out file);
            }
            if (file == null)
            {
                // A downloaded package's files lie in the bundles folder under their asset paths.
                ResourceModule.GetResourceFullPath(ResourceModule.BundlesPathRelative + path, false, out file);
            }
            return file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        private static UnityEngine.Object MakeAsset(string path, byte[] data)
        {
            string extension = Path.GetExtension(path.Split('?')[0]).ToLowerInvariant();
            switch (extension)
            {
                case ".txt":
                case ".json":
                case ".bytes":
                case ".xml":
                case ".csv":
                case ".js":
                case ".html":
                case ".lua":
                    return new TextAsset(Encoding.UTF8.GetString(data));
                case ".png":
                case ".jpg":
                case ".jpeg":
                    Texture2D texture = new Texture2D(2, 2);
                    return texture.LoadImage(data) ? texture : null;
                case ".prefab":
                    GameObject prefab = new GameObject(Path.GetFileNameWithoutExtension(path));
                    string json = Encoding.UTF8.GetString(data).Trim();
                    if (json.StartsWith("{", StringComparison.Ordinal))
                    {
                        AddPrefabParts(prefab, Newtonsoft.Json.Linq.JObject.Parse(json));
                    }
                    if (_prefabs == null)
                    {
                        _prefabs = new GameObject("Prefabs");
                        _prefabs.SetActive(false);
                    }
                    prefab.transform.SetParent(_prefabs.transform, false);
                    return prefab;
                default:
                    return null;
            }
        }

        /// <summary>Adds the components and children that <paramref name="part"/> names to <paramref name="go"/>.</summary>
        private static void AddPrefabParts(GameObject go, Newtonsoft.Json.Linq.JObject part)
        {
            if (part["components"] is Newtonsoft.Json.Linq.JArray components)
            {
                foreach (var component in components)
                {
                    Type type = typeof(GameObject).Assembly.GetType("UnityEngine." + component);
                    if (type != null)
                    {
                        go.AddComponent(type);
                    }
                }
            }
            if (part["children"] is Newtonsoft.Json.Linq.JArray children)
            {
                foreach (Newtonsoft.Json.Linq.JObject child in children)
                {
                    GameObject childGo = new GameObject((string)child["name"]);
                    childGo.transform.SetParent(go.transform, false);
                    AddPrefabParts(childGo, child);
                }
            }
        }
    }
}
