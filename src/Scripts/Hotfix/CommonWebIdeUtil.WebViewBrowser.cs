using System.Collections.Generic;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CommonWebIdeUtil
    {
        /// <summary>Page URLs whose view keeps its browser when the URL changes (the shared, preloaded ones).</summary>
        public static List<string> ignoreWebViewUrlChangeArr = new List<string>();

        /// <summary>A browser on <paramref name="webViewCom"/> that has loaded <paramref name="webUrl"/>.</summary>
        public FSTask<EmbeddedBrowser> CreateWebViewBrowser(GImage webViewCom, string webUrl)
        {
            return CreateWebIdeCom(webUrl, false, webViewCom);
        }
    }
}
