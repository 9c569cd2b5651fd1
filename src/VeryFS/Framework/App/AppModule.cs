using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// The app's life: the per-frame calls (after <see cref="Initialize"/>, the engine calls
    /// <see cref="Update"/> and <see cref="LateUpdate"/> once a frame through an
    /// <see cref="AppModuleBehaviour"/>; <see cref="Update"/> first delivers the facade's queued
    /// notifications, then calls <see cref="onUpdate"/>), pause and quit, the boot screen's
    /// progress, the current scene and the app-wide states (launch argument, live course, audit).
    /// </summary>
    public static partial class AppModule
    {
        private static AppModuleBehaviour _behaviour;

        /// <summary>
        /// Starts the app's frame: makes the game object whose behaviour the engine updates each
        /// frame (once; later calls do nothing).
        /// </summary>
        public static void Initialize()
        {
            if (_behaviour != null)
            {
                return;
            }
            GameObject holder = new GameObject("AppModule");
            UnityEngine.Object.DontDestroyOnLoad(holder);
            _behaviour = holder.AddComponent<AppModuleBehaviour>();
        }

        /// <summary>Called once a frame, after queued notifications are delivered.</summary>
        public static event Action onUpdate;

        /// <summary>Called once a frame, after <see cref="onUpdate"/>.</summary>
        public static event Action onLateUpdate;

        /// <summary>The parsed launch argument (what the app was started to do), null for a normal start.</summary>
        public static LaunchArgument LaunchArgument { get; set; }

        /// <summary>Whether a live course is going on.</summary>
        public static bool IsInLiveCourse { get; set; }

        /// <summary>Whether the live course being played is a recording.</summary>
        public static bool IsLiveCourseRecord { get; set; }

        /// <summary>Whether the app runs in the store-review build (some content hidden).</summary>
        public static bool IsAudit { get; set; }

        /// <summary>Whether the app runs on a learning device of the one brand that uses the system browser.</summary>
        public static bool ISEEBBK { get; set; }

        /// <summary>The scene loaded last ("main", "course", …; null before the first change).</summary>
        public static string CurrentScene { get; private set; }

        /// <summary>The text of the boot screen.</summary>
        public static string BootProgressText { get; private set; }

        /// <summary>The progress of the boot screen, 0 to 1.</summary>
        public static float BootProgress { get; private set; }

        /// <summary>Whether the boot screen (shown from the start) still shows.</summary>
        public static bool IsBootstrapVisible { get; private set; } = true;

        /// <summary>The background image of the class centre (empty: the view's own).</summary>
        public static string ClassCenterBackgroundUrl { get; set; } = string.Empty;

        /// <summary>The background image of the login screen (empty: the view's own).</summary>
        public static string LoginBackgroundUrl { get; set; } = string.Empty;

        /// <summary>The background image of the login screen of the universal look (empty: the view's own).</summary>
        public static string UniversalLoginBackgroundUrl { get; set; } = string.Empty;

        /// <summary>The background image of the main screen (empty: the view's own).</summary>
        public static string MainBackgroundUrl { get; set; } = string.Empty;

        /// <summary>One frame: delivers queued notifications, then calls <see cref="onUpdate"/>.</summary>
        public static void Update()
        {
            VeryFacade.Instance.Update();
            Invoke(onUpdate);
        }

        /// <summary>The end of a frame: calls <see cref="onLateUpdate"/>.</summary>
        public static void LateUpdate()
        {
            Invoke(onLateUpdate);
        }

        /// <summary>The app goes to the background (true) or comes back (false).</summary>
        public static void OnApplicationPause(bool paused)
        {
            VeryFacade.Instance.SendNotificationImmediately(paused ? AppEvent.APP_PAUSE : AppEvent.APP_RESUME);
        }

        /// <summary>The app is quitting.</summary>
        public static void OnApplicationQuit()
        {
            VeryFacade.Instance.SendNotificationImmediately("APP_SHUTDOWN");
        }

        /// <summary>Calls each handler; one that throws is logged and the others still run.</summary>
        private static void Invoke(Action handlers)
        {
            if (handlers == null)
            {
                return;
            }
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    ((Action)handler)();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Sets the boot screen's text and progress (0 to 1).</summary>
        public static void SetBootProgress(string text, float progress)
        {
            BootProgressText = text;
            BootProgress = Mathf.Clamp01(progress);
        }

        /// <summary>Hides the boot screen.</summary>
        public static void HideBootstrap()
        {
            IsBootstrapVisible = false;
        }

        /// <summary>
        /// Covers the screen with the loading screen (the boot screen) while a scene changes;
        /// each call is ended by one <see cref="RemoveScreenLoader"/>, and the cover goes when the
        /// last one ends.
        /// </summary>
        public static FSTask AddScreenLoader()
        {
            _screenLoaders++;
            return ShowBootstrap();
        }

        /// <summary>Ends one <see cref="AddScreenLoader"/>; the cover goes with the last.</summary>
        public static void RemoveScreenLoader()
        {
            if (_screenLoaders > 0)
            {
                _screenLoaders--;
            }
            if (_screenLoaders == 0)
            {
                HideBootstrap();
            }
        }

        private static int _screenLoaders;

        /// <summary>Shows the boot screen again; gives the screen, to set its text and bar.</summary>
        public static FSTask<UIBootstrap> ShowBootstrap()
        {
            IsBootstrapVisible = true;
            FSTask<UIBootstrap> shown = FSTask<UIBootstrap>.Create();
            shown.SetResult(UIBootstrap.Instance);
            return shown;
        }

        /// <summary>
        /// Lets go of an asset loaded from <paramref name="path"/>: a cached download of it is
        /// given back and freed with the next sweep of unheld loaders.
        /// </summary>
        public static void UnloadAsset(string path)
        {
            AbstractResourceLoader loader;
            if (path != null && AbstractResourceLoader.GetTypeDict(typeof(WwwLoader)).TryGetValue(path, out loader))
            {
                loader.Release();
            }
        }

        /// <summary>The app's version text.</summary>
        public static string GetVersionString()
        {
            return AppDefines.AppVersion != null ? AppDefines.AppVersion.ToString() : UnityEngine.Application.version;
        }

        /// <summary>The background image of the class centre.</summary>
        public static string GetClassCenterBackgroundUrl()
        {
            return ClassCenterBackgroundUrl;
        }

        /// <summary>The background image of the login screen, of the universal look or the classic one.</summary>
        public static string GetLoginBackgroundUrl(bool universal)
        {
            return universal ? UniversalLoginBackgroundUrl : LoginBackgroundUrl;
        }

        /// <summary>The background image of the main screen.</summary>
        public static string GetMainBackgroundUrl()
        {
            return MainBackgroundUrl;
        }

        /// <summary>
        /// Changes to the scene <paramref name="sceneName"/> (in place of the open ones);
        /// completes when the engine has loaded it.
        /// </summary>
        public static async FSTask ChangeSceneAsync(string sceneName, int mode = 0, bool showLoading = false)
        {
            CurrentScene = sceneName;
            await SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single).AsTask();
        }

        /// <summary>
        /// Loads the prefab at <paramref name="url"/> and makes an instance of it; completes with
        /// null if the prefab was not found.
        /// </summary>
        public static async FSTask<GameObject> CreatePrefabInstance(string url)
        {
            AssetLoader loader = AssetLoader.StartLoad(url);
            GameObject prefab = await loader.WaitForCompletion() as GameObject;
            return prefab != null ? UnityEngine.Object.Instantiate(prefab) : null;
        }
    }
}
