using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace VeryFS.Framework.Runtime
{
    /// <summary>Loads assets by bundle and name for a scene.</summary>
    public static class VeryAssetUtil
    {
        /// <summary>
        /// Loads the asset <paramref name="assetName"/> of <paramref name="bundleName"/> (from
        /// Resources/&lt;bundle&gt;/&lt;asset&gt;) and hands it to <paramref name="callback"/> with
        /// null as error, or null with an error text when it is not there.
        /// <paramref name="sceneName"/> names the scene the asset is kept for.
        /// </summary>
        public static void LoadAssetAsync<T>(string bundleName, string assetName, string sceneName, Action<T, string> callback) where T : Object
        {
            string path = string.IsNullOrEmpty(bundleName) ? assetName : bundleName + "/" + assetName;
            T asset = Resources.Load<T>(path);
            string error = asset == null ? "asset not found: " + path + " (scene " + sceneName + ")" : null;
            callback?.Invoke(asset, error);
        }
    }
}
