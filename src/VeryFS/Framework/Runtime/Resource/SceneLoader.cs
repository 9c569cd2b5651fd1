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

        /// <summary>
        /// Starts loading the scene in the given mode; <paramref name="onProgress"/> gets the
        /// progress (0 to 1) once a frame while it loads, <paramref name="callback"/> whether it
        /// loaded. With <paramref name="allowSceneActivation"/> false the scene waits at 0.9 until
        /// its operation is allowed to activate.
        /// </summary>
        public static SceneLoader StartLoad(string path, Action<bool> callback, Action<float> onProgress,
            LoadSceneMode mode = LoadSceneMode.Additive, bool allowSceneActivation = true)
        {
            SceneLoader loader = new SceneLoader(path);
            loader.Run(callback, onProgress, mode, allowSceneActivation);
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

        private async void Run(Action<bool> callback, Action<float> onProgress, LoadSceneMode mode, bool allowSceneActivation)
        {
            try
            {
                if (string.IsNullOrEmpty(sceneName))
                {
                    throw new ArgumentException("no scene name");
                }
                AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, mode);
                operation.allowSceneActivation = allowSceneActivation;
                if (onProgress != null)
                {
                    while (!operation.isDone)
                    {
                        onProgress(operation.progress);
                        await FSTask.NextFrame();
                    }
                    onProgress(1f);
                }
                await operation.AsTask();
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
