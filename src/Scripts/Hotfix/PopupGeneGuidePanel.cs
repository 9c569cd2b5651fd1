/*
 * Runs a full-screen guide overlay that is driven by notifications and walks the user through a
 * series of guide steps. Each "EVT_GENE_GUIDE_NEXT_STEP" body has its positions converted to local
 * coordinates. NextStep then cancels any running step and starts RunStepAsync, which draws the
 * highlight frame, places the block area and finger, starts a timeout and plays the step's audio.
 * A step is reported complete as "EVT_GENE_GUIDE_COMPLETE_STEP" after a click inside the
 * highlight, after setup for AudioEnd steps, or from the debug button. When the enum value that
 * follows the completed step is a Complete marker, the window hides. _curStep and _stepCts are
 * shared by all these paths, and OnRemove undoes the popup hiding and capture done in OnRegister.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupGeneGuidePanel.Common")]
    public class PopupGeneGuidePanel : VeryMediator
    {
        public override string MediatorName { get => "PopupGeneGuidePanel"; }
        private bool isMobilePlatform => UnityEngine.Application.isMobilePlatform;
        /// <summary>
        /// Uses an as-cast, so this is null when the view component is not a PopupWindow; OnCreate
        /// dereferences it straight away.
        /// </summary>
        private PopupWindow window => ViewComponent as PopupWindow;
        // 步骤音频映射
        private Dictionary<GeneGuideStep.GeneGuideStepType, string> audioDic = new Dictionary<GeneGuideStep.GeneGuideStepType, string>
        {
            { GeneGuideStep.GeneGuideStepType.ShowTask, "step1_showtask.mp3" },
            { GeneGuideStep.GeneGuideStepType.ShowCursor, "step3_showcursor.mp3" },
            { GeneGuideStep.GeneGuideStepType.ClickKeyboardEntry, "step4_clickkeyboardentry.mp3" },
            { GeneGuideStep.GeneGuideStepType.ShowKeyboard, "step5_showkeyboard.mp3" },
            { GeneGuideStep.GeneGuideStepType.ShowKeyboardBlink, "step6_showkeyboard_blink.mp3" },
            { GeneGuideStep.GeneGuideStepType.ClickKeyboard1WhenNoInput, "step9_clickkeyboard1noinput.mp3" },
            { GeneGuideStep.GeneGuideStepType.ClickKeyboard2WhenNoInput, "step10_clickkeyboard2noinput.mp3" },
            { GeneGuideStep.GeneGuideStepType.ClickKeyboard3WhenNoInput, "step11_clickkeyboard3noinput.mp3" },
            { GeneGuideStep.GeneGuideStepType.ClickRunButton, "step12_clickrunbutton.mp3" },
            { GeneGuideStep.GeneGuideStepType.ShowImView, "step15_showimview.mp3" },
            { GeneGuideStep.GeneGuideStepType.ShowFaceBar, "step16_showfacebar.mp3" },
            { GeneGuideStep.GeneGuideStepType.ClickFace, "step18_clickface.mp3" },
            { GeneGuideStep.GeneGuideStepType.ShowSendView, "step20_showsendview.mp3" },
            // 小学版
            { GeneGuideStep.GeneGuideStepType.LowAgeClickImEntry, "lowage_step1_clickimentry.mp3" },
            { GeneGuideStep.GeneGuideStepType.LowAgeShowImView, "lowage_step2_showimview.mp3" },
            { GeneGuideStep.GeneGuideStepType.LowAgeShowClickVoiceBtn, "lowage_step3_showvoicebtn.mp3" },
            { GeneGuideStep.GeneGuideStepType.LowAgeDemoRecording, "lowage_step4_demo_recording.mp3" },
            { GeneGuideStep.GeneGuideStepType.LowAgeDemoStopRecording, "lowage_step5_demosend.mp3" },
            { GeneGuideStep.GeneGuideStepType.LowAgeDemoSendResult, "lowage_step6_demosendresult.mp3" },
            { GeneGuideStep.GeneGuideStepType.LowAgeClickVoiceBtn, "lowage_step7_clickvoicebtn.mp3" },
            { GeneGuideStep.GeneGuideStepType.LowAgeShowSendResult, "lowage_step8_showsendresult.mp3" },
        };

        /// <summary>
        /// Read by RunTimeoutAsync when each step starts, so a change takes effect from the next
        /// step; running out ends the whole guide, not just the step.
        /// </summary>
        public float timeoutSeconds = 70f; // 外部可配置

        /// <summary>
        /// Prefix for every sound name; for example step1_showtask.mp3 is loaded from
        /// audio/geneGuide/step1_showtask.mp3.
        /// </summary>
        const string AudioPath = "audio/geneGuide/";
        private GGraph _maskBg; //蒙版
        /// <summary>
        /// Highlight rectangle, redrawn for each step at showPos with size showArea.
        /// </summary>
        private GGraph _holeFrame; //目标框
        /// <summary>
        /// Pointer placed at the centre of the highlighted area and shown only for click-style
        /// steps.
        /// </summary>
        private GComponent _finger; //引导手
        private GComponent _guideMask;


        /// <summary>
        /// Covers the whole stage after a step completes and matches the highlight while a step
        /// without blockArea is set up. At the end of setup it stays visible only when the step
        /// supplies a blockArea, whose position and size it takes.
        /// </summary>
        private GGraph blockAreaView;   // 禁用区域图
        private GGraph _cursor; //光标提示
        private GComponent _bubble; //对话气泡
        private GTextField _bubbleMsg; //气泡提示文本
        /// <summary>
        /// These three transitions are played only for the two low-age voice-button steps.
        /// </summary>
        private Transition mouseClickTransition;
        private Transition fingerPressStartTransition;
        private Transition fingerPressEndTransition;
        private GImage _mouse; //鼠标提示（电脑提示点击）
        private GImage _fingerLongpress; //手指抬起（手机提示长按）
        /// <summary>
        /// Read by the debug button and parsed as an integer step type.
        /// </summary>
        private GTextInput mInput;
        private GButton debugFinish; //完成按钮
        /// <summary>
        /// True only after a step's setup has shown the finger; OnPanelClick ignores every click
        /// while it is false.
        /// </summary>
        private bool _canClick = false; //步骤是否可以点击

        /// <summary>
        /// Token source for the step currently running; RunStepAsync replaces it and CancelStep
        /// cancels and disposes it, which stops that step's setup, audio wait and timeout.
        /// </summary>
        private CancellationTokenSource _stepCts;

        /// <summary>
        /// Set by each NEXT_STEP notification; RunStepAsync, OnPanelClick, the timeout and the
        /// debug button all read it.
        /// </summary>
        private GeneGuideStep _curStep; //当前步骤
        private AppProxy _appProxy;
        private CourseProxy mCourseProxy;
        /// <summary>
        /// Sound started most recently; stopped when a new step starts and after a hit inside the
        /// highlight.
        /// </summary>
        private ISoundInstance audioInstance;
        /// <summary>
        /// Optional child, placed and toggled only through SET_FAKE_AUDIO notifications.
        /// </summary>
        private GObject _fakeAudio;

        public override void OnCreate()
        {
            window.MakeFullScreen(); //设置全屏窗口
            window.onShowAnimation = null;
            _guideMask = window.contentPane.GetChild("mask").asCom;
            _maskBg = _guideMask.GetChild("maskBg").asGraph;
            _holeFrame = _guideMask.GetChild("holeFrame").asGraph;
            // finger and cursor are looked up with ?., so a missing child leaves the field null;
            // the other lookups throw here if their child is absent.
            _finger = window.contentPane.GetChild("finger")?.asCom;
            blockAreaView = window.contentPane.GetChild("block_area").asGraph;
            _cursor = window.contentPane.GetChild("cursor")?.asGraph;
            _bubble = window.contentPane.GetChild("bubble").asCom;
            _bubbleMsg = _bubble.GetChild("msg").asTextField;
            mInput = window.contentPane.GetChild("debug_input").asTextInput;
            mouseClickTransition = window.contentPane.GetTransition("mouse_click");
            fingerPressStartTransition = window.contentPane.GetTransition("finger_press_start");
            fingerPressEndTransition = window.contentPane.GetTransition("finger_press_end");
            _mouse = window.contentPane.GetChild("mouse").asImage;
            _fingerLongpress = window.contentPane.GetChild("finger_longpress").asImage;
            debugFinish = window.contentPane.GetChild("debug_complete").asButton;
            _fakeAudio = window.contentPane.GetChild("fake_audio");
            if (_fakeAudio != null) _fakeAudio.visible = false;
            // Parses the input as an int, casts it to the step enum and overwrites the current
            // step's type before reporting it complete. Typing 5 completes the step as enum value
            // 5. Empty or non-numeric text makes int.Parse throw, and _curStep must already be
            // set.
            debugFinish.onClick.Set(() =>
            {
                var param = int.Parse(mInput.text);
                var type = (GeneGuideStep.GeneGuideStepType)param;
                _curStep.stepType = type;
                UnityEngine.Debug.Log($"##### debug finish={type}");
                SendNotification("EVT_GENE_GUIDE_COMPLETE_STEP", _curStep);
            });
            _holeFrame.touchable = false; //穿透点击避免截图出问题
            // Listens on the whole stage rather than on the hole, so OnPanelClick receives every
            // click and does its own hit test.
            Stage.inst.onClick.Add(OnPanelClick);
        }

        public override void OnRegister(object[] args)
        {
            UIUtil.MortonScreenCapture = true;
            // Both proxies are needed later by OnRemove to reset the guide flags.
            mCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            CaptureScreen(true); //把IDE的页面截图有利于播放引导
            ViewComponent.sortingOrder = 20; //当引导时顶层窗口前置(相当于而所有界面系统引导界面最上，由于引导界面含截图，超过当前界面由于截图问题视觉感觉异常故额外操作)
            TriggerMicrophonePopupVisible(false); //把麦克风弹窗界面隐藏，由于截图问题视觉感觉异常故额外操作
            // Clicks stay disabled until the first step has finished its setup.
            _canClick = false;
            _fingerLongpress.visible = false;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_GENE_GUIDE_NEXT_STEP":
                    _curStep = (GeneGuideStep)notification.Body;
                    // Positions arrive in global coordinates and are converted in place, so
                    // drawing and the click hit test both use local space. Because the step object
                    // itself is changed, sending the same instance again converts it a second
                    // time.
                    _curStep.showPos = ViewComponent.GlobalToLocal(_curStep.showPos);
                    if (_curStep.blockArea != null)
                    {
                        _curStep.blockArea.pos = ViewComponent.GlobalToLocal(_curStep.blockArea.pos);
                    }
                    // Hidden until RunStepAsync decides whether this step shows the finger.
                    _finger.visible = false;
                    blockAreaView.visible = true;
                    NextStep();
                    break;
                case "EVT_GENE_GUIDE_COMPLETE_STEP":
                    var completedStep = (GeneGuideStep)notification.Body;
                    Log($"COMPLETE_STEP name={completedStep.stepType}");
                    // The block area covers the whole stage and clicks stop, so nothing underneath
                    // can be touched until the next step arrives.
                    blockAreaView.position = Vector3.zero;
                    blockAreaView.size = GRoot.inst.size;
                    blockAreaView.visible = true;
                    _canClick = false;
                    _bubble.visible = false;
                    _finger.visible = false;
                    if (completedStep.stepType == GeneGuideStep.GeneGuideStepType.ClickImEntry || completedStep.stepType == GeneGuideStep.GeneGuideStepType.LowAgeClickImEntry)
                    {
                        _holeFrame.visible = false;
                    }
                    // The flow end is found by enum order: the completed value plus one. If the
                    // completed step is 10 and CompleteIM is 11, the guide ends. The next step
                    // itself arrives in its own NEXT_STEP notification.
                    var nextStep = completedStep.stepType + 1;
                    if (nextStep == GeneGuideStep.GeneGuideStepType.CompleteIDE || nextStep == GeneGuideStep.GeneGuideStepType.CompleteIM || nextStep == GeneGuideStep.GeneGuideStepType.CompleteLowAgeIM)
                    {
                        EndGuide();
                    }
                    break;
                case "EVT_GENE_GUIDE_SET_FAKE_AUDIO":
                    // The body must be a boxed (bool, Vector2) tuple; any other type makes this
                    // unboxing cast throw.
                    var fakeAudioCmd = ((bool visible, Vector2 pos))notification.Body;
                    SetFakeAudioVisible(fakeAudioCmd.visible, fakeAudioCmd.pos);
                    break;
                case "EVT_GENE_GUIDE_HIDE_FINGER":
                    _finger.visible = false;
                    _canClick = false;
                    break;
                case "IDE_QUIT":
                    Log("IDE_QUIT");
                    // Goes through ForceEndGuide, so listeners also receive
                    // EVT_GENE_GUIDE_FORCE_STOP.
                    ForceEndGuide();
                    break;
            }
        }

        /// <summary>
        /// PureMVC delivers to HandleNotification only the names listed here.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            return new string[]
            {
                "EVT_GENE_GUIDE_COMPLETE_STEP",
                "EVT_GENE_GUIDE_NEXT_STEP",
                "EVT_GENE_GUIDE_START",
                "EVT_GENE_GUIDE_SET_FAKE_AUDIO",
                "EVT_GENE_GUIDE_HIDE_FINGER",
                "IDE_QUIT"
            };
        }

        private void NextStep()
        {
            // The previous run is cancelled first, so its pending delay, audio wait and timeout
            // stop before the new run starts.
            CancelStep();
            Log($"NextStep name={_curStep.stepType} pos={_curStep.showPos} size={_curStep.showArea}");
            // ShowCursor and ClickKeyboard1 end web-view capture, and ClickKeyboardEntry and
            // ClickRunButton start it again; every other step leaves capture as it is.
            switch (_curStep.stepType)
            {
                case GeneGuideStep.GeneGuideStepType.ShowCursor:
                case GeneGuideStep.GeneGuideStepType.ClickKeyboard1:
                    CaptureScreen(false);
                    break;
                case GeneGuideStep.GeneGuideStepType.ClickKeyboardEntry:
                case GeneGuideStep.GeneGuideStepType.ClickRunButton:
                    CaptureScreen(true);
                    break;
            }
            // Not awaited; RunStepAsync catches its own exceptions.
            _ = RunStepAsync(_curStep);
        }

        private async FSTask RunStepAsync(GeneGuideStep step)
        {
            try
            {
                // 1. 初始化状态
                _canClick = false;
                // Stops the sound of the previous step before this one sets up.
                audioInstance?.Stop();
                // The token source is created before this delay, so a CancelStep during these
                // 200 ms stops this run before it draws anything or starts a timeout.
                // 2. 创建取消令牌
                _stepCts = new CancellationTokenSource();
                var token = _stepCts.Token;
                await FSTask.Delay(200);
                token.ThrowIfCancellationRequested();

                // 3. 绘制高亮框
                _holeFrame.SetXY(step.showPos.x, step.showPos.y);
                // Draws a rounded rectangle of size showArea, relative to showPos, with the same
                // radius on all four corners.
                _holeFrame.DrawRoundRect(step.showArea.x, step.showArea.y, Color.white, step.cornerRadius, step.cornerRadius, step.cornerRadius, step.cornerRadius);
                _holeFrame.visible = true;

                // 4. 禁用区域
                if (step.blockArea == null)
                {
                    // With no blockArea, the blocker matches the highlight during setup, and it is
                    // hidden again at the end.
                    blockAreaView.position = step.showPos;
                    blockAreaView.size = step.showArea;
                }

                // 5. 手指初始位置
                if (_finger != null)
                {
                    // Centres the finger; showPos (100,200) with showArea (80,40) puts it at
                    // (140,220).
                    _finger.SetXY(step.showPos.x + step.showArea.x / 2, step.showPos.y + step.showArea.y / 2);
                }

                // 6. 启动超时（不等待，只启动并监听）
                _ = RunTimeoutAsync(token);

                if (step.stepType == GeneGuideStep.GeneGuideStepType.LowAgeShowClickVoiceBtn ||
                    step.stepType == GeneGuideStep.GeneGuideStepType.LowAgeDemoStopRecording)
                {
                    //横竖屏点击长按
                    if (isMobilePlatform)
                    {
                        // On mobile a long-press finger hint appears at showPos+(150,120);
                        // FairyGUI's Play(1, d) plays the transition once after d seconds.
                        _fingerLongpress.position = step.showPos + new Vector2(150, 120);
                        if (step.stepType == GeneGuideStep.GeneGuideStepType.LowAgeShowClickVoiceBtn)
                        {
                            fingerPressStartTransition.Play(1, 1.8f);
                        }
                        else
                        {
                            fingerPressEndTransition.Play(1, 2f);
                        }
                    }
                    else
                    {
                        // On other platforms a mouse hint appears at showPos+(70,70) and the click
                        // transition plays.
                        _mouse.position = step.showPos + Vector2.one * 70;
                        if (step.stepType == GeneGuideStep.GeneGuideStepType.LowAgeShowClickVoiceBtn)
                        {
                            mouseClickTransition.Play(1, 0.5f);
                        }
                        else
                        {
                            mouseClickTransition.Play(1, 2f);
                        }
                    }
                }
                // 7. 播放音频
                var audioName = !string.IsNullOrEmpty(_curStep.audioOverride) ? _curStep.audioOverride : GetAudioName(_curStep.stepType);
                // audioOverride takes precedence over audioDic, and an empty name means the step
                // plays no audio.
                if (!string.IsNullOrEmpty(audioName))
                {
                    // When waiting, the rest of setup (finger, clicks, AudioEnd completion, block
                    // area) happens only after the sound ends. A cancellation during the wait
                    // throws and skips all of it.
                    if (_curStep.needWaitAudio)
                    {
                        // 等待音频播放完毕
                        await PlayAudioAsync(audioName, token);
                    }
                    else
                    {
                        // 启动音频播放但不等待（fire-and-forget）
                        _ = PlayAudioAsync(audioName, token);
                    }
                }
                
                // 8. 手指只有指向框时显示
                _finger.visible = (_curStep.finishType == GeneGuideStep.StepFinishType.ClickHole ||
                                   _curStep.stepType == GeneGuideStep.GeneGuideStepType.ClickKeyboardEntry ||
                                   _curStep.stepType == GeneGuideStep.GeneGuideStepType.ClickImEntry ||
                                   _curStep.stepType == GeneGuideStep.GeneGuideStepType.ClickFaceIntry ||
                                   _curStep.stepType == GeneGuideStep.GeneGuideStepType.LowAgeClickImEntry ||
                                   _curStep.stepType == GeneGuideStep.GeneGuideStepType.LowAgeClickVoiceBtn) || _curStep.stepType == GeneGuideStep.GeneGuideStepType.LowAgeRecordingRemindStop;
                // Clicks are enabled only for steps that show the finger; OnPanelClick also
                // requires the ClickHole finish type.
                _canClick = _finger.visible;
                if (_curStep.stepType == GeneGuideStep.GeneGuideStepType.ClickImEntry)
                {
                    // The bubble is mirrored, and the text is flipped again inside it so that it
                    // reads normally.
                    _bubble.scaleX = -1;
                    _bubbleMsg.scaleX = -1;
                    _bubble.visible = true;
                    _bubbleMsg.text = "点击头像\n给老师打个招呼吧";
                    _bubble.position = _curStep.showPos + new Vector2(5, -10);
                }
                else if (_curStep.stepType == GeneGuideStep.GeneGuideStepType.ClickFace)
                {
                    _bubble.scaleX = 1;
                    _bubbleMsg.scaleX = 1;
                    _bubble.visible = true;
                    _bubbleMsg.text = "点击选择一个表情吧";
                    _bubble.position = _curStep.showPos + new Vector2(70, -10);
                }
                
                // AudioEnd steps report completion as soon as setup reaches here, which is after
                // the sound when needWaitAudio is set and right after playback was started
                // otherwise.
                if (_curStep.finishType == GeneGuideStep.StepFinishType.AudioEnd)
                {
                    SendNotification("EVT_GENE_GUIDE_COMPLETE_STEP", _curStep);
                }

                // The final blocker is either hidden or covers the step's own blockArea.
                blockAreaView.visible = false;
                if (step.blockArea != null)
                {
                    blockAreaView.visible = true;
                    blockAreaView.position = step.blockArea.pos;
                    blockAreaView.size = step.blockArea.size;
                }
            }
            catch (OperationCanceledException)
            {
                // 正常取消，可忽略
            }
            catch (Exception ex)
            {
                // Any other failure during setup ends the whole guide.
                Debug.LogError($"[Guide] 步骤 {_curStep.stepType} 异常: {ex}");
                ForceEndGuide(); 
            }
        }
        
        /// <summary>
        /// Hiding applies to whichever views exist. Showing them again needs the matching mediator
        /// to still be registered, so a popup whose mediator is gone stays hidden.
        /// </summary>
        private void TriggerMicrophonePopupVisible(bool trigger)
        {
            var micView = VeryFacade.Instance.GetView("ConnectMicphone.Morton");
            var videoView = VeryFacade.Instance.GetView("ConnectVideo.Morton");
            if (micView != null && micView.Object != null && micView.Object.Component != null)
            {
                if (!trigger)
                {
                    micView.Object.Component.visible = trigger;
                }
                else
                {
                    if (trigger && Facade.HasMediator("ConnectMicphoneMediator"))
                    {
                        micView.Object.Component.visible = trigger;
                    }
                }
            }

            if (videoView != null && videoView.Object != null && videoView.Object.Component != null)
            {
                if (!trigger)
                {
                    videoView.Object.Component.visible = trigger;
                }
                else
                {
                    if (trigger && Facade.HasMediator("ConnectVideoMediator"))
                    {
                        videoView.Object.Component.visible = trigger;
                    }

                }
            }
        }

        // 根据步骤枚举获取音频名
        private string GetAudioName(GeneGuideStep.GeneGuideStepType stepType)
        {
            // Steps not in audioDic return "", which RunStepAsync treats as no audio.
            if (!audioDic.TryGetValue(stepType, out var audioName))
                return "";
            if (isMobilePlatform)
            {
                if (stepType == GeneGuideStep.GeneGuideStepType.LowAgeShowClickVoiceBtn || stepType == GeneGuideStep.GeneGuideStepType.LowAgeDemoStopRecording || stepType == GeneGuideStep.GeneGuideStepType.LowAgeClickVoiceBtn)
                {
                    // On mobile three steps use a _pad variant; for example
                    // lowage_step7_clickvoicebtn.mp3 becomes lowage_step7_clickvoicebtn_pad.mp3.
                    return audioName.Replace(".mp3", "_pad.mp3");
                }
            }
            return audioName;
        }

        private void OnPanelClick(EventContext context)
        {
            if (!_canClick || _curStep.finishType != GeneGuideStep.StepFinishType.ClickHole) return;
            // Converts the click to the same local space as showPos.
            var pos = ViewComponent.GlobalToLocal(context.inputEvent.position);
            // showPos (100,200) with showArea (80,40) gives a hit area spanning x 100–180 and y
            // 200–240.
            var rect = new Rect(_curStep.showPos.x, _curStep.showPos.y, _curStep.showArea.x, _curStep.showArea.y);
            if (rect.Contains(pos))
            {
                _holeFrame.visible = false;
                audioInstance?.Stop();
                // For the three WhenNoInput steps, a hit hides the frame and stops the audio but
                // does not report the step complete here.
                if (_curStep.stepType != GeneGuideStep.GeneGuideStepType.ClickKeyboard1WhenNoInput && _curStep.stepType != GeneGuideStep.GeneGuideStepType.ClickKeyboard2WhenNoInput && _curStep.stepType != GeneGuideStep.GeneGuideStepType.ClickKeyboard3WhenNoInput)
                {
                    SendNotification("EVT_GENE_GUIDE_COMPLETE_STEP", _curStep);
                }
            }
        }

        private async Task RunTimeoutAsync(CancellationToken token)
        {
            try
            {
                // When the token is cancelled, Task.Delay throws TaskCanceledException, which the
                // OperationCanceledException handler below catches.
                await Task.Delay(TimeSpan.FromSeconds(timeoutSeconds), token);
                if (!token.IsCancellationRequested)
                {
                    Debug.Log($"[Guide] 步骤 {_curStep.stepType} 停留超过 {timeoutSeconds} 秒，强制结束引导");
                    ForceEndGuide();
                }
            }
            catch (OperationCanceledException)
            {
                // 正常取消，可以忽略
            }
        }

        private async FSTask PlayAudioAsync(string audioName, CancellationToken token)
        {
            // Loads the sound, pauses 500 ms and then plays it. The token is checked once per 200
            // ms poll while the sound plays. If PlaySound returns null, the method returns at
            // once.
            await AudioModule.LoadSound(AudioPath + audioName);
            await FSTask.Delay(500);
            audioInstance = AudioModule.PlaySound(AudioPath + audioName);
            if (audioInstance != null)
            {
                while (audioInstance.IsPlaying)
                {
                    token.ThrowIfCancellationRequested();
                    await FSTask.Delay(200);
                }
            }
        }

        private void EndGuide()
        {
            Log("EndGuide");
            // Cancels the running step before hiding, so no pending setup or timeout fires
            // afterwards.
            CancelStep();
            window.Hide();

        }

        public void ForceEndGuide()
        {
            // Broadcasts the stop to listeners before hiding the bubble and the window.
            Facade.SendNotification("EVT_GENE_GUIDE_FORCE_STOP");
            _bubble.visible = false;
            EndGuide();
        }

        private void CancelStep()
        {
            // Cancel runs before Dispose so waiting code sees the cancellation; setting the field
            // to null makes a second call do nothing.
            _stepCts?.Cancel();
            _stepCts?.Dispose();
            _stepCts = null;
        }

        private void CaptureScreen(bool capture)
        {
            Log($"CaptureScreen capture={capture}");
            if (capture)
            {
                // true starts web-view capture for this view's name and false ends it; the same
                // name is used in both calls.
                UIUtil.BeginCaptureWebView("PopupGeneGuidePanel.Common", true, true);
            }
            else
            {
                UIUtil.EndCaptureWebView("PopupGeneGuidePanel.Common");
            }
        }

        private void SetFakeAudioVisible(bool visible, Vector2 pos = default)
        {
            if (_fakeAudio == null) return;
            _fakeAudio.visible = visible;
            // A default (zero) pos keeps the current position. Otherwise the element is placed
            // left of the converted point with a 10 px gap: local (300,50) with width 40 gives x
            // 250.
            if (visible && pos != default)
            {
                var local = ViewComponent.GlobalToLocal(pos);
                _fakeAudio.SetXY(local.x - _fakeAudio.width - 10, local.y);
            }
        }

        private void Log(string msg, bool error = false)
        {
            // Every guide log line starts with "[Guide] " so the messages can be filtered
            // together.
            msg = "[Guide] " + msg;
            if (error)
            {
                Debug.LogError(msg);
            }
            else
            {
                Debug.Log(msg);
            }
        }

        public override void OnRemove()
        {
            // The current video player is unpaused only for the IM and LowAgeIM guide types.
            if (UINewVideoPlayer.Current != null && (_appProxy.curGuideType == GeneGuideType.IM || _appProxy.curGuideType == GeneGuideType.LowAgeIM))
            {
                UINewVideoPlayer.Current.Paused = false;
            }
            // Resets the guide type and the IDE guide flag, then shows the popups again and ends
            // capture, undoing what OnRegister set.
            _appProxy.curGuideType = GeneGuideType.None;
            mCourseProxy.willEnterIDEGuide = false;
            TriggerMicrophonePopupVisible(true);
            CaptureScreen(false);
        }
    }
}
