/*
 * Drives the full-screen popup shown while a course unit downloads. OnRegister takes the expected
 * total byte count and the unit config from its args, switches the app status to LOADING and
 * resets the progress display; OnRemove restores the saved status and frees the loading animation.
 * Progress, size, failure, retry and end notifications then update the bar, send tracking events
 * or close the popup. The _downloading and _downloadEnd flags, set by registration, by
 * notifications and by the retry button, decide whether the back button closes at once, asks for
 * confirmation first, or does nothing.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Newtonsoft.Json;
using LitJson;
using System;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 课程下载中界面。
    /// </summary>
    [View("PopupDownload.Main")]
    public class PopupDownloadMediator : VeryMediator
    {
        public override string MediatorName => nameof(PopupDownloadMediator);

        /// <summary>
        /// Expected total bytes of the current download and divisor for the progress percent; set
        /// from args[0] in OnRegister and replaced by CMD_CHAPTER_NEWDOWNLOAD_INFO.
        /// </summary>
        int downloadTotalSize = 0;
        /// <summary>
        /// True while a download is taken to be running; in that state the back button shows a
        /// confirm box instead of closing.
        /// </summary>
        bool _downloading;

        AppProxy _appProxy;

        GComponent _mainView;
        UnitItemMoton _unitCfg;
        Controller _downloadState;
        GLoader3D _loadingLoader;
        UISpineLoader _loadingSpine;
        GProgressBar _progressBar;
        GTextField _progressText;
        GTextField _textDownload;

        /// <summary>
        /// Set when HandleDownloadEnd runs; after that the back button returns at once while
        /// Hide(true) is still waiting out its 100 ms delay.
        /// </summary>
        bool _downloadEnd = false;

        /// <summary>
        /// Kept as a field so HandleDownloadEnd can log whether the exit dialog is still open when
        /// the download finishes; null when the back button was not pressed during the download.
        /// </summary>
        FSTask<int> _navBackTask;
        
        /// <summary>
        /// App status that was in effect before OnRegister switched it to LOADING; OnRemove writes
        /// it back.
        /// </summary>
        AppStatus _oldStatus;

        /// <summary>
        /// Wires the view by looking up controllers and children by name and hooking the back and
        /// retry buttons; OnRegister relies on _downloadState, _progressBar and the text fields
        /// stored here.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            (ViewComponent as GComponent).MakeFullScreen();

            var popup = ViewComponent as PopupWindow;
            // Replaces the popup's show animation handler with one that does nothing.
            popup.onShowAnimation = pop =>
            {
            };

            _appProxy = Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;
            _mainView = popup.contentPane;

            _downloadState = _mainView.GetController("state");

            var icon = _mainView.GetChildByPath("base.icon").asLoader;
            icon.url = AppModule.GetClassCenterBackgroundUrl();

            // Ignored once the download has ended. When idle it closes at once; while downloading
            // it awaits an OK/Cancel box and, only on OK, marks the unit's download as canceled in
            // the app proxy before hiding.
            _mainView.GetChildByPath("base.btnNavBack").asButton.onClick.Add(async () => {
                if (_downloadEnd)
                    return;
                HotLog.LogTrack(MediatorName, "Click navback");
                if (!_downloading) {
                    Hide();                   
                } else {
                    _navBackTask = UIModule.MsgBox(I18NEx.Str("ExitDownloadTitle"), I18NEx.Str("ExitDownloadTip"),
                        MsgBoxType.OK_CANCEL);
                    var ret = await _navBackTask;
                    Debug.LogFormat("[{0}] ExitDownload ret {1}, task complete:{2}", MediatorName, ret, _navBackTask.IsCompleted);
                    // Cancel or any other result leaves the popup open and _downloading unchanged.
                    if ((int)MsgBoxResult.OK == ret) {
                        _appProxy.unitUrlData.downloadCanceled = true;
                        Hide();                        
                    }
                }
                
            });

            // Restarts the download of the unit stored by OnRegister, through CourseProxy.
            var btnRetry = _mainView.GetChild("btn_retry").asButton;
            btnRetry.onClick.Add(() => {
                HotLog.LogTrack(MediatorName, "Click Retry");
                // The view goes back to the downloading page before the restart, so progress
                // notices land on the visible page; the back button asks again while it runs.
                _downloading = true;
                _downloadState.SetSelectedPage("downloading");
                var proxy = Facade.RetrieveProxy(CourseProxy.NAME) as CourseProxy;
                proxy.StartDownLoad(_unitCfg);
            });

            _loadingLoader = _mainView.GetChild("spine").asLoader3D;
            _progressBar = _mainView.GetChild("progressDownload").asProgress;
            _progressText = _mainView.GetChild("percentText").asTextField;
            _textDownload = _mainView.GetChild("textDownload").asTextField;
        }

        /// <summary>
        /// args[0] must be the total size as a boxed int and args[1] a UnitItemMoton, otherwise the
        /// casts throw. The status is saved before being replaced so that OnRemove can restore it.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            base.OnRegister(args);

            _downloading = true;
            _downloadEnd = false;

            _oldStatus = _appProxy.Status;
            _appProxy.Status = AppStatus.LOADING;

            Visible = true;
            
            downloadTotalSize = (int)args[0];
            _unitCfg = (UnitItemMoton)args[1];
            _downloadState.SetSelectedPage("downloading");
            _progressBar.value = 0;
            _progressText.text = "0%";
            _textDownload.text = "请稍后，资源下载中……";
            LoadSpine();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            
            Visible = false;

            _appProxy.Status = _oldStatus;

            _loadingSpine?.Dispose();
            _loadingSpine = null;
        }

        /// <summary>
        /// With delay true it waits 100 ms before hiding, which only HandleDownloadEnd asks for;
        /// the back button, Cancel handling and the retry notice hide at once.
        /// </summary>
        async void Hide(bool delay = false)
        {
            if (delay) {
                await FSTask.Delay(100);
            }

            var popup = ViewComponent as PopupWindow;
            popup.Hide();
        }

        /// <summary>
        /// Example: 512 of 2048 bytes gives p = 51200 / 2048 = 25, shown as "25%" with the bar at
        /// 25. The text uses integer math clamped to 0..100, while the bar value uses float
        /// division without a clamp.
        /// </summary>
        void SetDownloadedSize(long downloadedBytes)
        {
            long p = downloadedBytes * 100 / downloadTotalSize;
            p = (int)Mathf.Clamp(p, 0, 100);

            _progressText.text = string.Format("{0}%", p);
            _progressBar.value = downloadedBytes * 100f / downloadTotalSize;
            // Hides the bar's own title child, if it has one, so the number appears only in the
            // separate percent text.
            var childComp = _progressBar.asCom.GetChild("title");
            if (childComp != null) {
                childComp.visible = false;
            }
        }

        static readonly string[] notificationInterests = new string[]
        {
            AppEvent.EVT_CHAPTER_DOWNLOAD_END,
            AppEvent.CMD_CHAPTER_DOWNLOAD_PROGRESS,
            AppEvent.CMD_CHAPTER_DOWNLOAD_FAILD,
            AppEvent.CMD_CHAPTER_DOWNLOAD_RETRY,
            AppEvent.CMD_CHAPTER_NEWDOWNLOAD_INFO,
        };

        /// <summary>
        /// Public and static; set true in OnRegister and false in OnRemove, so it shows whether the
        /// popup is registered without needing an instance.
        /// </summary>
        public static bool Visible = false;
        public override string[] ListNotificationInterests() => notificationInterests;
        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            switch (notification.Name)
            {
                case AppEvent.EVT_CHAPTER_DOWNLOAD_END:
                    HandleDownloadEnd(notification.Body as UnitItemMoton);
                    break;
                case AppEvent.CMD_CHAPTER_DOWNLOAD_PROGRESS:
                    // Progress means a download runs again, e.g. after the error box's retry, so
                    // the back button asks again.
                    _downloading = true;
                    // The body is unboxed as int, so the progress value must arrive as a boxed int
                    // and not a long.
                    SetDownloadedSize((int)notification.Body);
                    break;
                case AppEvent.CMD_CHAPTER_NEWDOWNLOAD_INFO:
                    // Expects the body as [total size int, status text]; a body that is not an
                    // object array is ignored.
                    var infoData = notification.Body as object[];
                    if (infoData != null)
                    {
                        downloadTotalSize = (int)infoData[0];
                        _textDownload.text = (string)infoData[1];
                    }
                    break;
                // A failure only clears _downloading and sends tracking; the switch to the failed
                // page happens on CMD_CHAPTER_DOWNLOAD_RETRY.
                case AppEvent.CMD_CHAPTER_DOWNLOAD_FAILD:
                    int unitID = 0;
                    string error_msg = "";
                    _downloading = false;
                    var arr = notification.Body as object[];
                    // A malformed body is logged instead of thrown, and the events are still sent
                    // with unit 0 and an empty message.
                    try
                    {
                        unitID = (int)arr[0];
                        error_msg = (string)arr[1];
                    }
                    catch (Exception)
                    {
                        Debug.LogErrorFormat("CMD_CHAPTER_DOWNLOAD_FAILD has error notification body");
                    }

                    var data = _appProxy.BuildCommonTrackProperties(true);
                    data["unitId"] = unitID;
                    data["isSuccess"] = false;
                    data["elevel"] = "error";
                    data["unit_id"] = unitID;
                    SensorsAnalytics.SensorsDataAPI.Track("u3d_class_download_result", data);

                    WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData("u3d_class_download_result", new JsonData { ["unit_id"] = unitID, ["error_msg"] = error_msg }, (int)ErrorLevel.ERROR));
                    break;
                case AppEvent.CMD_CHAPTER_DOWNLOAD_RETRY:
                    // Shows the failed page and then hides the popup right away.
                    _downloadState.SetSelectedPage("failed");
                    Hide();
                    break;
            }
        }

        /// <summary>
        /// Disposes any earlier animation first, so registering again does not keep two loaded
        /// animations.
        /// </summary>
        async void LoadSpine()
        {
            if (_loadingSpine != null)
            {
                _loadingSpine.Dispose();
                _loadingSpine = null;
            }

            _loadingSpine = UISpineLoader.LoadSpine(_loadingLoader, "prefab/eff_loading1.prefab", 1f, null, true);
        }

        /// <summary>
        /// Sends the success event, schedules the delayed hide and closes any message box still
        /// open, such as the exit confirmation; _downloadEnd then blocks further back presses.
        /// </summary>
        void HandleDownloadEnd(UnitItemMoton unitCfg)
        {
            Debug.Log("[Test]DownloadEnd");

            var data = _appProxy.BuildCommonTrackProperties(true);
            data["unitId"] = unitCfg.unitId;
            data["unit_id"] = unitCfg.unitId;
            data["isSuccess"] = true;
            SensorsAnalytics.SensorsDataAPI.Track("u3d_class_download_result", data);

            Hide(true);
            Debug.LogFormat("[{0}] download end navbacktask complete {1}", MediatorName, _navBackTask?.IsCompleted);
            UIMsgBox.WindowInstance?.Hide();
            _downloadEnd = true;
        }
    }
}
