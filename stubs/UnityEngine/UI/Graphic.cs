// Stand-in for Unity's UnityEngine.UI.Graphic (the engine is not here): a visible UI element with a
// colour and a material; it lives on a RectTransform; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base class of visible UI elements.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Texture mainTexture
        {
            get { return null; }
        }

        public RectTransform rectTransform
        {
            get { return gameObject.AddComponent<RectTransform>() as RectTransform; }
        }

        public virtual void SetNativeSize()
        {
        }
    }
}
