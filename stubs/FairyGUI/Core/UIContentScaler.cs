// Stand-in for FairyGUI's UIContentScaler (the UI library is not here): the design resolution and
// the scale factor of the UI; nothing is scaled, the factor stays 1 unless set.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The design resolution of the UI (a component of the stage's GameObject).</summary>
    public class UIContentScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight,
            MatchWidth,
            MatchHeight
        }

        /// <summary>The factor from design pixels to screen pixels.</summary>
        public static float scaleFactor = 1;

        public static int scaleLevel;

        public ScaleMode scaleMode;
        public ScreenMatchMode screenMatchMode;
        public int designResolutionX = 1920;
        public int designResolutionY = 1080;
        public int fallbackScreenDPI = 96;
        public int defaultSpriteDPI = 96;
        public float constantScaleFactor = 1;
        public bool ignoreOrientation;

        /// <summary>Applies the design resolution to GRoot.</summary>
        public void ApplyChange()
        {
            if (scaleMode == ScaleMode.ScaleWithScreenSize)
            {
                GRoot.inst.SetContentScaleFactor(designResolutionX, designResolutionY, screenMatchMode);
            }
            else
            {
                GRoot.inst.SetContentScaleFactor(constantScaleFactor);
            }
        }
    }
}
