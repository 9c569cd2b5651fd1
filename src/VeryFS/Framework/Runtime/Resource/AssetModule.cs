using System;
using FairyGUI;
using VeryFS.Utilities.Async;

namespace VeryFS.Framework.Runtime
{
    /// <summary>Loaded asset bundles: here the UI packages that views are made from.</summary>
    public static class AssetModule
    {
        /// <summary>
        /// Unloads the bundle at <paramref name="bundlePath"/> (its last part is the UI package
        /// name) when it is loaded; <paramref name="unloadAllLoadedObjects"/> also drops the objects
        /// made from it (objects hold no bundle data here, so both unload the same way).
        /// </summary>
        public static FSTask UnloadAssetBundle(string bundlePath, bool unloadAllLoadedObjects)
        {
            if (!string.IsNullOrEmpty(bundlePath))
            {
                int slash = bundlePath.LastIndexOfAny(new[] { '/', '\\' });
                string packageName = slash < 0 ? bundlePath : bundlePath.Substring(slash + 1);
                if (UIPackage.GetByName(packageName) != null)
                {
                    UIPackage.RemovePackage(packageName);
                }
            }

            return FSTask.CompletedTask;
        }
    }
}
