/*
 * Drives a popup that takes the user through hardware scanning, connecting, program download,
 * their failures and a board-switch prompt. It does this by changing the page of the window's
 * "connectingState" controller and filling the panel helper that belongs with that page. OnCreate
 * binds the panels through InitConnectBox. OnRegister picks the first page from its arguments, and
 * HandleNotification then moves between pages as hardware notifications arrive. The nested panel
 * classes wrap FairyGUI children, own their effect handles and pass button clicks back to the
 * mediator's handlers. Every Window.Hide call outside CountDown is preceded by clearing
 * _autoClose, so a pending countdown never hides the popup a second time.
 */
using System;
using Cysharp.Threading.Tasks;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Hotfix;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;
using System.Collections.Generic;
using ScratchIDE.Proxy;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One showing of the popup is bracketed by OnRegister, which sends EVT_POPUP_WINDOW_SHOW, and
    /// OnRemove, which sends EVT_POPUP_WINDOW_HIDE with the same name; the content comes from the
    /// register arguments.
    /// </summary>
    [View("PopupNewHardwareAction.Hardware", 0)]
    public class PopupNewHardwareActionMediator : VeryMediator
    {
        /// <summary>
        /// Notifications routed to HandleNotification. NOTIFY_HARDWARE_CLOSE and
        /// EVT_IDE_SHOW_MSG_BOX close the popup, and the download names have dedicated cases. Every
        /// other name expects an object[] body whose first element is the board name.
        /// </summary>
        private static readonly string[] notificationInterests = new[]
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
            "NOTIFY_HARDWARE_UPDATE_DOWNLOAD_WIFI",
            "NOTIFY_HARDWARE_CHANGE_MODE_FAIL",
            "NOTIFY_HARDWARE_CHANGE_BOARD",
            "NOTIFY_HARDWARE_LOCK_BOARD",
            "NOTIFY_HARDWARE_VERSION_NOT_MATCH",
            "NOTIFY_HARDWARE_CLOSE"
        };
        public override string MediatorName { get => "PopupNewHardwareActionMediator"; }

        /// <summary>
        /// The code assumes the view component is a PopupWindow; the as-cast yields null otherwise,
        /// and every method here dereferences it.
        /// </summary>
        protected PopupWindow Window => ViewComponent as PopupWindow;

        /// <summary>
        /// Callbacks run by the board-switch page's buttons. OnRegister and HandleNotification each
        /// assign a different pair, and OnRegister resets both to null first so a pair from an
        /// earlier showing is not reused.
        /// </summary>
        protected Action ChangeAction = null;
        protected Action CancelAction = null;


        private GComponent mScanPanel;
        private GComponent mConnectingPanel;
        private GComponent mConectFailPanel;
        private GComponent mConnectSuccPanel;
        private GComponent mDownloadPanel;
        private GComponent mDownloadSuccPanel;
        private GComponent mBoardMatchFailPanel;
        private GComponent mBoardLockPanel;
        private GComponent mConectFailDefaultPanel;
        private GComponent mConnectGuidePanel;

        private ScanPanelItem mScanPanelItem;
        private ConnectingPanelItem mConnectingPanelItem;
        private FailPanelItem mFailPanelItem;
        private ConnectSuccPanelItem mConnectSuccPanelItem;
        private DownloadPanelItem mDownloadPanelItem;
        private DownloadSuccPanelItem mDownloadSuccPanelItem;
        private BoardLockPanelItem mBoardLockPanelItem;
        private BoardMatchFailPanelItem mBoardMatchFailPanelItem;
        private ConnectGuidePanelItem mConnectGuidePanelItem;

        /// <summary>
        /// Selected index pairs with the panel the code fills around it: 0 scan, 1 connecting, 2
        /// connect or version failure, 3 connect success, 4 downloading, 5 download or mode
        /// failure, 6 download success, 7 board locked, 8 board switch prompt, 9 connect failure
        /// with no fail text set, 10 connection guide.
        /// </summary>
        protected Controller _connectBoxMode;
        /// <summary>
        /// Prefix for download progress text. It is set from the board argument in OnRegister or
        /// from the first body element of NOTIFY_HARDWARE_UPDATE_DOWNLOAD_WIFI, and
        /// NOTIFY_HARDWARE_UPDATE_DOWNLOAD appends percentages to it.
        /// </summary>
        private string processHeader = "";
        private Transition hideTrans;


        /// <summary>
        /// The show animation becomes a no-op, so the window appears at once. Hiding plays the
        /// pane's "out" transition first, and only when it completes are the effects disposed and
        /// the window hidden immediately.
        /// </summary>
        public override void OnCreate()
        {
            Window.onShowAnimation = pop => { };
            Window.onHideAnimation = pop =>
            {
                hideTrans.Play(() =>
                {
                    DestroySpine();
                    Window.HideImmediately();
                });
            };

            InitConnectBox();
        }


        /// <summary>
        /// _autoClose becomes true when a success page arms CountDown, and the paths that close or
        /// restart the flow clear it. _boardName holds the board last passed to SetBoardIcon and is
        /// used by the InitEngine help path and by download failure tracking.
        /// </summary>
        private bool _autoClose = false;
        private string _boardName = null;
        
        /// <summary>
        /// Expects args as {action name, board name, optional boxed int progress}. Null args or
        /// fewer than two elements close the popup, as do action names without a case here. An
        /// exception thrown inside the switch is logged and also closes the popup.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_SHOW", "PopupHardwareAction.Hardware");
            // Resetting per showing means a CountDown still running from an earlier showing sees
            // false and exits without hiding.
            _autoClose = false;
            ChangeAction = null;
            CancelAction = null;
            if (args != null)
            {
                if (args.Length > 1)
                {
                    string action = args[0] as string;

                    string boardName = args[1] as string;
                    string boardShowName = HardwareManager.Instance.GetBoardShowName(boardName);
                    // A null or empty show name skips the icon refresh, which also leaves
                    // _boardName at its previous value while the page below is still shown.
                    if (!string.IsNullOrEmpty(boardShowName))
                    {
                        SetBoardIcon(boardName);
                    }
                    try
                    {
                        switch (action)
                        {
                            case "NOTIFY_HARDWARE_START_SCAN":
                                // Every caller of LoadScan runs DestroySpine first, so the scan
                                // effect handle already held is disposed before ShowEffect
                                // replaces it.
                                DestroySpine();
                                LoadScan();
                                _connectBoxMode.SetSelectedIndex(0); // 扫描中
                                break;
                            case "NOTIFY_HARDWARE_START_DOWNLOAD":
                                DestroySpine();
                                _connectBoxMode.SetSelectedIndex(4); // 下载中
                                // Progress is unboxed from args[2], so it must be an int; with
                                // only two arguments it stays 0.
                                int process = 0;
                                if (args.Length > 2)
                                {
                                    process = (int)args[2];
                                }

                                mDownloadPanelItem.SetProgress(process);
                                mDownloadPanelItem.ShowEffect();
                                // processHeader takes the raw args[1] value, not the show name.
                                // Later NOTIFY_HARDWARE_UPDATE_DOWNLOAD notifications append their
                                // percentage to it.
                                processHeader = boardName;
                                // Example: args {START_DOWNLOAD, "B", 0} gives the text "B0%".
                                // With 30 the text is just "B" until the first update adds a
                                // percentage.
                                if (process > 0)
                                {
                                    mDownloadPanelItem.SetDesc(processHeader);
                                }
                                else
                                {
                                    mDownloadPanelItem.SetDesc(processHeader + "0%");
                                }
                                break;
                            // In this form the change button adds the module proxy for the board
                            // and closes the popup, and cancel closes the hardware connection and
                            // the popup. The HandleNotification case instead gives both buttons a
                            // pair that only calls SetChange.
                            case "NOTIFY_HARDWARE_CHANGE_BOARD":
                                _connectBoxMode.SetSelectedIndex(8);
                                mBoardMatchFailPanelItem.SetTitle("检测到已连接【" + boardShowName + "】，是否切换");
                                ChangeAction = () =>
                                {
                                    _autoClose = false;
                                    IDEProxy.AddModuleProxy?.Invoke(boardName);
                                    DestroySpine();
                                    Window.Hide();
                                };
                                CancelAction = () =>
                                {
                                    // 关闭
                                    _autoClose = false;
                                    HardwareManager.Instance.Close(true);
                                    DestroySpine();
                                    Window.Hide();
                                };
                                break;
                            // The connection is closed right after the page is filled. The fail
                            // panel's OK button then reports BlockStep.None, which
                            // onClickFailClose treats as a plain close.
                            case "NOTIFY_HARDWARE_VERSION_NOT_MATCH":
                                _connectBoxMode.SetSelectedIndex(2);
                                mFailPanelItem.SetDesc(boardShowName + "版本号过低，请联系老师");
                                mFailPanelItem.SetFailInfo(BlockStep.None, boardName);
                                HardwareManager.Instance.Close(true);
                                break;
                            case "NOTIFY_HARDWARE_LOCK_BOARD":
                                _connectBoxMode.SetSelectedIndex(7);

                                // boardShowName may be null here because the page is shown even
                                // when the icon refresh was skipped; the ?? keeps null out of the
                                // label.
                                mBoardLockPanelItem.SetName(boardShowName ?? "");
                                HardwareManager.Instance.Close(true);
                                break;
                            case "NOTIFY_HARDWARE_CHANGE_MODE_FAIL":
                                // Uses page 5 with a fixed text and, unlike the version and lock
                                // cases, leaves the hardware connection open.
                                _connectBoxMode.SetSelectedIndex(5);
                                mFailPanelItem.SetDesc("暂未开放");
                                mFailPanelItem.SetFailInfo(BlockStep.None, boardName);
                                break;
                            // Any other action, including a null action when args[0] is not a
                            // string, closes the popup.
                            default:
                                _autoClose = false;
                                Window.Hide();
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Covers failures such as a non-int args[2]; the action and argument count
                        // are logged before the popup closes.
                        Debug.LogErrorFormat("hwlog--- show {0} with {1} has e {2}", action, args.Length, e);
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
        /// The body shape depends on the name. Download success and fail carry object[]
        /// {DownloadTips, ...}, UPDATE_DOWNLOAD carries a boxed int, UPDATE_DOWNLOAD_WIFI carries
        /// {header string, int}, and the rest carry {board name, ...}.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "NOTIFY_HARDWARE_DOWNLOAD_SUCCESS":
                    object[] objs = notification.Body as object[];
                    // Tracking is sent only when the body has exactly one element; longer bodies
                    // skip it but still supply DownloadTips at index 0. Each step to the learning
                    // proxy is null-conditional, so a missing CourseProxy just skips tracking.
                    if (objs.Length == 1)
                    {
                        var learningProxy = (Facade.RetrieveProxy("CourseProxy") as CourseProxy)?.LearningProxy;
                        learningProxy?.TrackHardwareDownloadResultEvent(HardwareManager.Instance.BoardTestOk, HardwareManager.Instance.GetCurrentBoardVersion(), true, HardwareManager.Instance.GetDownloadCostTime(), "local");
                    }
                    _connectBoxMode.SetSelectedIndex(6);
                    var tips = (HardwareManager.DownloadTips)objs[0];
                    mDownloadSuccPanelItem.SetDesc(tips.SuccessTitle);
                    DestroySpine();
                    mDownloadSuccPanelItem.ShowEffect();
                    
                    // Arms auto close: CountDown(2) hides the window about two seconds later
                    // unless another path clears _autoClose first. The returned task is not
                    // awaited.
                    _autoClose = true;
                    CountDown(2);
                    break;
                case "NOTIFY_HARDWARE_DOWNLOAD_FAIL":
                    object[] objs1 = notification.Body as object[];
                    if (objs1.Length == 1)
                    {
                        var learningProxy = (Facade.RetrieveProxy("CourseProxy") as CourseProxy)?.LearningProxy;
                        // Unlike the success path, the tracked name comes from _boardName, the
                        // board last passed to SetBoardIcon.
                        learningProxy?.TrackHardwareDownloadResultEvent(HardwareManager.Instance.GetTestOkName(_boardName), HardwareManager.Instance.GetCurrentBoardVersion(), false, HardwareManager.Instance.GetDownloadCostTime(), "local");
                    }
                    _connectBoxMode.SetSelectedIndex(5);
                    var failTips = (HardwareManager.DownloadTips)objs1[0];
                    mFailPanelItem.SetDesc(failTips.FailTitle);
                    // An empty board name with BlockStep.None makes the fail panel's OK button
                    // simply close the popup.
                    mFailPanelItem.SetFailInfo(BlockStep.None, "");
                    DestroySpine();
                    // 下载失败
                    break;
                case "NOTIFY_HARDWARE_UPDATE_DOWNLOAD":
                    int process = (int)notification.Body;
                    mDownloadPanelItem.SetProgress(process);
                    // With processHeader "B" and a body of 45, the bar shows 45 and the text reads
                    // "B45%".
                    mDownloadPanelItem.SetDesc(processHeader + $"{process}%");
                    break;
                case "NOTIFY_HARDWARE_UPDATE_DOWNLOAD_WIFI":
                    object[] objs2 = notification.Body as object[];
                    processHeader = objs2[0] as string;
                    int process2 = (int)objs2[1];
                    mDownloadPanelItem.SetProgress(process2);
                    mDownloadPanelItem.SetDesc(processHeader);
                    // At 80 or more the download panel switches its type page and wires its close
                    // button to hide the popup; at 79 nothing changes. Each later update calls
                    // ShowClose again with an equivalent callback.
                    if (process2 >= 80)
                    {
                        mDownloadPanelItem.ShowClose(() =>
                        {
                            _autoClose = false;
                            Window.Hide();
                        });
                    }
                    break;
                // _autoClose is cleared first so a pending CountDown does not call Hide again
                // later.
                case "NOTIFY_HARDWARE_CLOSE":
                case "EVT_IDE_SHOW_MSG_BOX":
                    _autoClose = false;
                    Window.Hide();
                    break;
                default:
                    object[] objs3 = notification.Body as object[];
                    // A missing or empty object[] body is only logged, and the current page stays
                    // as it was.
                    if (objs3 == null || objs3.Length < 1)
                    {
                        Debug.LogErrorFormat("hwlog--- {0} has error param", notification.Name);
                    }
                    else
                    {
                        string boardName = objs3[0] as string;
                        string boardShowName = HardwareManager.Instance.GetBoardShowName(boardName);
                        if (!string.IsNullOrEmpty(boardShowName))
                        {
                            SetBoardIcon(boardName);
                        }

                        // Listed names with no case below, such as NOTIFY_HARDWARE_START_SCAN,
                        // NOTIFY_HARDWARE_START_DOWNLOAD and NOTIFY_HARDWARE_CHANGE_MODE_FAIL,
                        // only get the icon refresh above.
                        switch (notification.Name)
                        {
                            case "NOTIFY_HARDWARE_START_CONNECT":
                                // Clearing _autoClose stops a success countdown still running from
                                // an earlier connection from hiding this attempt.
                                _autoClose = false;
                                _connectBoxMode.SetSelectedIndex(1);
                                mConnectingPanelItem.SetName(boardShowName);
                                mConnectingPanelItem.SetProgress(0);
                                mConnectingPanelItem.SetDesc("正在连接…0%");
                                break;
                            case "NOTIFY_HARDWARE_UPDATE_CONNECT":
                                // The percentage is objs3[1] as a boxed int. For example, 60 sets
                                // the bar to 60 and the text to "正在连接…60%".
                                int connectProcess = (int)objs3[1];
                                mConnectingPanelItem.SetProgress(connectProcess);
                                mConnectingPanelItem.SetDesc($"正在连接…{connectProcess}%");
                                break;
                            case "NOTIFY_HARDWARE_CONNECT_SUCCESS":
                                _connectBoxMode.SetSelectedIndex(3);
                                DestroySpine();
                                mConnectSuccPanelItem.ShowEffect();

                                _autoClose = true;
                                CountDown(2);
                                break;
                            case "NOTIFY_HARDWARE_CONNECT_FAIL":
                                _autoClose = false;
                                string text = objs3[1] as string;
                                BlockStep blockStep = BlockStep.None;
                                // The block step at index 2 is optional and falls back to
                                // BlockStep.None when it is absent or of another type. InitEngine
                                // with an empty board name selects page 9 without filling the fail
                                // panel. Every other combination shows page 2 with the text and
                                // step, and the step decides the fail panel's buttons.
                                if (objs3.Length > 2)
                                {
                                    blockStep = objs3[2] is BlockStep ? (BlockStep)objs3[2] : BlockStep.None;
                                }
                                if (blockStep == BlockStep.InitEngine && string.IsNullOrEmpty(boardName))
                                {
                                    _connectBoxMode.SetSelectedIndex(9);
                                }
                                else
                                {
                                    _connectBoxMode.SetSelectedIndex(2);
                                    mFailPanelItem.SetDesc(text);
                                    mFailPanelItem.SetFailInfo(blockStep, boardName);
                                }

                                break;
                            case "NOTIFY_HARDWARE_CHANGE_BOARD":
                                _connectBoxMode.SetSelectedIndex(8);
                                mBoardMatchFailPanelItem.SetTitle("检测到已连接【" + boardShowName + "】，是否切换");
                                // These callbacks only report the choice. Cancel still hides the
                                // popup through onClickCancel, but change leaves it open because
                                // onClickChange does not hide.
                                ChangeAction = () =>
                                {
                                    HardwareManager.Instance.SetChange(true);
                                };
                                CancelAction = () =>
                                {
                                    HardwareManager.Instance.SetChange(false);
                                };
                                break;
                            case "NOTIFY_HARDWARE_VERSION_NOT_MATCH":
                                _connectBoxMode.SetSelectedIndex(2);
                                mFailPanelItem.SetDesc(boardShowName + " 版本号过低，请联系老师");
                                mFailPanelItem.SetFailInfo(BlockStep.None, boardName);
                                HardwareManager.Instance.Close(true);
                                break;
                            case "NOTIFY_HARDWARE_LOCK_BOARD":
                                _connectBoxMode.SetSelectedIndex(7);

                                mBoardLockPanelItem.SetName(boardShowName ?? "");
                                HardwareManager.Instance.Close(true);
                                break;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Looks up the transition, the controller and the named children of the content pane, and
        /// wraps each panel in its helper class. The child names must exist in the UI package,
        /// because .asCom and the later member accesses are applied to the lookup results directly.
        /// </summary>
        protected void InitConnectBox()
        {
            var p = Window.contentPane;

            // This transition is played by the hide animation set in OnCreate.
            hideTrans = p.GetTransition("out");

            _connectBoxMode = p.GetController("connectingState");
            mScanPanel = p.GetChild("ScanPanel").asCom;
            mConnectingPanel = p.GetChild("ConnectingPanel").asCom;
            mConectFailPanel = p.GetChild("ConectFailPanel").asCom;
            mConnectSuccPanel = p.GetChild("ConnectSuccPanel").asCom;
            mDownloadPanel = p.GetChild("DownloadPanel").asCom;
            mDownloadSuccPanel = p.GetChild("DownloadSuccPanel").asCom;
            mBoardMatchFailPanel = p.GetChild("BoardMatchFailPanel").asCom;
            mBoardLockPanel = p.GetChild("BoardLockPanel").asCom;
            mConectFailDefaultPanel = p.GetChild("ConectFailDefaultPanel").asCom;
            // This panel has no helper class; its OK button goes straight to onClickClose.
            mConectFailDefaultPanel.GetChild("BtnOk").asButton.onClick.Set(onClickClose);
            mConnectGuidePanel = p.GetChild("ConnectGuide").asCom;

            mScanPanelItem = new ScanPanelItem(mScanPanel);
            mScanPanelItem.SetCloseClick(onClickClose);

            mConnectingPanelItem = new ConnectingPanelItem(mConnectingPanel);
            mConnectingPanelItem.SetCloseClick(onClickClose);

            mFailPanelItem = new FailPanelItem(mConectFailPanel);

            mConnectSuccPanelItem = new ConnectSuccPanelItem(mConnectSuccPanel);

            mDownloadPanelItem = new DownloadPanelItem(mDownloadPanel);

            mDownloadSuccPanelItem = new DownloadSuccPanelItem(mDownloadSuccPanel);

            mBoardLockPanelItem = new BoardLockPanelItem(mBoardLockPanel);

            mBoardMatchFailPanelItem = new BoardMatchFailPanelItem(mBoardMatchFailPanel);

            mConnectGuidePanelItem = new ConnectGuidePanelItem(mConnectGuidePanel);


            // The fail panel reports which step blocked, so its OK button is routed through
            // onClickFailClose rather than a plain close.
            mFailPanelItem.SetClick(onClickFailClose);

            mBoardLockPanelItem.SetCloseClick(onClickClose);

            mBoardMatchFailPanelItem.SetCancelClick(onClickCancel);
            mBoardMatchFailPanelItem.SetChangeClick(onClickChange);
        }

        /// <summary>
        /// Shared close handler, also used by the scan, connecting, lock and default-failure
        /// panels. The scan and connecting close buttons set StopConnect before reaching it.
        /// </summary>
        private void onClickClose()
        {
            //避免场景加载导致3d组件销毁
            _autoClose = false;
            DestroySpine();   
            Window.Hide();
        }

        /// <summary>
        /// As async void, the handler cannot be awaited by the click that starts it. Agent retries
        /// the connection and closes the popup if the step is still Agent; otherwise it returns to
        /// the scan page and reconnects with the last parameters. InitEngine shows the connection
        /// guide, or page 9 when there are no videos. Any other step, including None from the fail
        /// panel's close button, closes the popup.
        /// </summary>
        private async void onClickFailClose(BlockStep failType)
        {
            switch (failType)
            {
                case BlockStep.Agent:
                    await HardwareManager.Instance.Connect((Dictionary<string, string>)null, false, (List<string>)null, true, true, false, true);
                    if (HardwareManager.Instance.CurrentBlockStep == BlockStep.Agent)
                    {
                        onClickClose();
                    }
                    else
                    {
                        //避免场景加载导致3d组件销毁
                        DestroySpine();
                        LoadScan();
                        _connectBoxMode.SetSelectedIndex(0);

                        HardwareManager.Instance.ReconnectWithLastParam(false);
                    }

                    break;
                case BlockStep.InitEngine:
                    // _boardName comes from the last SetBoardIcon call. A null or empty video list
                    // for it selects page 9 instead of the guide.
                    string[] tipVideos = HardwareManager.Instance.GetConnectTipVideos(_boardName);
                    if (tipVideos == null || tipVideos.Length == 0)
                    {
                        _connectBoxMode.SetSelectedIndex(9);
                    }
                    else
                    {
                        mConnectGuidePanelItem.SetVideos(tipVideos);
                        // The guide's close button reports 0 and closes the popup. Its OK button
                        // reports 1 and restarts scanning with the last connect parameters.
                        mConnectGuidePanelItem.SetCancelClick(i =>
                        {
                            if (i == 0) //暂时联系老师
                            {
                                onClickClose();
                            }
                            else //重试
                            {
                                //避免场景加载导致3d组件销毁
                                DestroySpine();
                                LoadScan();
                                _connectBoxMode.SetSelectedIndex(0);
                                HardwareManager.Instance.ReconnectWithLastParam(false);
                            }
                        });
                        // Selected after SetVideos has already started preparing the first step's
                        // video.
                        _connectBoxMode.SetSelectedIndex(10);
                    }

                    break;
                default:
                    onClickClose();
                    break;
            }
        }

        /// <summary>
        /// CancelAction runs before the popup hides, so in the OnRegister form the hardware
        /// Close(true) happens first.
        /// </summary>
        private void onClickCancel()
        {
            //不需要自动关闭了
            _autoClose = false;
            CancelAction?.Invoke();
            //避免场景加载导致3d组件销毁
            DestroySpine();   
            Window.Hide();
        }

        /// <summary>
        /// Does not hide the popup itself; of the two ChangeAction forms, only the one from
        /// OnRegister hides it.
        /// </summary>
        private void onClickChange()
        {
            ChangeAction?.Invoke();
        }

        private void LoadScan()
        {
            mScanPanelItem.ShowEffect();
        }

        /// <summary>
        /// Disposes the four loaded effects. Each CloseEffect checks for null and clears its
        /// handle, so the repeated calls from many paths have no further effect.
        /// </summary>
        private void DestroySpine()
        {
            mScanPanelItem.CloseEffect();
            mConnectSuccPanelItem.CloseEffect();
            mDownloadSuccPanelItem.CloseEffect();
            mDownloadPanelItem.CloseEffect();
        }


        public override void OnRemove()
        {
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_HIDE", "PopupHardwareAction.Hardware");
        }

        /// <summary>
        /// With sec 2: the check 2&gt;0 waits one second and leaves 1, then 1&gt;0 waits again and
        /// leaves 0, then 0&gt;0 ends the loop, about two seconds in total. The flag is checked
        /// before each wait and again at the end, so clearing _autoClose at any point stops the
        /// hide.
        /// </summary>
        private async FSTask CountDown(int sec)
        {
            while (_autoClose && sec-- > 0)
            {
                await FSTask.Delay(1000);
            }

            if (_autoClose)
            {
                Window.Hide();
            }
        }


        /// <summary>
        /// Records the board in _boardName and pushes its icon URL and boardType page into the four
        /// panels that show a board icon.
        /// </summary>
        private void SetBoardIcon(string boardName)
        {
            _boardName = boardName;
            mScanPanelItem.SetIcon(HardwareManager.Instance.GetBoardIcon(boardName));
            mConnectingPanelItem.SetIcon(HardwareManager.Instance.GetBoardIcon(boardName));
            mBoardLockPanelItem.SetIcon(HardwareManager.Instance.GetBoardIcon(boardName));
            mBoardMatchFailPanelItem.SetIcon(HardwareManager.Instance.GetBoardIcon(boardName));

            mScanPanelItem.SetIconType(HardwareManager.Instance.GetBoardTips(boardName));
            mConnectingPanelItem.SetIconType(HardwareManager.Instance.GetBoardTips(boardName));
            mBoardLockPanelItem.SetIconType(HardwareManager.Instance.GetBoardTips(boardName));
            mBoardMatchFailPanelItem.SetIconType(HardwareManager.Instance.GetBoardTips(boardName));
        }
        /// <summary>
        /// Wraps the scan panel and owns the scan effect loaded into its 3D loader. Its close
        /// button stops the running connect before invoking the mediator's callback.
        /// </summary>
        private class ScanPanelItem
        {
            private GComponent com;
            private GLoader3D mScan;
            private GTextField mDesc;
            private GButton mCloseBtn;

            private GComponent mBoardIcon;
            private Action OnClick;
            protected UISpineLoader scanSpine;
            public ScanPanelItem(GComponent c)
            {
                this.com = c;
                Init();
            }

            private void Init()
            {
                mScan = com.GetChild("Scan").asLoader3D;
                mDesc = com.GetChild("Desc").asTextField;
                mCloseBtn = com.GetChild("CloseBtn").asButton;
                mBoardIcon = com.GetChild("BoardIcon").asCom;
                // StopConnect is set before the callback, so the stop request is made before the
                // popup starts closing.
                mCloseBtn.onClick.Set(() =>
                {
                    HardwareManager.Instance.StopConnect = true;
                    OnClick?.Invoke();
                });
            }

            public void SetCloseClick(Action c)
            {
                OnClick = c;
            }

            public void ShowEffect()
            {
                // Overwrites scanSpine without disposing the old one, which is why callers run
                // DestroySpine first.
                scanSpine = UISpineLoader.LoadSpine(mScan, "prefab/eff_scan_new.prefab", 0.8f,null,true);
            }

            public void CloseEffect()
            {
                if (scanSpine != null)
                {
                    scanSpine.Dispose();
                    scanSpine = null;
                }
            }

            public void SetIcon(string url)
            {
                mBoardIcon.GetChild("icon").asLoader.url = url;
            }

            public void SetIconType(string c)
            {
                mBoardIcon.GetController("boardType").SetSelectedPage(c);
            }
        }

        /// <summary>
        /// Wraps the connecting panel with board icon, name, progress bar and text; progress values
        /// come straight from the notification percentages.
        /// </summary>
        private class ConnectingPanelItem
        {
            private GComponent com;
            private GGraph mIcon;
            private GProgressBar mConnectingProcess;
            private GTextField mDesc;
            private GButton mCloseBtn;
            private GComponent mBoardIcon;
            private GTextField mName;

            private Action OnClick;

            public ConnectingPanelItem(GComponent c)
            {
                this.com = c;
                Init();
            }

            private void Init()
            {
                mIcon = com.GetChild("Icon").asGraph;
                mConnectingProcess = com.GetChild("ConnectingProcess").asProgress;
                mDesc = com.GetChild("Desc").asTextField;
                mCloseBtn = com.GetChild("CloseBtn").asButton;
                mBoardIcon = com.GetChild("BoardIcon").asCom;
                mName = com.GetChild("Name").asTextField;
                mCloseBtn.onClick.Set(() =>
                {
                    HardwareManager.Instance.StopConnect = true;
                    OnClick?.Invoke();
                });
            }

            public void SetCloseClick(Action c)
            {
                OnClick = c;
            }

            public void SetIcon(string url)
            {
                mBoardIcon.GetChild("icon").asLoader.url = url;
            }

            public void SetIconType(string c)
            {
                mBoardIcon.GetController("boardType").SetSelectedPage(c);
            }

            public void SetName(string n)
            {
                mName.text = n;
            }

            public void SetDesc(string c)
            {
                mDesc.text = c;
            }

            public void SetProgress(int v)
            {
                mConnectingProcess.value = v;
            }
        }

        /// <summary>
        /// Wraps the failure panel. The OK button reports the step stored by SetFailInfo, while the
        /// close button reports BlockStep.None, which onClickFailClose treats as a plain close.
        /// </summary>
        private class FailPanelItem
        {
            private GComponent com;
            private GButton mBtnOk;
            private GTextField mDesc;
            private GButton mCloseBtn;
            private GButton mLogBtn;

            private Action<BlockStep> OnClickClose;
            private BlockStep mFailType;
            private string mBoardName;

            /// <summary>
            /// Guards the log button against overlapping uploads; a press while an upload is
            /// running only shows a hint.
            /// </summary>
            private bool isUploadingLog = false;

            public FailPanelItem(GComponent c)
            {
                this.com = c;
                Init();
            }

            private void Init()
            {
                isUploadingLog = false;
                mBtnOk = com.GetChild("BtnOk").asButton;
                mDesc = com.GetChild("Desc").asTextField;
                mCloseBtn = com.GetChild("CloseBtn").asButton;
                mBtnOk.onClick.Set(async () =>
                {
                    OnClickClose?.Invoke(mFailType);
                });
                mCloseBtn.onClick.Set(() =>
                {
                    OnClickClose?.Invoke(BlockStep.None);
                });

                mLogBtn = com.GetChild("LogBtn").asButton;
                // The flag is cleared on success, in the catch and once more afterwards, so it
                // ends false whatever the upload outcome.
                mLogBtn.onClick.Set(async () =>
                {
                    if (isUploadingLog)
                    {
                        VeryFacade.Instance.ShowHint("日志上传中");
                        return;
                    }

                    try
                    {
                        isUploadingLog = true;
                        await ((AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy")).DoUploadLog(true);
                        isUploadingLog = false;
                    }
                    catch (Exception e)
                    {
                        Debug.LogFormat("hwlog--- try upload log but has e {0}", e);
                        VeryFacade.Instance.ShowHint("日志上传失败");
                        isUploadingLog = false;
                    }

                    isUploadingLog = false;
                });
            }

            public void SetClick(Action<BlockStep> closeAction)
            {
                OnClickClose = closeAction;
            }

            public void SetDesc(string c)
            {
                mDesc.text = c;
            }

            /// <summary>
            /// Every call hides the close button first, so a button from a previous failure does
            /// not stay visible. Only InitEngine and Agent, the steps whose OK leads to a follow-up
            /// action, show it again and relabel OK.
            /// </summary>
            public void SetFailInfo(BlockStep failType, string boardName)
            {
                mFailType = failType;
                mBoardName = boardName;
                mCloseBtn.visible = false;
                switch (failType)
                {
                    case BlockStep.InitEngine:
                        mBtnOk.text = "查看帮助";
                        mCloseBtn.visible = true;
                        break;
                    case BlockStep.Agent:
                        mBtnOk.text = "开启权限";
                        mCloseBtn.visible = true;
                        break;
                    default:
                        mBtnOk.text = "好的";
                        break;
                }
            }
        }

        /// <summary>
        /// Holds the connection success effect; ShowEffect loads it, and CloseEffect, through
        /// DestroySpine, disposes it.
        /// </summary>
        private class ConnectSuccPanelItem
        {
            private GComponent com;
            private GTextField mDesc;
            private GLoader3D mLoader;
            private UISpineLoader scanSpine;
            public ConnectSuccPanelItem(GComponent c)
            {
                this.com = c;
                Init();
            }

            private void Init()
            {
                mDesc = com.GetChild("Desc").asTextField;

                mLoader = com.GetChild("Loader").asLoader3D;
            }

            public void ShowEffect()
            {
                scanSpine = UISpineLoader.LoadSpine(mLoader, "prefab/eff_lianjiechenggong.prefab", 1f,null,true);
            }

            public void CloseEffect()
            {
                if (scanSpine != null)
                {
                    scanSpine.Dispose();
                    scanSpine = null;
                }
            }
        }

        /// <summary>
        /// Wraps the download progress panel. Its "type" page starts at 0, and ShowClose switches
        /// it to 1 after storing the close callback.
        /// </summary>
        private class DownloadPanelItem
        {
            private GComponent com;

            private GProgressBar mDownloadProcessBar;
            private GTextField mDesc;
            private GButton mCloseBtn;
            private GLoader3D mLoader;
            private UISpineLoader scanSpine;

            private Action mOnClickClose;

            public DownloadPanelItem(GComponent c)
            {
                this.com = c;
                Init();
            }

            private void Init()
            {
                mDownloadProcessBar = com.GetChild("DownloadProcessBar").asProgress;
                mDesc = com.GetChild("Desc").asTextField;
                mCloseBtn = com.GetChild("CloseBtn").asButton;
                // The click goes through mOnClickClose, so the button does nothing until ShowClose
                // has stored a callback.
                mCloseBtn.onClick.Set(() =>
                {
                    mOnClickClose?.Invoke();
                });
                mLoader = com.GetChild("Loader").asLoader3D;
                // Init is the only code that sets page 0; ShowClose is the only code that sets
                // page 1.
                com.GetController("type").SetSelectedIndex(0);
            }

            public void ShowEffect()
            {
                scanSpine = UISpineLoader.LoadSpine(mLoader, "prefab/eff_shuanshu.prefab", 0.6f,null,true);
            }

            public void CloseEffect()
            {
                if (scanSpine != null)
                {
                    scanSpine.Dispose();
                    scanSpine = null;
                }
            }

            public void SetDesc(string c)
            {
                mDesc.text = c;
            }

            public void SetProgress(int c)
            {
                mDownloadProcessBar.value = c;
            }

            public void ShowClose(Action onClickClose)
            {
                mOnClickClose = onClickClose;
                com.GetController("type").SetSelectedIndex(1);
            }
        }

        /// <summary>
        /// Loads the same effect prefab as ConnectSuccPanelItem but keeps its own handle, so
        /// DestroySpine disposes each one separately.
        /// </summary>
        private class DownloadSuccPanelItem
        {
            private GComponent com;
            private GTextField mDesc;
            private GLoader3D mLoader;
            private UISpineLoader scanSpine;
            public DownloadSuccPanelItem(GComponent c)
            {
                this.com = c;
                Init();
            }

            private void Init()
            {
                mDesc = com.GetChild("Desc").asTextField;
                mLoader = com.GetChild("Loader").asLoader3D;
            }

            public void ShowEffect()
            {
                scanSpine = UISpineLoader.LoadSpine(mLoader, "prefab/eff_lianjiechenggong.prefab", 1f,null,true);
            }

            public void CloseEffect()
            {
                if (scanSpine != null)
                {
                    scanSpine.Dispose();
                    scanSpine = null;
                }
            }

            public void SetDesc(string c)
            {
                mDesc.text = c;
            }
        }

        /// <summary>
        /// Wraps the locked-board panel; its OK button calls the callback set through
        /// SetCloseClick, which the mediator points at onClickClose.
        /// </summary>
        private class BoardLockPanelItem
        {
            private GComponent com;
            private GTextField mTitle;
            private GComponent mBoardIcon200;
            private GTextField mName;
            private GButton mBtnOk;
            private Action OnClick;

            public BoardLockPanelItem(GComponent c)
            {
                this.com = c;
                Init();
            }

            private void Init()
            {
                mTitle = com.GetChild("Title").asTextField;
                mBoardIcon200 = com.GetChild("BoardIcon200").asCom;
                mName = com.GetChild("Name").asTextField;
                mBtnOk = com.GetChild("BtnOk").asButton;
                mBtnOk.onClick.Set(() =>
                {
                    OnClick?.Invoke();
                });
            }

            public void SetCloseClick(Action c)
            {
                OnClick = c;
            }

            public void SetTitle(string c)
            {
                mTitle.text = c;
            }

            public void SetName(string n)
            {
                mName.text = n;
            }

            public void SetIcon(string url)
            {
                mBoardIcon200.GetChild("icon").asLoader.url = url;
            }

            public void SetIconType(string c)
            {
                mBoardIcon200.GetController("boardType").SetSelectedPage(c);
            }
        }

        /// <summary>
        /// Wraps the board-switch prompt. Its buttons call the callbacks stored by SetChangeClick
        /// and SetCancelClick, which the mediator wires to onClickChange and onClickCancel, and
        /// those run ChangeAction and CancelAction.
        /// </summary>
        private class BoardMatchFailPanelItem
        {
            private GComponent com;
            private GTextField mDesc;
            private GComponent mBoardIcon200;
            private GButton mBtnChange;
            private GTextField mTitleChange;
            private GButton mBtnCancel;
            private Action onCancelClick;
            private Action onChangeClick;

            public BoardMatchFailPanelItem(GComponent c)
            {
                this.com = c;
                Init();
            }

            private void Init()
            {
                mDesc = com.GetChild("Desc").asTextField;
                mBoardIcon200 = com.GetChild("BoardIcon200").asCom;
                mBtnChange = com.GetChild("BtnChange").asButton;
                mTitleChange = com.GetChild("TitleChange").asTextField;
                mBtnCancel = com.GetChild("BtnCancel").asButton;
                mBtnChange.onClick.Set(() =>
                {
                    onChangeClick?.Invoke();
                });
                mBtnCancel.onClick.Set(() =>
                {
                    onCancelClick?.Invoke();
                });
            }

            public void SetCancelClick(Action c)
            {
                onCancelClick = c;
            }

            public void SetChangeClick(Action c)
            {
                onChangeClick = c;
            }

            public void SetTitle(string c)
            {
                mTitleChange.text = c;
            }

            public void SetDesc(string c)
            {
                mDesc.text = c;
            }

            public void SetIcon(string url)
            {
                mBoardIcon200.GetChild("icon").asLoader.url = url;
            }

            public void SetIconType(string c)
            {
                mBoardIcon200.GetController("boardType").SetSelectedPage(c);
            }
        }

        /// <summary>
        /// Plays connection guide videos, one per step, with a virtual list of step buttons. The
        /// player is pumped by AppModule.onUpdate while the guide is open.
        /// </summary>
        private class ConnectGuidePanelItem
        {
            private GComponent com;
            private GList mStepList;
            private GLoader mVideo;
            protected IVideoPlayer videoPlayer;
            private GGraph mvideoRect;
            private GButton mCloseBtn;
            private GButton mBtnOk;
            private GButton mLogBtn;
            private Action<int> onCloseClick;
            
            private bool isUploadingLog = false;
            /// <summary>
            /// Index into mVideoList of the video being played, and of the step button drawn as
            /// selected.
            /// </summary>
            private int currentStep = 0;
            private string[] mVideoList = new string[0];


            public ConnectGuidePanelItem(GComponent c)
            {
                this.com = c;
                Init();
            }

            private void Init()
            {
                isUploadingLog = false;
                mBtnOk = com.GetChild("btnOk").asButton;
                mCloseBtn = com.GetChild("btnClose").asButton;
                mStepList = com.GetChild("stepList").asList;
                mVideo = com.GetChild("video").asLoader;
                mvideoRect = com.GetChild("videoRect").asGraph;
                // Items are rendered on demand through OnListRender. numItems starts at 0 because
                // mVideoList stays empty until SetVideos.
                mStepList.SetVirtual();
                mStepList.itemRenderer = OnListRender;
                mStepList.numItems = mVideoList.Length;

                // Both buttons unhook OnUpdate and dispose the player before reporting 0 for close
                // or 1 for OK, so a later SetVideos starts with a fresh player.
                mCloseBtn.onClick.Set(() =>
                {
                    AppModule.onUpdate -= OnUpdate;
                    if (videoPlayer != null)
                    {
                        videoPlayer.Dispose();
                        videoPlayer = null;
                    }

                    onCloseClick?.Invoke(0);
                });
                mBtnOk.onClick.Set(() =>
                {
                    AppModule.onUpdate -= OnUpdate;
                    if (videoPlayer != null)
                    {
                        videoPlayer.Dispose();
                        videoPlayer = null;
                    }

                    onCloseClick?.Invoke(1);
                });


                mLogBtn = com.GetChild("LogBtn").asButton;
                mLogBtn.onClick.Set(async () =>
                {
                    if (isUploadingLog)
                    {
                        VeryFacade.Instance.ShowHint("日志上传中");
                        return;
                    }

                    try
                    {
                        isUploadingLog = true;
                        await ((AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy")).DoUploadLog(true);
                        isUploadingLog = false;
                    }
                    catch (Exception e)
                    {
                        Debug.LogFormat("hwlog--- try upload log but has e {0}", e);
                        VeryFacade.Instance.ShowHint("日志上传失败");
                        isUploadingLog = false;
                    }

                    isUploadingLog = false;
                });
            }

            public void SetCancelClick(Action<int> c)
            {
                onCloseClick = c;
            }

            /// <summary>
            /// An empty array reports 0 at once, as if closed. Otherwise a player is created only
            /// when none exists, so the prepared handler is attached once per player.
            /// </summary>
            public void SetVideos(string[] videos)
            {
                mVideoList = videos;
                if (mVideoList.Length == 0)
                {
                    onCloseClick?.Invoke(0);
                }
                else
                {
                    Debug.Log("PlayerType5:");
                    if (videoPlayer == null)
                    {
                        videoPlayer = VideoPlayerType.GetPlayer(mVideo, true, VideoPlayers.Default);
                        mVideo.fill = FillType.ScaleFree;
                        Debug.Log("PlayerType4:");
                        // The new video is revealed and played only after it is prepared; until
                        // then the rectangle covers the loader.
                        videoPlayer.OnPlayPrepared += () =>
                        {
                            mVideo.visible = true;
                            mvideoRect.visible = false;
                            videoPlayer.Play();
                        };
                    }

                    // Removing before adding keeps a single OnUpdate subscription when SetVideos
                    // is called again.
                    AppModule.onUpdate -= OnUpdate;
                    AppModule.onUpdate += OnUpdate;

                    // Playback restarts at the first step, and setting numItems re-renders the
                    // step buttons for the new count.
                    currentStep = 0;
                    mStepList.numItems = mVideoList.Length;
                    ActiveStep(currentStep);
                }
            }

            /// <summary>
            /// Labels are one-based, so item 0 reads "第1步". The click handler is set rather than
            /// added, so a recycled item only activates its current index.
            /// </summary>
            private void OnListRender(int i, GObject item)
            {
                GButton btn = item.asButton;
                btn.selected = i == currentStep;
                btn.title = $"第{i + 1}步";
                btn.onClick.Set(() =>
                {
                    ActiveStep(i);
                });
            }

            /// <summary>
            /// Loads and loops the step's URL and shows the placeholder rectangle until the
            /// prepared handler reveals the video. RefreshVirtualList re-runs OnListRender so the
            /// selected button follows currentStep.
            /// </summary>
            private void ActiveStep(int i)
            {
                currentStep = i;
                videoPlayer.url = mVideoList[i];
                videoPlayer.IsLooping = true;
                mVideo.visible = false;
                mvideoRect.visible = true;
                videoPlayer.Prepare();
                mStepList.RefreshVirtualList();
            }

            /// <summary>
            /// Forwards each app update to the player while the subscription made in SetVideos is
            /// active.
            /// </summary>
            private void OnUpdate()
            {
                videoPlayer?.Update();
            }
        }
    }
}
