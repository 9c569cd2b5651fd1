/*
 * Drives a hardware popup window through the scan, connect, download, board-change, version and
 * lock states by switching one FairyGUI controller page and filling its text fields and progress
 * bars. OnCreate binds the UI children and buttons once; OnRegister picks the first state from its
 * arguments; HandleNotification then moves between states as hardware notifications arrive. The
 * Change and Cancel buttons run whichever callbacks the current state stored, and success states
 * start a two-second countdown that hides the window unless the _autoClose flag is cleared first.
 * Spine animations are disposed before every state change that loads or drops them.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Application;
using ScratchIDE.Proxy;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The view key here is the same string that OnRegister and OnRemove send with the popup show
    /// and hide events.
    /// </summary>
    [View("PopupHardwareAction.Hardware")]
    public class PopupHardwareActionMediator : VeryMediator
    {
        /// <summary>
        /// Every notification named here reaches HandleNotification; any name not handled by its
        /// own case falls into the default branch, which expects an object[] body.
        /// </summary>
        static readonly string[] notificationInterests =
        {
            "EVT_IDE_SHOW_MSG_BOX",
            "NOTIFY_HARDWARE_START_SCAN",
            "NOTIFY_HARDWARE_START_CONNECT",
            "NOTIFY_HARDWARE_UPDATE_CONNECT",
            "NOTIFY_HARDWARE_CONNECT_SUCCESS",
            "NOTIFY_HARDWARE_CONNECT_FAIL",
            "NOTIFY_HARDWARE_START_DOWNLOAD",
            "NOTIFY_HARDWARE_DOWNLOAD_SUCCESS",
            "NOTIFY_HARDWARE_DOWNLOAD_FAIL",
            "NOTIFY_HARDWARE_UPDATE_DOWNLOAD",
            "NOTIFY_HARDWARE_CHANGE_MODE_FAIL",
            "NOTIFY_HARDWARE_CHANGE_BOARD",
            "NOTIFY_HARDWARE_LOCK_BOARD",
            "NOTIFY_HARDWARE_VERSION_NOT_MATCH",
            "NOTIFY_HARDWARE_CLOSE"
        };

        /// <summary>
        /// The fields below are filled by InitConnectBox from named children of the content pane,
        /// so they are null until OnCreate has run.
        /// </summary>
        protected GTextField _titleChange;
        /// <summary>
        /// Page indices used on this controller: 0 scan, 1 connecting, 2 connect failure or low
        /// version, 3 connect success, 4 downloading, 5 download failure or change-mode failure, 6
        /// download success, 7 locked board, 8 change-board prompt.
        /// </summary>
        protected Controller _connectBoxMode;
        protected GTextField _connectTips;
        protected GProgressBar _connectProcessBar;
        protected GTextField _connectProcessText;
        protected GTextField _connectFailPrompt;
        protected GTextField _connectTitle;
        protected GProgressBar _downloadProcessBar;
       
        protected GLoader3D scanLoader;
        protected UISpineLoader scanSpine;
        protected GLoader3D loadingLoader;
        protected UISpineLoader loadingSpine;
        
        protected GComponent boardIconSmall;
        protected GComponent boardIconBig;

        /// <summary>
        /// Prefix for the download progress text; it is set to the board name only when OnRegister
        /// opens in the download state, and is reused by every later UPDATE_DOWNLOAD.
        /// </summary>
        string processHeader = "";

        /// <summary>
        /// Shared between CountDown and every handler: true lets a running countdown hide the
        /// window, and any step that sets it false cancels that countdown at its next one-second
        /// check.
        /// </summary>
        bool _autoClose = false;

        /// <summary>
        /// Callbacks for the Change and Cancel buttons, reset in OnRegister and set only by the
        /// change-board state, so outside that state those buttons run no callback.
        /// </summary>
        protected Action ChangeAction = null;
        protected Action CancelAction = null;

        /// <summary>
        /// Last board passed to SetBoardIcon; the download-failure tracking reads it to look up the
        /// test-ok name.
        /// </summary>
        string _boardName = null;
        
        public override string MediatorName
        {
            get { return "PopupHardwareAction"; }
        }

        protected PopupWindow Window
        {
            get { return ViewComponent as PopupWindow; }
        }

        public override void OnCreate()
        {
            // Replaces any show animation handler with one that does nothing.
            Window.onShowAnimation = pop =>
            {
            };

            // Must run before OnRegister or HandleNotification, because both write to the controls
            // this binds.
            InitConnectBox();
        }

        /// <summary>
        /// args[0] is the notification name for the opening state and args[1] the board name; with
        /// fewer than two arguments, or a name not matched below, the window hides at once.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_SHOW", "PopupHardwareAction.Hardware");
            // Resetting here cancels any countdown left running from an earlier showing of this
            // popup.
            _autoClose = false;

            ChangeAction = null;
            CancelAction = null;

            if (args != null && args.Length > 1)
            {
                var notificationName = args[0] as string;
                string boardName = args[1] as string;
                var boardShowName = HardwareManager.Instance.GetBoardShowName(boardName);
                // The icons are updated only when the board has a non-empty show name, so an
                // unknown board keeps whatever icons were shown last.
                if (!string.IsNullOrEmpty(boardShowName))
                {
                    SetBoardIcon(boardName);
                }
               
                // Any exception while setting up a state is logged, and the window is hidden
                // instead of being left half-filled.
                try
                {
                    switch (notificationName)
                    {
                        case "NOTIFY_HARDWARE_START_SCAN":
                            DestroySpine();
                            LoadScan();
                            _connectBoxMode.SetSelectedIndex(0);
                            break;
                        case "NOTIFY_HARDWARE_START_DOWNLOAD":
                            DestroySpine();
                            LoadLoading();
                            // Progress starts at zero, and the text becomes the board name
                            // followed by 0%; later UPDATE_DOWNLOAD notifications keep the same
                            // prefix.
                            _connectBoxMode.SetSelectedIndex(4);
                            _downloadProcessBar.value = 0;
                            processHeader = boardName;
                            _connectProcessText.text = processHeader + "0%";
                            break;
                        case "NOTIFY_HARDWARE_CHANGE_BOARD":
                            _connectBoxMode.SetSelectedIndex(8);
                            _titleChange.text = "检测到已连接【" + boardShowName + "】，是否切换";
                            // In this opening state, both buttons end the popup: Change passes the
                            // board to the IDE's module hook, and Cancel closes the hardware with
                            // true before hiding.
                            ChangeAction = () =>
                            {
                                _autoClose = false;
                                IDEProxy.AddModuleProxy?.Invoke(boardName);
                                DestroySpine();
                                Window.Hide();
                            };

                            CancelAction = () =>
                            {
                                _autoClose = false;
                                HardwareManager.Instance.Close(true);
                                DestroySpine();
                                Window.Hide();
                            };
                            break;
                        case "NOTIFY_HARDWARE_VERSION_NOT_MATCH":
                            _connectBoxMode.SetSelectedIndex(2);
                            _connectTips.text = boardShowName + "版本号过低，请联系老师";
                            // The hardware is closed as soon as the message is shown; the user
                            // only dismisses the popup afterwards.
                            HardwareManager.Instance.Close(true);
                            break;
                        case "NOTIFY_HARDWARE_LOCK_BOARD":
                            _connectBoxMode.SetSelectedIndex(7);
                            _connectTips.text = boardShowName ?? "";
                            HardwareManager.Instance.Close(true);
                            break;
                        case "NOTIFY_HARDWARE_CHANGE_MODE_FAIL":
                            _connectBoxMode.SetSelectedIndex(5);
                            _connectTitle.text = "暂未开放";
                            // The raw board name goes into the prompt field here, not the show
                            // name.
                            _connectFailPrompt.text = boardName;
                            break;
                        default:
                            _autoClose = false;
                            Window.Hide();
                            break;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("hwpopup--- show {0} with {1} has e {2}", notificationName, args.Length, e);
                    _autoClose = false;
                    Window.Hide();
                }
            }
            else
            {
                _autoClose = false;
                Window.Hide();
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Download events carry an object[] whose first item is a DownloadTips, UPDATE_DOWNLOAD
        /// carries a boxed int, and every other listed event uses the default branch with the board
        /// name at index 0.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            var notificationName = notification.Name;
            switch (notificationName)
            {
                case "NOTIFY_HARDWARE_DOWNLOAD_SUCCESS":
                    var successInfos = (object[])notification.Body;
                    // Tracking is sent only when the body has exactly one element, but the tips
                    // are read from index 0 in every case.
                    if (successInfos.Length == 1)
                    {
                        //埋点
                        {
                            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                            if (courseProxy != null)
                            {
                                // The success event reports HardwareManager's BoardTestOk value,
                                // while the failure event below looks up the test-ok name from
                                // _boardName.
                                courseProxy.LearningProxy?.TrackHardwareDownloadResultEvent(
                                    HardwareManager.Instance.BoardTestOk, 
                                    HardwareManager.Instance.GetCurrentBoardVersion(),
                                    true,
                                    HardwareManager.Instance.GetDownloadCostTime(),
                                    "local"
                                );
                            }
                        }
                    }

                    {
                        var tips = (Scripts.Application.HardwareManager.DownloadTips)successInfos[0];
                        _connectBoxMode.SetSelectedIndex(6);
                        _connectTitle.text = tips.SuccessTitle;
                        _connectFailPrompt.text = tips.SuccessPrompt;
                        DestroySpine();

                        // The flag is set before the countdown starts, so the countdown's first
                        // check after one second sees true unless the user or another notification
                        // has cleared it.
                        _autoClose = true;
                        CountDown(2);
                    }

                    break;
                case "NOTIFY_HARDWARE_DOWNLOAD_FAIL":
                    var failInfos = (object[])notification.Body;
                    if (failInfos.Length == 1)
                    {
                        //埋点
                        {
                            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                            if (courseProxy != null)
                            {
                                courseProxy.LearningProxy?.TrackHardwareDownloadResultEvent(
                                    HardwareManager.Instance.GetTestOkName(this._boardName),
                                    HardwareManager.Instance.GetCurrentBoardVersion(),
                                    false,
                                    HardwareManager.Instance.GetDownloadCostTime(),
                                    "local"
                                );
                            }
                        }
                    }

                    {
                        _connectBoxMode.SetSelectedIndex(5);
                        var tips = (Scripts.Application.HardwareManager.DownloadTips)failInfos[0];
                        _connectTitle.text = tips.FailTitle;
                        _connectFailPrompt.text = tips.FailPrompt;
                        DestroySpine();
                    }

                    break;
                case "NOTIFY_HARDWARE_UPDATE_DOWNLOAD":
                    // The body is unboxed as int and then widened; for example, 45 sets the bar to
                    // 45 and the text to the prefix followed by 45%.
                    double progress = (int)notification.Body;
                    _downloadProcessBar.value = progress;
                    _connectProcessText.text = processHeader + string.Format("{0}%", progress);
                    break;
                case "NOTIFY_HARDWARE_CLOSE":
                // A message box from the IDE and a hardware close are handled alike: the countdown
                // is cancelled and the popup hidden without disposing the spines.
                case "EVT_IDE_SHOW_MSG_BOX":
                    _autoClose = false;
                    Window.Hide();
                    break;
                default:
                {
                    // The cast throws if the body is not an object[]; a null body becomes null
                    // here and is only logged.
                    var infos = (object[])notification.Body;
                    if (infos == null || infos.Length < 1)
                    {
                        Debug.LogErrorFormat("hwpopup--- {0} has error param", notificationName);
                        break;
                    }

                    var boardName = infos[0] as string;
                    var boardShowName = HardwareManager.Instance.GetBoardShowName(boardName);
                    if (!string.IsNullOrEmpty(boardShowName))
                    {
                        SetBoardIcon(boardName);
                    }

                    // START_SCAN and START_DOWNLOAD have no case here, so after the window is open
                    // they only refresh the board icon.
                    switch (notificationName)
                    {
                        case "NOTIFY_HARDWARE_START_CONNECT":
                            _autoClose = false;
                            _connectBoxMode.SetSelectedIndex(1);
                            _connectTips.text = boardShowName;
                            _connectProcessBar.value = 0;
                            _connectProcessText.text = "正在连接…0%";
                            break;
                        case "NOTIFY_HARDWARE_UPDATE_CONNECT":
                            // The connect progress is a boxed int at index 1, for example 30
                            // giving a bar value of 30 and the connecting text ending in 30%.
                            var connectProgress = (int)infos[1];
                            _connectProcessBar.value = connectProgress;
                            _connectProcessText.text = string.Format("正在连接…{0}%", connectProgress);
                            break;
                        case "NOTIFY_HARDWARE_CONNECT_SUCCESS":
                            _connectBoxMode.SetSelectedIndex(3);
                            DestroySpine();
                            LoadRight(); 
                            
                            _autoClose = true;
                            // The countdown text replaces the connect progress text for the two
                            // seconds before the window hides.
                            CountDown(2);
                            break;
                        case "NOTIFY_HARDWARE_CONNECT_FAIL":
                            _autoClose = false;
                            var failMessage = infos[1] as string;
                            _connectBoxMode.SetSelectedIndex(2);
                            _connectTips.text = failMessage;
                            break;
                        case "NOTIFY_HARDWARE_CHANGE_BOARD":
                            _connectBoxMode.SetSelectedIndex(8);
                            _titleChange.text = "检测到已连接【" + boardShowName + "】，是否切换";
                            // Unlike the OnRegister version, these callbacks only report the
                            // user's choice to HardwareManager; Change leaves the popup open, and
                            // Cancel still hides it through the button's own handler.
                            ChangeAction = () => { HardwareManager.Instance.SetChange(true); };

                            CancelAction = () => { HardwareManager.Instance.SetChange(false); };
                            break;
                        case "NOTIFY_HARDWARE_VERSION_NOT_MATCH":
                            _connectBoxMode.SetSelectedIndex(2);
                            _connectTips.text = boardShowName + " 版本号过低，请联系老师";
                            HardwareManager.Instance.Close(true);
                            break;
                        case "NOTIFY_HARDWARE_LOCK_BOARD":
                            _connectBoxMode.SetSelectedIndex(7);
                            _connectTips.text = boardShowName ?? "";
                            HardwareManager.Instance.Close(true);
                            break;
                    }
                }
                    break;
            }
        }

        /// <summary>
        /// Each child is looked up by its name in the package, and the returned controls are kept
        /// in fields for the handlers to write to.
        /// </summary>
        protected void InitConnectBox()
        {
            var contentPane = Window.contentPane;
            _connectBoxMode = contentPane.GetController("connectingState");

            var confirmButton = contentPane.GetChild("btnOk").asButton;
            // onClick.Set replaces any earlier handler rather than adding another, so calling this
            // again does not stack clicks.
            confirmButton.onClick.Set(delegate
            {
                _autoClose = false;
                DestroySpine();
                Window.Hide();
            });
            var cancelButton = contentPane.GetChild("btnCancel").asButton;
            // CancelAction runs before the spines are disposed and the window hides, so a callback
            // that also hides the window is followed by a second Hide here.
            cancelButton.onClick.Set(delegate
            {
                _autoClose = false;

                CancelAction?.Invoke();

                DestroySpine();
                Window.Hide();
            });

            var changeButton = contentPane.GetChild("btnChange").asButton;
            // Change has no hide of its own; whether the popup closes depends on the ChangeAction
            // the current state stored.
            changeButton.onClick.Set(delegate
            {
                ChangeAction?.Invoke();
            });

            _connectProcessBar = contentPane.GetChild("connectingProcess").asProgress;
            _connectProcessText = contentPane.GetChild("loadingProcess").asTextField;
            _connectFailPrompt = contentPane.GetChild("prompt").asTextField;
            _connectTitle = contentPane.GetChild("title").asTextField;
            _downloadProcessBar = contentPane.GetChild("downloadProcessBar").asProgress;
            _connectTips = contentPane.GetChild("tips").asTextField;
            
            scanLoader = contentPane.GetChild("scan").asLoader3D;
            loadingLoader = contentPane.GetChild("loading").asLoader3D;
            
            boardIconBig = contentPane.GetChild("boardIcon200").asCom;
            boardIconSmall = contentPane.GetChild("boardIcon").asCom;

            _titleChange = contentPane.GetChild("titleChange").asTextField;
        }

        void LoadScan()
        {
            // Any previous scan animation is disposed first so that repeated START_SCAN states do
            // not leave an old instance attached to the loader.
            if (scanSpine != null)
            {
                scanSpine.Dispose();
                scanSpine = null;
            }

            scanSpine = UISpineLoader.LoadSpine(scanLoader, "prefab/eff_scan.prefab", 0.8f);
        }

        void LoadRight()
        {
        }
        

        void LoadLoading()
        {
        }

        /// <summary>
        /// Disposal errors are logged and swallowed, so one failing spine does not stop
        /// DestroySpine from clearing the other.
        /// </summary>
        void SafeDestroySpine(UISpineLoader sl)
        {
            try
            {
                if (sl != null)
                {
                    sl.Dispose();
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("Destroy spine has e {0}", e);
            }
        }

        /// <summary>
        /// Both fields are nulled even when disposal throws, so a later call never disposes the
        /// same instance twice.
        /// </summary>
        void DestroySpine()
        {
            SafeDestroySpine(scanSpine);
            this.scanSpine = null;
            
            SafeDestroySpine(loadingSpine);
            this.loadingSpine = null;
        }

        /// <summary>
        /// Pairs with the show event sent in OnRegister, using the same view key.
        /// </summary>
        public override void OnRemove()
        {
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_HIDE", "PopupHardwareAction.Hardware");
        }

        /// <summary>
        /// Runs without being awaited; for sec 2 it shows 2, waits a second, checks the flag, shows
        /// 1, waits again, checks again, and hides only if _autoClose is still true.
        /// </summary>
        async FSTask CountDown(int sec)
        {
            for (int i = sec; 0 < i; i--)
            {
                _connectProcessText.text = string.Format("{0}秒后关闭", i);
                await FSTask.Delay(1000);
                if (!_autoClose)
                {
                    break;
                }
            }

            if (_autoClose)
            {
                DestroySpine();
                Window.Hide();
            }
        }

        /// <summary>
        /// The big and small icons receive the same image and the same controller page, both
        /// derived from the board name.
        /// </summary>
        void SetBoardIcon(string boardName)
        {
            this._boardName = boardName;
            
            boardIconBig.GetChild("icon").asLoader.url =
                HardwareManager.Instance.GetBoardIcon(boardName);
            boardIconBig.GetController("boardType").SetSelectedPage(
                HardwareManager.Instance.GetBoardTips(boardName));

            boardIconSmall.GetChild("icon").asLoader.url =
                HardwareManager.Instance.GetBoardIcon(boardName);
            boardIconSmall.GetController("boardType").SetSelectedPage(
                HardwareManager.Instance.GetBoardTips(boardName));
        }
    }
}
