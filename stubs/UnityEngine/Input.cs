// Stand-in for Unity's UnityEngine.Input (the engine is not here): there is no keyboard, mouse or
// touch device, so nothing is ever pressed; the host may feed keys and the pointer through
// SetKey/SetMouseButton/mousePosition, which last for the frame loop's frames as on a device.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keyboard, mouse and touch state.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> downFrame = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> upFrame = new Dictionary<KeyCode, int>();

        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }

        public static bool multiTouchEnabled { get; set; } = true;

        /// <summary>
        /// Always 0 here, unlike Unity, which counts the fingers on a touch screen.
        /// </summary>
        public static int touchCount
        {
            get { return 0; }
        }

        public static IMECompositionMode imeCompositionMode { get; set; } = IMECompositionMode.Auto;

        public static string compositionString
        {
            get { return string.Empty; }
        }

        public static Vector2 compositionCursorPos { get; set; }

        public static DeviceOrientation deviceOrientation
        {
            get { return DeviceOrientation.Unknown; }
        }

        public static LocationService location { get; } = new LocationService();

        public static bool anyKey
        {
            get { return held.Count > 0; }
        }

        public static bool anyKeyDown
        {
            get
            {
                foreach (int f in downFrame.Values)
                {
                    if (f == Time.frameCount)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int f;
            return downFrame.TryGetValue(key, out f) && f == Time.frameCount;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            int f;
            return upFrame.TryGetValue(key, out f) && f == Time.frameCount;
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        /// <summary>
        /// Names other than Mouse ScrollWheel give 0 here, unlike Unity, which reads the axes set
        /// in its Input Manager and throws for a name not set up there.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return axisName == "Mouse ScrollWheel" ? mouseScrollDelta.y : 0f;
        }
    }
}
