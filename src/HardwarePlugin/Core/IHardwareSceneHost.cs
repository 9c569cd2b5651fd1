using UnityEngine;

namespace HardwarePlugin.Core
{
    /// <summary>
    /// The scene a hardware plugin draws its board in, as the host assembles it: the scene's
    /// root, named anchor points in it, the scene's loaded assets, and a component to run
    /// coroutines on.
    /// </summary>
    public interface IHardwareSceneHost
    {
        /// <summary>Root of the plugin's scene.</summary>
        Transform RootTransform { get; }

        /// <summary>Component that the plugin's coroutines run on.</summary>
        MonoBehaviour CoroutineHost { get; }

        /// <summary>The anchor of that name under the root, or null.</summary>
        Transform FindAnchor(string name);

        /// <summary>The scene's assets of type T loaded under key; false when there are none.</summary>
        bool TryGetAssets<T>(string key, out T[] assets) where T : Object;
    }
}
