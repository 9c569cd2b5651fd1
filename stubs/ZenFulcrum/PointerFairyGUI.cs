// Stand-in for the FairyGUI input bridge of ZenFulcrum Embedded Browser,
// ZenFulcrum.EmbeddedBrowser.PointerFairyGUI (the browser is not here): whether the browser takes
// keyboard input.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    /// <summary>Passes FairyGUI pointer and key input to a browser.</summary>
    public class PointerFairyGUI : MonoBehaviour
    {
        /// <summary>Whether keyboard input goes to the browser.</summary>
        public bool enableInput = true;

        /// <summary>Turns keyboard input to the browser on or off.</summary>
        public void SetKeyboardEnable(bool enable)
        {
            enableInput = enable;
        }
    }
}
