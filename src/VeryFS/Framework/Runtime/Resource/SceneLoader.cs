using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Loads a scene next to the open ones (":name" or a bundle path ending in the scene's name);
    /// <see cref="Release"/> unloads it again.
    /// </summary>
    public class SceneLoader
    {
        private readonly FSTaskCompletionSource _done = new FSTaskCompletionSource();
        private bool _released;

        private SceneLoader(string path)
        {
            string name = path ?? string.Empty;
            int cut = Math.Max(name.LastIndexOf('/'), name.LastIndexOf(':'));
            name = cut >= 0 ? name.Substring(cut + 1) : name;
            if (name.EndsWith(".unity", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - ".unity".Length);
            }
            sceneName = name;
        }

        /// <summary>Starts loading the scene; <paramref name="callback"/> gets whether it loaded.</summary>
        public static SceneLoader StartLoad(string path, Action<bool> callback = null)
        {
            SceneLoader loader = new SceneLoader(path);
            loader.Run(callback);
            return loader;
        }

        /// <summary>The scene's name.</summary>
        public string sceneName { get; }

        public bool isCompleted { get; private set; }

        public bool isSuccess { get; private set; }

        /// <summary>Why loading failed (null if it worked).</summary>
        public string error { get; private set; }

        /// <summary>Completes when loading has ended.</summary>
        public FSTask WaitForCompletion()
        {
            return _done.Task;
        }

        /// <summary>Unloads the scene.</summary>
        public void Release()
        {
            if (_released)
            {
                return;
            }
            _released = true;
            if (isSuccess)
            {
                SceneManager.UnloadSceneAsync(sceneName);
            }
        }

        private async void Run(Action<bool> callback)
        {
            try
            {
                if (string.IsNullOrEmpty(sceneName))
                {
                    throw new ArgumentException("no scene name");
                }
                await SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive).AsTask();
                isSuccess = true;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            isCompleted = true;
            try
            {
                callback?.Invoke(isSuccess);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            _done.TrySetResult();
        }
    }
}
