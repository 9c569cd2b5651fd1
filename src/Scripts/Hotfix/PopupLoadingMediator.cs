/*
 * Shows a full-screen loading popup with a progress bar, a title, an optional tips label and a
 * Spine animation, all updated through notifications. When given two or more arguments it also
 * tracks a CourseRequestTask download: the bar's max becomes the task's total bytes, every frame
 * copies the downloaded bytes and the speed into the UI, and the popup closes itself with result 1
 * when the task reports success. EVT_HIDE_POPUP_LOADING closes it from outside and sends a
 * performance event. OnRemove disposes the animation and drops the per-frame and status
 * subscriptions.
 */
using PureMVC.Interfaces;
using System;
using UnityEngine;
using UnityEngine.UI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using FairyGUI;
using FairyGUI.Utils;
using Common;
using Scripts.Hotfix.Proxies;
using Spine.Unity;
using VeryFS.Utilities.Async;
using Scripts.Application;
using Newtonsoft.Json;

namespace Scripts.Hotfix
{
    public class LoadingData
    {
        public string title;
        public string tip;
        /// <summary>
        /// -1 means "leave progress alone"; EVT_UPDATE_UI_LOADING_DATA applies progress only when
        /// it is 0 or more.
        /// </summary>
        public double progress = -1;
        /// <summary>
        /// A null title or tip leaves the current text unchanged when EVT_UPDATE_UI_LOADING_DATA is
        /// handled.
        /// </summary>
        public LoadingData(double progress, string title, string tip = null)
        {
            this.progress = progress;
            this.title = title;
            this.tip = tip;
        }
    }

    [View("PopupLoading.Common")]
    public class PopupLoadingMediator : VeryMediator
    {
        public const string Name = "PopupLoadingMediator";
        public override string MediatorName => Name;

        /// <summary>
        /// True while this popup or the common-code loading popup is shown; _isShow is static, so
        /// callers need no instance.
        /// </summary>
        public static bool IsVisible { get { return _isShow || PopupCommonCodeLoadingMediator.IsVisible; } }

        private GProgressBar _progressBar;
        private GTextField _title;
        private GLoader _loader;
        /// <summary>
        /// Stays null when the prefab has no "tips" child, and every write checks for that.
        /// </summary>
        private GLabel _tips;
        private GLoader3D spineLoader;
        private UISpineLoader spine;
        private static bool _isShow;
        private GButton btn_return;

        public PopupWindow Window => ViewComponent as PopupWindow;
        /// <summary>
        /// The download being tracked; only CheckDownload sets it, otherwise it is null.
        /// </summary>
        CourseRequestTask _requestTask;
        UnitItemMoton _unitCfg;
        public override void OnCreate()
        {
            HotLog.LogTrack(this.MediatorName, "OnCreate");
            Window.onShowAnimation = (pop) =>
            {
            };
            ((GObject)ViewComponent).MakeFullScreen();
            _title = Window.contentPane.GetChild("title").asTextField;
            _progressBar = Window.contentPane.GetChild("progress").asProgress;
            _loader = Window.contentPane.GetChild("bgLoader").asLoader;
            var _tipSrc = Window.contentPane.GetChild("tips");
            if (_tipSrc != null)
            {
                _tips = _tipSrc.asLabel;
            }
            _loader.url = AppModule.GetClassCenterBackgroundUrl();
            spineLoader = Window.contentPane.GetChild("spine").asLoader3D;
            btn_return = Window.contentPane.GetChild("btn_return").asButton;
            btn_return.onClick.Set(() =>
            {
                // Hides without setting Window.result, unlike download success and chapter entry,
                // which set it to 1.
                Window.Hide();
            });
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(this.MediatorName, "OnRegister");
            _isShow = true;
            // Defaults for plain loading; CheckDownload runs afterwards and replaces the max with
            // the byte total.
            _progressBar.max = 100;
            _progressBar.value = 0;
            _title.text = "加载中...";
            if (_tips != null)
            {
                _tips.text = "";
            }

            // The return button is shown only with the same argument count that makes
            // CheckDownload track a download.
            var retrun_able = args != null && args.Length > 1;
            btn_return.visible = retrun_able;

            CheckDownload(args);
            LoadSpine();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(this.MediatorName, "OnRemove");
            _isShow = false;
            DestroySpine();
            OnRemoveDownload();
            base.OnRemove();
        }

        private readonly string[] sNotificationInterests = new string[]{
            "UI_LOADING_PROGRESS",
            "UI_LOADING_TIPS",
            "UI_LOADING_TEXT",
            "EVT_HIDE_POPUP_LOADING",
            "EVT_MAKE_POPUP_LOADING_TOP",
            "EVT_UPDATE_UI_LOADING_DATA",
            "EVENT_UPDATE_CHAPTERDOWNLOAD"
        };

        public override string[] ListNotificationInterests()
        {
            return sNotificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            if (notification.Name == "UI_LOADING_PROGRESS")
            {
                // Body's text is parsed first, so "42.5" or a boxed 42.5 both give 42.5; only when
                // parsing fails is it unboxed as int.
                if (double.TryParse(notification.Body.ToString(), out double progress))
                    _progressBar.value = progress;
                else
                {
                    _progressBar.value = (int)notification.Body;
                }
                // A non-empty notification Type also replaces the title.
                if (!string.IsNullOrEmpty(notification.Type))
                {
                    _title.text = notification.Type;
                }
            }
            else if (notification.Name == "UI_LOADING_TEXT")
            {
                _title.text = notification.Body.ToString();
            }
            else if (notification.Name == "UI_LOADING_TIPS")
            {
                if (_tips != null)
                {
                    // Direct cast, so Body must be a string or null.
                    _tips.text = (string)notification.Body;
                }
            }
            else if (notification.Name == "EVT_HIDE_POPUP_LOADING")
            {
                // Disposed before hiding so the animation stops at once; OnRemove's later
                // DestroySpine then finds null and does nothing.
                DestroySpine();
                Window.Hide();
                // Not awaited; the performance event is sent in the background.
                TrackClassNodeClickEventPerformance();
            }
            else if (notification.Name == "EVT_MAKE_POPUP_LOADING_TOP")
            {
                Window.BringToFront();
            }
            else if (notification.Name == "EVT_UPDATE_UI_LOADING_DATA")
            {
                var data = notification.Body as LoadingData;
                if (data != null)
                {
                    if (data.progress >= 0)
                    {
                        _progressBar.value = data.progress;
                    }
                    if (data.tip != null && _tips != null)
                    {
                        // Like UI_LOADING_TIPS this checks _tips, so a prefab without a tips child
                        // skips the tip.
                        _tips.text = data.tip;
                    }
                    if (data.title != null)
                    {
                        _title.text = data.title;
                    }
                }
            }
            else if (notification.Name.Equals("EVENT_UPDATE_CHAPTERDOWNLOAD")) 
            {
               
                // Re-reads the total so the bar's max follows the task's current totalBytes.
                if (_progressBar != null && _requestTask != null) _progressBar.max = _requestTask.totalBytes;
            }
        }

        /// <summary>
        /// Sends one of two performance events for entering a course node, chosen by
        /// HTAPMUtil.isNeedUploadPerformanceData and sent only when GetDurationTime is positive.
        /// The false branch adds subject and a scene_type that starts as "project", becomes the
        /// current scene's pageType when the course has that scene, becomes "" when it does not,
        /// and stays "project" if Player or Course is null. The true branch sends the course id as
        /// traceId.
        /// </summary>
        private async FSTask TrackClassNodeClickEventPerformance()
        {
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            if (appProxy != null && courseProxy != null && courseProxy.LearningProxy != null)
            {
                if (HTAPMUtil.isNeedUploadPerformanceData == false)
                {
                    var customStateObject = appProxy.BuildCommonPerformanceTrackProperties(true);
                    customStateObject["subject"] = appProxy.GetLearningSubjectId();
                    var duration = appProxy.GetDurationTime();
                    if (duration > 0)
                    {
                        customStateObject["detail_value"] = duration;
                        customStateObject["scene_type"] = "project";
                        customStateObject["elevel"] = "info";
                        if (courseProxy.Player != null && courseProxy.LearningProxy != null)
                        {
                            var course = courseProxy.Player.Course;
                            if (course != null)
                            {
                                if (course.GetScene(courseProxy.LearningProxy.CurrentSceneId) != null)
                                {
                                    customStateObject["scene_type"] = course.GetScene(courseProxy.LearningProxy.CurrentSceneId).pageType.ToString();
                                }
                                else
                                {
                                    customStateObject["scene_type"] = "";
                                }
                            }
                        }
                        SensorsAnalytics.SensorsDataAPI.Track("coding_bnode_info", customStateObject);
                    }
                }
                else
                {
                    var customStateObject = appProxy.BuildCommonPerformanceTrackProperties(true);
                    customStateObject["traceId"] = courseProxy.LearningProxy.CourseId;
                    var duration = appProxy.GetDurationTime();
                    if (duration > 0)
                    {
                        customStateObject["detail_value"] = duration;
                        customStateObject["context_sceneType"] = "project";
                        SensorsAnalytics.SensorsDataAPI.Track("apm_performance_enter_node_time", customStateObject);
                    }
                }
            }
        }

        private async void LoadSpine()
        {
            // Disposes any earlier instance first, so repeated calls keep a single animation.
            DestroySpine();
            spine = UISpineLoader.LoadSpine(spineLoader, "prefab/eff_loading1.prefab");
        }

        private void DestroySpine()
        {
            // The null check plus the reset make every call after the first do nothing until a new
            // animation is loaded.
            if (spine != null)
            {
                spine.Dispose();
                spine = null;
            }
        }

        private async void OnEnterChaptersTimer(FSTimer item)
        {
            // On a timer that was not canceled it hides the content with alpha 0, enters the
            // chapters synchronously with the cached unit, waits 50 ms, then closes with result 1;
            // OnRemoveDownload sets alpha back to 1.
            if (!item.canceled)
            {
                //close modal 
                ((GObject)Window.contentPane).alpha = 0;
                Facade.SendNotificationImmediately("CMD_ENTER_MORTON_CHAPTERS", _unitCfg);
                await FSTask.Delay(50);
                Window.result = 1;
                Window.Hide();
            }
        }

        void CheckDownload(object[] args)
        {
            // args[0] is the unit config and args[1] the CourseRequestTask; with fewer arguments
            // nothing is subscribed.
            if (args != null && args.Length > 1)
            {
                _unitCfg = args[0] as UnitItemMoton;

                _requestTask = args[1] as CourseRequestTask;
                _progressBar.max = _requestTask.totalBytes;

                AppModule.onUpdate += OnUpdate;
                // The event is static and fires for every task, so OnStatusChanged filters by
                // reference.
                RequestTask.OnStatusChangedEvent += OnStatusChanged;
                // The immediate call covers a task that already succeeded before the popup opened,
                // closing the popup right away.
                OnStatusChanged(_requestTask);
            }
        }

        /// <summary>
        /// Runs every frame while subscribed. The bar shows bytes against totalBytes, e.g.
        /// 2,500,000 of 5,000,000 fills half. The title shows the task description followed by the
        /// speed per second, with the fraction dropped by the long cast.
        /// </summary>
        void OnUpdate()
        {
            _progressBar.value = _requestTask.downloadedBytes;
            _title.text = _requestTask.desc + " " + Utils.HumanReadableSize((long)_requestTask.speed) + "/s";
        }

        void OnRemoveDownload()
        {
            // Removing handlers that were never added has no effect, so this also works when no
            // download was tracked; it then resets the content alpha that OnEnterChaptersTimer may
            // have set to 0.
            RequestTask.OnStatusChangedEvent -= OnStatusChanged;
            AppModule.onUpdate -= OnUpdate;
            ((GObject)Window.contentPane).alpha = 1;
        }

        void OnStatusChanged(RequestTask task)
        {
            if (task == _requestTask)
            {
                if (task.status == RequestTask.Status.Success)
                {
                    // Result 1 tells whoever opened the popup that the download finished.
                    Window.result = 1;
                    Window.Hide();
                }
            }
        }

        private void OnRetryButtonClicked()
        {
            // Logs the click and asks the shared course request queue to retry.
            HotLog.LogTrack(MediatorName, "Click Btn Retry");
            CourseRequestTaskQueue.Instance.Retry();
        }
    }
}
