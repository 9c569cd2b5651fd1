// Stand-in for the block IDE's scene, "LoadingScene" (the block IDE is a host not in this
// assembly): when the engine loads the scene, the IDE opens the project that the app handed over
// in ScratchIDEProxy (the draft to reopen, else the project URL; for a local preview the file
// that IDEGUI.Context names, else the chapter's URL), fetched like any file (a local path, or
// HTTP: this machine or the server stand-in), and tells the app through its registered callbacks
// that loading started and ended; it then holds the project. Its blocks do not run.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using VeryFS.Framework.Runtime;

namespace Scripts.Application
{
    /// <summary>The block IDE's scene: opens the project when the engine loads it.</summary>
    public static class ScratchIDEScene
    {
        /// <summary>The scene's name.</summary>
        public const string SceneName = "LoadingScene";

        static ScratchIDEScene()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>Lets the scene open its project whenever the engine loads it (from now on).</summary>
        public static void Listen()
        {
        }

        private static async void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != SceneName)
            {
                return;
            }
            ScratchIDEProxy.Listeners callbacks = ScratchIDEProxy.Callbacks;
            callbacks.OnLoadProjectStart?.Invoke();
            string source = ProjectSource();
            byte[] project = await Fetch(source);
            if (project == null)
            {
                Debug.LogError("[ScratchIDE] cannot open the project " + source);
                return;
            }
            ScratchIDEProxy.TakeProject(project);
            callbacks.OnLoadProjectEnd?.Invoke();
        }

        private static string ProjectSource()
        {
            if (!string.IsNullOrEmpty(ScratchIDEProxy.DraftUrl))
            {
                return ScratchIDEProxy.DraftUrl;
            }
            if (!string.IsNullOrEmpty(ScratchIDEProxy.ProjectUrl))
            {
                return ScratchIDEProxy.ProjectUrl;
            }
            return IDEGUI.Context.isOpenLocal ? IDEGUI.Context.projectLocalPath : IDEGUI.Data.DataManager.Instance.Chapter?.chapterUrl;
        }

        private static async VeryFS.Utilities.Async.FSTask<byte[]> Fetch(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return null;
            }
            if (!source.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !source.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                return File.Exists(source) ? File.ReadAllBytes(source) : null;
            }
            using (UnityWebRequest request = UnityWebRequest.Get(source))
            {
                await request.SendWebRequest().AsTask();
                return request.result == UnityWebRequest.Result.Success ? request.downloadHandler.data : null;
            }
        }
    }
}
