/*
 * Runs the full-screen popup shown after a unit is finished, from an optional gold-reward
 * animation, through waiting for the learning-event upload, to either a recommended-next-lesson
 * popup or the finish panel with a QR-code or plain layout and a list of practice chapters.
 * OnCreate binds the widgets once, and each OnRegister saves and overrides the app status, resets
 * per-showing state and runs RegisterView. The path then goes to OnReady and on to ShowUpload,
 * ShowFail or ShowFinish. CheckNextLesson fills _nextRecommendedUnit and sets a flag that OnReady
 * polls. App-resume notifications and the closing of a web-view popup queue a lesson refresh, and
 * a successful refresh rebuilds the practice list. OnRemove restores the saved status,
 * unsubscribes and disposes the spines, gold widget and bubble.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using Runtime = VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Mediator for the unit-finish popup, and the popup's result tells the caller what was chosen:
    /// 1 after the redo button, 0 after exit, quit or the recommend flow.
    /// </summary>
    [Runtime.MVC.View("PopupUnitFinishWithPractice.Morton", 0)]
	public class PopupUnitFinishPracticeMediator : VeryMediator
    {
        // 打开弹框标记
        public static bool IsVisible = false;
        
        private GLoader qrcode;
        /// <summary>
        /// URL encoded into the QR image, and an empty value makes ShowFinish pick the no-code
        /// layout (mode index 1) instead of the QR layout (index 0).
        /// </summary>
        private string qrUrl;
        private GButton btnBack;
        private GButton btnRedo;
        private GLoader3D caidaiLoader;
        /// <summary>
        /// Spine instances are created at runtime into their 3D loaders and must be disposed before
        /// reloading and in OnRemove, which RemoveSpine and LoadSpine do.
        /// </summary>
        private UISpineLoader caidaiSpine;
        private GLoader3D lightLoader;
        private UISpineLoader lightSpine;
        private GLoader3D loadingLoader;
        private UISpineLoader loadingSpine;
        private GComponent upload;
        private GComponent fail;
        private GComponent content;
        /// <summary>
        /// Page index 0 is the QR finish layout, 1 is the finish layout without a code and 2 is the
        /// gold-reward layout; click tracking reports index 0 as the QR flag.
        /// </summary>
        private Controller showMode;
        private Controller _praticeCtl;
        
        /// <summary>
        /// Counts retry clicks on the upload-fail panel and is reset to zero on every registration.
        /// </summary>
        private int retryCount;
        private CourseProxy _courseProxy;
        protected AppProxy _appProxy;
        
        /// <summary>
        /// App status from before this popup, saved in OnRegisterCommon and written back in
        /// OnRemove.
        /// </summary>
        private AppStatus _oldStatus;
        private LeaveClassRecommendUnit _nextRecommendedUnit;
        /// <summary>
        /// Set only by CheckNextLesson once the recommendation request returns, and OnReady polls
        /// it to decide when the recommendation result can be used.
        /// </summary>
        private bool _checkNextRecommendFinish = false;

        /// <summary>
        /// True when the gold animation played, so ShowFinish picks the "2" variants of the finish
        /// transitions.
        /// </summary>
        private bool _playGoldAnim;
        private GoldRewardAnimWidget _goldRewardWidget;
        
        private GList _practiceList;
        private List<MortonUnitChapter> _practiceChapters = new List<MortonUnitChapter>();
        /// <summary>
        /// Time of the last queued lesson refresh, starting at -100 so the first resume always
        /// passes the 10-second throttle (for example 5 - (-100) = 105 &gt; 10).
        /// </summary>
        private float _practiceUpdateTime = -100;
        
        /// <summary>
        /// One bubble object shared by every OJ match item, and RenderPracticeItem re-parents it
        /// onto whichever item is rendered last.
        /// </summary>
        protected GObject _ObMatchBubbleCom;
        /// <summary>
        /// Becomes true after the user clicks anywhere while the bubble is shown, which keeps it
        /// hidden for the rest of this showing.
        /// </summary>
        protected bool _OjMatchBubbleShowed = false;
        /// <summary>
        /// Tracks whether the root-click handler is attached, so it is added once and removed in
        /// OnRemove if still attached.
        /// </summary>
        protected bool _bubbleListenerAdded = false;
        
        public override string MediatorName { get { return "PopupUnitFinishPracticeMediator"; } }
        protected Runtime.PopupWindow Window { get { return ViewComponent as Runtime.PopupWindow; } }
        
        /// <summary>
        /// Returned by ListNotificationInterests, so these two names are the only notifications
        /// routed to HandleNotification.
        /// </summary>
        private static readonly string[] notificationInterests = {
            "APP_RESUME",
            "EVENT_VIEWTASK_STATUS_CHANGED",
        };

        /// <summary>
        /// Binds widgets and click handlers once per view, so anything here must not depend on
        /// per-showing arguments, which RegisterView handles.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            var popup = ( ViewComponent as Runtime.PopupWindow );
            // The empty callback replaces the popup's show animation.
            popup.onShowAnimation = (pop) =>
            {
            };
            
            popup.bringToFontOnClick = false;
            ViewComponent.MakeFullScreen();
            
            var contentPane = popup.contentPane;
            content = contentPane.GetChild("content").asCom;
            
            qrcode = content.GetChildByPath("qrCode.qrcode").asLoader;
            btnRedo = content.GetChild("btnRedo").asButton;
            btnRedo.onClick.Add(() =>
            {
                OnClickBtnRedo();
            });
            
            btnBack = content.GetChild("btnBack").asButton;
            btnBack.onClick.Add(async () =>
            {
                OnClickBtnExit();
            });

            caidaiLoader = contentPane.GetChild("caidai").asLoader3D;
            lightLoader = contentPane.GetChild("light").asLoader3D;
            
            _praticeCtl = content.GetController("practice");
            showMode = content.GetController("mode");
            
            _practiceList = content.GetChildByPath("practice.list").asList;
            // The list is virtualised by index, so the (int, GObject) overload reads
            // _practiceChapters, which must be set before numItems is raised.
            _practiceList.itemRenderer = RenderPracticeItem;
            
            UploadingOnCreate();
        }

        /// <summary>
        /// Binds the upload progress and upload-fail panels, and subclasses can override it to bind
        /// a different layout.
        /// </summary>
        protected virtual void UploadingOnCreate()
        {
            upload = Window.contentPane.GetChild("upload").asCom;
            fail = Window.contentPane.GetChild("fail").asCom;
            loadingLoader = upload.GetChild("loading").asLoader3D;

            var btnQuit = fail.GetChild("btnQuit").asButton;
            var btnRetry = fail.GetChild("btnRetry").asButton;

            btnQuit.onClick.Add(QuitUpload);
            btnRetry.onClick.Add(RetryUpload);
        }

        /// <summary>
        /// Per-showing reset: the bubble is hidden and may be shown again, then common state is set
        /// up before the view is built.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            if (null != _ObMatchBubbleCom)
            {
                _ObMatchBubbleCom.visible = false;
            }
            _OjMatchBubbleShowed = false;

            OnRegisterCommon();
            RegisterView(args);
        }

        /// <summary>
        /// Must run before RegisterView because it resolves the proxies that RegisterView and the
        /// later steps use.
        /// </summary>
        protected void OnRegisterCommon()
        {
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            // The status is saved before it is overwritten so OnRemove can restore it.
            _oldStatus = _appProxy.Status;
            _appProxy.Status = AppStatus.UnitFinish;
            
            IsVisible = true;

            retryCount = 0;
            upload.visible = false;
            fail.visible = false;
            
            // Paired with the unsubscribe in OnRemove, and lets this mediator react when other
            // popups are shown or hidden.
            UIPopup.OnPopupShow += HandlePopupShow;
        }

        /// <summary>
        /// Builds the view from the learning unit and args[0] (an optional QR URL string), then
        /// takes either the gold-reward path or goes straight to OnReady.
        /// </summary>
        protected virtual async void RegisterView(object[] args)
        {
            var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            
            var learningUnit = _appProxy.GetLearningUnit();
            var lessonData = learningUnit?.lessonLevelUnitData;
            // Stays null when the unit has no lesson data or no gold reward, which later hides the
            // gold page and skips the animation.
            ChallengeReward unitFinishReward = null;
            
            if (lessonData != null)
            {
                var unitUser = lessonData.unitUser;
                var goldReward = lessonProxy.model.GetGoldRewardData(unitUser.subjectId, unitUser.classId, unitUser.templateId, unitUser.courseId, unitUser.unitId);
                unitFinishReward = goldReward?.unitFinishReward;
            }
            
            qrUrl = string.Empty;
            _playGoldAnim = false;
            
            // 避免有瞬间默认可见状态，先设置到undefined，再初始化状态
            showMode.SetSelectedIndex(-1);
            
            // Only a string first argument is taken as the QR URL, and other argument types leave
            // qrUrl empty and the no-code layout in use.
            if (args != null && args.Length > 0 && args[ 0 ] is string)
            {
                qrUrl = ( string )args[ 0 ];
                Debug.Log("qrUrl = " + qrUrl);
                // The URL is rendered into a texture of side 230 and wrapped for the loader.
                Texture2D tex = QRCodeTool.QRCode.Encode(qrUrl, 230);
                qrcode.texture = new NTexture(tex);
            }
            
            content.visible = false;
            
            _nextRecommendedUnit = null;
            _checkNextRecommendFinish = false;

            _practiceList.numItems = 0;
            var practiceChapters = learningUnit?.detailInfo?.GetPracticeChapters();
            // The raw chapters are filtered by the lesson proxy against the unit data, and a null
            // result leaves the list at zero items.
            _practiceChapters = lessonProxy.GetValidPracticeChapters(learningUnit?.lessonLevelUnitData, practiceChapters);
            if (_practiceChapters != null)
            {
                _practiceList.numItems = _practiceChapters.Count;
              
                // 极短屏幕下会导致项目显示不全
                var aspectRatio = (float)Screen.width / (float)Screen.height;
                // Shrinks the list on near-square screens; for example 1280x1024 gives 1.25 <
                // 1.35, so three or more chapters are drawn at 0.85 scale, while 1920x1080 (1.78)
                // stays at 1.
                var scale = (aspectRatio < 1.35f && _practiceChapters.Count >= 3) ? 0.85f : 1f;
                _practiceList.scaleX = scale;
                _practiceList.scaleY = scale;
            }
            
            _praticeCtl.SetSelectedPage("true");
            
            var coinNumCom = Window.contentPane.GetChild("coinNumWidget").asCom;
            coinNumCom.visible = false;
            // The gold page shows whenever a reward exists, even if it was already received or not
            // hit.
            Window.contentPane.GetController("gold").SetSelectedPage(unitFinishReward != null ? "true" : "false");

            // The animation plays only for a reward that was hit and not yet received, and marking
            // it received here keeps a second showing from replaying it.
            if (unitFinishReward != null && unitFinishReward.isHit && !unitFinishReward.isReceived)
            {
                _praticeCtl.SetSelectedPage("false");
                
                // Not awaited, so the recommendation request runs during the animation and OnReady
                // later waits on _checkNextRecommendFinish.
                CheckNextLesson();
                unitFinishReward.isReceived = true;
                
                var numSlotWidget = new NumSlotWidget(coinNumCom.GetChild("numSlot").asCom);
                var homeProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                // The counter first shows the balance without the reward, and the reward is added
                // to the profile right after so the end callback can show the new total.
                var profile = homeProxy.model.Get<HomepageUserProfile>();

                var coinNum = profile.coin;
                numSlotWidget.SetNum(coinNum, false);
                coinNumCom.visible = true;
                
                content.visible = true;
                _playGoldAnim = true;
                showMode.SetSelectedIndex(2);
                content.GetTransition("wanKeJiangLi").Play();
                
                AudioUtil.PlaySound("audio/goldReward/礼物星星音效.mp3");
                
                var goldAnimCom = content.GetChild("goldCoinAnim").asCom;
                var addCoinNum = unitFinishReward.coinNum;
                profile.AddCoin(addCoinNum, MediatorName);
                _goldRewardWidget = new GoldRewardAnimWidget(goldAnimCom, numSlotWidget, addCoinNum);
                // Runs when the coins reach the counter: a sound plays, the counter rolls to the
                // updated balance, and after a 2 s pause the widget disappears and calls OnReady.
                _goldRewardWidget.ReceiveCoinEndCallback += async () => 
                {
                    await AudioUtil.PlaySound("audio/goldReward/增加金币.mp3");
                    
                    // 加金币成功
                    numSlotWidget.SetNum(profile.coin, true);
                    coinNumCom.GetTransition("scale").Play();

                    await FSTask.Delay(2000);
                    _goldRewardWidget.PlayAnim("disappear", OnReady);
                    content.GetTransition("bgDisappear").Play();
                };
            }
            else
            {
                // Awaited on this path, so the recommendation is already known and OnReady's wait
                // loop ends at once.
                await CheckNextLesson();
                OnReady();
            }
        }

        /// <summary>
        /// Waits for the recommendation request in 0.5 s steps for at most 3 s (six steps), then
        /// goes straight to the finish view if the learning event is already finished, or to the
        /// upload wait otherwise.
        /// </summary>
        private async void OnReady()
        {
            var waitT = 0f;
            while (!_checkNextRecommendFinish && waitT < 3)
            {
                waitT += 0.5f;
                await FSTask.Delay(500);
            }

            // After a timed-out wait _nextRecommendedUnit is still null, so ShowFinish falls back
            // to the plain finish panel.
            if (IsLearningEventFinish())
            {
                ShowFinish();
            }
            else
            {
                ShowUpload();
            }
        }

        /// <summary>
        /// Closes with result 1, and the tracked mode flag is read after Hide, so it reflects the
        /// page shown at the time of the click.
        /// </summary>
        protected void OnClickBtnRedo()
        {
            HotLog.LogTrack(MediatorName, "OnClick btnRedo");
            
            Window.result = 1;
            Window.Hide();
            
            var unit = _appProxy.GetLearningUnit();
            UniversalEventTrack.TrackCodingMortonCompletePageClick(showMode?.selectedIndex == 0, unit, "review");
        }
        
        /// <summary>
        /// The leave-class check is awaited before closing, and its result is only logged; the
        /// popup closes with result 0 either way.
        /// </summary>
        protected async void OnClickBtnExit()
        {
            HotLog.LogTrack(MediatorName, "OnClick btnBack");
            
            var result = await _courseProxy.CheckLeaveClassUnit(true);
            HotLog.LogTrack(MediatorName, $"CheckLeaveClassUnit ret:{result}");

            Window.result = 0;
            Window.Hide();
            
            var learningUnit = _appProxy.GetLearningUnit();
            UniversalEventTrack.TrackCodingMortonCompletePageClick(showMode?.selectedIndex == 0, learningUnit, "exit");
        }
        
        /// <summary>
        /// Undoes OnRegisterCommon and RegisterView: the static flag, the popup subscription, the
        /// app status, the gold widget, the bubble with its root listener, and the spines.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");

            base.OnRemove();
            IsVisible = false;
            UIPopup.OnPopupShow -= HandlePopupShow;
            _appProxy.Status = _oldStatus;
            _goldRewardWidget?.Dispose();
            
            if (null != _ObMatchBubbleCom)
            {
                // The root listener must be removed before the bubble is disposed, or a later
                // click would run the handler for a popup that is gone.
                if (_bubbleListenerAdded)
                {
                    GRoot.inst.onClick.Remove(OnClickAnywhereToHideBubble);
                    _bubbleListenerAdded = false;
                }
                _ObMatchBubbleCom.Dispose();
                _ObMatchBubbleCom = null;
            }
            
            RemoveSpine();
        }

        /// <summary>
        /// Disposes any spine still loaded, and subclasses can override it to release extra
        /// effects.
        /// </summary>
        protected virtual void RemoveSpine()
        {
            if (caidaiSpine != null)
            {
                caidaiSpine.Dispose();
                caidaiSpine = null;
            }
            
            if (lightSpine != null)
            {
                lightSpine.Dispose();
                lightSpine = null;
            }
            
            if (loadingSpine != null)
            {
                loadingSpine.Dispose();
                loadingSpine = null;
            }
        }
        
        /// <summary>
        /// Replaces the celebration spines after a 0.5 s delay and plays the completion music; it
        /// is not awaited, so ShowFinish goes on at once.
        /// </summary>
        private async void LoadSpine()
        {
            if (caidaiSpine != null)
            {
                caidaiSpine.Dispose();
                caidaiSpine = null;
            }
            if (lightSpine != null)
            {
                lightSpine.Dispose();
                lightSpine = null;
            }
            await FSTask.Delay(500);
            
            caidaiSpine = UISpineLoader.LoadSpine(caidaiLoader, "prefab/eff_caidai.prefab");
            lightSpine = UISpineLoader.LoadSpine(lightLoader, "prefab/unit_finish.prefab");
            
            AudioModule.PlaySound("audio/manfen.mp3", AudioChannel.Music);
        }

        /// <summary>
        /// Plays the fail panel's exit transition, hides it after 250 ms and closes the popup with
        /// result 0.
        /// </summary>
        private async void QuitUpload()
        {
            HotLog.LogTrack(MediatorName, "Click cancel upload learning event");
            
            fail.GetTransition("t1").Play();
            await FSTask.Delay(250);
            
            fail.visible = false;
            
            Window.result = 0;
            Window.Hide();
        }

        /// <summary>
        /// Re-checks the learning event after the fail panel's exit transition: finished goes to
        /// ShowFinish, otherwise another upload wait starts.
        /// </summary>
        private async void RetryUpload()
        {
            HotLog.LogTrack(MediatorName, "Click retry upload learning event");
            
            retryCount += 1;
            fail.GetTransition("t1").Play();
            await FSTask.Delay(250);
            fail.visible = false;
            
            if (IsLearningEventFinish())
            {
                ShowFinish();
            }
            else
            {
                ShowUpload();
            }
        }

        /// <summary>
        /// Shows the uploading panel with a loading spine and polls the learning event every 100 ms
        /// for at most 10 s of real time, then hides the panel and disposes its spine.
        /// </summary>
        protected async void ShowUpload()
        {
            upload.visible = true;
            upload.GetTransition("t0").Play();
            
            if (loadingSpine != null)
            {
                loadingSpine.Dispose();
                loadingSpine = null;
            }
            loadingSpine = UISpineLoader.LoadSpine(loadingLoader, "prefab/eff_loading_hardware.prefab");

            var start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - start < 10 && !IsLearningEventFinish())
            {
                await FSTask.Delay(100);
            }

            upload.GetTransition("t1").Play();
            await FSTask.Delay(250);
            upload.visible = false;
            
            if (loadingSpine != null)
            {
                loadingSpine.Dispose();
                loadingSpine = null;
            }
            
            // The state is checked once more because the loop also ends on timeout, and only a
            // still-unfinished event leads to the fail panel.
            if (IsLearningEventFinish())
            {
                ShowFinish();
            }
            else
            {
                ShowFail();
            }
        }

        /// <summary>
        /// Leaves the user to choose between QuitUpload and RetryUpload.
        /// </summary>
        private void ShowFail()
        {
            fail.visible = true;
            fail.GetTransition("t0").Play();
        }

        /// <summary>
        /// Shows one of two endings: with a recommended unit, the recommend popup is opened and
        /// this popup is closed; without one, the finish content is shown here.
        /// </summary>
        protected virtual async void ShowFinish()
        {
            LoadSpine();
            
            if (_nextRecommendedUnit != null)
            {
             
                LeaveClassRecommendUnit toUnit = _nextRecommendedUnit;
                var date = TimeUtil.TimeStampMillisecondsToDateTime(toUnit.courseTime);
                string unlockTime = date.ToString("yyyy年MM月dd日 HH:mm 解锁");

                object[] args = {
                    "学科：" + toUnit.subjectName,
                    string.Format("项目信息：L{0}-{1}", toUnit.courseLevel, toUnit.unitName),
                    unlockTime,
                    toUnit.isUnlock,
                    true, // 以后结束课程需要弹框询问
                    toUnit
                };
                var ret = await Facade.ShowWindowAsync("PopupLeaveClassRecommend.Main", args);

                // Result 1 stores the recommended unit as the location to open, in the app proxy
                // or the lesson proxy model depending on GlobalDefine.UseUniversal.
                if (ret == 1)
                {
                    LocationUnitData unitData = new LocationUnitData();
                    unitData.subjectId = toUnit.subjectId;
                    unitData.templateId = toUnit.templateId;
                    unitData.levelId = toUnit.courseId;
                    unitData.unitId = toUnit.unitId;
                    unitData.autoEnter = toUnit.isUnlock;
                    unitData.unlocked = toUnit.isUnlock;
                    unitData.courseCategoryId = toUnit.courseCategoryId;
                    unitData.isHere = true;

                    if (!GlobalDefine.UseUniversal)
                    {
                        _appProxy.LocationUnit = unitData;
                    }
                    else
                    {
                        var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                        lessonProxy.model.locationUnit = unitData;
                    }
                }

                // This popup closes with result 0 whatever the recommend popup returned.
                var window = (ViewComponent as Runtime.PopupWindow);
                window.result = 0;
                window.Hide();

                // A result of 0 from a manual hide stores the current time in seconds under a
                // per-user key.
                if (ret == 0 && PopupLeaveClassRecommendMediator.MannualHide)
                {
                    var key = $"ClickRecommendCancel_{_appProxy.UserId}";
                    PlayerPrefs.SetString(key, TimeUtil.GetTimestampSecond().ToString());
                    PlayerPrefs.Save();
                }
            }
            else
            {
                // The practice page is forced on again because the gold path switched it off.
                content.visible = true;
                _praticeCtl.SetSelectedPage("true");
            
                if (!string.IsNullOrEmpty(qrUrl))
                {
                    showMode.SetSelectedIndex(0);
                    content.GetTransition(_playGoldAnim ? "finishQrCode2" : "finishQrCode").Play();
                }
                else
                {
                    showMode.SetSelectedIndex(1);
                    content.GetTransition(_playGoldAnim ? "finishNoCode2" : "finishNoCode").Play();
                }
                
                var learningUnit = _appProxy.GetLearningUnit();
                // The two virtual flags let subclasses add reward details to the show event, and
                // the mode check reports whether the QR layout was used.
                UniversalEventTrack.TrackCodingMortonCompletePageShow(showMode.selectedIndex == 0, learningUnit, TrackWeeklyFinishRewardAvailable, TrackStageRewardShow);
            }
        }

        /// <summary>
        /// Reads the learning proxy's flag each time it is called, which the polling loops need.
        /// </summary>
        protected bool IsLearningEventFinish()
        {
            var result = _courseProxy.LearningProxy.IsLearningEventFinish;
            return result;
        }

        protected virtual bool TrackWeeklyFinishRewardAvailable
        {
            get { return false; }
        }

        protected virtual bool TrackStageRewardShow
        {
            get { return false; }
        }

        /// <summary>
        /// Stores the recommended unit (null if none) and then raises the finish flag, so a poller
        /// that sees the flag also sees the unit.
        /// </summary>
        private async FSTask<LeaveClassRecommendUnit> CheckNextLesson()
        {
            var ret = await _courseProxy.GetNextRecommendedLesson(true);
            _nextRecommendedUnit = ret;
            _checkNextRecommendFinish = true;
            HotLog.LogTrack(MediatorName, $"GetNextRecommendedLesson ret is null? {ret == null}");
            return ret;
        }

        /// <summary>
        /// Does nothing without a bubble or after it was dismissed, and attaches the root-click
        /// dismiss handler at most once.
        /// </summary>
        protected void ShowObMatchBubble()
        {
            if (null == _ObMatchBubbleCom || _OjMatchBubbleShowed) return;
            _ObMatchBubbleCom.visible = true;
            
            if (!_bubbleListenerAdded)
            {
                _bubbleListenerAdded = true;
                GRoot.inst.onClick.Add(OnClickAnywhereToHideBubble);
            }
        }

        /// <summary>
        /// Any click on the root hides the bubble for good in this showing and detaches itself.
        /// </summary>
        private void OnClickAnywhereToHideBubble()
        {
            _bubbleListenerAdded = false;
            _OjMatchBubbleShowed = true;
            GRoot.inst.onClick.Remove(OnClickAnywhereToHideBubble);
            if (null != _ObMatchBubbleCom) _ObMatchBubbleCom.visible = false;
        }

        /// <summary>
        /// Fills one practice item: the type page comes from the chapter's itemType, and the state
        /// page and label follow from ended, finished, business type and platform, in that order of
        /// precedence.
        /// </summary>
        protected void RenderPracticeItem(GObject item, MortonUnitChapter chapterData)
        {
            item.data = chapterData;
            var stateCtl = item.asCom.GetController("state");
            var typeCtl = item.asCom.GetController("type");
            typeCtl.SetSelectedPage(chapterData.itemType.ToString());

            item.asCom.GetChild("name").asTextField.text = chapterData.name;
            // An ended chapter uses the finish page with the "ended" label, whatever its finished
            // flag says.
            if (chapterData.ended)
            {
                stateCtl.SetSelectedPage("finish");
                item.asCom.GetChild("stateTxt").asTextField.text = "已结束";
            }
            else
            {
                stateCtl.SetSelectedPage(chapterData.finished ? "finish" : "normal");
                if (stateCtl.selectedPage == "finish")
                {
                    item.asCom.GetChild("stateTxt").asTextField.text = "已完成";
                }
                if (stateCtl.selectedPage == "normal")
                {
                    item.asCom.GetChild("stateTxt").asTextField.text = "去练习";
                                        
                    // An unfinished OJ match item gets the match label and the shared bubble,
                    // placed at the top centre of its n1 loader.
                    if (chapterData.refBusinessType == RefBusinessType.OJ_MATCH)
                    {
                        var GLoader = item.asCom.GetChild("n1").asLoader;
                        item.asCom.GetChild("stateTxt").asTextField.text = "去比赛";
                        if (null == _ObMatchBubbleCom)
                        {
                            _ObMatchBubbleCom = UIPackage.CreateObjectFromURL("ui://Morton/BubbleCom");
                        }
                        _ObMatchBubbleCom.visible = false;
                        var x = GLoader.x + GLoader.width / 2;
                        var y = GLoader.y;
                        item.asCom.AddChild(_ObMatchBubbleCom);
                        _ObMatchBubbleCom.SetXY(x, y);
                        ShowObMatchBubble();
                    } 
                    // On mobile, chapters that open in the system browser get a label pointing to
                    // a computer, overriding the labels set above.
                    if (UnityEngine.Application.isMobilePlatform && chapterData.refBusiness.refOpenType == RefBusinessOpenType.SYSTEM_BROWSER)
                    {
                        var text = "去电脑端练习";
                        if (chapterData.refBusinessType == RefBusinessType.OJ_MATCH)
                        {
                            text = "去电脑端完成";
                        }
                        item.asCom.GetChild("stateTxt").asTextField.text = text;
                    }
                }
            }

            // Set rather than Add, so recycled list items keep a single click handler.
            item.onClick.Set(OnClickPracticeItem);
        }

        /// <summary>
        /// List renderer: maps the row index to the chapter and delegates to the overload above.
        /// </summary>
        private void RenderPracticeItem(int index, GObject item)
        {
            var practiceData = _practiceChapters[index];
            RenderPracticeItem(item, practiceData);
        }

        /// <summary>
        /// Tracks the click with a tag chosen from the business type, where anything that is not OJ
        /// or OJ match counts as typing, then asks the lesson proxy to open the chapter.
        /// </summary>
        private async void OnClickPracticeItem(EventContext context)
        {
            var chapterData = (context.sender as GObject)?.data as MortonUnitChapter;
            HotLog.LogTrack(MediatorName, "OnClickPracticeItem: " + chapterData?.name);
            
            var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
            var learningUnit = _appProxy.GetLearningUnit();
            var itemType = "afterClassContent_typing";
            switch (chapterData.refBusinessType)
            {
                case RefBusinessType.OJ: itemType = "afterClassContent_OJ"; break;
                case RefBusinessType.OJ_MATCH: itemType = "afterClassContent_OJgame"; break;
                default: itemType = "afterClassContent_typing"; break;
            }
            UniversalEventTrack.TrackCodingMortonCompletePageClick(showMode?.selectedIndex == 0, learningUnit, itemType);
            await lessonProxy.EnterPracticeChapter(learningUnit.subjectId, chapterData);
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Notifications not listed are ignored.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "APP_RESUME":
                    HandleAppResume();
                    break;
                
                case "EVENT_VIEWTASK_STATUS_CHANGED":
                    HandleViewTaskStatusChanged(notification.Body as ViewRequestTask);
                    break;
            }
        }

        /// <summary>
        /// Queues a lesson refresh only when there is lesson data and practice may still change,
        /// and at most once per 10 s of real time.
        /// </summary>
        private void HandleAppResume()
        {
            var learningUnit = _appProxy.GetLearningUnit();
            var lessonData = learningUnit != null ? learningUnit.lessonLevelUnitData : null;
            // True when OJ and typing do not both have a non-zero status, or when the OJ match has
            // started.
            if (lessonData != null && (!(lessonData.ojInfo.status != 0 && lessonData.typingInfo.status != 0) || lessonData.ojMatchInfo.status == OJMatchStatus.STARTED))
            {
                if (Time.realtimeSinceStartup - _practiceUpdateTime > 10)
                {
                    _practiceUpdateTime = Time.realtimeSinceStartup;
                    var unitUser = lessonData.unitUser;
                    ViewTaskQueue.Instance.Add(new NormalLessonLevelTask(this, unitUser.subjectId, unitUser.courseCategoryId, unitUser.templateId, unitUser.courseId), true);
                }
            }
        }
        
        /// <summary>
        /// Reacts only to successful lesson-level tasks, whatever mediator queued them, and
        /// re-applies the same condition as HandleAppResume.
        /// </summary>
        private void HandleViewTaskStatusChanged(ViewRequestTask viewRequestTask)
        {
            var lessonTask = viewRequestTask as NormalLessonLevelTask;
            if (lessonTask != null)
            {
                if (viewRequestTask.status == RequestTask.Status.Success)
                {
                    var learningUnit = _appProxy.GetLearningUnit();
                    var lessonData = learningUnit != null ? learningUnit.lessonLevelUnitData : null;
                    if (lessonData != null && (!(lessonData.ojInfo.status != 0 && lessonData.typingInfo.status != 0) || lessonData.ojMatchInfo.status == OJMatchStatus.STARTED))
                    {
                        var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                        var lessonLevelsModel = lessonProxy.model.Get<NormalLessonLevelsModel>();
                        if (lessonLevelsModel != null)
                        {
                            // The unit data is replaced only when the refreshed model has this
                            // level and unit, otherwise the old data is kept.
                            var level = lessonLevelsModel.GetLevel(learningUnit.levelId);
                            var unit = level?.GetUnit(learningUnit.unitId);
                            if (unit != null) learningUnit.lessonLevelUnitData = unit;
                        }
                        var practiceChapters = learningUnit != null ? learningUnit.detailInfo?.GetPracticeChapters() : null;
                        // The new chapter list is built before UpdatePractices reads it.
                        _practiceChapters = lessonProxy.GetValidPracticeChapters(learningUnit != null ? learningUnit.lessonLevelUnitData : null, practiceChapters);
                        UpdatePractices();
                    }
                }
            }
        }

        /// <summary>
        /// On refresh the list shows at most three items, for example five valid chapters give
        /// three rows.
        /// </summary>
        protected virtual void UpdatePractices()
        {
            if (_practiceChapters != null)
            {
                _practiceList.numItems = Mathf.Min(3, _practiceChapters.Count);
            }
        }

        /// <summary>
        /// Events for this popup itself are ignored, and for other popups only a hide is handled.
        /// </summary>
        protected virtual void HandlePopupShow(UIPopup popup, bool show)
        {
            if (popup.Component == ViewComponent)
            {
                // popup == this.Mediator
            }
            else
            {
                if (show)
                {
                    return;
                }
            
                // Closing the web-view popup counts as a return from practice and triggers the
                // same throttled refresh as an app resume.
                if (popup.ViewName == "PopupWebView.Common")
                {
                    HandleAppResume();
                }
            }
        }
    }
}
