/*
 * Drives a looping, virtual carousel of homepage banners with a matching row of index dots.
 * SetContent filters the banners in the homepage model by the current platform name, sizes both
 * lists and starts AutoScroll, a 3-second timer that turns one page right and re-arms itself.
 * Touch, mouse-wheel and dot clicks cancel or restart that timer, so manual paging and auto-paging
 * don't run over each other. The filtered banners array is shared by the item renderer, the click
 * handler and the timer, and _trackedBanners makes each banner's first appearance after a
 * SetContent get reported to event tracking once. Clicking a banner dispatches on its jump type to
 * a browser URL, a web, text or image popup, or an in-app page.
 */
using DG.Tweening;
using FairyGUI;
using IDEGUI.Data;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    internal class HomepageBannerItem : StatusItem
    {
        /// <summary>
        /// Collects recent wheel deltas; OnMouseWheel turns a page only when this reports
        /// acceleration, and Activate resets it so old history does not carry over.
        /// </summary>
        private ScrollState scrollState = new ScrollState();
        /// <summary>
        /// Banners already reported as shown since the last SetContent; SetContent clears it, so
        /// each reload reports its banners again.
        /// </summary>
        List<HomepageBanner> _trackedBanners=new List<HomepageBanner>();
        /// <summary>
        /// bannerList is made virtual and looping so paging right past the last banner wraps to the
        /// first, and its own wheel scrolling is turned off so OnMouseWheel alone decides when a
        /// wheel turns a page.
        /// </summary>
        public HomepageBannerItem(GComponent root) : base(root)
        {
            bannerList = root.GetChild("banners").asList;
            indexList = root.GetChild("indexList").asList;

            bannerList.itemRenderer = OnFillBannerItem;
            bannerList.SetVirtualAndLoop();
            bannerList.scrollPane.mouseWheelEnabled = false;
            bannerList.scrollPane.onScrollEnd.Add(OnBannerScrollEnd);
            bannerList.onTouchBegin.Add(OnBeginTouchBanner);
            bannerList.onTouchEnd.Add(OnEndTouchBanner);
            bannerList.rootContainer.onMouseWheel.Add(OnMouseWheel);
            bannerList.onClickItem.Add(OnClickBannerItem);
            indexList.onClickItem.Add(OnClickIndexItem);
        }

        public override void Activate()
        {
            base.Activate();
            scrollState.Reset();
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Stops auto-paging while inactive; the next SetContent or touch end starts it again.
            FSTimer.Cancel(ref scrollTimer);
        }

        public override void SetStatus(IProxy proxy, RequestTask.Status status)
        {
            base.SetStatus(proxy, status);

            // On Error or Failed the success page is still selected and SetContent runs on
            // whatever the model currently holds, so the carousel shows that content instead of a
            // status page.
            if (status == RequestTask.Status.Error || status == RequestTask.Status.Failed)
            {
                statusCtrl.SetSelectedPage(statusSuccess);
                SetContent(proxy);
            }
        }

        /// <summary>
        /// Divides the dot row's scale by the factor, e.g. scale 2 turns a dot scale of (1,1) into
        /// (0.5,0.5); a factor of exactly 1 leaves it untouched.
        /// </summary>
        public virtual void ScaleContent(float scale)
        {
            if (scale != 1f)
            {
                indexList.scale /= scale;
            }
        }

        /// <summary>
        /// On a K key press, rewrites the model's banner to jump type 3 with one of nine canned
        /// page descriptions picked by counter % 10, then reloads the carousel; a remainder of 9
        /// keeps the previous content.
        /// </summary>
        private void OnUpdate()
        {
            if (Input.GetKeyDown(KeyCode.K))
            {
                var proxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                var bannerList = proxy.model.Get<HomepageBannerList>();
                banners = bannerList.GetList<HomepageBanner>();
                // An empty banner is added first so the Get below has something to edit.
                if (banners.Length == 0)
                {
                    var banner = new HomepageBanner();
                    bannerList.Add(banner);
                }

                var toTest=bannerList.Get<HomepageBanner>();
                toTest.jumpType = 3;
                if (counter % 10 == 0)
                {
                    toTest.content = "{\"pageName\":\"lessonPage\",\"pageArguments\":{\"argument\":\"extend\",\"id\":271}}";
                }
                else if (counter % 10 == 1)
                {
                    toTest.content =
                        "{\"pageName\":\"lessonPage\",\"pageArguments\":{\"argument\":\"activity\",\"id\":239}}";
                }
                else if (counter % 10 == 2)
                {
                    toTest.content = "{\"pageName\":\"lessonPage\"}";
                }
                else if (counter % 10 == 3)
                {
                    toTest.content = "{\"pageName\":\"creationPage\",\"pageArguments\":{\"argument\":\"scratch\"}}";
                }
                else if (counter % 10 == 4)
                {
                    toTest.content = "{\"pageName\":\"creationPage\",\"pageArguments\":{\"argument\":\"scratchHardware\"}}";
                }
                else if (counter % 10 == 5)
                {
                    toTest.content = "{\"pageName\":\"creationPage\",\"pageArguments\":{\"argument\":\"python\"}}";
                }
                else if (counter % 10 == 6)
                {
                    toTest.content = "{\"pageName\":\"creationPage\",\"pageArguments\":{\"argument\":\"pythonHardware\"}}";
                }
                else if (counter % 10 == 7)
                {
                    toTest.content = "{\"pageName\":\"collectionPage\",\"pageArguments\":{\"argument\":\"pythonHardware\"}}";
                }
                else if (counter % 10 == 8)
                {
                    toTest.content = "{\"pageName\":\"livePage\",\"pageArguments\":{\"argument\":\"pythonHardware\"}}";
                }
                // Advancing per press makes successive presses cycle through the cases.
                counter++;

                SetContent(proxy);
                
            }
        }

        /// <summary>
        /// Maps the runtime platform to the token matched against each banner's platform field;
        /// Windows and macOS, editor or player, all count as PC, and other platforms return an
        /// empty string.
        /// </summary>
        string GetPlatformName()
        {
            switch (UnityEngine.Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "PC";
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iPad";
            }

            return "";
        }
        protected override void SetContent(IProxy proxy)
        {
            var homeproxy = proxy as HomepageProxy;
            _trackedBanners.Clear();
            banners = homeproxy.model.Get<HomepageBannerList>().GetList<HomepageBanner>();
            // Only banners whose platform text contains this platform's name are kept; the
            // renderer, click handler and timer all index this filtered array.
            banners =banners.Where(x => x.platform.Contains(GetPlatformName())).ToArray();
            // With no banners one cell is still rendered, which OnFillBannerItem puts in its
            // failed state, and touch is turned off.
            if (banners.Length == 0)
            {
                indexList.numItems = 0;
                bannerList.numItems = 1;
                bannerList.touchable = false;
            }
            else
            {
                indexList.numItems = banners.Length;
                bannerList.numItems = banners.Length;
                indexList.selectedIndex = 0;
                bannerList.touchable = true;
                // Resets to the first banner and reports it at once, because the timer reports
                // only banners it pages to.
                bannerList.ScrollToView(0);
                UniversalEventTrack.TrackCodingMajorBannerShow(banners[0]);
                _trackedBanners.Add(banners[0]);
            }
            // Dragging is allowed only with two or more banners; the dots are hidden on mobile and
            // when there is at most one banner.
            bannerList.scrollPane.touchEffect = banners.Length > 1;
            indexList.visible = !UnityEngine.Application.isMobilePlatform && banners.Length > 1;
            // AutoScroll itself returns early for fewer than two banners.
            AutoScroll();
        }

        void OnBeginTouchBanner()
        {
            FSTimer.Cancel(ref scrollTimer);
            // During a touch a drag of 30% of a page is enough to snap to the next banner;
            // OnEndTouchBanner restores 0.5. This is a static FairyGUI setting, shared by every
            // scroll pane.
            UIConfig.defaultScrollSnappingThreshold = 0.3f;
        }

        private void OnEndTouchBanner()
        {
            UIConfig.defaultScrollSnappingThreshold = 0.5f;
            // Restarts the full 3-second countdown after the finger lifts.
            AutoScroll();
        }

        private void OnMouseWheel(EventContext context)
        {
            if (banners.Length < 2) return;
            // Any wheel movement restarts the auto-paging countdown, even when no page turn
            // follows.
            AutoScroll();

            // The larger-magnitude axis wins, with x negated: for a delta of (0.5, -2), vSum is
            // -0.5, hSum is -2, so val is -2 and the pane scrolls left.
            var vSum = -Input.mouseScrollDelta.x;
            var hSum = Input.mouseScrollDelta.y;
            var val = (Math.Abs(vSum) > Math.Abs(hSum)) ? vSum : hSum;
            scrollState.Add(val);

            // After a turn, wheel events only feed scrollState until twice the pane's tween time
            // has passed, so one flick turns one page.
            if (Time.time < nextWheelTime) return;

            if (scrollState.IsAccelerate())
            {
                nextWheelTime = Time.time + ScrollPane.TWEEN_TIME_GO * 2;
                if (val < 0)
                {
                    bannerList.scrollPane.ScrollLeft(1f, true);
                }
                else
                {
                    bannerList.scrollPane.ScrollRight(1f, true);
                }
            }
        }

        /// <summary>
        /// async void, so the try/catch is the only place failures surface: they are logged and a
        /// hint is shown. AllowNavigate can veto the click before anything happens.
        /// </summary>
        async void OnClickBannerItem(EventContext context)
        {
            try
            {
                var proxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
                if (!proxy.model.AllowNavigate("BannerItem"))
                    return;
                // A virtual list reuses child objects, so the child index is converted to an item
                // index; -1 or an index past the banners (such as the placeholder cell) is
                // ignored.
                var idx = bannerList.GetChildIndex(context.data as GObject);
                idx = bannerList.ChildIndexToItemIndex(idx);
                if (idx != -1 && idx < banners.Length)
                {
                    UniversalEventTrack.TrackCodingMajorBannerClicked(banners[idx]);
                    var banner = banners[idx];
                    switch ((HomepageBanner.JumpType) banner.jumpType)
                    {
                        // For H5, a code fetched from the homepage proxy and the user id are
                        // appended as query parameters, joined with & when the URL already has a
                        // ?, e.g. "page?a=1" becomes "page?a=1&code=C&userId=7".
                        case HomepageBanner.JumpType.H5:
                            bool isPc = (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor ||
                                         UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ||
                                         UnityEngine.Application.platform == RuntimePlatform.OSXPlayer ||
                                         UnityEngine.Application.platform == RuntimePlatform.OSXEditor);
                            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                            var code = await proxy.GetBannerCode();
                            // openType 1 on desktop opens the system browser and refuses to open
                            // without a code; every other case opens the in-app web popup, even
                            // when the code is empty.
                            if (banner.openType == 1 && isPc)
                            {
                                if (String.IsNullOrEmpty(code))
                                {
                                        Facade.ShowHint("获取Code失败，无法打开");
                                    return;
                                }
                                // Like the in-app webview branch below, this checks for an
                                // existing query before appending.
                                UnityEngine.Application.OpenURL(banner.content + (banner.content.Contains("?") ? "&" : "?") + "code=" + code + "&userId=" + appProxy.UserId.ToString());
                            }
                            else
                            {
                                JsonData param = new JsonData();
                                // A null title becomes an empty string before it goes into the
                                // popup parameters.
                                param["title"] = String.IsNullOrEmpty(banner.title) ? "" : banner.title;
                                string url = banner.content + (banner.content.Contains("?") ? "&" : "?") + "code=" +
                                        code + "&userId=" + appProxy.UserId.ToString();
                                param["url"] = url;
                                param["pauseEyeProtect"] = true;
                                Facade.ShowWindowAsync("PopupWebView.Common", param);
                            }
                            break;
                        case HomepageBanner.JumpType.Text:
                            // Text and image popups both receive title and content as a two-string
                            // array.
                            Facade.ShowWindowAsync("PopupTextView.Universal", new[] {banner.title, banner.content});
                            break;
                        case HomepageBanner.JumpType.Image:
                            Facade.ShowWindowAsync("PopupImageView.Universal", new[] {banner.title, banner.content});
                            break;
                        case HomepageBanner.JumpType.AppPage:
                            HomepageBannerJumpUtils.JumpPage(banner);
                            break;
                        // Any jump type outside the four known cases only shows a failure hint.
                        default:
                            Facade.ShowHint("链接打开失败，请稍后再试");
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                HotLog.Debug($"[Universal]Open banner failed, error={e}");
                Facade.ShowHint("链接打开失败，请稍后再试");
            }
        }

        private void OnClickIndexItem(EventContext context)
        {
            // Dot indexes line up with banner indexes because SetContent gives both lists the same
            // count; the timer restarts after the animated jump.
            var idx = indexList.GetChildIndex(context.data as GObject);
            if (idx != -1)
            {
                bannerList.ScrollToView(idx, true, true);
                AutoScroll();
            }
        }

        private void OnBannerScrollEnd()
        {
            // Keeps the selected dot on the banner that is in view after any scroll, manual or
            // automatic.
            indexList.selectedIndex = bannerList.GetFirstChildInView();
        }
        
        /// <summary>
        /// Renders one cell: the cell width is matched to the list, and the loader's callback is
        /// cleared first because cells are reused and a callback set for an earlier banner must not
        /// update this cell. The status goes to loading, then to failed for no banners or an empty
        /// URL, to success at once when the loader already holds this URL's texture, and otherwise
        /// to the download result.
        /// </summary>
        protected virtual void OnFillBannerItem(int index, GObject obj)
        {
            var objCom = obj.asCom;
            objCom.width = bannerList.width;
            objCom.GetChild("icon").cursor = "clickhand";
            var icon = objCom.GetChild("icon") as CustomGLoader;
            icon.DownloadCallback = null;
            var loadingStatus = (Controller) objCom.GetController("status");
            loadingStatus.selectedPage = statusLoading;
            if (banners.Length != 0)
            {
                var url = banners[index].bannerUrl;
                if (!string.IsNullOrEmpty(url))
                {
                    var iconUrl = WebAPI.AddHttpPrefix(url)+"_mistake";
                    // A new download is started only when there is no texture yet or the loader's
                    // URL differs, so re-rendering a cell that already shows this banner costs
                    // nothing.
                    if (icon.texture == null || icon.url != iconUrl)
                    {
                        icon.DownloadCallback = (isOk, tex) =>
                        {
                            loadingStatus.selectedPage = isOk ? statusSuccess : statusFailed;
                        };
                        // The callback is set before the icon is assigned, since assigning the
                        // icon is what starts the download.
                        obj.icon = WebAPI.AddHttpPrefix(url)+"_mistake";    
                    }
                    else
                    {
                        loadingStatus.selectedPage = statusSuccess;
                    }
                }
                else
                {
                    loadingStatus.selectedPage = statusFailed;
                }
            }
            else
            {
                loadingStatus.SetSelectedPage(statusFailed);
            }
        }

        private HomepageBanner[] banners;
        private GList bannerList;
        private GList indexList;
        /// <summary>
        /// At most one pending auto-page timer; it is cleared by FSTimer.Cancel and by its own
        /// callback.
        /// </summary>
        private FSTimer scrollTimer;
        /// <summary>
        /// Earliest Time.time at which the next wheel page turn is allowed.
        /// </summary>
        private float nextWheelTime = 0;
        int counter = 0;

        /// <summary>
        /// Cancels any pending timer and schedules one for 3000 ms. The callback clears scrollTimer
        /// only if it is still the current timer, so a newer timer is never dropped. If the timer
        /// was not cancelled, it pages right, reports the incoming banner once, and calls
        /// AutoScroll again, giving one page every 3 seconds until a cancel.
        /// </summary>
        void AutoScroll()
        {
            if (banners.Length < 2)
                return;

            FSTimer.Cancel(ref scrollTimer);
            scrollTimer = FSTimer.CreateEx(3000, item =>
            {
                if (item == scrollTimer)
                {
                    scrollTimer = null;
                }

                if (!item.canceled)
                {
                    bannerList.scrollPane.ScrollRight(1f, true);
                    // The banner after the first one in view is reported, wrapped by the count:
                    // with 3 banners and index 2 in view, 3 % 3 picks banner 0.
                    var index = bannerList.GetFirstChildInView() + 1;
                    var banner = banners[index % banners.Length];
                    if (!_trackedBanners.Contains(banner))
                    {
                        _trackedBanners.Add(banner);
                        UniversalEventTrack.TrackCodingMajorBannerShow(banners[index % banners.Length]);
                    }

                    AutoScroll();
                }
            });
        }
    }
}
