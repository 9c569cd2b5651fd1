using FairyGUI;
using ZenFulcrum.EmbeddedBrowser;

namespace VeryFS.Framework.Runtime
{
    /// <summary>The desktop web view: an <see cref="EmbeddedBrowser"/> over the native browser component.</summary>
    public partial class PCEmbeddedBrowser : EmbeddedBrowser
    {
        public PCEmbeddedBrowser(GObject host, bool transparent = false)
            : base(host, transparent)
        {
        }

        /// <summary>The native browser takes the FairyGUI pointer and key input of the view.</summary>
        protected override void OnPageMade(Browser page)
        {
            page.gameObject.AddComponent<PointerFairyGUI>();
        }

        /// <summary>The native browser component (null until a page is loaded).</summary>
        public Browser NativeBrowser
        {
            get { return Page; }
        }
    }
}
