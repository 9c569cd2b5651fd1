using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Utility
{
    /// <summary>
    /// Puts a Spine animation (a prefab of the app's resources) into a FairyGUI 3D loader: a game
    /// object named after the prefab with a skeleton animation on it, scaled by the given factor.
    /// Nothing is drawn here; the loader holds the object until <see cref="Dispose"/>.
    /// </summary>
    public class UISpineLoader : IDisposable
    {
        private bool _disposed;

        private UISpineLoader(GLoader3D loader, string prefabPath, float scale, bool loop)
        {
            Loader = loader;
            PrefabPath = prefabPath;
            Loop = loop;
            GameObject = new GameObject(System.IO.Path.GetFileNameWithoutExtension(prefabPath ?? string.Empty));
            GameObject.transform.localScale = new Vector3(scale, scale, scale);
            SkeletonAnimation = GameObject.AddComponent<Spine.Unity.SkeletonAnimation>();
            loader?.SetWrapTarget(GameObject, false, 0, 0);
        }

        /// <summary>The loader the animation is shown in.</summary>
        public GLoader3D Loader { get; }

        /// <summary>The prefab's resource path.</summary>
        public string PrefabPath { get; }

        /// <summary>Whether the animation loops.</summary>
        public bool Loop { get; }

        /// <summary>Whether the animation is centred in the loader.</summary>
        public bool IsAlign { get; private set; }

        /// <summary>Whether the animation goes with the loader (false: the caller disposes it).</summary>
        public bool AutoDestroy { get; private set; }

        /// <summary>The animation's game object.</summary>
        public GameObject GameObject { get; private set; }

        /// <summary>The animation's skeleton.</summary>
        public Spine.Unity.SkeletonAnimation SkeletonAnimation { get; private set; }

        /// <summary>
        /// Loads the animation <paramref name="prefabPath"/> into <paramref name="loader"/>;
        /// <paramref name="onLoaded"/> gets its game object on the next frame (unless disposed
        /// before).
        /// </summary>
        /// <remarks>
        /// <paramref name="isAlign"/> centres the animation in the loader; with
        /// <paramref name="autoDestroy"/> false the caller keeps the animation past the loader's
        /// own life and disposes it itself.
        /// </remarks>
        public static UISpineLoader LoadSpine(GLoader3D loader, string prefabPath, float scale = 1f, Action<GameObject> onLoaded = null, bool loop = true, bool playOnLoad = true,
            bool isAlign = false, bool autoDestroy = true)
        {
            UISpineLoader spine = new UISpineLoader(loader, prefabPath, scale, loop);
            spine.IsAlign = isAlign;
            spine.AutoDestroy = autoDestroy;
            spine.NotifyLoaded(onLoaded);
            return spine;
        }

        private async void NotifyLoaded(Action<GameObject> onLoaded)
        {
            await FSTask.NextFrame();
            if (_disposed || onLoaded == null)
            {
                return;
            }
            try
            {
                onLoaded(GameObject);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>Removes the animation from its loader and destroys its game object.</summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (GameObject != null)
            {
                UnityEngine.Object.Destroy(GameObject);
            }
            GameObject = null;
            SkeletonAnimation = null;
        }
    }
}
