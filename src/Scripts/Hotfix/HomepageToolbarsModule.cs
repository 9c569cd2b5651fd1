/*
 * Builds the homepage toolbar: settings, live, local-compilation retry and typing-practice items.
 * Each one is registered with Add, so Get<T> finds it, which is how the mediator reaches the live
 * and local-compilation items. The typing button is shown in the constructor and later narrowed by
 * SetBtnTypewrittingVisible. Clicking it opens a web view built from server banner data when the
 * quest feature is enabled, and a separate typing window otherwise. SetContent resets the live
 * badge each time content is applied.
 */
using System;
using System.Linq;
using LitJson;
using Newtonsoft.Json;
using PureMVC.Interfaces;
using Scripts.Application;
using UnityEngine;
using FairyGUI;

namespace Scripts.Hotfix
{
    using VeryFS.Framework.App;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities.Async;
    
    internal class HomepageToolbarsModule: StatusItem
    {
        AppProxy appProxy;
        public HomepageToolbarsModule(GComponent root) : base(root)
        {
            var settings = new ToolbarItem(root.GetChild("btnSettings").asCom, "设置");
            settings.OnClick = OnSettingsButtonClicked;
            Add(settings);

            HomepageToolLiveItem live = new HomepageToolLiveItem(root.GetChild("btnLive").asCom);
            live.OnClick = OnLiveButtonClicked;
            Add(live);

            HomePageLocallCCItem homePageLocallCCItem = new HomePageLocallCCItem(root, root.GetChild("btnLocalCCRetry").asCom);
            Add(homePageLocallCCItem);
            
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            root.GetChild("btnTypewritting").asCom.visible = true;
            var typewritting = new ToolbarItem(root.GetChild("btnTypewritting").asCom, "打字练习");
            typewritting.OnClick = OnTypeWrittingClicked;
            Add(typewritting);
        }

        public void SetBtnTypewrittingVisible(bool enable)
        {
            // The button is visible only when enable is true and either the quest feature is on or
            // the platform is not mobile. For example, on mobile with the feature off it stays
            // hidden whatever enable is.
            bool visible = (appProxy.QuestManager.IsFeatureEnabled || !UnityEngine.Application.isMobilePlatform) && enable;
            root.GetChild("btnTypewritting").asCom.visible = visible;
            Log.Debug($"SetBtnTypewrittingVisible = {visible}");
            if (visible)
            {
                var commonProps = appProxy.BuildCommonTrackProperties(false);
                commonProps["fromWhere"] = 1;
                SensorsAnalytics.SensorsDataAPI.Track("typingELF_homepage_show", commonProps);
            }
        }

        protected override void SetContent(IProxy proxy)
        {
            base.SetContent(proxy);
            Get<HomepageToolLiveItem>().SetNew(false, 0);
        }

        async void OnTypeWrittingClicked()
        {
            // The click event is tracked before the data checks, so it is recorded even when a
            // hint ends the handler early.
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var commonProps = appProxy.BuildCommonTrackProperties(true);
            commonProps["page"] = "homepage";
            SensorsAnalytics.SensorsDataAPI.Track("coding_major_typingGame_click", commonProps);
            if (appProxy.QuestManager.IsFeatureEnabled)
            {
                var homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                var bannerData = homepageProxy.model.Get<HomepageTypingGameData>();
                // Missing banner data and an empty URL each show a hint and stop before the banner
                // code is requested.
                if (bannerData == null)
                {
                    Facade.ShowHint("网络错误，请稍后再试");
                    return;
                }

                if (string.IsNullOrEmpty(bannerData.url))
                {
                    Facade.ShowHint("服务后台数据错误，请稍后再试");
                    return;
                }
                
                var url = bannerData.url;
                var code = await homepageProxy.GetBannerCode();
                var jd = new JsonData();
                jd["title"] = "";
                // A URL with no query gets "?code=…&userId=…" appended, and one that already
                // contains "?" gets "&code=…" instead.
                url += (url.Contains("?") ? "&code=" : "?code=") + code + "&userId=" + appProxy.UserId;
                jd["url"] = url;
                jd["pauseEyeProtect"] = true;
                Facade.ShowWindowAsync("PopupWebView.Common", new []{jd}, true);

                var commonTrackProperties = appProxy.BuildCommonTrackProperties(false);
                commonTrackProperties["fromWhere"] = 1;
                commonTrackProperties["typingELFurl"] = url;
                SensorsAnalytics.SensorsDataAPI.Track("typingELF_homepage_click", commonTrackProperties);
            }
            else
            {
                VeryFacade.Instance.ShowWindowAsync("PopupTypewritingWebView.Common", null, true);
            }
        }

        void OnLiveButtonClicked()
        {
            var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            // Clears the lesson location and lesson index before navigating, so the live class
            // list opens without a preselected unit.
            lessonProxy.model.locationUnit = null;
            lessonProxy.model.ClearLessonIndex();
            Facade.NavigateView("LiveClassList.Universal");
        }
        
        void OnSettingsButtonClicked()
        {
            UIUtil.ShowSettingPanel();
        }
    }
}
