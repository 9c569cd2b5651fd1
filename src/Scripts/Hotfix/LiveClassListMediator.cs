/*
 * Drives a screen that lists live classes grouped into tabs, one tab per entry of typeIds, loaded
 * page by page into a virtual list. OnCreate wires the widgets once; OnRegister picks the starting
 * tab, resets the paging state and subscribes Update to the app loop; OnRemove clears that state
 * and unsubscribes. Data arrives through the EVENT_LIVE_CLASSES_UPDATED notification or
 * scroll-to-bottom loads, and RefreshClassList merges each page into currentClassList before
 * RenderLiveClassItem draws it. Separately, CheckLive may show a popup of opened lives and
 * reschedules itself with a timer.
 */
using System;
using Cysharp.Threading.Tasks;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Scripts.Hotfix
{
    [View("LiveClassList.Main")]
    public class LiveClassListMediator : VeryMediator
    {
        public override string MediatorName => "LiveClassListMediator";

        protected AppProxy mProxy;
        
        protected GList pageList;
        private GList classList;
        private Controller empty;

        private GObject bgLoader;
        
        private GComponent footer;
        
        /// <summary>
        /// Set once the user taps a tab, so later data updates stop moving the selection to the
        /// most relevant tab; reset on each OnRegister.
        /// </summary>
        bool _manualClicked = false;
        /// <summary>
        /// Tab order: index i of pageList is assumed to show typeIds[i], both when badges are set
        /// in RefreshPage and when currentType is read.
        /// </summary>
        eLiveType[] typeIds = new []
        {
            eLiveType.KeQian,
            eLiveType.SaiShi,
            eLiveType.XiaoZao,
            eLiveType.XiangMu,
            eLiveType.JieDuan,
            eLiveType.KaiYing,
            eLiveType.JieYing,
            eLiveType.JianMianHui
        };

        protected virtual string LiveWidgetTarget => "LiveClassList.Main";
        
        private LiveEntryWidget _liveEntryWidget;

        /// <summary>
        /// Accumulated rows for the selected tab across loaded pages; the virtual list reads it by
        /// index, so numItems must match its Count.
        /// </summary>
        List<LiveClassInfo> currentClassList;
        /// <summary>
        /// Passed as the format provider when parsing the stime and etime strings in
        /// GetLiveClassContent.
        /// </summary>
        DateTimeFormatInfo dtformat;
        /// <summary>
        /// Earliest Time.time at which the next mouse-wheel step is accepted, so one eased scroll
        /// finishes before another starts.
        /// </summary>
        private float nextWheelTime;
        public AppProxy.LiveClassPageInfo LiveClassPageInfo;
        /// <summary>
        /// Falls back to the first type when nothing valid is selected, for example selectedIndex
        /// -1, so requests always get a real type.
        /// </summary>
        eLiveType currentType => pageList.selectedIndex >= 0 && pageList.selectedIndex < typeIds.Length ? typeIds[pageList.selectedIndex] : typeIds[0];
        
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate()");
            
            // A local lookup, separate from the bgLoader field; a smaller background is chosen for
            // low-memory devices.
            var bgLoader = ViewComponent.GetChild("bgLoader")?.asLoader;
            if (bgLoader != null)
            {
                if (DeviceInfo.LowMemoryDevice)
                {
                    bgLoader.url = "texture/background/6_low.png";
                }
                else
                {
                    bgLoader.url = "texture/background/6.png";
                }
            }

            var btnBack = ViewComponent.GetChild("btnNavBack").asButton;
            btnBack.onClick.Add(() => { VeryFacade.Instance.NavigateBack(); });
            var btnSettings = ViewComponent.GetChild("btn_settings").asButton;
            btnSettings.onClick.Add(() =>
            {
                var data = mProxy.BuildCommonTrackProperties(true);
                data["page"] = "homepage";
                SensorsAnalytics.SensorsDataAPI.Track("u3d_settings_click", data);
                UIUtil.ShowSettingPanel();
            });

            pageList = ViewComponent.GetChild("pageList").asList;
            pageList.onClickItem.Add(OnSelectPage);

            classList = ViewComponent.GetChild("classList").asList;
            // Virtual mode reuses a few item objects, so RenderLiveClassItem is called again for
            // each index that scrolls into view.
            classList.SetVirtual();
            classList.itemRenderer = RenderLiveClassItem;
            
            classList.scrollPane.onPullUpRelease.Set(async () => await PullUpRefresh());
            // Built-in wheel scrolling is turned off and replaced by the handler below, which
            // moves one step at a time and can load more.
            classList.scrollPane.mouseWheelEnabled = false;
            
            classList.rootContainer.onMouseWheel.Add(async x =>
            {
                if (Time.time < nextWheelTime)  //缓动滚动未结束不进行滚动
                {
                    return;
                }
                // Blocks further wheel input for the length of the scroll tween.
                nextWheelTime = Time.time  + ScrollPane.TWEEN_TIME_GO;
                var evt = x.inputEvent;
                // Only the sign is used: negative scrolls up, zero or positive scrolls down.
                float delta = evt.mouseWheelDelta / Stage.devicePixelRatio;// 浏览器中的scale会影响wheelDelta吗
                if (delta < 0)
                {
                    classList.scrollPane.ScrollUp(1,true);
                }
                else
                {
                    classList.scrollPane.ScrollDown(1, true);
                }
                // At the bottom, a fully loaded list just updates the footer, otherwise the next
                // page is requested.
                if (classList.scrollPane.isBottomMost)
                {
                    if (LiveClassPageInfo.current >= LiveClassPageInfo.totalCount) //列表数据加载完成
                    {
                        ScrollEnd(); //滚动到底部释放结束状态
                    }
                    else
                    {
                        await PullUpRefresh();
                    }
                }
            });
            classList.scrollPane.onScrollEnd.Set(ScrollEnd); //滚动释放
            footer = classList.scrollPane.footer;
            // Index 2 here is the same footer state as any other value except 3, as
            // SetFooterTipInfo shows.
            SetFooterTipInfo(2, 0); //默认提示样式
            empty = ViewComponent.GetController("empty");

            dtformat = new DateTimeFormatInfo();
            dtformat.ShortDatePattern = "yyyy.MM.dd HH:mm:ss";

            int itemWidth = 130;
            // Estimated right edge of the tab bar with 130-wide items. Example: x 40, 8 tabs, gap
            // 20 gives 40 + 1040 + 140 = 1220.
            float pageListEndPosX = pageList.x + (pageList.numChildren * itemWidth + pageList.columnGap * (pageList.numChildren - 1));
            Vector2 point = new Vector2(pageListEndPosX, 0);
            var posX = GRoot.inst.LocalToRoot(point, GRoot.inst).x;
            if (posX > GRoot.inst.width)
            {
                // Shrinks the gap so the tabs fit inside the root width less 20. With the numbers
                // above and width 1136: (1136 - 20 - 40 - 1040) = 36, and integer division by 8
                // gives a gap of 4.
                pageList.columnGap = (int)(GRoot.inst.width - 20 - pageList.x - pageList.numChildren * itemWidth) /
                                          pageList.numChildren;
            }
        }

        /// <summary>
        /// Footer state after a scroll stops. At the bottom with everything loaded it shows the
        /// finished state (3); when the total is below one page size or zero, that is then
        /// overridden back to the default, so short lists show no end marker. Away from the bottom
        /// it always resets to default.
        /// </summary>
        private void ScrollEnd()
        {
            if (classList.scrollPane.isBottomMost)
            {
                if (LiveClassPageInfo.current >= LiveClassPageInfo.totalCount)
                {  //列表数据加载完成
                    SetFooterTipInfo(3, footer.sourceHeight); //footer提示列表加载完成
                }
                if (LiveClassPageInfo.totalCount < LiveClassPageInfo.pageSize ||
                    LiveClassPageInfo.totalCount == 0)
                {  //列表的一页数据量大于(全部数据量)时使用默认提示样式
                    SetFooterTipInfo(0, 0);
                }
            }
            else
            {
                SetFooterTipInfo(0, 0);
            }
        }
        
        /// <summary>
        /// Only the index affects the footer: 2 and 3 select those states on controller c1, and any
        /// other value, such as the 0 callers use for default, also selects 2. Nothing happens when
        /// the list has no footer.
        /// </summary>
        private void SetFooterTipInfo(int index, int sourceHeight)
        {
            if (footer != null)
            {
                if (index == 2 || index == 3)
                {
                    footer.GetController("c1").selectedIndex = index;
                }
                else
                {
                    footer.GetController("c1").selectedIndex = 2;
                }
            }
        }
        
        /// <summary>
        /// Shows the loading state, then either appends the next page through RefreshClassList or
        /// marks the list as finished. It always returns true.
        /// </summary>
        async UniTask<bool> PullUpRefresh()
        {
            SetFooterTipInfo(2, footer.sourceHeight); //footer提示列表正在加载中
            if (LiveClassPageInfo.current < LiveClassPageInfo.totalCount)
            {
                await RefreshClassList();
                SetFooterTipInfo(0, 0);
            }
            else
            {
                SetFooterTipInfo(3, footer.sourceHeight); //footer提示列表加载完成
            }

            return true;
        }

        /// <summary>
        /// Runs each time the screen is shown. Any async void exceptions are not observed by the
        /// caller.
        /// </summary>
        public override async void OnRegister(params object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister()");
            base.OnRegister(args);

            _manualClicked = false;
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            mProxy.Status = AppStatus.LiveClassList;
            
            // Paired with OnSelectPage, which stamps the real time on a tab tap, and OnRemove,
            // which sets it to 0.
            mProxy.SetLastLiveRequestTime(int.MinValue);
            
            if (!GlobalDefine.UseUniversal)
            {
                _liveEntryWidget = new LiveEntryWidget(ViewComponent.GetChild("liveEntry").asButton, "LiveClassList.Main");
            }

            empty.selectedIndex = 0;
            classList.numItems = 0;
            // Default tab comes from RefreshPage (active lives first, then upcoming ones); a type
            // passed in args[0] overrides it when it is in typeIds, otherwise the default stays.
            pageList.selectedIndex = RefreshPage();
            if (args != null && args.Length > 0)
            {
                var toType = (eLiveType)args[0];
                for (var i = 0; i < typeIds.Length; i++)
                {
                    if (toType == typeIds[i])
                    {
                        pageList.selectedIndex = i;
                        break;
                    }
                }
            }

            // A fresh paging state per visit, so pages loaded on an earlier visit are not
            // continued.
            LiveClassPageInfo = new AppProxy.LiveClassPageInfo(0, 21);

            // Must be removed in OnRemove; otherwise Update would keep polling after the screen is
            // gone.
            AppModule.onUpdate += Update;
            
            homepageProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            liveProxy = Facade.RetrieveProxy("LiveProxy") as LiveProxy;
            liveProxy.model.ClearLivePopupTime();
            // The opened-live check is queued half a second after showing; its status notification
            // later triggers CheckLive.
            await FSTask.Delay(500);
            ViewTaskQueue.Instance.Add(new HomepageLiveTask(this), true);
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove()");
            base.OnRemove();
            
            // Teardown mirrors OnRegister: paging state and rows are cleared, the update hook
            // removed and any pending popup timer cancelled.
            SetFooterTipInfo(0,0);
            LiveClassPageInfo?.Clear();
            currentClassList?.Clear();
            AppModule.onUpdate -= Update;
            
            mProxy.SetLastLiveRequestTime(0);
            FSTimer.Cancel(ref liveTimer);
        }

        /// <summary>
        /// Runs every app frame while registered, letting the proxy refresh class data and the
        /// entry widget update.
        /// </summary>
        void Update()
        {
            mProxy.UpdateLiveClasses();
            _liveEntryWidget?.Update();
        }
        
        private static readonly string[] notificationInterests =
        {
            "EVENT_LIVE_CLASSES_UPDATED",
            "EVENT_VIEWTASK_STATUS_CHANGED"
        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                // Recomputes tab badges; the selection jumps to the tab RefreshPage picks only if
                // the user has not tapped a tab. The list reload then runs without being awaited.
                case "EVENT_LIVE_CLASSES_UPDATED":
                {
                    var currentLivePage = RefreshPage();
                    if (!_manualClicked && pageList.selectedIndex != currentLivePage)
                        pageList.selectedIndex = currentLivePage;
                    RefreshClassList().Forget();
                }
                    break;
                case "EVENT_VIEWTASK_STATUS_CHANGED":
                {
                    var task = notification.Body as ViewRequestTask;
                    // A HomepageLiveTask triggers CheckLive on any status change; a
                    // NormalLessonLevelTask only when it succeeded and was a live request.
                    if (task is HomepageLiveTask)
                    {
                        CheckLive();
                    }
                    else if(task is NormalLessonLevelTask normal)
                    { 
                        if (task.status == RequestTask.Status.Success && normal.isLiveRequest)
                        {
                            CheckLive();
                        }
                    }
                }
                break;
            }

            // Every notification is also forwarded to the entry widget, which exists only when
            // GlobalDefine.UseUniversal is false.
            _liveEntryWidget?.HandleNotification(notification);
        }
        
        /// <summary>
        /// Tab tap handler. It empties the list and paging state, then asks the proxy for class
        /// info; rows are not filled here but by RefreshClassList from the
        /// EVENT_LIVE_CLASSES_UPDATED handler.
        /// </summary>
        async void OnSelectPage()
        {
            SetFooterTipInfo(0, 0);
            LiveClassPageInfo?.Clear();
            currentClassList?.Clear();
            classList.numItems = 0;
            _manualClicked = true;
            mProxy.SetLastLiveRequestTime(Time.realtimeSinceStartup);
            while (true)
            {
                try
                {
                    await mProxy.GetLiveClassInfo();
                    break;
                }
                catch (Exception e)
                {
                    UIModule.CloseModalWait();
                    // Only errors whose message starts with errorCode:-1 offer a retry. A dialog
                    // result of 0 stops; any other result waits 800 ms and loops. Any other error
                    // is logged and stops.
                    if (e.Message.StartsWith("errorCode:-1"))
                    {
                        var ret = await UIModule.MsgBox("网络错误", "网络出小差了\n请检查网络正常后重试", MsgBoxType.Timeout, openUrl:"networkError");
                        if (ret == 0)
                        {
                            break;
                        }
                        
                        UIModule.ShowModalWait();
                        await FSTask.Delay(800);
                    }
                    else
                    {
                        Debug.LogError(e);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the next page for the current tab and appends it to currentClassList, then updates
        /// the list, empty state and footer. Network failures loop through a retry dialog, and it
        /// always returns true.
        /// </summary>
        async UniTask<bool> RefreshClassList()
        {
            while (true)
            {
                try
                {
                    UIModule.ShowModalWait();
                    // The tab is captured before the await. If the user switches tabs meanwhile,
                    // the result is neither added to currentClassList nor rendered.
                    var tempCurrentType = currentType;
                    currentClassList ??= new List<LiveClassInfo>();
                    var liveDatas = await mProxy.RequestLiveClassesByType(tempCurrentType, LiveClassPageInfo);
                    // The tab may have changed during the request; in that case the result is
                    // dropped and nothing is rendered.
                    if (tempCurrentType != currentType)
                    {
                        UIModule.CloseModalWait();
                        return true;
                    }
                    if (liveDatas != null)
                    {
                        // Skips rows whose liveId is already present, so overlapping pages do not
                        // duplicate entries. Example: held ids {5, 6} and response {6, 7} add only
                        // 7.
                        foreach (var oneLive in liveDatas.Where(oneLive => !currentClassList.Any(a => a.liveId == oneLive.liveId)))
                        {
                            currentClassList.Add(oneLive);
                        }
                    }

                    UIModule.CloseModalWait();
                    if(tempCurrentType != currentType)
                        return true;
                    
                    if (currentClassList is { Count: > 0 })
                    {
                        empty.selectedIndex = 0;
                        classList.numItems = currentClassList.Count;
                        // When the server's total is smaller than one page, the default footer is
                        // shown instead of a loading or end marker.
                        if (LiveClassPageInfo.totalCount < LiveClassPageInfo.pageSize)
                        {
                            //listview返回给列表总数据量小于(pageSize)使用默认提示样式
                            SetFooterTipInfo(0, 0);
                        }
                    }
                    else
                    {
                        // Switches the empty-state controller and clears the list when no rows
                        // exist for this tab.
                        empty.selectedIndex = 1;
                        classList.numItems = 0;
                        SetFooterTipInfo(0, 0);
                    }
                    break;
                }
                catch (Exception e)
                {
                    UIModule.CloseModalWait();
                    // Only UnityWebRequestException offers a retry; other errors are logged and
                    // end the loop.
                    if (e is UnityWebRequestException)
                    {
                        var ret = await UIModule.MsgBox("网络错误", "网络出小差了\n请检查网络正常后重试", MsgBoxType.Timeout, openUrl:"networkError");
                        Debug.LogFormat("HttpRequest Retry ? {0}", ret == 1);
                        if (ret == 0)
                        {
                            break;
                        }
                        
                        UIModule.ShowModalWait();
                        await FSTask.Delay(800);
                    }
                    else
                    {
                        Debug.LogError(e);
                        break;
                    }
                    
                    // Reached only on the retry path, just before the loop tries again.
                    SetFooterTipInfo(0, 0);
                }
            }
            return true;
        }
        
        /// <summary>
        /// Sets each tab's badge from proxy data: state 1 for an active live, state 2 with a count
        /// for upcoming ones, state 0 otherwise. It returns the first active tab, else the first
        /// tab with upcoming lives, else 0. Example: tab 0 empty, tab 1 with 3 upcoming, tab 2
        /// active returns 2.
        /// </summary>
        int RefreshPage()
        {
            var firstEntrancePage = -1; //第一个有倒计时的按钮索引
            var firstTitleDoublePage = -1; //第一个有双开的按钮索引
            for (var i = 0; i < typeIds.Length; i++)
            {
                var pageItem = pageList.GetChildAt(i).asCom;
                var state = pageItem.GetController("state");
                var numTitle = pageItem.GetChild("num").asTextField;

                var existActiveLive = mProxy.HasActiveLiveClass(typeIds[i]); //当前页有进行中的课
                var futureLiveCount = mProxy.GetFutureLiveCount(typeIds[i]); //当前页的未来课程数

                if (existActiveLive)
                {
                    //有进行中的课
                    state.selectedIndex = 1;
                    if (firstEntrancePage == -1)
                        firstEntrancePage = i;
                }
                else if (futureLiveCount > 0)
                {
                    //无进行中的课，有未来课程
                    state.selectedIndex = 2;
                    // Counts above 99 display as 99+.
                    numTitle.text = futureLiveCount > 99 ? "99+" : futureLiveCount.ToString();
                    if (firstTitleDoublePage == -1)
                        firstTitleDoublePage = i;
                }
                else
                {
                    //无进行中的课，无未来课程
                    state.selectedIndex = 0;
                }
            }

            if (firstEntrancePage != -1)
                return firstEntrancePage;
            if (firstTitleDoublePage != -1)
                return firstTitleDoublePage;
            return 0;
        }
        
        /// <summary>
        /// Builds the item text from the unlock time and tutor name. Finished lives also get a
        /// duration from stime and etime; if either is empty the duration is 0 and shows as 0
        /// seconds.
        /// </summary>
        string GetLiveClassContent(LiveClassInfo info)
        {
            var dt = TimeUtil.TimeStampMillisecondsToDateTime(info.courseTime);
            var strTime = dt.ToString("yyyy.MM.dd HH:mm:ss");

            var content = "解锁时间：" + strTime + "\n指  导  师：" + info.nickName;
            if (info.status == eLiveStatus.Finish)
            {
                int totalLiveTime = 0;
                if (!string.IsNullOrEmpty(info.stime) && !string.IsNullOrEmpty(info.etime))
                {
                    var stime = Convert.ToDateTime(info.stime, dtformat);
                    var etime = Convert.ToDateTime(info.etime, dtformat);
                    // Example: 3725 seconds is at least 3600, so the hour form shows 1 hour, 2
                    // minutes, 5 seconds.
                    totalLiveTime = (int)(etime - stime).TotalSeconds;
                }
                if (totalLiveTime >= 60 * 60)
                {
                    content += string.Format("\n直播时长：{0}小时{1}分{2}秒", totalLiveTime / 3600, totalLiveTime % 3600 / 60, totalLiveTime % 60);
                }
                else if (totalLiveTime >= 60)
                {
                    content += string.Format("\n直播时长：{0}分{1}秒", totalLiveTime / 60, totalLiveTime % 60);
                }
                else
                {
                    content += string.Format("\n直播时长：{0}秒", totalLiveTime);
                }
            }
            return content;
        }
        
        /// <summary>
        /// Fills one recycled item. The controllers state and buttonMode pick which buttons are
        /// visible, and all button handlers are rebound to this row's info.
        /// </summary>
        void RenderLiveClassItem(int index, GObject item)
        {
            var compt = item.asCom;
            // Indexes outside the list can occur while numItems and currentClassList are out of
            // step; the item is left as it is.
            if (currentClassList == null || index < 0 || index >= currentClassList.Count)
                return;
            var info = currentClassList[index];
            var state = compt.GetController("state");
            var buttonMode = compt.GetController("buttonMode");
            var txtTitle = compt.GetChild("title").asTextField;
            var txtContent = compt.GetChild("content").asTextField;

            txtTitle.text = info.liveName;
            if (info.status == eLiveStatus.Waiting)
            {
                state.selectedIndex = 2;
                buttonMode.selectedIndex =
                    info.courseInfo != null && info.courseInfo.IsValid()
                        ? 2
                        : 0; //是否有关联课程
            }
            else if (info.status == eLiveStatus.Living)
            {
                state.selectedIndex = 1;
                buttonMode.selectedIndex = 1;
            }
            else
            {
                state.selectedIndex = 0;
                // Finished or other non-live rows: with a valid course, 2 without a recording and
                // 4 with one; without a course, 0 or 3.
                buttonMode.selectedIndex =
                    info.courseInfo != null && info.courseInfo.IsValid()
                        ? (string.IsNullOrEmpty(info.recordUrl) ? 2 : 4)
                        : (string.IsNullOrEmpty(info.recordUrl) ? 0 : 3); //是否有回放
            }

            // Small-class lives above mode 1 are recomputed. A .json recording gives 4 or 3; any
            // other recording gives 2 or 0. The higher value needs valid course and package and a
            // type other than XiaoZao. Example: a .json recording with valid course and package,
            // type XiaoZao, gives 3.
            if (info.isSmallClassLive)
            {
                if (buttonMode.selectedIndex > 1)
                {
                    if (!string.IsNullOrEmpty(info.recordUrl) && info.recordUrl.EndsWith(".json")) //消息测试方案添加课程
                    {
                        buttonMode.selectedIndex =
                            info.courseInfo != null && info.courseInfo.IsValid() && info.coursePackage != null && info.coursePackage.IsValid() && info.btype != eLiveType.XiaoZao
                                ? 4
                                : 3;
                            //小早作业轻问答直播不能回放
                    }
                    else//回放文件
                    {
                        buttonMode.selectedIndex =
                            info.courseInfo != null && info.courseInfo.IsValid() && info.coursePackage != null && info.coursePackage.IsValid() && info.btype != eLiveType.XiaoZao
                                ? 2
                                : 0; //试听课显示回放
                    }
                }
            }
            
            txtContent.text = GetLiveClassContent(info);
            
            var btnEnterLive = compt.GetChild("btnEnterLive").asButton;
            // Set replaces any earlier handler on the recycled button, so each button calls only
            // for the row now shown.
            btnEnterLive.onClick.Set(()=>EnterLiveClass(info));
            var btnGoToClass = compt.GetChild("btnGoToClass").asButton;
            btnGoToClass.onClick.Set(()=>GotoCourse(info));
            
            var btnGoToClass2 = compt.GetChild("btnGoToClass2").asButton;
            btnGoToClass2.onClick.Set(()=>GotoCourse(info));
            
            var btnReplay = compt.GetChild("btnReplay").asButton;
            btnReplay.onClick.Set(()=>ReplayLiveClass(info));
            
            var btnReplay2 = compt.GetChild("btnReplay2").asButton;
            btnReplay2.onClick.Set(()=>ReplayLiveClass(info));
        }
        
        /// <summary>
        /// True when the computed mode is 2 or 4, the modes that show a go-to-class button.
        /// </summary>
        public static bool HasGoLearn(LiveClassInfo info)
        {
            var itemIndex = CalculateLiveClassItemSelectIndex(info);
            return itemIndex == 2 || itemIndex == 4;
        }

        /// <summary>
        /// Same mode rules as the finished branch of RenderLiveClassItem, applied regardless of
        /// status. A change to one should be matched in the other, or HasGoLearn will disagree with
        /// what is shown.
        /// </summary>
        private static int CalculateLiveClassItemSelectIndex(LiveClassInfo info)
        {
            int itemIndex = 0;
            itemIndex = info.courseInfo != null && info.courseInfo.IsValid()
                ? (string.IsNullOrEmpty(info.recordUrl) ? 2 : 4)
                : (string.IsNullOrEmpty(info.recordUrl) ? 0 : 3); //是否有回放
            if (info.isSmallClassLive)
            {
                if (itemIndex > 1)
                {
                    if (!string.IsNullOrEmpty(info.recordUrl) && info.recordUrl.EndsWith(".json")) //消息测试方案添加课程
                    {
                        itemIndex =
                            info.courseInfo != null && info.courseInfo.IsValid() && info.coursePackage != null && info.coursePackage.IsValid() && info.btype != eLiveType.XiaoZao
                                ? 4
                                : 3;
                            //小早作业轻问答直播不能回放
                    }
                    else//回放文件
                    {
                        itemIndex =
                            info.courseInfo != null && info.courseInfo.IsValid() && info.coursePackage != null && info.coursePackage.IsValid() && info.btype != eLiveType.XiaoZao
                                ? 2
                                : 0; //试听课显示回放
                    }
                }
            }

            return itemIndex;
        }

        /// <summary>
        /// Sets EnterLiveMode to 1 on the shared AppProxy and opens the prepare room for Morton or
        /// pre-small-class lives, the live room otherwise.
        /// </summary>
        void EnterLiveClass(LiveClassInfo info)
        {
            HotLog.LogTrack(MediatorName, "click btnEnterLive");
            (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).EnterLiveMode = 1;
            if (info.isMortonLive || info.isPreSmallClassLive)
                Facade.NavigateView("LiveRoomPrepare.Main", info);
            else
                Facade.NavigateView("LiveRoom.Main", info);
        }

        void ReplayLiveClass(LiveClassInfo info)
        {
            HotLog.LogTrack(MediatorName, "click btnReplay");
            // Marks the same info object held in currentClassList as a recording before
            // navigating.
            info.IsRecord = true;
            (VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy).EnterLiveMode = 1;
            if (info.isMortonLive || info.isPreSmallClassLive)
            {
                Facade.NavigateView("LiveRoomPrepare.Main", info);
            }
            else
            {
                Facade.NavigateView("PopupLiveReplay.Morton", info);
            }
        }

        /// <summary>
        /// Hands the row to whatever handles CMD_ENTER_LIVE_RELATED_UNIT to open the related unit.
        /// </summary>
        void GotoCourse(LiveClassInfo info)
        {
            HotLog.LogTrack(MediatorName, "click btnGoToClass");
            Facade.SendNotification("CMD_ENTER_LIVE_RELATED_UNIT", info);
        }
        #region 弹出直播课回放
        HomepageProxy homepageProxy;
        LiveProxy liveProxy;
        private FSTimer liveTimer;
        /// <summary>
        /// Shows the opened-live popup when allowed and schedules the next check. Returning early
        /// because the review list already holds one of the lives leaves no timer running.
        /// </summary>
        async void CheckLive()
        {
            // Cancelling first ensures at most one pending recheck timer.
            FSTimer.Cancel(ref liveTimer);
            if (liveProxy.model.CanPoupLiveList())
            {
                //检测是否存在进行中的直播课
                if (homepageProxy.ExistOpenedLive())
                {
                    var openedLiveInfos = homepageProxy.GetOpenedLiveInfos();
                    var canPopupLives = liveProxy.GetCourseLiveInfos(openedLiveInfos);
                    //检测是否存在未回放的已完成直播课
                    if (canPopupLives.Length > 0)
                    {
                        var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                        var normalUnitModels = lessonProxy.model.Get<NormalLessonLevelsModel>();
    
                        //如果待复习任务列表中也包含这些直播课，则这个课程的直播回放暂时不再重复弹出
                        foreach (var okLive in canPopupLives)
                        {
                            if(lessonProxy.IsLiveCoursesUnitDataExist(okLive.courses))
                                return;
                        }
                    }

                    // The popup is locked before showing and the time is recorded after it closes;
                    // the next check waits 180 seconds when no lives can pop up, 30 otherwise,
                    // multiplied by 1000 for the timer.
                    liveProxy.model.LockLivePopup();
                    await Facade.ShowWindowAsync("PopupOpenedLiveView.Universal", new object[] {openedLiveInfos, "livepage" });
                    liveProxy.model.RecordLivePopupTime();
                    LiveProxyModel.LivePopupInterval = canPopupLives.Length == 0 ? 180 : 30;
                    //开启下次弹出连续利应用计时开始时间检测
                    
                    liveTimer = FSTimer.CreateEx(LiveProxyModel.LivePopupInterval * 1000, item =>
                    {
                        // Clears the field only when it still refers to this timer; cancelled
                        // timers do nothing, and index 3 on the homepage model skips the recheck.
                        if (ReferenceEquals(item, liveTimer)) liveTimer = null;
                        if (item.canceled) return;
                        if (homepageProxy.model.activateIndex == 3) //已处于直播课界面
                        {
                            return;
                        }

                        CheckLive();
                    });
                }
            }
        }
        #endregion
    }
}
