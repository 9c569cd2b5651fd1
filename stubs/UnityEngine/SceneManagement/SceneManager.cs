// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager (the engine is not here): keeps the
// list of loaded scenes by name; loading a scene records it and raises sceneLoaded (scene files are
// not here, so no objects are loaded, and the stand-in keeps one object tree: none are unloaded).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>Loads, unloads and lists scenes (by name only).</summary>
    public static class SceneManager
    {
        private static readonly Dictionary<int, string> loaded = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> known = new Dictionary<int, string>();
        private static int nextHandle = 1;
        private static int activeHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene> sceneUnloaded;

        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            // The starting scene is always named Main here, whatever first scene Unity would load
            // from the build settings.
            activeHandle = Add("Main");
        }

        private static int Add(string name)
        {
            int h = nextHandle++;
            loaded[h] = name;
            known[h] = name;
            return h;
        }

        internal static string NameOf(int handle)
        {
            string name;
            return known.TryGetValue(handle, out name) ? name : string.Empty;
        }

        internal static bool IsLoaded(int handle)
        {
            return loaded.ContainsKey(handle);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(activeHandle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            Scene old = GetActiveScene();
            activeHandle = scene.handle;
            Action<Scene, Scene> handler = activeSceneChanged;
            if (handler != null)
            {
                handler(old, scene);
            }
            return true;
        }

        private static string BaseName(string nameOrPath)
        {
            string n = nameOrPath ?? string.Empty;
            int slash = n.LastIndexOfAny(new[] { '/', '\\' });
            if (slash >= 0)
            {
                n = n.Substring(slash + 1);
            }
            if (n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase))
            {
                n = n.Substring(0, n.Length - 6);
            }
            return n;
        }

        public static Scene GetSceneByName(string name)
        {
            string n = BaseName(name);
            foreach (KeyValuePair<int, string> pair in loaded)
            {
                if (pair.Value == n)
                {
                    return new Scene(pair.Key);
                }
            }
            return new Scene(0);
        }

        public static Scene GetSceneByPath(string scenePath)
        {
            // Matches on the file name alone, so two paths ending in the same name find the same
            // scene, whereas Unity compares the whole scene path.
            return GetSceneByName(scenePath);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // The load happens at once here, so sceneLoaded fires before this call returns, while
            // Unity finishes a LoadScene call only in the next frame. Any name is accepted,
            // whereas Unity refuses a scene that is not in the build settings.
            LoadNow(sceneName, mode);
        }

        private static Scene LoadNow(string sceneName, LoadSceneMode mode)
        {
            Debug.Log("SceneManager.LoadScene: " + sceneName + " (" + mode + ")");
            if (mode == LoadSceneMode.Single)
            {
                foreach (int h in new List<int>(loaded.Keys))
                {
                    Unload(h);
                }
            }
            int handle = Add(BaseName(sceneName));
            Scene scene = new Scene(handle);
            if (mode == LoadSceneMode.Single)
            {
                activeHandle = handle;
            }
            Action<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null)
            {
                handler(scene, mode);
            }
            return scene;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            EngineLoop.Post(() =>
            {
                LoadNow(sceneName, mode);
                op.Finish();
            });
            return op;
        }

        private static void Unload(int handle)
        {
            if (!loaded.Remove(handle))
            {
                return;
            }
            Action<Scene> handler = sceneUnloaded;
            if (handler != null)
            {
                handler(new Scene(handle));
            }
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            AsyncOperation op = new AsyncOperation();
            int handle = scene.handle;
            EngineLoop.Post(() =>
            {
                Unload(handle);
                op.Finish();
            });
            return op;
        }
    }
}
