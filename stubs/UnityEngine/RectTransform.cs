// Stand-in for Unity's UnityEngine.RectTransform (the engine is not here): a Transform with anchors,
// pivot and size; its rect is computed from its parent's rect as the engine does.
namespace UnityEngine
{
    /// <summary>Position and size of a 2D rectangle relative to its parent's rectangle.</summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        private Vector2 anchoredPositionValue = Vector2.zero;

        public Vector2 anchorMin
        {
            get { return anchorMinValue; }
            set { anchorMinValue = value; }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxValue; }
            set { anchorMaxValue = value; }
        }

        public Vector2 pivot
        {
            get { return pivotValue; }
            set { pivotValue = value; }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaValue; }
            set { sizeDeltaValue = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return anchoredPositionValue; }
            set
            {
                anchoredPositionValue = value;
                // Unity derives localPosition from anchoredPosition plus the offset of the anchor
                // reference point from the parent's pivot, but this stub copies x and y straight
                // across. The two agree only when that offset is zero, for example with anchors at
                // the centre of a centre-pivoted parent.
                localPosition = new Vector3(value.x, value.y, localPosition.z);
            }
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            RectTransform r = other as RectTransform;
            if (r != null)
            {
                anchorMinValue = r.anchorMinValue;
                anchorMaxValue = r.anchorMaxValue;
                pivotValue = r.pivotValue;
                sizeDeltaValue = r.sizeDeltaValue;
                anchoredPositionValue = r.anchoredPositionValue;
            }
        }

        private Vector2 ParentSize
        {
            get
            {
                RectTransform p = parent as RectTransform;
                return p == null ? new Vector2(Screen.width, Screen.height) : p.rect.size;
            }
        }

        /// <summary>The rectangle in local space (origin at the pivot).</summary>
        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                Vector2 size = new Vector2(
                    ps.x * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x,
                    ps.y * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y);
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get { return anchoredPositionValue - Vector2.Scale(sizeDeltaValue, pivotValue); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta = sizeDeltaValue - offset;
                anchoredPosition = anchoredPositionValue + Vector2.Scale(offset, Vector2.one - pivotValue);
            }
        }

        /// <summary>Upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get { return anchoredPositionValue + Vector2.Scale(sizeDeltaValue, Vector2.one - pivotValue); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta = sizeDeltaValue + offset;
                anchoredPosition = anchoredPositionValue + Vector2.Scale(offset, pivotValue);
            }
        }
    }
}
