// Stand-in for FairyGUI's GoWrapper (the UI library is not here): a display node that holds an engine object.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>Puts an engine object (a model, a skeleton) in the UI.</summary>
    public class GoWrapper : DisplayObject
    {
        public GoWrapper()
        {
        }

        public GoWrapper(GameObject go)
        {
            SetWrapTarget(go, false);
        }

        /// <summary>The wrapped object, or null.</summary>
        public GameObject wrapTarget { get; private set; }

        public void SetWrapTarget(GameObject target, bool cloneMaterial)
        {
            wrapTarget = target;
        }
    }
}
