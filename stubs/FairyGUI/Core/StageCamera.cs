// Stand-in for FairyGUI's StageCamera (the UI library is not here): the camera of the UI, one
// world unit a pixel; nothing is rendered.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The camera that would render the UI.</summary>
    public class StageCamera : MonoBehaviour
    {
        private static Camera _main;
        public static float DefaultUnitsPerPixel = 0.02f;

        /// <summary>World units per UI pixel.</summary>
        public float unitsPerPixel = DefaultUnitsPerPixel;

        /// <summary>The UI camera (made with its StageCamera on first use).</summary>
        public static Camera main
        {
            get
            {
                if (_main == null)
                {
                    GameObject go = new GameObject("Stage Camera");
                    _main = go.AddComponent<Camera>();
                    _main.orthographic = true;
                    go.AddComponent<StageCamera>();
                }

                return _main;
            }
        }

        public static void CheckMainCamera()
        {
            Camera c = main;
        }
    }
}
