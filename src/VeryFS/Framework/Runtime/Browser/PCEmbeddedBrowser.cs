using FairyGUI;
using ZenFulcrum.EmbeddedBrowser;

namespace VeryFS.Framework.Runtime
{
    /// <summary>The desktop web view: an <see cref="EmbeddedBrowser"/> over a native browser component (none here).</summary>
    public partial class PCEmbeddedBrowser : EmbeddedBrowser
    {
        public PCEmbeddedBrowser(GObject host, bool transparent = false)
            : base(host, transparent)
        {
        }

        /// <summary>The native browser component (null: there is no web engine).</summary>
        public Browser NativeBrowser { get; set; }
    }
}
