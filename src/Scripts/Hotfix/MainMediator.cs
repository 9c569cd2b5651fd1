/*
 * Runs the home screen. OnCreate looks up the FairyGUI widgets and attaches click and hover
 * handlers, which send analytics events, load course data and navigate to other views. Each
 * OnRegister resets the lobby state, fills in the user header, loads the Spine animations and
 * starts a chain of async requests. Results come back as PureMVC notifications; HandleNotification
 * uses them to update red dots, counts and the year-course controller, and keeps the profile that
 * later clicks read. Per-user flags live in PlayerPrefs under "{userId}_{key}" names. OnRegister
 * depends on the widgets OnCreate fills in, and OnRemove undoes its subscriptions.
 */
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;
using UnityEngine;
using Newtonsoft.Json;
using LitJson;
using SensorsAnalytics;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using VeryFS.Framework.Utility;
using Scripts.Hotfix.Proxies;
using VeryFS.Utilities.Async;
using Scripts.Application;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Binds the mediator to the "Main.Main" view. The same name is checked in HandleNotification
    /// to decide whether Escape may offer to exit.
    /// </summary>
    [View("Main.Main")]
    public class MainMediator : VeryMediator
    {
        /// <summary>
        /// Suffix of the PlayerPrefs key that caches whether the user has a year course. For user
        /// 42 the full key is "42_IsYearCourse", holding 1 or 0.
        /// </summary>
        private const string IsYearCourseKey = "IsYearCourse";
        /// <summary>
        /// Suffix of the PlayerPrefs key holding the last homework-button click, stored as a string
        /// of Unix seconds.
        /// </summary>
        private const string ClickWorksKey = "ClickWorks";

        /// <summary>
        /// Keys looked up in the VIP entrance dictionary. Either entry being enterable marks the
        /// user as a year-course user.
        /// </summary>
        private const int CreateSpaceModelID = 1;
        private const int ExtensionModelID = 2;

        /// <summary>
        /// Retrieved in OnRegister, not OnCreate. Handlers that read it must therefore only fire
        /// after registration.
        /// </summary>
        protected AppProxy mProxy;
        /// <summary>
        /// Latest profile from EVT_PROFILE_DATA_MSG. It stays null until the first one arrives, so
        /// every reader falls back to zero counts or a null remind type.
        /// </summary>
        private ProfileData _profile = null;
        /// <summary>
        /// User whose red dots were last reset. Starting at 0 means the first registration with a
        /// nonzero user id always resets them.
        /// </summary>
        private long _lastUserId = 0;

        private GLoader bgLoader;
        private GLabel mHeadIcon;
        private GTextField mNickName;
        private GButton _btnClassCenter;
        private GButton _btnExtension;
        private GButton _btnCreativeSpace;
        private GButton _btnMyHomework;
        private GButton _btnConsolidate;
        private GButton _btnFreeCreation;
        private GButton _btnLive;
        private GImage _materialGuide;
        private GTextField _totalCoin;

        /// <summary>
        /// Hover effects on the five entry buttons. They are created in InitViewAnimation and
        /// disposed and nulled in DestroySpine.
        /// </summary>
        private UISpineLoader _spineExtension;
        private UISpineLoader _spineCreativeSpace;
        private UISpineLoader _spineMyHomework;
        private UISpineLoader _spineConsolidate;
        private UISpineLoader _spineFreeCreation;

        private LiveEntryWidget _liveEntryWidget;
        private Controller _yearCourseCtl;

        /// <summary>
        /// Role animation and start-button animation. The skeleton fields are filled asynchronously
        /// by the LoadSpine callbacks and stay null until then, which is why every use goes through
        /// "?.".
        /// </summary>
        private UISpineLoader Role_spine;
        private UISpineLoader Start_spine;
        private Spine.Unity.SkeletonAnimation Role_skeletonAni;
        private Spine.Unity.SkeletonAnimation Start_skeletonAni;
        private GLoader3D roleAniLoader;
        private GLoader3D startButtonLoader;

        /// <summary>
        /// Notifications this mediator handles itself. ListNotificationInterests merges them with
        /// the live-entry widget's own list.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "ESCAPEKEYDOWN",
            "EVENT_LIVE_CLASSES_UPDATED",
            "EVT_VIP_ENTRY_DATA_MSG",
            "EVT_PROFILE_DATA_MSG",
            "EVT_RED_DOT_SEARCH_MSG",
        };

        public override string MediatorName
        {
            get
            {
                return "MainMediator";
            }
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate()");
            // The background URL is set once at creation. OnRemove may dispose this loader on
            // low-memory devices.
            bgLoader = ViewComponent.GetChild("bgLoader").asLoader;
            bgLoader.url = AppModule.GetMainBackgroundUrl();
            _yearCourseCtl = ViewComponent.GetController("yearCourse");

            //=== Begin: 用户信息
            var userProfileCom = ViewComponent.GetChildByPath("userProfile.headIcon").asCom;
            // Clicking the avatar area sends an analytics event and opens the user profile view.
            userProfileCom.onClick.Add(() =>
                {
                    HotLog.LogTrack(MediatorName, "click btnHead");
                    SensorsDataAPI.Track("u3d_homePage_userCenter_click", mProxy.BuildCommonTrackProperties());
                    Facade.NavigateView("UserProfile.Main");
                });

            var user = ViewComponent.GetChildByPath("userProfile").asCom;
            mHeadIcon = user.GetChild("headIcon").asLabel;
            _totalCoin = user.GetChild("coin").asTextField;
            var _coinBG = user.GetChild("coin_bg");
            // The coin background is made nearly transparent but stays clickable; it opens the
            // coin detail popup.
            _coinBG.alpha = 0.1f;
            (_coinBG.asGraph).onClick.Add(() =>
            {
                Facade.ShowWindowAsync("PopupCoinDetail.Main");
            });

            //=== End: 用户信息

            _btnClassCenter = ViewComponent.GetChild("btn_study").asButton;
            _btnExtension = ViewComponent.GetChild("btn_extension").asButton;
            _btnCreativeSpace = ViewComponent.GetChild("btn_creativeSpace").asButton;
            _btnFreeCreation = ViewComponent.GetChild("btn_free_creation").asButton;
            _btnMyHomework = ViewComponent.GetChild("btn_myhomework").asButton;
            _btnConsolidate = ViewComponent.GetChild("btn_daigonggu").asButton;
            _materialGuide = ViewComponent.GetChild("material_guide").asImage;

            var nickName = ViewComponent.GetChildByPath("userProfile.nickName");
            // The nickname field is optional in the view. mNickName stays null when the path is
            // missing, and OnRegister checks for that.
            if (nickName != null) mNickName = nickName.asTextField;

            _btnClassCenter.onClick.Add(async () =>
                {
                    HotLog.LogTrack(MediatorName, "click btnClassCenter");

                    var trackProps = mProxy.BuildCommonTrackProperties();
                    SensorsDataAPI.Track("u3d_homePage_major_click", trackProps);

                    Start_skeletonAni?.AnimationState.ClearTrack(0);
                    // Plays the start button's one-shot "click" animation on track 0. Clearing the
                    // track first stops the looping hover or normal animation from continuing
                    // underneath.
                    Start_skeletonAni?.AnimationState.SetAnimation(0, "click", false);

                    //获取大课数据
                    HttpRequest.Instance.showModalWaitTimeMs = 10000;
                    UIModule.ShowModalWait();
                    await mProxy.InitCourseData();
                    UIModule.CloseModalWait();
                    HttpRequest.Instance.showModalWaitTimeMs = 300;

                    // If the course request was canceled, the home-page show event is sent with
                    // elevel "error" and the user stays on this screen.
                    if (WebAPI.Instance.IsRequestCanceled)
                    {
                        // 网络请求出错后, 无法跳转到首页
                        trackProps["elevel"] = "error";
                        SensorsDataAPI.Track("u3d_homePage_show", trackProps);
                        return;
                    }
                    var courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
                    if (courseProxy != null)
                    {
                        // Passes the app proxy to the learning proxy before navigating. The class
                        // center then works with the same app state.
                        courseProxy.LearningProxy.AppProxyHandle = mProxy;
                    }
                    Facade.NavigateView("ClassCenter2.Main");
                });

            _btnMyHomework.onClick.Add(async () =>
                {
                    HotLog.LogTrack(MediatorName, "click btnMyHomework");
                    HttpRequest.Instance.showModalWaitTimeMs = 10000;
                    UIModule.ShowModalWait();
                    await mProxy.InitCourseData();
                    UIModule.CloseModalWait();
                    HttpRequest.Instance.showModalWaitTimeMs = 300;
                    // Unlike the class-center click, a canceled request here returns silently
                    // without sending an event.
                    if (WebAPI.Instance.IsRequestCanceled) return;
                    var courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
                    if (courseProxy != null)
                    {
                        courseProxy.LearningProxy.AppProxyHandle = mProxy;
                    }
                    // The red-dot state is read before SaveClickWorksTime clears it. The analytics
                    // event therefore records whether a dot was showing at click time.
                    var homeworkRedpoint = _btnMyHomework.GetChild("body").asCom.GetController("redpoint");
                    mProxy.TrackSensorsEvent("u3d_homePage_hwSys_click", new JsonData
                    {
                        ["homeworkCnt"] = _profile != null ? _profile.scratchMortonHomeworkCount + _profile.hardwareHomeworkCount : 0,
                        ["redPointType"] = homeworkRedpoint.selectedPage == "true" ? "dot" : "none",
                    });
                    Facade.NavigateView("PopupMyWorks.Main");
                    // Records the click time, which turns off the homework red dot until newer
                    // homework arrives (see HandleReddotSearchMsg).
                    SaveClickWorksTime();
                });
            GButton btnSetting = ViewComponent.GetChild("btn_setting").asButton;
            // Set replaces any listeners already on the button rather than adding to them, so the
            // settings click has exactly one handler.
            btnSetting.onClick.Set(() =>
                {
                    HotLog.LogTrack(MediatorName, "click btnSetting");
                    var properties = mProxy.BuildCommonTrackProperties();
                    properties["page"] = "homepage";
                    SensorsDataAPI.Track("u3d_settings_click", properties);
                    UIUtil.ShowSettingPanel();
                });


            GButton btnTypewriting = ViewComponent.GetChild("btn_typewriting").asButton;
            btnTypewriting.visible = true;
            btnTypewriting.onClick.Set(() =>
                {
                    HotLog.LogTrack(MediatorName, "click btnTypeWriting");
                    var properties = mProxy.BuildCommonTrackProperties();
                    properties["page"] = "homepage";
                    SensorsDataAPI.Track("coding_homepage_typing_click", properties);
                    VeryFacade.Instance.ShowWindowAsync("PopupTypewritingWebView.Common");
                });

            _btnLive = ViewComponent.GetChild("btn_live").asButton;

            _btnCreativeSpace.onClick.Add(OnCreativeSpaceClick);
            _btnExtension.onClick.Add(OnExtensionClick);
            // Sends the paid-character guide event only while the material guide (shown by
            // OnCoinChange) is visible.
            _btnFreeCreation.onClick.Add(() =>
                {
                    HotLog.LogTrack(MediatorName, "click btnFreeCreation");
                    Facade.NavigateView("FreeCreation.Main");
                    mProxy.TrackSensorsEvent("u3d_homePage_creatSys_click", null);

                    if (_materialGuide.visible)
                    {
                        var properties = mProxy.BuildCommonTrackProperties();
                        SensorsDataAPI.Track("paidcharacter_guide_click", properties);
                    }
                });
            // Refers to the same "btn_daigonggu" child as _btnConsolidate. This click handler is
            // therefore the consolidate button's behavior.
            GButton btnMistake = ViewComponent.GetChild("btn_daigonggu").asButton;
            btnMistake.onClick.Add(async () =>
                {
                    HotLog.LogTrack(MediatorName, "click btnMistake");
                    // The red-dot type reported is "dot" whenever the profile lists at least one
                    // mistake. With no profile, 0 mistakes gives "none".
                    int mistakeCount = _profile != null ? _profile.mortonMistakesBookCount : 0;
                    mProxy.TrackSensorsEvent("u3d_homePage_errBook_click", new JsonData
                        {
                            ["questionCnt"] = mistakeCount,
                            ["redPointType"] = mistakeCount > 0 ? "dot" : "none",
                            ["content_type"] = "非试卷"
                        });
                    UIModule.ShowModalWait();
                    var examInfoList = await mProxy.GetUserSubjectsExam();
                    bool isEmptyMistake = true;

                    // isEmptyMistake stays true for a null or empty exam list. For example, two
                    // exams make it false, and the Mistake view receives false.
                    if (examInfoList != null && examInfoList.Count != 0)
                    {
                        isEmptyMistake = false;
                    }


                    UIModule.CloseModalWait();
                    Facade.NavigateView("Mistake.Morton", isEmptyMistake);
                });

            // Hovering the class-center button loops the "hovel" animation on the start button;
            // leaving it returns to looping "normal". Set keeps just one handler for each.
            _btnClassCenter.onRollOver.Set(() =>
                {
                    Start_skeletonAni?.AnimationState.ClearTrack(0);
                    Start_skeletonAni?.AnimationState?.SetAnimation(0, "hovel", true);
                });

            _btnClassCenter.onRollOut.Set(() =>
                {
                    Start_skeletonAni?.AnimationState.ClearTrack(0);
                    Start_skeletonAni?.AnimationState?.SetAnimation(0, "normal", true);
                });

            roleAniLoader = ViewComponent.GetChild("roleAni").asLoader3D;
            startButtonLoader = ViewComponent.GetChild("startAni").asLoader3D;
        }

        /// <summary>
        /// Runs every time the home view is shown, so its setup and subscriptions must be balanced
        /// by OnRemove.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            if (GlobalDefine.UseUniversal)
            {
                Facade.NavigateView("HomepageView.Universal");
            }

            _materialGuide.visible = false;
            HotLog.LogTrack(MediatorName, "OnRegister()");
            Debug.LogFormat("资源版本{0}", AppModule.GetVersionString());

            //防止客户端从锁定状态为no时打开
            if (!SystemUtil.IsValidLaunch())
            {
                await FSTask.Delay(100);
                await UIUtil.MsgBox("MsgBoxStyle1.Common", "安装错误", "MAC用户请拖入应用程序安装后使用", "关闭", "");
                UnityEngine.Application.Quit();
                return;
            }

            // Spine loading happens before mProxy is retrieved. It uses only widgets found in
            // OnCreate.
            InitViewAnimation();

            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            mProxy.Status = AppStatus.Lobby;

            // Red dots are reset on the first visit (when _lastUserId is 0) and after an account
            // switch. Returning to home as the same user keeps the dots as they were.
            if (mProxy.UserId != _lastUserId)
            {
                //第一次进入主页或者切换账号后需要初始化红点选项
                _lastUserId = mProxy.UserId;
                InitRedPoints();
            }


            //首页退出课程时,加狠重置课程数据
            mProxy.CourseData = new CourseData();

            //头像
            if (!string.IsNullOrEmpty(mProxy.UserInfo.childAvatar))
            {
                mHeadIcon.icon = mProxy.UserInfo.childAvatar;
            }
            else
            {
                mHeadIcon.icon = mProxy.DefaultHeadIcon;
            }

            //有昵称展示昵称，没有则展示 "小创客"
            if (mNickName != null)
            {
                string nickNameStr = mProxy.UserInfo.childNickname;
                mNickName.text = string.IsNullOrEmpty(nickNameStr) ? "小创客" : nickNameStr;
            }

            SensorsDataAPI.Track("u3d_homePage_show", mProxy.BuildCommonTrackProperties());
            // The show event goes to two trackers: the analytics SDK and the WebAPI U3D tracker
            // with the common page id.
            WebAPI.Instance.TrackU3D(mProxy.BuildTrackU3DData("u3d_homePage_show", mProxy.GetTrackU3DDeviceInfo(), (int)EPage.Page_Common));

            //直播间入口动效
            AppModule.onUpdate += Update;
            _liveEntryWidget = new LiveEntryWidget(_btnLive, "Main.Main");

            // Shows the cached year-course flag straight away, with default 0 meaning "false".
            // HandleVIPEntryDataMsg later overwrites it with server data. selectedIndex is reset
            // to 0 before the page is chosen by name.
            int isYearCourse = PlayerPrefs.GetInt(string.Format("{0}_{1}", mProxy.UserId, IsYearCourseKey), 0);
            _yearCourseCtl.selectedIndex = 0;
            _yearCourseCtl.SetSelectedPage(isYearCourse == 0 ? "false" : "true");

            //集成入口数据接口
            GetEntranceInfoAsync();
            Entry.DoCheckDeviceInfo();
            // Shows the cached global coin total at once, then asks the server for a fresh total.
            // Subscribing afterwards means later changes run through OnCoinChange.
            OnCoinChange(IDEGUI.Data.DataUser.GlobalTotalCoin);
            WebAPI.Instance.GetTotalCoin(mProxy.UserId);

            UpdateProduts();

            IDEGUI.Data.DataUser.onCoinChange += OnCoinChange;

            //魔豆班直接跳入大课界面
            if (mProxy.LocationUnit != null)
            {
                Facade.NavigateView("ClassCenter2.Main");
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in OnRegister and releases every Spine loader and the
        /// live-entry widget.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove()");
            IDEGUI.Data.DataUser.onCoinChange -= OnCoinChange;
            AppModule.onUpdate -= Update;

            DestroySpine();

            _liveEntryWidget?.Dispose();

            //低内存数据释放
            if (DeviceInfo.LowMemoryDevice)
            {
                bgLoader?.Dispose();
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Called every frame while registered. It drives live-class polling and the live-entry
        /// widget's animation, but only when the universal homepage is off.
        /// </summary>
        private void Update()
        {
            if (!GlobalDefine.UseUniversal)
            {
                mProxy.UpdateLiveClasses();
                _liveEntryWidget?.Update();
            }
        }

        /// <summary>
        /// Builds a fresh array on each call from the mediator's own interests plus the widget's.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            var interests = new List<string>();
            interests.AddRange(notificationInterests);
            interests.AddRange(LiveEntryWidget.notificationInterests);
            return interests.ToArray();
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                case "ESCAPEKEYDOWN":
                    // Escape only offers to exit when the home view is current. When
                    // UIUtil.IgionEvent returns true, the key does nothing.
                    if (NavigateUICommand.CurrentViewName == "Main.Main")
                    {
                        var canExit = !UIUtil.IgionEvent();
                        if (canExit) VeryFS.Framework.Runtime.Utils.ShowExitApp();
                    }
                    break;
                case "EVENT_LIVE_CLASSES_UPDATED":
                    _liveEntryWidget?.CheckState();
                    break;
                case "EVT_VIP_ENTRY_DATA_MSG":
                    // Casting with "as" yields null if the body has another type. The handler then
                    // receives null.
                    HandleVIPEntryDataMsg(notification.Body as Dictionary<int, VIPEntryItem>);
                    break;

                case "EVT_PROFILE_DATA_MSG":
                    HandleProfileDataMsg(notification.Body as ProfileData);
                    break;

                case "EVT_RED_DOT_SEARCH_MSG":
                    HandleReddotSearchMsg(notification.Body as HomeworkReddot);
                    break;
            }

            // Every notification is also forwarded to the live-entry widget, including ones
            // already handled in the switch above.
            _liveEntryWidget?.HandleNotification(notification);
        }

        private void UpdateProduts()
        {
            // Shelf info is requested only for white-listed users, the same condition that gates
            // the material guide in OnCoinChange.
            if (!mProxy.IsInWhiteList) return;

            WebAPI.Instance.UpdateShelfInfo(mProxy.UserId);
        }

        /// <summary>
        /// Updates the coin label. It can also turn on the paid-material guide once per
        /// registration, because OnRegister hides it and this method only acts while it is hidden.
        /// </summary>
        private void OnCoinChange(int coinNum)
        {
            if (mProxy.IsInWhiteList && !_materialGuide.visible)
            {
                var mgr = ScratchIDEProxy.DataManagerInstance();
                string materialId = mgr.IDEData.GuideMaterialId;
                var product = mgr.Materials.GetProductByMaterialId(materialId);
                // The guide needs all of these: the guide material's product exists, it is not
                // owned, and the class-A guide step is not complete.
                if (product != null && !product.isHad && !ScratchIDEProxy.DataManagerInstance().IDEData.IsStepCompleted(IDEGUI.Data.DataIDE.IDEGuideStep.Step_ClassA))
                {
                    // Compares the price with the global total, not with coinNum. For example, a
                    // price of 50 with a global total of 60 shows the guide and sends its show
                    // event.
                    if (product.price <= IDEGUI.Data.DataUser.GlobalTotalCoin)
                    {
                        _materialGuide.visible = true;

                        var properties = mProxy.BuildCommonTrackProperties();
                        SensorsDataAPI.Track("paidcharacter_guide_show", properties);
                    }
                }
            }

            _totalCoin.text = coinNum.ToString();
        }

        private void LoadSpine()
        {
            // Clears every Spine loader first, including the five button effects.
            // InitViewAnimation must therefore call this before loading those effects, or they
            // would be destroyed.
            DestroySpine();

            // The callback receives the loaded object, or null. It starts the role's looping
            // "animation" on track 0.
            Role_spine = UISpineLoader.LoadSpine(roleAniLoader, "prefab/Role.prefab", 1f, (spine) =>
            {
                Role_skeletonAni = spine?.GetComponent<Spine.Unity.SkeletonAnimation>();
                Role_skeletonAni?.AnimationState.ClearTrack(0);
                Role_skeletonAni?.AnimationState.SetAnimation(0, "animation", true);
            }, true, false);

            Start_spine = UISpineLoader.LoadSpine(startButtonLoader, "prefab/StartButton.prefab", 1f, (spine) =>
            {
                Start_skeletonAni = spine?.GetComponent<Spine.Unity.SkeletonAnimation>();
                Start_skeletonAni?.AnimationState.ClearTrack(0);
                Start_skeletonAni?.AnimationState.SetAnimation(0, "normal", true);
            }, true, false);

            // These lines act only if Start_skeletonAni is already set at this point. Otherwise
            // the load callback sets the same looping "normal" animation when it runs.
            Start_skeletonAni?.AnimationState.ClearTrack(0);
            Start_skeletonAni?.AnimationState.SetAnimation(0, "normal", true);
        }

        /// <summary>
        /// Disposing and nulling every loader lets this be called repeatedly, as LoadSpine and
        /// OnRemove both do.
        /// </summary>
        private void DestroySpine()
        {
            Role_spine?.Dispose();
            Start_spine?.Dispose();

            _spineExtension?.Dispose();
            _spineCreativeSpace?.Dispose();
            _spineMyHomework?.Dispose();
            _spineConsolidate?.Dispose();
            _spineFreeCreation?.Dispose();

            Role_spine = null;
            Start_spine = null;

            _spineExtension = null;
            _spineCreativeSpace = null;
            _spineMyHomework = null;
            _spineConsolidate = null;
            _spineFreeCreation = null;
        }

        /// <summary>
        /// Runs four requests in sequence: VIP entrances, the soft-Python filter check, profile
        /// data and red-dot search. The filter result decides the hardware content-type filters
        /// passed to the last two.
        /// </summary>
        private async void GetEntranceInfoAsync()
        {
            string subjectIds = "";
            int[] subjectIdArr = new int[SubjectsDefine.Subjects.Count];
            var ccidList = new List<int>();
            int index = 0;
            foreach (var subject in SubjectsDefine.Subjects)
            {
                // Builds a comma list of subject ids. For ids 3 and 7 it becomes "3,7,", and
                // TrimEnd turns that into "3,7".
                subjectIds += subject.id + ",";
                subjectIdArr[index++] = subject.id;
                foreach (int ccid in subject.ccids)
                {
                    if (!ccidList.Contains(ccid)) ccidList.Add(ccid);
                }
            }
            subjectIds = subjectIds.TrimEnd(',');


            await mProxy.GetVIPEntranceData(mProxy.UserId, subjectIds);

            //查询积木拼高阶稿件红点,过滤期末阅读+机器人
            Dictionary<int, string> subjectCCMap = new Dictionary<int, string>();
            foreach (var subject in SubjectsDefine.Subjects)
            {
                // Maps each subject id to its ccids joined by commas. For example, ccids 10 and 11
                // give "10,11".
                subjectCCMap.Add(subject.id, string.Join(',', subject.ccids));
            }

            //查适错题本中三种课程的红点（朗读,创思,高阶类型）
            Dictionary<int, string> mistakeCCMap = new Dictionary<int, string>();
            foreach (var subject in SubjectsDefine.Subjects)
            {
                // The mistake map gets the same ccid list with the Morton filter value appended as
                // one more comma-separated entry.
                mistakeCCMap.Add(subject.id, string.Join(',', subject.ccids) + string.Format(",{0}", (int)SubjFilterDefine.Morton));
            }

            //硬件进阶筛选条件
            Dictionary<int, string> subjectUnitContentTypesMap = new Dictionary<int, string>()
            {
                {19, "HARDWARE_PROJECT"}, // 硬件
            };
            Dictionary<int, string> mistakeUnitContentTypesMap = new Dictionary<int, string>()
            {
                {19, "HARDWARE_PROJECT"}, // 硬件
            };
            // When the filter is off, both content-type maps are replaced with null, so no
            // hardware restriction is sent.
            bool filter = await mProxy.IsFilterSoftPython();
            if (!filter)
            {
                subjectUnitContentTypesMap = null;
                mistakeUnitContentTypesMap = null;
            }

            // Sends the subject list with ",1" appended. For "3,7" the argument becomes "3,7,1".
            await mProxy.GetProfileData(mProxy.UserId, subjectIds, subjectCCMap, mistakeCCMap, subjectIds + ",1", subjectUnitContentTypesMap, mistakeUnitContentTypesMap);

            //查询课程红点
            List<SubjectRequest> subjectsRequests = new List<SubjectRequest>();

            foreach (var subject in SubjectsDefine.Subjects)
            {
                subjectsRequests.Add(new SubjectRequest(subject.id, subject.ccids,
                    subject.id == (int)SubjFilterDefine.Hardware & filter ? new string[] { "HARDWARE_PROJECT" } : null));
            }
            await mProxy.GetRedDotSearchData(mProxy.UserId, subjectsRequests.ToArray());
        }

        private void OnExtensionClick()
        {
            HotLog.LogTrack(MediatorName, "click btnExtension");
            var properties = mProxy.BuildCommonTrackProperties(false);
            // The remind type comes from the last profile; it is null if no profile has arrived or
            // the entrance is absent.
            properties["redPointType"] = this._profile?.extendedLessonEntrance?.remindType;
            SensorsDataAPI.Track("u3d_homePage_extraLesson_click", properties);
            Facade.NavigateView("ExtensionClass.Main");
        }

        private void OnCreativeSpaceClick()
        {
            HotLog.LogTrack(MediatorName, "click btnCreativeSpace");

            var properties = mProxy.BuildCommonTrackProperties(false);
            properties["redPointType"] = this._profile?.activityLessonEntrance?.remindType;
            SensorsDataAPI.Track("u3d_homePage_creativespace_click", properties);
            Facade.NavigateView("CreativeSpace.Main");
        }

        private void InitViewAnimation()
        {
            // Must run before the button effects load, because LoadSpine calls DestroySpine, which
            // would dispose them.
            LoadSpine();

            //加载 spine low模型
            _spineExtension = UISpineLoader.LoadSpine(_btnExtension.GetChildByPath("body.spine").asLoader3D, "prefab/eff_extension.prefab", 1f, null, false, false);
            _spineCreativeSpace = UISpineLoader.LoadSpine(_btnCreativeSpace.GetChildByPath("body.spine").asLoader3D, "prefab/eff_creative_space.prefab", 1f, null, false, false);
            _spineMyHomework = UISpineLoader.LoadSpine(_btnMyHomework.GetChildByPath("body.spine").asLoader3D, "prefab/eff_my_homework.prefab", 1f, null, false, false);
            _spineConsolidate = UISpineLoader.LoadSpine(_btnConsolidate.GetChildByPath("body.spine").asLoader3D, "prefab/eff_consolidate.prefab", 1f, null, false, false);
            _spineFreeCreation = UISpineLoader.LoadSpine(_btnFreeCreation.GetChildByPath("body.spine").asLoader3D, "prefab/eff_free_creation.prefab", 1f, null, false, false);

            // Button effects start idle: no animation plays until a hover. "?." skips effects
            // whose skeleton is not loaded yet.
            _spineExtension.SkeletonAnimation?.AnimationState.ClearTracks();
            _spineCreativeSpace.SkeletonAnimation?.AnimationState.ClearTracks();
            _spineMyHomework.SkeletonAnimation?.AnimationState.ClearTracks();
            _spineConsolidate.SkeletonAnimation?.AnimationState.ClearTracks();
            _spineFreeCreation.SkeletonAnimation?.AnimationState.ClearTracks();

            //绑定真3d按钮回调
            _btnExtension.onRollOver.Add(OnMouseHover);
            _btnCreativeSpace.onRollOver.Add(OnMouseHover);
            _btnMyHomework.onRollOver.Add(OnMouseHover);
            _btnConsolidate.onRollOver.Add(OnMouseHover);
            _btnFreeCreation.onRollOver.Add(OnMouseHover);

            _btnExtension.onRollOut.Add(OnMouseLeave);
            _btnCreativeSpace.onRollOut.Add(OnMouseLeave);
            _btnMyHomework.onRollOut.Add(OnMouseLeave);
            _btnConsolidate.onRollOut.Add(OnMouseLeave);
            _btnFreeCreation.onRollOut.Add(OnMouseLeave);

            //android移除锟斤拷停效锟斤拷
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer ||
                UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                _btnExtension.GetController("button").RemovePage("over");
                _btnCreativeSpace.GetController("button").RemovePage("over");
                _btnMyHomework.GetController("button").RemovePage("over");
                _btnConsolidate.GetController("button").RemovePage("over");
                _btnFreeCreation.GetController("button").RemovePage("over");
            }
        }

        /// <summary>
        /// A missing id counts as closed. For example, {2: canEnter true} makes isYearCourse true,
        /// stores 1 in PlayerPrefs and selects the "true" page.
        /// </summary>
        private void HandleVIPEntryDataMsg(Dictionary<int, VIPEntryItem> entryDatas)
        {
            bool isOpen1 = false;
            bool isOpen2 = false;
            if (entryDatas.ContainsKey(ExtensionModelID))
            {
                isOpen1 = entryDatas[ExtensionModelID].canEnter;
            }

            if (entryDatas.ContainsKey(CreateSpaceModelID))
            {
                isOpen2 = entryDatas[CreateSpaceModelID].canEnter;
            }

            bool isYearCourse = isOpen1 || isOpen2;
            // Saving straight away lets the next OnRegister show the right layout before the
            // server answers.
            PlayerPrefs.SetInt(string.Format("{0}_{1}", mProxy.UserId, IsYearCourseKey), isYearCourse ? (int)1 : (int)0);
            PlayerPrefs.Save();
            _yearCourseCtl.SetSelectedPage(isYearCourse ? "true" : "false");
        }

        private void HandleProfileDataMsg(ProfileData profile)
        {
            // Kept for later click tracking and red-dot checks, which all read _profile.
            this._profile = profile;
            //export 进阶课
            var redpoint = _btnExtension.GetChild("body").asCom.GetController("redpoint");
            // A red dot shows only when the remind type is exactly "DOT". A null entrance gives
            // "false".
            redpoint.SetSelectedPage(profile.extendedLessonEntrance?.remindType == "DOT" ? "true" : "false");
            //创造空间
            redpoint = _btnCreativeSpace.GetChild("body").asCom.GetController("redpoint");
            redpoint.SetSelectedPage(profile.activityLessonEntrance?.remindType == "DOT" ? "true" : "false");

            // Unlike the homework click event, the displayed total also includes Python homework.
            // For example, 2 + 1 + 3 shows a total of 6.
            var cnt = profile.scratchMortonHomeworkCount + profile.hardwareHomeworkCount + profile.pythonMortonHomeworkCount;
            _btnMyHomework.GetChildByPath("body.cnt").asTextField.text = string.Format("共{0}份作业", cnt);
            _btnConsolidate.GetChildByPath("body.cnt").asTextField.text = string.Format("共{0}个待巩固", profile.mortonMistakesBookCount);
            _btnFreeCreation.GetChildByPath("body.cnt").asTextField.text = string.Format("共{0}份作品", profile.zyczTotalCount);
            redpoint = _btnConsolidate.GetChild("body").asCom.GetController("redpoint");
            // The consolidate dot mirrors the mistake count: it is on for any count above zero.
            redpoint.SetSelectedPage(profile.mortonMistakesBookCount > 0 ? "true" : "false");
        }

        private void OnMouseHover(EventContext context)
        {
            // Any failure, such as a button without a "body.spine" loader or an effect not yet
            // loaded, is swallowed, so the hover simply does nothing.
            try
            {
                var btn = context.sender as GButton;
                var spineloader = btn.GetChildByPath("body.spine").asLoader3D;
                var spine = spineloader.wrapTarget.GetComponent<Spine.Unity.SkeletonAnimation>();
                // Loops "animation" on track 0. OnMouseLeave clears all tracks, returning the
                // button to its idle state from InitViewAnimation.
                spine.AnimationState.SetAnimation(0, "animation", true);
            }
            catch (Exception)
            {
            }
        }

        private void OnMouseLeave(EventContext context)
        {
            try
            {
                var btn = context.sender as GButton;
                var spineloader = btn.GetChildByPath("body.spine").asLoader3D;
                var spine = spineloader.wrapTarget.GetComponent<Spine.Unity.SkeletonAnimation>();
                spine.AnimationState.ClearTracks();
            }
            catch (Exception)
            {
            }
        }

        private void HandleReddotSearchMsg(HomeworkReddot reddot)
        {
            var redpoint = _btnMyHomework.GetChild("body").asCom.GetController("redpoint");
            // The last click time defaults to "0" when never saved, so any positive finish time
            // counts as new homework.
            string clickTimeStr = PlayerPrefs.GetString(string.Format("{0}_{1}", mProxy.UserId, ClickWorksKey), "0");
            long clickTime = long.Parse(clickTimeStr);
            int homeworkCount = 0;
            if (_profile != null)
            {
                homeworkCount = this._profile.scratchMortonHomeworkCount + this._profile.hardwareHomeworkCount + this._profile.pythonMortonHomeworkCount;
            }

            // clickTime is in seconds, as saved by SaveClickWorksTime, and is scaled by 1000 for
            // the comparison with finishTime. For example, clickTime 500 gives 500000, so
            // finishTime 600000 shows the dot, but only if the profile's homework total is above
            // zero.
            redpoint.SetSelectedPage(reddot.finishTime > clickTime * 1000 && homeworkCount > 0 ? "true" : "false");

            // Passes the red-dot result and the same click time on to the app proxy.
            mProxy.SetRedDotData(reddot, clickTime);
        }

        private void SaveClickWorksTime()
        {
            // Stored as a string of seconds and read back with long.Parse in
            // HandleReddotSearchMsg.
            long now = TimeUtil.GetTimestampSecond();
            PlayerPrefs.SetString(string.Format("{0}_{1}", mProxy.UserId, ClickWorksKey), now.ToString());
            PlayerPrefs.Save();
            _btnMyHomework.GetChild("body").asCom.GetController("redpoint").SetSelectedPage("false");
        }

        /// <summary>
        /// Clears all five entry-button dots. Later notifications turn on the ones that apply to
        /// the current user.
        /// </summary>
        private void InitRedPoints()
        {
            _btnExtension.GetChild("body").asCom.GetController("redpoint").SetSelectedPage("false");
            _btnCreativeSpace.GetChild("body").asCom.GetController("redpoint").SetSelectedPage("false");
            _btnMyHomework.GetChild("body").asCom.GetController("redpoint").SetSelectedPage("false");
            _btnConsolidate.GetChild("body").asCom.GetController("redpoint").SetSelectedPage("false");
            _btnFreeCreation.GetChild("body").asCom.GetController("redpoint").SetSelectedPage("false");
        }
    }
}
