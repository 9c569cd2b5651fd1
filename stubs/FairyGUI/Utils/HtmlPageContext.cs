// Stand-in for FairyGUI's HtmlPageContext (the UI library is not here): makes the objects of
// images, inputs, selects and links of rich text.
using UnityEngine;

namespace FairyGUI.Utils
{
    /// <summary>The default maker of HTML element objects.</summary>
    public class HtmlPageContext : IHtmlPageContext
    {
        private static HtmlPageContext _inst;

        /// <summary>Where freed objects would be parked (none here).</summary>
        protected Transform _poolManager;

        public static HtmlPageContext inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = new HtmlPageContext();
                }

                return _inst;
            }
            set { _inst = value; }
        }

        /// <summary>Makes the object of an element and creates it; null for a kind it does not show.</summary>
        public virtual IHtmlObject CreateObject(RichTextField owner, HtmlElement element)
        {
            IHtmlObject ret = null;
            switch (element.type)
            {
                case HtmlElementType.Image:
                    ret = new HtmlImage();
                    break;
                case HtmlElementType.Input:
                    ret = new HtmlInput();
                    break;
                case HtmlElementType.Select:
                    ret = new HtmlSelect();
                    break;
            }

            if (ret != null)
            {
                ret.Create(owner, element);
            }

            return ret;
        }

        public virtual void FreeObject(IHtmlObject obj)
        {
            obj.Release();
        }

        /// <summary>The texture of an image's "src" when it is a package url, else null.</summary>
        public virtual NTexture GetImageTexture(HtmlImage image)
        {
            string src = image.element.GetString("src");
            PackageItem pi = src != null ? UIPackage.GetItemByURL(src) : null;
            return pi != null ? pi.Load() as NTexture : null;
        }

        public virtual void FreeImageTexture(HtmlImage image, NTexture texture)
        {
        }
    }
}
