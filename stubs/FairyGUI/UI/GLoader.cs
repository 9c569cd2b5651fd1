// Stand-in for FairyGUI's GLoader (the UI library is not here): shows a url or a texture; a
// "ui://" url of a component is built as that component (from its layout file).
using UnityEngine;

namespace FairyGUI
{
    /// <summary>A UI object that loads and shows an image, a movie clip or a component by url.</summary>
    public class GLoader : GObject
    {
        private string _url;
        private NTexture _texture;

        public AlignType align;
        public VertAlignType verticalAlign;
        public FillType fill;
        public bool shrinkOnly;
        public bool autoSize;
        public Color color = Color.white;
        public float fillAmount = 1;

        public GLoader()
        {
            image = new Image();
            movieClip = new MovieClip();
        }

        /// <summary>The url shown; a "ui://" url of a component makes that component.</summary>
        public string url
        {
            get { return _url; }
            set
            {
                if (_url == value)
                {
                    return;
                }

                _url = value;
                ClearContent();
                if (!string.IsNullOrEmpty(_url) && _url.StartsWith("ui://"))
                {
                    PackageItem pi = UIPackage.GetItemByURL(_url);
                    if (pi != null && pi.type == PackageItemType.Component)
                    {
                        component = UIPackage.CreateObjectFromURL(_url) as GComponent;
                        if (component != null && autoSize)
                        {
                            SetSize(component.width, component.height);
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(_url))
                {
                    LoadExternal();
                }
            }
        }

        public override string icon
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>The texture shown (set directly, or loaded).</summary>
        public NTexture texture
        {
            get { return _texture; }
            set
            {
                _url = null;
                ClearContent();
                _texture = value;
                image.texture = value;
                if (value != null && autoSize)
                {
                    SetSize(value.width, value.height);
                }
            }
        }

        /// <summary>The image node.</summary>
        public Image image { get; private set; }

        /// <summary>The movie clip node.</summary>
        public MovieClip movieClip { get; private set; }

        /// <summary>The component made from a "ui://" url, or null.</summary>
        public GComponent component { get; private set; }

        /// <summary>Loads a url that is not of a package; subclasses do the loading.</summary>
        protected virtual void LoadExternal()
        {
        }

        protected virtual void FreeExternal(NTexture texture)
        {
        }

        protected void onExternalLoadSuccess(NTexture texture)
        {
            _texture = texture;
            image.texture = texture;
            if (texture != null && autoSize)
            {
                SetSize(texture.width, texture.height);
            }
        }

        protected void onExternalLoadFailed()
        {
        }

        private void ClearContent()
        {
            if (_texture != null)
            {
                FreeExternal(_texture);
            }

            _texture = null;
            image.texture = null;
            if (component != null)
            {
                component.Dispose();
                component = null;
            }
        }

        public override void Dispose()
        {
            ClearContent();
            base.Dispose();
        }
    }
}
