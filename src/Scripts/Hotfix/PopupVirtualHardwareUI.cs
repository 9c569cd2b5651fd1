/*
 * Runs the user's Python code against a simulated hardware scene in a full-screen page, hiding the
 * host IDE while it is open. OnRegister stores the injected arguments, resets the per-session
 * flags and starts OnEnterUI. OnEnterUI's black fade-in ends in OnFadeInComplete, which starts
 * course loading and the resource check side by side. Once resources are ready, the page opens the
 * course and presses Run on its own; runs, stops, pad input and audio-tip progress then go through
 * PriviLioCourseHost. Shared flags (isClosing, isCourseReady, isOpeningCourse, isResourceReady)
 * gate every async loop, and generation counters let delayed tasks see that they are stale.
 * OnClose and OnRemove both undo everything and report the run-result event once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using DG.Tweening;
using FairyGUI;
using HardwarePlugin;
using HardwarePlugin.ResourceUpdate;
using HardwarePlugin.PriviLio;
using HardwarePlugin.PriviLio.Common;
using Newtonsoft.Json.Linq;
using PureMVC.Interfaces;
using Scripts.Application;
using ScratchIDE.Proxy;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 沉浸式硬件编程虚拟运行页（全屏面板）。
    /// 宿主注入 userCode（当前工程 Python 代码）与 questionConfig（场景配置），
    /// 运行/停止通过 PriviLioCourseHost 转发。
    /// </summary>
    [View("PopupVirtualHardware.VirtualHardware")]
    public class PopupVirtualHardwareUI : VeryMediator
    {
        /// <summary>
        /// Clicking this loader closes the page through OnClose (wired in OnCreate).
        /// </summary>
        private GLoader mBack;
        private GButton btnRun;
        private GButton btnStop;
        private GComponent gamePad;
        private GGraph padInPos;
        /// <summary>
        /// Off-screen parking spot for the pad, set in OnCreate and reused by every slide-out and
        /// reset.
        /// </summary>
        private Vector2 padOutPos;
        /// <summary>
        /// The pad's only active slide tween; it is killed before a new slide or a reset so that
        /// two tweens never write gamePad.xy at once.
        /// </summary>
        private Tweener padTweener;
        private Controller guideState;
        /// <summary>
        /// Index 0 is the idle layout and index 1 the running layout; OnBtnRunClick selects 1, and
        /// stop, permission denial and close select 0.
        /// </summary>
        private Controller playState;
        /// <summary>
        /// Both guide labels start hidden at alpha 0 on every register and are handed to
        /// PriviLioCourseHost, which gets null again on close or remove.
        /// </summary>
        private GComponent guideLabelA;
        private GComponent guideLabelB;

        private GGroup groupUI;
        private GObject blackMask;
        private GObject fadeBackground;
        /// <summary>
        /// Its "complete" hook drives OnFadeInComplete. blackFadeOut is played once the course has
        /// opened, to reveal the scene.
        /// </summary>
        private Transition blackFadeIn;
        private Transition blackFadeOut;

        /// <summary>
        /// The same key must be passed to BeginCaptureWebView in OnEnterUI and to EndCaptureWebView
        /// in OnRemove so that the capture started on entry is the one ended.
        /// </summary>
        private const string VIRTUAL_HARDWARE_CAPTURE = "VIRTUAL_HARDWARE";

        /// <summary>
        /// 进入虚拟运行页本身的埋点事件名。
        /// </summary>
        private const string VirtualRunPageShowEvent = "coding_simulationRun_page_show";

        /// <summary>
        /// 录音/播放浮窗（子组件 audio_tip/AudioCapsule）：
        /// state=0 录音中，state=1 播放中。
        /// 由 bar_wave、playing_progress/playing_wave 的图片/Loader 以及 playing_pointer 展示进度。
        /// </summary>
        private GComponent audioTip;
        /// <summary>
        /// Index 0 shows the recording layout and index 1 the playback layout, chosen from the
        /// notification's Mode.
        /// </summary>
        private Controller audioTipState;
        private GProgressBar audioTipBar;
        private GTextField audioTipTime;
        private GTextField audioTipTotal;
        private GObject playingProgress;
        private GObject playingWave;
        private GImage playingProgressImage;
        private GLoader playingProgressLoader;
        private GImage playingWaveImage;
        private GLoader playingWaveLoader;
        private GObject playingPointer;
        /// <summary>
        /// Start and end x of the pointer's sweep, fixed once in SetupAudioTip;
        /// ApplyAudioTipProgressRatio lerps between them.
        /// </summary>
        private float playingPointerStartX;
        private float playingPointerEndX;
        /// <summary>
        /// A bar maximum of 1000 gives finer steps than a percentage; a ratio of 0.25 sets the bar
        /// value to 250.
        /// </summary>
        private const int AudioTipBarMax = 1000;

        /// <summary>
        /// 遥控器过滤：questionConfig.components.remote 为 false 时运行时不弹出遥控器。
        /// </summary>
        private bool _remoteEnabled = true;

        /// <summary>
        /// 模态错误框（运行失败/设备不可用/权限）期间为 true，抑制其余错误弹框避免叠框。
        /// </summary>
        private bool _errorBoxShowing;

        /// <summary>
        /// 遥控器 12 键：1-9、*、0、#。
        /// </summary>
        private const int PAD_ITEM_COUNT = 12;

        #region 数据与状态

        /// <summary>
        /// Injected as args[0] and passed unchanged to StartRun on every run; it is an empty string
        /// when no argument is supplied.
        /// </summary>
        private string userCode;
        /// <summary>
        /// Injected as args[1]; it supplies the scene for OpenCourse plus the remote and shake
        /// switches. When it is empty the course never loads, so Run never starts.
        /// </summary>
        private string questionConfig;
        /// <summary>
        /// Passed to OpenCourse; it is made transparent and input-disabled while the page is up.
        /// </summary>
        private EmbeddedBrowser hostBrowser;
        private EmbeddedBrowser hostMissionBrowser;
        private PythonMortonSoftViewController hostPythonController;
        private GComponent hostIdeView;
        /// <summary>
        /// Borrowed host component (the parent of the host's BtnIm) that is moved into this page.
        /// The parent and child index are kept so that RestoreClassView can put it back where it
        /// was.
        /// </summary>
        private GComponent classViewCom;
        private GComponent classViewParent;
        private int classViewIndex;

        /// <summary>
        /// Makes SetHostIdeVisible act once per direction, so the saved alpha is taken only from
        /// the visible state and is never overwritten with 0 by a second hide.
        /// </summary>
        private bool isHostIdeHidden;

        /// <summary>
        /// isCourseReady and isOpeningCourse let concurrent EnsureCourseLoadedAsync calls share one
        /// OpenCourse. isResourceReady gates Run until the resource check passes. isClosing makes
        /// every pending await bail out.
        /// </summary>
        private bool isCourseReady;
        private bool isOpeningCourse;
        private bool isResourceReady;
        private bool isClosing;

        /// <summary>
        /// A run must be observed running for at least this many seconds before completion is
        /// enabled on the host controller.
        /// </summary>
        private const float VirtualRunCompleteDelaySeconds = 5f;
        /// <summary>
        /// Each completion monitor captures this value; any increment (a new monitor, cancel,
        /// register or close) makes the older monitor's loop exit on its next poll.
        /// </summary>
        private int virtualRunCompletionGeneration;
        /// <summary>
        /// Seeded from the host controller on register; once true, later runs skip the monitor
        /// because there is nothing left to enable.
        /// </summary>
        private bool virtualRunCompleteEnabled;
        /// <summary>
        /// Snapshot of the current monitor's view (started, ended, start time) so that stop or
        /// close can still enable completion between two polls.
        /// </summary>
        private bool virtualRunHasStarted;
        private bool virtualRunHasEnded;
        private float virtualRunStartedAt;
        /// <summary>
        /// Each cooldown is 1 s, converted to 1000 ms when delayed.
        /// </summary>
        private const float RunButtonStopCooldownSeconds = 1f;
        private const float StopButtonStartCooldownSeconds = 1f;
        /// <summary>
        /// Shared by both cooldowns: a restore only applies if no newer cooldown has started and
        /// OnClose or OnRemove has not bumped the counter.
        /// </summary>
        private int runButtonCooldownGeneration;
        /// <summary>
        /// The stop button stays visually enabled; OnBtnStopClick just ignores clicks while this is
        /// set.
        /// </summary>
        private bool _stopButtonCooldownLocked;
        /// <summary>
        /// Alpha of the host IDE view captured at hide time and put back on show, so the view does
        /// not come back at a different opacity.
        /// </summary>
        private float hostIdeViewOriginalAlpha = 1f;

        #endregion

        #region 运行结果埋点（coding_morton_ide_simulationRun_result）
        // 单次虚拟运行埋点。页面进入时初始化 runNum/enterTime，
        // 页面关闭或移除时上报一次。

        private int runNum;
        /// <summary>
        /// Real time since startup at register; running_duration is measured from here to the
        /// close.
        /// </summary>
        private float enterTime;
        private const string VirtualRunResultEvent = "coding_morton_ide_simulationRun_result";
        /// <summary>
        /// 标记运行结果已上报：OnClose 与 OnRemove 都会调用上报，
        /// 这里兜底只发一次，避免重复埋点。
        /// </summary>
        private bool _runResultTracked;

        #endregion

        #region 资源更新确认 UI

        /// <summary>
        /// The box's state indices as used here: 0 asks to confirm a download, 1 shows download
        /// progress, 2 appears after an update and offers Run, and 3 appears after a failure and
        /// offers retry.
        /// </summary>
        private GComponent assetUpdateBox;
        private Controller assetUpdateState;
        private GButton assetUpdateExit;
        private GButton assetUpdateButton;
        private GButton assetRunButton;
        private GProgressBar assetDownloadProgress;
        private GTextField assetDownloadDesc;
        /// <summary>
        /// Handshake with WaitForAssetUpdateDecisionAsync: button handlers clear pending and set
        /// accepted, while the waiter polls pending.
        /// </summary>
        private bool assetUpdateDecisionPending;
        private bool assetUpdateDecisionAccepted;

        #endregion

        public override string MediatorName => nameof(PopupVirtualHardwareUI);
        /// <summary>
        /// Null if the view component is not a PopupWindow, in which case every window access below
        /// would throw.
        /// </summary>
        private PopupWindow window => ViewComponent as PopupWindow;

        /// <summary>
        /// Caches the pane's controllers, children and transitions, wires the click handlers,
        /// builds the pad and the optional sub-views, and parks the pad off-screen.
        /// </summary>
        public override void OnCreate()
        {
            // Left empty; the visible entry effect comes from the black_fade_in transition played
            // in OnEnterUI.
            window.onShowAnimation = (pop) =>
            {
            };

            var pane = window.contentPane;

            guideState = pane.GetController("guide_state");
            playState = pane.GetController("play_state");
            mBack = pane.GetChild("back").asLoader;
            btnRun = pane.GetChild("btn_run").asButton;
            btnStop = pane.GetChild("btn_stop").asButton;
            gamePad = pane.GetChild("control_pad").asCom;
            padInPos = pane.GetChild("pad_in_position").asGraph;
            groupUI = pane.GetChild("group_ui").asGroup;
            blackMask = pane.GetChild("black_mask");
            fadeBackground = pane.GetChild("fade_bg");
            blackFadeIn = pane.GetTransition("black_fade_in");
            blackFadeOut = pane.GetTransition("black_fade_out");
            guideLabelA = pane.GetChild("lable_button_a_guide").asCom;
            guideLabelB = pane.GetChild("lable_button_b_guide").asCom;

            // These assertions only log and execution continues, so the code below null-guards
            // most parts that may be missing.
            Log.Assert(guideState != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少控制器 guide_state");
            Log.Assert(playState != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少控制器 play_state");
            Log.Assert(mBack != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少控件 back");
            Log.Assert(btnRun != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少控件 btn_run");
            Log.Assert(btnStop != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少控件 btn_stop");
            Log.Assert(gamePad != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少控件 control_pad");
            Log.Assert(padInPos != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少锚点 pad_in_position");
            Log.Assert(groupUI != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少控件组 group_ui");
            Log.Assert(blackFadeIn != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少转场 black_fade_in");
            Log.Assert(blackFadeOut != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少转场 black_fade_out");
            Log.Assert(guideLabelA != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少按钮 A 引导标签 lable_button_a_guide");
            Log.Assert(guideLabelB != null, $"{nameof(PopupVirtualHardwareUI)}: 缺少按钮 B 引导标签 lable_button_b_guide");

            // Paints the fade layers black at once so the first shown frame does not flash the
            // scene before the fade-in runs.
            ForceFadeObjectsBlack();

            // When the fade-in finishes, OnFadeInComplete continues the entry flow (course load
            // and resource check).
            blackFadeIn?.SetHook("complete", OnFadeInComplete);

            mBack.onClick.Set(OnClose);
            btnRun.onClick.Set(OnBtnRunClick);
            btnStop.onClick.Set(OnBtnStopClick);
            SetupGamePad();
            SetupAudioTip(pane);

            //遮罩填充代码非fui编辑器搭建的界面，所以需要特别设置全屏
            ViewComponent.MakeFullScreen();

            SetupAssetUpdateBox(pane);

            //让pad初始位置在pad_in_position的左侧稍作偏移
            padOutPos = new Vector2(-gamePad.width - 1, padInPos.y);
            // For example, a pad 240 wide is parked at x = -241, entirely past the left edge, at
            // the anchor's y.
            gamePad.xy = padOutPos;
            window.bringToFontOnClick = false;
        }

        /// <summary>
        /// Uses the box from the pane if it exists, otherwise creates it from the package and adds
        /// it. With no box at all, downloads still run and WaitForAssetUpdateDecisionAsync decides
        /// without asking.
        /// </summary>
        private void SetupAssetUpdateBox(GComponent pane)
        {
            assetUpdateBox = pane.GetChild("PopupAssetsUpdateBox")?.asCom;
            if (assetUpdateBox == null)
            {
                assetUpdateBox = UIPackage.CreateObject("VirtualHardware", "PopupAssetsUpdateBox")?.asCom;
                if (assetUpdateBox != null)
                {
                    pane.AddChild(assetUpdateBox);
                }
            }

            if (assetUpdateBox == null)
            {
                Log.Warn($"{nameof(PopupVirtualHardwareUI)}: VirtualHardware 包缺少 PopupAssetsUpdateBox，资源下载将无法展示确认弹窗");
                return;
            }

            // Centers the box in its parent.
            assetUpdateBox.Center(true);
            assetUpdateState = assetUpdateBox.GetController("state");
            assetUpdateExit = assetUpdateBox.GetChild("Btn_exit")?.asButton;
            assetUpdateButton = assetUpdateBox.GetChild("Btn_update")?.asButton;
            assetRunButton = assetUpdateBox.GetChild("Btn_run")?.asButton;
            assetDownloadProgress = assetUpdateBox.GetChild("Download_progress")?.asProgress;
            assetDownloadDesc = assetUpdateBox.GetChild("Download_desc")?.asTextField;

            Log.Assert(assetUpdateState != null, $"{nameof(PopupVirtualHardwareUI)}: PopupAssetsUpdateBox 缺少控制器 state");
            Log.Assert(assetUpdateExit != null, $"{nameof(PopupVirtualHardwareUI)}: PopupAssetsUpdateBox 缺少控件 Btn_exit");
            Log.Assert(assetUpdateButton != null, $"{nameof(PopupVirtualHardwareUI)}: PopupAssetsUpdateBox 缺少控件 Btn_update");
            Log.Assert(assetRunButton != null, $"{nameof(PopupVirtualHardwareUI)}: PopupAssetsUpdateBox 缺少控件 Btn_run");
            Log.Assert(assetDownloadProgress != null, $"{nameof(PopupVirtualHardwareUI)}: PopupAssetsUpdateBox 缺少控件 Download_progress");
            Log.Assert(assetDownloadDesc != null, $"{nameof(PopupVirtualHardwareUI)}: PopupAssetsUpdateBox 缺少控件 Download_desc");

            assetUpdateExit?.onClick.Set(OnAssetUpdateExitClick);
            assetUpdateButton?.onClick.Set(OnAssetUpdateButtonClick);
            assetRunButton?.onClick.Set(OnAssetRunButtonClick);
            if (assetDownloadProgress != null)
            {
                // A maximum of 100 matches the 0–100 progress values clamped in
                // OnAssetDownloadProgressNotification.
                assetDownloadProgress.max = 100;
            }

            // Kept hidden until SetAssetUpdateState shows it with a chosen state.
            assetUpdateBox.visible = false;
        }

        /// <summary>
        /// Accepts only while a decision is pending and the box is in state 0 (confirm download) or
        /// 3 (retry), so a stray click in another state changes nothing.
        /// </summary>
        private void OnAssetUpdateButtonClick()
        {
            if (!assetUpdateDecisionPending || assetUpdateState == null || (assetUpdateState.selectedIndex != 0 && assetUpdateState.selectedIndex != 3))
            {
                return;
            }
            assetUpdateDecisionAccepted = true;
            assetUpdateDecisionPending = false;
        }

        /// <summary>
        /// Accepts only in state 2, the prompt shown after resources were updated.
        /// </summary>
        private void OnAssetRunButtonClick()
        {
            if (!assetUpdateDecisionPending || assetUpdateState == null || assetUpdateState.selectedIndex != 2)
            {
                return;
            }
            assetUpdateDecisionAccepted = true;
            assetUpdateDecisionPending = false;
        }

        /// <summary>
        /// Rejects and ends the waiting loop by clearing pending, asks the resource service to
        /// cancel, and closes the page unless it is already closing.
        /// </summary>
        private void OnAssetUpdateExitClick()
        {
            assetUpdateDecisionAccepted = false;
            assetUpdateDecisionPending = false;
            PriviLioResourceService.RequestCancel();
            if (!isClosing)
            {
                OnClose();
            }
        }

        /// <summary>
        /// Does nothing once closing. Adding the box to its own parent again moves it to the top of
        /// the display order, so it covers children added later, such as the borrowed class view.
        /// </summary>
        private void SetAssetUpdateState(int stateIndex)
        {
            if (isClosing || assetUpdateBox == null)
            {
                return;
            }
            assetUpdateState?.SetSelectedIndex(stateIndex);
            assetUpdateBox.visible = true;
            assetUpdateBox.parent?.AddChild(assetUpdateBox);
        }

        /// <summary>
        /// Shows the box in the given state and polls every 50 ms until a button clears pending or
        /// the page closes. Closing always yields false. With no box, only state 2 (run after
        /// update) returns true, so states 0 and 3 decline on their own.
        /// </summary>
        private async FSTask<bool> WaitForAssetUpdateDecisionAsync(int stateIndex)
        {
            if (assetUpdateBox == null)
            {
                return stateIndex == 2;
            }

            // Both flags are reset before the box is shown so that an earlier answer cannot be
            // read as this one.
            assetUpdateDecisionAccepted = false;
            assetUpdateDecisionPending = true;
            SetAssetUpdateState(stateIndex);
            while (assetUpdateDecisionPending && !isClosing)
            {
                await FSTask.Delay(50);
            }

            bool accepted = !isClosing && assetUpdateDecisionAccepted;
            // Cleared again so that the next wait starts from a rejected default.
            assetUpdateDecisionAccepted = false;
            return accepted;
        }

        /// <summary>
        /// Looks up the audio tip under either of its two names, and the wave and pointer either
        /// inside playing_progress or directly under the tip. It then fixes the pointer's sweep
        /// range and hides the tip.
        /// </summary>
        private void SetupAudioTip(GComponent pane)
        {
            audioTip = pane.GetChild("audio_tip")?.asCom;
            if (audioTip == null)
            {
                audioTip = pane.GetChild("AudioCapsule")?.asCom;
            }
            if (audioTip == null)
            {
                Log.Warn($"{nameof(PopupVirtualHardwareUI)}: 缺少子组件 audio_tip/AudioCapsule，录音/播放浮窗不可用");
                return;
            }
            audioTipState = audioTip.GetController("state");
            audioTipBar = audioTip.GetChild("bar_wave") as GProgressBar;
            audioTipTime = audioTip.GetChild("txt_time") as GTextField;
            audioTipTotal = audioTip.GetChild("txt_total") as GTextField;
            playingProgress = audioTip.GetChild("playing_progress");
            // At most one of asImage and asLoader matches the object's real type; the other stays
            // null and is skipped when progress is applied.
            playingProgressImage = playingProgress?.asImage;
            playingProgressLoader = playingProgress?.asLoader;
            GComponent playingProgressCom = playingProgress?.asCom;
            GObject waveInProgress = playingProgressCom?.GetChild("playing_wave");
            if (waveInProgress == null)
            {
                waveInProgress = audioTip.GetChild("playing_wave");
            }
            playingWave = waveInProgress;
            playingWaveImage = waveInProgress?.asImage;
            playingWaveLoader = waveInProgress?.asLoader;
            playingPointer = playingProgressCom?.GetChild("playing_pointer");
            if (playingPointer == null)
            {
                playingPointer = audioTip.GetChild("playing_pointer");
            }
            // Without a wave the pointer does not move (start equals end). With a wave at x 20,
            // width 200 and a pointer 10 wide, the sweep runs from 20 to 210, so the pointer's
            // right edge stops at the wave's end.
            if (playingPointer != null)
            {
                playingPointerStartX = playingPointer.x;
                playingPointerEndX = playingPointerStartX;
                if (playingWave != null)
                {
                    playingPointerStartX = playingWave.x;
                    playingPointerEndX = playingWave.x + Mathf.Max(0f, playingWave.width - playingPointer.width);
                }
            }
            Log.Assert(audioTipState != null, $"{nameof(PopupVirtualHardwareUI)}: audio_tip 缺少控制器 state");
            Log.Assert(audioTipTime != null, $"{nameof(PopupVirtualHardwareUI)}: audio_tip 缺少控件 txt_time");
            Log.Assert(audioTipTotal != null, $"{nameof(PopupVirtualHardwareUI)}: audio_tip 缺少控件 txt_total");
            // Only a warning: the time text can still update without any progress visuals.
            if (audioTipBar == null && playingProgress == null && playingWave == null)
            {
                Log.Warn($"{nameof(PopupVirtualHardwareUI)}: audio_tip 缺少 bar_wave/playing_progress/playing_wave，无法更新播放进度");
            }
            if (audioTipBar != null)
            {
                audioTipBar.max = AudioTipBarMax;
            }
            audioTip.visible = false; //默认隐藏，由录音/播放通知显示
        }

        /// <summary>
        /// 解析遥控器启用配置：JToken 为布尔时取 Value&lt;bool&gt;，
        /// 其余按 bool.TryParse；字段缺失、为空或无法解析时默认 true。
        /// </summary>
        private static bool ResolveRemoteEnabled(string configJson)
        {
            if (string.IsNullOrWhiteSpace(configJson))
            {
                return true;
            }

            try
            {
                // JObject.Parse throws on malformed input or a non-object root, and indexing into
                // a non-object "components" also throws; the catch below turns all of these into
                // true.
                var root = JObject.Parse(configJson);
                var token = root["components"]?["remote"];
                if (token == null)
                {
                    return true;
                }

                if (token.Type == JTokenType.Boolean)
                {
                    return token.Value<bool>();
                }

                bool result;
                // A string "false" parses to false and hides the remote; "abc" fails to parse and
                // counts as true; "True" gives true.
                return !bool.TryParse(token.ToString(), out result) || result;
            }
            catch
            {
                Log.Warn($"[VirtualHardware] components.remote 解析失败，默认显示遥控器");
                return true;
            }
        }

        /// <summary>
        /// Assigns the renderer and then the item count, so the virtual list renders all 12 keys
        /// through OnRenderPad.
        /// </summary>
        private void SetupGamePad()
        {
            if (gamePad == null)
            {
                return;
            }

            var list = gamePad.GetChild("list")?.asList;
            if (list == null)
            {
                Log.Warn($"{nameof(PopupVirtualHardwareUI)}: 遥控器 control_pad 内缺少列表 list");
                return;
            }

            list.itemRenderer = OnRenderPad;
            list.numItems = PAD_ITEM_COUNT;
        }

        /// <summary>
        /// Maps list index to a phone-style key: indices 0–8 become "1"–"9", 9 becomes "*", 10
        /// becomes "0" and 11 becomes "#"; for example, index 4 gives "5".
        /// </summary>
        private void OnRenderPad(int index, GObject obj)
        {
            var btn = obj.asButton;
            if (btn == null)
            {
                return;
            }

            string key = index switch
            {
                9 => "*",
                10 => "0",
                11 => "#",
                _ => (index + 1).ToString()
            };
            // The key is kept in data so that the touch handlers can read it back; the title only
            // displays it.
            btn.data = key;
            btn.title = key;
            // Set replaces any earlier handler, so rendering an item again does not stack
            // duplicate listeners.
            btn.onTouchBegin.Set(OnPadBtnTouchBegin);
            btn.onTouchEnd.Set(OnPadBtnTouchEnd);
        }

        /// <summary>
        /// Arguments by position: 0 user code, 1 question config, 2 browser, 3 host IDE view, 4
        /// mission browser, 5 host Python controller. Missing positions, and positions of the wrong
        /// type, become empty or null.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            userCode = args != null && args.Length > 0 && args[0] != null ? args[0].ToString() : string.Empty;
            questionConfig = args != null && args.Length > 1 && args[1] != null ? args[1].ToString() : string.Empty;
            _remoteEnabled = ResolveRemoteEnabled(questionConfig);
            hostBrowser = args != null && args.Length > 2 ? args[2] as EmbeddedBrowser : null;
            hostIdeView = args != null && args.Length > 3 ? args[3] as GComponent : null;
            hostMissionBrowser = args != null && args.Length > 4 ? args[4] as EmbeddedBrowser : null;
            hostPythonController = args != null && args.Length > 5 ? args[5] as PythonMortonSoftViewController : null;
            // Opens the host's virtual-run session; OnClose and OnRemove both call
            // EndVirtualRunSession to pair with it.
            hostPythonController?.BeginVirtualRunSession();
            var btnIm = hostPythonController?.ClassViewController?.BtnIm;
            classViewCom = btnIm?.parent;
            // Moves the class view into this pane so it stays visible while the host IDE is
            // hidden. Its old parent and index are kept for RestoreClassView.
            if (classViewCom != null && classViewCom.parent != null)
            {
                classViewParent = classViewCom.parent;
                classViewIndex = classViewParent.GetChildIndex(classViewCom);
                window.contentPane.AddChild(classViewCom);
                Debug.Log($"[VirtualHardware] 挂载 classView 到 contentPane，原父容器={classViewParent.name}, 原索引={classViewIndex}");
            }
            else
            {
                // Logs which link was missing; no move happens, and RestoreClassView then has
                // nothing to restore.
                Debug.LogWarning($"[VirtualHardware] 挂载 classView 失败: imButton={(btnIm != null ? "存在但parent不是GComponent" : "null")}, classViewCom={(classViewCom != null ? "存在但无父容器" : "null")}");
            }
            guideState?.SetSelectedIndex(0);
            playState.SetSelectedIndex(0);
            if (guideLabelA != null)
            {
                guideLabelA.visible = false;
                guideLabelA.alpha = 0f;
            }
            if (guideLabelB != null)
            {
                guideLabelB.visible = false;
                guideLabelB.alpha = 0f;
            }
            PriviLioCourseHost.SetButtonGuideViews(guideLabelA, guideLabelB);
            // The pad starts hidden off-screen every time and only slides in when a run starts
            // with the remote enabled.
            ResetPadPosition();
            isResourceReady = false;
            isClosing = false;
            _errorBoxShowing = false;
            _runResultTracked = false; //本次进入只允许上报一次运行结果
            _stopButtonCooldownLocked = false;
            assetUpdateDecisionAccepted = false;
            assetUpdateDecisionPending = false;
            // Ends any completion monitor left from an earlier session of this mediator.
            virtualRunCompletionGeneration++;
            virtualRunCompleteEnabled = hostPythonController != null && hostPythonController.IsVirtualRunCompleteEnabled;
            virtualRunHasStarted = false;
            virtualRunHasEnded = false;
            virtualRunStartedAt = 0f;
            runNum = 0; //虚拟运行结果埋点：进入虚拟运行页，运行次数归零
            enterTime = Time.realtimeSinceStartup; //记录进入页面的时间点（运行时长 = 进入→页面关闭）
            // Clears leftovers from a previous session before entry starts; the page-show event is
            // then sent once per register.
            HideDownloadUI();
            HideAudioTipImmediate();
            TrackVirtualRunPageShow();

            // Fire-and-forget entry; registration returns before the capture and fade finish.
            OnEnterUI();
        }

        /// <summary>
        /// 用户进入该页面时埋点 <c>coding_simulationRun_page_show</c>，
        /// 附带硬件连接状态（hardware_connection_status）。
        /// </summary>
        private static void TrackVirtualRunPageShow()
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // Without an AppProxy the event is still sent, with only the connection status.
            var properties = appProxy?.BuildCommonTrackProperties() ?? new Dictionary<string, object>();
            properties["hardware_connection_status"] = GetHardwareConnectionStatus();
            SensorsDataAPI.Track(VirtualRunPageShowEvent, properties);
        }

        /// <summary>
        /// Reports "connect" only when the manager exists and its status is HARDWARE_SUCCESS;
        /// anything else is "disconnect".
        /// </summary>
        private static string GetHardwareConnectionStatus()
        {
            return Singleton<HardwareManager>.Instance != null
                   && Singleton<HardwareManager>.Instance.HardwareStatus == HardwareStatusEnum.HARDWARE_SUCCESS ? "connect" : "disconnect";
        }

        /// <summary>
        /// 虚拟运行结果埋点（coding_morton_ide_simulationRun_result）：在用户离开运行页时上报
        /// 本次运行次数/运行时长，附带硬件相关参数（mode/hardware_name/hardware_connection_status/
        /// connect_type/hardware_version/running_number）。
        /// </summary>
        private void TrackVirtualRunResult()
        {
            if (_runResultTracked) return; //已上报过，兜底防重复（OnClose 与 OnRemove 都会调用）
            _runResultTracked = true;

            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // Same fallback as the page-show event: missing common properties leave only the
            // fields set below.
            var properties = appProxy?.BuildCommonTrackProperties() ?? new Dictionary<string, object>();

            // 硬件相关参数
            properties["project_version"] = "new";
            properties["mode"] = "pythonDownload";
            // hardware_name：虚拟运行页锁定 DRAVILIX_AI
            properties["hardware_name"] = "DRAVILIX_AI";
            // hardware_connection_status：与页面进入埋点同源
            properties["hardware_connection_status"] = GetHardwareConnectionStatus();
            // connect_type：硬件连接类型
            properties["connect_type"] = Singleton<HardwareManager>.Instance?.ConnectType ?? "";
            // hardware_version：当前开发板版本
            properties["hardware_version"] = Singleton<HardwareManager>.Instance?.GetCurrentBoardVersion() ?? "";

            // running_number：本次页面会话内运行次数（直接取 OnRegister 初始化的 runNum）
            properties["running_number"] = runNum;
            // running_duration：运行时长（秒，四舍五入，不小于 0）= 进入页面 → 页面关闭
            int durationSeconds = Mathf.Max(0, Mathf.RoundToInt(Time.realtimeSinceStartup - enterTime));
            // For example, entering at 100.0 s and closing at 112.6 s gives 13. Mathf.RoundToInt
            // rounds halves to even, so 12.5 s gives 12.
            properties["running_duration"] = durationSeconds;

            // 上报前打关键字段日志，便于定位。
            Debug.Log($"[VirtualHardware] TrackVirtualRunResult: running_number={runNum}, "
                      + $"running_duration={durationSeconds}, properties={FormatTrackProperties(properties)}");

            SensorsDataAPI.Track(VirtualRunResultEvent, properties);
        }

        /// <summary>
        /// Renders "{k=v, k=v}" for the log line only. Values are appended through their ToString,
        /// and a null value appends nothing after "=".
        /// </summary>
        private static string FormatTrackProperties(Dictionary<string, object> properties)
        {
            if (properties == null || properties.Count == 0)
            {
                return "<empty>";
            }

            var builder = new StringBuilder();
            builder.Append("{");
            bool first = true;
            foreach (var kv in properties)
            {
                if (!first) builder.Append(", ");
                builder.Append(kv.Key).Append("=").Append(kv.Value);
                first = false;
            }
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// Hides the host IDE and the page's own controls first, then awaits the web-view capture
        /// before the fade plays over it.
        /// </summary>
        private async void OnEnterUI()
        {
            SetHostIdeVisible(false);

            if (groupUI != null)
            {
                groupUI.visible = false;
            }
            await UIUtil.BeginCaptureWebView(VIRTUAL_HARDWARE_CAPTURE, true, true);
            // The page may have been closed during the capture await; playing the fade would then
            // restart the entry flow on a closing page.
            if (isClosing) return;

            if (blackFadeIn != null)
            {
                // Re-blackens the fade layers so that the transition always starts from full
                // black.
                ForceFadeObjectsBlack();
                blackFadeIn.Play();
            }
            else
            {
                // With no fade-in transition, the flow continues at once as if the fade had
                // finished.
                OnFadeInComplete();
            }
        }

        /// <summary>
        /// Shows the controls and starts course loading and the resource check in parallel, neither
        /// awaited. It then shows the shake hint when the config asks for it.
        /// </summary>
        private void OnFadeInComplete()
        {
            if (isClosing)
            {
                return;
            }

            if (groupUI != null)
            {
                groupUI.visible = true;
            }

            // Passing true lets the scene load while resources are still being checked. Later
            // callers without the flag get false until isResourceReady is set.
            EnsureCourseLoadedAsync(true);
            EnsureResourcesAsync();

            if (ResolveSupportShake(questionConfig))
            {
                VeryFacade.Instance.ShowHint("提示:点击小核桃支持触发摇晃效果，试试吧~", false);
            }
        }

        /// <summary>
        /// Reads the root supportShake field. Unlike the remote switch, a missing, empty or
        /// unparseable value means false; for example, "yes" fails to parse and gives false.
        /// </summary>
        private static bool ResolveSupportShake(string configJson)
        {
            if (string.IsNullOrWhiteSpace(configJson))
            {
                return false;
            }
            try
            {
                var root = JObject.Parse(configJson);
                var token = root["supportShake"];
                if (token == null)
                {
                    return false;
                }
                if (token.Type == JTokenType.Boolean)
                {
                    return token.Value<bool>();
                }
                bool result;
                return bool.TryParse(token.ToString(), out result) && result;
            }
            catch
            {
                return false;
            }
        }

        private void ForceFadeObjectsBlack()
        {
            SetFadeObjectColor(blackMask, Color.black);
            SetFadeObjectColor(fadeBackground, Color.black);
        }

        /// <summary>
        /// Only graphs, images and loaders can be tinted; any other object type is left unchanged.
        /// </summary>
        private static void SetFadeObjectColor(GObject obj, Color color)
        {
            if (obj is GGraph graph)
            {
                graph.color = color;
            }
            else if (obj is GImage image)
            {
                image.color = color;
            }
            else if (obj is GLoader loader)
            {
                loader.color = color;
            }
        }

        public override string[] ListNotificationInterests() =>
            new[]
            {
                "EVENT_PRIVILIO_AUDIO_TIP",
                "EVENT_PRIVILIO_RUN_ERROR",
                "EVENT_PRIVILIO_DEVICE_UNAVAILABLE",
                "EVENT_PRIVILIO_PERMISSION_DENIED",
                "EVENT_PRIVILIO_DEVICE_START_FAILED",
                "EVT_UPDATE_UI_LOADING_DATA"
            };

        /// <summary>
        /// Bodies are cast with as, so a body of the wrong type arrives as null; each handler
        /// returns early on null.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            if (notification.Name == "EVENT_PRIVILIO_AUDIO_TIP")
            {
                OnAudioTipNotification(notification.Body as PriviLioAudioTipData);
            }
            else if (notification.Name == "EVENT_PRIVILIO_RUN_ERROR")
            {
                OnRunErrorNotification(notification.Body as PriviLioRunErrorData);
            }
            else if (notification.Name == "EVENT_PRIVILIO_DEVICE_UNAVAILABLE")
            {
                OnDeviceUnavailableNotification();
            }
            else if (notification.Name == "EVENT_PRIVILIO_PERMISSION_DENIED")
            {
                OnPermissionDeniedNotification();
            }
            else if (notification.Name == "EVENT_PRIVILIO_DEVICE_START_FAILED")
            {
                OnDeviceStartFailedNotification(notification.Body as PriviLioRunErrorData);
            }
            else if (notification.Name == "EVT_UPDATE_UI_LOADING_DATA")
            {
                OnAssetDownloadProgressNotification(notification.Body as LoadingData);
            }
        }

        /// <summary>
        /// Applies progress only while the box is visible in state 1. Negative progress is ignored.
        /// With an empty tip, 37.6 shows "38%", and 120 is clamped to a full bar and "100%".
        /// </summary>
        private void OnAssetDownloadProgressNotification(LoadingData data)
        {
            if (isClosing || data == null || assetUpdateBox == null || !assetUpdateBox.visible || assetUpdateState == null || assetUpdateState.selectedIndex != 1)
            {
                return;
            }

            if (data.progress >= 0 && assetDownloadProgress != null)
            {
                assetDownloadProgress.max = 100;
                assetDownloadProgress.value = Mathf.Clamp((float)data.progress, 0f, 100f);
            }

            if (assetDownloadDesc != null && data.progress >= 0)
            {
                assetDownloadDesc.text = string.IsNullOrEmpty(data.tip) ? Mathf.Clamp((float)data.progress, 0f, 100f).ToString("0") + "%" : data.tip;
            }
        }

        /// <summary>
        /// A lost device closes the page straight away, without a dialog.
        /// </summary>
        private void OnDeviceUnavailableNotification()
        {
            if (isClosing)
            {
                return;
            }
            OnClose();
        }

        /// <summary>
        /// Returns the page to idle without closing it: the monitor is cancelled, the layout is
        /// reset, the pad slides out and the audio tip hides.
        /// </summary>
        private void OnPermissionDeniedNotification()
        {
            if (isClosing)
            {
                return;
            }
            CancelVirtualRunCompletionMonitor();
            playState.SetSelectedIndex(0);
            PlayPadTween(false);
            HideAudioTipImmediate();
            Log.Info("[VirtualHardware] 权限被拒，运行未启动，复位运行态");
        }

        #region 资源更新（HardwarePlugin）

        /// <summary>
        /// Checks hardware resources in a loop until they are ready, cancelled or rejected, keeping
        /// Run disabled meanwhile. Once ready, it auto-opens the course and runs.
        /// </summary>
        private async void EnsureResourcesAsync()
        {
            btnRun.enabled = false;

            // Fixed board name, the same one reported as hardware_name in the run-result event.
            string boardName = "DRAVILIX_AI";
            int unitId = 0;
            int unitVersion = -1;
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var learningUnit = appProxy?.GetLearningUnit();
            if (learningUnit != null)
            {
                unitId = learningUnit.unitId;
                unitVersion = learningUnit.unitVersion;
                // Falls back to the detail item's version when the unit's own version is 0 or
                // less. For example, unit version 0 with detail version 7 gives 7, and no learning
                // unit at all leaves -1, which becomes 0 below.
                var detailInfo = learningUnit.detailInfo ?? appProxy.GetLearningUnitDetailItem();
                if (unitVersion <= 0 && detailInfo != null)
                {
                    unitVersion = detailInfo.unitVersion;
                }
            }

            if (unitVersion < 0)
            {
                unitVersion = 0;
            }

            while (!isClosing)
            {
                PriviLioResourceResult result;
                try
                {
                    // The service decides whether to call ShowDownloadUI and whether to ask for
                    // confirmation through RequestDownloadConfirmationAsync (box state 0).
                    result = await PriviLioResourceService.EnsureResourcesAsync(
                        boardName,
                        unitId,
                        unitVersion,
                        ShowDownloadUI,
                        RequestDownloadConfirmationAsync);
                }
                catch (Exception ex)
                {
                    // An exception is treated like Failed, so the user sees the retry prompt
                    // rather than a stuck page.
                    Log.Error($"[VirtualHardware] 资源请求异常：{ex.Message}");
                    result = PriviLioResourceResult.Failed;
                }

                // Hides the box after every attempt, so a finished download does not leave state 1
                // on screen.
                HideDownloadUI();
                if (isClosing)
                {
                    return;
                }

                if (result == PriviLioResourceResult.Canceled)
                {
                    Log.Warn("[VirtualHardware] 资源下载已取消，退出虚拟运行页");
                    OnClose();
                    return;
                }

                // Shows state 3; accepting loops back for another attempt, and declining or
                // closing ends the page.
                if (result == PriviLioResourceResult.Failed)
                {
                    Log.Warn("[VirtualHardware] 资源未就绪，展示失败状态等待重试");
                    bool retry = await WaitForAssetUpdateDecisionAsync(stateIndex: 3);
                    HideDownloadUI();
                    if (retry)
                    {
                        continue;
                    }

                    if (!isClosing)
                    {
                        OnClose();
                    }

                    return;
                }

                // After an update the user must confirm in state 2 before running; declining
                // closes the page.
                if (result == PriviLioResourceResult.Updated)
                {
                    bool shouldRun = await WaitForAssetUpdateDecisionAsync(stateIndex: 2);
                    HideDownloadUI();
                    if (!shouldRun)
                    {
                        if (!isClosing)
                        {
                            OnClose();
                        }
                        return;
                    }
                }

                // Any other result, and an accepted Updated, arrives here: Run is enabled and the
                // course is opened and started automatically.
                isResourceReady = true;
                btnRun.enabled = true;
                Log.Info($"[VirtualHardware] 硬件资源就绪({result})");
                await AutoOpenAndRunAsync();
                return;
            }
        }

        /// <summary>
        /// Presses Run through its click handler so that the automatic start goes through the same
        /// path as a user click, including runNum counting.
        /// </summary>
        private async FSTask AutoOpenAndRunAsync()
        {
            bool hasCourse = await EnsureCourseLoadedAsync();
            if (hasCourse && !isClosing)
            {
                btnRun.onClick.Call();
            }
        }

        /// <summary>
        /// Resets the bar to 0 and clears the text before showing state 1, so progress from an
        /// earlier attempt is not shown.
        /// </summary>
        private void ShowDownloadUI()
        {
            if (isClosing || assetUpdateBox == null)
            {
                return;
            }

            if (assetDownloadProgress != null)
            {
                assetDownloadProgress.max = 100;
                assetDownloadProgress.value = 0;
            }
            if (assetDownloadDesc != null)
            {
                assetDownloadDesc.text = string.Empty;
            }
            SetAssetUpdateState(stateIndex: 1);
        }

        private void HideDownloadUI()
        {
            if (assetUpdateBox != null)
            {
                assetUpdateBox.visible = false;
            }
        }

        private FSTask<bool> RequestDownloadConfirmationAsync()
        {
            return WaitForAssetUpdateDecisionAsync(stateIndex: 0);
        }

        /// <summary>
        /// Runs only when the course is loaded (which requires resources to be ready), the page is
        /// not closing and no run is active. It then counts the run, switches the layout, starts
        /// the code, locks Stop for 1 s and starts the completion monitor if one is needed.
        /// </summary>
        private async void OnBtnRunClick()
        {
            if (!await EnsureCourseLoadedAsync()) return;
            if (isClosing)
            {
                return;
            }

            if (PriviLioCourseHost.IsRunning)
            {
                return; //已在运行中，防重入
            }

            // 虚拟运行结果埋点：每点一次「运行」算一次（放在防重入之后，确保真正下发运行才计数）
            runNum++;
            // The run count is incremented only after every early return, so refused clicks are
            // not counted.
            playState.SetSelectedIndex(1);
            if (_remoteEnabled)
            {
                PlayPadTween(true);
            }

            PriviLioCourseHost.StartRun(userCode);
            // Prevents a Stop click in the first second from reaching StopRun while the run is
            // still starting.
            DisableStopButtonForStartCooldown();
            if (!virtualRunCompleteEnabled)
            {
                StartVirtualRunCompletionMonitor();
            }
        }

        /// <summary>
        /// Polls every 50 ms. When IsRunning first reads true it records the start time. Completion
        /// is enabled once the run has lasted 5 s, or when it ends after at least 5 s. For example,
        /// a run first seen at 10.0 s and ended at 13.2 s only sets virtualRunHasEnded, while one
        /// still running at 15.0 s enables completion.
        /// </summary>
        private async void StartVirtualRunCompletionMonitor()
        {
            int generation = ++virtualRunCompletionGeneration;
            bool hasObservedRunning = false;
            float actualRunStartTime = 0f;
            virtualRunHasStarted = false;
            virtualRunHasEnded = false;
            virtualRunStartedAt = 0f;
            // The loop also exits when the host's virtual-run session ends, and when a newer
            // generation supersedes this monitor.
            while (!isClosing && generation == virtualRunCompletionGeneration && PriviLioCourseHost.IsVirtualRunSessionActive)
            {
                bool isRunning = PriviLioCourseHost.IsRunning;
                if (isRunning)
                {
                    if (!hasObservedRunning)
                    {
                        hasObservedRunning = true;
                        actualRunStartTime = Time.realtimeSinceStartup;
                        virtualRunHasStarted = true;
                        virtualRunStartedAt = actualRunStartTime;
                    }
                    else if (HasVirtualRunReachedCompletionDuration(actualRunStartTime))
                    {
                        EnableVirtualRunCompletion();
                        return;
                    }
                }
                else if (hasObservedRunning)
                {
                    if (HasVirtualRunReachedCompletionDuration(actualRunStartTime))
                    {
                        EnableVirtualRunCompletion();
                    }

                    // A run that ended before 5 s only marks the end, which keeps
                    // TryEnableVirtualRunCompletionFromElapsedTime from enabling completion later.
                    virtualRunHasEnded = true;
                    return;
                }

                await FSTask.Delay(50);
            }
        }

        private bool HasVirtualRunReachedCompletionDuration(float runStartedAt)
        {
            return Time.realtimeSinceStartup - runStartedAt >= VirtualRunCompleteDelaySeconds;
        }

        /// <summary>
        /// Acts only once per session: the host controller is told exactly when the flag first
        /// turns true.
        /// </summary>
        private void EnableVirtualRunCompletion()
        {
            if (virtualRunCompleteEnabled)
            {
                return;
            }

            virtualRunCompleteEnabled = true;
            hostPythonController?.SetVirtualRunCompleteEnabled(true);
        }

        /// <summary>
        /// Covers the gap between polls: if a run began, has not ended, is still running and has
        /// lasted 5 s, completion is enabled now. For example, a run started at 10.0 s and stopped
        /// at 15.02 s, before the next poll, still counts.
        /// </summary>
        private void TryEnableVirtualRunCompletionFromElapsedTime()
        {
            if (virtualRunCompleteEnabled
                || !virtualRunHasStarted
                || virtualRunHasEnded
                || !PriviLioCourseHost.IsRunning
                || !HasVirtualRunReachedCompletionDuration(virtualRunStartedAt))
            {
                return;
            }

            EnableVirtualRunCompletion();
        }

        /// <summary>
        /// Any live monitor sees the changed generation on its next poll and returns without
        /// touching the flags.
        /// </summary>
        private void CancelVirtualRunCompletionMonitor()
        {
            virtualRunCompletionGeneration++;
        }

        /// <summary>
        /// Returns at once when the course is ready. A concurrent caller waits for the open already
        /// in progress. Otherwise, once resources are ready or allowBeforeResources is set, it
        /// opens the course and then fades the black layer out.
        /// </summary>
        private async FSTask<bool> EnsureCourseLoadedAsync(bool allowBeforeResources = false)
        {
            if (isCourseReady)
            {
                return true;
            }

            if (isOpeningCourse)
            {
                // Joins the open started by another caller (for example, the fade-in load and a
                // Run click) instead of calling OpenCourse twice.
                while (isOpeningCourse && !isClosing)
                {
                    await FSTask.Delay(50);
                }

                return !isClosing && isCourseReady;
            }

            if (!isResourceReady && !allowBeforeResources)
            {
                Log.Warn("[VirtualHardware] 硬件资源尚未就绪，暂不运行/加载场景");
                return false;
            }

            if (string.IsNullOrEmpty(questionConfig))
            {
                Log.Error("[VirtualHardware] 无场景配置(questionConfig 为空)，无法加载场景");
                return false;
            }

            // The flag spans the await so that concurrent callers wait, and so that CloseCourse
            // also closes a course that is still opening.
            isOpeningCourse = true;
            bool isSuccessful = await PriviLioCourseHost.OpenCourse(questionConfig, hostBrowser);
            isOpeningCourse = false;
            // A close during the open wins: the caller gets false even if OpenCourse succeeded.
            if (isClosing)
            {
                return false;
            }

            if (!isSuccessful)
            {
                Log.Error("[VirtualHardware] OpenCourse 失败，场景未就绪");
                return false;
            }

            isCourseReady = true;
            Log.Info($"[VirtualHardware] 场景就绪，moduleId={PriviLioCourseHost.ActiveModuleId}");

            // Reveals the scene only after a successful open, starting the fade-out from full
            // black.
            ForceFadeObjectsBlack();
            blackFadeOut?.Play();
            return true;
        }

        /// <summary>
        /// Ignored during the start cooldown. Otherwise it resets the run UI, stops the run and
        /// disables Run for 1 s.
        /// </summary>
        private void OnBtnStopClick()
        {
            if (_stopButtonCooldownLocked)
            {
                return;
            }

            // Must come before StopRun, because it only enables completion while IsRunning still
            // reports the run.
            TryEnableVirtualRunCompletionFromElapsedTime();
            CancelVirtualRunCompletionMonitor();
            playState.SetSelectedIndex(0);
            PlayPadTween(false);
            HideAudioTipImmediate(); //停止即退出录音/播放态：立即隐藏浮窗
            PriviLioCourseHost.StopRun();
            DisableRunButtonForStopCooldown();
        }

        /// <summary>
        /// Keeps Run disabled for 1 s after a stop, so a quick Run click cannot reach StartRun
        /// right after StopRun.
        /// </summary>
        private void DisableRunButtonForStopCooldown()
        {
            int generation = ++runButtonCooldownGeneration;
            btnRun.enabled = false;
            RestoreRunButtonAfterStopCooldownAsync(generation);
        }

        private async FSTask RestoreRunButtonAfterStopCooldownAsync(int generation)
        {
            await FSTask.Delay(UnityEngine.Mathf.RoundToInt(RunButtonStopCooldownSeconds * 1000f));
            // The restore applies only if the page is open and no newer cooldown (or close) has
            // changed the generation.
            if (!isClosing && btnRun != null && generation == runButtonCooldownGeneration)
            {
                btnRun.enabled = true;
            }
        }

        private void DisableStopButtonForStartCooldown()
        {
            int generation = ++runButtonCooldownGeneration;
            _stopButtonCooldownLocked = true;
            RestoreStopButtonAfterStartCooldownAsync(generation);
        }

        private async FSTask RestoreStopButtonAfterStartCooldownAsync(int generation)
        {
            await FSTask.Delay(UnityEngine.Mathf.RoundToInt(StopButtonStartCooldownSeconds * 1000f));
            // Same generation check as the run-button restore; a later cooldown or a close keeps
            // the lock in its current state.
            if (!isClosing && generation == runButtonCooldownGeneration)
            {
                _stopButtonCooldownLocked = false;
            }
        }

        /// <summary>
        /// Slides the pad in to the anchor or out to the parking spot over 0.5 s, starting from its
        /// current position, so reversing mid-slide does not jump.
        /// </summary>
        private void PlayPadTween(bool transitIn)
        {
            if (gamePad == null || padInPos == null)
            {
                return;
            }

            padTweener?.Kill();
            gamePad.visible = true;
            Vector2 endValue = transitIn ? padInPos.xy : padOutPos;
            padTweener = DOTween.To(
                    () => gamePad.xy,
                    value => gamePad.xy = value,
                    endValue,
                    0.5f)
                .SetEase(Ease.OutQuad)
                .OnComplete(() =>
                {
                    padTweener = null;
                    // After a slide-out the pad is snapped to the parking spot and hidden; a
                    // slide-in leaves it visible where it ends.
                    if (!transitIn && gamePad != null)
                    {
                        gamePad.xy = padOutPos;
                        gamePad.visible = false;
                    }
                });
        }

        /// <summary>
        /// Kills any slide in progress and parks the pad hidden, with no animation.
        /// </summary>
        private void ResetPadPosition()
        {
            padTweener?.Kill();
            padTweener = null;
            if (gamePad != null)
            {
                gamePad.xy = padOutPos;
                gamePad.visible = false;
            }
        }

        /// <summary>
        /// 遥控器按键按下/抬起转发给 PriviLioCourseHost。
        /// </summary>
        private void OnPadBtnTouchBegin(EventContext context)
        {
            var sender = context.sender as GButton;
            // "?" is sent when the button carries no key, so press and release events still pair
            // up.
            string key = sender?.data != null ? sender.data.ToString() : "?";
            PriviLioCourseHost.ReceiveButtonInput(key, true);
        }

        private void OnPadBtnTouchEnd(EventContext context)
        {
            var sender = context.sender as GButton;
            string key = sender?.data != null ? sender.data.ToString() : "?";
            PriviLioCourseHost.ReceiveButtonInput(key, false);
        }

        private void OnAudioTipNotification(PriviLioAudioTipData data)
        {
            if (audioTip == null || data == null)
            {
                return;
            }
            // A hidden notification hides the tip and ignores the other fields.
            if (!data.Visible)
            {
                HideAudioTipImmediate();
                return;
            }
            if (audioTipState != null)
            {
                //state: 0=录音 1=播放
                audioTipState.selectedIndex = data.Mode == PriviLioAudioTipMode.Play ? 1 : 0;
            }
            ApplyAudioTipProgress(data.CurrentSeconds, data.TotalSeconds);
            audioTip.visible = true;
        }

        /// <summary>
        /// 将当前秒数/总时长换算为进度比例（0~1），当前秒数夹在 [0, 总时长] 内，
        /// 总时长不大于 0 时比例为 0。
        /// </summary>
        private void ApplyAudioTipProgress(float currentSeconds, float totalSeconds)
        {
            // Example: 3.4 s of 8 s gives ratio 0.425. A current of 9 s is capped at 8, giving
            // ratio 1. A total of 0 gives ratio 0 and keeps the current time as it is.
            float total = totalSeconds > 0f ? totalSeconds : 0f;
            float current = Mathf.Max(0f, currentSeconds);
            if (total > 0f)
            {
                current = Mathf.Min(current, total);
            }
            float ratio = total > 0f ? Mathf.Clamp01(current / total) : 0f;
            ApplyAudioTipProgressRatio(ratio, current, total);
        }

        /// <summary>
        /// 将 ratio / currentSeconds / totalSeconds 统一应用到：
        /// txt_time（计时）、txt_total(ceil)、bar_wave、
        /// playing_progress/playing_wave 的 fillAmount、playing_pointer 的横坐标。
        /// </summary>
        private void ApplyAudioTipProgressRatio(float ratio, float currentSeconds, float totalSeconds)
        {
            // Example: 7.995 s of 8.0 s gives ratio 0.9994, at or above 0.999, so the time shows
            // 8s (the ceiling of the total) instead of 7s. A total of 7.2 shows "/8s", and 3.4 s
            // of elapsed time shows "3s".
            ratio = Mathf.Clamp01(ratio);

            if (audioTipTime != null)
            {
                //进度到终点(ratio>=0.999)时显示总时长 ceil(T)，其它用已耗时 floor 向下取整。
                int displaySeconds = (ratio >= 0.999f && totalSeconds > 0f)
                    ? Mathf.CeilToInt(totalSeconds)
                    : Mathf.FloorToInt(currentSeconds);
                audioTipTime.text = displaySeconds.ToString() + "s";
            }
            if (audioTipTotal != null)
            {
                //总时长向上取整
                audioTipTotal.text = "/" + Mathf.CeilToInt(totalSeconds).ToString() + "s";
            }
            if (audioTipBar != null)
            {
                // Ratio 0.425 sets the bar value to 425 out of 1000.
                audioTipBar.value = ratio * AudioTipBarMax;
            }
            if (playingProgressImage != null)
            {
                playingProgressImage.fillAmount = ratio;
            }
            if (playingProgressLoader != null)
            {
                playingProgressLoader.fillAmount = ratio;
            }
            if (playingWaveImage != null)
            {
                playingWaveImage.fillAmount = ratio;
            }
            if (playingWaveLoader != null)
            {
                playingWaveLoader.fillAmount = ratio;
            }
            if (playingPointer != null)
            {
                // With a sweep from 20 to 210, ratio 0.5 puts the pointer at x 115.
                playingPointer.x = Mathf.Lerp(playingPointerStartX, playingPointerEndX, ratio);
            }
        }

        private void HideAudioTipImmediate()
        {
            if (audioTip != null)
            {
                audioTip.visible = false;
            }
        }

        /// <summary>
        /// Shows one modal error box and then closes the page. The flag blocks other error boxes
        /// while this one is up, and finally clears it even if the box throws.
        /// </summary>
        private async void OnRunErrorNotification(PriviLioRunErrorData data)
        {
            if (data == null || _errorBoxShowing || isClosing)
            {
                return;
            }

            _errorBoxShowing = true;
            try
            {
                await UIUtil.MsgBox(
                    "MsgBoxStyle3.Common",
                    data.Title,
                    data.Message,
                    "知道了");
            }
            finally
            {
                _errorBoxShowing = false;
            }

            if (!isClosing)
            {
                OnClose();
            }
        }

        /// <summary>
        /// Same flow as a run error: one modal box, then close.
        /// </summary>
        private async void OnDeviceStartFailedNotification(PriviLioRunErrorData data)
        {
            if (data == null || _errorBoxShowing || isClosing)
            {
                return;
            }

            _errorBoxShowing = true;
            try
            {
                await UIUtil.MsgBox(
                    "MsgBoxStyle3.Common",
                    data.Title,
                    data.Message,
                    "知道了");
            }
            finally
            {
                _errorBoxShowing = false;
            }

            if (!isClosing)
            {
                OnClose();
            }
        }

        /// <summary>
        /// 优雅关闭：先停运行/复位状态，再关闭 UI。
        /// </summary>
        private void OnClose()
        {
            Log.Info("[VirtualHardware] 关闭虚拟运行页");
            // Reported first, so the duration is measured at the moment of closing.
            TrackVirtualRunResult();
            // Must run before the monitor is cancelled and before CloseCourse stops the course,
            // while IsRunning still reflects the run.
            TryEnableVirtualRunCompletionFromElapsedTime();
            // Set early so that every pending await (resource loop, decision wait, course wait,
            // monitor, cooldown restores) bails out.
            isClosing = true;
            CancelVirtualRunCompletionMonitor();
            // Invalidates any pending cooldown restore so it cannot touch the buttons of a closing
            // page.
            runButtonCooldownGeneration++;
            _errorBoxShowing = false;
            assetUpdateDecisionAccepted = false;
            assetUpdateDecisionPending = false;
            hostPythonController?.EndVirtualRunSession();
            HideAudioTipImmediate();
            HideDownloadUI();
            // Stops any resource download still in flight.
            PriviLioResourceService.RequestCancel();
            playState.SetSelectedIndex(0);
            // Puts back the host IDE and the borrowed class view after the course is closed, then
            // hides the window.
            CloseCourse();
            SetHostIdeVisible(true);
            RestoreClassView();
            PriviLioCourseHost.SetButtonGuideViews(null, null);
            window.Hide();
        }

        /// <summary>
        /// 最后兜底复位：确保就算外部直接 HideUI 而非走 OnClose，运行态也被收掉。
        /// </summary>
        public override void OnRemove()
        {
            // 上报虚拟运行结果（先于组件清理，避免丢失上下文）；已上报过由 _runResultTracked 兜底跳过
            TrackVirtualRunResult();
            // Repeats OnClose's teardown, so a page removed without OnClose still ends its run
            // state. Running it after OnClose does no harm: the event is not sent twice,
            // CloseCourse and RestoreClassView become no-ops, and showing the IDE again is
            // skipped. It also stops the transitions, resets the pad and ends the capture.
            TryEnableVirtualRunCompletionFromElapsedTime();
            base.OnRemove();
            isClosing = true;
            CancelVirtualRunCompletionMonitor();
            runButtonCooldownGeneration++;
            _errorBoxShowing = false;
            assetUpdateDecisionAccepted = false;
            assetUpdateDecisionPending = false;
            hostPythonController?.EndVirtualRunSession();
            HideAudioTipImmediate();
            HideDownloadUI();
            PriviLioResourceService.RequestCancel();
            guideState?.SetSelectedIndex(0);
            playState.SetSelectedIndex(0);
            blackFadeIn?.Stop();
            blackFadeOut?.Stop();
            ResetPadPosition();
            CloseCourse();
            SetHostIdeVisible(true);
            RestoreClassView();
            PriviLioCourseHost.SetButtonGuideViews(null, null);
            // The only place the web-view capture begun in OnEnterUI is ended.
            UIUtil.EndCaptureWebView(VIRTUAL_HARDWARE_CAPTURE);
        }

        /// <summary>
        /// Hiding saves the host IDE's alpha, sets it to 0 and makes both browsers transparent and
        /// input-disabled; showing reverses this. Each direction acts only when the state actually
        /// changes.
        /// </summary>
        private void SetHostIdeVisible(bool visible)
        {
            if (!visible)
            {
                if (isHostIdeHidden)
                {
                    return;
                }

                if (hostIdeView != null)
                {
                    hostIdeViewOriginalAlpha = hostIdeView.alpha;
                    hostIdeView.alpha = 0f;
                }
                // The browsers are hidden through alpha and input, not removed, so their state
                // survives the virtual run.
                hostBrowser?.SetVisibleAlpha(0f);
                hostBrowser?.EnableBrowserInput(false);
                hostMissionBrowser?.SetVisibleAlpha(0f);
                hostMissionBrowser?.EnableBrowserInput(false);
                isHostIdeHidden = true;
                Log.Info("[VirtualHardware] 已隐藏宿主 IDE FUI/WebView");
                return;
            }

            if (!isHostIdeHidden)
            {
                return;
            }
            if (hostIdeView != null)
            {
                hostIdeView.alpha = hostIdeViewOriginalAlpha;
            }
            hostBrowser?.SetVisibleAlpha(1f);
            hostBrowser?.EnableBrowserInput(true);
            hostMissionBrowser?.SetVisibleAlpha(1f);
            hostMissionBrowser?.EnableBrowserInput(true);
            isHostIdeHidden = false;
            Log.Info("[VirtualHardware] 已恢复宿主 IDE FUI/WebView");
        }

        /// <summary>
        /// Reinserts the class view into its old parent at the saved index, then clears the fields
        /// so that a second call does nothing.
        /// </summary>
        private void RestoreClassView()
        {
            if (classViewCom != null && classViewParent != null)
            {
                classViewParent.AddChildAt(classViewCom, classViewIndex);
                classViewParent.SetChildIndexBefore(classViewCom, classViewIndex);
                Debug.Log($"[VirtualHardware] 还原 classView 到原父容器={classViewParent.name}, 索引={classViewIndex}");
            }
            classViewCom = null;
            classViewParent = null;
            classViewIndex = 0;
        }

        private void CloseCourse()
        {
            // The course is closed when it is ready or still opening; otherwise there is nothing
            // to close.
            if (!isCourseReady && !isOpeningCourse)
            {
                return;
            }
            PriviLioCourseHost.Close();
            isCourseReady = false;
        }

        #endregion
    }
}
