using System;
using System.Collections.Generic;
using UnityEngine;

namespace HardwarePlugin.Core
{
    /// <summary>
    /// The root component of a hardware course's scene. The course host finds it after loading
    /// the scene and binds the plugin runtime to it: it gives the scene's named anchors and
    /// assets, runs the plugins' coroutines, and ticks their frame updates.
    /// </summary>
    public class HardwareSceneRoot : MonoBehaviour, IHardwareSceneHost, IHardwareFrameUpdateSource
    {
        private readonly Dictionary<string, UnityEngine.Object[]> _assets = new Dictionary<string, UnityEngine.Object[]>();

        public event Action OnFrameUpdate;

        public Transform RootTransform => transform;

        public MonoBehaviour CoroutineHost => this;

        /// <summary>The first object of that name under the root (depth first), or null.</summary>
        public Transform FindAnchor(string name)
        {
            return string.IsNullOrEmpty(name) ? null : Find(transform, name);
        }

        private static Transform Find(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                var child = parent.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
                var found = Find(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The assets of type T the scene lists under key. The scene's asset table is filled
        /// when the scene is built in the editor; none is kept here, so this finds none.
        /// </summary>
        public bool TryGetAssets<T>(string key, out T[] assets) where T : UnityEngine.Object
        {
            assets = null;
            if (key == null || !_assets.TryGetValue(key, out var all) || all == null)
            {
                return false;
            }
            var list = new List<T>();
            foreach (var asset in all)
            {
                if (asset is T typed)
                {
                    list.Add(typed);
                }
            }
            assets = list.ToArray();
            return assets.Length > 0;
        }

        private void Update()
        {
            OnFrameUpdate?.Invoke();
        }
    }
}
