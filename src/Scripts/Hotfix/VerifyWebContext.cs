using System;
using VeryFS.Framework.Web.Browser;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Where the verification page's answers go: the handler registered last receives every
    /// "Verify_Res" call of the shared browser's page (as the verify popup wires it).
    /// </summary>
    public class VerifyWebContext
    {
        private static VerifyWebContext _instance;

        /// <summary>The one context.</summary>
        public static VerifyWebContext Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new VerifyWebContext();
                }

                return _instance;
            }
        }

        /// <summary>The handler that receives the page's answers; null until one registers.</summary>
        public AppProxy Handler { get; private set; }

        /// <summary>Makes <paramref name="handler"/> the receiver of the page's "Verify_Res" answers.</summary>
        public void RegisterMediator(AppProxy handler)
        {
            Handler = handler;
            WebBrowserModule.SharedWebBrowser.RegisterFunction("Verify_Res", args =>
            {
                if (Handler != null)
                {
                    Handler.HandleRes(args.AsJSON);
                }
            });
        }
    }
}
