/*
 * Stores a keyboard height that callers set through SetHeight, kept clamped to the range from zero
 * to the current screen height.
 */
using UnityEngine;

namespace Scripts.Hotfix
{
    internal static class KeyboardHeightDetector
    {
        public static float Value { get; private set; }

        #region Public Methods

        private const float UpdateInterval = 0.5f;
        private static float mLastUpdateTime = 0;

        private static bool NeedUpdate()
        {
            return true;
        }

        public static void Update()
        {
            if (!NeedUpdate())
                return;

        }

        public static void SetHeight(float height)
        {
            // Example: on a 1920-pixel-high screen, 2500 is stored as 1920 and -10 is stored as 0.
            Value = Mathf.Clamp(height, 0 , Screen.height);
        }
#endregion Public Methods
    }
}
