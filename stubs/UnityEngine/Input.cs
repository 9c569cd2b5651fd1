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

        public static bool mousePresent
        {
            get { return true; }
        }

        public static bool multiTouchEnabled { get; set; } = true;

        public static bool touchSupported
        {
            get { return false; }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch[] touches
        {
            get { return new Touch[0]; }
        }

        public static IMECompositionMode imeCompositionMode { get; set; } = IMECompositionMode.Auto;

        public static string compositionString
        {
            get { return string.Empty; }
        }

        public static Vector2 compositionCursorPos { get; set; }

        public static string inputString
        {
            get { return string.Empty; }
        }

        public static DeviceOrientation deviceOrientation
        {
            get { return DeviceOrientation.Unknown; }
        }

        public static Vector3 acceleration
        {
            get { return Vector3.zero; }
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

        /// <summary>Host hook: presses or releases a key (or a mouse button as KeyCode.Mouse0..6).</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key))
            {
                downFrame[key] = Time.frameCount + 1;
            }
            else if (!down && held.Remove(key))
            {
                upFrame[key] = Time.frameCount + 1;
            }
        }

        /// <summary>Host hook: presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool down)
        {
            SetKey(KeyCode.Mouse0 + button, down);
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKey(string name)
        {
            return false;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            int f;
            return downFrame.TryGetValue(key, out f) && f == Time.frameCount;
        }

        public static bool GetKeyDown(string name)
        {
            return false;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            int f;
            return upFrame.TryGetValue(key, out f) && f == Time.frameCount;
        }

        public static bool GetKeyUp(string name)
        {
            return false;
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

        public static float GetAxis(string axisName)
        {
            return axisName == "Mouse ScrollWheel" ? mouseScrollDelta.y : 0f;
        }

        public static float GetAxisRaw(string axisName)
        {
            return GetAxis(axisName);
        }

        public static bool GetButton(string buttonName)
        {
            return false;
        }

        public static bool GetButtonDown(string buttonName)
        {
            return false;
        }

        public static Touch GetTouch(int index)
        {
            throw new UnityException("Index out of bounds.");
        }
    }
}
