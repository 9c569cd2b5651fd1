// Stand-in for Unity's UnityEngine.UI.ScrollRect (the engine is not here): a scroll view's settings
// and normalised position.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>A scrollable view.</summary>
    public class ScrollRect : UIBehaviour
    {
        /// <summary>How content moves past its edges.</summary>
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        /// <summary>When scrollbars show.</summary>
        public enum ScrollbarVisibility
        {
            Permanent = 0,
            AutoHide = 1,
            AutoHideAndExpandViewport = 2
        }

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public MovementType movementType { get; set; } = MovementType.Elastic;

        public Vector2 normalizedPosition { get; set; }

        public float horizontalNormalizedPosition { get; set; }

        public float verticalNormalizedPosition { get; set; }

        public Vector2 velocity { get; set; }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }
    }
}
