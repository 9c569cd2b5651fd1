/*
 * Runs the PC chat panel of the in-class messaging feature: it binds the FairyGUI children and
 * recorder events in OnCreate, then in OnRegister slides the panel in from the right, loads and
 * pulls messages, starts the socket client and picks the standard or low-age layout. OnRegister
 * reads fields such as textUI, contentList and chatMode that OnCreate assigns, so OnCreate must
 * run first. Text, emoji, screenshot and voice messages are sent through base-class helpers, and
 * the message list uses a virtual list whose template is chosen per message. Two scripted
 * tutorials, standard and low-age, advance through notifications: a completed step comes in
 * through HandleNotification and the next step goes out with its highlight rectangle. OnRemove
 * undoes the wheel and low-age recorder subscriptions and cancels any pending reminder timer.
 */
using Cysharp.Threading.Tasks;
using FairyGUI;
using PureMVC.Interfaces;
using System;
using System.Threading;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix
{
    public class IMMainViewPC : IMMainView
    {
        /// <summary>
        /// Owned by StartGuideRecordRemindTimer; CancelGuideRecordRemindTimer cancels, disposes and
        /// nulls it, so it is non-null only while a reminder is pending or just fired.
        /// </summary>
        CancellationTokenSource _guideRecordTimerCts;
        /// <summary>
        /// Assigned as the name of the input's inner text field in OnCreate.
        /// </summary>
        const string IMTextFieldName = "im-text-field";
        private GComponent voiceUI;
        private GComponent textUI;
        private GComponent outlineUI;
        //讲话中低龄化广播
        private GComponent _lowAgeVoiceCom;
        private GButton cancelVoiceBtn;
        private GButton reVoiceBtn;
        private GButton endVoiceBtn;
        //初次进入提醒按钮
        private GButton iknownBtn;
        //断开连接重新链接按钮
        private GButton _btnReconnect;
        private GButton _btnEmojiLowAge;
        private GButton _btnScreenShotLowAge;
        private GButton _btnVoiceLowAge;

        private GTextField voiceTip;
        private Controller voiceState;
        /// <summary>
        /// Pages "true"/"false"; in the low-age layout it follows whether the input box holds text,
        /// and it is set in OnRegister, after OnCreate's input handlers already exist.
        /// </summary>
        private Controller _enableSendCtrl;

        private bool _sendOfflineMsgToTeacher = false;
        /// <summary>
        /// Filled by the OnRecordEnd handler from OnCreate and cleared by CancelVoice and the
        /// re-record button.
        /// </summary>
        private AudioClip recordedClip;
        private float recordedLength;

        /// <summary>
        /// Global-space rectangle of the message list, computed once the slide-in tween finishes so
        /// it reflects the final panel position.
        /// </summary>
        Rect listBounds;
        private Vector2 mousePosition = Vector2.zero;

        #region recorder


        /// <summary>
        /// Wraps the low-age voice component in a LowAgeRecordVoice, routes its button callbacks to
        /// this class, and adds a second set of recorder handlers on top of the ones OnCreate
        /// registered. Touch callbacks are wired only on mobile; on PC the voice button works by
        /// click. LowAgeOnRemove removes each recorder subscription made here.
        /// </summary>
        private void InitLowAgeVoice(GComponent voiceCom)
        {
            _lowAgeRecordVoice = new LowAgeRecordVoice(voiceCom);
            _lowAgeRecordVoice.OnClickBtnVoicePCCallback = OnClickLowAgeBtnVoicePC;
            _lowAgeRecordVoice.OnClickBtnCancelVoiceCallback = OnClickLowAgeBtnCancelVoice;
            _lowAgeRecordVoice.OnClickCaptureCallback = OnClickCaptureScreen;
            // Switching the page fires chatMode.onChanged, so OnChatModePageChange also stores the
            // choice.
            _lowAgeRecordVoice.OnClickTextCallback = () =>
            {
                chatMode.selectedPage = "Text";
            };
            if (_lowAgeRecordVoice.isMobilePlatform)
            {
                _lowAgeRecordVoice.OnTouchBeginMobileBtnVoiceCallback = OnTouchBeginMobileBtnVoice;
                _lowAgeRecordVoice.OnTouchEndMobileBtnVoiceCallback = OnTouchEndMobileBtnVoice;
                _lowAgeRecordVoice.OnTouchMoveMobileBtnVoiceCallback = OnTouchMoveMobileBtnVoice;
            }

            recorder.OnRecordBegin += OnLowAgeRecordBegin;
            recorder.OnRecordEnd += OnLowAgeRecordEnd;
            recorder.OnRecordTooShort += OnLowAgeRecordTooShort;
            recorder.OnError += OnLowAgeRecordError;

            recorder.OnAuthResult += OnLowAgeMicAuthResult;
            // Stores the input type every time the mode page changes, including the changes
            // OnRegister makes while restoring it.
            chatMode.onChanged.Add(OnChatModePageChange);
        }

        void OnChatModePageChange()
        {
            // Stores 0 for the Voice page and 1 for any other page; OnRegister maps 1 back to Text
            // and every other value to Voice.
            _appProxy.SetLowAgeIMInputType(chatMode.selectedPage == "Voice" ? 0 : 1);
        }

        /// <summary>
        /// Called from OnRemove even when the low-age layout was never initialised; the
        /// null-conditional covers the missing wrapper, and the pending guide reminder is cancelled
        /// so it cannot fire after the panel is gone.
        /// </summary>
        private void LowAgeOnRemove()
        {
            recorder.OnRecordBegin -= OnLowAgeRecordBegin;
            recorder.OnRecordEnd -= OnLowAgeRecordEnd;
            recorder.OnRecordTooShort -= OnLowAgeRecordTooShort;
            recorder.OnError -= OnLowAgeRecordError;
            recorder.OnAuthResult -= OnLowAgeMicAuthResult;
            _lowAgeRecordVoice?.Dispose();
            chatMode.onChanged.Remove(OnChatModePageChange);
            CancelGuideRecordRemindTimer();
        }

        /// <summary>
        /// During the low-age guide, a denied microphone permission ends the guide through the
        /// guide popup's mediator, since the recording steps cannot be completed without it.
        /// </summary>
        void OnLowAgeMicAuthResult(bool granted)
        {
            Log.Debug($"OnLowAgeMicAuthResult: granted={granted}");
            if (_appProxy.curGuideType == GeneGuideType.LowAgeIM)
            {
                PopupGeneGuidePanel p = VeryFacade.Instance.RetrieveMediator("PopupGeneGuidePanel") as PopupGeneGuidePanel;
                if (!granted && p != null)
                {
                    p?.ForceEndGuide();
                }
            }
        }

        /// <summary>
        /// Resets the low-age recording display and, during the low-age guide, ends the guide
        /// because the recording step cannot finish.
        /// </summary>
        private void OnLowAgeRecordError(int obj)
        {
            _lowAgeRecordVoice.StopRecord();
            if (_appProxy.curGuideType == GeneGuideType.LowAgeIM)
            {
                PopupGeneGuidePanel p = VeryFacade.Instance.RetrieveMediator("PopupGeneGuidePanel") as PopupGeneGuidePanel;
                p?.ForceEndGuide();
            }
        }

        /// <summary>
        /// Resets the display and, during the low-age guide, re-issues the click-voice-button step
        /// with its own audio so the user is asked to record again.
        /// </summary>
        private void OnLowAgeRecordTooShort()
        {
            _lowAgeRecordVoice.StopRecord();
            if (_appProxy.curGuideType == GeneGuideType.LowAgeIM)
            {
                GButton btn = _lowAgeVoiceCom.GetChild("btnVoice_PC").asButton;
                if (_lowAgeRecordVoice.isMobilePlatform)
                    btn = _lowAgeVoiceCom.GetChild("btnVoice_Mobile").asButton;
                // Pads the highlight by 20 px in each dimension; a 100x100 button gives a 120x120
                // area whose origin moves 120 times the pivot, for pivot 0.5 that is 60 px up and
                // left of the local origin.
                Vector2 offsetSize = Vector2.one * 20;
                Vector2 btnShowSize = btn.size + offsetSize;
                GeneGuideStep nextStep = new GeneGuideStep();
                nextStep.stepType = GeneGuideStep.GeneGuideStepType.LowAgeClickVoiceBtn;
                nextStep.finishType = GeneGuideStep.StepFinishType.Notify;
                nextStep.showPos = btn.LocalToGlobal(Vector2.zero - new Vector2(btnShowSize.x * btn.pivotX, btnShowSize.y * btn.pivotY));
                nextStep.showArea = btnShowSize;
                nextStep.cornerRadius = 60;
                nextStep.audioOverride = "lowage_step8_recoding_too_short.mp3";
                VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_NEXT_STEP", nextStep);
            }
        }

        /// <summary>
        /// Stops the low-age recording display after the recorder finishes; during the guide it
        /// drops a pending stop reminder and reports the remind-stop step as complete so the guide
        /// moves on.
        /// </summary>
        private void OnLowAgeRecordEnd(AudioClip clip, float arg2)
        {
            SendVoice(recordedClip);
            _lowAgeRecordVoice.StopRecord();
            if (_appProxy.curGuideType == GeneGuideType.LowAgeIM)
            {
                CancelGuideRecordRemindTimer();
                GeneGuideStep nextStep = new GeneGuideStep();
                nextStep.stepType = GeneGuideStep.GeneGuideStepType.LowAgeRecordingRemindStop;
                VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_COMPLETE_STEP", nextStep);
            }
        }

        /// <summary>
        /// Starts the display with a 60 limit; during the guide it hides the pointer, completes the
        /// click-voice-button step and, on PC only, arms the 10-second reminder to stop recording.
        /// </summary>
        private void OnLowAgeRecordBegin()
        {
            _lowAgeRecordVoice.StartRecord(60);
            if (_appProxy.curGuideType == GeneGuideType.LowAgeIM)
            {
                VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_HIDE_FINGER");
                GeneGuideStep completeStep = new GeneGuideStep();
                completeStep.stepType = GeneGuideStep.GeneGuideStepType.LowAgeClickVoiceBtn;
                VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_COMPLETE_STEP", completeStep);
                if (!_lowAgeRecordVoice.isMobilePlatform)
                {
                    StartGuideRecordRemindTimer();
                }
            }
        }

        /// <summary>
        /// Replaces any earlier reminder, waits 10000 ms and then shows a guide step highlighting
        /// the PC voice button, using the same 20 px padding and pivot offset as the other
        /// voice-button steps.
        /// </summary>
        private async void StartGuideRecordRemindTimer()
        {
            CancelGuideRecordRemindTimer();
            _guideRecordTimerCts = new CancellationTokenSource();
            var token = _guideRecordTimerCts.Token;
            try
            {
                await FSTask.Delay(10000);
                // The delay is not given the token, so a cancellation is only noticed here, after
                // the full wait; the catch below then drops the reminder.
                token.ThrowIfCancellationRequested();
                GButton btnVoice = _lowAgeVoiceCom.GetChild("btnVoice_PC").asButton;
                Vector2 voiceBtnOffsetSize = Vector2.one * 20;
                Vector2 voiceBtnShowSize = btnVoice.size + voiceBtnOffsetSize;
                GeneGuideStep remindStep = new GeneGuideStep();
                remindStep.stepType = GeneGuideStep.GeneGuideStepType.LowAgeRecordingRemindStop;
                remindStep.finishType = GeneGuideStep.StepFinishType.Notify;
                remindStep.showPos = btnVoice.LocalToGlobal(Vector2.zero - new Vector2(voiceBtnShowSize.x * btnVoice.pivotX, voiceBtnShowSize.y * btnVoice.pivot.y));
                remindStep.showArea = voiceBtnShowSize;
                remindStep.cornerRadius = 60;
                VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_NEXT_STEP", remindStep);
            }
            catch (OperationCanceledException)
            {
                // 被取消了，不做提示
            }
        }

        /// <summary>
        /// Can be called any number of times; with no pending timer it does nothing. Cancel runs
        /// before Dispose so the waiting reminder sees the request.
        /// </summary>
        private void CancelGuideRecordRemindTimer()
        {
            _guideRecordTimerCts?.Cancel();
            _guideRecordTimerCts?.Dispose();
            _guideRecordTimerCts = null;
        }

        /// <summary>
        /// The button does nothing during the low-age guide; otherwise it discards the recording
        /// without leaving the Voice page.
        /// </summary>
        void OnClickLowAgeBtnCancelVoice()
        {
            if (_appProxy.curGuideType == GeneGuideType.LowAgeIM) return;
            CancelVoice(false);
            _lowAgeRecordVoice.StopRecord();
        }

        /// <summary>
        /// One button toggles recording: when idle it runs the call and permission checks and then
        /// starts the recorder, and when recording it stops it. The display itself is started by
        /// OnLowAgeRecordBegin once the recorder reports the start.
        /// </summary>
        void OnClickLowAgeBtnVoicePC()
        {
            if (!_lowAgeRecordVoice.IsRecording)
            {
                if (!CanStartRecording())
                {
                    return;
                }
                // Without microphone permission, ShowAuthTip has already run; on PC the low-age
                // guide is ended because its recording step cannot continue.
                if (!CheckRecordVoiceAuth())
                {
                    //未授权状态下不能录音,引导打开
                    if (!_lowAgeRecordVoice.isMobilePlatform && _appProxy.curGuideType == GeneGuideType.LowAgeIM)
                    {
                        PopupGeneGuidePanel p = VeryFacade.Instance.RetrieveMediator("PopupGeneGuidePanel") as PopupGeneGuidePanel;
                        p?.ForceEndGuide();
                    }
                    return;
                }
                else
                {
                    InitStartRecord();
                    recorder.StartRecord();
                }
            }
            else
            {
                //低龄化正在录音状态，点击录音按钮是直接发送录音
                recorder.StopRecord(true, false);
            }
        }

        /// <summary>
        /// On mobile a press runs the same path as a PC click, so holding the button starts
        /// recording.
        /// </summary>
        void OnTouchBeginMobileBtnVoice()
        {
            Debug.Log("record begin");
            OnClickLowAgeBtnVoicePC();
        }

        /// <summary>
        /// On release the recording is kept only if the finger ended near the button (blue bubble);
        /// if it moved away (red), the recording is discarded.
        /// </summary>
        void OnTouchEndMobileBtnVoice()
        {
            Debug.Log("record end");
            if (!_lowAgeRecordVoice.IsRecording)
                return;
            if (_lowAgeRecordVoice.BubblePage == "blue")
            {
                recorder.StopRecord(true, false);
            }
            else
            {
                CancelVoice(false);
                _lowAgeRecordVoice.StopRecord();
            }
        }

        /// <summary>
        /// Within 90 units of the mobile record button the bubble shows "blue", otherwise "red";
        /// OnTouchEndMobileBtnVoice reads this page to decide between sending and discarding.
        /// </summary>
        void OnTouchMoveMobileBtnVoice(EventContext context)
        {
            InputEvent eventData = context.inputEvent;
            var isNearBtn = _lowAgeRecordVoice.IsGlobalPointNearBtnRecordMobile(new Vector2(eventData.x, eventData.y), 90);
            _lowAgeRecordVoice.BubblePage = isNearBtn ? "blue" : "red";
        }
        #endregion

        /// <summary>
        /// After the base class stops playback, the low-age bubble is redrawn so its progress
        /// matches the item's new state.
        /// </summary>
        protected override void StopAudioPlay(GComponent item, IMMessage msg)
        {
            base.StopAudioPlay(item, msg);
            if (_useLowAgeUI)
                RenderLowAgeVoice(item, msg);
        }

        /// <summary>
        /// 低龄化语音
        /// </summary>
        /// <param name="msg"></param>
        private float GetPlayingAudioTime(IMMessage msg)
        {
            // Returns the current playback time only when the player is playing this message's
            // audio, matched by its ossUrl; for any other message, or when idle, it returns 0.
            if (_audioPlayer != null && _audioPlayer.IsPlaying)
            {
                var voiceData = msg.msgBody as AudioMsgBody;
                if (voiceData != null && !String.IsNullOrEmpty(voiceData.ossUrl))
                {
                    if (_audioPlayer.PlayingVoiceName == voiceData.ossUrl)
                    {
                        return _audioPlayer.time;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Chooses the bubble length page from the seconds of audio: up to 10 is "min", up to 30 is
        /// "medium", more is "max", so a 25-second clip uses "medium". The matching child is the
        /// progress bar filled during playback. msgBody is assumed to be an AudioMsgBody here.
        /// </summary>
        private void RenderLowAgeVoice(GObject item, IMMessage msg)
        {
            GButton voiceBtn = (GButton)item;
            ///语音
            AudioMsgBody voiceData = msg.msgBody as AudioMsgBody;
            var page = "min";
            GObject voiceBg = item.asCom.GetChild("min");
            // Lengths of 10 seconds or less keep the "min" page and child chosen above.
            if (voiceData.length <= 10)
            {
            }
            else if (voiceData.length <= 30)
            {
                page = "medium";
                voiceBg = item.asCom.GetChild("medium");
            }
            else
            {
                page = "max";
                voiceBg = item.asCom.GetChild("max");
            }
            voiceBtn.GetController("length").SetSelectedPage(page);
            Controller voiceSelectCtl = item.asCom.GetController("state");
            if (voiceSelectCtl.selectedPage == "playing")
            {
                var playTime = GetPlayingAudioTime(msg);
                // Playing progress is time over length as a percent: 5 s into a 20 s clip gives
                // 0.25, shown as 25. A zero time or zero length leaves the bar as it was, which
                // also avoids dividing by zero.
                if (playTime > 0 && voiceData.length > 0)
                {
                    var p = Mathf.Clamp01(playTime / voiceData.length);
                    voiceBg.asProgress.value = p * 100;
                }
            }
            else
            {
                // Any item not in the "playing" state shows a full bar.
                voiceBg.asProgress.value = 100;
            }
        }

        /// <summary>
        /// Called every frame from OnUpdate; it only works while the player is playing in the
        /// low-age layout and redraws just the voice items in the "playing" state among the list's
        /// current children.
        /// </summary>
        public void OnUpdateVoiceProgress()
        {
            if (_useLowAgeUI && contentList != null && _audioPlayer != null && _audioPlayer.IsPlaying)
            {
                foreach (var item in contentList.GetChildren())
                {
                    if (item.data is not IMMessage msg) continue;
                    if (msg.messageType == IMMessage.MessageType.Voice)
                    {
                        Controller voiceSelectCtl = item.asCom.GetController("state");
                        if (voiceSelectCtl.selectedPage == "playing")
                        {
                            RenderLowAgeVoice(item, msg);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Passes the proxy, view and recorder to the base view; setup happens in OnCreate and
        /// OnRegister.
        /// </summary>
        public IMMainViewPC(AppProxy proxy, GComponent view, IMRecorder recorder) : base(proxy, view, recorder)
        {

        }

        /// <summary>
        /// Prepares the panel each time it is shown: decides the low-age layout from the current
        /// learning unit (false when no unit detail exists), sets touch and audio, starts the
        /// slide-in, loads messages and finally applies the layout-specific input state.
        /// </summary>
        public override async void OnRegister(IMViewArgs args)
        {
            base.OnRegister(args);
            _useLowAgeUI = false;
            UnitItemDetailInfo unitDetail = _appProxy.GetLearningUnit()?.detailInfo;
            if (unitDetail != null)
            {
                _useLowAgeUI = unitDetail.useLowAgeUI;
            }
            _mainView.GetController("lowAge").SetSelectedPage(_useLowAgeUI ? "true" : "false");

            // Keeps the previous multi-touch setting before replacing it with the device's
            // capability.
            _multiTouchEnabled = Input.multiTouchEnabled;
            Input.multiTouchEnabled = DeviceInfo.IsMultiTouchEnable;

            _sendOfflineMsgToTeacher = false;
            _audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;

            // Places the panel just off the right edge and slides it in over 0.25 s so it ends 10
            // px from the right edge.
            _mainView.SetPosition(GRoot.inst.width, _mainView.y, 0);
            _mainView.TweenMoveX(GRoot.inst.width - _mainView.width - 10, 0.25f).OnComplete(() =>
            {
                listBounds = new(0, 0, contentList.width, contentList.height);
                listBounds = contentList.TransformRect(listBounds, null);
            });

            // Text is the default; the low-age branch below may switch to Voice.
            chatMode.selectedPage = "Text";
            InitTopTeacherInfo();
            IMHelper.Instance.IMData.ResetMaxAndMinTime();
            UpdateMsgListView(true);

            SwitchChatMask(IMHelper.Instance.MessagesData.Count == 0, "IsNew");
            // Pages hold 15 messages: 32 cached messages give 32/15 + 1 = 3, and an empty cache
            // gives page 1 and triggers the first pull.
            CurPage = IMHelper.Instance.MessagesData.Count / 15 + 1;
            if (IMHelper.Instance.MessagesData.Count == 0) PullMsg(true);//第一次进入拉取消息
            IMHelper.Instance.StartWSClient();
            // Lets scrolling the wheel at the top of the list load older messages; OnRemove
            // removes this handler.
            contentList.rootContainer.onMouseWheel.Add(OnMouseWheel);
            OnRegisterCommon();

            _enableSendCtrl = textUI.GetController("enableSend");
            _enableSendCtrl.SetSelectedPage("true");

            if (_useLowAgeUI)
            {
                _lowAgeVoiceCom = _msgViewCom.GetChild("VoiceLowAge").asCom;
                InitLowAgeVoice(_lowAgeVoiceCom);
                //初始化低龄化输入状态
                int lait = _appProxy.GetLowAgeIMInputType();
                chatMode.selectedPage = (lait == 1) ? "Text" : "Voice";
                if (_appProxy.curGuideType == GeneGuideType.LowAgeIM)
                {
                    chatMode.selectedPage = "Voice";
                }
                //低龄化下重置按钮状态
                _enableSendCtrl.SetSelectedPage(string.IsNullOrEmpty(input.text) ? "false" : "true");
            }
            //设置文本框样式
            textUI.GetController("lowAge").SetSelectedPage(_useLowAgeUI ? "true" : "false");
        }

        /// <summary>
        /// 监听导学提示
        /// </summary>
        /// <param name="notification"></param>
        public void HandleNotification(INotification notification)
        {
            // Only complete-step notifications advance a tutorial, and which handler runs depends
            // on the active guide type. A forced stop makes the list visible again because the
            // low-age guide hides it during its intro.
            switch (notification.Name)
            {
                case "EVT_GENE_GUIDE_COMPLETE_STEP":
                    if (_appProxy.curGuideType == GeneGuideType.IM)
                    {
                        GeneGuideStep completeStep = (GeneGuideStep)notification.Body;
                        HandleGeneGuideComplete(completeStep);
                    }
                    else if (_appProxy.curGuideType == GeneGuideType.LowAgeIM)
                    {
                        GeneGuideStep completeStep = (GeneGuideStep)notification.Body;
                        HandleLowAgeIMGuideComplete(completeStep);
                    }
                    break;
                case "EVT_GENE_GUIDE_FORCE_STOP":
                    contentList.visible = true;
                    break;
            }
        }

        /// <summary>
        /// Waits 500 ms for the slide-in animation, hides the outline overlay and announces the
        /// ShowImView step over the whole panel, finishing when its audio ends.
        /// HandleGeneGuideComplete starts it without awaiting.
        /// </summary>
        async FSTask GuideShowIMView()
        {
            //等待聊天界面弹出动画
            await FSTask.Delay(500);
            //进入聊天界面的引导
            outlineUI.visible = false;
            GeneGuideStep nextStep = new GeneGuideStep();
            nextStep.stepType = GeneGuideStep.GeneGuideStepType.ShowImView;
            nextStep.showPos = _mainView.LocalToGlobal(Vector2.zero);
            nextStep.showArea = _mainView.size;
            nextStep.finishType = GeneGuideStep.StepFinishType.AudioEnd;
            VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_NEXT_STEP", nextStep);
        }

        /// <summary>
        /// The next step is the completed step's enum value plus one, so the standard guide relies
        /// on its step types being declared in order. Each case sets only the highlight for that
        /// next step; ClickHole is the default finish, meaning the user must click inside the
        /// highlight.
        /// </summary>
        private void HandleGeneGuideComplete(GeneGuideStep completeStep)
        {
            GeneGuideStep nextStep = new GeneGuideStep();
            nextStep.stepType = completeStep.stepType + 1;
            nextStep.finishType = GeneGuideStep.StepFinishType.ClickHole;
            // Vertical padding; after ShowImView the highlight starts 20 px left of and 5 px above
            // the emoji button and is 10 px taller than it, spanning the text bar's width.
            float offsetY = 10;
            switch (completeStep.stepType)
            {
                // The next step here is ShowImView, which the delayed GuideShowIMView announces,
                // so the range check below does not send it again.
                case GeneGuideStep.GeneGuideStepType.ClickImEntry:
                    GuideShowIMView();
                    break;
                case GeneGuideStep.GeneGuideStepType.ShowImView:
                    nextStep.cornerRadius = 30;
                    nextStep.finishType = GeneGuideStep.StepFinishType.AudioEnd;
                    nextStep.showPos = emojiBtn.LocalToGlobal(Vector2.zero) + new Vector2(-20, -offsetY / 2);
                    nextStep.showArea = new Vector2(textUI.size.x, emojiBtn.size.y + offsetY);
                    break;
                case GeneGuideStep.GeneGuideStepType.ShowFaceBar:
                    nextStep.finishType = GeneGuideStep.StepFinishType.Notify;
                    nextStep.showPos = emojiBtn.LocalToGlobal(Vector2.zero);
                    nextStep.showArea = emojiBtn.size;
                    break;
                case GeneGuideStep.GeneGuideStepType.ClickFaceIntry:
                    nextStep.finishType = GeneGuideStep.StepFinishType.Notify;
                    nextStep.showPos = emojiList.LocalToGlobal(Vector2.zero);
                    nextStep.showArea = emojiList.size;
                    // Highlights the first emoji when the menu has a child named "n0"; otherwise
                    // the whole emoji list stays highlighted.
                    var face0 = emojiMenu.GetChild("n0");
                    if (face0 != null)
                    {
                        nextStep.showPos = face0.LocalToGlobal(Vector2.zero);
                        nextStep.showArea = face0.size;
                    }
                    break;
                case GeneGuideStep.GeneGuideStepType.ClickFace:
                    nextStep.cornerRadius = 40;
                    nextStep.showPos = sendBtn.LocalToGlobal(Vector2.zero);
                    nextStep.showArea = sendBtn.size;
                    break;
                case GeneGuideStep.GeneGuideStepType.ClickSendMsg:
                    nextStep.finishType = GeneGuideStep.StepFinishType.AudioEnd;
                    nextStep.showPos = _mainView.LocalToGlobal(Vector2.zero);
                    nextStep.showArea = _mainView.size;
                    break;
                case GeneGuideStep.GeneGuideStepType.ShowSendView:
                    nextStep.cornerRadius = 50;
                    nextStep.showPos = closeBtn.LocalToGlobal(Vector2.zero);
                    nextStep.showArea = closeBtn.size;
                    break;
                // Completing the close step ends the standard guide; the step after it falls
                // outside the range checked below, so nothing more is announced.
                case GeneGuideStep.GeneGuideStepType.ClickIMClose:
                    VeryFacade.Instance.SendNotification("EVT_IM_GUIDE_COMPLETE");
                    break;
            }
            // Only steps after ShowImView up to ClickIMClose are announced here; ShowImView is
            // announced by the delayed GuideShowIMView, and completing ClickIMClose ends the
            // tutorial.
            if (nextStep.stepType > GeneGuideStep.GeneGuideStepType.ShowImView && nextStep.stepType <= GeneGuideStep.GeneGuideStepType.ClickIMClose)
            {
                VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_NEXT_STEP", nextStep);
            }
        }

        /// <summary>
        /// Low-age counterpart of GuideShowIMView: after the same 500 ms wait it announces
        /// LowAgeShowImView over the whole panel and preloads the click sound that
        /// DelayPlayClickAudio plays later.
        /// </summary>
        async FSTask GuideLowAgeShowIMView()
        {
            //等待聊天界面弹出动画
            await FSTask.Delay(500);
            //进入聊天界面的引导
            outlineUI.visible = false;
            GeneGuideStep nextStep = new GeneGuideStep();
            nextStep.stepType = GeneGuideStep.GeneGuideStepType.LowAgeShowImView;
            nextStep.showPos = _mainView.LocalToGlobal(Vector2.zero);
            nextStep.showArea = _mainView.size;
            nextStep.finishType = GeneGuideStep.StepFinishType.AudioEnd;
            VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_NEXT_STEP", nextStep);
            AudioModule.LoadSound("audio/geneGuide/lowage_pc_click.mp3");//引导基线 提前加载点击音效
        }

        /// <summary>
        /// Advances the low-age guide to the completed step's enum value plus one, finishing on
        /// audio end unless a case changes it. On mobile the voice highlight uses the mobile button
        /// with 2 px padding and a 150 px frame extension instead of 20 px and 100 px.
        /// </summary>
        private void HandleLowAgeIMGuideComplete(GeneGuideStep completeStep)
        {
            //播放下一段引导词
            GeneGuideStep nextStep = new GeneGuideStep();
            nextStep.stepType = completeStep.stepType + 1;
            nextStep.finishType = GeneGuideStep.StepFinishType.AudioEnd;
            GButton btnVoice = _lowAgeVoiceCom.GetChild("btnVoice_PC").asButton;
            Vector2 voiceBtnOffsetSize = Vector2.one * 20;
            Vector2 voiceFrameOffsetSize = new Vector2(0, 100);
            if (_lowAgeRecordVoice.isMobilePlatform)
            {
                btnVoice = _lowAgeVoiceCom.GetChild("btnVoice_Mobile").asButton;
                voiceBtnOffsetSize = Vector2.one * 2;
                voiceFrameOffsetSize = new Vector2(0, 150);
            }
            Vector2 voiceBtnShowSize = btnVoice.size + voiceBtnOffsetSize;
            // Shared highlight position for the voice button; it captures voiceBtnShowSize, so a
            // 200x200 mobile button gives a 202x202 area offset by that size times the pivot.
            Func<GObject, Vector2> getVoiceShowPos = btn => btn.LocalToGlobal(Vector2.zero - new Vector2(voiceBtnShowSize.x * btn.pivotX, voiceBtnShowSize.y * btn.pivot.y));

            // The intro hides the message list and announces the panel view after the animation
            // delay.
            if (completeStep.stepType == GeneGuideStep.GeneGuideStepType.LowAgeClickImEntry)
            {
                contentList.visible = false;
                GuideLowAgeShowIMView();
            }
            else if (completeStep.stepType == GeneGuideStep.GeneGuideStepType.LowAgeShowSendResult)
            {
                CloseView();
                VeryFacade.Instance.SendNotification("EVT_IM_GUIDE_COMPLETE");
            }
            else
            {
                switch (nextStep.stepType)
                {
                    case GeneGuideStep.GeneGuideStepType.LowAgeShowClickVoiceBtn:
                        nextStep.showPos = getVoiceShowPos(btnVoice);
                        nextStep.showArea = voiceBtnShowSize;
                        nextStep.cornerRadius = 60;
                        if (!_lowAgeRecordVoice.isMobilePlatform)
                        {
                            // On PC a click sound is played 1200 ms into the step to match the
                            // narration.
                            DelayPlayClickAudio(1200);
                        }
                        break;
                    case GeneGuideStep.GeneGuideStepType.LowAgeDemoRecording:
                        // Only the low-age display starts here; the recorder is not started, so
                        // this demo records nothing.
                        _lowAgeRecordVoice.StartRecord(60);
                        nextStep.showPos = _lowAgeVoiceCom.LocalToGlobal(Vector2.zero - voiceFrameOffsetSize);
                        nextStep.showArea = _lowAgeVoiceCom.size + voiceFrameOffsetSize;
                        nextStep.cornerRadius = 60;
                        break;
                    case GeneGuideStep.GeneGuideStepType.LowAgeDemoStopRecording:
                        nextStep.showPos = getVoiceShowPos(btnVoice);
                        nextStep.showArea = voiceBtnShowSize;
                        nextStep.cornerRadius = 60;
                        if (!_lowAgeRecordVoice.isMobilePlatform)
                        {
                            // Same click cue as above, played 2600 ms into the step.
                            DelayPlayClickAudio(2600);
                        }
                        break;
                    case GeneGuideStep.GeneGuideStepType.LowAgeDemoSendResult:
                        // Ends the demo display and asks the guide layer to show a fake voice
                        // message at the panel's local point (width, 170) in global space.
                        _lowAgeRecordVoice.StopRecord();
                        Vector2 chatbarViewPos = _mainView.LocalToGlobal(new Vector2(_mainView.width, 170));
                        VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_SET_FAKE_AUDIO", (true, chatbarViewPos));
                        //模拟发送结果
                        nextStep.showPos = _mainView.LocalToGlobal(Vector2.zero);
                        nextStep.showArea = _mainView.size;
                        break;
                    // Switches from demo to a real attempt: shows the list again, removes the fake
                    // message, and waits for OnLowAgeRecordBegin to report the step complete.
                    case GeneGuideStep.GeneGuideStepType.LowAgeClickVoiceBtn:
                        contentList.visible = true;
                        VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_SET_FAKE_AUDIO", (false, Vector2.zero));
                        nextStep.finishType = GeneGuideStep.StepFinishType.Notify;
                        nextStep.showPos = getVoiceShowPos(btnVoice);
                        nextStep.showArea = voiceBtnShowSize;
                        nextStep.cornerRadius = 60;
                        break;
                    case GeneGuideStep.GeneGuideStepType.LowAgeRecording:
                        nextStep.finishType = GeneGuideStep.StepFinishType.Notify;
                        nextStep.showPos = _lowAgeVoiceCom.LocalToGlobal(Vector2.zero - voiceFrameOffsetSize);
                        nextStep.showArea = _lowAgeVoiceCom.size + voiceFrameOffsetSize;
                        nextStep.cornerRadius = 60;
                        break;
                    case GeneGuideStep.GeneGuideStepType.LowAgeShowSendResult:
                        //全屏高亮，让用户感觉可点击任何区域
                        nextStep.showPos = _mainView.LocalToGlobal(Vector2.zero);
                        nextStep.showArea = _mainView.size;
                        break;
                    // Step types with no case here announce nothing.
                    default:
                        return; //不继续发送通知
                }
                // Only steps after LowAgeClickImEntry and before LowAgeShowClickExitBtn are
                // announced from here.
                if (nextStep.stepType > GeneGuideStep.GeneGuideStepType.LowAgeClickImEntry && nextStep.stepType < GeneGuideStep.GeneGuideStepType.LowAgeShowClickExitBtn)
                {
                    VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_NEXT_STEP", nextStep);
                }
            }

        }

        /// <summary>
        /// Plays the guide click sound after the given delay without blocking the caller; nothing
        /// cancels it if the guide ends first.
        /// </summary>
        async void DelayPlayClickAudio(int miliseconds)
        {
            await FSTask.Delay(miliseconds);
            AudioModule.PlaySound("audio/geneGuide/lowage_pc_click.mp3", AudioChannel.Effect);
        }

        /// <summary>
        /// Runs the base teardown, then removes the wheel handler added in OnRegister and the
        /// low-age recorder hooks.
        /// </summary>
        public override void OnRemove()
        {
            base.OnRemove();
            contentList.rootContainer.onMouseWheel.Remove(OnMouseWheel);
            LowAgeOnRemove();
        }

        /// <summary>
        /// Starts the avatar refresh without awaiting it, so the teacher state may be set before
        /// the avatar and name arrive.
        /// </summary>
        protected override async void InitTopTeacherInfo()
        {
            UpdateTeacherAvatar();
            UpdateTeacherState();
        }

        /// <summary>
        /// An AI teacher gets the default AI avatar, and a fixed name only for subject ids 19 and
        /// 21; other ids keep the name already there. A human teacher's class info is fetched, with
        /// the default avatar when the URL is empty; if the info is null the method logs and leaves
        /// the header unchanged.
        /// </summary>
        private async void UpdateTeacherAvatar()
        {
            GLabel teacherAvatar = _mainView.GetChild("teacherAvatar").asLabel;
            if (IMHelper.Instance.GetTeacherType() == IMTeacherType.AITeacher)
            {
                teacherAvatar.icon = OnlineClassConst.DefaultAIAvatarUrl;
                GTextField teacherNameTf = _mainView.GetChild("TeacherName").asTextField;
                if (_appProxy.CourseData.LearningSubjectId == 19)
                {
                    teacherNameTf.text = "Python小助手";
                }
                else if (_appProxy.CourseData.LearningSubjectId == 21)
                {
                    teacherNameTf.text = "C++小助手";
                }
            }
            else
            {
                ClassInfo classInfo = await _appProxy.GetClassInfo(IMHelper.Instance.ClassId);
                if (classInfo == null)
                {
                    Debug.LogError("InitTopTeacherInfo classInfo is null");
                    return;
                }
                // 更新教师头像和状态
                if (!string.IsNullOrEmpty(classInfo.teacherAvatarUrl))
                {
                    teacherAvatar.icon = classInfo.teacherAvatarUrl;
                }
                else
                {
                    teacherAvatar.icon = OnlineClassConst.DefaultTeachrAvatarUrl;
                }
                GTextField teacherNameTf = _mainView.GetChild("TeacherName").asTextField;
                teacherNameTf.autoSize = AutoSizeType.Both;
                teacherNameTf.text = classInfo.teacherNickName;
                // The name first sizes to its text, then is capped: a name 420 px wide becomes 300
                // px with an ellipsis.
                if (teacherNameTf.width > 300)
                {
                    teacherNameTf.width = 300;
                    teacherNameTf.autoSize = AutoSizeType.Ellipsis;
                }
            }
        }

        /// <summary>
        /// Binds every child and controller used later and registers the standard button and
        /// recorder handlers; it must run before OnRegister, which relies on these fields.
        /// </summary>
        public override void OnCreate()
        {
            OnCreateCommon();
            contentList = _msgViewCom.GetChild("List").asList;
            // A virtual list reuses item objects, so the item provider picks the template per
            // index and the renderer fills it.
            contentList.SetVirtual();
            contentList.itemProvider = GetListItemResource;
            contentList.itemRenderer = RenderListItem;
            contentList.scrollPane.onPullDownRelease.Add(OnPullDownToRefresh);
            _header = contentList.scrollPane.header;
            _headerController = _header.GetController("c1");
            _header.onSizeChanged.Add(OnSizeChanged);

            emojiMenu = _msgViewCom.GetChild("EmojiMenu").asCom;
            emojisPanelCtl = _msgViewCom.GetController("emojis");
            emojiList = emojiMenu.GetChild("List").asList;
            emojiList.SetVirtual();
            emojiList.itemRenderer = RenderEmoji;
            emojiList.numItems = emojiNames.Length;
            // Clicking outside the emojis closes the panel only when no guide is running, so a
            // guide step can keep the menu open.
            emojiMenu.GetChild("bg").onClick.Add(() =>
            {
                if (_appProxy.curGuideType == GeneGuideType.None)
                {
                    emojisPanelCtl.SetSelectedPage("false");
                }
            });
            textUI = _msgViewCom.GetChild("TextUI").asCom;

            voiceUI = _msgViewCom.GetChild("VoiceUI").asCom;

            outlineUI = _msgViewCom.GetChild("OutlineUI").asCom;
            chatMode = _msgViewCom.GetController("mode");
            teacherState = _mainView.GetController("teacherState");
            voiceState = voiceUI.GetController("state");
            bottomTeacherState = _msgViewCom.GetController("bottomTeacherState");

            emojiBtn = textUI.GetChild("BtnEmoji").asButton;
            voiceBtn = textUI.GetChild("BtnVoice").asButton;
            screenShotBtn = textUI.GetChild("BtnScreenshot").asButton;

            _btnEmojiLowAge = textUI.GetChild("BtnEmoji_lowAge").asButton;
            _btnScreenShotLowAge = textUI.GetChild("BtnScreenshot_lowAge").asButton;
            _btnVoiceLowAge = textUI.GetChild("BtnVoice_lowAge").asButton;
            leaveMsgBtn = textUI.GetChild("BtnLiuYan").asButton;
            newQuestionBtn = textUI.GetChild("BtnNewQuestion").asButton;
            sendBtn = textUI.GetChild("BtnSend").asButton;
            cancelVoiceBtn = voiceUI.GetChild("BtnCancel").asButton;
            reVoiceBtn = voiceUI.GetChild("BtnReVoice").asButton;
            endVoiceBtn = voiceUI.GetChild("BtnVoiceOver").asButton;
            closeBtn = _mainView.GetChild("BtnClose").asButton;
            iknownBtn = outlineUI.GetChild("BtnIKnown").asButton;
            _btnReconnect = _msgViewCom.GetChild("btnReconnect").asButton;
            voiceTip = voiceUI.GetChild("RecordeStateText").asTextField;
            input = textUI.GetChild("Input").asTextInput;
            input.inputTextField.maxLength = 1000;
            input.inputTextField.name = IMTextFieldName;
            // Set replaces earlier handlers; the null-conditional covers the time before
            // OnRegister assigns _enableSendCtrl.
            input.onChanged.Set(() =>
            {
                if (_useLowAgeUI) _enableSendCtrl?.SetSelectedPage(string.IsNullOrEmpty(input.text) ? "false" : "true");
            });
            input.onFocusIn.Set(() => {
                emojisPanelCtl?.SetSelectedPage("false");
            });
            emojiBtn.onClick.Set(OnClickBtnEmoji);
            _btnEmojiLowAge.onClick.Set(OnClickBtnEmoji);
            screenShotBtn.onClick.Set(OnClickScreenShot);
            _btnScreenShotLowAge.onClick.Set(OnClickScreenShot);
            // Sends the leave-message request, then refreshes the list and runs the base post-send
            // step.
            leaveMsgBtn.onClick.Set(async () =>
            {
                await _appProxy.SendIMLeaveMessageToTeacher();
                UpdateMsgListView();
                OnSendMsgFinish();
            });
            // isOperatorLocked stops a second new-question request while one is pending; an
            // existing AI session that is not active also blocks the click.
            newQuestionBtn.onClick.Set(async () =>
            {
                if (IMHelper.Instance.isOperatorLocked)
                    return;

                if (IMHelper.Instance.curIMAISession != null && !IMHelper.Instance.curIMAISession.IsActive())
                {
                    return;
                }
                IMHelper.Instance.isOperatorLocked = true;
                IMEventTrack.TrackLearningAssistIMAITeacherNewClickEvent();
                bool isSuccess = await _appProxy.SendIMSessionEnd();
                IMHelper.Instance.isOperatorLocked = false;
            });
            sendBtn.onClick.Set(() =>
            {
                SendText();
                if(_useLowAgeUI) _enableSendCtrl?.SetSelectedPage(string.IsNullOrEmpty(input.text) ? "false" : "true");
            });
            voiceBtn.onClick.Set(OnClickMicrophone);
            _btnVoiceLowAge.onClick.Set(OnClickMicrophone);
            // These standard-layout recorder handlers stay subscribed for the life of the view; in
            // the low-age layout InitLowAgeVoice adds its own handlers next to them.
            recorder.OnRecordBegin += delegate ()
            {
                Debug.Log("录音开始");
                VeryFacade.Instance.SendNotification("EVT_IM_RECORD_BEGIN");
                voiceState.SetSelectedPage("Recording");
                endVoiceBtn.enabled = true;
            };
            // Switches to the remaining-time display each tick; once fewer than 1 second remains
            // the recording is stopped.
            recorder.OnTipTime += delegate (int time)
            {
                voiceState.SetSelectedPage("RecordingRemain");
                voiceTip.SetVar("remainTime", time.ToString()).FlushVars();
                if (time < 1)
                    recorder.StopRecord(true, true);
            };
            // Keeps the clip for the send button and caps the shown length at 60 s, so 63.4 s is
            // stored and displayed as 60".
            recorder.OnRecordEnd += delegate (AudioClip clip, float length)
            {
                VeryFacade.Instance.SendNotification("EVT_IM_RECORD_END");
                recordedClip = clip;
                float[] samples = new float[clip.samples];
                if (length > 60)
                    length = 60;
                recordedLength = length;
                voiceState.SetSelectedPage("Recorded");
                voiceTip.SetVar("time", RevertSecondToMinute(length)).FlushVars();
                endVoiceBtn.enabled = true;
            };
            // Shows the too-short hint and discards the recording; only the standard layout
            // returns to the Text page.
            recorder.OnRecordTooShort += delegate ()
            {
                VeryFacade.Instance.SendNotification("EVT_IM_RECORD_END");
                VeryFacade.Instance.ShowHint(I18NEx.Str("RecordTooShort"), true);
                CancelVoice(!_useLowAgeUI);
            };
            // Error codes 1 and 2 show a message box about the microphone device; other codes show
            // none. The standard layout always returns to Text.
            recorder.OnError += delegate (int errCode)
            {
                VeryFacade.Instance.SendNotification("EVT_IM_RECORD_END");
                if (errCode == 1)
                {
                    UIModule.MsgBoxMultiMian("", I18NEx.Str("MicrophoneDeviceNotFound"), MsgBoxType.Okay);
                }
                else if (errCode == 2)
                {
                    UIModule.MsgBoxMultiMian("", I18NEx.Str("MicrophoneInitFailed"), MsgBoxType.Okay);
                }
                if (!_useLowAgeUI)
                {
                    chatMode.selectedPage = "Text";
                }
            };
            cancelVoiceBtn.onClick.Set(() =>
            {
                CancelVoice();
            });
            // Re-record discards the current clip without keeping it, cancels any pending
            // countdown and starts a fresh 3-second countdown before recording again.
            reVoiceBtn.onClick.Set(() =>
            {
                endVoiceBtn.enabled = true;
                recorder.StopRecord(false, false);
                recordedClip = null;
                recordedLength = 0;
                if (timer != null)
                {
                    timer.Cancel();
                    timer = null;
                }
                voiceState.SetSelectedPage("ReadyRecord");
                voiceTip.SetVar("readyTime", "3").FlushVars();
                DoWaitForSeconds(3, () => recorder.StartRecord(), (int sec) =>
                {
                    voiceTip.SetVar("readyTime", sec.ToString()).FlushVars();
                });
                SensorsAnalytics.SensorsDataAPI.Track("app_learning_assist_IM_recordStart_click");
            });
            // While recording, the button stops the recorder; once a clip is recorded, it sends
            // the clip and is disabled so the clip is not sent twice.
            endVoiceBtn.onClick.Set(() =>
            {
                if (voiceState.selectedPage == "Recording" || voiceState.selectedPage == "RecordingRemain")
                {
                    recorder.StopRecord(true, false);
                }
                else if (voiceState.selectedPage == "Recorded")
                {
                    endVoiceBtn.enabled = false;
                    SendVoice(recordedClip);
                    chatMode.selectedPage = "Text";
                }
            });
            _btnReconnect.onClick.Set(() =>
            {
                //try manual reconnect
                HotLog.LogTrack(TAG, "btnReconnect clicked!");
                IMHelper.Instance.Connect();
                _twoSeconds = 2.0f;
            });
            closeBtn.onClick.Set(() =>
            {
                CloseView();
            });
            // Hides the offline bar and sets the flag that keeps UpdateTeacherState from showing
            // it again until the next OnRegister.
            iknownBtn.onClick.Set(() =>
            {
                bottomTeacherState.SetSelectedPage("hide");
                _sendOfflineMsgToTeacher = true;
            });

            //提前预加载拍照音效
            AudioModule.LoadSound(PaiZhaoSound);
        }

        /// <summary>
        /// Ends the recording state in order: notifies listeners, stops the recorder if running
        /// without keeping the clip, clears the stored clip and any countdown, and by default
        /// returns to Text.
        /// </summary>
        protected override void CancelVoice(bool toText = true)
        {
            VeryFacade.Instance.SendNotification("EVT_IM_RECORD_END");
            if (recorder.isRecording)
            {
                recorder.StopRecord(false, false);
            }
            recordedClip = null;
            recordedLength = 0;
            if (timer != null)
            {
                timer.Cancel();
                timer = null;
            }
            if (toText)
                chatMode.selectedPage = "Text";
        }

        /// <summary>
        /// 发送表情
        /// </summary>
        private void OnClickBtnEmoji()
        {
            // The emoji panel opens only when it is closed and no recording runs; otherwise the
            // click closes it. The emoji table is given to the input on first use.
            SensorsAnalytics.SensorsDataAPI.Track("app_learning_assist_IM_emoji_click");
            bool isShowEmoji = emojisPanelCtl.selectedPage == "false" && !recorder.isRecording;
            emojisPanelCtl.SetSelectedPage(isShowEmoji ? "true" : "false");
            if (input.emojies == null) input.emojies = emojiDic;

            if (_appProxy.curGuideType == GeneGuideType.IM)
            {
                GeneGuideStep completeStep = new GeneGuideStep();
                completeStep.stepType = GeneGuideStep.GeneGuideStepType.ClickFaceIntry;
                VeryFacade.Instance.SendNotification("EVT_GENE_GUIDE_COMPLETE_STEP", completeStep);
            }
        }

        /// <summary>
        /// Captures and sends a screenshot through the shared capture path, then records the click.
        /// </summary>
        private void OnClickScreenShot()
        {
            OnClickCaptureScreen();
            SensorsAnalytics.SensorsDataAPI.Track("app_learning_assist_IM_screenshotSend_click");
        }
        /// <summary>
        /// After the call and permission checks, switches to the Voice page in the ready state.
        /// Only the standard layout starts a 3-second countdown before recording; the low-age
        /// layout waits for its own voice button.
        /// </summary>
        void OnClickMicrophone()
        {
            if (!CanStartRecording())
            {
                return;
            }
            if (!CheckRecordVoiceAuth())
            {
                return;
            }
            InitStartRecord();
            chatMode.selectedPage = "Voice";
            voiceState.SetSelectedPage("ReadyRecord");
            voiceTip.SetVar("readyTime", "3").FlushVars();
            if (!_useLowAgeUI)
            {
                //录音倒计时
                DoWaitForSeconds(3, () => recorder.StartRecord(), (int sec) =>
                {
                    Debug.Log("SetVar:readyTime=" + sec.ToString());
                    voiceTip.SetVar("readyTime", sec.ToString()).FlushVars();
                });
            }
        }

        /// <summary>
        /// Each frame, Enter on either key sends the input when it holds text; then the low-age
        /// wrapper is updated and playing voice bubbles are redrawn.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            bool isEnter = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
            if (isEnter && !string.IsNullOrEmpty(input.text)) SendText();
            _lowAgeRecordVoice?.Update();
            OnUpdateVoiceProgress();
        }

        string GetListItemResource(int index)
        {
            if (!(index < IMHelper.Instance.MessagesData.Count)) //数据没刷新，可能出现这种情况
            {
                Debug.Log("GetListItemResource index out of range:" + index);
                return null;
            }
            IMMessage msg = IMHelper.Instance.MessagesData[index];
            string item = "ui://PCIM/chat";
            if (msg.messageType == IMMessage.MessageType.SplitBar)
            {
                return item + "SplitBar";
            }
            if (msg.messageType == IMMessage.MessageType.AIHello)
            {
                return item + "AIHelloBar";
            }
            if (msg.messageType == IMMessage.MessageType.AIEnd)
            {
                return item + "NewSessionBtn";
            }
            if (msg.messageType == IMMessage.MessageType.AIAnswerWait)
            {
                return item + "LeftAIAnalysis";
            }
            if (msg.messageType == IMMessage.MessageType.AIStart)
            {
                return item + "HelperItem";
            }
            if (msg.messageType == IMMessage.MessageType.AINewRound)
            {
                return item + "NewRound";
            }

            item += msg.fromMe ? "Right" : "Left";

            if (msg.recallStatus == (int)IMContentRecallStatus.Recall)
            {
                item += "Recall";
            }
            else
            {
                item += msg.messageType.ToString();
            }

            if (_useLowAgeUI && msg.messageType == IMMessage.MessageType.Voice)
            {
                item += "_lowAge";
            }

            return item;
        }

        /// <summary>
        /// Formats seconds for the voice tip: 75.36 gives 1'15.4" and 45.36 gives 45.4". Because
        /// OnRecordEnd caps lengths at 60, recorded clips always take the seconds-only branch.
        /// </summary>
        private string RevertSecondToMinute(float seconds)
        {
            if (seconds > 60)
            {
                string minutePart = ((int)(seconds / 60)).ToString() + "'";
                string secondPart = Math.Round(seconds % 60, 1).ToString() + "\"";
                return minutePart + secondPart;
            }
            else
            {
                string secondPart = Math.Round(seconds, 1).ToString() + "\"";
                return secondPart;
            }
        }

        /// <summary>
        /// 更新教师状态(状态条下方)
        /// </summary>
        protected override void UpdateTeacherState()
        {
            //根据网络状态
            bool isOffline = UnityEngine.Application.internetReachability == NetworkReachability.NotReachable;
            // The header shows "online" only when the teacher is online and the device has network
            // access.
            teacherState.SetSelectedPage(IMHelper.Instance.IsTeacherOnline && !isOffline ? "online" : "offline");
            //录音状态下隐藏下面的状态条
            if (!recorder.isRecording)
            {
                // The bottom offline bar is left untouched while recording; otherwise it shows
                // only for an offline teacher before the user dismissed it.
                if (!_sendOfflineMsgToTeacher && !IMHelper.Instance.IsTeacherOnline)
                {
                    bottomTeacherState.SetSelectedPage("show");
                }
                else
                {
                    bottomTeacherState.SetSelectedPage("hide");
                }
            }
        }

        /// <summary>
        /// A wheel event while the list is scrolled to the top loads older messages the same way as
        /// a pull-down.
        /// </summary>
        void OnMouseWheel()
        {
            if (contentList.scrollPane.percY <= 0f)
            {
                OnPullDownToRefresh();
            }
        }

        

        /// <summary>
        /// Recording is refused, with a hint, while a call channel is set or a native mic
        /// connection is in progress, or while another recording is underway.
        /// </summary>
        protected bool CanStartRecording()
        {
            if(!string.IsNullOrEmpty(_appProxy.ConnectMicphoneChannelName) || _appProxy.NativeMicConnecting)
            {
                VeryFacade.Instance.ShowHint("当前有通话进行中", true);
                return false;
            }
            if(_appProxy.IsRQRecording)
            {
                VeryFacade.Instance.ShowHint("请先完成录音", true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false and shows the permission tip when the recorder reports no microphone
        /// permission.
        /// </summary>
        protected bool CheckRecordVoiceAuth()
        {
            if (!recorder.CheckAuth())
            {
                recorder.ShowAuthTip();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Common preparation before any recording: stops playback, notifies other views, closes
        /// the emoji panel and tracks the click.
        /// </summary>
        protected void InitStartRecord()
        {
            //如果正在播放语音，停止
            _audioPlayer.Stop();
            VeryFacade.Instance.SendNotification("EVT_IM_PREPARE_RECORD");
            emojisPanelCtl.SetSelectedPage("false"); //防止输入框切换
            SensorsAnalytics.SensorsDataAPI.Track("app_learning_assist_IM_recordStart_click");
        }

        /// <summary>
        /// Renders the voice item through the base class, then applies the length page and progress
        /// bar in the low-age layout.
        /// </summary>
        protected override async void RenderVoiceMsg(GObject obj, IMMessage msg)
        {
            base.RenderVoiceMsg(obj, msg);
            if (_useLowAgeUI)
            {
                RenderLowAgeVoice(obj, msg);
            }
        }
    }
}
