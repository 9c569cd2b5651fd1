// Stand-in for FairyGUI's UIConfig (the UI library is not here): global UI settings.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>Global settings of the UI.</summary>
    public class UIConfig
    {
        public static string globalModalWaiting;
        public static Color modalLayerColor = new Color(0f, 0f, 0f, 0.4f);
        public static float defaultScrollStep = 25;
        public static float defaultScrollSnappingThreshold = 0.1f;
        public static float inputCaretSize = 1;
        public static Color inputHighlightColor = new Color32(255, 223, 141, 128);
    }
}
