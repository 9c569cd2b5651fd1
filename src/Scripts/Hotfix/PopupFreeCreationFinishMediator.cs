/*
 * Shows the completion popup for a finished creation unit. It can draw a QR code for a string
 * first argument, waits for the learning event upload, and ends in a loading, failure (quit or
 * retry) or finished view with celebration animations. While registered it sets AppProxy.Status to
 * UnitFinish, and OnRemove restores the earlier status and disposes the Spine loaders. Without a
 * second argument it first fetches the next recommended unit. If one exists, ShowFinish opens the
 * recommendation window and hides this popup instead of showing its own content. window.result is
 * 1 after Redo and 0 on the other exits.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using QRCodeTool;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupFreeCreationFinish.Morton")]
    public class PopupFreeCreationFinishMediator : VeryMediator
    {
        public override string MediatorName => "PopupFreeCreationFinishMediator";

        // 扫码
        GLoader qrcode;
        string qrUrl;
        
        // 下面按钮
        GButton btnBack;
        GButton btnRedo;
        
        PopupWindow Window => ViewComponent as PopupWindow;
        
        // 动效
        GLoader3D caidaiLoader;
        UISpineLoader caidaiSpine;
        GLoader3D lightLoader;
        UISpineLoader lightSpine;
        
        // 上传
        GLoader3D loadingLoader;
        UISpineLoader loadingSpine;
        GGraph bg;
        GComponent upload;
        GComponent fail;
        GComponent content;
        /// <summary>
        /// Counts retries for this showing. It is reset in OnRegister and only incremented in
        /// RetryUpload.
        /// </summary>
        int retryCount = 0;
        // workcode页面
        Controller showMode;
        
        /// <summary>
        /// 自由创作页面
        /// </summary>
        private Controller freeCreationMode;

        Proxies.CourseProxy _courseProxy;
        AppProxy _appProxy;
        /// <summary>
        /// Status that was active before this popup, restored in OnRemove.
        /// </summary>
        AppStatus _oldStatus;
        
        /// <summary>
        /// 推荐至该课或项目
        /// </summary>
        private LeaveClassRecommendUnit _nextRecommendedUnit;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            var window = ViewComponent as PopupWindow;
            // An empty handler replaces the window's show animation. The content transitions are
            // played by ShowFinish instead.
            window.onShowAnimation = (pop) => { /*略过*/};
            
            window.bringToFontOnClick = false;
            (ViewComponent as GObject).MakeFullScreen();
            var mainView = window.contentPane;
            
            bg = mainView.GetChild("bg").asGraph;
            content = mainView.GetChild("content").asCom;
            qrcode = content.GetChild("qrcode").asLoader;
            
            btnRedo = content.GetChild("btnRedo").asButton;
            btnRedo.onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, "OnClick btnRedo");
                // Result 1 tells the caller the user chose Redo.
                window.result = 1;
                window.Hide();
            });
            
            btnBack = content.GetChild("btnBack").asButton;
            btnBack.onClick.Add(async() =>
            {
                HotLog.LogTrack(MediatorName, "OnClick btnBack");
                // Hiding waits for CheckLeaveClassUnit to finish. Its return value is only logged.
                int ret = await _courseProxy.CheckLeaveClassUnit(true);
                HotLog.LogTrack(MediatorName, $"CheckLeaveClassUnit ret:{ret}");
                window.result = 0;
                window.Hide();
            });
            
            caidaiLoader = mainView.GetChild("caidai").asLoader3D;
            lightLoader = mainView.GetChild("light").asLoader3D;

            upload = mainView.GetChild("upload").asCom;
            fail = mainView.GetChild("fail").asCom;
            loadingLoader = upload.GetChild("loading").asLoader3D;

            var btnQuit = fail.GetChild("btnQuit").asButton;
            var btnRetry = fail.GetChild("btnRetry").asButton;
            btnQuit.onClick.Add(QuitUpload);
            btnRetry.onClick.Add(RetryUpload);
            
            var btnBackOne = content.GetChild("btnBackOne").asButton;
            btnBackOne.onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, "OnClick btnBackOne");
                window.result = 0;
                window.Hide();
            });
            showMode = content.GetController("mode");
            freeCreationMode = content.GetController("free_creation_mode");
        }

        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _oldStatus = _appProxy.Status;
            _appProxy.Status = AppStatus.UnitFinish;
            _courseProxy =  Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;

            // A string first argument selects mode page 0 and encodes it as a QR texture. Anything
            // else selects page 1.
            if (args != null && args.Length > 0 && args[0] is string) // show qrcode
            {
                showMode.SetSelectedIndex(0);
                qrUrl = (string) args[0];
                Debug.Log("qrUrl = " + qrUrl);
                var tex = QRCode.Encode(qrUrl, 157);
                qrcode.texture = new NTexture(tex);
            }
            else
            {
                showMode.SetSelectedIndex(1);
            }
            
            // Every panel starts hidden except the background. The branch below decides which view
            // appears.
            upload.visible = false;
            fail.visible = false;
            content.visible = false;
            bg.visible = true;
            
            retryCount = 0;
            _nextRecommendedUnit = null;
            
            if (args != null && args.Length > 1)
            {
                // The second argument must be a boxed int or this cast throws. It picks the
                // free_creation_mode page, and the recommendation fetch is skipped, so ShowFinish
                // shows the content view.
                int type = (int)args[1];
                bg.visible = false;
                freeCreationMode.SetSelectedIndex(type);
                ShowFinish();
            }
            else
            {
                freeCreationMode.SetSelectedIndex(0);
                
               // The recommendation is fetched before the upload state is checked, so ShowFinish
               // already knows whether to open the recommendation window.
               _nextRecommendedUnit =  await CheckNextLesson();
                
                if (IsLearningEventFinish())
                {
                    ShowFinish();
                }
                else
                {
                    ShowUpload();
                }
            }
        }
        
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            _appProxy.Status = _oldStatus;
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
        /// Disposes any earlier effects first so repeated calls from ShowFinish do not stack
        /// animations. The effects and sound start after FSTask.Delay(500).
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
            
            AudioUtil.PlaySound("audio/manfen.mp3");
        }

        /// <summary>
        /// Plays the fail panel's exit transition and hides it after FSTask.Delay(250), then closes
        /// with result 0.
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
        /// Re-checks the upload state after the fail panel closes, going to the finished view or
        /// back to waiting.
        /// </summary>
        private async void RetryUpload()
        {
            HotLog.LogTrack(MediatorName, "Click retry upload learning event");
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
        
        /// <summary>
        /// Polls IsLearningEventFinish every FSTask.Delay(100) for up to 10 seconds of real time.
        /// For example, if the event finishes at 3.2 seconds the loop exits on the next poll; if it
        /// never does, the fail panel appears after 10 seconds.
        /// </summary>
        private async void ShowUpload()
        {
            upload.visible = true;
            upload.GetTransition("t0").Play();
            if (loadingSpine != null)
            {
                loadingSpine.Dispose();
                loadingSpine = null;
            }
            loadingSpine = UISpineLoader.LoadSpine(loadingLoader, "prefab/eff_loading_hardware.prefab");

            float waitTime = Time.realtimeSinceStartup;
            
            while (Time.realtimeSinceStartup - waitTime < 10 && IsLearningEventFinish() == false)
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

            if (IsLearningEventFinish())
            {
                ShowFinish();
            }
            else
            {
                ShowFail();
            }
        }
        
        private void ShowFail()
        {
            fail.visible = true;
            fail.GetTransition("t0").Play();
        }

        /// <summary>
        /// LoadSpine is async void and not awaited, so the animations start while the
        /// recommendation window below is shown.
        /// </summary>
        private async void ShowFinish()
        {
            LoadSpine();

            if (_nextRecommendedUnit != null)
            {
                
                var toUnit = _nextRecommendedUnit;
                var date= TimeUtil.TimeStampMillisecondsToDateTime(toUnit.courseTime);
                string unlockTime = date.ToString("yyyy年MM月dd日 HH:mm 解锁");

                // Arguments for the recommendation window, in order: subject label, project label,
                // unlock time text, isUnlock, true, and the unit itself.
                var args = new object[]
                {
                    $"学科：{toUnit.subjectName}",
                    $"项目信息：L{toUnit.courseLevel}-{toUnit.unitName}",
                    unlockTime,
                    toUnit.isUnlock,
                    true,
                    toUnit
                };
                
                int ret = await Facade.ShowWindowAsync("PopupLeaveClassRecommend.Main", args, false);
                // A result of 1 stores a LocationUnitData for the recommended unit. It goes to
                // AppProxy or to LessonProxy's model depending on GlobalDefine.UseUniversal.
                if (ret == 1)
                {
                    //跳转作品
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
                        var lessonProxy=Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                        lessonProxy.model.locationUnit = locationUnit;
                    }
                }

                PopupWindow popupWindow = ViewComponent as PopupWindow;
                popupWindow.result = 0;
                popupWindow.Hide();
                
                // A result of 0 with MannualHide set stores the current timestamp in seconds under
                // a per-user key.
                if (ret == 0 && PopupLeaveClassRecommendMediator.MannualHide)
                {
                    //取消，当前用户点击继续创作，记录一下
                    string key =  $"ClickRecommendCancel_{_appProxy.UserId}";
                    PlayerPrefs.SetString(key, TimeUtil.GetTimestampSecond().ToString());
                    PlayerPrefs.Save();
                }
            }
            else
            {
                content.visible = true;
                Window.contentPane.GetTransition("t0").Play();
                content.GetTransition("t0").Play();
            }
        }

        bool IsLearningEventFinish()
        {
            return _courseProxy.LearningProxy.IsLearningEventFinish;
        }
        
        /// <summary>
        /// 发送完成事件，返回下一项目信息
        /// </summary>
        private async FSTask<LeaveClassRecommendUnit> CheckNextLesson()
        {
            //下一节课获取返回数据，非null表示接收到推荐课程信息，收到则展示，否则展示课程结束页
            LeaveClassRecommendUnit  ret = await _courseProxy.GetNextRecommendedLesson(true);
            // A null result means there is no recommendation, and ShowFinish then shows this
            // popup's own content.
            HotLog.LogTrack(MediatorName, $"GetNextRecommendedLesson ret is null? {ret == null}");
            return ret;
        }
    }
}
