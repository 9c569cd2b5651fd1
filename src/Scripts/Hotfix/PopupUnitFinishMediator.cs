/*
 * Runs the full-screen popup shown when a unit finishes, from optional gold reward through upload
 * wait to the finish or recommendation step. OnRegister saves and replaces the app status, draws a
 * QR code when the first argument is a string, and starts fetching the next recommended unit, in
 * parallel with the coin animation or awaited when there is no reward. OnReady then waits briefly
 * for that fetch and branches on the learning-event flag: ShowFinish, or ShowUpload, which polls
 * up to 10 seconds before falling back to the fail panel with quit and retry. OnRemove restores
 * the saved status and disposes every spine effect.
 */
using System;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using QRCodeTool;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using Object = UnityEngine.Object;
using SensorsAnalytics;
using UnityEngine;

namespace Scripts.Hotfix
{
    [View("PopupUnitFinish.Morton")]
    public class PopupUnitFinishMediator : VeryMediator
    {
        public override string MediatorName => "PopupUnitFinishMediator";

        /// <summary>
        /// Static flag set in OnRegister and cleared in OnRemove, so other code can ask whether
        /// this popup is currently up.
        /// </summary>
        public static bool IsVisible;
        private GLoader qrcode;
        private string qrUrl;
        private GButton btnBack;
        private GButton btnRedo;
        private GLoader3D caidaiLoader;
        private UISpineLoader caidaiSpine;
        private GLoader3D lightLoader;
        private UISpineLoader lightSpine;
        private GLoader3D loadingLoader;
        private UISpineLoader loadingSpine;
        private GComponent upload;
        private GComponent fail;
        private GComponent content;
        private Controller showMode;
        /// <summary>
        /// Reset to zero on each register and incremented on each retry click.
        /// </summary>
        private int retryCount;
        /// <summary>
        /// Set only when the recommendation request returns without throwing; OnReady polls it, so
        /// a failed request leaves it false and OnReady gives up after its three-second cap.
        /// </summary>
        private bool _checkNextRecommendFinish = false;
        private CourseProxy _courseProxy;
        private AppProxy _appProxy;
        /// <summary>
        /// Captured in OnRegister before the status is switched to UnitFinish, and written back in
        /// OnRemove.
        /// </summary>
        private AppStatus _oldStatus;
        /// <summary>
        /// Decides ShowFinish's branch: null shows this popup's own finish content, non-null opens
        /// the recommendation window instead.
        /// </summary>
        private LeaveClassRecommendUnit _nextRecommendedUnit;
        /// <summary>
        /// Created only in the reward branch, hence the null-conditional dispose in OnRemove.
        /// </summary>
        private GoldRewardAnimWidget _goldRewardWidget;
        private PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            PopupWindow window = ViewComponent as PopupWindow;
            // The empty handler means no show animation is played from here; what becomes visible
            // is set later by OnRegister.
            window.onShowAnimation = (pop) =>
            {
            };
            window.bringToFontOnClick = false;
            ViewComponent.MakeFullScreen();

            GComponent contentPane = window.contentPane;
            content = contentPane.GetChild("content").asCom;
            qrcode = content.GetChildByPath("qrCode.qrcode").asLoader;

            btnRedo = content.GetChild("btnRedo").asButton;
            // Result 1 marks the redo path, as opposed to 0 used by exit, quit and the
            // recommendation path; the tracking flag is true only when the QR-code mode (index 0)
            // was shown.
            btnRedo.onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, "OnClick btnRedo");
                window.result = 1;
                window.Hide();
                var unitItem = _appProxy.GetLearningUnit();
                UniversalEventTrack.TrackCodingMortonCompletePageClick(showMode.selectedIndex == 0, unitItem, "review");
            });
            btnBack = content.GetChild("btnBack").asButton;
            // The window stays open until CheckLeaveClassUnit returns; its return value is only
            // logged and does not change the result of 0.
            btnBack.onClick.Add(async () =>
            {
                HotLog.LogTrack(MediatorName, "OnClick btnBack");
                int ret = await _courseProxy.CheckLeaveClassUnit(true);
                HotLog.LogTrack(MediatorName, $"CheckLeaveClassUnit ret:{ret}");
                window.result = 0;
                window.Hide();
                var unitItem = _appProxy.GetLearningUnit();
                UniversalEventTrack.TrackCodingMortonCompletePageClick(showMode.selectedIndex == 0, unitItem, "exit");
            });
            
            caidaiLoader = contentPane.GetChild("caidai").asLoader3D;
            lightLoader = contentPane.GetChild("light").asLoader3D;

            upload = contentPane.GetChild("upload").asCom;
            fail = contentPane.GetChild("fail").asCom;
            loadingLoader = upload.GetChild("loading").asLoader3D;
            var btnQuit = fail.GetChild("btnQuit").asButton;
            var btnRetry = fail.GetChild("btnRetry").asButton;
            
            btnQuit.onClick.Add(QuitUpload);
            btnRetry.onClick.Add(RetryUpload);
            
            showMode = content.GetController("mode");
        }

        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            IsVisible = true;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // The previous status must be read before it is overwritten, otherwise OnRemove could
            // not restore it.
            _oldStatus = _appProxy.Status;
            _appProxy.Status = AppStatus.UnitFinish;

            _courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            //报告数据(当前项目完成)
            var unitItem = _appProxy.GetLearningUnit();
            // A missing unit or missing lesson data leaves the reward null, which selects the
            // "false" gold page and the no-reward branch.
            var lessonData = unitItem?.lessonLevelUnitData;
            ChallengeReward unitFinishReward = null;
            if (lessonData != null)
            {
                LessonUnitUser unitUser = lessonData.unitUser;
                LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                // 获取项目完成的金币数据
                GoldRewardDataItem goldRewardData = lessonProxy.model.GetGoldRewardData(unitUser.subjectId, unitUser.classId,
                      unitUser.templateId, unitUser.courseId, unitUser.unitId);
                // 项目完成的金币数据
                unitFinishReward = goldRewardData?.unitFinishReward;
            }

            qrUrl = string.Empty;
            // Index -1 clears the mode so no page shows until the reward or finish step chooses 0,
            // 1 or 2.
            showMode.SetSelectedIndex(-1);
            // Only a string first argument produces a QR code; otherwise qrUrl stays empty and
            // ShowFinish later picks the no-code mode.
            if (args != null && args.Length > 0 && args[0] is string)
            {
                qrUrl = (string) args[0];
                Debug.Log("qrUrl = " + qrUrl);
                
                var tex = QRCode.Encode(qrUrl, 230);
                qrcode.texture = new NTexture(tex);
            }

            // Every panel is hidden and the per-show state is reset because the same mediator
            // instance can be registered again.
            upload.visible = false;
            fail.visible = false;
            content.visible = false;
            retryCount = 0;

            _nextRecommendedUnit = null;
            _checkNextRecommendFinish = false;
            
            GComponent coinNumCom = Window.contentPane.GetChild("coinNumWidget").asCom;
            coinNumCom.visible = false;
            Window.contentPane.GetController("gold").SetSelectedPage(unitFinishReward != null ? "true" : "false");
            // Plays the reward only when it was hit and not yet received; for example isHit true
            // with isReceived true falls to the else branch and skips the animation.
            if(unitFinishReward != null && unitFinishReward.isHit && !unitFinishReward.isReceived)
            {
                // Deliberately not awaited, so the fetch runs during the animation and OnReady
                // later polls its completion flag.
                CheckNextLesson(); // 领取动画过程中，预请求获取下一个项目单元
                
                // Marked received before the animation starts, so a later register with the same
                // data takes the no-reward branch.
                unitFinishReward.isReceived = true;
                NumSlotWidget numSlotWidget = new NumSlotWidget(coinNumCom.GetChild("numSlot").asCom);
                HomepageProxy homeProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
                HomepageUserProfile profile = homeProxy.model.Get<HomepageUserProfile>();
                int coinNum = profile.coin;
                // The slot first shows the balance before the reward; with 100 coins and a reward
                // of 20 it shows 100 now and 120 after the receive callback, since AddCoin runs
                // below.
                numSlotWidget.SetNum(coinNum);
                coinNumCom.visible = true;
                
                content.visible = true;
                showMode.SetSelectedIndex(2);
                content.GetTransition("wanKeJiangLi").Play();
                AudioUtil.PlaySound("audio/goldReward/礼物星星音效.mp3");

                //1. 金币动画播放
                GComponent goldAnimCom = content.GetChild("goldCoinAnim").asCom;
                int addCoinNum = unitFinishReward.coinNum;
                profile.AddCoin(addCoinNum, MediatorName);
                _goldRewardWidget = new GoldRewardAnimWidget(goldAnimCom, numSlotWidget, addCoinNum);

                // Chain after the coins land: the sound is awaited, the slot rolls to the new
                // total and scales, a 2000 ms pause follows, then the widget's disappear animation
                // calls OnReady.
                _goldRewardWidget.ReceiveCoinEndCallback += async () =>
                {
                    await AudioUtil.PlaySound("audio/goldReward/增加金币.mp3");
                    numSlotWidget.SetNum(profile.coin, true);
                    coinNumCom.GetTransition("scale").Play();

                    await FSTask.Delay(2000);
                    // 播放自身界面disappear
                    PlayCompleteCallback callback = () =>
                    {
                        OnReady();
                    };
                    _goldRewardWidget.PlayAnim("disappear", callback);
                };
            }
            else // 没有获得金币
            {
                // Awaited here, so the flag is normally set before OnReady; if the fetch threw,
                // OnReady still waits its full cap.
                await CheckNextLesson();
                OnReady();
            }
        }


        private async void OnReady()
        {
            
            // Each pass adds 0.5 and waits 500 ms, so it exits after at most six passes, about
            // three seconds, even if the fetch never finishes.
            var waitT = 0f;
            while (!_checkNextRecommendFinish && waitT < 3)
            {
                waitT += 0.5f;
                await FSTask.Delay(500);
            }

            if (IsLearningEventFinish())
            {
                ShowFinish();
            }
            else
            {
                ShowUpload();
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            // The base removal runs first, then the static flag and app status are restored and
            // all disposable effects are released.
            base.OnRemove();
            IsVisible = false;
            _appProxy.Status = _oldStatus;
            _goldRewardWidget?.Dispose();
            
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
        /// Called without await from ShowFinish, so the effects load 500 ms later while the
        /// recommendation window may already be opening.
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
            caidaiSpine = UISpineLoader.LoadSpine(caidaiLoader, $"prefab/eff_caidai.prefab");
            lightSpine = UISpineLoader.LoadSpine(lightLoader, $"prefab/unit_finish.prefab");

            AudioModule.PlaySound("audio/manfen.mp3", AudioChannel.UI);
        }
        
        private async void QuitUpload()
        {
            HotLog.LogTrack(MediatorName, "Click cancel upload learning event");
            fail.GetTransition("t1").Play();

            // The 250 ms wait lets the fail panel's t1 transition play before the panel is hidden
            // and the window closes with result 0.
            await FSTask.Delay(250);
            fail.visible = false;
            Window.result = 0;
            Window.Hide();
        }

        private async void RetryUpload()
        {
            HotLog.LogTrack(MediatorName, "Click retry upload learning event");
            // A retry re-checks the flag and, if the event is still unfinished, starts another
            // full 10-second upload wait.
            retryCount++;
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

        private async void ShowUpload()
        {
            upload.visible = true;
            upload.GetTransition("t0").Play();

            if (loadingSpine != null)
            {
                loadingSpine.Dispose();
                loadingSpine = null;
            }
            loadingSpine = UISpineLoader.LoadSpine(loadingLoader, $"prefab/eff_loading_hardware.prefab");

            // Real time since startup is used so the 10-second cap does not depend on time scale;
            // the loop polls every 100 ms and exits early once the event is finished.
            float start = Time.realtimeSinceStartup;
            while (Time.realtimeSinceStartup - start < 10 && !IsLearningEventFinish() )
            { // 在10s内 未上传成功则 弹出失败
                await FSTask.Delay(100);
            }
            
            // The flag is checked again after the exit transition, because it may turn true during
            // the 250 ms fade.
            upload.GetTransition("t1").Play();
            
            await FSTask.Delay(250);
            upload.visible = false;
            if (loadingSpine != null)
            {
                loadingSpine.Dispose();
                loadingSpine = null;
            }

            if (IsLearningEventFinish())
            {
                ShowFinish();
            }
            else
                ShowFail();
        }

        private void ShowFail()
        {
            fail.visible = true;
            fail.GetTransition("t0").Play();
        }

        private async void ShowFinish()
        {
            LoadSpine();

            if (_nextRecommendedUnit != null)
            {
                // 直接弹下一项目提示推荐页面
                var toUnit = _nextRecommendedUnit;
                // The millisecond timestamp is turned into a local date label that the
                // recommendation window shows as the unlock time.
                var date = TimeUtil.TimeStampMillisecondsToDateTime(toUnit.courseTime);
                string unlockTime = date.ToString("yyyy年MM月dd日 HH:mm 解锁");
                // The recommendation window reads these by position: subject label, unit label,
                // unlock time, unlock state, the progression flag, then the unit itself.
                object[] args = {"学科：" + toUnit.subjectName,
                    $"项目信息：L{toUnit.courseLevel}-{toUnit.unitName}",
                    unlockTime,
                    toUnit.isUnlock,
                    true,   // 必然递进，无需展示巩固推荐
                    toUnit};
                var ret = await Facade.ShowWindowAsync("PopupLeaveClassRecommend.Main", args);
                // Only result 1 stores the target unit; where it goes depends on
                // GlobalDefine.UseUniversal, either the app proxy or the lesson model.
                if (ret == 1)
                { // 设置跳转项目地址
                    LocationUnitData locationUnit = new LocationUnitData();
                    locationUnit.subjectId = toUnit.subjectId;
                    locationUnit.templateId = toUnit.templateId;
                    locationUnit.levelId = toUnit.courseId;
                    locationUnit.unitId = toUnit.unitId;
                    locationUnit.autoEnter = toUnit.isUnlock;
                    locationUnit.unlocked = toUnit.isUnlock;
                    locationUnit.courseCategoryId = toUnit.courseCategoryId;
                    locationUnit.isHere = true;
                    
                    if (!GlobalDefine.UseUniversal)
                    {
                        _appProxy.LocationUnit = locationUnit;
                    }
                    else
                    {
                        var lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                        lessonProxy.model.locationUnit = locationUnit;
                    }
                }

                // This popup is hidden with result 0 whatever the recommendation window returned.
                PopupWindow window = ViewComponent as PopupWindow;
                window.result = 0;
                window.Hide();
                // A manual close (result 0 with MannualHide set) stores the current time in
                // seconds under a key per user, and Save writes PlayerPrefs to disk at once.
                if (ret == 0 && PopupLeaveClassRecommendMediator.MannualHide)
                    // 记录手动关闭项目推荐的记录
                {
                    string timeKey = $"ClickRecommendCancel_{_appProxy.UserId}";
                    PlayerPrefs.SetString(timeKey, TimeUtil.GetTimestampSecond().ToString());
                    PlayerPrefs.Save();
                }
            }
            else
            {
                content.visible = true;
                // Mode 0 is the QR-code finish page and mode 1 the one without a code; mode 2 is
                // used only by the reward animation.
                if (!string.IsNullOrEmpty(qrUrl))
                {
                    showMode.SetSelectedIndex(0);
                    content.GetTransition("finishQrCode").Play();
                }
                else
                {
                    showMode.SetSelectedIndex(1);
                    content.GetTransition("finishNoCode").Play();
                }
                
                var unitItem = _appProxy.GetLearningUnit();
                UniversalEventTrack.TrackCodingMortonCompletePageShow(showMode.selectedIndex == 0, unitItem);
            }
        }
        
        private bool IsLearningEventFinish()
        {
            return _courseProxy.LearningProxy.IsLearningEventFinish;
        }

        /// <summary>
        /// Returns the recommended unit or null; an exception is caught and logged, so the caller
        /// sees null and the finish flag stays unset.
        /// </summary>
        private async FSTask<LeaveClassRecommendUnit> CheckNextLesson()
        {
            LeaveClassRecommendUnit recommendedLesson = null;
            try
            {
                // 获取下一推荐课程
                recommendedLesson = await _courseProxy.GetNextRecommendedLesson(true);
                _nextRecommendedUnit = recommendedLesson;
                _checkNextRecommendFinish = true;
                HotLog.LogTrack(MediatorName, $"GetNextRecommendedLesson ret is null? {recommendedLesson == null}");
            }
            catch (Exception e)
            {
                HotLog.Error($"CheckNextLesson Got FAIL={recommendedLesson == null}");
                HotLog.Error(e);
            }
            
            return recommendedLesson;
        }
    }
}
