// Stand-in for Unity's UnityEngine.UI.RawImage (the engine is not here): shows a texture in the UI
// (nothing is drawn; the texture and UV rectangle are kept).
namespace UnityEngine.UI
{
    /// <summary>Displays a Texture.</summary>
    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }

        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public override Texture mainTexture
        {
            get { return texture; }
        }

        public override void SetNativeSize()
        {
            if (texture != null)
            {
                rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
            }
        }
    }
}
