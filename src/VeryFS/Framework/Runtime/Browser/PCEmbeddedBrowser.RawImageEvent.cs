using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    public partial class PCEmbeddedBrowser
    {
        /// <summary>The component that passes clicks on the browser's image to the page; disabled while the page has the focus.</summary>
        public Behaviour _rawImageEvent = new Behaviour();
    }
}
