using System;
using UnityEngine;

namespace Dravilix.Morton3D.Player
{
    /// <summary>
    /// A component that hands the engine's immediate-mode GUI pass (OnGUI) on to a plain
    /// callback, so objects that are not components can draw overlays.
    /// </summary>
    public class OnGUIObject : MonoBehaviour
    {
        /// <summary>Called on every GUI pass while set.</summary>
        public Action OnGUIAction;

        private void OnGUI()
        {
            OnGUIAction?.Invoke();
        }
    }
}
