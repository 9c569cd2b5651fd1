// Stand-in for Unity's UnityEngine.Resources (the engine is not here): loads assets from files under
// Application.dataPath/Resources: text and binary files as TextAsset, .png/.jpg as Texture2D
// (or Sprite), audio-less; an asset that is not there loads as null, as in the engine. The app's
// prefabs (its art) are not here: a GameObject loads as a blank object of the path's name, kept out
// of the scene under an inactive holder, so only its instances are found by name.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>Loads assets from the Resources folder.</summary>
    public static class Resources
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".md", "" };
        private static GameObject prefabs;

        /// <summary>The folder assets load from.</summary>
        public static string RootPath
        {
            get { return Application.dataPath + "/Resources"; }
        }

        private static string FindFile(string path, string[] extensions)
        {
            string basePath = RootPath + "/" + path;
            foreach (string ext in extensions)
            {
                string candidate = basePath + ext;
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            Type t = systemTypeInstance;
            if (t == typeof(GameObject))
            {
                if (prefabs == null)
                {
                    prefabs = new GameObject("Resources");
                    prefabs.SetActive(false);
                }
                GameObject prefab = new GameObject(Path.GetFileName(path));
                prefab.transform.SetParent(prefabs.transform, false);
                return prefab;
            }
            if (t.IsAssignableFrom(typeof(Texture2D)) || t == typeof(Sprite))
            {
                string file = FindFile(path, ImageExtensions);
                if (file != null)
                {
                    Texture2D tex = new Texture2D(2, 2);
                    if (tex.LoadImage(File.ReadAllBytes(file)))
                    {
                        tex.name = Path.GetFileNameWithoutExtension(file);
                        if (t == typeof(Sprite))
                        {
                            return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                        }
                        return tex;
                    }
                }
            }
            if (t.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(path, TextExtensions);
                if (file != null)
                {
                    TextAsset asset = new TextAsset(File.ReadAllBytes(file));
                    asset.name = Path.GetFileNameWithoutExtension(file);
                    return asset;
                }
            }
            return null;
        }

        /// <summary>Nothing is cached, so there is nothing to unload; done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            return AsyncOperation.Done();
        }
    }
}
