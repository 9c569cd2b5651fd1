// Stand-in for Unity's UnityEngine.UI.CanvasScaler (the engine is not here): computes the canvas
// scale factor from the screen size as the engine's scale modes do.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Scales a canvas to the screen.</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>How UI elements are scaled.</summary>
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
            ConstantPhysicalSize = 2
        }

        /// <summary>How width and height are matched in ScaleWithScreenSize.</summary>
        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        public ScaleMode uiScaleMode { get; set; }

        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

        public ScreenMatchMode screenMatchMode { get; set; }

        public float matchWidthOrHeight { get; set; }

        public float scaleFactor { get; set; } = 1f;

        /// <summary>Applies the scale factor to the canvas each frame.</summary>
        protected virtual void Update()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.scaleFactor = ComputeScaleFactor();
            }
        }

        private float ComputeScaleFactor()
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize)
            {
                return scaleFactor;
            }
            Vector2 screen = new Vector2(Screen.width, Screen.height);
            Vector2 reference = referenceResolution;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(screen.x / reference.x, screen.y / reference.y);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(screen.x / reference.x, screen.y / reference.y);
                default:
                    float logWidth = Mathf.Log(screen.x / reference.x, 2f);
                    float logHeight = Mathf.Log(screen.y / reference.y, 2f);
                    return Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, matchWidthOrHeight));
            }
        }
    }
}
