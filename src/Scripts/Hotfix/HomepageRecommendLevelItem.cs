/*
 * Drives the homepage card for the recommended unit and keeps it current while the card is active.
 * The constructor binds FairyGUI controllers and children by name and wires the buttons.
 * SetContent reads the recommendation from HomepageProxy and picks a page on statusCtrl2 from
 * course existence, lock time, live state and gold reward rules. A one-shot unlockTimer re-runs
 * SetContent when 30 minutes remain before opening, and UpdateTimer then counts down each second.
 * Activate and Deactivate hook OnUpdate into AppModule, and OnUpdate does polling and live-time
 * refreshes about once a second.
 */
using System;
using PureMVC.Interfaces;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    class HomepageRecommendLevelItem : StatusItem
    {
        private const string TAG = "HomepageRecommendLevelItem";
        private Controller statusCtrl2;
        private Controller attributeCtrl;
        private Controller bubbleCtrl;
        private Controller extendStatusCtrl;
        private Controller liveUnitCtrl;
        private Controller liveStatusCtrl;
        private GLoader icon;
        private GTextField nameText;
        private LearnProgressItem progress;
        private GTextField levelText;
        private Controller typeCtrl;
        /// <summary>
        /// Holds either the one-shot timer that fires at the start of the 30-minute window or the
        /// current per-second countdown timer. SetContent and Deactivate cancel it, and each
        /// callback clears it only if it is still the current timer.
        /// </summary>
        private FSTimer unlockTimer;
        private GObject btnLocked;
        /// <summary>
        /// Accumulates frame time so that UpdateOneSecond does its work roughly once per second.
        /// </summary>
        private float timer1s;
        private GComponent liveWidget;
        /// <summary>
        /// Set by UpdateAttendClassReward and cleared in SetContent. It is ticked once a second
        /// from UpdateOneSecond while set.
        /// </summary>
        private AttendClassRewardView _attendClassRewardButton;
        private GButton leadToOneBtn;
        /// <summary>
        /// Assigned in SetContent. Most other methods dereference it without a null check, so they
        /// expect SetContent to have run first.
        /// </summary>
        protected HomepageRecommend recommend;

        /// <summary>
        /// Every child and controller name looked up here must exist in the bound component. A
        /// missing name makes the chained asCom, asLoader or asTextField calls fail.
        /// </summary>
        public HomepageRecommendLevelItem(GComponent root) :
            base(root)
        {
            this.statusCtrl2 = root.GetController("status2");
            this.typeCtrl = root.GetController("type");
            this.attributeCtrl = root.GetController("attribute");
            this.extendStatusCtrl = root.GetController("extendStatus");
            this.bubbleCtrl = root.GetController("bubble");
            this.liveUnitCtrl = root.GetController("liveUnit");
            // The loader sits inside a nested component that is also named "icon".
            this.icon = root.GetChild("icon").asCom.GetChild("icon").asLoader;
            this.nameText = root.GetChild("name").asTextField;
            this.progress = new LearnProgressItem(root.GetChild("progress").asCom);
            this.levelText = root.GetChild("level").asTextField;
            this.btnLocked = root.GetChild("btnLocked");
            this.liveWidget = root.GetChild("liveTeacher").asCom;
            this.liveStatusCtrl = this.liveWidget.GetController("state");
            this.leadToOneBtn = root.GetChild("leadToOneBtn").asButton;

            // For hardware projects the hardware check runs first, and the click stops when
            // TryShowHardwareErr returns true. Unlike OnClickStart, this path leaves
            // AppProxy.EnterLiveMode unchanged.
            btnLocked.RegisterClick(() =>
            {
                if (this.recommend.unitData.unitInfo.unitContentType == "HARDWARE_PROJECT")
                    if (UniversalUtils.TryShowHardwareErr())
                        return;
                
                var proxy = this.Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                proxy.EnterUnit(this.recommend);
                
                UniversalEventTrack.TrackCodingMajorClassCardClick(recommend.unitData,recommend.existCourses,recommend.existRecommend);
            }, "clickhand");
            
            // btnStart and btnStartGold share OnClickStart. btnStartGold also hosts the gold
            // reward button created in UpdateAttendClassReward.
            root.GetChild("btnStart").RegisterClick(() =>
            {
                OnClickStart();
            }, "clickhand");
            
            root.GetChild("btnStartGold").RegisterClick(() =>
            {
                OnClickStart();
            }, "clickhand");

            root.GetChild("btnReview").RegisterClick(() =>
            {
                Facade.SendNotification("EVENT_HOMEPAGE_GOTO", 1);
            }, "clickhand");
            
            root.GetChild("btnExtend").RegisterClick(() =>
            {
                HotLog.LogTrack(TAG, "Click Related Extended Course GoTo");
                var proxy = this.Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                proxy.EnterUnitRelatedExtendLesson(this.recommend);
            }, "clickhand");
            
            // onClick.Set replaces any earlier handlers on this button rather than adding one
            // through RegisterClick.
            leadToOneBtn.onClick.Set(() =>
            {
                var proxy = this.Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                proxy.CheckLeadToOne();
            });
        }
        
        /// <summary>
        /// Uses the same hardware guard as the locked button. It then sets EnterLiveMode to 3, the
        /// same value the replay path in UpdateServiceLiveBar uses, and enters the unit.
        /// </summary>
        protected void OnClickStart()
        {
            if (this.recommend.unitData.unitInfo.unitContentType == "HARDWARE_PROJECT")
                if (UniversalUtils.TryShowHardwareErr())
                    return;

            HotLog.LogTrack(TAG, "Click btnStart ");
            HotLog.LogTrack(TAG, "recommend data is:" + this.recommend.ToJson().ToJson());
            var appProxy = this.Facade.RetrieveProxy("AppProxy") as AppProxy;
            appProxy.EnterLiveMode = 3;
            var proxy = this.Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            proxy.EnterUnit(this.recommend);
            
            UniversalEventTrack.TrackCodingMajorClassCardClick(recommend.unitData,recommend.existCourses,recommend.existRecommend);
        }

        #region 接口实现
        /// <summary>
        /// The base class handles the status first. Only a successful request emits the card-show
        /// event, with no extended lesson and no live info attached.
        /// </summary>
        public override void SetStatus(IProxy proxy, RequestTask.Status status)
        {
            base.SetStatus(proxy, status);

            if (status == RequestTask.Status.Success)
            {
                UniversalEventTrack.TrackCodingMajorClassCardShow(recommend.unitData,recommend.existCourses,
                    recommend.existRecommend, null, null);
            }
        }

        /// <summary>
        /// Only ever switches to the leadToOne page. When the flag is off it leaves the current
        /// page as it is.
        /// </summary>
        public virtual void UpdateLeadToOneStatus(IProxy proxy)
        {
            var homeProxy = proxy as HomepageProxy;
            var model = homeProxy.model.Get<HomepageChangeDescData>();
            if (model != null && model.leadToOne)
            {
                statusCtrl2.SetSelectedPage("leadToOne");
            }
        }

        /// <summary>
        /// This method is async void. The resets before the await run synchronously, but the status
        /// page is chosen only after IsFilterSoftPython completes, and callers cannot await it.
        /// </summary>
        protected override async void SetContent(IProxy proxy)
        {
            var homeProxy = proxy as HomepageProxy;
            recommend = homeProxy.GetRecommendLevel();
            var model = homeProxy.model.Get<HomepageChangeDescData>();
            // Clearing the last tracked live lets UpdateServiceLiveBar emit its show event again
            // once per content refresh.
            homeProxy.model.lastTrackedServiceLive = null;
            _attendClassRewardButton = null;
            bubbleCtrl.SetSelectedPage("none");
            // Cancelling here stops timers from stacking when SetContent runs again, including
            // when the unlock timer callback itself re-enters it.
            FSTimer.Cancel(ref unlockTimer);

            var unit = recommend.unitData.unitInfo;
            var userInfo = recommend.unitData.unitUser;
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var isFilter = await appProxy.IsFilterSoftPython();
            // isLeadToOne is true only for filtered, non-hardware units whose show type is 0.
            bool isLeadToOne = isFilter && unit.unitContentType != "HARDWARE_PROJECT" &&
                               unit.unitShowType == 0;
            // For subject 19 in that case the card shows norecommend, or leadToOne when the model
            // flag is set. It then returns before every other branch, including the live bar and
            // reward updates.
            if (isFilter && recommend.unitData.unitUser.subjectId == 19 && isLeadToOne)
            {
                statusCtrl2.SetSelectedPage("norecommend");
                if (model != null && model.leadToOne)
                {
                    statusCtrl2.SetSelectedPage("leadToOne");
                }
                return;
            }
        
            // The branch order sets priority: a missing course shows nocourse even if a
            // recommendation exists.
            if (!recommend.existCourses)
            {
                statusCtrl2.SetSelectedPage("nocourse");
            }
            else if (!recommend.existRecommend)
            {
                statusCtrl2.SetSelectedPage("norecommend");
            }
            else
            {
                var unitProgress = recommend.unitData.unitProgress;
                var liveData = recommend.unitData.unitLive;
                
                // A non-empty avatar is requested at 360x264 with a suffix appended. Otherwise a
                // built-in default is used, chosen by whether the unit is live.
                if (!string.IsNullOrEmpty(unit.avatar))
                    icon.icon = WebAPI.AddHttpPrefixWithResize(unit.avatar, 360, 264) + "_mistake";
                else
                    icon.icon = unit.isLive ? "ui://Universal/defaultLiveAvatar" : "ui://Universal/default avatar";
                nameText.text = unit.name;
                levelText.text = recommend.name;

                // Subjects 22, 19 and 21 map to specific attribute pages. Any other subject id
                // falls back to "scratch".
                switch (userInfo.subjectId)
                {
                    case 22: attributeCtrl.SetSelectedPage("none");break;
                    case 19: attributeCtrl.SetSelectedPage("python");break;
                    case 21: attributeCtrl.SetSelectedPage("cpp");break;
                    default:  attributeCtrl.SetSelectedPage("scratch");break;
                }

                typeCtrl.SetSelectedPage(unit.isHardWare ? "hardware" : "morton");
                // The liveUnit page is "true" only when the unit is live and its live chapter is
                // not ignored.
                liveUnitCtrl.SetSelectedPage(unit.isLive && !unit.liveStreamChapterIgnore ? "true" : "false");

                liveWidget.visible = unit.isLive;
                if (unit.isLive)
                {
                    var live = liveData?.liveInfo;
                    UpdateLivingTime();
                }

                // For a locked unit, seconds counts down to the open time including its random
                // offset. Thirty minutes is the boundary between showing a date and showing a
                // countdown.
                if (userInfo.locked)
                {
                    long curTimeStamp = TimeUtil.GetTimestampSecond();
                    long seconds = recommend.unitData.OpenTimeWithRandomSecondsTick - curTimeStamp;
                    int ruleTime = 30 * 60;
                    if (seconds > ruleTime)
                    {
                        // More than 30 minutes remain, so the lock text shows the opening date. A
                        // valid live picks the live variant of the page.
                        statusCtrl2.SetSelectedPage(liveData != null && liveData.IsValid() ? "liveLocked" : "locked");
                        btnLocked.text = UpdateLockText(seconds);

                        // Example: with 2400 seconds left, seconds2 is 600 and the timer waits
                        // 600000 ms. SetContent then re-runs when exactly 30 minutes remain and
                        // takes the countdown branch.
                        long seconds2 = seconds - ruleTime;
                        int delay = (int) seconds2 * 1000;
                        if (delay > 0)
                        {
                            unlockTimer = FSTimer.CreateEx(delay,
                                item =>
                                {
                                    // Clearing only when item is still the current timer avoids
                                    // dropping a newer timer created in the meantime.
                                    if (item == unlockTimer)
                                    {
                                        unlockTimer = null;
                                    }

                                    if (!item.canceled)
                                    {
                                        SetContent(proxy);
                                    }
                                });
                        }
                    }
                    else
                    {
                        // Within 30 minutes the card shows the locked30 pages with zero progress,
                        // and UpdateTimer starts the per-second countdown.
                        statusCtrl2.SetSelectedPage(liveData != null && liveData.IsValid() ? "liveLocked30" : "locked30");
                        progress.SetProgress(0, unitProgress.totalChapter, -1);

                        UpdateTimer(homeProxy, seconds);
                    }
                }
                else
                {
                    // An unlocked unit without a valid live shows "new" until attendTime is
                    // positive. After that it shows "normal" with the real chapter progress.
                    if (liveData == null || !liveData.IsValid())
                    {
                        if (recommend.unitData.unitUser.attendTime <= 0)
                        {
                            statusCtrl2.SetSelectedPage("new");
                            progress.SetProgress(0, unitProgress.totalChapter, -1);
                        }
                        else
                        {
                            statusCtrl2.SetSelectedPage("normal");
                            progress.SetProgress(unitProgress.completeChapter, unitProgress.totalChapter, unitProgress.completePercent);
                        }
                    }
                    else
                    {
                        var live = liveData.liveInfo;
                        if (live.status == eLiveStatus.Living)
                        {
                            statusCtrl2.SetSelectedPage("liveNow");
                        }
                        else if (live.status == eLiveStatus.Waiting)
                        {
                            statusCtrl2.SetSelectedPage("liveNew");
                        }
                        else if (live.status == eLiveStatus.Finish)
                        {
                            // A finished live shows liveBeginStudy when attendTime is 0, otherwise
                            // liveContinue. For show type 1 with no record URL yet,
                            // livePlaybackGenerating overrides that page.
                            statusCtrl2.SetSelectedPage(userInfo.attendTime == 0 ? "liveBeginStudy" : "liveContinue");

                            if (unit.unitShowType == 1)
                            {
                                if (string.IsNullOrEmpty(live.recordUrl))
                                {
                                    statusCtrl2.SetSelectedPage("livePlaybackGenerating");
                                }
                            }
                        }
                    }

                    // For a gold reward unit that has been attended but has no studied learn
                    // chapter, chapter progress is requested when none is cached.
                    // UpdateAttendClassReward reads that same cache.
                    var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
                    if (lessonProxy.IsGoldRewardUnit(recommend.unitData) && userInfo.attendTime > 0 && !unitProgress.IsAnyLearnChapterStudied())
                    {
                        var chapterProgress = lessonProxy.model.GetUnitChapterProgress(userInfo.unitId);
                        if (chapterProgress == null)
                        {
                            lessonProxy.GetUnitLearningProgress(appProxy.UserId, userInfo.classId, userInfo.subjectId, userInfo.templateId, userInfo.unitId, false);
                        }
                    }
                }
                
                // These two run only in the recommend branch and after the status page is set.
                // They can therefore override statusCtrl2 with a gold page and set the bubble.
                UpdateServiceLiveBar();
                UpdateAttendClassReward();
            }

            // Runs last, so the leadToOne flag overrides any page chosen above.
            if (model != null && model.leadToOne)
            {
                statusCtrl2.SetSelectedPage("leadToOne");
            }
        }
        #endregion

        public virtual void HandleUnitLearnProgressChapter(UnitLearningProgress ulp)
        {
            // Progress for another unit, or a null progress, is ignored. When recommend is null
            // the nullable comparison is unequal, so the method returns.
            if (ulp == null || ulp.unitId != recommend?.unitData.unitUser.unitId)
            {
                return;
            }

            UpdateAttendClassReward();
        }
        
        /// <summary>
        /// Non-gold units return immediately. When no chapter progress is cached, hasLearnedChapter
        /// stays true, so the first branch is then reached only when attendTime is 0.
        /// </summary>
        public void UpdateAttendClassReward()
        {
            var proxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            if (!proxy.IsGoldRewardUnit(recommend.unitData))
                return;

            var userInfo = recommend.unitData.unitUser;
            var unitProgress = recommend.unitData.unitProgress;
            bool isLive = recommend.unitData.unitInfo.isLive;
            
            var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
            bool hasLearnedChapter = true;
            var model = lessonProxy.model.GetUnitChapterProgress(userInfo.unitId);
            if (model != null)
            {
                hasLearnedChapter = model.IsAnyChapterLearned();
            }
                
            // && binds tighter than ||. The branch runs when the unit was never attended, or when
            // neither the cached progress nor unitProgress shows a learned chapter.
            if (userInfo.attendTime == 0 || !hasLearnedChapter && !unitProgress.IsAnyLearnChapterStudied())
            {
                if (userInfo.locked)
                {
                    long curTimeStamp = TimeUtil.GetTimestampSecond();
                    // 准备时间30分钟（没有30分钟明确配置，暂时写死）
                    int ruleTime = 30 * 60;
                    long seconds = recommend.unitData.OpenTimeWithRandomSecondsTick - curTimeStamp;
                    // seconds <= ruleTime also holds when the open time has already passed while
                    // the unit is still flagged locked.
                    if (seconds <= ruleTime)
                    {
                        // 有可能没有签到买章节 & 在30分钟准备时间内
                        bubbleCtrl.SetSelectedPage("attendReward");
                    }
                }
                else
                {
                    // 没有签到买章节 & 准备时间已经过了
                    statusCtrl2.SetSelectedPage(isLive ? "goldLive" : "goldNormal");
                    // Each call creates a new reward button on btnStartGold. The field keeps only
                    // the latest one for the per-second Update.
                    _attendClassRewardButton = new HomepageAttendClassRewardButton(root.GetChild("btnStartGold").asCom, recommend.unitData);
                }
            }
            else if (!recommend.unitData.IsFinished)
            {
                // For an attended but unfinished unit, the gold page appears only when the weekly
                // finish reward is open. A missing GoldProxy counts as closed.
                var goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
                bool show = goldProxy != null && goldProxy.model.IsWeeklyFinishRewardOpen;
                if (show)
                {
                    // 已经买章节了 & 还没有做完
                    statusCtrl2.SetSelectedPage(isLive ? "goldLive" : "goldNormal");
                    _attendClassRewardButton = new HomepageAttendClassRewardButton(root.GetChild("btnStartGold").asCom, recommend.unitData);
                }
            }
        }

        /// <summary>
        /// Returns when no extended course model exists or the bubble already shows the live bar.
        /// This gives the service live bar priority over the prepare-lesson bubble.
        /// </summary>
        public virtual void UpdateRelatedExtendLesson()
        {
            var proxy = this.Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            var model = proxy.model.Get<RelatedExtendCourseModel>();

            if (model == null || bubbleCtrl.selectedPage == "live")
            {
                return;
            }

            var userInfo = recommend.unitData.unitUser;
            
            // Extended lessons are keyed by template id, course level and unit sequence, the same
            // key UpdateServiceLiveBar uses for lives.
            var lessonData = model.Get(userInfo.templateId, userInfo.courseLevel, userInfo.unitSequence);
            if (recommend.unitData.unitUser.attendTime == 0 && lessonData != null)
            {
                // A LOCKED card shows no bubble, but the show event below is still tracked
                // whenever attendTime is 0 and lesson data exists.
                if (lessonData.cardStatus != "LOCKED")
                {
                    bool show = false;
                    if (lessonData.cardStatus == "NEW")
                    {
                        extendStatusCtrl.SetSelectedPage("notlearned");
                        show = true;
                    }
                    else if (lessonData.cardStatus == "LEARNING")
                    {
                        extendStatusCtrl.SetSelectedPage("learning");
                        show = true;
                    }
                    else if (lessonData.cardStatus == "DONE" || lessonData.finishTime > 0)
                    {
                        extendStatusCtrl.SetSelectedPage(recommend.unitData.unitUser.locked ? "finishlocked" : "finishunlocked");
                        show = true;
                    }

                    if (show)
                    {
                        bubbleCtrl.SetSelectedPage("prepareLesson");
                    }
                }
                
                UniversalEventTrack.TrackCodingMajorClassCardShow(recommend.unitData,recommend.existCourses,
                    recommend.existRecommend,lessonData, null);
            }
        }

        public virtual void UpdateServiceLiveBar()
        {
            var proxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            var model = proxy.model.Get<LessonRelatedLiveModel>();
            if (model == null)
            {
                return;
            }
            
            var userInfo = recommend.unitData.unitUser;

            // When no live is found for the key, nothing on the bar or bubble changes.
            var liveInfo = model.Get(userInfo.templateId, userInfo.courseLevel, userInfo.unitSequence);
            if (liveInfo != null)
            {
                // The unit's class and unit ids are written into the shared live info, so
                // navigation and replay from the bar carry them.
                liveInfo.courseInfo.classId = userInfo.classId;
                liveInfo.courseInfo.unitId = userInfo.unitId;
                string status = "";
                switch (liveInfo.status)
                {
                    case eLiveStatus.Waiting:
                        status = "locked";
                        break;
                    case eLiveStatus.Living:
                        status = "live";
                        break;
                    case eLiveStatus.Finish:
                        if (string.IsNullOrEmpty(liveInfo.recordUrl))
                            status = "uploading";
                        else
                            status = "review";
                        break;
                }

                // Statuses outside Waiting, Living and Finish leave status empty, and the bar is
                // left untouched.
                if (status.Length > 0)
                {
                    var liveBar = root.GetChild("liveBar").asCom;
                    var state = liveBar.GetController("state");
                    state.SetSelectedPage(status);
                    liveBar.GetChild("title").text = liveInfo.liveName;
                    // Pink is the default color. A waiting live or an uploading recording switches
                    // it to gray.
                    liveBar.GetController("color").SetSelectedPage("pink");
                    if (liveInfo.status == eLiveStatus.Waiting)
                    {
                        // courseTime is a millisecond timestamp, shown as month/day and
                        // hour:minute.
                        var time = TimeUtil.TimeStampMillisecondsToDateTime(liveInfo.courseTime).ToString("MM/dd HH:mm");
                        liveBar.GetChild("time").text = time + " 开播";
                        liveBar.GetController("color").SetSelectedPage("gray");
                    }
                    else if (liveInfo.IsUploading())
                    {
                        liveBar.GetController("color").SetSelectedPage("gray");
                    }

                    liveBar.onClick.Set(context =>
                    {
                        var navProxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
                        // The click is ignored when the homepage model does not allow navigating
                        // to "liveCom".
                        if (!navProxy.model.AllowNavigate("liveCom"))
                        {
                            return;
                        }
                        HotLog.LogTrack(TAG, $"Click Related Live Course, liveInfo:{liveInfo.ToJson()}");
                        // Stopping propagation keeps the click from reaching parent components.
                        context.StopPropagation();
                        switch (liveInfo.status)
                        {
                            case eLiveStatus.Waiting:
                                VeryFacade.Instance.NavigateView("LiveClassList.Universal", liveInfo.btype);
                                break;
                            case eLiveStatus.Living:
                                // Morton and pre-small-class lives set EnterLiveMode to 2 and open
                                // the prepare view. Other lives open the live room directly.
                                if (liveInfo.isMortonLive || liveInfo.isPreSmallClassLive)
                                {
                                    var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                                    appProxy.EnterLiveMode = 2;
                                    VeryFacade.Instance.NavigateView("LiveRoomPrepare.Main", liveInfo);
                                }
                                else
                                    VeryFacade.Instance.NavigateView("LiveRoom.Main", liveInfo);
                                break;
                            case eLiveStatus.Finish:
                                // Without a record URL the user only gets a hint. The guide click
                                // is still tracked after the switch.
                                if (string.IsNullOrEmpty(liveInfo.recordUrl))
                                {
                                    Facade.ShowHint("回放正在生成中，请耐心等待");
                                }
                                else
                                {
                                    var liveProxy = Facade.RetrieveProxy("LiveProxy") as LiveProxy;
                                    var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                                    appProxy.EnterLiveMode = 3;
                                    liveProxy.ReplayLiveClass(liveInfo);
                                }

                                break;
                        }
                        
                        UniversalEventTrack.TrackCodingMajorClassCardGuideClick(recommend, null,liveInfo);
                    });

                    // UpdateRelatedExtendLesson checks for this "live" page, so it yields to the
                    // live bar.
                    bubbleCtrl.SetSelectedPage("live");

                    var homeProxy = this.Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                    // The show event fires only when this live differs, by Equals, from the last
                    // tracked one. The reset in SetContent lets it fire once per refresh.
                    if (!liveInfo.Equals(homeProxy.model.lastTrackedServiceLive))
                    {
                        homeProxy.model.lastTrackedServiceLive = liveInfo;
                        UniversalEventTrack.TrackCodingMajorClassCardShow(recommend.unitData,recommend.existCourses,
                            recommend.existRecommend, null, liveInfo);    
                    }
                }
            }
        }

        /// <summary>
        /// Called from SetContent and once a second. Each call first resets the widget to an empty
        /// locked state, then fills it from the live data.
        /// </summary>
        private void UpdateLivingTime()
        {
            if (recommend == null)
            {
                return;
            }

            bool isLive = recommend.unitData.unitInfo.isLive;
            if (!isLive)
            {
                return;
            }

            var tl = liveWidget.GetChild("title").asTextField;
            tl.text = "";
            liveStatusCtrl.SetSelectedPage("locked");

            var liveData = recommend.unitData.unitLive;
            if (liveData == null || !liveData.IsValid())
            {
                return;
            }
            var live = liveData.liveInfo;
            liveStatusCtrl.SetSelectedPage(live.status == eLiveStatus.Living ? "live" : "locked");
            if (live.status == eLiveStatus.Living)
            {
                // Elapsed time is now minus the parsed start time, shown as hh:mm:ss. Example: a
                // start of 10:00:00 and a current time of 11:02:05 give 01:02:05.
                if (!string.IsNullOrEmpty(live.stime))
                {
                    var info = new System.Globalization.DateTimeFormatInfo();
                    info.ShortDatePattern = "yyyy.MM.dd HH:mm:ss";
                    var t1 = Convert.ToDateTime(live.stime, info);
                    var t2 = TimeUtil.TimeStampSecondsToDateTime(TimeUtil.GetTimestampSecond());
                    var spanSec = (int)(t2 - t1).TotalSeconds;
                    var span = TimeSpan.FromSeconds(spanSec);
                    var showTime = span.ToString("hh\\:mm\\:ss");

                    tl.text = $"{live.nickName}直播中 {showTime}";
                }
            }
            else
            {
                // Lives that are not streaming show only the nickname.
                tl.text = live.nickName;
            }

            if (!string.IsNullOrEmpty(tl.text))
            {
                var proxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                // When the quest feature is enabled, the title is constrained to 14 through
                // GetConstrainedString.
                if (proxy.QuestManager.IsFeatureEnabled)
                {
                    tl.text = UniversalUtils.GetConstrainedString(tl.text, 14);
                }
            }
        }

        public override void Activate()
        {
            base.Activate();
            // Activate and Deactivate must stay paired. Otherwise OnUpdate keeps running on an
            // inactive card or is subscribed twice.
            AppModule.onUpdate += OnUpdate;
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Cancelling here stops the unlock or countdown callback from re-running SetContent or
            // UpdateTimer after deactivation.
            FSTimer.Cancel(ref unlockTimer);
            AppModule.onUpdate -= OnUpdate;
        }

        /// <summary>
        /// Up to 30 minutes left gives a countdown; for example 125 seconds becomes 02 minutes 05
        /// seconds. Longer waits show the date from OpenTimeSecondsTick, which has no random
        /// offset.
        /// </summary>
        protected virtual string UpdateLockText(long seconds)
        {
            int ruleTime = 30 * 60;
            if (seconds <= ruleTime)
            {
                long minute = seconds / 60;
                long second = seconds % 60;
                return $"还剩{minute:D2}分{second:D2}秒解锁";
            }
            else
            {
                var time = TimeUtil.TimeStampSecondsToDateTime(recommend.unitData.OpenTimeSecondsTick);
                return $"{time.Year}/{time.Month:D2}/{time.Day:D2} {time.Hour:D2}:{time.Minute:D2}解锁";
            }
        }
        
        private void OnUpdate()
        {
            UpdateOneSecond();
        }
      
        private void UpdateOneSecond()
        {
            timer1s += Time.deltaTime;
            if (timer1s >= 1)
            {
                // Subtracting 1 instead of resetting to 0 keeps the remainder. For example, 1.02
                // leaves 0.02, so the once-per-second cadence does not drift.
                timer1s--;

                // The related-live request check is skipped on the nocourse and norecommend pages
                // and for units whose id is not positive.
                if (statusCtrl2.selectedPage != "nocourse" && statusCtrl2.selectedPage != "norecommend")
                {
                    if (recommend != null && recommend.unitData.unitUser.unitId > 0)
                    {
                        var userInfo = recommend.unitData.unitUser;
                        var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                        lessonProxy?.CheckUnitRelatedLiveRequest(userInfo.subjectId, userInfo.templateId, userInfo.courseLevel, userInfo.courseCategoryId);
                    }
                }
                
                UpdateLivingTime();
                
                _attendClassRewardButton?.Update();
            }
        }

        /// <summary>
        /// Counts down by scheduling a new 1000 ms timer for seconds - 1 on each tick. It uses the
        /// value passed in and does not re-read the clock.
        /// </summary>
        private void UpdateTimer(HomepageProxy proxy, long seconds)
        {
            if (seconds > 0)
            {
                btnLocked.text = UpdateLockText(seconds);
                unlockTimer = FSTimer.CreateEx(1000,
                    item =>
                    {
                        if (item == unlockTimer)
                        {
                            unlockTimer = null;
                        }

                        if (!item.canceled)
                        {
                            UpdateTimer(proxy, seconds - 1);
                        }
                    });

                // For live units, AddRecommendTask(true) is requested on every tick during the
                // last 600 seconds, not just once.
                if (recommend.unitData.unitInfo.isLive && seconds <= 600)
                    proxy.AddRecommendTask(true);
            }
            else
            {
                // At zero or below, the countdown stops and a recommend task is added instead.
                proxy.AddRecommendTask(true);
            }
        }
    }
}
