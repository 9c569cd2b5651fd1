/*
 * Drives a full-screen popup for program-reading questions. The left side shows the task
 * description and prompts, either in an embedded browser page served locally or in a native
 * FairyGUI task target, chosen by GlobalDefine.ReplacePBWebview. The right side shows read-only
 * source code and a choice or blank-filling answer area. Every PureMVC notification is routed to
 * the matching handler for audio, hints, keyboard or lifecycle, then forwarded to the class view
 * controller. OnCreate builds the views, OnRegister creates controllers, loads content and
 * subscribes, and OnRemove unsubscribes and disposes. Timed narration marks highlight code,
 * description, blanks or buttons, and answer feedback counts wrong tries and either ends the
 * question or advances to the next sub-question in one-question-multi-answer mode.
 */
#define DEBUG
#define TRACE
#define UNITY_ASSERTIONS
#define UNITY_EDITOR
#define UNITY_EDITOR_OSX
#define ENABLE_PROFILER
#define ILRUNTIME
#define FAIRYGUI_DEBUG
#define NET_STANDARD_2_0
#define FAIRYGUI_RELEASE
#define ENABLE_ZB_TEST
#define ENABLE_BQ_TEST
#define ENABLE_WY_TEST
#define WITHOUT_IM
#define ENABLE_SC_LOG
#define AgoraRtcEngine
#define ENABLE_EDIT_HOTFIX
#define FULL_DEP_ASM
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections.Generic;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using SensorsAnalytics;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using FairyGUI;
using FairyGUI.Utils;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using Dravilix.Morton3D.Runtime;
using EventContext = FairyGUI.EventContext;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Besides mediating the popup, the class answers the gold and behaviour-info queries through
    /// SetGoldVisible, GetGoldLabel, UpdateGoldLabelType, FillBehaviourInfo, NeedShowGold and
    /// related members defined in the left container region.
    /// </summary>
    [View("PopupProgramReading.Morton", ViewLayer.PopupLayer)]
    public class PopupProgramReadingMediator : VeryMediator
        , IQuestionGold
        , IQuestionBehaviorInfo
    {
        /// <summary>
        /// Created only when ReplacePBWebview is false, so every use elsewhere goes through a
        /// null-conditional call or a ReplacePBWebview check.
        /// </summary>
        private BrowserContent mBrowserContent;
        /// <summary>
        /// Installs a DOM query callback on the scene's PocoCustomListener so UI automation can
        /// read page elements from the embedded browser. It also hooks the AirTestEntry into
        /// browser creation and destruction events. When no listener exists, it returns early and
        /// neither hook is installed.
        /// </summary>
        protected void InitAirTestDelegate()
        {
            PocoCustomListener pocoListener = UnityEngine.Object.FindObjectOfType<PocoCustomListener>();
            if (null == pocoListener)
            {
                return;
            }

            // The delegate encodes the path, asks the page's GetDomInfo function for it, then
            // polls until the reply arrives or three seconds pass, and returns the decoded reply.
            // On timeout it decodes and returns whatever domInfo holds, which starts as an empty
            // string.
            pocoListener.GetDomInfoDelegate = async (xPath, browserName, iframe) =>
            {
                // Encoding the path and wrapping it in double quotes turns it into a JavaScript
                // string literal, so characters in the path cannot break the generated GetDomInfo
                // call.
                xPath = Base64Decoder.Base64Encode(xPath);

                xPath = "\"" + xPath + "\"";
                var domInfo = string.Empty;
                bool dataComplete = false;
                int waitTime = 0;

                EmbeddedBrowser targetBrowser = null;
                // Only the name "task" resolves to a browser. Any other name leaves targetBrowser
                // null, nothing is evaluated, and the loop below waits the full timeout.
                switch (browserName)
                {
                    case "task":
                        targetBrowser = mBrowserContent.Browser;
                        break;
                    default:
                        break;
                }

                if (targetBrowser != null)
                {
                    // EvaluateJavaScript answers through a callback, so the result is handed back
                    // through the captured domInfo and dataComplete locals. Only a reply for
                    // iframe 0 marks the data complete.
                    targetBrowser.EvaluateJavaScript($"GetDomInfo({xPath},{iframe})", (data) =>
                    {
                        if (iframe == 0)
                        {
                            domInfo = data;
                            dataComplete = true;
                        }
                    }, true);
                }

                // Polls in 200 ms steps. Fifteen steps reach 3000 ms, the loop ends, and the
                // timeout message below is logged.
                while (!dataComplete && waitTime < 3000)
                {
                    waitTime += 200;
                    await FSTask.Delay(200);
                }

                if (waitTime >= 3000)
                {
                    Debug.Log("AirTest GetDomInfo time out");
                }

                domInfo = Base64Decoder.Decode(domInfo);
                return domInfo;
            };
            // Removing the destroyed handler before adding it keeps exactly one subscription even
            // when this method runs again for a later browser content.
            AirTestEntry airTestEntry = UnityEngine.Object.FindObjectOfType<AirTestEntry>();
            if (airTestEntry != null)
            {
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserCreated += airTestEntry.OnAnyBrowserCreated;
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserDestroyed -= airTestEntry.OnAnyBrowserDestroyed;
                ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserDestroyed += airTestEntry.OnAnyBrowserDestroyed;
            }
        }
        /// <summary>
        /// Read-only access to the browser wrapper; it is null in native mode and after
        /// OnBrowserContentRemove.
        /// </summary>
        public BrowserContent browserContent => mBrowserContent;
        private AppProxy mAppProxy;
        private Scripts.Hotfix.Proxies.CourseProxy mCourseProxy;
        private ProgramReadingClassViewController mClassViewController;
        private ProgramReadingTemplate mTemplate;
        /// <summary>
        /// Sent to the stage when the DIY keyboard event layer is enabled and cleared with null on
        /// removal, so clicks on the keyboard popup named here are excluded from stage capture
        /// handling.
        /// </summary>
        private static string[] ignoreCaptures = new string[] { "PopupDiyKeyboard.Main" };
        private GLoader mScreenCapture;
        /// <summary>
        /// True while the IM entry widget is being dragged. CaptureIMEntry keeps the web view
        /// capture alive until OnDragIMEnd clears this flag.
        /// </summary>
        private bool mIsIMCapture;
        private ProgramReadingQuestionFeedbackLogic mFeedbackLogic;
        /// <summary>
        /// Number of non-empty prompt lines added by the latest triggered prompt. HintNewPrompt
        /// highlights that many lines from the top of the prompt text.
        /// </summary>
        private int mNewPromptLines;
        /// <summary>
        /// Bit set of reasons that currently forbid audio. Audio is enabled again only when every
        /// bit is cleared, so overlapping locks do not release each other.
        /// </summary>
        private int mAudioLock;
        private GComponent mLeftContainer;
        /// <summary>
        /// Time at which the tips tab was entered. Zero means the tips tab is not being timed, and
        /// CommitTipsPageCostSec adds the elapsed time and resets it.
        /// </summary>
        private float mEnterTipsPageTime;
        private LeftTopBar mLeftTopBar;
        /// <summary>
        /// Counts submit clicks for the current question. It is reset in OnQuestionRegister and
        /// reported through InteractionMessageHelper.SubmitCountFunc.
        /// </summary>
        private int clickSubmitCount = 0;
        /// <summary>
        /// Notifications this mediator handles itself. ListNotificationInterests merges them with
        /// the class view controller's list.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_MORTONG_SHUT_DOWN",
            "EVENT_LEAVE_QUESTION",
            "EVENT_BEGIN_CONNECTMICROPHONE",
            "EVENT_END_CONNECTMICROPHONE",
            "EVT_AUDIO_PLAYED",
            "EVT_AUDIO_STOPPED",
            "EVT_BROADCAST_AUDIO",
            "CMD_LOCK_SCREEN",
            "EVT_WEB_SERVER_CHANGE_PORT",
            "EVT_JS_CPP_POST_UNITY_FUNC",
            "EVT_VIDEO_PLAYED",
            "SHOW_HINT",
            "SHOW_HINT_MULTI_WINDOW_MAIN",
            "SHOW_HINT_NEW",
            "EVT_DIY_KEYBOARD_START_CUSTOMFOCUS",
            "EVT_SKIP_QUESTION",
            "EVT_DIY_KEYBOARD_CLOSED",
            "EVT_INIT_PROMPT",
            "EVT_EXITED_CLASSROOM",
            "EVT_FEEDBACK_BLANK_TIP",
            "EVT_BRING_INPUT_BOX_TO_VIEW",
        };

        /// <summary>
        /// Flag values for mAudioLock. Each value must be a distinct bit so it can be OR-ed in and
        /// masked out separately.
        /// </summary>
        private enum AudioLock
        {
            ConnectMicrophone = 1,
        }

        public override string MediatorName => Name;
        public const string TAG = "[PopupProgramReading]";
        public const string Name = "PopupProgramReading";

        /// <summary>
        /// The view component is expected to be a PopupWindow. If it is not, this returns null and
        /// OnCreate fails on first use.
        /// </summary>
        private PopupWindow Window => ViewComponent as PopupWindow;

        /// <summary>
        /// Concatenates the local list with the class view controller's list, then copies names
        /// into a new list only when not already present. The first occurrence keeps its position,
        /// so each notification is registered once.
        /// </summary>
        public override string[] ListNotificationInterests()
        {
            List<string> interests = new List<string>();
            interests.AddRange(notificationInterests);
            interests.AddRange(QuestionClassViewController.ListNotificationInterests());
            List<string> Tem = new List<string>();
            foreach (var item in interests)
            {
                if (!Tem.Contains(item))
                {
                    Tem.Add(item);
                }
            }
            return Tem.ToArray();
        }

        /// <summary>
        /// Local handling runs first. After the switch, the notification is forwarded to the class
        /// view controller whether or not a case matched.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            HotLog.LogTrack("{0}.HandleNotification()", MediatorName);
            switch (notification.Name)
            {
                case "EVENT_MORTONG_SHUT_DOWN":
                    Shutdown();
                    break;
                case "EVENT_BEGIN_CONNECTMICROPHONE":
                    HandleConnectMicrophone(true);
                    break;
                case "EVENT_END_CONNECTMICROPHONE":
                    HandleConnectMicrophone(false);
                    break;
                case "EVT_AUDIO_PLAYED":
                // A broadcast carries no usable body, so audioName stays empty.
                // HandleConflictAudio then stops the narration audio, because only the name
                // "EventAudio" is exempt.
                case "EVT_BROADCAST_AUDIO":
                {
                    string audioName = string.Empty;
                    if (notification.Name == "EVT_AUDIO_PLAYED")
                    {
                        audioName = (string)notification.Body;
                    }
                    // Stops any conflicting narration first, then lets HandlePlayAudio re-enable
                    // auto-scroll when the narration itself started, and finally pauses HTML
                    // videos so two sources never play together.
                    HandleConflictAudio(audioName);
                    HandlePlayAudio(audioName);
                    HtmlVideo.PauseVideos();
                }
                    break;
                case "EVT_VIDEO_PLAYED":
                { 
                    HandleStopAudio();
                }
                    break;
                case "EVT_AUDIO_STOPPED":
                    {
                        HandleAudioStopped((string)notification.Body);
                    }
                    break;
                case "CMD_LOCK_SCREEN":
                    HandleLockScreen();
                    break;
                case "EVT_WEB_SERVER_CHANGE_PORT":
                    HandleWebserverPortChanged();
                    break;
                case "EVT_JS_CPP_POST_UNITY_FUNC":
                    HandleJsPostUnityFunc(notification.Body as string);
                    break;
                case "SHOW_HINT":
                case "SHOW_HINT_MULTI_WINDOW_MAIN":
                case "SHOW_HINT_NEW":
                    {
                        HandleHintShow();
                    }
                    break;
                case "EVT_DIY_KEYBOARD_START_CUSTOMFOCUS":
                    {
                        // Focus is forced onto the input only for blank-filling content, and only
                        // when the body really is an InputTextField. The false argument is passed
                        // through to Stage.SetFocus.
                        if (pBQuestionContent is PBQuestionBlankContent)
                        {
                            var textInput = (DisplayObject)notification.Body;
                            if (textInput is InputTextField)
                            {
                                Stage.inst.SetFocus(textInput, false);
                            }
                        }
                    }
                    break;
                case "EVT_SKIP_QUESTION":
                    {
                        // Skipping ends the question through the same path as answering:
                        // NextQuestion in multi-answer mode, otherwise a screenshot check,
                        // shutdown and FinishQuestion.
                        Finish();
                    }
                    break;
                case "EVT_DIY_KEYBOARD_CLOSED":
                    {
                        HandleDiyKeyboardClosed();
                    }
                    break;
                case "EVT_INIT_PROMPT":
                    {
                        InitTriggeredPrompts();
                    }
                    break;
                case "EVT_EXITED_CLASSROOM":
                    // Leaving the classroom finishes the question with the true flag, which is the
                    // same flag Jump2Scene uses for a non-multi question.
                    mCourseProxy.FinishQuestion(true);
                    break;
                case "EVT_FEEDBACK_BLANK_TIP":
                    HandleBlankTip(notification.Body as Dravilix.Morton3D.Player.Config.QuestionFeedback);
                    break;
                case "EVT_BRING_INPUT_BOX_TO_VIEW":
                    {
                        _blankBubbleTip?.HandleBringInputBoxToView(notification.Body as Dictionary<string, object>);
                    }
                    break;
            }
            mClassViewController?.HandleNotification(notification);
        }
        /// <summary>
        /// Builds both containers once. OnRegister later fills them with question data, so it
        /// depends on the references found here.
        /// </summary>
        public override void OnCreate()
        {
            // Replacing the show animation with an empty handler makes the popup appear at once,
            // without any animation.
            Window.onShowAnimation = pop =>
            {
            };

            // 不会自动置顶显示，比如有小地图的情况
            Window.bringToFontOnClick = false;

            // Full screen and no tab stopping among children, so keyboard tab navigation does not
            // move focus across the code and question areas.
            Window.MakeFullScreen();
            Window.tabStopChildren = false;

            OnLeftContainerCreate();
            OnRightContainerCreate();
        }

        /// <summary>
        /// Order matters. The proxies are fetched first because the multi-answer setup and template
        /// lookup read them, and the left and right containers are registered after the class view
        /// controller exists. Feedback registration then reads mLeftTopBar, which OnCreate built.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            mCourseProxy = Facade.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;

            // Runs before mTemplate is read, so in multi-answer mode it can restore the full alpha
            // of the task target and code panes that a previous sub-question may have faded.
            OnOneQMultiAnsRegister(args);

            // The template can be null when there is no current question or its template is of
            // another type. Most methods below read mTemplate without a null check.
            mTemplate = mCourseProxy.CurQuestion?.template as ProgramReadingTemplate;
            mIsIMCapture = false;

            // A static flag shared with the image viewer popup. OnRemove sets it back to false.
            PopupViewImageMediator.IsNewUIStyle = true;

            if (GlobalDefine.EnableDiyKeyboardEventLayer)
            {
                SendNotification("EVENT_SET_MORTONSTAGE_IGNORECAPTURES", ignoreCaptures);
                Stage.inst.onClick.Add(HandleStageClicked);
            }

            var classView = Window.contentPane.GetChild("classView").asCom;
            mClassViewController = new ProgramReadingClassViewController(classView, this);

            // On phones and tablets the IM entry widget can be dragged. While it is dragged, the
            // web view is captured so it can be shown beneath the widget.
            if (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                var imEntryWidget = mClassViewController.ImEntryWidget as IMEntryWidget_Question;
                if (!GlobalDefine.ReplacePBWebview)
                    imEntryWidget.KeepRight = true;

                imEntryWidget.View.onDragStart.Add(OnDragIMBegin);
                imEntryWidget.View.onDragEnd.Add(OnDragIMEnd);
            }

            OnLeftContainerRegister();
            OnRightContainerRegister();

            OnFeedbackRegister();
            // Lock-screen click areas: the stage chooser always, plus the exit button on mobile,
            // where it is shown. Removed by name in OnRemove.
            var lockNodes = new List<GObject>()
            {
                mRightTopBar.btnChooseStage,
            };
            if (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                lockNodes.Add(mLeftTopBar.btnExit);
            }
            PopupLockNodeMediator.AddClickAreas(MediatorName, lockNodes);

            // Per-frame updates drive the feedback logic and the question content; the handler is
            // removed in OnRemove.
            AppModule.onUpdate += HandleUpdate;

            // Low-memory iPhones run this popup at full resolution. OnRemove sets the scale back
            // to 0.75.
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Utils.SetResolution(1.0f);
            }

            InitInteractionMessageHelperCallbacks();
        }

        /// <summary>
        /// The flag stops a second capture task starting when a drag begins while one is already
        /// running. In native mode, ReplacePBWebview, no web view needs capturing.
        /// </summary>
        private void OnDragIMBegin()
        {
            if (GlobalDefine.ReplacePBWebview)
                return;

            if (!mIsIMCapture)
            {
                mIsIMCapture = true;
                CaptureIMEntry();
            }
        }

        /// <summary>
        /// Clearing the flag releases the wait inside CaptureIMEntry, which then ends the capture.
        /// </summary>
        private void OnDragIMEnd()
        {
            if (GlobalDefine.ReplacePBWebview)
                return;

            mIsIMCapture = false;
        }

        /// <summary>
        /// Undoes OnRegister roughly in reverse order. The stage click handler and ignore list go
        /// first, so no click reaches a half-removed view.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            if (GlobalDefine.EnableDiyKeyboardEventLayer)
            {
                Stage.inst.onClick.Remove(HandleStageClicked);
                SendNotification("EVENT_SET_MORTONSTAGE_IGNORECAPTURES", null);
            }
            if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Utils.SetResolution(0.75f);
            }

            AppModule.onUpdate -= HandleUpdate;

            PopupViewImageMediator.IsNewUIStyle = false;

            // The widget may be another type or absent on desktop, hence the null-conditional
            // removals.
            var imEntryWidget = mClassViewController.ImEntryWidget as IMEntryWidget_Question;
            imEntryWidget?.View.onDragStart.Remove(OnDragIMBegin);
            imEntryWidget?.View.onDragEnd.Remove(OnDragIMEnd);

            PopupLockNodeMediator.RemoveClickAreas(MediatorName);

            mClassViewController?.OnRemove();
            mClassViewController = null;

            OnFeedbackRemove();

            OnLeftContainerRemove();
            OnRightContainerRemove();

            // The one-question-multi-answer alpha reset runs after base removal; its TaskTarget
            // part applies only when the native stem built one.
            base.OnRemove();
            OnOneQMultiAnsRemove();
        }

        /// <summary>
        /// Feedback is updated before the question content on every frame.
        /// </summary>
        private void HandleUpdate()
        {
            UpdateFeedback();
            UpdateQuestion();
        }

        /// <summary>
        /// Takes a snapshot of the window into a temporary render texture and shows it full-screen
        /// on GRoot. It then hides the real window and, after hideCaptureTime milliseconds,
        /// disposes the snapshot, so the view does not visibly vanish while the next scene loads.
        /// </summary>
        private async void Shutdown(int hideCaptureTime = 0)
        {
            // The time spent on the tips tab is committed first, because the window is about to be
            // hidden.
            CommitTipsPageCostSec();
            bool iOSLow = DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer;
            // Low-memory iPhones capture at 540 pixels high. Width keeps the screen aspect, so a
            // 1920 by 1080 root gives about 960 by 540.
            float height = iOSLow ? 540.0f : GRoot.inst.height;
            float ratio = GRoot.inst.width / GRoot.inst.height;
            int width = (int)(height * ratio);
            RenderTexture rt = RenderTexture.GetTemporary(width, (int)height);
            CaptureCamera.Capture(Window.displayObject, rt, GRoot.inst.height, Vector2.zero);
            mScreenCapture?.Dispose();
            mScreenCapture = UIObjectFactory.NewObject(ObjectType.Loader).asLoader;
            mScreenCapture.fill = FillType.ScaleFree;
            mScreenCapture.texture = new NTexture(rt);
            // ReleaseTemp makes disposing the NTexture hand the render texture back to the
            // temporary pool instead of leaking it.
            mScreenCapture.texture.destroyMethod = DestroyMethod.ReleaseTemp;
            GRoot.inst.AddChild(mScreenCapture);
            mScreenCapture.MakeFullScreen();
            Window.Hide();
            // With the default of 0, the snapshot is released on the next continuation. Finish and
            // FinishLevel pass 200 ms and Jump2Scene passes 100 ms.
            await FSTask.Delay(hideCaptureTime);
            mScreenCapture?.texture?.Dispose();
            mScreenCapture?.Dispose();
            mScreenCapture = null;
        }

        private void HandleStopAudio()
        {
            mBrowserContent?.StopAudio();
            _taskTarget?.StopAudio();
        }

        private void HandleWebserverPortChanged()
        {
            mBrowserContent?.UpdateWebPort();
        }

        private void HandleJsPostUnityFunc(string args)
        {
            mBrowserContent?.HandleJsPostUnityFunc(args);
        }

        private void HandleHintShow()
        {
            mBrowserContent?.HandleHintShow();
        }

        /// <summary>
        /// Sets or clears the microphone bit, then enables audio on whichever description host
        /// exists only when no lock bit remains.
        /// </summary>
        private void HandleConnectMicrophone(bool begin)
        {
            if (begin)
            {
                // Starting a microphone connection also pauses HTML videos, so they do not compete
                // with the microphone.
                mAudioLock |= (int)AudioLock.ConnectMicrophone;
                HtmlVideo.PauseVideos();
            }
            else
            {
                mAudioLock &= ~(int)AudioLock.ConnectMicrophone;
            }
            mBrowserContent?.EnableAudio(mAudioLock == 0);
            _taskTarget?.EnableAudio(mAudioLock == 0);
        }

        /// <summary>
        /// Any other audio stops the narration. The narration's own play notification, named
        /// "EventAudio", must not stop itself.
        /// </summary>
        private void HandleConflictAudio(string url)
        {
            if (url != "EventAudio")
            {
                mBrowserContent?.StopAudio();
                _taskTarget?.StopAudio();
            }
        }

        /// <summary>
        /// Audio stops only when the screen becomes locked. Unlocking starts nothing again.
        /// </summary>
        private void HandleLockScreen()
        {
            var lockScreen = mCourseProxy.lockScreenData.LockScreen;
            if (lockScreen)
            {
                HandleStopAudio();
            }
        }

        /// <summary>
        /// Registers the functions that InteractionMessageHelper reads later. Stay, success and
        /// wrong counts read the template captured here, while the tip count reads the mTemplate
        /// field when called. NextQuestion calls this again for each sub-question.
        /// </summary>
        private void InitInteractionMessageHelperCallbacks()
        {
            var template = mCourseProxy.CurQuestion?.template as ProgramReadingTemplate;
            if (template != null)
            {
                // Stay time is measured from the template's EnterTime on the unscaled real-time
                // clock.
                InteractionMessageHelper.Instance.StayTimeFunc = () => Time.realtimeSinceStartup - template.EnterTime;
                InteractionMessageHelper.Instance.SuccessTimesFunc = () => template.SuccessTimes;
                InteractionMessageHelper.Instance.WrongTimesFunc = () => template.WrongTimes;
                InteractionMessageHelper.Instance.CodeRunTimesFunc = () => 0;
                InteractionMessageHelper.Instance.ClickTipCountFunc = () => mTemplate.Answer.tipClickCount;
                InteractionMessageHelper.Instance.SubmitCountFunc = () => clickSubmitCount;
            }
        }

        /// <summary>
        /// Starts a web view capture for the IM widget and keeps it until dragging ends, then stops
        /// it.
        /// </summary>
        private async void CaptureIMEntry()
        {
            var imEntry = mClassViewController.ImEntryWidget as IMEntryWidget_Question;
            await UIUtil.BeginCaptureWebView(imEntry, true, true);
            await FSTask.When(() => !mIsIMCapture);
            UIUtil.EndCaptureWebView(imEntry);
        }

        /// <summary>
        /// When a button inside this popup is clicked and it is not the commit button, the DIY
        /// keyboard is closed. The commit button is excluded so submitting does not first close the
        /// keyboard.
        /// </summary>
        private void HandleStageClicked()
        {
            if (!GlobalDefine.EnableDiyKeyboardEventLayer)
                return;

            // HitOnButton decides whether the click landed on a button; only then is the touch
            // target examined.
            if (ProgramReadingUtil.HitOnButton())
            {
                var touchTarget = Stage.inst.touchTarget;
                if (touchTarget != null && ViewComponent.IsAncestorOf(touchTarget.gOwner)
                    && (pBQuestionContent == null || touchTarget.gOwner != pBQuestionContent.CommitButton))
                {
                    // The close notification is sent only when the keyboard mediator is
                    // registered, that is, when the keyboard is open.
                    var diyKeyboard = VeryFacade.Instance.RetrieveMediator(PopupDiyKeyboardMediator.NAME) as PopupDiyKeyboardMediator;
                    if (diyKeyboard != null)
                        VeryFacade.Instance.SendNotificationImmediately("EVT_CLOSE_POPUP_DIY_KEY_BOARD");
                }
            }
        }

        #region 提示反馈
        /// <summary>
        /// Creates the feedback logic with OnFeedbackCompleted as its completion callback. Tips are
        /// hidden until a prompt is triggered, so the stem tab button is not touchable either.
        /// </summary>
        private void OnFeedbackRegister()
        {
            mFeedbackLogic = new ProgramReadingQuestionFeedbackLogic(mTemplate, mTemplate.commonConfig, OnFeedbackCompleted);
            mLeftTopBar.tipsButton.button.visible = false;
            mLeftTopBar.btnStem.touchable = false;
            mNewPromptLines = 0;
            if (mAppProxy.PromptDatas != null)
            {
                // Unsubscribing before subscribing keeps one handler even across multi-answer
                // sub-questions, which call this again.
                mAppProxy.PromptDatas.onPromptTriggered -= OnPromptTriggered;
                mAppProxy.PromptDatas.onPromptTriggered += OnPromptTriggered;
            }
        }

        /// <summary>
        /// Stops listening for prompts and clears any new-prompt highlight along with its line
        /// count.
        /// </summary>
        private void OnFeedbackRemove()
        {
            if (mAppProxy.PromptDatas != null)
            {
                mAppProxy.PromptDatas.onPromptTriggered -= OnPromptTriggered;
            }
            HideNewPromt(true);
        }

        private void UpdateFeedback()
        {
            mFeedbackLogic.Update();
        }

        /// <summary>
        /// Marks every triggered prompt as read. Passing refresh false lets RefreshTipsButton call
        /// this without looping back into itself.
        /// </summary>
        private void SetPromptsRead(bool refresh = true)
        {
            for (int i = 0; i < mAppProxy.PromptDatas.promptsTriggered.Count; i++)
            {
                var prompt = mAppProxy.PromptDatas.GetTriggeredPrompt(i);
                if (prompt != null && !mAppProxy.PromptDatas.IsReaded(prompt.id))
                {
                    mAppProxy.PromptDatas.ReadPrompt(prompt.id);
                }
            }
            if (refresh)
            {
                RefreshTipsButton();
            }
        }

        /// <summary>
        /// Rebuilds the prompt list from scratch. Native prompts are cleared first, then each
        /// triggered prompt is appended without the new flag, so no new-line highlight results.
        /// </summary>
        private void InitTriggeredPrompts()
        {
            if (mAppProxy.PromptDatas == null)
            {
                return;
            }
            _taskTarget?.ClearFeedbackData();
            for (int i = 0; i < mAppProxy.PromptDatas.promptsTriggered.Count; i++)
            {
                var prompt = mAppProxy.PromptDatas.GetTriggeredPrompt(i);
                if (prompt != null)
                {
                    // Native mode feeds HTML to the FairyGUI text, while the browser page receives
                    // JSON of the H5 content.
                    string content = GlobalDefine.ReplacePBWebview ? prompt.ToHtml() : prompt.ToH5Content().ToJson();
                    SetFeedbackData(content, false);
                }
            }
            RefreshTipsButton();
        }

        /// <summary>
        /// A newly triggered prompt is appended with isNew true, so SetFeedbackData records how
        /// many lines it added for HintNewPrompt.
        /// </summary>
        protected void OnPromptTriggered(Prompt config)
        {
            string content = GlobalDefine.ReplacePBWebview ? config.ToHtml() : config.ToH5Content().ToJson();
            SetFeedbackData(content, true);
            RefreshTipsButton();
        }

        /// <summary>
        /// Shows the tips button once at least one prompt exists and lets the stem button switch
        /// tabs only then. The show event is tracked only on a hidden-to-visible change.
        /// </summary>
        private void RefreshTipsButton()
        {
            bool wasVisible = mLeftTopBar.tipsButton.button.visible;
            mLeftTopBar.tipsButton.button.visible = mAppProxy.PromptDatas.promptsTriggered.Count > 0;
            mLeftTopBar.btnStem.touchable = mLeftTopBar.tipsButton.button.visible;
            if (!wasVisible && mLeftTopBar.tipsButton.button.visible)
            {
                mCourseProxy.LearningProxy.TrackCodingMortonQuestionTipsShow();
            }
            // When the tips tab is already open, new prompts are read at once, so the unread badge
            // stays at zero.
            if (mLeftTopBar.tabContentCtrl.selectedIndex == 1)
            {
                SetPromptsRead(false);
            }
            mLeftTopBar.tipsButton.SetNumTips(mAppProxy.PromptDatas.GetNewPromptCount());
        }

        /// <summary>
        /// A right answer finishes the question, and so does a wrong one once WrongTimes reaches
        /// maxErrorCount. With a maximum of 3, the third wrong answer ends it.
        /// </summary>
        private void OnFeedbackCompleted(bool isRight)
        {
            bool finish = isRight;
            if (!isRight && mTemplate.WrongTimes >= mTemplate.maxErrorCount)
            {
                finish = true;
            }
            if (finish)
            {
                Finish();
            }
        }

        /// <summary>
        /// A wrong answer is counted before feedback starts, so OnFeedbackCompleted sees the
        /// updated count. Without a feedback config or logic, completion is called directly.
        /// </summary>
        public void SetAnswerResult(bool isRight, Dictionary<string, object> varDic = null)
        {
            if (!isRight)
            {
                mTemplate.WrongTimes++;
            }
            if (mTemplate.commonConfig != null && mFeedbackLogic != null)
            {
                mFeedbackLogic.Init(isRight, varDic);
            }
            else
            {
                OnFeedbackCompleted(isRight);
            }
        }

        private void HintNewPrompt()
        {
            if (mNewPromptLines > 0)
            {
                HideNewPromt(false);
                _promptHint = PBNewPromptHint.FromPool(_hintPool);
                // Needs the native task target; with the browser, mNewPromptLines stays 0 because
                // SetFeedbackData only counts lines for the native prompt.
                var firstLine = _taskTarget.prompt.textField.lines[0];
                var lastLine = _taskTarget.prompt.textField.lines[mNewPromptLines - 1];
                _promptHint.Hint(_taskTarget.prompt, new Vector2(0, firstLine.y),
                    new Vector2(_taskTarget.root.width, lastLine.y + lastLine.height - firstLine.y), () =>
                    {
                        // The hint clears the field when it finishes, so HideNewPromt later does
                        // not hide a hint already returned to the pool.
                        _promptHint = null;
                    });
            }
        }

        /// <summary>
        /// Passing false keeps the line count, as HintNewPrompt does before it shows a fresh hint.
        /// </summary>
        private void HideNewPromt(bool clearLines = true)
        {
            if (clearLines)
            {
                mNewPromptLines = 0;
            }
            _promptHint?.HideImmediately();
            _promptHint = null;
        }
        #endregion

        #region 左侧浏览器天台区域
        /// <summary>
        /// Wraps the embedded browser that shows the description page. It downloads or updates the
        /// page files, loads them from the local web server, handles timeouts and retry, injects
        /// the window helper functions and receives their calls. It also drives the narration audio
        /// whose markers raise OnStartMark and OnStopMark.
        /// </summary>
        public class BrowserContent
        {
            private const string HintContext = "BrowserHintContext";
            private const string TAG = "[PopupProgramReading]";

            public EmbeddedBrowser Browser => mBrowser;
            /// <summary>
            /// Static, so every instance shares one download state: only one download of the web
            /// files runs, and later instances wait for it.
            /// </summary>
            private static bool mIsDownloadingWebContent;
            private static bool mIsWebContentReady;

            /// <summary>
            /// Tab keys used by the page. The stem is "1" and the tips tab is "2", matching
            /// ActivateTab's index plus one.
            /// </summary>
            private const string TabStem = "1";
            private const string TabTips = "2";
            private EmbeddedBrowser mBrowser;
            private AppProxy mAppProxy;
            private Scripts.Hotfix.Proxies.CourseProxy mCourseProxy;
            private GImage mHost;
            private GObject mInputArea;
            private Controller mStateCtrl;
            private string mUrl;
            private bool mIsLoaded;
            private bool mIsError;
            private bool mIsDisposed;
            private bool mAudioEnabled;
            private bool mIsViewImage;
            private bool mIsViewVideo;
            /// <summary>
            /// Image URL lists per tab key, filled by the page through U3D_SetImages and used for
            /// previews.
            /// </summary>
            private Dictionary<string, List<string>> mSourceImages = new Dictionary<string, List<string>>();
            private Vector2 mHostOrigin;
            private int mCurrentTab;
            /// <summary>
            /// Deadline for the hint capture wait; -1 means no wait is running.
            /// </summary>
            private float mHideHintCaptureTime;
            private ProgramReadingTemplate mTemplate;
            private EventAudio mEventAudio;
            private Dictionary<string, string> dictParms = new Dictionary<string, string>();

            public System.Action OnPageLoaded;
            public System.Action<int> OnTabChanged;
            public System.Action<TimeRangeMark> OnStartMark;
            public System.Action<TimeRangeMark> OnStopMark;
            public System.Action OnEventAudioStopped;

            /// <summary>
            /// Needs "host", "host_mobile", "inputArea", "netError" and the "state" controller in
            /// the component. The mobile host is hidden and the desktop host's position is
            /// remembered.
            /// </summary>
            public BrowserContent(ProgramReadingTemplate template, GComponent component)
            {
                mHost = component.GetChild("host").asImage;
                this.mTemplate = template;
                var mHost_Mobile = component.GetChild("host_mobile").asImage;
                mHost_Mobile.visible = false;
                mHostOrigin = mHost.xy;

                mInputArea = component.GetChild("inputArea");
                mStateCtrl = component.GetController("state");
                component.GetChild("netError").asCom.GetChild("btn_retry").onClick.Set(OnRetryButtonClicked);

                mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                mCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
                mSourceImages.Add(TabStem, new List<string>());
                mSourceImages.Add(TabTips, new List<string>());

                mAudioEnabled = true;
                mHideHintCaptureTime = -1;
                if (template.markAudio != null)
                {
                    mEventAudio = new EventAudio(template.markAudio);
                    // Each mark gets a start marker and an end marker. The foreach variable is a
                    // fresh variable per iteration, so each lambda raises its own mark.
                    foreach (var mark in template.marks)
                    {
                        mEventAudio.AddEventMarker(mark.id, (uint)mark.startTime, () =>
                        {
                            OnStartMark?.Invoke(mark);
                        });
                        mEventAudio.AddEventMarker(mark.id, (uint)mark.endTime, () =>
                        {
                            OnStopMark?.Invoke(mark);
                        });
                    }
                }
            }

            /// <summary>
            /// Safe to call twice. Clearing the callbacks stops pending async work from reaching
            /// the mediator, and the disposed flag makes those tasks stop early.
            /// </summary>
            public void Dispose()
            {
                if (mIsDisposed)
                {
                    return;
                }

                mIsDisposed = true;

                OnPageLoaded = null;
                OnTabChanged = null;

                if (mEventAudio != null)
                {
                    mEventAudio.Dispose();
                    mEventAudio = null;
                }

                if (mBrowser != null)
                {
                    mBrowser.Hide();
                    mBrowser = null;
                    
                }
            }

            /// <summary>
            /// Waits for the stage fade and for the web files, then shows the loading page with the
            /// browser hidden. The browser is created on the first call and reloaded on later ones,
            /// and the timeout watch starts.
            /// </summary>
            public async void LoadWebContent(string url)
            {
                await AVGStage.Instance.WaitMobileFading();
                await PrepareWebContent();
                if (mIsDisposed)
                {
                    HotLog.Debug($"{TAG}LoadWebContent when disposed, do not process!");
                    return;
                }

                // Flags are reset before loading, so the previous page's state cannot be taken for
                // the new one.
                mStateCtrl.SetSelectedPage("loading");
                MoveOutBrowser(true);
                mIsLoaded = false;
                mIsError = false;
                mUrl = url;

                // Page callbacks are attached only when the browser is created, because reloads
                // reuse the same browser and handlers.
                if (mBrowser == null)
                {
                    HotLog.Debug($"{TAG}Load game with browser initialization, url={mUrl}");
                    mBrowser = EmbeddedBrowser.Create(mUrl, mHost);
                    if (WebAPI.IsTesting)
                    {
                        mBrowser.SetWebContentsDebuggingEnabled(true);
                    }
                    mBrowser.OnPageLoaded = () =>
                    {
                        HotLog.Debug($"{TAG}page loaded ");
                        HandlePageLoaded();

                    };
                    mBrowser.OnPageError = () =>
                    {
                        HotLog.Debug($"{TAG}page load failed!");
                        HandlePageLoadError();
                    };
                }
                else
                {
                    HotLog.Debug($"{TAG}Reload game url={mUrl}");
                    mBrowser.LoadURL(mUrl);
                }

                CheckTimeOut(mUrl);
            }

            /// <summary>
            /// The index is stored so HandlePageLoaded can apply it later. The page counts tabs
            /// from 1, so index 0 becomes "1".
            /// </summary>
            public void ActivateTab(int index)
            {
                mCurrentTab = index;
                if (mIsLoaded)
                {
                    CallJsCode(mBrowser, "SetActiveTab", string.Format("{0}", index + 1));
                }
            }

            /// <summary>
            /// The text is sent as UTF-8 Base64, so newlines and quotes in the rich text cannot
            /// break the script call. Feedback and mark data below use the same encoding.
            /// </summary>
            public void SetDescriptionRichText(string description)
            {
                byte[] ossdata = System.Text.Encoding.UTF8.GetBytes(description);
                var base64EncData = Convert.ToBase64String(ossdata);


                CallJsCode(mBrowser, "SetDescriptionData", base64EncData);

            }

            public void SetFeedbackData(string feedback)
            {
                byte[] ossdata = System.Text.Encoding.UTF8.GetBytes(feedback);
                var base64EncData = Convert.ToBase64String(ossdata);

                CallJsCode(mBrowser, "SetFeedbackData", base64EncData);
            }

            public void SetMarkData(string markData)
            {
                byte[] ossdata = System.Text.Encoding.UTF8.GetBytes(markData);
                var base64EncData = Convert.ToBase64String(ossdata);
                CallJsCode(mBrowser, "SetMarksData", base64EncData);
            }

            public void StartMark(string id)
            {
                CallJsCode(mBrowser, "StartMarked", id);
            }

            public void StopMark(string id)
            {
                CallJsCode(mBrowser, "StopMarked", id);
            }

            /// <summary>
            /// An empty argument resets every highlight on the page.
            /// </summary>
            public void StopMarks()
            {
                CallJsCode(mBrowser, "ResetMarked", "");
            }

            public void SetMarkTheme(string theme)
            {
                CallJsCode(mBrowser, "SetMarkTheme", theme);
            }

            /// <summary>
            /// Disabling audio also stops whatever is playing. OnPlayAudio checks the flag, so
            /// later play requests are ignored until audio is enabled again.
            /// </summary>
            public void EnableAudio(bool enable)
            {
                mAudioEnabled = enable;
                if (!mAudioEnabled)
                {
                    StopAudio();
                }
            }

            /// <summary>
            /// Stops the narration and tells the page its audio button is off. Status "0" is the
            /// same value HandleAudioStopped sends.
            /// </summary>
            public void StopAudio()
            {
                mEventAudio?.Stop();
                CallJsCode(mBrowser, "SetAudioStatus", "0");
            }

            /// <summary>
            /// Rebuilds the stored URL with the new port, so a retry loads from it, and passes the
            /// port to the page that is already loaded.
            /// </summary>
            public void UpdateWebPort()
            {
                var webServer = PythonWebServer.Instance;
                if (webServer != null)
                {
                    mUrl = PythonWebServer.GetHttpUrl() + ProgramReadingBrowserConfig.WebFolder + "/index.html";
                    CallJsCode(mBrowser, "SetWebPort", webServer.Port.ToString());
                }
                else
                {
                    Debug.LogError($"[PopupProgramReading]UpdateWebPort PythonWebServer.Instance is null");
                }
            }

            /// <summary>
            /// Each call moves the deadline to two seconds from now. Overlapping calls keep waiting
            /// until the latest deadline passes, then set it back to -1.
            /// </summary>
            public async void HandleHintShow()
            {
                if (mHideHintCaptureTime < 0)
                {
                    Debug.Log($"{TAG}HandleHintShow capture webview");
                    mHideHintCaptureTime = Time.realtimeSinceStartup;
                }
                mHideHintCaptureTime = Time.realtimeSinceStartup + 2;
                while(Time.realtimeSinceStartup < mHideHintCaptureTime)
                {
                    await FSTask.Delay(100);
                }
                Debug.Log($"{TAG}HandleHintShow finished capture webview");
                mHideHintCaptureTime = -1;
            }

            /// <summary>
            /// Only the narration's own stop notification resets the page's audio button and
            /// notifies the mediator, which clears the highlights.
            /// </summary>
            public void HandleAudioStopped(string audioName)
            {
                if (audioName == "EventAudio")
                {
                    OnEventAudioStopped?.Invoke();
                    CallJsCode(mBrowser, "SetAudioStatus", "0");
                }
            }

            /// <summary>
            /// Checks that the unzipped folder still exists when it was ready before. If it is
            /// missing and no download is running, this instance downloads. All instances then wait
            /// until no download is in progress, plus 100 ms.
            /// </summary>
            private async FSTask PrepareWebContent()
            {
                var webPath = Path.Combine(UnityEngine.Application.persistentDataPath, ProgramReadingBrowserConfig.WebType + "/" + ProgramReadingBrowserConfig.WebFolder);
                if (mIsWebContentReady)
                {
                    mIsWebContentReady = Directory.Exists(webPath);
                }

                if (!mIsWebContentReady && !mIsDownloadingWebContent)
                {
                    mIsDownloadingWebContent = true;
                    await CheckJsCodeUpdate();
                    mIsDownloadingWebContent = false;
                    mIsWebContentReady = Directory.Exists(webPath);
                }

                // A caller that did not start the download still waits here, so it never loads a
                // page whose files are half extracted.
                await FSTask.When(() => !mIsDownloadingWebContent);
                await FSTask.Delay(100);
            }

            /// <summary>
            /// Shows loading again, checks the files as LoadWebContent does, then reloads the
            /// stored URL unless disposed meanwhile.
            /// </summary>
            private async void OnRetryButtonClicked()
            {
                mStateCtrl.SetSelectedPage("loading");
                MoveOutBrowser(true);
                mIsLoaded = false;
                mIsError = false;
                await PrepareWebContent();
                if (!mIsDisposed)
                {
                    HotLog.Debug($"{TAG}mUrl={mUrl}, newUrl={PythonWebServer.GetHttpUrl() + ProgramReadingBrowserConfig.WebFolder + "/index.html"}");
                    CheckTimeOut(mUrl);
                    mBrowser.LoadURL(mUrl);
                }
            }

            /// <summary>
            /// The browser is hidden through alpha 0 rather than removed, so it keeps loading while
            /// the loading or error page is shown.
            /// </summary>
            protected void MoveOutBrowser(bool moveOut)
            {
                HotLog.Debug($"{TAG}MoveOutBrowser, moveOut={moveOut}");

                mHost.alpha = moveOut ? 0 : 1;
            }

            /// <summary>
            /// Runs when the browser reports a load. It waits a frame, injects the helper script,
            /// binds input and JS callbacks, restores the tab and shows the browser. It then polls
            /// window.PageStatus until it contains "loaded" before pushing data.
            /// </summary>
            private async void HandlePageLoaded()
            {
                await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());

                HotLog.Debug($"{TAG}HandlePageLoaded, disposed={mIsDisposed}");
                if (AppDefines.IsAirTest)
                {
                    UIUtil.SetBrowserTitle(mBrowser, "task");
                }

                // The guards skip late load events after an error, a duplicate load, or disposal.
                if (!mIsError && !mIsLoaded && !mIsDisposed)
                {
                    mIsLoaded = true;
                    mStateCtrl.SetSelectedPage("success");

                    // The helper script must be evaluated before the page calls its window
                    // functions, and the U3D callbacks are registered right after so those
                    // functions can reach Unity.
                    string script = GetScriptContext();
                    mBrowser.EvaluateJavaScript(script, null, true);

                    mBrowser?.InitGUIPointObject(this.mInputArea);
                    mBrowser?.SwitchLocalInput(true, this.mInputArea.name);
                    RegisterJSCallbacks();

                    ActivateTab(mCurrentTab);

                    MoveOutBrowser(false);

                    // The status reply arrives through a callback, so the flag is usually set by
                    // the reply to an earlier poll. Polling is every 100 ms, and the counter
                    // passing 100 ends it after about ten seconds.
                    bool loaded_web = false;
                    int waiting_web = 0;
                    while (!loaded_web && !mIsDisposed)
                    {
                        mBrowser.EvaluateJavaScript("window.PageStatus", (ret) =>
                        {
                            if (ret == "loaded" || (ret != null && ret.Contains("loaded")))
                                loaded_web = true;

                            Debug.Log($"[PopupProgramReading]window.PageStatus ret={ret}");
                        }, true);
                        Debug.Log($"[PopupProgramReading]EmbeddedBrowser loaded " + loaded_web + " with loop " + waiting_web);
                        if (loaded_web)
                        {
                            break;
                        }
                        await FSTask.Delay(100);
                        waiting_web++;
                        if (waiting_web > 100)
                        {
                            IL2Log.LogError($"加载超过最大次数->{waiting_web}");
                            break;
                        }
                    }

                    // Disposal during the poll skips both paths. Otherwise port and platform are
                    // sent and OnPageLoaded pushes the question data, or the error page is shown.
                    if (!mIsDisposed)
                    {
                        if (loaded_web)
                        {
                            InitializeWeb();
                            OnPageLoaded?.Invoke();
                        }
                        else
                        {
                            HandlePageLoadError();
                        }
                    }
                }
            }

            /// <summary>
            /// Setting mIsError also ends the CheckTimeOut loop and blocks a late HandlePageLoaded
            /// from succeeding.
            /// </summary>
            private void HandlePageLoadError()
            {
                mIsError = true;
                mIsLoaded = false;
                mStateCtrl.SetSelectedPage("error");
                MoveOutBrowser(true);
            }

            /// <summary>
            /// Checks every frame until the page has loaded, failed or been disposed. After 10
            /// seconds it reports an error, which ends the loop.
            /// </summary>
            private async void CheckTimeOut(string url)
            {
                var checkTimeOut = TimeUtil.GetTimestampSecond();

                int timeout = 10;
                // 已经加载好了
                // 或者加载出错了
                // 或者销毁了
                while (!mIsLoaded && !mIsError && !mIsDisposed)
                {
                    if (TimeUtil.GetTimestampSecond() - checkTimeOut >= timeout)
                    {
                        HotLog.Debug($"[PopupProgramReading]{url} page load timeout!");
                        HandlePageLoadError();
                    }

                    await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
                }
            }

            /// <summary>
            /// Calls a page function with one string argument. A null browser makes the call do
            /// nothing, and the reply is passed to the optional callback and logged.
            /// </summary>
            private void CallJsCode(EmbeddedBrowser browser, string funcName, string value = "", Action<string> callback = null)
            {
                if (browser == null)
                    return;

                // Backslashes are doubled before quotes are escaped, so the value stays one
                // JavaScript string literal. The value a"b becomes SetMarksData("a\"b").
                string safeValue = value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
                string funcMake = funcName + $"(\"{safeValue}\")";
                browser.EvaluateJavaScript(funcMake, (data) => {
                    callback?.Invoke(data);
                    IL2Log.LogOnline($"{funcName}---{data}");

                }, true);
            }

            /// <summary>
            /// Opens the video popup for a Base64 URL. The flag blocks a second popup while one is
            /// open, and finally clears it even if the popup throws.
            /// </summary>
            private async void OnPlayVideo(JsonData args)
            {
                Debug.Log($"{TAG}OnPlayVideo, args={args.ToJson()}, isPlaying={mIsViewVideo}");
                if (mIsViewVideo)
                    return;

                VeryFacade.Instance.SendNotificationImmediately("EVT_CLOSE_POPUP_DIY_KEY_BOARD");

                if (args.IsString)
                {
                    string url = (string)args;
                    if (!string.IsNullOrEmpty(url))
                    {
                        string value = DecodeBase64(url);
                        try
                        {
                            mIsViewVideo = true;
                            await VeryFacade.Instance.ShowWindowAsync("PopupVideo.Morton", new object[] { value }, true);
                        }
                        finally
                        {
                            mIsViewVideo = false;
                        }
                    }
                }
            }

            /// <summary>
            /// Ignored while the screen is locked. Status 1 plays the narration and counts an
            /// analysis-audio click; any other status stops it. The DIY keyboard is closed either
            /// way.
            /// </summary>
            private void OnPlayAudio(JsonData args)
            {
                Debug.Log($"{TAG}OnPlayAudio, args={args.ToJson()}");
                var lockScreen = mCourseProxy.lockScreenData.LockScreen;
                if (lockScreen)
                {
                    return;
                }

                var value = args.ReadString("url");
                var status = args.ReadInt("status");

                // When audio is disabled, a play request is turned into a stop.
                status = mAudioEnabled ? status : 0;
                if (status == 1)
                {
                    mEventAudio?.Play();
                    mTemplate?.AddAnalyzeAudioClickCount();
                }
                else
                {
                    mEventAudio?.Stop();
                }

                VeryFacade.Instance.SendNotificationImmediately("EVT_CLOSE_POPUP_DIY_KEY_BOARD");
            }

            /// <summary>
            /// Replaces the URL list for the given tab, defaulting to the stem tab. URLs are
            /// separated by spaces and empty parts are dropped, so "a  b" yields two entries.
            /// </summary>
            private void OnSetImages(JsonData args)
            {
                Debug.Log($"{TAG}OnSetImages, args={args.ToJson()}");
                string type = args.ReadString("type", TabStem);
                var values = args.ReadString("images", string.Empty).Split(' ');
                mSourceImages[type].Clear();
                for (int i = 0; i < values.Length; i++)
                {
                    string data = values[i];
                    if (!string.IsNullOrEmpty(data))
                    {
                        mSourceImages[type].Add(data);
                    }
                }
            }

            /// <summary>
            /// Previews the image at the given index, together with every image of that tab so the
            /// viewer can page through them. An index out of range opens nothing.
            /// </summary>
            private async void OnPreviewImage(JsonData args)
            {
                Debug.Log($"{TAG}OnPreviewImage, args={args.ToJson()}, isviewing={mIsViewImage}");
                if (mIsViewImage)
                    return;

                VeryFacade.Instance.SendNotificationImmediately("EVT_CLOSE_POPUP_DIY_KEY_BOARD");

                var tab = args.ReadString("type", TabStem);
                var index = args.ReadInt("index");
                if (index >= 0 && index < mSourceImages[tab].Count)
                {
                    string imageUrl = mSourceImages[tab][index];
                    try
                    {
                        mIsViewImage = true;
                        await VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[] { mSourceImages[tab].ToArray(), imageUrl }, true);
                    }
                    finally
                    {
                        mIsViewImage = false;
                    }
                }
            }

            /// <summary>
            /// Maps the page's tab key back to the mediator's index: "1" gives 0 and "2" gives 1.
            /// Other values are ignored.
            /// </summary>
            private void OnChangeTab(JsonData args)
            {
                Debug.Log($"{TAG}OnChangeTab, args={args.ToJson()}");
                if (args.IsString)
                {
                    var name = (string)args;
                    if (name == TabStem)
                    {
                        OnTabChanged?.Invoke(0);
                    }
                    else if (name == TabTips)
                    {
                        OnTabChanged?.Invoke(1);
                    }
                }


            }

            /// <summary>
            /// Expects a JSON string with eventType and eventArgs. Each argument is added to the
            /// common tracking properties with its JSON type kept; arrays and objects are sent as
            /// JSON text.
            /// </summary>
            private void OnTrackEvent(JsonData args)
            {
                Debug.Log("[PopupProgramReading]OnTrackEvent, args=" + args.ToJson());
                if (!args.IsString)
                {
                    return;
                }
                string data = (string)args;
                var value = data;
                // The payload is parsed without a try block; only the string check above guards
                // the input.
                JsonData jsonData = JsonMapper.ToObject(value);

                var eventType = jsonData.ReadString("eventType", "");
                if (string.IsNullOrEmpty(eventType))
                {
                    Debug.Log("[PopupProgramReading]OnTrackEvent with event type invalid");
                    return;
                }
                var eventProps = jsonData["eventArgs"];

                // Common properties come from the learning proxy chain, and the event's own keys
                // overwrite ones of the same name.
                var eventArgs = mCourseProxy?.LearningProxy?.AppProxyHandle?.BuildCommonTrackProperties(true);
                foreach (var key in eventProps.Keys)
                {
                    JsonData eventValue = eventProps[key];
                    if (eventValue.IsArray || eventValue.IsObject)
                    {
                        eventArgs[key] = eventProps[key].ToJson();
                    }
                    else if (eventValue.IsInt)
                    {
                        eventArgs[key] = (int)eventValue;
                    }
                    else if (eventValue.IsString)
                    {
                        eventArgs[key] = (string)eventValue;
                    }
                    else if (eventValue.IsBoolean)
                    {
                        eventArgs[key] = (bool)eventValue;
                    }
                    else if (eventValue.IsDouble)
                    {
                        eventArgs[key] = (double)eventValue;
                    }
                    else if (eventValue.IsLong)
                    {
                        eventArgs[key] = (long)eventValue;
                    }
                }
                SensorsDataAPI.Track(eventType, eventArgs);
            }

            /// <summary>
            /// Tells the page which local server port and platform kind it runs under. Called only
            /// after PageStatus reports loaded.
            /// </summary>
            private void InitializeWeb()
            {
                var webServer = PythonWebServer.Instance;
                CallJsCode(mBrowser, "SetWebPort", webServer.Port.ToString());
                CallJsCode(mBrowser, "SetPlatform", UnityEngine.Application.isMobilePlatform ? "mobile" : "pc");
                var desc = string.Empty;
            }
            /// <summary>
            /// The names must match the functions the injected script calls. HandleJsPostUnityFunc
            /// also dispatches through these names.
            /// </summary>
            private void RegisterJSCallbacks()
            {
                mBrowser.RegisterFunctionEx("U3D_PlayVideo", OnPlayVideo);
                mBrowser.RegisterFunctionEx("U3D_PlayAudio", OnPlayAudio);
                mBrowser.RegisterFunctionEx("U3D_SetImages", OnSetImages);
                mBrowser.RegisterFunctionEx("U3D_PreviewImage", OnPreviewImage);
                mBrowser.RegisterFunctionEx("U3D_ChangeTab", OnChangeTab);
                mBrowser.RegisterFunctionEx("U3D_TrackEvent", OnTrackEvent);
            }

            /// <summary>
            /// Fetches the current timestamp, from a bundled text asset or the server, and
            /// downloads the web zip when the local folder is missing, the local timestamp file is
            /// missing, or the server timestamp is greater than the local one.
            /// </summary>
            async FSTask CheckJsCodeUpdate()
            {
                var webDir = ProgramReadingBrowserConfig.WebType + "/" + ProgramReadingBrowserConfig.WebFolder;
                var timesStr = Path.Combine(UnityEngine.Application.persistentDataPath, webDir);
                var localTimesFilePath = Path.Combine(timesStr, ProgramReadingBrowserConfig.localTimeFileName);

                var timeStr = string.Empty;
                byte[] zip = null;
                // Bundle mode reads the version from a text asset; the other path asks the server,
                // adding a time query so a cached reply is not reused.
                if (AppDefines.IsUseBundleWeb)
                {
                    // 使用bundle整个工程的时候 从这个路径
                    var loader = AssetLoader.StartLoad(ProgramReadingBrowserConfig.CodeBundleVersionpath, null, true, false);
                    object asset = await loader.WaitForCompletion();
                    var textAsset = asset as TextAsset;
                    if (textAsset == null)
                    {
                        Debug.LogError(ProgramReadingBrowserConfig.CodeBundleVersionpath ?? "");
                        return;
                    }
                    timeStr = Encoding.UTF8.GetString(textAsset.bytes);
                }
                else
                {
                    // 使用云资源的时候 把时间戳的路径的地址 请求到的值作为时间戳的值
                    zip = await GetDataFromServer(ProgramReadingBrowserConfig.jsCodeTimestampTxt + "?timestamp=" + Time.realtimeSinceStartup.ToString());
                    // After three failed attempts the check gives up without touching the local
                    // copy.
                    if (zip == null)
                    {
                        return;
                    }
                    timeStr = Encoding.UTF8.GetString(zip);
                }
                // Both timestamps are parsed as long. A parse or IO failure is caught and logged,
                // leaving the local copy as it was.
                try
                {
                    var currServerTimeStampLong = long.Parse(timeStr);
                    Debug.LogFormat("[PopupProgramReading] try to parse the data {0}{1}", timeStr, currServerTimeStampLong);
                    // A missing folder always triggers a download, whatever the timestamps say.
                    if (!Directory.Exists(timesStr))
                    {
                        // 本地没有就下载
                        Debug.Log($"[PopupProgramReading]本地没有任务目标web代码，所以下载");
                        await DownloadJsCode(timeStr);
                        IL2CppUtility.WriteFileToUnity(zip, Path.Combine("BundleResources", ProgramReadingBrowserConfig.CodeBundleVersionpath));
                        Debug.Log($"[PopupProgramReading]下载任务目标web完成");

                    }
                    else
                    {
                        #region 比较Js文件的时间

                        if (!File.Exists(localTimesFilePath))
                        {
                            Debug.Log($"[PopupProgramReading]本地没有任务目标web的时间对比文件，所以下载{timesStr}");

                            // 本地没有就下载
                            await DownloadJsCode(timeStr);
                            IL2CppUtility.WriteFileToUnity(zip, Path.Combine("BundleResources", ProgramReadingBrowserConfig.CodeBundleVersionpath));
                            Debug.Log($"[PopupProgramReading]下载任务目标web完成");
                        }
                        else
                        {
                            var localTimsStr = File.ReadAllText(localTimesFilePath);
                            long localTimeStampLong = long.Parse(localTimsStr);
                            Debug.LogFormat("[PopupProgramReading] try to read local time from the file {0}^{1}", localTimsStr, localTimeStampLong);
                            // Only a strictly newer server timestamp downloads again; an equal one
                            // keeps the local files.
                            if (currServerTimeStampLong > localTimeStampLong)
                            {
                                Debug.Log($"[PopupProgramReading]任务目标：本地的时间对比文件没有服务器新，所以下载");
                                await DownloadJsCode(timeStr);
                                IL2CppUtility.WriteFileToUnity(zip, Path.Combine("BundleResources", ProgramReadingBrowserConfig.CodeBundleVersionpath));
                                Debug.Log($"[PopupProgramReading]任务目标：下载web完成");
                            }
                        }
                        #endregion
                    }
                }
                catch (Exception e)
                {
                    var exception = e;
                    Debug.LogErrorFormat(" 任务目标 CheckJsCodeUpdate exception {0}", exception.ToString());
                }
            }

            /// <summary>
            /// Gets the zip from the bundle or from the server, unzips it into the local web
            /// folder, then writes the timestamp file. The timestamp is written only after a
            /// successful unzip, so a failed unzip is retried on the next check.
            /// </summary>
            async FSTask DownloadJsCode(string timeStr)
            {
                byte[] zip;
                var jsCodeFullPath = Path.Combine(UnityEngine.Application.persistentDataPath, ProgramReadingBrowserConfig.WebType + "/" + ProgramReadingBrowserConfig.WebFolder);
                var localTimesFilePath = Path.Combine(jsCodeFullPath, ProgramReadingBrowserConfig.localTimeFileName);
                // In server mode the downloaded zip is also written into the bundle resources
                // path. Bundle mode reads the same path as a text asset.
                if (AppDefines.IsUseBundleWeb)
                {
                    var loader = AssetLoader.StartLoad(ProgramReadingBrowserConfig.CodeBundlePath, null, true, false);
                    object asset = await loader.WaitForCompletion();
                    var textAsset = asset as TextAsset;
                    if (textAsset == null)
                    {
                        Debug.LogError(ProgramReadingBrowserConfig.CodeBundlePath ?? "");
                        return;
                    }
                    zip = textAsset.bytes;
                }
                else
                {
                    var jsCodeUrl = ProgramReadingBrowserConfig.jsCodeZipUrl + "?time=" + timeStr;
                    zip = await GetDataFromServer(jsCodeUrl);
                    if (zip == null)
                    {
                        Debug.LogError($"[PopupProgramReading]DownloadJsCode failed, error=GetDataFromServer.GetBytesError");
                        return;
                    }
                    IL2CppUtility.WriteFileToUnity(zip, Path.Combine("BundleResources", ProgramReadingBrowserConfig.CodeBundlePath));
                }
                // A failed unzip returns before the timestamp file is written.
                if (!PythonSoftUtil.UnZipProject(zip,jsCodeFullPath, false))
                {
                    Debug.LogError("DownloadJsCode unzip failed");
                    return;
                }
                try
                {
                    File.WriteAllText(localTimesFilePath, timeStr);
                }
                catch (Exception e)
                {
                    var exception = e;
                    Debug.LogErrorFormat(" write text to local file exception {0}", exception.ToString());
                }
            }

            /// <summary>
            /// Tries the download up to three times, waiting one frame after each null result.
            /// Returns null on an empty URL, after three failures, or on an exception.
            /// </summary>
            async FSTask<byte[]> GetDataFromServer(string ur)
            {
                byte[] bytes = null;
                if (string.IsNullOrEmpty(ur))
                {
                    Debug.Log("[PopupProgramReading] GetDataFromServer url is null");
                    return bytes;
                }
                try
                {
                    // With cnt starting at 3, the post-decrement check allows exactly three
                    // attempts.
                    int cnt = 3;
                    while (cnt-- > 0)
                    {
                        bytes = await PythonSoftUtil.DownloadProject(ur);

                        if (bytes != null)
                        {
                            return bytes;
                        }
                        else
                        {
                            await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
                        }
                    }
                    Debug.Log("[PopupProgramReading] GetDataFromServer failed!");
                    bytes =  null;
                }
                catch (Exception e)
                {
                    var exception = e;
                    Debug.LogErrorFormat("GetDataFromServer Exception{0}", exception.Message);
                    bytes = null;
                }
                return bytes;
            }

            /// <summary>
            /// Parses "key=value&amp;key=value" posts from the page into dictParms, then turns the
            /// func entry into the matching U3D callback message. This is the route for calls that
            /// arrive as posts rather than direct JS callbacks.
            /// </summary>
            public void HandleJsPostUnityFunc(string postParms)
            {
                if (string.IsNullOrEmpty(postParms)) return;
                // Entries without '=' are skipped. dictParms is a field, so values from earlier
                // posts stay until overwritten.
                string[] arrParms = postParms.Split('&');
                foreach (string item in arrParms)
                {
                    string[] keyValues = item.Split('=');
                    if (keyValues.Length < 2) continue;

                    string keyStr = "";
                    // A value that itself contains '=' (such as padded Base64) is split into
                    // several parts; they are rejoined with '=' between them, so "a=b=c" stores
                    // "b=c" under "a".
                    if (keyValues.Length > 2)
                    {
                        for (int i = 1; i < keyValues.Length; i++)
                        {
                            keyStr = keyStr + (i > 1 ? "=" : "") + keyValues[i];
                        }

                        dictParms[keyValues[0]] = keyStr;
                    }
                    else
                    {
                        dictParms[keyValues[0]] = keyValues[1];
                    }
                }

                // For "func=window.PlayAudio&param1=u&param2=1", the args carry JSON with url u
                // and status 1 under "arg", and the message is U3D_PlayAudio.
                string func;
                if (dictParms.TryGetValue("func", out func))
                {
                    Dictionary<string, string> args = new Dictionary<string, string>();
                    string notification = "U3D_PlayVideo";
                    switch (func)
                    {
                        case "window.PlayVideo":
                            notification = "U3D_PlayVideo";
                            args.Add("stringArg", dictParms["param1"]);
                            break;
                        case "window.PlayAudio":
                            // Numeric parameters are parsed with int.Parse. PlayAudio, SetImages
                            // and PreviewImage build JSON objects, while the others pass the raw
                            // string as stringArg.
                            JsonData arg = new JsonData();
                            arg["url"] = dictParms["param1"];
                            arg["status"] = int.Parse(dictParms["param2"]);
                            args.Add("arg", arg.ToJson());
                            notification = "U3D_PlayAudio";
                            break;
                        case "window.SetImages":
                            JsonData argImages = new JsonData();
                            argImages["images"] = dictParms["param1"];
                            argImages["type"] = dictParms["param2"];
                            args.Add("arg", argImages.ToJson());
                            args.Add("unescape", "false");
                            notification = "U3D_SetImages";
                            break;
                        case "window.PreviewImage":
                            JsonData argShow = new JsonData();
                            argShow["index"] = int.Parse(dictParms["param1"]);
                            argShow["type"] = dictParms["param2"];
                            args.Add("arg", argShow.ToJson());
                            notification = "U3D_PreviewImage";
                            break;
                        case "window.ChangeTab":
                            notification = "U3D_ChangeTab";
                            args.Add("stringArg", dictParms["param1"]);
                            break;
                        case "window.U3DTrackEvent":
                            notification = "U3D_TrackEvent";
                            args.Add("stringArg", dictParms["param1"]);
                            break;
                        default:
                            break;
                    }
                    // Hands the message to the browser as if the page had called the registered
                    // function.
                    mBrowser.OnMessageReceived.Invoke(notification, args);
                }
            }
            /// <summary>
            /// The window functions the page calls. Each packs its arguments and forwards them to
            /// the U3D function registered in RegisterJSCallbacks; PlayVideo turns an undefined URL
            /// into an empty string and ChangeTab ignores an undefined name.
            /// </summary>
            private string GetScriptContext()
            {
                string script = @"window.PlayVideo = function(url) {
    if (typeof(url) == 'undefined') {
        url = """";
    }
    U3D_PlayVideo(url);
}
window.PlayAudio = function(url, status) {
    var args = {
        url : url,
        status : status
    };
    U3D_PlayAudio(args);
}
window.SetImages = function(images, type) {
    var args = {
        images : images,
        type : type
    };

    U3D_SetImages(args);
}
window.PreviewImage = function(index, type) {
    var args = {
        index : index,
        type : type
    };

    U3D_PreviewImage(args);
}
window.ChangeTab = function(tabName) {
    if (typeof(tabName) == 'undefined') {
        return;
    }

    U3D_ChangeTab(tabName);
}
window.U3DTrackEvent = function(jsonstring) {
    U3D_TrackEvent(jsonstring);
}";
                return script;
            }
            /// <summary>
            /// URL-unescapes the input, pads it with '=' to a multiple of four and decodes it as
            /// UTF-8. Any failure returns the input unchanged, and empty input returns an empty
            /// string.
            /// </summary>
            protected string DecodeBase64(string base64)
            {
                if (string.IsNullOrEmpty(base64))
                {
                    return "";
                }
                string origin = base64;
                try
                {
                    Debug.Log("[PopupProgramReading] UnEscapeURL base64: " + (base64 ?? "null"));
                    base64 = UnityWebRequest.UnEscapeURL(base64);
                    // A length of 6 gives (4 - 2) % 4 = 2 padding characters; a length of 8 gives
                    // 0 because of the outer modulo.
                    int pad = (4 - base64.Length % 4) % 4;
                    base64 = base64.PadRight(base64.Length + pad, '=');
                    Debug.Log("[PopupProgramReading] Decode base64: " + (base64 ?? "null"));
                    byte[] buffer = Convert.FromBase64String(base64);
                    string original = Encoding.UTF8.GetString(buffer);
                    Debug.Log("[PopupProgramReading] Decode original: " + (original ?? "null"));
                    return original;
                }
                catch (Exception)
                {
                    return origin;
                }
            }
        }

        /// <summary>
        /// Finds the left container and its top bar, wires the replay, tab and exit handlers, and
        /// builds the native task target, which exists only in native mode.
        /// </summary>
        private void OnLeftContainerCreate()
        {
            mLeftContainer = Window.contentPane.GetChild("leftContainer").asCom;

            mLeftTopBar = new LeftTopBar(mLeftContainer.GetChild("topBar").asCom);
            mLeftTopBar.btnReplay.onClick.Add(OnReplayButtonClicked);
            mLeftTopBar.tabContentCtrl.onChanged.Add(OnLeftTabContentChanged);
            mLeftTopBar.btnExit.onClick.Add(OnExitButtonClicked);
            // The exit button is offered only on mobile; desktop selects page 0.
            mLeftTopBar.existExitCtrl.selectedIndex = UnityEngine.Application.isMobilePlatform ? 1 : 0;

            OnTaskTargetCreate();
        }
        /// <summary>
        /// Selects the stem layout for the current mode, starts the browser and task target, resets
        /// to the stem tab, shows replay only when a playback URL exists, and refreshes difficulty
        /// and gold.
        /// </summary>
        private void OnLeftContainerRegister()
        {
            mLeftContainer.GetController("stemType").selectedIndex = GlobalDefine.ReplacePBWebview ? 1 : 0;
            OnBrowserContentRegister();

            OnTaskTargetRegister();

            mLeftTopBar.tabContentCtrl.SetSelectedIndex(0);
            mLeftTopBar.tabStemText.SetVar("title", mTemplate.calculusName).FlushVars();

            // Replay is shown only for a non-empty playback video URL, and its show event is
            // tracked once per registration.
            mLeftTopBar.btnReplay.visible = mTemplate.playbackVideo != null && !string.IsNullOrEmpty(mTemplate.playbackVideo.url);
            if (mLeftTopBar.btnReplay.visible)
            {
                mCourseProxy.LearningProxy.TrackCodingMortonReviewButtonShow();
            }

            // Also starts timing and activation for tab 0 on both description hosts.
            ChangeBrowserContent(0);

            this.UpdateDifficulty(mCourseProxy.CurQuestion);
            this.UpdateGold(mCourseProxy.CurQuestion);
        }

        /// <summary>
        /// Used when the next sub-question keeps the left side. It repeats the visual refresh of
        /// OnLeftContainerRegister without rebuilding the browser or task target.
        /// </summary>
        private void RefreshLeftContainerForSubQuestion()
        {
            mLeftContainer.GetController("stemType").selectedIndex = GlobalDefine.ReplacePBWebview ? 1 : 0;
            mLeftTopBar.tabContentCtrl.SetSelectedIndex(0);
            mLeftTopBar.tabStemText.SetVar("title", mTemplate.calculusName).FlushVars();

            mLeftTopBar.btnReplay.visible = mTemplate.playbackVideo != null && !string.IsNullOrEmpty(mTemplate.playbackVideo.url);
            if (mLeftTopBar.btnReplay.visible)
            {
                mCourseProxy.LearningProxy.TrackCodingMortonReviewButtonShow();
            }

            this.UpdateDifficulty(mCourseProxy.CurQuestion);
            this.UpdateGold(mCourseProxy.CurQuestion);
        }

        private void OnLeftContainerRemove()
        {
            OnTaskTargetRemove();
            OnBrowserContentRemove();
        }

        /// <summary>
        /// Browser mode only: installs the automation hook, builds BrowserContent on the "stem"
        /// child, wires its callbacks to this mediator, points the local web server at the web type
        /// folder and loads index.html.
        /// </summary>
        private void OnBrowserContentRegister()
        {
            if (!GlobalDefine.ReplacePBWebview)
            {
                InitAirTestDelegate();
                mBrowserContent = new BrowserContent(mTemplate, mLeftContainer.GetChild("stem").asCom);
                mBrowserContent.OnPageLoaded = HandleWebContentLoaded;
                mBrowserContent.OnTabChanged = HandleWebContentTabChanged;
                mBrowserContent.OnStartMark = HandleStartMark;
                mBrowserContent.OnStopMark = HandleStopMark;
                mBrowserContent.OnEventAudioStopped = HandleEventAudioStopped;

                // The server path is set before GetHttpUrl builds the URL, so the URL points into
                // this page's folder.
                PythonWebServer.ServerPath = ProgramReadingBrowserConfig.WebType;

                string url = PythonWebServer.GetHttpUrl() + ProgramReadingBrowserConfig.WebFolder + "/index.html";
                mBrowserContent?.LoadWebContent(url);
            }
        }

        /// <summary>
        /// Disposes the browser content and closes every browser known to the automation entry
        /// after unhooking its creation event.
        /// </summary>
        private void OnBrowserContentRemove()
        {
            if (!GlobalDefine.ReplacePBWebview)
            {
                mBrowserContent.Dispose();
                mBrowserContent = null;
                AirTestEntry airTestEntry = UnityEngine.Object.FindObjectOfType<AirTestEntry>();
                if (airTestEntry != null)
                {
                    ZenFulcrum.EmbeddedBrowser.Browser.onAnyBrowserCreated -= airTestEntry.OnAnyBrowserCreated;
                    airTestEntry?.CloseBrowsers();
                }
            }
        }

        /// <summary>
        /// Runs once the description is ready on either host. It pushes marks, the description and
        /// prompts, then installs the scene-jump action, which marks the exam finished, reports its
        /// end and jumps with forceEnd set.
        /// </summary>
        private void HandleWebContentLoaded()
        {
            CommitMarkDataToWeb();
            mBrowserContent?.SetDescriptionRichText(mTemplate.descriptionRichText);
            _taskTarget?.SetDescription(mTemplate.descriptionRichText);
            InitTriggeredPrompts();
            // Replaced on every load, so a jump always acts on the current question.
            mCourseProxy.LearningProxy.offlineClassData.JumpToSceneAction = (sid) =>
            {
                mCourseProxy.CurQuestion.examination.IsFinish = true;
                mCourseProxy.Player.ForceReportEndEvent(mCourseProxy.CurQuestion.examination);
                Jump2Scene(sid, true);
            };
            mTemplate?.OnQuestionViewAppear();
        }

        /// <summary>
        /// Handles a tab request from the page or the native task target. Switching to tips is
        /// refused while no prompt exists.
        /// </summary>
        private void HandleWebContentTabChanged(int index)
        {
            if (index == 1 && !mLeftTopBar.tipsButton.button.visible)
            {
                HotLog.Debug($"{TAG}HandleWebContentTabChanged, change to tips failed, no content!");
                return;
            }
            mLeftTopBar.tabContentCtrl.SetSelectedIndex(index);
            // The previous tab's tips time is committed before the new tab's timer starts.
            CommitTipsPageCostSec();
            if (index == 1)
            {
                SetPromptsRead(true);
                RefreshTipsButton();
                HintNewPrompt();
                mBrowserContent?.StopAudio();
                _taskTarget?.StopAudio();
                mEnterTipsPageTime = Time.realtimeSinceStartup;
            }
            else
            {
                HideNewPromt(true);
            }
        }

        /// <summary>
        /// Counts and tracks the replay click, pauses HTML videos, and waits for the video popup to
        /// close before tracking the exit.
        /// </summary>
        private async void OnReplayButtonClicked()
        {
            mCourseProxy.LearningProxy.TrackCodingMortonReviewButtonClick("enter");
            mTemplate.AddPlaybackVideoClickCount();
            if (mTemplate.playbackVideo != null && !string.IsNullOrEmpty(mTemplate.playbackVideo.url))
            {
                HtmlVideo.PauseVideos();
                await Facade.ShowWindowAsync("PopupVideo.Morton", new object[] { mTemplate.playbackVideo.url }, true);
                mCourseProxy.LearningProxy.TrackCodingMortonReviewButtonClick("exit");
            }
        }

        /// <summary>
        /// Handles a tab chosen in the top bar. Tips stops audio, counts a tip click, marks prompts
        /// read and tracks the first triggered prompt; the stem tab counts a stem click and clears
        /// the new-prompt hint.
        /// </summary>
        private void OnLeftTabContentChanged()
        {
            ChangeBrowserContent(mLeftTopBar.tabContentCtrl.selectedIndex);
            if (mLeftTopBar.tabContentCtrl.selectedIndex == 1)
            {
                mBrowserContent?.StopAudio();
                _taskTarget?.StopAudio();
                mTemplate.AddTipClickCount();
                SetPromptsRead(true);
                RefreshTipsButton();
                HintNewPrompt();
                if (mAppProxy.PromptDatas != null && mAppProxy.PromptDatas.promptsTriggered.Count > 0)
                {
                    var prompt = mAppProxy.PromptDatas.GetTriggeredPrompt(0);
                    if (prompt != null)
                    {
                        mCourseProxy.LearningProxy.TrackCodingMortonQuestionTipsCheck(prompt.id);
                    }
                }
            }
            else
            {
                mCourseProxy.LearningProxy.TrackCodingMortonQuestionStemClick();
                mTemplate.AddStemClickCount();
                HideNewPromt(true);
            }
        }

        private void OnExitButtonClicked()
        {
            Facade.SendNotification("EVT_EXIT_CLASSROOM");
        }

        /// <summary>
        /// Changes the tab on the controller and on both description hosts. Entering tips restarts
        /// the tips timer after the earlier time is committed.
        /// </summary>
        private void ChangeBrowserContent(int index)
        {
            CommitTipsPageCostSec();
            if (index == 1)
            {
                mEnterTipsPageTime = Time.realtimeSinceStartup;
            }
            mLeftTopBar.tabContentCtrl.SetSelectedIndex(index);
            mBrowserContent?.ActivateTab(index);
            _taskTarget?.ActivateTab(index);
        }

        /// <summary>
        /// A missing "showGold" controller is tolerated through the null-conditional call.
        /// </summary>
        public void SetGoldVisible(bool visible)
        {
            var showGold = mLeftContainer.GetController("showGold");
            showGold?.SetSelectedPage(visible ? "true" : "false");
        }

        public GComponent GetGoldLabel()
        {
            return mLeftContainer.GetChild("gold").asCom;
        }

        public GComponent GetDifficultyCom()
        {
            return mLeftTopBar.btnStem.GetChild("difficulty").asCom;
        }

        public void SetDifficultyVisible(bool visible)
        {
            var showDifficulty = mLeftTopBar.btnStem.GetController("showDifficulty");
            showDifficulty?.SetSelectedPage(visible ? "true" : "false");
        }

        /// <summary>
        /// Choice questions use the "prChoice" gold label style and all other answer modes use
        /// "prBlank".
        /// </summary>
        public void UpdateGoldLabelType(Question question)
        {
            var isChoice = mTemplate.answerMode == eAnswerMode.CHOICE;
            this.SetGoldLabelType(isChoice ? "prChoice" : "prBlank");
        }

        public int GetWrongTimes()
        {
            return mTemplate?.WrongTimes ?? 0;
        }

        public void FillBehaviourInfo(Question question)
        {
            if (mTemplate != null)
            {
                var behaviorInfo = new BehaviorInfo();
                // A first try means a right answer with no counted error; for example ErrorCount2
                // 0 and IsRight 1 gives 1, anything else gives 0.
                behaviorInfo.isFirstTry = (question.ErrorCount2 < 1 && question.IsRight == 1) ? 1 : 0;
                question.behaviorInfo = behaviorInfo;
            }
        }

        public bool NeedShowGold(Question question)
        {
            var goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;

            return goldProxy.NeedShowGold(question);
        }

        public bool NeedShowDifficulty(Question question)
        {
            return true;
        }

        public double GetGoldTargetCount(Question question)
        {
            var goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;

            return goldProxy.GetGoldTargetCount(question);
        }

        #endregion

        #region 一题多答
        /// <summary>
        /// True when OnRegister received true as its first argument; the question then has several
        /// sub-questions answered in turn.
        /// </summary>
        public bool isOneQMultiAns = false;

        /// <summary>
        /// Code text kept from the previous sub-question. OnSourceCodeRegister shows it at once in
        /// multi-answer mode while the new code downloads.
        /// </summary>
        public string lastCode = string.Empty;

        /// <summary>
        /// 一题多答控制器
        /// </summary>
        /// <returns></returns>
        public OneQMultiAnsController mOneQMultiAnsController;

        /// <summary>
        /// Fade length in seconds. NextQuestion waits 400 ms, the same duration, before tearing
        /// views down.
        /// </summary>
        private float aniTime = 0.4f;


        /// <summary>
        /// 一题多答初始化
        /// </summary>
        /// <param name="args"></param>
        public void OnOneQMultiAnsRegister(object[] args)
        {
            // Without arguments, or with an empty array, the mode is off. The pane alphas are
            // reset to 1 here because a previous sub-question may have faded them out.
            isOneQMultiAns = false;
            if (args != null && args.Length != 0)
            {
                isOneQMultiAns = (bool)args[0];
            }
            if (isOneQMultiAns)
            {
                mOneQMultiAnsController = new OneQMultiAnsController(null);

                TaskTarget.root.alpha = 1;
                mCodeComponent.alpha = 1;
            }
        }

        /// <summary>
        /// 提交一题多答的做题结果，进入下一题
        /// </summary>
        public async void NextQuestion()
        {
            // On the last sub-question the whole level is finished instead of advancing.
            if (mOneQMultiAnsController.isLastQuestion())
            {
                FinishLevel();
            }
            else
            {
                // Fades the side that changes, then waits for the fade before the views are
                // rebuilt, so the rebuild is hidden.
                PlayAnimation();
                await FSTask.Delay(400);

                // Code is saved before OnRightContainerRemove disposes the editor.
                lastCode = mCodeEditor.Text;
                OnFeedbackRemove();
                OnRightContainerRemove();

                // "READ_LEFT_ANSWER" means the left description changes too, so it is torn down
                // and rebuilt; otherwise only its labels are refreshed.
                bool isNeedReload = mOneQMultiAnsController.GetContentChangeAni() == "READ_LEFT_ANSWER";
                if (isNeedReload)
                {
                    OnLeftContainerRemove();
                }

                mOneQMultiAnsController.NextQuestion();

                // The template is fetched again after the controller advances, because the current
                // question has changed.
                mTemplate = mCourseProxy.CurQuestion?.template as ProgramReadingTemplate;
                mClassViewController?.InitPromptTips();

                if (isNeedReload)
                {
                    OnLeftContainerRegister();
                }
                else
                {
                    RefreshLeftContainerForSubQuestion();
                }

                OnRightContainerRegister();

                OnFeedbackRegister();

                InitInteractionMessageHelperCallbacks();

                // Fades both panes back in. SetContentAni skips any pane already at full alpha.
                ResetAni();
            }
        }

        /// <summary>
        /// 一题多答做完提交，进入下一关
        /// </summary>
        public async void FinishLevel()
        {
            // The screenshot check finishes before the level is finished, then the snapshot
            // shutdown hides the window for 200 ms.
            await mCourseProxy.CheckCaptureScreenShot(false);
            mCourseProxy.FinishMultiQLevel(false);
            Shutdown(200);
            await FSTask.Delay(100);
        }

        /// <summary>
        /// 一题多答动画
        /// </summary>
        public void PlayAnimation()
        {
            // Only the side named by the change animation fades out, and the question content runs
            // its own hide animation.
            string ani = mOneQMultiAnsController.GetContentChangeAni();
            if ("READ_LEFT_ANSWER" == ani)
            {
                SetContentAni(TaskTarget.root, 1, 0, aniTime);
            }
            else if ("READ_RIGHT_ANSWER" == ani)
            {
                SetContentAni(mCodeComponent, 1, 0, aniTime);
            }

            if (pBQuestionContent != null)
            {
                pBQuestionContent.HideContentAni();
            }
        }

        /// <summary>
        /// 一题多答动画重置
        /// </summary>
        public void ResetAni()
        {
            SetContentAni(TaskTarget.root, 0, 1, aniTime);
            SetContentAni(mCodeComponent, 0, 1, aniTime);
        }

        /// <summary>
        /// 一题多答动画内部实现
        /// </summary>
        /// <param name="com"></param>
        /// <param name="fromValue"></param>
        /// <param name="toValue"></param>
        /// <param name="duration"></param>
        public void SetContentAni(GComponent com, float fromValue, float toValue, float duration)
        {
            // A null component is ignored, and a component already at the target alpha is left
            // alone so no tween starts.
            if (com == null)
            {
                return;
            }
            if (toValue == com.alpha)
            {
                return;
            }
            // The tween animates a single value and writes its x component into the alpha on each
            // update.
            GTween.To(fromValue, toValue, duration)
            .SetTarget(com)
            .OnUpdate((GTweener value) =>
            {
                com.alpha = value.value.x;
            });
        }

        /// <summary>
        /// 退出的时候还原成正常状态
        /// </summary>
        public void OnOneQMultiAnsRemove()
        {
            // TaskTarget exists only in native mode, so it is checked; the code pane always exists
            // after OnCreate.
            if (TaskTarget != null)
                TaskTarget.root.alpha = 1;
            mCodeComponent.alpha = 1;
        }
        #endregion

        #region 红蓝高亮描述
        /// <summary>
        /// _marks holds the highlights currently shown; _hidingMarks holds those playing their hide
        /// animation until the callback removes them.
        /// </summary>
        private List<PBMark> _marks = new List<PBMark>();
        private List<PBMark> _hidingMarks = new List<PBMark>();

        /// <summary>
        /// Separate pools for box marks and text-label marks, both parented to the content pane's
        /// transform.
        /// </summary>
        private void OnPBMarkCreate()
        {
            _markPool = new GObjectPool(Window.contentPane.displayObject.cachedTransform);
            _markLabelPool = new GObjectPool(Window.contentPane.displayObject.cachedTransform);
        }

        /// <summary>
        /// Subscribes to scroll and touch events, so user interaction can stop auto-scrolling
        /// during narration. The question and task target are optional.
        /// </summary>
        private void OnPBMarkRegister()
        {
            mCodeEditor.Code.scrollPane.onScroll.Add(HandleScrollUserOp);
            if (pBQuestionContent != null)
            {
                pBQuestionContent.Content.scrollPane?.onScroll.Add(HandleQuestionScrollUserOp);
            }
            if (_taskTarget != null)
            {
                _taskTarget.root.scrollPane.onScroll.Add(HandleTaskTargetScrollUserOp);
            }
            Stage.inst.onTouchBegin.Add(HandleButtonUserOp);
        }

        /// <summary>
        /// Unsubscribes in reverse, then hides every mark and empties both pools.
        /// OnRightContainerRemove calls this before the question and code are removed.
        /// </summary>
        private void OnPBMarkRemove()
        {
            if (_taskTarget != null)
            {
                _taskTarget.root.scrollPane.onScroll.Remove(HandleTaskTargetScrollUserOp);
            }
            
            if (pBQuestionContent != null)
            {
                pBQuestionContent.Content.scrollPane?.onScroll.Remove(HandleQuestionScrollUserOp);
            }
            Stage.inst.onTouchBegin.Remove(HandleButtonUserOp);

            mCodeEditor.Code.scrollPane.onScroll.Remove(HandleScrollUserOp);

            ClearPBMarks();
            _markPool.Clear();
            _markLabelPool.Clear();
        }

        private GObjectPool _markPool;
        private GObjectPool _markLabelPool;

        /// <summary>
        /// While true, narration marks may scroll their pane to show the highlight. User scrolling
        /// or touching clears the flag for that pane, and narration starting sets all three again.
        /// </summary>
        private bool _autoScrollCode;
        private bool _autoScrollQuestion;
        private bool _autoScrollTask;
        private void HandlePlayAudio(string audioName)
        {
            if (audioName == "EventAudio")
            {
                _autoScrollCode = true;
                _autoScrollQuestion = true;
                _autoScrollTask = true;
            }
        }

        /// <summary>
        /// Browser mode only: sends the theme and the mark JSON to the page, which highlights by
        /// mark id itself.
        /// </summary>
        void CommitMarkDataToWeb()
        {
            if (GlobalDefine.ReplacePBWebview)
                return;
            mBrowserContent.SetMarkTheme(mTemplate.markConfig.value);
            mBrowserContent.SetMarkData(mTemplate.jsonMarks);
        }

        /// <summary>
        /// Turns code auto-scroll off when the user drags the code pane or either scrollbar grip,
        /// or scrolls the wheel with a positive delta. Scrolls started by ScrollToView leave it on.
        /// </summary>
        private void HandleScrollUserOp(EventContext context)
        {
            if (!(ScrollPane.draggingPane != mCodeEditor.Code.scrollPane &&
                !(mCodeEditor.Code.scrollPane.hzScrollBar != null && mCodeEditor.Code.scrollPane.hzScrollBar.gripDragging) &&
                !(mCodeEditor.Code.scrollPane.vtScrollBar != null && mCodeEditor.Code.scrollPane.vtScrollBar.gripDragging)) ||
                context.inputEvent.mouseWheelDelta > 0)
            {
                _autoScrollCode = false;
            }
        }

        /// <summary>
        /// Only a positive wheel delta stops question auto-scroll; touches are handled in
        /// HandleButtonUserOp.
        /// </summary>
        private void HandleQuestionScrollUserOp(EventContext context)
        {
            if (context.inputEvent.mouseWheelDelta > 0)
            {
                _autoScrollQuestion = false;
            }
        }

        /// <summary>
        /// Same rule as the code pane, checking only the vertical grip of the task target.
        /// </summary>
        private void HandleTaskTargetScrollUserOp(EventContext context)
        {
            if (!(ScrollPane.draggingPane != _taskTarget.root.scrollPane &&
                !(_taskTarget.root.scrollPane.vtScrollBar != null && _taskTarget.root.scrollPane.vtScrollBar.gripDragging)) ||
                 context.inputEvent.mouseWheelDelta > 0)
            {
                _autoScrollTask = false;
            }
        }

        /// <summary>
        /// A touch inside the question area or the task target stops auto-scroll for that pane.
        /// </summary>
        private void HandleButtonUserOp(EventContext context)
        {
            if (Stage.inst.touchTarget != null)
            {
                GObject go = Stage.inst.touchTarget.gOwner;
                if (questionRoot.IsAncestorOf(go))
                {
                    _autoScrollQuestion = false;
                }
                else if (_taskTarget != null && _taskTarget.root.IsAncestorOf(go))
                {
                    _autoScrollTask = false;
                }
            }
        }

        private void HandleEventAudioStopped()
        {
            ClearPBMarks();
        }

        /// <summary>
        /// Resets the blank layout offset, hides every shown and hiding mark at once, empties both
        /// lists, and tells the page to drop its highlights.
        /// </summary>
        private void ClearPBMarks()
        {
            var blankContent = pBQuestionContent as PBQuestionBlankContent;
            if (blankContent != null)
            {
                blankContent.UpdateLayout(Vector2.zero);
            }
            foreach (var mark in _marks)
            {
                mark.HideImmediately();
            }
            _marks.Clear();
            foreach (var mark in _hidingMarks)
            {
                mark.HideImmediately();
            }
            _hidingMarks.Clear();

            mBrowserContent?.StopMarks();
        }

        /// <summary>
        /// Places a label mark over a text area given in the target's parent coordinates. The left
        /// and right flags decide whether the mark's ends are drawn, so a selection spanning lines
        /// looks continuous.
        /// </summary>
        private PBMark AddPBLabelMark(GTextField target, Vector2 xy, Vector2 size, float xGap = -1.0f, float yGap = -1.0f, bool left = true, bool right = true)
        {
            if (target == null)
            {
                return null;
            }
            var mark = PBMark.FromLabelPool(_markLabelPool, Window.contentPane);
            // Blue config gives the blue style; any other config colour gives the green style.
            mark.SetStyle((PBMark.Style)((mTemplate.markConfig.color == MarkConfig.Color.Blue) ? (int)PBMark.Style.Blue : (int)PBMark.Style.Green));
            mark.SetGap(new Vector2(xGap, yGap), left, right);
            mark.MarkText(target, xy, size, left, right);
            mark.Show();
            _marks.Add(mark);

            return mark;
        }

        /// <summary>
        /// Marks a whole object. A component with a "_mark_" child is marked on that child, and
        /// RemovePBMark applies the same redirection so both find one target.
        /// </summary>
        private PBMark AddPBMark(GObject target, float xGap = -1.0f, float yGap = -1.0f)
        {
            if (target == null)
            {
                return null;
            }
            var com = target as GComponent;
            if (com != null)
            {
                target = com.GetChild("_mark_") ?? target;
            }

            var mark = PBMark.FromPool(_markPool, Window.contentPane);
            mark.SetStyle((PBMark.Style)((mTemplate.markConfig.color == MarkConfig.Color.Blue) ? (int)PBMark.Style.Blue : (int)PBMark.Style.Green));
            mark.SetGap(new Vector2(xGap, yGap));
            mark.Mark(target);
            mark.Show();
            _marks.Add(mark);

            return mark;
        }

        /// <summary>
        /// Marks a rectangle inside a parent, optionally anchored to another object. With adjustMin
        /// the rectangle is first grown to the mark's minimum size.
        /// </summary>
        private PBMark AddPBMark(GComponent parent, Vector2 xy, Vector2 size, GObject anchor = null, bool adjustMin = false, float xGap = -1.0f, float yGap = -1.0f)
        {
            if (parent == null)
            {
                return null;
            }

            var mark = PBMark.FromPool(_markPool, Window.contentPane);
            if (adjustMin)
            {
                var rect = mark.AdjustMin(new Rect(xy, size));
                xy = rect.position;
                size = rect.size;
            }
            mark.SetStyle((PBMark.Style)((mTemplate.markConfig.color == MarkConfig.Color.Blue) ? (int)PBMark.Style.Blue : (int)PBMark.Style.Green));
            mark.SetGap(new Vector2(xGap, yGap));
            mark.Mark(parent, xy, size, anchor);
            mark.Show();
            _marks.Add(mark);

            return mark;
        }

        /// <summary>
        /// Starts the hide animation for every mark on the target and drops them from _marks at
        /// once. They stay in _hidingMarks until their animation callback removes them, so
        /// ClearPBMarks can still cut them short.
        /// </summary>
        private void RemovePBMark(GObject target)
        {
            if (target == null)
            {
                return;
            }
            var com = target as GComponent;
            if (com != null)
            {
                target = com.GetChild("_mark_") ?? target;
            }
            foreach (var mark in _marks)
            {
                if (mark.target == target)
                {
                    if (!_hidingMarks.Contains(mark))
                    {
                        _hidingMarks.Add(mark);
                    }
                    mark.Hide((m) =>
                    {
                        _hidingMarks.Remove(m);
                    });
                }
            }
            _marks.RemoveAll((x) =>
            {
                return x.target == target;
            });
        }

        /// <summary>
        /// Handles button highlights. "submit" needs a visible commit button, "playback" a visible
        /// replay button, and "collapse" marks the collapse button.
        /// </summary>
        private void HandleStartMarkButton(TimeRangeMark mark, MarkModule module)
        {
            if (string.IsNullOrEmpty(module.action))
            {
                HotLog.Debug($"{TAG}HandleStartMarkButton, action is null or empty!");
                return;
            }
            switch (module.action)
            {
                case "submit":
                    {
                        if (pBQuestionContent != null && pBQuestionContent.CommitButton != null && pBQuestionContent.CommitButton.visible)
                        {
                            AddPBMark(pBQuestionContent.CommitButton);
                        }
                    }
                    break;
                case "playback":
                    {
                        if (mLeftTopBar.btnReplay.visible)
                        {
                            var anchor = AddPBMark(mLeftTopBar.btnReplay, yGap: 6.0f);
                            // The replay mark is limited to the left container, so its shape stays
                            // inside that panel.
                            anchor?.SetConstraint(mLeftContainer.LocalToGlobal(new Rect(Vector2.zero, mLeftContainer.size)));
                        }
                    }
                    break;
                case "collapse":
                    {
                        AddPBMark(btnCollapse);
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirrors HandleStartMarkButton. Removal needs no visibility check because RemovePBMark
        /// ignores targets without marks.
        /// </summary>
        private void HandleStopMarkButton(TimeRangeMark mark, MarkModule module)
        {
            if (string.IsNullOrEmpty(module.action))
            {
                HotLog.Debug($"{TAG}HandleStopMarkButton, action is null or empty!");
                return;
            }
            switch (module.action)
            {
                case "submit":
                    {
                        if (pBQuestionContent != null && pBQuestionContent.CommitButton != null)
                        {
                            RemovePBMark(pBQuestionContent.CommitButton);
                        }
                    }
                    break;
                case "playback":
                    {
                        RemovePBMark(mLeftTopBar.btnReplay);
                    }
                    break;
                case "collapse":
                    {
                        RemovePBMark(btnCollapse);
                    }
                    break;
            }
        }

        /// <summary>
        /// A module mark highlights the whole question area limited to the right container.
        /// Otherwise blank-filling marks are placed on the single anchor or on each named blank,
        /// and the area is expanded when auto-scroll is on.
        /// </summary>
        private void HandleStartMarkQuestion(TimeRangeMark mark, MarkModule module)
        {
            if (module.markModule)
            {
                var anchor = AddPBMark(questionRoot);
                if (anchor != null)
                {
                    anchor.SetConstraint(mRightContainer.LocalToGlobal(new Rect(Vector2.zero, mRightContainer.size)));
                    if (_autoScrollQuestion)
                    {
                        OnExpandButtonClicked();
                    }
                }
            }
            else
            {
                // Blank marks need blank content, and the mark type must match the answer mode; a
                // mismatch is only logged.
                if (pBQuestionContent is PBQuestionBlankContent blankContent)
                {
                    if (module.type == "singleCompletion")
                    {
                        if (mTemplate.answerMode == eAnswerMode.COMPLETION_ONE)
                        {
                            if (blankContent.blankInputs.Length > 0)
                            {
                                var anchor = AddPBMark(blankContent.Anchor);
                                if (anchor != null && _autoScrollQuestion)
                                {
                                    OnExpandButtonClicked();
                                }
                            }
                        }
                        else
                        {
                            HotLog.Debug($"{TAG}HandleStartMarkQuestion, type mismatch! mark type = {module.type}, answerMode = {mTemplate.answerMode}");
                        }
                    }
                    else if (module.type == "multiCompletion")
                    {
                        if (mTemplate.answerMode == eAnswerMode.COMPLETION)
                        {
                            // The first marked blank and its gap are kept, so the scroll below
                            // targets the first highlight in module order.
                            GObject lastMark = null;
                            Vector2 gap = Vector2.zero;
                            foreach (var item in module.marks)
                            {
                                var input = blankContent.FromUUId(item.content);
                                if (input != null)
                                {
                                    var empty = input.GetChild("empty");
                                    // The blank's "empty" child is converted to global and then
                                    // into CompletionRoot coordinates, where the mark is parented.
                                    var xy = empty.LocalToGlobal(Vector2.zero);
                                    xy = blankContent.CompletionRoot.GlobalToLocal(xy);
                                    var anchor = AddPBMark(blankContent.CompletionRoot, xy, empty.size, input);
                                    if (anchor != null && lastMark == null)
                                    {
                                        gap = anchor.Gap;
                                        lastMark = input;
                                    }
                                }
                            }
                            if (lastMark != null)
                            {
                                if (_autoScrollQuestion)
                                {
                                    blankContent.UpdateLayout(new Vector2(0, gap.y));
                                    OnExpandButtonClicked();
                                    // The scroll rectangle is the first blank grown by the gap on
                                    // every side, so the whole mark, border included, comes into
                                    // view.
                                    var rect = new Rect(lastMark.xy - gap, lastMark.size + gap * 2.0f);
                                    blankContent.Content.scrollPane.ScrollToView(rect, true, false);
                                }
                            }
                        }
                        else
                        {
                            HotLog.Debug($"{TAG}HandleStartMarkQuestion, type mismatch! mark type = {module.type}, answerMode = {mTemplate.answerMode}");
                        }
                    }
                }
                else
                {
                    HotLog.Debug($"{TAG}HandleStartMarkQuestion, no question content!");
                }
            }
        }

        /// <summary>
        /// Removes what the matching start placed: the question area, the single anchor, or every
        /// blank mark under CompletionRoot, after which the blank layout offset eases back to zero
        /// over 0.3 seconds.
        /// </summary>
        void HandleStopMarkQuestion(TimeRangeMark mark, MarkModule module)
        {
            if (module.markModule)
            {
                RemovePBMark(questionRoot);
            }
            else
            {
                if (pBQuestionContent is PBQuestionBlankContent blankContent)
                {
                    if (module.type == "singleCompletion")
                    {
                        RemovePBMark(blankContent.Anchor);
                    }
                    else if (module.type == "multiCompletion")
                    {
                        RemovePBMark(blankContent.CompletionRoot);
                        blankContent.UpdateLayout(Vector2.zero, 0.3f);
                    }
                }
                else
                {
                    HotLog.Debug($"{TAG}HandleStopMarkQuestion, no question content!");
                }
            }
        }

        /// <summary>
        /// Native mode resolves each mark id to text ranges, inline code, formula spans or other
        /// HTML objects in the description and marks them. Auto-scroll then brings the marks into
        /// view. Browser mode lets the page highlight the mark id itself.
        /// </summary>
        private void HandleStartMarkBrowserContent(TimeRangeMark mark, MarkModule module)
        {
            if (GlobalDefine.ReplacePBWebview)
            {
                Debug.Log($"{TAG}HandleStartMarkBrowserContent, mark id=" + mark.id + ", module id=" + module.id);
                var elements = _taskTarget.description.textField.htmlElements;
                var marks = new List<PBMark>();
                foreach (var item in module.marks)
                {
                    foreach (var element in elements)
                    {
                        if (element.type == HtmlElementType.Text)
                        {
                            // Text elements keep the marked ranges in a "markInfos" list. The
                            // ranges matching this id are merged into one span from the lowest
                            // start to the highest end.
                            var markInfos = element.Get("markInfos") as List<HtmlMarkTextInfo>;
                            if(markInfos != null)
                            {
                                int start = -1;
                                int end = -1;
                                foreach (var info in markInfos)
                                {
                                    if (info.markIds.Contains(item.content))
                                    {
                                        // With element charIndex 10, ranges start 2 count 5 and
                                        // start 8 count 3 give 12 to 17 and 18 to 21, merged into
                                        // 12 to 21.
                                        int tempStart = element.charIndex + info.start;
                                        int tempEnd = element.charIndex + info.start + info.count;
                                        start = start == -1 ? tempStart : Mathf.Min(tempStart, start);
                                        end = end == -1 ? tempEnd : Mathf.Max(tempEnd, end);
                                    }
                                }
                                if (-1 != start && -1 != end)
                                {
                                    marks.AddRange(MarkTextField(_taskTarget.description, start, end));
                                }
                            }
                        }
                        else
                        {
                            // Non-text elements carry their mark ids directly; inline code,
                            // formulas and other objects each use a different mark shape.
                            string[] markids = element.GetMarkIds();
                            if (markids.Contains(item.content))
                            {
                                var htmlCode = element.htmlObject as HtmlCode;
                                if (htmlCode != null && !htmlCode.block)
                                {
                                    // The -1 indices make MarkTextField mark the whole inline code
                                    // text.
                                    marks.AddRange(MarkTextField(htmlCode.inline, startCharIndex: -1, endCharIndex: -1));
                                }
                                else
                                {
                                    var htmlSpan = element.htmlObject as HtmlSpan;
                                    // A formula is marked as a label at its own position, with its
                                    // vertical offset. It is treated as a line start or end only
                                    // when its character is first or last on its line.
                                    if (htmlSpan != null && htmlSpan.type == HtmlSpan.Type.Formula)
                                    {
                                        var line = GetLineInfo(_taskTarget.description, element.charIndex);
                                        var pos = element.position + new Vector2(0, htmlSpan.offsetY);
                                        var anchor = AddPBLabelMark(_taskTarget.description, _taskTarget.description.xy + pos, new Vector2(element.htmlObject.width, htmlSpan.height), xGap: 4.0f, yGap: 4.0f, left: IsFirstChar(line, element.charIndex), right: IsLastChar(_taskTarget.description, line, element.charIndex));
                                        if (anchor != null)
                                        {
                                            marks.Add(anchor);
                                        }
                                    }
                                    else
                                    {
                                        var owner = element.htmlObject?.displayObject?.gOwner;
                                        if (owner != null)
                                        {
                                            var anchor = AddPBMark(owner);
                                            if (anchor != null)
                                            {
                                                marks.Add(anchor);
                                                anchor.SetConstraint(mLeftContainer.LocalToGlobal(new Rect(Vector2.zero, mLeftContainer.size)));
                                                anchor.PlayResizeAnimation();
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                // Marks are sorted top to bottom and their rectangles, grown by the vertical gap,
                // are merged in scroll content coordinates. Merging stops before the union would
                // reach the viewport height; the first mark is always included.
                if (marks.Count > 0)
                {
                    float arrowHeight = 0.0f;
                    if (_autoScrollTask)
                    {
                        marks.Sort((PBMark x, PBMark y) =>
                        {
                            Vector2 xpos = x.root.LocalToGlobal(Vector2.zero);
                            Vector2 ypos = y.root.LocalToGlobal(Vector2.zero);
                            return xpos.y.CompareTo(ypos.y);
                        });
                        Rect union = Rect.zero;
                        for (int i = 0; i < marks.Count; i++)
                        {
                            var pbMark = marks[i];
                            Rect rect = pbMark.root.LocalToGlobal(new Rect(0.0f, -pbMark.Gap.y, pbMark.root.width, pbMark.root.height + pbMark.Gap.y * 2.0f));
                            if (i == 0 && pbMark.TopArrow != null)
                            {
                                arrowHeight = pbMark.TopArrow.height;
                            }
                            rect = _taskTarget.root.GlobalToLocal(rect);
                            // Adding posY turns the view-relative rectangle into content
                            // coordinates, which ScrollToView expects.
                            rect.y += _taskTarget.root.scrollPane.posY;
                            Rect rect2 = ToolSet.Union(ref rect, ref union);
                            if (rect2.height < _taskTarget.root.height || i == 0)
                            {
                                union = rect2;
                            }
                            else
                            {
                                break;
                            }
                        }
                        // A single mark taller than the viewport is cut to the viewport height
                        // minus the top arrow, so the scroll does not push the arrow out of view.
                        if (union.height >= _taskTarget.root.height)
                        {
                            union.height = _taskTarget.root.height - arrowHeight;
                        }
                        _taskTarget.root.scrollPane.ScrollToView(union, true, false);
                    }
                }
            }
            else
            {
                Debug.Log($"{TAG}HandleStartMarkBrowserContent, exist browser = {mBrowserContent != null}");

                if (mBrowserContent != null)
                {
                    mBrowserContent.StartMark(mark.id);
                }
            }
            
        }

        /// <summary>
        /// Browser mode stops the mark on the page. Native mode removes marks on the same targets
        /// the start placed them on, where every text element removes the description's label
        /// marks.
        /// </summary>
        void HandleStopMarkBrowserContent(TimeRangeMark mark, MarkModule module)
        {
            if (GlobalDefine.ReplacePBWebview)
            {
                Debug.Log($"{TAG}HandleStopMarkBrowserContent, mark id=" + mark.id + ", module id=" + module.id);
                var elements = _taskTarget.description.textField.htmlElements;
                foreach (var item in module.marks)
                {
                    foreach (var element in elements)
                    {
                        if (element.type == HtmlElementType.Text)
                        {
                            RemovePBMark(_taskTarget.description);
                        }
                        else
                        {
                            string[] markids = element.GetMarkIds();
                            if (markids.Contains(item.content))
                            {
                                var htmlCode = element.htmlObject as HtmlCode;
                                if (htmlCode != null && !htmlCode.block)
                                {
                                    RemovePBMark(htmlCode.inline);
                                }
                                else
                                {
                                    var htmlSpan = element.htmlObject as HtmlSpan;
                                    if (htmlSpan != null && htmlSpan.type == HtmlSpan.Type.Formula)
                                    {
                                        RemovePBMark(_taskTarget.description);
                                    }
                                    else
                                    {
                                        var owner = element.htmlObject?.displayObject?.gOwner;
                                        if (owner != null)
                                        {
                                            RemovePBMark(owner);
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            else
            {
                if (mBrowserContent != null)
                {
                    Debug.Log($"{TAG}HandleStopMarkBrowserContent, exist browser = {mBrowserContent != null}");
                    mBrowserContent.StopMark(mark.id);
                }
            }
        }

        /// <summary>
        /// Turns each code range into editor highlight rectangles and marks them limited to the
        /// code pane. Only the first mark sets the scroll target, so the view scrolls to where the
        /// highlight starts.
        /// </summary>
        void HandleStartMarkSourceCode(TimeRangeMark mark, MarkModule module)
        {
            Rect union = new Rect();
            foreach (var item in module.marks)
            {
                if (item is MarkCodeItem mci)
                {
                    HotLog.Debug($"{TAG}Start mark source code, startRow={mci.startRow}, endRow={mci.endRow}" +
                        $", startCol={mci.startCol}, endCol={mci.endCol}");
                    var highlight = new InGameCodeEditor.HighlightData()
                    {
                        startLine = mci.startRow,
                        endLine = mci.endRow,
                        startColumn = mci.startCol,
                        endColumn = mci.endCol
                    };
                    List<Rect> rects = mCodeEditor.BuildRects(highlight);
                    if (rects.Count > 0)
                    {
                        foreach (var r in rects)
                        {
                            var anchor = AddPBMark(mCodeEditor.highlights.root, r.position, r.size, null, false, 0.0f, yGap: 4.0f);
                            if (anchor != null)
                            {
                                anchor.SetConstraint(mCodeEditor.Code.LocalToGlobal(new Rect(Vector2.zero, mCodeEditor.Code.size)));
                                // A zero-size union means none has been set yet; later rectangles
                                // do not change it.
                                if (union.size.sqrMagnitude <= 0)
                                {
                                    union = new Rect(anchor.root.xy - anchor.Gap + mCodeEditor.highlights.root.xy, r.size + anchor.Gap * 2.0f);
                                    // The scroll rectangle grows toward the side where the mark's
                                    // arrow sits, so the arrow stays visible, and its width is
                                    // capped at the code pane width.
                                    switch (anchor.ArrPos)
                                        {
                                        case PBMark.ArrowPos.Left:
                                            union.x -= anchor.LeftArrow.width;
                                            break;
                                        case PBMark.ArrowPos.Right:
                                            union.width += anchor.RightArrow.width;
                                            break;
                                        case PBMark.ArrowPos.Top:
                                            union.y -= anchor.TopArrow.height;
                                            break;
                                        default:
                                            union.height += anchor.BottomArrow.height;
                                            break;
                                        }
                                    union.width = Mathf.Min(mCodeEditor.Code.width, union.width);
                                }
                            }
                        }
                    }
                }
            }
            // Scrolls only when code auto-scroll is still allowed and a mark was placed.
            if (_autoScrollCode && union.size.sqrMagnitude > 0)
            {
                mCodeEditor.Code.scrollPane.ScrollToView(union, true, false);
            }
        }

        /// <summary>
        /// Every code mark sits under the highlights root, so one removal per code item clears them
        /// all.
        /// </summary>
        void HandleStopMarkSourceCode(TimeRangeMark mark, MarkModule module)
        {
            foreach (var item in module.marks)
            {
                if (item is MarkCodeItem mci)
                {
                    HotLog.Debug($"{TAG}Stop mark source code, startRow={mci.startRow}, endRow={mci.endRow}" +
                        $", startCol={mci.startCol}, endCol={mci.endCol}");
                    RemovePBMark(mCodeEditor.highlights.root);
                }
            }
        }

        /// <summary>
        /// Sends each module of the mark to its handler by type; unknown types are ignored.
        /// HandleStopMark mirrors this for the end marker.
        /// </summary>
        private void HandleStartMark(TimeRangeMark mark)
        {
            foreach (var item in mark.modules)
            {
                switch (item.type)
                {
                    case "code":
                        HandleStartMarkSourceCode(mark, item);
                        break;
                    case "description":
                        HandleStartMarkBrowserContent(mark, item);
                        break;
                    case "singleCompletion":
                    case "multiCompletion":
                        HandleStartMarkQuestion(mark, item);
                        break;
                    case "button":
                        HandleStartMarkButton(mark, item);
                        break;

                }
            }
        }

        void HandleStopMark(TimeRangeMark mark)
        {
            foreach (var item in mark.modules)
            {
                switch (item.type)
                {
                    case "code":
                        HandleStopMarkSourceCode(mark, item);
                        break;
                    case "description":
                        HandleStopMarkBrowserContent(mark, item);
                        break;
                    case "singleCompletion":
                    case "multiCompletion":
                        HandleStopMarkQuestion(mark, item);
                        break;
                    case "button":
                        HandleStopMarkButton(mark, item);
                        break;
                }
            }
        }

        /// <summary>
        /// Places one label mark per line covered by the character range; -1 for either index means
        /// from the start or to the end. Returns an empty list when the text has no lines or no
        /// character positions.
        /// </summary>
        private List<PBMark> MarkTextField(GTextField target, int startCharIndex, int endCharIndex)
        {
            List<PBMark> marks = new List<PBMark>();
            if (target.textField.lines.Count == 0 || target.textField.charPositions == null)
            {
                return marks;
            }
            List<Rect> rects = new List<Rect>();
            int startLine = -1;
            int endLine = -1;
            // Finds the lines holding the start and end characters and stops as soon as both are
            // known.
            for (int i = 0; i < target.textField.lines.Count; i++)
            {
                var line = target.textField.lines[i];
                if (startCharIndex >= line.charIndex && startCharIndex < line.charIndex + line.charCount)
                {
                    startLine = i;
                }
                if (endCharIndex >= line.charIndex && endCharIndex < line.charIndex + line.charCount)
                {
                    endLine = i;
                }
                if (startLine != -1 && endLine != -1)
                {
                    break;
                }
            }
            var letters = target.textField.charPositions;
            // An index not found on any line falls back to the first or last line, so -1 marks the
            // whole text.
            startLine = startLine == -1 ? 0 : startLine;
            endLine = endLine == -1 ? target.textField.lines.Count - 1 : endLine;
            startCharIndex = startCharIndex == -1 ? 0 : startCharIndex;
            endCharIndex = endCharIndex == -1 ? letters.Count - 1 : endCharIndex;
            if (startCharIndex >= 0 && startCharIndex < letters.Count && endCharIndex >= 0 && endCharIndex < letters.Count)
            {
                var startLetter = letters[startCharIndex];
                var endLetter = letters[endCharIndex];
                var lineHeight = target.textField.font.GetLineHeight(target.textField.textFormat.size);
                for (int line = startLine; line <= endLine; line++)
                {
                    rects.Clear();
                    var lineInfo = target.textField.lines[line];
                    // The first line starts at the start character and the last ends at the end
                    // character's offset; lines in between span from 0 to the line width.
                    float startx = (line == startLine) ? startLetter.offsetX : 0.0f;
                    float endx = (line == endLine) ? endLetter.offsetX : lineInfo.width;
                    // The left end is drawn only when the range starts at the line's first
                    // character, and the right end only when it ends at the line's last; middle
                    // lines get both ends.
                    bool first = line == startLine ? startLetter.charIndex == lineInfo.charIndex : true;
                    bool last = line == endLine ? endLetter.charIndex == lineInfo.charIndex + lineInfo.charCount - 1 : true;

                    target.textField.GetLinesShape(line, startx, line, endx, false, rects);
                    Rect rect = rects[0];
                    // Every rectangle takes the font's line height, so marks on one line match
                    // whatever glyph is tallest.
                    rect.height = lineHeight;
                    var mark = AddPBLabelMark(target, target.xy + rect.position, rect.size, xGap: 4.0f, yGap: 4.0f, left: first, right: last);
                    if (mark != null)
                    {
                        marks.Add(mark);
                    }
                }

            }
            return marks;
        }

        /// <summary>
        /// Returns the line containing the character, or null when none does.
        /// </summary>
        FairyGUI.TextField.LineInfo GetLineInfo(GTextField target, int charIndex)
        {
            for (int i = 0; i < target.textField.lines.Count; i++)
            {
                var line = target.textField.lines[i];
                if (charIndex >= line.charIndex && charIndex < line.charIndex + line.charCount)
                {
                    return line;
                }
            }
            return null;
        }

        private bool IsFirstChar(FairyGUI.TextField.LineInfo line, int charIndex)
        {
            return line.charIndex == charIndex;
        }

        /// <summary>
        /// True when the character is the last visible one on its line. A trailing newline is
        /// skipped, so a line at charIndex 20 with 6 characters ending in '\n' has its last visible
        /// character at 24.
        /// </summary>
        private bool IsLastChar(GTextField textField, FairyGUI.TextField.LineInfo line, int charIndex)
        {
            if (charIndex < line.charIndex || charIndex >= line.charIndex + line.charCount)
            {
                return false;
            }
            if (line.charCount == 0)
            {
                return false;
            }
            var lastChar = textField.textField.parsedText[line.charIndex + line.charCount - 1];
            if (lastChar == '\n')
            {
                return charIndex == line.charIndex + line.charCount - 2;
            }
            return charIndex == line.charIndex + line.charCount - 1;
        }
        #endregion

        #region 右侧题目区域
        /// <summary>
        /// Question area state controller: 0 collapsed, 1 expanded, and 2 the hidden state used
        /// while the content is first built.
        /// </summary>
        private Controller questionStateCtrl;
        private GComponent questionRoot;
        private GComponent questionFrame;
        private GComponent contentRoot;
        private GButton btnCollapse;
        private PBQuestionContent pBQuestionContent;
        private BlankBubbleTip _blankBubbleTip;
        private GComponent mRightContainer;
        private RightTopBar mRightTopBar;

        /// <summary>
        /// Wires the expand and collapse buttons and hooks the "max" point of transition t0, so the
        /// code pane keeps its scroll position while the question area resizes, except in state 2.
        /// </summary>
        private void OnQuestionCreate()
        {
            questionRoot = mRightContainer.GetChild("question").asCom;
            questionFrame = questionRoot.GetChild("frame").asCom;
            contentRoot = questionFrame.GetChild("content").asCom;
            questionStateCtrl = questionRoot.GetController("state");

            btnCollapse = questionRoot.GetChild("btnCollapse").asButton;

            questionRoot.GetChild("btnExpand").asCom.GetController("type").selectedIndex = 1;
            questionRoot.GetChild("btnExpand").onClick.Add(OnExpandButtonClicked);

            questionRoot.GetChild("btnCollapse").asCom.GetController("type").selectedIndex = 0;
            questionRoot.GetChild("btnCollapse").onClick.Add(OnCollapseButtonClicked);

            questionRoot.GetTransition("t0").SetHook("max", () =>
            {
                if (!mAdjustScroll && questionStateCtrl.selectedIndex != 2)
                {
                    mAdjustScroll = true;
                }
            });
        }

        /// <summary>
        /// In multi-answer mode this advances to the next sub-question. Otherwise the screenshot
        /// check runs, the snapshot shutdown hides the window, and after 100 ms the question is
        /// finished.
        /// </summary>
        private async void Finish()
        {
            if (isOneQMultiAns)
            {
                NextQuestion();
                return;
            }
            await mCourseProxy.CheckCaptureScreenShot(false);
            Shutdown(200);
            await FSTask.Delay(100);
            mCourseProxy.FinishQuestion(false);
        }

        /// <summary>
        /// Counts the submit, silences narration and videos, then commits the answer to the
        /// template and a clone to the current question's answering event.
        /// </summary>
        private void OnSubmit()
        {
            clickSubmitCount++;
            mBrowserContent?.StopAudio();
            _taskTarget?.StopAudio();
            HtmlVideo.PauseVideos();

            if (pBQuestionContent != null)
            {
                mTemplate.CommitAnswer(pBQuestionContent.BuildEventAnswer(), pBQuestionContent.IsRight);
                mCourseProxy.CurQuestion?.CommitAnswer(mTemplate.Answer.Clone(), EventBuilder.EventType.Answering);
            }
        }

        /// <summary>
        /// Starts hidden in state 2, builds the content for the answer mode, waits one second, then
        /// expands it. Exceptions are logged so registration goes on.
        /// </summary>
        private async void OnQuestionRegister()
        {
            clickSubmitCount = 0;
            try
            {
                questionStateCtrl.selectedIndex = 2;
                questionFrame.onSizeChanged.Add(OnQuestionFrameSizeChanged);

                // Both blank modes use the blank content class; only the choice mode differs.
                switch (mTemplate.answerMode)
                {
                    case eAnswerMode.COMPLETION:
                        pBQuestionContent = new PBQuestionBlankContent(questionFrame, mTemplate);
                        break;
                    case eAnswerMode.CHOICE:
                        pBQuestionContent = new PBQuestionChoiceContent(questionFrame, mTemplate);
                        break;
                    case eAnswerMode.COMPLETION_ONE:
                        pBQuestionContent = new PBQuestionBlankContent(questionFrame, mTemplate);
                        break;
                }
                pBQuestionContent.Render();
                pBQuestionContent.RightCompleted = Finish;
                pBQuestionContent.OnSubmit = OnSubmit;

                await FSTask.Delay(1000);

                questionStateCtrl.selectedIndex = 1;
            }
            catch (Exception e)
            {
                var exception = e;
                Debug.LogError(TAG + exception.ToString());
            }
        }

        /// <summary>
        /// Sets the transition's "max" height to the frame height plus 25, so expanding fits the
        /// content. In the hidden state the root is held at height 0.
        /// </summary>
        void OnQuestionFrameSizeChanged()
        {
            var transition = questionRoot.GetTransition("t0");
            transition.SetValue("max", questionRoot.width, questionFrame.height + 25.0f);
            if (questionStateCtrl.selectedIndex == 2)
                questionRoot.height = 0;
        }

        /// <summary>
        /// Disposes the bubble tip, closes an open DIY keyboard and removes the content. The
        /// content reference is cleared even when removal throws.
        /// </summary>
        private void OnQuestionRemove()
        {
			try
			{
	            _blankBubbleTip?.Dispose();
	            _blankBubbleTip = null;
	            var diyKeyboard = VeryFacade.Instance.RetrieveMediator(PopupDiyKeyboardMediator.NAME) as PopupDiyKeyboardMediator;
	            if (diyKeyboard != null)
	                VeryFacade.Instance.SendNotificationImmediately("EVT_CLOSE_POPUP_DIY_KEY_BOARD");
	            pBQuestionContent?.OnRemove();
			}
			catch (Exception e)
			{
				HotLog.Debug($"{TAG}OnQuestionRemove exception, error={e}");
			}
            pBQuestionContent = null;
        }

        /// <summary>
        /// Setting mAdjustScroll first lets the code pane keep its position during the resize that
        /// follows.
        /// </summary>
        private void OnExpandButtonClicked()
        {
            mAdjustScroll = true;
            questionStateCtrl.selectedIndex = 1;
            mCourseProxy.LearningProxy.TrackCodingMortonQuestionShowButtonClick("open");
        }

        private void OnCollapseButtonClicked()
        {
            mAdjustScroll = true;
            questionStateCtrl.selectedIndex = 0;
            mCourseProxy.LearningProxy.TrackCodingMortonQuestionShowButtonClick("close");
            _blankBubbleTip?.Dispose();
            _blankBubbleTip = null;
        }

        /// <summary>
        /// Converts the title HTML to FairyGUI tags. A bold red run "x" of size 20 becomes
        /// "[b][color=#FF0000][size=20]x[/size][/color][/b]". Returns an empty string on empty
        /// input or any exception.
        /// </summary>
        private string CreateRichText(string html)
        {
            try
            {

                if (string.IsNullOrEmpty(html))
                {
                    return "";
                }
                // Line breaks are turned into newlines before the paragraphs are extracted.
                html = html.Replace("<br>", "\n");
                List<ParagraphInfo> paragraphInfos = ProgramReadingUtil.ExtractParagraphs(html);
                string result = "";
                var index = -1;
                foreach (var paragraphInfo in paragraphInfos)
                {
                    index++;
                    foreach (var data in paragraphInfo.ContentInfos)
                    {
                        if (!string.IsNullOrEmpty(data.Text))
                        {
                            var bold = data.IsBold ? "[b]" : "";
                            var boldEnd = data.IsBold ? "[/b]" : "";
                            var color = "[color=#" + ColorUtility.ToHtmlStringRGB(data.UColor) + "]";
                            var colorEnd = "[/color]";
                            var size = data.FontSize.HasValue ? string.Format("[size={0}]", data.FontSize) : "";
                            var sizeEnd = data.FontSize.HasValue ? "[/size]" : "";
                            result = result + bold + color + size + data.Text + sizeEnd + colorEnd + boldEnd;
                        }
                    }
                    // Paragraphs are joined with newlines without a trailing newline after the
                    // last one.
                    if (index < paragraphInfos.Count - 1) result += "\n";
                }
                return result;
            }
            catch (Exception e)
            {
                Debug.Log("[PopupProgramReading]CreateRichText exception:" + e.ToString());
                return "";
            }
        }

        private void RenderTitle()
        {
            var titleLabel = questionFrame.GetChild("title").asTextField;
            var richText = CreateRichText(mTemplate.GetQuestionTitleHtml());
            titleLabel.text = richText;
        }

        private void UpdateQuestion()
        {
            pBQuestionContent?.OnUpdate();
        }

        /// <summary>
        /// Adds the time spent on tips and resets the timer. It is safe to call when not timing,
        /// because zero skips the add.
        /// </summary>
        private void CommitTipsPageCostSec()
        {
            if (mEnterTipsPageTime > 0.0f)
            {
                mTemplate.AddTipPageCostSec(Time.realtimeSinceStartup - mEnterTipsPageTime);
            }
            mEnterTipsPageTime = 0.0f;
        }

        /// <summary>
        /// Shows a bubble tip over the blank a feedback entry points to. It expands the question
        /// area if needed, waits for the transition, scrolls a multi-blank list so the blank is
        /// visible, and places the tip in root coordinates.
        /// </summary>
        private async void HandleBlankTip(QuestionFeedback fb)
        {
            if (fb == null || !mFeedbackLogic.Contains(fb.id))
                return;

            PBQuestionBlankContent blankContent = pBQuestionContent as PBQuestionBlankContent;
            if (blankContent == null)
            {
                return;
            }

            try
            {
                // The feedback's blank index counts from 1, so 1 selects blankInputs[0]; indices
                // outside the array are ignored.
                int blankIndex = fb.timeRangeBlankIndex - 1;
                if (blankIndex < 0 || blankIndex > blankContent.blankInputs.Length - 1)
                {
                    return;
                }
                // The same feedback already showing is not shown again.
                if (_blankBubbleTip != null && _blankBubbleTip.Visible && _blankBubbleTip.feedbackCfg == fb)
                {
                    return;
                }

                if (questionStateCtrl.selectedIndex == 0)
                {
                    OnExpandButtonClicked();
                }

                // Positions are read only after the expand transition stops, since they move while
                // it plays.
                var expandTransition = questionRoot.GetTransition("t0");
                while (expandTransition.playing)
                {
                    await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
                }

                var blank = blankContent.blankInputs[blankIndex];
                var blankRect = new Rect(blank.x, blank.y, blank.width, blank.height);
                if (mTemplate.answerMode == eAnswerMode.COMPLETION)
                {
                    var scrollPane = blankContent.CompletionRoot.parent.scrollPane;
                    var blankRectInScrollPane = blank.parent.TransformRect(blankRect, scrollPane.owner);
                    // Scrolls by the overflow: a blank at y -30 moves posY up by 30, and one whose
                    // bottom is 40 below the view moves it down by 40.
                    if (blankRectInScrollPane.y < 0)
                    {
                        scrollPane.posY += blankRectInScrollPane.y;

                    }
                    else if (blankRectInScrollPane.y + blankRectInScrollPane.height > scrollPane.viewHeight)
                    {
                        scrollPane.posY += blankRectInScrollPane.y + blankRectInScrollPane.height - scrollPane.viewHeight;
                    }

                    // Removing before adding keeps one scroll handler across repeated tips.
                    scrollPane.onScroll.Remove(BubbleTipOnScroll);
                    scrollPane.onScroll.Add(BubbleTipOnScroll);
                }

                // Waits a frame so the scroll position has been applied before the blank's screen
                // rectangle is measured.
                await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
                var rect = blank.parent.TransformRect(blankRect, GRoot.inst);

                // A single-blank question shows the bubble below the blank and a multi-blank one
                // shows it above.
                var bubblePos = mTemplate.answerMode == eAnswerMode.COMPLETION_ONE ? BlankBubbleTip.BubblePosition.Bottom : BlankBubbleTip.BubblePosition.Top;
                _blankBubbleTip?.Dispose();
                _blankBubbleTip = new BlankBubbleTip(5);
                _blankBubbleTip.feedbackCfg = fb;
                var inputBox = blank.GetChild("title").asTextInput;
                _blankBubbleTip.SetInputBox(inputBox);
                _blankBubbleTip.Show(fb.content, rect, bubblePos);
                // Closing disposes the tip and clears the field, so the next feedback creates a
                // fresh one.
                _blankBubbleTip.OnClickClose += () =>
                {
                    _blankBubbleTip.Dispose();
                    _blankBubbleTip = null;
                };
            }
            catch (Exception e)
            {
                Debug.LogError(MediatorName + " HandleBlankTip error:" + e.ToString());
            }
        }

        /// <summary>
        /// Hides the bubble once its blank has scrolled fully above the view, meaning its y is
        /// below minus its height, and shows it again otherwise.
        /// </summary>
        private void BubbleTipOnScroll()
        {
            if (_blankBubbleTip != null && _blankBubbleTip.inputBox != null && pBQuestionContent is PBQuestionBlankContent blankContent)
            {
                var scrollPane = blankContent.CompletionRoot.parent.scrollPane;
                var blank = _blankBubbleTip.inputBox.parent;
                var blankRect = new Rect(blank.x, blank.y, blank.width, blank.height);
                var blankRectInScrollPane = blank.parent.TransformRect(blankRect, scrollPane.owner);
                if (blankRectInScrollPane.y < -blankRectInScrollPane.height)
                {
                    _blankBubbleTip.Visible = false;
                }
                else
                {
                    _blankBubbleTip.Visible = true;
                }

            }
        }

        #region 题目区域-系统键盘
        /// <summary>
        /// Drops focus from the blank inputs and lets the bubble tip react to the keyboard closing.
        /// </summary>
        private void HandleDiyKeyboardClosed()
        {
            var blankContent = pBQuestionContent as PBQuestionBlankContent;
            if (blankContent != null)
            {
                blankContent.ClearFocus();
            }
            _blankBubbleTip?.HandleDiyKeyboardClosed();
        }

        #endregion
        #endregion

        #region 右侧代码区域

        /// <summary>
        /// Builds the right container: top bar, code list renderer, the keyboard selector view, the
        /// question area, the code pane and the mark pools.
        /// </summary>
        private void OnRightContainerCreate()
        {
            mRightContainer = Window.contentPane.GetChild("rightContainer").asCom;
            mRightTopBar = new RightTopBar(mRightContainer.GetChild("topBar").asCom);
            mRightTopBar.codeList.itemRenderer = OnFillCodeItem;

            mRightTopBar.btnChooseStage.onClick.Add(OnChooseStageButtonClicked);
            mRightTopBar.btnSetting.onClick.Add(OnClickSettings);

            // The keyboard selector view is found here; OnRightContainerRegister detaches it so it
            // can be shown as a popup.
            _keyboardSelectView = Window.contentPane.GetChild("keboardSelect").asCom;

            OnQuestionCreate();
            OnSourceCodeCreate();

            OnPBMarkCreate();

            mRightTopBar.settingCtrl.SetSelectedPage("false");
        }

        /// <summary>
        /// Fills the code tab list with one item, sets up the keyboard selector, then registers
        /// code, question and marks in that order, because mark registration reads the editor and
        /// question content.
        /// </summary>
        private void OnRightContainerRegister()
        {
            mRightTopBar.codeList.numItems = 1;
            mRightTopBar.codeList.selectedIndex = 0;

            _keyboardSelect = new PopupSelectKeyboard(_keyboardSelectView);
            _keyboardSelect.onKeyboardTypeChanged = OnKeyboardTypeChanged;
            // Detached from the window so GRoot.ShowPopup can show it; removal from the stage
            // clears the settings button's selected state.
            _keyboardSelectView.RemoveFromParent();
            _keyboardSelectView.onRemovedFromStage.Add(OnKeyboardPopRemoved);

            OnSourceCodeRegister();
            OnQuestionRegister();
            OnPBMarkRegister();

            var currentUnit = mAppProxy.GetLearningUnit();
            var subjectId = currentUnit != null ? currentUnit.subjectId : 0;
            // The keyboard settings button appears only on mobile, for blank-filling content, and
            // when the current learning unit's subject id equals 21. A missing unit counts as
            // subject 0 and hides it.
            mRightTopBar.btnSetting.visible = UnityEngine.Application.isMobilePlatform && pBQuestionContent is PBQuestionBlankContent && subjectId == 21;
            if (mRightTopBar.btnSetting.visible)
            {
                InitBlankKeyboardType();
            }
        }

        private void OnRightContainerRemove()
        {
            OnPBMarkRemove();

            OnQuestionRemove();
            OnSourceCodeRemove();
        }

        private void OnFillCodeItem(int index, GObject item)
        {
            item.text = "[b]当前挑战.cpp[/b]";
            // With one item, the single code tab is not touchable.
            item.touchable = mRightTopBar.codeList.numItems > 1;
        }

        /// <summary>
        /// Blocked for students in a live course. Otherwise the IM view closes, the node list is
        /// tracked, the course video pauses and a positive chosen scene id is jumped to.
        /// </summary>
        private async void OnChooseStageButtonClicked()
        {
            if (mAppProxy.isInLiveCourse && mAppProxy.isStudent)
            {
                VeryFacade.Instance.ShowHint("直播课中无法选关", false);
                return;
            }

            VeryFacade.Instance.SendNotification("CLOSE_IM_VIEW");

            mCourseProxy.LearningProxy.TrackClassNodeListShowProperties();
            mCourseProxy.LearningProxy.TrackClassNodeListClickEvent();

            mCourseProxy.Player?.SetVideoPaused(true);
            int sceneId = await VeryFacade.Instance.ShowWindowAsync("PopupScratchJumpScene.Main", null, true);
            HotLog.LogTrack(TAG, "ShowSceneMenuAsync click sceneId: " + sceneId);

            if (sceneId > 0)
            {
                Jump2Scene(sceneId);
            }
        }

        /// <summary>
        /// Records the jump and shows the snapshot shutdown, finishes the level or question, shows
        /// eye protection when it is active and the jump is not forced, then jumps after a frame.
        /// </summary>
        private async void Jump2Scene(int sceneId, bool forceEnd = false)
        {
            mCourseProxy.LearningProxy.offlineClassData.OnJump2Scene(sceneId);
            Shutdown(100);
            if (isOneQMultiAns)
            {
                mCourseProxy.FinishMultiQLevel(true);
            }
            else
            {
                mCourseProxy.FinishQuestion(true);
            }
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active && !forceEnd)
            {
                await EyeProtection.Instance.ShowEyeProtectionView(true,true, mCourseProxy.LearningProxy.ActionObject);
            }
            // The frame wait lets the finish and the eye protection view settle before the scene
            // changes.
            await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
            mCourseProxy.JumpScene(sceneId, forceEnd, true);
        }

        
        #region 右侧代码区域-键盘选择
        PopupSelectKeyboard _keyboardSelect;
        eKeyboardType _keyboardType;
        GComponent _keyboardSelectView;

        /// <summary>
        /// 打开设置
        /// </summary>
        private void OnClickSettings()
        {
            _keyboardSelect.SetKeyboard(_keyboardType);
            GRoot.inst.ShowPopup(_keyboardSelectView, mRightTopBar.btnSetting, PopupDirection.Down);
        }

        /// <summary>
        /// 键盘切换弹出层关闭
        /// </summary>
        private void OnKeyboardPopRemoved()
        {
            // Keeps the settings button from staying selected after the popup closes.
            mRightTopBar.btnSetting.selected = false;
        }
        /// <summary>
        /// 初始化键盘类型
        /// </summary>
        private void InitBlankKeyboardType()
        {
            // Only blank-filling content uses a keyboard type. A stored preference wins over the
            // unit's default, and a missing unit falls back to the system keyboard.
            if (pBQuestionContent is PBQuestionBlankContent == false)
            {
                return;
            }
            _keyboardType = eKeyboardType.System;

            UnitItemDetailInfo detailInfo = mAppProxy.GetLearningUnit()?.detailInfo;
            if (detailInfo == null)
            {
                _keyboardType = eKeyboardType.System;
            }
            else 
            {
                // A stored value of 1 selects the DraviLix keyboard and any other value the system
                // one.
                if (mAppProxy.HasKeyboardPlayerPref())
                {
                    var keyboadType = mAppProxy.GetKeyboardPlayerPref(0);
                    _keyboardType = keyboadType == 1 ? eKeyboardType.DraviLix : eKeyboardType.System;
                }
                else
                {
                    _keyboardType = (detailInfo.enableDravilixKeyboard ? eKeyboardType.DraviLix : eKeyboardType.System);
                }
            }

            var blankContent = pBQuestionContent as PBQuestionBlankContent;
            if (blankContent != null)
            {
                blankContent.OnKeyboardTypeChanged(_keyboardType);
            }
        }

        /// <summary>
        /// 键盘切换监听，会缓存用户键盘选择，以及切换到对应的输入键盘
        /// </summary>
        /// <param name="keyboardType"></param>
        private void OnKeyboardTypeChanged(eKeyboardType keyboardType)
        {
            // Stores 0 for the enum value 0 and 1 for any other, then re-reads it through
            // InitBlankKeyboardType so the stored preference decides the type used.
            mAppProxy.SetKeyboardPlayerPref((int)keyboardType == 0 ? 0 : 1);
            InitBlankKeyboardType();
            GRoot.inst.HidePopup(_keyboardSelectView);

            var blankContent = pBQuestionContent as PBQuestionBlankContent;
            if (blankContent != null)
            {
                blankContent.ClearFocus();
            }
        }
        #endregion

        #region 右侧代码区域-代码编辑器
        /// <summary>
        /// The editor is created in OnSourceCodeRegister and disposed in OnSourceCodeRemove, so it
        /// is rebuilt for each sub-question.
        /// </summary>
        InGameCodeEditor.CodeEditorFGUI mCodeEditor;
        Color mOriginSelectionColor;

        /// <summary>
        /// Watches the code pane's size before and after each change, so its scroll can be
        /// corrected when the question area resizes it.
        /// </summary>
        private void OnSourceCodeCreate()
        {
            mCodeComponent = mRightContainer.GetChild("code").asCom;
            mCodeTextComponent = mCodeComponent.GetChild("code").asCom;
            mCodeTextComponent.onSizeChanged.Add(OnCodeSizeChanged);
            mCodeTextComponent.onBeforeSizeChanged.Add(OnBeforeCodeSizeChanged);
        }

        /// <summary>
        /// Sets up a read-only, no-wrap editor with the template's font size and line spacing,
        /// shows the previous code in multi-answer mode and starts downloading the code.
        /// </summary>
        private void OnSourceCodeRegister()
        {
            mAdjustScroll = false;
            // The global input highlight colour is saved and replaced, and OnSourceCodeRemove
            // restores it.
            mOriginSelectionColor = UIConfig.inputHighlightColor;
            UIConfig.inputHighlightColor = new Color32(181, 213, 255, 255);

            mCodeEditor = new InGameCodeEditor.CodeEditorFGUI(mCodeComponent);
            mCodeEditor.SetFont("Menlo-Bold.bcdb3716");
            mCodeEditor.SetLineSpacing(mTemplate.GetLineSpacing());
            mCodeEditor.CodeFontSize = mTemplate.GetFontSize();
            mCodeEditor.Text = isOneQMultiAns ? lastCode : string.Empty;
            mCodeEditor.SetInputEditable(false);
            mCodeEditor.SetNoWrap(true);
            // The top margin is half the line spacing minus 2; a spacing of 10 gives 3.
            mCodeEditor.SetTopMargin(mTemplate.GetLineSpacing() / 2 - 2);
            LoadCpp();
        }

        private void OnSourceCodeRemove()
        {
            UIConfig.inputHighlightColor = mOriginSelectionColor;
            mCodeEditor.Dispose();
        }
        /// <summary>
        /// Downloads the code up to 10 times, waiting a frame after each failure. The template's
        /// highlights are added even when every attempt failed.
        /// </summary>
        private async void LoadCpp()
        {
            if(string.IsNullOrEmpty(mTemplate.projectUrl)) return;
            bool success = false;
            int cnt = 10;
            while (!success && cnt-- > 0)
            {
                try
                {
                    byte[] dataBytes = await WebRequestUtil.DownLoadFile(mTemplate.projectUrl, null, true, "ReadCode");

                    var cpp = Encoding.UTF8.GetString(dataBytes);
                    mCodeEditor.Text = cpp;
                    success = true;
                }
                catch (Exception)
                {
                    success = false;
                    await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
                }
            }

            if (!success)
            {
                HotLog.Debug($"[PopupProgramReading]Failed to download cpp={mTemplate.projectUrl}!");
            }

            for (int i = 0; i < mTemplate.highlights.Length; i++)
            {
                Highlight highlight = mTemplate.highlights[i];
                mCodeEditor.AddHighlight(highlight.startRow, highlight.endRow, highlight.startCol, highlight.endCol);
            }
        }

        private GComponent mCodeComponent;
        private GComponent mCodeTextComponent;
        private Vector2 mLastPercentInfo;
        private bool mAdjustScroll;
        /// <summary>
        /// Stores the height and scroll position just before a resize.
        /// </summary>
        private void OnBeforeCodeSizeChanged()
        {
            mLastPercentInfo = new Vector2(mCodeTextComponent.height, mCodeTextComponent.scrollPane.posY);
        }
        /// <summary>
        /// Keeps the visible content in place when the pane resizes, after an expand or collapse
        /// has set mAdjustScroll. Height 400 to 300 with posY 100 gives changed -100 and posY 200.
        /// </summary>
        private void OnCodeSizeChanged()
        {
            if (!mAdjustScroll)
            {
                return;
            }
            float changed = mCodeTextComponent.height - mLastPercentInfo.x;
            mCodeTextComponent.scrollPane.posY = mLastPercentInfo.y - changed;
        }
        #endregion

        #endregion

        #region 编程阅读浏览器容器

        /// <summary>
        /// The native description host; it exists only when ReplacePBWebview is set, and the
        /// mediator's null-conditional calls rely on that.
        /// </summary>
        private ProgramReadingTaskTarget _taskTarget;
        public ProgramReadingTaskTarget TaskTarget => _taskTarget;

        private GObjectPool _hintPool;
        private PBNewPromptHint _promptHint;
        /// <summary>
        /// Native mode only: creates the hint pool and task target, counts and tracks the audio
        /// button, handles tab requests, and re-highlights new prompt lines when the prompt text
        /// resizes.
        /// </summary>
        private void OnTaskTargetCreate()
        {
            if (!GlobalDefine.ReplacePBWebview)
                return;
            _hintPool = new GObjectPool(Window.contentPane.displayObject.cachedTransform);
            _taskTarget = new ProgramReadingTaskTarget(mLeftContainer.GetChild("fguistem").asCom);
            _taskTarget.AudioButtonClicked = (ret) =>
            {
                if (ret)
                {
                    mTemplate?.AddAnalyzeAudioClickCount();
                }
                mCourseProxy.LearningProxy.TrackCodingMortonVoiceButtonClick(ret ? "start" : "stop");
            };
            // Activates the tab on the task target itself before running the same handling as a
            // browser tab change.
            _taskTarget.OnRequestChangeTab = (idx) => { _taskTarget.ActivateTab(idx); HandleWebContentTabChanged(idx); };
            _taskTarget.prompt.onSizeChanged.Add(() => { HintNewPrompt(); });
        }

        /// <summary>
        /// Native mode only: registers the task target, waits one update so its layout is ready,
        /// runs the content-loaded steps, then attaches start and end markers for every mark to the
        /// narration audio.
        /// </summary>
        private async void OnTaskTargetRegister()
        {
            if (!GlobalDefine.ReplacePBWebview)
                return;
            _taskTarget.OnRegister();

            await UnityAsyncExtensions.AsTask(new WaitForUpdate());
            HandleWebContentLoaded();

            // When narration audio is set up, the voice button show is tracked and markers call
            // the mark handlers directly instead of going through the browser.
            var eventAudio = _taskTarget.SetMarkAudio(mTemplate.markAudio, mTemplate.autoPlay);
            if (eventAudio != null)
            {
                mCourseProxy.LearningProxy.TrackCodingMortonVoiceButtonShow();

                foreach (var mark in mTemplate.marks)
                {
                    eventAudio.AddEventMarker(mark.id, (uint)mark.startTime, () =>
                    {
                        HandleStartMark(mark);
                    });
                    eventAudio.AddEventMarker(mark.id, (uint)mark.endTime, () =>
                    {
                        HandleStopMark(mark);
                    });
                }
            }
        }

        private void OnTaskTargetRemove()
        {
            if (!GlobalDefine.ReplacePBWebview)
                return;
            _hintPool.Clear();
            _taskTarget.OnRemove();
        }

        /// <summary>
        /// Browser mode forwards the stop to the page wrapper, which raises OnEventAudioStopped.
        /// Native mode stops its audio and clears the highlights itself when the narration stops.
        /// </summary>
        private void HandleAudioStopped(string audioName)
        {
            if (!GlobalDefine.ReplacePBWebview)
            {
                mBrowserContent?.HandleAudioStopped(audioName);
            }
            else if (audioName == "EventAudio")
            {
                _taskTarget?.StopAudio();
                HandleEventAudioStopped();
            }
        }

        /// <summary>
        /// Sends feedback to whichever host exists. For new native prompts the count of non-empty
        /// lines before and after is compared; 4 lines before and 7 after gives mNewPromptLines 3.
        /// </summary>
        private void SetFeedbackData(string content, bool isNew = false)
        {
            mBrowserContent?.SetFeedbackData(content);
            {
                if (_taskTarget != null)
                {
                    var oldLines = GetLines(_taskTarget.prompt);
                    _taskTarget?.SetFeedbackData(content);
                    if (isNew)
                    {
                        mNewPromptLines = GetLines(_taskTarget.prompt) - oldLines;
                    }
                }
            }
        }

        /// <summary>
        /// Counts only lines that contain characters, so empty layout lines do not affect the
        /// new-line difference.
        /// </summary>
        private int GetLines(GTextField textField)
        {
            int lines = 0;
            for (int i = 0; i < textField.textField.lines.Count; i++)
            {
                var line = textField.textField.lines[i];
                if (line.charCount > 0)
                {
                    lines++;
                }
            }
            return lines;
        }

        #endregion
    }
}
