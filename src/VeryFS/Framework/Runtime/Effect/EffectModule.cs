using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The visual effects' place in the scene: a camera of its own that draws them, with
    /// <see cref="VFXRoot"/> under it, where effect objects are put (made on first use and kept
    /// across scene changes).
    /// </summary>
    public class EffectModule
    {
        private static EffectModule _instance;

        private EffectModule()
        {
            GameObject cameraObject = new GameObject("VFXCamera");
            Object.DontDestroyOnLoad(cameraObject);
            VFXCamera = cameraObject.AddComponent<Camera>();
            GameObject root = new GameObject("VFXRoot");
            root.transform.SetParent(cameraObject.transform);
            VFXRoot = root.transform;
        }

        /// <summary>The one effect module (made on first use).</summary>
        public static EffectModule Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EffectModule();
                }
                return _instance;
            }
        }

        /// <summary>The camera that draws the effects.</summary>
        public Camera VFXCamera { get; private set; }

        /// <summary>Where effect objects are put; a child of the effects' camera.</summary>
        public Transform VFXRoot { get; private set; }
    }
}
