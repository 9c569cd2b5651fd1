// Stand-in for FairyGUI's UIContentScaler (the UI library is not here): the design resolution and
// the scale factor of the UI; nothing is scaled, the factor stays 1 unless set.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The design resolution of the UI (a component of the stage's GameObject).</summary>
    public class UIContentScaler : MonoBehaviour
    {

        /// <summary>The factor from design pixels to screen pixels.</summary>
        public static float scaleFactor = 1;
        public int designResolutionX = 1920;
        public int designResolutionY = 1080;
    }
}
