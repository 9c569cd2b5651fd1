/*
 * Typing-game quest entry on the QuestSpecialItem template. Each construction reports a homepage
 * show event. A click reads the game URL from the homepage model and awaits a code from the
 * homepage proxy. It then opens the URL, with the code and the user id appended, in a web-view
 * popup and reports a click event that includes the final URL.
 */
using SensorsAnalytics;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    internal class HomepageTypingGameQuest : StatusItem
    {
        private AppProxy appProxy;

        public override string Name => "typing";
        
        public HomepageTypingGameQuest() : base(FairyGUI.UIPackage.CreateObject("Universal", "QuestSpecialItem").asCom)
        {
            root.SetClick(OnClickSpecialItem);
            root.GetController("type").selectedPage = "typing";
            
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var prop = appProxy.BuildCommonTrackProperties();
            // fromWhere is set to 2 for both the show event and the click event.
            prop["fromWhere"] = 2;
            SensorsDataAPI.Track("typingELF_homepage_show", prop);
        }
        
        private async void OnClickSpecialItem()
        {
            var homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            var data = homepageProxy.model.Get<HomepageTypingGameData>();
            // Missing data and an empty URL each show their own hint and stop before any request
            // is made.
            if (data == null)
            {
                Facade.ShowHint("网络错误，请稍后再试");
                return;
            }
            if (string.IsNullOrEmpty(data.url))
            {
                Facade.ShowHint("服务后台数据错误，请稍后再试");
                return;
            }
            
            var gameUrl = data.url;
            
            // The click handler is async void, so the popup opens only after the code arrives, and
            // exceptions from this await are not returned to any caller.
            var code = await homepageProxy.GetBannerCode();

            LitJson.JsonData param = new LitJson.JsonData();
            param["title"] = "";
            // Appends with & when the URL already has a query and with ? otherwise. Example:
            // a.com/g?x=1 becomes a.com/g?x=1&code=C&userId=U.
            gameUrl = gameUrl + (gameUrl.Contains("?") ? "&code=" : "?code=") + code + "&userId=" + appProxy.UserId;
            param["url"] = gameUrl;
            param["pauseEyeProtect"] = true;
            
            Facade.ShowWindowAsync("PopupWebView.Common", new object[] { param }, true);

            var prop = appProxy.BuildCommonTrackProperties();
            prop["fromWhere"] = 2;
            prop["typingELFurl"] = gameUrl;
            SensorsDataAPI.Track("typingELF_homepage_click", prop);
        }
    }
}
