/*
 * Drives a class view's IM entry button, its prompt tips and its timed preset voice broadcasts.
 * The constructor calls OnRegister, which fetches the app and course proxies and builds the tips
 * view, the IM entry widget and the preset voice list, then hooks Update into AppModule.onUpdate.
 * HandleNotification reacts by name, mostly by showing or hiding the IM button, and then forwards
 * every notification to the widget, the tips view and the broadcast video. Update polls prompts
 * and preset voices once a second while in the IDE, and teacher online status every two seconds.
 * OnRemove undoes this setup.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CppNew;
using Dravilix.Morton3D.Player.Config;
using Hetu.Block;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using PureMVC.Patterns.Proxy;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix{
    public partial class ClassViewController : MediatorViewController
    {
        /// <summary>
        /// ListNotificationInterests merges this list with the interest lists of IMEntryWidget and
        /// PromptTipsView, so those components receive their notifications through
        /// HandleNotification's forwarding.
        /// </summary>
        protected static readonly string[] notificationInterests = {
            "EVT_IM_POPUPVIEW_CLOSED",
            "EVT_IM_POPUPVIEW_OPEN",
            "EVT_BROADCAST_AUDIO",
            "PROJECT_PROMPT_REQUESTED",
            "EVT_VIDEO_PLAYED",
            "EVT_VIDEO_TIPS_CHANGED",
            "IDE_PROJECT_LOAD_FINISH",
            "EVT_ON_IM_AUDIO_PLAY",

            "EVT_IM_NATIVE_VIEW_MESSAGE_ARRIVED", //IM原生页面消息到达
            "EVT_TIPS_READ_STATUS_MESSAGE", //IM消息已读
            "CLOSE_IM_VIEW", //关闭IM原生页面
            "EVT_NATIVE_VIEW_TRACK_EVENT", //原生神策打点
            "EVT_AUDIO_PLAYED", //当前语音开始播放
            "EVT_IM_SHOW_CHAT_VIEW", //PC端打开IM页面
            "switch_teacher", //更换教师
            "EVENT_IM_HIDE_POPUPVIEW", //隐藏IM
            "EVENT_IM_SHOW_POPUPVIEW", //显示IM
            "EVT_WALKIETALKIE_PLAY",
            "EVT_WALKIETALKIE_STOP",
        };        
        /// <summary>
        /// Virtual so a subclass's log lines from LogInternal and CheckPresetVoice carry its own
        /// name.
        /// </summary>
        protected virtual string TAG { get => nameof(ClassViewController); }

        protected AppProxy _appProxy;
        protected CourseProxy _courseProxy;

        /// <summary>
        /// Read once in OnRegister and may be null; a null unit skips IM setup, preset voices and
        /// the IDE entry in OnAddToStage.
        /// </summary>
        protected UnitItemMoton _learningUnit;
        /// <summary>
        /// Set by InitPromptTips from the current template's CommonConfig and left at 0 for other
        /// templates; it becomes PromptDatas.projectId and tags the prompts built in
        /// HandleCrmPrompt.
        /// </summary>
        protected int _questionId;
        /// <summary>
        /// Stops OnAddToStage from running twice, whether it is called directly or from
        /// onAddedToStage; OnRemove clears it.
        /// </summary>
        private bool isOnStage;

        /// <summary>
        /// Passed as the only argument when OnClickBtnIM opens the IM window.
        /// </summary>
        protected virtual bool isQuestion => false;
        
        /// <summary>
        /// Computed once in InitIMEntry; the visibility handlers below fall back to it whenever
        /// they bring the button back.
        /// </summary>
        protected bool _showIM = false;
        /// <summary>
        /// These three stay null unless InitPresetVoice gets past its early returns, and
        /// CheckPresetVoice does nothing while they are null.
        /// </summary>
        private UserCacheUtil _presetVoicesCache;
        private Dictionary<int, bool> _playedVoicesDic;
        private List<PresetVoiceItem> _presetVoicesCfg;
        /// <summary>
        /// Starting at their thresholds makes both timers fire on the first Update instead of after
        /// a full period: with a 0.016 s frame, 1 becomes 1.016, which passes the &gt; 1 test and
        /// resets to 0.
        /// </summary>
        protected float _oneSecond = 1;
        protected float _twoSeconds = 2;
        /// <summary>
        /// True while the angle fold-out view reaches over the IM button; HandleIMViewClosed keeps
        /// the button hidden while it is set.
        /// </summary>
        protected bool _ideAngleViewVisible = false;
        protected GButton _btnIm;
        public GButton BtnIm
        {
            get { return _btnIm; }
        }

        /// <summary>
        /// Created in InitIMEntry as either the low-age variant or the speaker variant; it stays
        /// null when IM setup is skipped, so every use checks for null.
        /// </summary>
        protected IMEntryWidgetWithSpeaker _imEntryWidget;
        
        public IMEntryWidgetWithSpeaker ImEntryWidget => _imEntryWidget;

        protected PromptTipsView _promptTipsView;
        public PromptTipsView PromptTipsView
        {
            get { return _promptTipsView; }
        }

        /// <summary>
        /// The button's local position captured in OnRegister; Reset, SetWindowType and the mobile
        /// keyboard anchor all treat it as the button's home position.
        /// </summary>
        protected Vector3 _imEntryOriginalPos = Vector3.zero;
        protected float  _imEntryOriginalWidth;
        /// <summary>
        /// Holds either the Python or the C++ IDE mediator, picked in InitPromptTips for code
        /// templates; Update skips prompt checks while its restart box or a tutorial step is
        /// showing.
        /// </summary>
        private ICodeIdeMediator _pythonSoftMediator;

        /// <summary>
        /// OnRegister runs from the constructor, so every field it sets is ready as soon as the
        /// controller exists.
        /// </summary>
        /// <summary>The class view's root component.</summary>
        public GComponent View => ViewComponent;

        public ClassViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
            // OnRegister ignores its arguments, so null is passed.
            OnRegister(null);

            IMHelper.Instance.UseNativeIM = false;
        }

        /// <summary>
        /// Left empty because all setup happens in OnRegister, which the constructor calls.
        /// </summary>
        public override void OnCreate() { }

        /// <summary>
        /// The proxies must be fetched before the three Init calls, because each of them
        /// dereferences _appProxy or _courseProxy. InitIMEntry is not awaited. Its code up to the
        /// first await (GetClassInfo) runs now, and the rest finishes later.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            if (!AppModule.IsInLiveCourse)
            {
                // Live courses keep the view at its own size; every other view fills the screen.
                ViewComponent.MakeFullScreen();
            }

            _btnIm = ViewComponent.GetChild("imEntry").asButton;
            // The view is moved back to zero before the button's position is recorded, so the
            // recorded home is taken from the unshifted layout that SetWindowType later moves away
            // from.
            ViewComponent.position = Vector3.zero;
            _imEntryOriginalPos = _btnIm.position;

            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            _learningUnit = _appProxy.GetLearningUnit();

            InitPromptTips();
            InitIMEntry();
            InitPresetVoice();

            // Either path reaches OnAddToStage exactly once per stage entry because of the
            // isOnStage guard.
            if (!ViewComponent.onStage)
            {
                ViewComponent.onAddedToStage.Add(OnAddToStage);
            }
            else
            {
                OnAddToStage();
            }

            // In a live course the button stays in the layout but is transparent and ignores
            // touches. This runs after InitIMEntry has already set OnClickBtnIM as the click
            // handler, so the Set with an empty lambda replaces that handler.
            if (_appProxy.isInLiveCourse)
            {
                _btnIm.alpha = 0;
                _btnIm.touchable = false;
                _btnIm.onClick.Set(() => {});
            }

            // Unhooked in OnRemove; without that, Update would keep running on a removed
            // controller.
            AppModule.onUpdate += Update;
        }

        protected virtual void OnAddToStage()
        {
            // isOnStage is set even when the unit fails the check below, so the check is not
            // retried on a later stage event.
            if (_learningUnit == null || isOnStage) return;
            isOnStage = true;
            // The online class IDE session is entered only for formal courses with a positive
            // class id, and never in free creation mode.
            if (_learningUnit is {classId: > 0} &&
                SubjectsDefine.IsFormalCourse(_learningUnit.subjectId, _learningUnit.categoryId) &&
                !_appProxy.IsFreeCreation)
            {
                IMHelper.Instance?.OnlineClassInstance?.EnterIDE();
            }
        }
        
        /// <summary>
        /// Alpha and touchability are put back because live courses and EVENT_IM_HIDE_POPUPVIEW
        /// hide them on a button that outlives this controller.
        /// </summary>
        public override void OnRemove()
        {
            // Before OnRemove, a live course or EVENT_IM_HIDE_POPUPVIEW may have left the button
            // transparent and untouchable.
            isOnStage = false;
            if (_btnIm != null)
            {
                _btnIm.alpha = 1;
                _btnIm.touchable = true;
            }
            
            Reset();
            AppModule.onUpdate -= Update;
            IMHelper.Instance?.OnlineClassInstance?.ExitIDE();
            // Removing the handler also covers the case where the view never reached the stage and
            // OnAddToStage is still registered.
            ViewComponent.onAddedToStage.Remove(OnAddToStage);
        }

        /// <summary>
        /// The three lists are concatenated as they are, so a name present in more than one list
        /// appears more than once.
        /// </summary>
        public static string[] ListNotificationInterests()
        {
            List<string> notificationList = new List<string>();
            notificationList.AddRange(notificationInterests);
            notificationList.AddRange(IMEntryWidget.notificationInterests);
            notificationList.AddRange(PromptTipsView.ListNotificationInterests);
            return notificationList.ToArray();
        }

        protected virtual void OnMsgArrived(string msg)
        {
        }

        /// <summary>
        /// Every field is read through null propagation, so a missing unit, class info, learning
        /// proxy or question writes a null value instead of throwing.
        /// </summary>
        private JsonData BuildMicExtraInfo()
        {
            var playEndExtraInfoJsonData = new JsonData();
            playEndExtraInfoJsonData["subjectId"] = _learningUnit?.subjectId;
            playEndExtraInfoJsonData["classId"] = _appProxy._classInfo?.classId;
            playEndExtraInfoJsonData["levelId"] = _learningUnit?.levelId;
            playEndExtraInfoJsonData["templateId"] = _learningUnit?.templateId;
            playEndExtraInfoJsonData["unitId"] = _learningUnit?.unitId;
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            playEndExtraInfoJsonData["chapterId"] = courseProxy?.LearningProxy?.ChapterId;
            playEndExtraInfoJsonData["nodeId"] = courseProxy?.LearningProxy?.CurrentNodeId;
            playEndExtraInfoJsonData["questionId"] = courseProxy?.CurQuestion?.id;
            playEndExtraInfoJsonData["sceneId"] = courseProxy?.LearningProxy?.CurrentSceneId;
            playEndExtraInfoJsonData["levelSequence"] = _learningUnit?.courseLevel;
            return playEndExtraInfoJsonData;
        }

        /// <summary>
        /// Serializes the HTTP request's cached header dictionary into a JSON object string.
        /// </summary>
        private string GetHeaderJson()
        {
            Dictionary<string, string> headerInfo = HttpRequest.Instance.GetCachedHeader();
            return JsonMapper.ToJson(headerInfo);
        }

        /// <summary>
        /// Hook for subclasses. HandleNotification starts it on CMD_IDE_READY without awaiting it.
        /// </summary>
        protected virtual async FSTask OnIDEReady()
        {
        }

        protected virtual void OnIMEntryCreated(IMEntryWidget iMEntryWidget)
        {
        }

        protected virtual void ReadPromptByNativeView(string id)
        {
        }
        
        /// <summary>
        /// msg must be JSON object text. context_class_id is added or overwritten with the class id
        /// that InitIMEntry stored in IMHelper before the event is tracked.
        /// </summary>
        protected virtual void NativeViewTrackEvent(string name, string msg)
        {
            JsonData tmp = JsonMapper.ToObject(msg);
            tmp["context_class_id"] = IMHelper.Instance.ClassId;
            _appProxy.TrackSensorsEvent(name, tmp);
        }
        
        /// <summary>
        /// Empty hook that HandleNotification calls right after HandleAudioPlayed on
        /// EVT_AUDIO_PLAYED.
        /// </summary>
        protected virtual void HandleAudioPlayToInterruptMedia()
        {
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "IDE_PROJECT_LOAD_FINISH":
                    HandleLoadProjectFinish();
                    break;
                case "EVT_IM_POPUPVIEW_CLOSED":
                    HandleIMViewClosed();
                    break;
                case "EVT_IM_POPUPVIEW_OPEN":
                    HandleIMPopupViewOpen();
                    break;
                case "EVT_BROADCAST_AUDIO":
                    HandleBroadcastVoice(notification.Body as string);
                    break;
                case "EVT_WALKIETALKIE_PLAY":
                    HandleWalkieTalkiePlay(notification.Body as string);
                    break;
                case "EVT_WALKIETALKIE_STOP":
                    HandleWalkieTalkieStop();
                    break;
                // DelayHideIMEntry is not awaited, so the button hides about 500 ms after this
                // returns.
                case "EVT_IM_GUIDE_COMPLETE":
                {
                    DelayHideIMEntry();
                    break;
                }
                case "EVT_GENE_GUIDE_FORCE_STOP":
                    // A forced guide stop hides the button only when the running guide is one of
                    // the two IM guide types.
                    if (_appProxy.curGuideType == GeneGuideType.IM || _appProxy.curGuideType == GeneGuideType.LowAgeIM)
                    {
                        SetIMBtnVisible(false, "EVT_GENE_GUIDE_FORCE_STOP");
                        DelayHideIMEntry();
                    }
                    break;
                case "EVT_IM_GUIDE_START":
                    SetIMBtnVisible(true, "EVT_GENE_GUIDE_START");
                    break;
                case "EVT_TRIGGER_IM_ENTRY_VISIBLE":
                    // The body must be a bool; any other type throws InvalidCastException at the
                    // unboxing cast.
                    HandleTriggerIMEntryVisible((bool) notification.Body);
                    break;
                case "IDE_TOP_CONTAINER_STATUS":
                    HandleIDETopContainerStatus((bool) notification.Body);
                    break;
                case "EVT_AUDIO_STOPPED":
                    HandleAudioStopped((string)notification.Body);
                    break;
                case "EVT_AUDIO_PLAYED":
                    HandleAudioPlayed((string)notification.Body);
                    HandleAudioPlayToInterruptMedia();
                    break;
                case "EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE":
                    HandleAngleFoldOutViewVisible(notification.Body);
                    break;
                //工程做完时，弹出Tips
                case "PROJECT_PROMPT_REQUESTED":
                    // A null body is allowed, because HandleCrmPrompt checks the list for null
                    // before using it.
                    HandleCrmPrompt((List<Prompt>)notification.Body);
                    break;
                // 关卡秀全员播放完成
                case "EVT_VIDEO_PLAYED":
                    HandleVideoPlayed();
                    break;
                // 秀全员过滤时，需要更新Tip 列表的展示
                case "EVT_VIDEO_TIPS_CHANGED":
                    _promptTipsView?.UpdateVideoTipsList();
                    break;
                case "EVT_IM_NATIVE_VIEW_MESSAGE_ARRIVED":
                    OnMsgArrived((string)notification.Body);
                    break;
                case "CMD_IDE_READY":
                    OnIDEReady();
                    break;
                case "EVT_TIPS_READ_STATUS_MESSAGE": //IM消息已读
                    ReadPromptByNativeView((string)notification.Body);
                    break;
                case "CLOSE_IM_VIEW": //关闭IM页面
                    NativeViewController.Instance.CloseIMView();
                    break;
                case "EVT_NATIVE_VIEW_TRACK_EVENT": //原生神策打点
                    // The body is expected to be an object array holding the event name at index 0
                    // and the JSON message at index 1.
                    object[] arrParam= (object[])notification.Body;
                    NativeViewTrackEvent(arrParam[0].ToString(),arrParam[1].ToString());
                    break;
                case "EVT_IM_SHOW_CHAT_VIEW": //PC端打开IM页面
                    OnClickBtnIM();
                    break;
                case "switch_teacher": //更换教师
                    RefreshIMAvatar();
                    break;
                case "EVENT_IM_HIDE_POPUPVIEW": //隐藏IM
                    // Hiding works through alpha and touchable rather than visible, so a later
                    // SetIMBtnVisible(true) does not bring the button back until
                    // EVENT_IM_SHOW_POPUPVIEW or OnRemove restores them.
                    if (_btnIm != null)
                    {
                        _btnIm.alpha = 0;
                        _btnIm.touchable = false;
                    }
                    break;
                case "EVENT_IM_SHOW_POPUPVIEW": //显示IM
                    if (_btnIm != null)
                    {
                        // The button is restored only when no share screen popup view is
                        // registered, or when its window is missing or not showing.
                        var popupShareScreenMortonView = VeryFacade.Instance.RetrieveView("PopupShareScreen.Morton");
                        if (popupShareScreenMortonView == null)
                        {
                            _btnIm.alpha = 1;
                            _btnIm.touchable = true;
                        }
                        else
                        {
                            var popupShareScreen = popupShareScreenMortonView.Object as UIPopup;
                            var popupWin = popupShareScreen?.Component as PopupWindow;
                            if (popupWin == null || !popupWin.isShowing)
                            {
                                _btnIm.alpha = 1;
                                _btnIm.touchable = true;
                            }
                        }
                    }
                    break;
            }
            // Forwarding runs after the switch for every notification, whether or not a case above
            // matched.
            _imEntryWidget?.HandleNotification(notification);
            _promptTipsView?.HandleNotification(notification);
            IMHelper.Instance.OnlineClassInstance?.BroadcastVideoInstance?.HandleNotification(notification);
        }

        /// <summary>
        /// Two accumulators run on deltaTime. The first does prompt and preset voice checks once a
        /// second, the second refreshes online status every two seconds, and the widget's OnUpdate
        /// runs every frame.
        /// </summary>
        protected void Update()
        {
            _oneSecond += Time.deltaTime;
            if (_oneSecond > 1)
            {
                _oneSecond = 0;
                if (_appProxy.Status == AppStatus.InIDE)
                {
                    // Prompt checks run when there is no IDE mediator or controller, or when its
                    // restart box is hidden and its tutorialIndex is 0 or less.
                    if (_pythonSoftMediator == null || _pythonSoftMediator.ViewController == null || (!_pythonSoftMediator.ViewController.RestartBoxShow && _pythonSoftMediator.ViewController.tutorialIndex <= 0))
                    {
                        // Story mode of a 3D creation template skips both prompt checks and preset
                        // voices.
                        var morton = _courseProxy.CurQuestion?.template as CreationMortonQuestionTemplate;
                        if (morton == null || !morton.StoryMode)
                        {
                            if (!_courseProxy.lockScreenData.LockScreen)
                            {
                                // A prompt check runs only after the template reports LoadFinish,
                                // checked per template type below.
                                if (_courseProxy.CurQuestion?.template is Scratch2DMortonQuestionTemplate template2D)
                                {
                                    if (template2D.LoadFinish)
                                    {
                                        _promptTipsView?.CheckPrompt();
                                    }
                                }
                                else if (_courseProxy.CurQuestion?.template is CreationMortonQuestionTemplate template3D)
                                {
                                    if (template3D.LoadFinish)
                                    {
                                        _promptTipsView?.CheckPrompt();
                                    }
                                }
                                else if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate codeTemplate)
                                {
                                    //代码类模版走新crm提示逻辑
                                    if (codeTemplate.LoadFinish)
                                    {
                                        // CPPNewQuestionTemplate is the only code template that
                                        // uses CheckCrmPrompt; all other code templates use
                                        // CheckPrompt.
                                        if (codeTemplate is CPPNewQuestionTemplate)
                                        {
                                            _promptTipsView?.CheckCrmPrompt();
                                        }
                                        else
                                        {
                                            _promptTipsView?.CheckPrompt();
                                        }
                                    }
                                }

                                // Preset voices also need InitPresetVoice to have built their
                                // list; otherwise CheckPresetVoice finds null collections and does
                                // nothing.
                                if (_appProxy.PresetVoicesData.Count > 0 && !_appProxy.IsFreeCreation)
                                {
                                    CheckPresetVoice();
                                }
                            }
                        }
                    }
                }
            }
            _twoSeconds += Time.deltaTime;
            if (_twoSeconds > 2)
            {
                _twoSeconds = 0;
                // Here the flag is only ever set to false; nothing in this method sets the teacher
                // back online.
                if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
                {
                    IMHelper.Instance.IsTeacherOnline = false;
                }
                if (!_courseProxy.IsDebug)
                {
                    _imEntryWidget?.SetOnline(IMHelper.Instance.IsTeacherOnline);
                    NativeViewController.Instance.UpdateOnlineStatus(IMHelper.Instance.IsTeacherOnline);
                }
            }
            // In debug courses the widget gets neither status updates nor per-frame updates.
            if (!_courseProxy.IsDebug)
                _imEntryWidget?.OnUpdate();
        }

        /// <summary>
        /// Assumes _btnIm was found in OnRegister. The from text only labels the log line.
        /// </summary>
        protected virtual void SetIMBtnVisible(bool visible, string from = "")
        {
            Debug.Log($"SetIMBtnVisible:{visible} " + from);
            _btnIm.visible = visible;
        }

        public void SetIMBtnPosition(Vector3 pos)
        {
            Debug.Log("SetIMBtnPosition " + $"{pos.x}, {pos.y}");
            _btnIm.position = pos;
        }
        
        /// <summary>
        /// Both callers share the EVT_IM_GUIDE_COMPLETE log label, because it is fixed here.
        /// </summary>
        private async FSTask DelayHideIMEntry()
        {
            await FSTask.Delay(500);
            SetIMBtnVisible(false, "EVT_IM_GUIDE_COMPLETE");
        }
        
        protected virtual async void OnClickBtnIM()
        {
            // Opening IM is refused with a hint while a recording is in progress, and ignored
            // while walkie-talkie audio plays.
            if (_appProxy.IsRQRecording)
            {
                Facade.ShowHint("请先完成录音", false);
                return;
            }
            
            if (WalkieTalkieManager.IsPlaying) return;
            
            // The last argument is 1 for a human teacher and 0 for any other teacher type.
            // IMViewOpen is set before the window await, so HandleWalkieTalkiePlay already sees
            // the view as open while the window loads.
            IMEventTrack.TrackAssistIMContactTeacherClickEvent(_imEntryWidget?.GetEntrySkin(), _appProxy.UnreadMessageCount, IMHelper.Instance.GetTeacherType() == IMTeacherType.HumanTeacher ? 1 : 0);
            IMMainView.IMViewOpen = true;
            await Facade.ShowWindowAsync("PopupIMView.PCIM", new object[] { isQuestion }, false);
        }

        /// <summary>
        /// Runs on switch_teacher. A human teacher gets the class info avatar and nickname. Any
        /// other teacher type gets the default AI avatar, plus a fixed name for subject id 19 or
        /// 21; other ids keep the name already shown.
        /// </summary>
        private void RefreshIMAvatar()
        {
            if (_imEntryWidget != null && _appProxy._classInfo != null)
            {
                if (IMHelper.Instance.GetTeacherType() == IMTeacherType.HumanTeacher)
                {
                    _imEntryWidget.SetTeacherAvatar(_appProxy._classInfo.teacherAvatarUrl);
                    _imEntryWidget.SetTeacherName(_appProxy._classInfo.teacherNickName);
                    _imEntryWidget.SetOnline(IMHelper.Instance.IsTeacherOnline);
                }
                else
                {
                    _imEntryWidget.SetTeacherAvatar(OnlineClassConst.DefaultAIAvatarUrl);
                    if (_appProxy.CourseData.LearningSubjectId == 19)
                    {
                        _imEntryWidget.SetTeacherName("Python小助手");
                    }
                    else if (_appProxy.CourseData.LearningSubjectId == 21)
                    {
                        _imEntryWidget.SetTeacherName("C++小助手");
                    }
                    _imEntryWidget.SetOnline(IMHelper.Instance.IsTeacherOnline);
                }  
            }
        }
        /// <summary>
        /// The button starts hidden. In debug courses, or without a button or unit, everything up
        /// to the mobile block is skipped, so _showIM stays false. Otherwise _showIM needs a
        /// non-audit build, a unit that is not an exam paper and a formal course, and the course
        /// proxy may then override it. The button still stays hidden in live courses.
        /// </summary>
        protected virtual async FSTask InitIMEntry()
        {
            SetIMBtnVisible(false, "InitIMEntry1");
            if (_btnIm != null && _learningUnit != null && !_courseProxy.IsDebug)
            {
                _showIM = !AppModule.IsAudit
                              && _learningUnit.unitType != UnitTypeDefine.ExamPaper
                              && SubjectsDefine.IsFormalCourse(_learningUnit.subjectId, _learningUnit.categoryId);
                if (_courseProxy != null)
                {
                    _showIM = _courseProxy.BuildSceneIMShow(_showIM);
                }
                Debug.LogFormat("btnIm show : {0}, isLive{1}", _showIM, AppModule.IsInLiveCourse);
                bool setbtn = _showIM && !AppModule.IsInLiveCourse;
                SetIMBtnVisible(setbtn, "InitIMEntry2");
                _appProxy.GetHistoryIMMessage(1, 15, "", 0, 0);
                _btnIm.onClick.Set(OnClickBtnIM);

                // The low-age variant is chosen from the learning unit; all other units get the
                // speaker variant.
                if (_learningUnit.IsLowAge())
                {
                    _imEntryWidget = new IMEntryWidget_LowAge(_appProxy, _btnIm);
                }
                else
                {
                    _imEntryWidget = new IMEntryWidgetWithSpeaker(_appProxy, _btnIm);
                }
                OnIMEntryCreated(_imEntryWidget);

                _imEntryOriginalWidth = _btnIm.width;
                _imEntryWidget.IsSpeakerOn = false;

                // Only 2D Scratch templates get a draggable entry, which is kept on the right edge
                // after dragging ends.
                if ((_courseProxy.CurQuestion?.template is Scratch2DMortonQuestionTemplate))
                {
                    _imEntryWidget.Draggable = true;
                    _imEntryWidget.AddOnDragEnd();
                    _imEntryWidget.KeepRight = true;
                }
                
                // Everything after this await runs later, once the class info request completes.
                // The avatar and name are set only when class info comes back non-null.
                ClassInfo classInfo = await _appProxy.GetClassInfo(_learningUnit.classId);
                
                if (classInfo != null)
                {
                    await _appProxy.RefreshIMIdentity(_appProxy.UserId, classInfo.teacherId, _learningUnit.subjectId, _appProxy.IsInLiveReplay ? "start" : "stop");
                    _imEntryWidget.SetTeacherAvatar(classInfo.teacherAvatarUrl);
                    _imEntryWidget.SetTeacherName(classInfo.teacherNickName);
                }

                // Stored for NativeViewTrackEvent, which stamps it onto tracked native view
                // events.
                IMHelper.Instance.ClassId = _learningUnit.classId;
                await _appProxy.GetOnlineStatus(_learningUnit.classId);
                await _appProxy.GetUnreadMsgCount(null, null);
            }

            // Computes the IDE virtual keyboard anchor from the button's top-centre point. The
            // button is moved to its reference position, converted to global coordinates, and put
            // back at curPos, so it does not stay moved.
            if (UnityEngine.Application.isMobilePlatform)
            {
                Vector2 originPoint = new Vector2(_btnIm.initWidth / 2, 0);
                var curPos = _btnIm.position;

                if (_appProxy.IsFreeCreation)
                {
                    // In free creation the reference point is the current position shifted right
                    // by the growth over the initial width. A width of 300 against an initWidth of
                    // 200 shifts it by 100.
                    _btnIm.position = _btnIm.position + new Vector3(_btnIm.width - _btnIm.initWidth, 0);
                }
                else
                {
                    _btnIm.position = _imEntryOriginalPos;
                }
                var globalPos = _btnIm.LocalToGlobal(originPoint);

                _btnIm.position = curPos;
                // FairyGUI global coordinates count y downward from the top, while Unity screen
                // coordinates count upward from the bottom, so y is flipped against Screen.height.
                globalPos.y = Screen.height - globalPos.y;
                Scripts.Application.ScratchIDEProxy.SetIDEKeyboadScreenPosition(globalPos);
                
                //如果在自由创作页面 有个root节点会有一个点击事件 把跑动键盘的点击 全部事件屏蔽掉 加入 iskeyboard参数才会响应这个id按下的事件
                if ((_courseProxy.CurQuestion?.template is Scratch2DMortonQuestionTemplate curTemplate1))
                {
                    Scripts.Application.ScratchIDEProxy.SetIDEKeyboadVisible(!curTemplate1.NoVirtualKeyboard);
                }
            }
        }

        /// <summary>
        /// Returns early with no unit, no preset voice data for the unit, or inside a share node.
        /// Only items for the current chapter are kept. Each item's played flag is read from a
        /// per-user cache keyed by item id and defaults to false. Item ids must be unique within a
        /// chapter, because Dictionary.Add throws on a repeated key.
        /// </summary>
        protected virtual void InitPresetVoice()
        {
            if (_learningUnit == null) return;
            int unitId = _learningUnit.unitId;
            if (!_appProxy.PresetVoicesData.ContainsKey(unitId)) return;
            if (_courseProxy.IsInShareNode())
            {
                return;
            }
            
            _presetVoicesCache = new UserCacheUtil(_appProxy.UserId.ToString(), "presetVoice");
            _playedVoicesDic = new Dictionary<int, bool>();
            _presetVoicesCfg = new List<PresetVoiceItem>();

            var presetVoicesData = _appProxy.PresetVoicesData[unitId];
            var chapterId = _courseProxy.LearningProxy.CurrentCalculusId;
            //过滤出与当前章节ID相同的语音数据
            foreach (PresetVoiceItem item in presetVoicesData)
            {
                if (item.chapterId == chapterId)
                {
                    _presetVoicesCfg.Add(item);
                    //从缓存读取已经播放过的语音
                    bool played = _presetVoicesCache.GetBool(item.id.ToString(), false);
                    _playedVoicesDic.Add(item.id, played);
                }
            }
        }
        
        /// <summary>
        /// Elapsed time in the level is realtimeSinceStartup minus the template's EnterTime, and
        /// EnterTime stays 0 for other templates. With EnterTime 100 and realtime 130, spent is 30,
        /// so an unplayed item with offsetTime 20 is queued if the TimeUtil timestamp is still
        /// before its expireTime. Any exception is logged with TAG and swallowed.
        /// </summary>
        protected void CheckPresetVoice()
        {
            try
            {
                if (_courseProxy.IsInShareNode())
                {
                    return;
                }
                if (_presetVoicesCfg != null && _playedVoicesDic != null)
                {
                    //进入关卡时间
                    float enterTime = 0;
                    if (_courseProxy.CurQuestion?.template is Scratch2DMortonQuestionTemplate)
                    {
                        enterTime = (_courseProxy.CurQuestion.template as Scratch2DMortonQuestionTemplate).EnterTime;
                    }
                    else if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate)
                    {
                        enterTime = (_courseProxy.CurQuestion?.template as CodeQuestionTemplate).EnterTime;
                    }
                    //从关卡内计算已经过去的时间
                    var spent = Time.realtimeSinceStartup - enterTime;
                    long now = TimeUtil.GetTimestampSecond();
                    var learningUnit = _appProxy.GetLearningUnit();

                    foreach (PresetVoiceItem itemCfg in _presetVoicesCfg)
                    {
                        if (!_playedVoicesDic[itemCfg.id] && spent > itemCfg.offsetTime && now < itemCfg.expireTime)
                        {
                            // The item is marked played in memory and in the user cache before it
                            // is queued, so it is not queued again on later ticks or in later
                            // sessions.
                            _playedVoicesDic[itemCfg.id] = true;
                            _presetVoicesCache.SetBool(itemCfg.id.ToString(), true);
                            IMHelper.Instance.OnlineClassInstance.BroadcastVoiceInstance.AddPresetVoice(itemCfg.voice);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat("{0} CheckPresetVoice exception : {1}, {2}", TAG, exception.Message, exception.StackTrace);
            }
        }
        
        /// <summary>
        /// PromptDatas is always replaced, with zero ids when there is no unit, and the tips view
        /// is always created, so later code can rely on _promptTipsView even in share nodes. The
        /// share node return skips only the question-specific setup below.
        /// </summary>
        public virtual void InitPromptTips()
        {
            int classId = 0, templateId = 0, unitId = 0;
            if (_learningUnit != null)
            {
                classId = _learningUnit.classId;
                templateId = _learningUnit.templateId;
                unitId = _learningUnit.unitId;
            }

            _appProxy.PromptDatas = new PromptData(_appProxy.UserId, classId, templateId, unitId);
            GComponent promptGcom = ViewComponent.GetChild("promptTips").asCom;
            _promptTipsView = new PromptTipsView(promptGcom);

            if (_courseProxy.IsInShareNode()) return;

            if (_learningUnit != null && _courseProxy.CurQuestion != null)
            {
                //工程题供crm配置的tips
                if (_courseProxy.CurQuestion.template is CustomQuestionTemplate customTemplate)
                {
                    _questionId = customTemplate.CommonConfig.questionId;
                }
                else if (_courseProxy.CurQuestion.template is CodeQuestionTemplate codeTemplate)
                {
                    _questionId = codeTemplate.CommonConfig.questionId;
                    string setName = string.Empty;
                    // Python templates use the Python IDE mediator; every other code template uses
                    // the C++ one.
                    setName = codeTemplate is PythonQuestionTemplate
                        ? "PopupPythonIDESoftMediator"
                        : "PopupCppCodeIDEMediator";
                    _pythonSoftMediator = VeryFacade.Instance.RetrieveMediator(setName) as ICodeIdeMediator;
                }

                _appProxy.PromptDatas.projectId = _questionId;
                _appProxy.GetProjectPromptConfig(_appProxy.UserId, _learningUnit.classId, _learningUnit.unitId,
                    _questionId);
                // Low-age styling applies only when the unit's detail info asks for it.
                if (_learningUnit.detailInfo != null && _learningUnit.detailInfo.useLowAgeUI)
                {
                    _promptTipsView.SetLowAgeStyle();
                }
            }
        }

        /// <summary>
        /// CRM处理逻辑
        /// </summary>
        /// <param name="crmPrompt"></param>
        protected virtual void HandleCrmPrompt(List<Prompt> crmPrompt)
        {
            // CurQuestion must be non-null here, because its template is read without a null
            // check.
            QuestionFeedback[] feedbacks;
            if (_courseProxy.CurQuestion.template is CustomQuestionTemplate customTemplate)
            {
                feedbacks = customTemplate.CommonConfig.questionFeedbacks;
            }
            else if (_courseProxy.CurQuestion.template is CodeQuestionTemplate codeTemplate)
            {
                feedbacks = codeTemplate.CommonConfig.questionFeedbacks;
            }
            else if (_courseProxy.CurQuestion.template is ProgramReadingTemplate readingTemplate)
            {
                feedbacks = readingTemplate.commonConfig.questionFeedbacks;
            }
            else
            {
                feedbacks = null;
            }
            if (feedbacks != null)
            {
                // Feedbacks with id 0 take their index in the array. promptId starts at -1 and is
                // incremented before the test, so ids [0, 7, 0] become [0, 7, 2]. The change is
                // written into the template's own feedback objects.
                int promptId = -1;

                foreach (var feedback in feedbacks)
                {
                    promptId++;
                    if (feedback.id == 0)
                        feedback.id = promptId; 

                    //由crm 配置的tips
                    Prompt p = Prompt.FromQuestionFeedback(_questionId, feedback);
                    _appProxy.PromptDatas.AddPrompt(p);
                }
            }

            if (crmPrompt != null)
            {
                foreach (Prompt p in crmPrompt)
                {
                    _appProxy.PromptDatas.AddPrompt(p);
                }
            }

            // Init runs only after both the template feedbacks and the CRM prompts have been
            // added. The entry refresh then follows the same low-age rule as InitPromptTips, and
            // EVT_INIT_PROMPT is sent last.
            _appProxy.PromptDatas.Init(true);
            bool isLowAge = _learningUnit != null && _learningUnit.detailInfo != null &&
                            _learningUnit.detailInfo.useLowAgeUI;
            if (isLowAge)
            {
                _promptTipsView?.UpdateLowAgeTipEntry();
            }
            else
            {
                _promptTipsView?.UpdatePromptList();
            }
            Facade.SendNotification("EVT_INIT_PROMPT");
        }
        
        protected virtual void HandleIMViewClosed()
        {
            // After the IM window closes, the button returns only if IM is enabled and the angle
            // fold-out view is not covering it.
            SetIMBtnVisible(!_ideAngleViewVisible && _showIM, "HandleIMViewClosed");
        }

        protected void HandleBroadcastVoice(string url)
        {
            // Without a widget, nothing is played and the broadcast is not tracked.
            if (_imEntryWidget == null) return;
            _imEntryWidget.PlaySpeaker(url);

            IMEventTrack.TrackAssistIMBroadcastPlayEvent(url);
        }

        protected void HandleAudioStopped(string audioName)
        {
            if (_imEntryWidget != null)
            {
                _imEntryWidget.HandleEvtAudioStop(audioName);
            }
        }

        protected void HandleAudioPlayed(string audioName)
        {
            if (_imEntryWidget != null)
            {
                _imEntryWidget.HandleEvtAudioPlay(audioName);
            }
        }

        /// <summary>
        /// The widget view is shown for walkie-talkie audio even when _showIM is false, as long as
        /// the IM window is closed and the widget is primary. HandleWalkieTalkieStop hides it again
        /// in that case.
        /// </summary>
        protected virtual void HandleWalkieTalkiePlay(string url)
        {
            if (_imEntryWidget != null)
            {
                _imEntryWidget.SwitchToWalkieTalkieState();
                if (!IMMainView.IMViewOpen && _imEntryWidget.IsPrimary) _imEntryWidget.View.visible = true;
            }
        }

        protected virtual void HandleIMPopupViewOpen()
        {
            SetIMBtnVisible(false, "EVT_IM_POPUPVIEW_OPEN");
        }

        protected virtual void HandleTriggerIMEntryVisible(bool visible)
        {
            SetIMBtnVisible(visible, "EVT_TRIGGER_IM_ENTRY_VISIBLE");
        }

        protected virtual void HandleIDETopContainerStatus(bool visible)
        {
            // Showing depends on _showIM, while hiding is unconditional.
            if (visible)
            {
                if (_showIM && _btnIm != null)
                {
                    SetIMBtnVisible(true, "IDE_TOP_CONTAINER_STATUS");
                }
            }
            else
            {
                SetIMBtnVisible(false, "IDE_TOP_CONTAINER_STATUS");
            }
        }

        /// <summary>
        /// A non-null body is the fold-out's global position. The button hides when the fold-out
        /// sits more than 20 units right of the button's global origin: a button at x 1000 and a
        /// fold-out at 1030 give a delta of 30, which hides it. A null body means the fold-out
        /// closed, which restores the button when IM is enabled.
        /// </summary>
        protected virtual void HandleAngleFoldOutViewVisible(object body)
        {
            if (body != null)
            {
                Vector2 imBtnPos = _btnIm.LocalToGlobal(Vector2.zero);
                Vector2 foldout_Pos = (Vector2) body;
                float delta_X = foldout_Pos.x - imBtnPos.x;
                if (delta_X > 20f)
                {
                    _ideAngleViewVisible = true;
                    SetIMBtnVisible(false, "EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE");
                }
            }
            else
            {
                if (_showIM)
                    SetIMBtnVisible(true, "EVT_ANGLE_FOLD_OUT_VIEW_VISIBLE");
                _ideAngleViewVisible = false;
            }
        }

        protected virtual void HandleWalkieTalkieStop()
        {
            if (_imEntryWidget != null)
            {
                _imEntryWidget.CompleteWalkieTalkie();
                if (!_showIM)
                {
                    _imEntryWidget.View.visible = false;
                }
            }
        }

        /// <summary>
        /// The short delay lets other handlers of EVT_VIDEO_PLAYED run before the online class
        /// audio player is stopped.
        /// </summary>
        protected async void HandleVideoPlayed()
        {
            // 播放完停掉正在播放语音
            await FSTask.Delay(10);
            IMHelper.Instance.OnlineClassInstance.AudioPlayer.Stop();
        }
        
        protected virtual void HandleLoadProjectFinish()
        {
            if (_showIM)
            {
                SetIMBtnVisible(true, "HandleLoadProjectFinish");
            }
            else
            {
                SetIMBtnVisible(false, "HandleLoadProjectFinish");
            }
        }

        public void TriggerViewVisible(bool visible)
        {
            if (ViewComponent != null)
            {
                ViewComponent.visible = visible;
            }
        }

        /// <summary>
        /// The tips selection is cleared with -1 before the view is removed and dropped. The widget
        /// is disposed and the button goes back to its home position. OnRemove calls this, and
        /// subclasses can extend it.
        /// </summary>
        protected virtual void Reset()
        {
            ViewComponent.position = Vector3.zero;
            _promptTipsView.SetPosition(Vector3.zero);
            _promptTipsView.Select(-1);
            _promptTipsView?.OnRemove();
            _promptTipsView = null;

            _imEntryWidget?.Dispose();
            _imEntryWidget = null;

            if (_btnIm != null)
            {
                _btnIm.position = _imEntryOriginalPos;
            }
        }

        protected void LogInternal(string message)
        {
            Debug.Log(TAG + "-" + message);
        }
        
        /// <summary>
        /// Tips move to (0, 100) for any window type. Type 1 puts the view at x -610 and type 0 at
        /// x -395, both at y 40, while other values leave the view where it is. The button always
        /// moves to 10 units left of its home x and keeps its current y.
        /// </summary>
        public void SetWindowType(int windType)
        {
            _promptTipsView.SetPosition(new Vector3(0, 100, 0));
            switch (windType)
            {
                case 1:
                    float x = -610;
                    ViewComponent.position = new Vector3(x, 40, 0);
                    break;
                case 0:
                    float x2 = -395;
                    ViewComponent.position = new Vector3(x2, 40, 0);
                    break;
                
            }
            SetIMBtnPosition(new Vector3(_imEntryOriginalPos.x - 10, _btnIm.position.y));
        }
    }
}
