// Stand-in for Unity's UnityEngine.UI.Image (the engine is not here): shows a Sprite in the UI
// (nothing is drawn; sprite, type and fill settings are kept).
namespace UnityEngine.UI
{
    /// <summary>Displays a Sprite.</summary>
    public class Image : MaskableGraphic
    {
        /// <summary>How the sprite is drawn.</summary>
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        /// <summary>How a filled image fills.</summary>
        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4
        }

        public enum OriginHorizontal
        {
            Left = 0,
            Right = 1
        }

        public enum OriginVertical
        {
            Bottom = 0,
            Top = 1
        }

        public enum Origin90
        {
            BottomLeft = 0,
            TopLeft = 1,
            TopRight = 2,
            BottomRight = 3
        }

        public enum Origin180
        {
            Bottom = 0,
            Left = 1,
            Top = 2,
            Right = 3
        }

        public enum Origin360
        {
            Bottom = 0,
            Right = 1,
            Top = 2,
            Left = 3
        }

        public Sprite sprite { get; set; }

        public Sprite overrideSprite { get; set; }

        public Type type { get; set; }

        public bool preserveAspect { get; set; }

        public bool fillCenter { get; set; } = true;

        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;

        public float fillAmount { get; set; } = 1f;

        public bool fillClockwise { get; set; } = true;

        public int fillOrigin { get; set; }

        public override Texture mainTexture
        {
            get { return sprite != null ? sprite.texture : null; }
        }

        public override void SetNativeSize()
        {
            if (sprite != null)
            {
                rectTransform.sizeDelta = sprite.rect.size;
            }
        }
    }
}
