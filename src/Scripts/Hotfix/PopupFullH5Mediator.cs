using FairyGUI;
using Dravilix.Morton3D.Player;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Full-screen popup showing the web page of the current question (a debugging question:
    /// <see cref="DebugQuestionTemplate"/>). The question opens the popup, fills in its page
    /// address and then calls <see cref="LoadUrl"/>, which loads the page into the popup's
    /// "webView" image; closing the popup unloads the page.
    /// </summary>
    [ViewAttribute("PopupFullH5.Morton", Group = 0)]
    public class PopupFullH5Mediator : VeryMediator
    {
        public override string MediatorName => "PopupFullH5Mediator";

        /// <summary>True while the popup is open (set on register, cleared on remove).</summary>
        public static bool IsVisible = false;

        private GImage mWebView;
        private MiniGameTemplate mTemplate;

        public override void OnCreate()
        {
            var win = ViewComponent as PopupWindow;
            if (win != null)
            {
                // Kept from coming to the front on click and shown with no show animation.
                win.bringToFontOnClick = false;
                win.onShowAnimation = null;
                GObject webView = win.contentPane != null ? win.contentPane.GetChild("webView") : null;
                mWebView = webView != null ? webView.asImage : null;
            }
            (ViewComponent as GComponent)?.MakeFullScreen();
        }

        public override void OnRegister(object[] args)
        {
            HotLog.Info("OnRegister: " + MediatorName);
            IsVisible = true;
            var proxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            mTemplate = proxy?.CurQuestion?.template as MiniGameTemplate;
            if (proxy != null)
            {
                // The course uses a web view only while this popup is open.
                proxy.UseWebView = true;
            }
        }

        /// <summary>Loads the current question's page (its GameUrl) into the popup.</summary>
        public void LoadUrl()
        {
            if (mTemplate == null)
            {
                var proxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                mTemplate = proxy?.CurQuestion?.template as MiniGameTemplate;
            }
            if (mTemplate == null)
            {
                HotLog.Warn(MediatorName + ": no web question to load.");
                return;
            }
            mTemplate.Load(mWebView);
        }

        public override void OnRemove()
        {
            HotLog.Info("OnRemove: " + MediatorName);
            IsVisible = false;
            mTemplate?.Unload();
            mTemplate = null;
            var proxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            if (proxy != null)
            {
                proxy.UseWebView = false;
            }
        }
    }
}
