// Stand-in for FairyGUI's HtmlImage (the UI library is not here): the loader showing an <img> of rich text.
namespace FairyGUI.Utils
{
    /// <summary>Shows an image element.</summary>
    public class HtmlImage : IHtmlObject
    {
        protected RichTextField _owner;
        protected HtmlElement _element;
        protected bool _externalTexture;

        public GLoader loader { get; private set; }

        public HtmlImage()
        {
            loader = (GLoader)UIObjectFactory.NewObject(ObjectType.Loader);
            loader.fill = FillType.ScaleFree;
            loader.touchable = false;
        }

        public DisplayObject displayObject
        {
            get { return loader.displayObject; }
        }

        public HtmlElement element
        {
            get { return _element; }
        }

        public virtual float width
        {
            get { return loader.width; }
        }

        public virtual float height
        {
            get { return loader.height; }
        }

        /// <summary>Sizes the loader from the element's width/height and shows its src.</summary>
        public virtual void Create(RichTextField owner, HtmlElement element)
        {
            _owner = owner;
            _element = element;
            int w = element.GetInt("width", 0);
            int h = element.GetInt("height", 0);
            NTexture texture = owner.htmlPageContext != null ? owner.htmlPageContext.GetImageTexture(this) : null;
            if (texture != null)
            {
                if (w == 0)
                {
                    w = texture.width;
                }

                if (h == 0)
                {
                    h = texture.height;
                }

                loader.texture = texture;
                _externalTexture = true;
            }
            else
            {
                loader.url = element.GetString("src");
                _externalTexture = false;
            }

            // When the page context gives no texture, a zero width or height stays zero here; the
            // real FairyGUI HtmlImage takes a package item's own size and falls back to 5 by 10.
            loader.SetSize(w, h);
        }

        public virtual void SetPosition(float x, float y)
        {
            loader.SetXY(x, y);
        }

        /// <summary>
        /// Empty here, unlike FairyGUI, where Add puts the loader on the owner field and Remove
        /// takes it off again.
        /// </summary>
        public virtual void Add()
        {
        }

        public virtual void Remove()
        {
        }

        public virtual void Release()
        {
            loader.RemoveEventListeners();
            if (_externalTexture && _owner != null && _owner.htmlPageContext != null)
            {
                _owner.htmlPageContext.FreeImageTexture(this, loader.texture);
                _externalTexture = false;
            }

            loader.url = null;
            _owner = null;
            _element = null;
        }

        public virtual void Dispose()
        {
            loader.Dispose();
            loader = null;
        }

        public virtual NewlineOutput ProcessNewLines(NewlineContext context)
        {
            return null;
        }

        public virtual void Recreate(RichTextField owner, HtmlElement element)
        {
        }
    }
}
