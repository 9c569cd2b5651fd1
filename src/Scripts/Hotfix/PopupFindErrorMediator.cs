/*
 * Runs the full-screen popup for a find-the-error question. OnCreate finds the canvas and builds
 * the top bar and question board. OnRegister then fetches the proxies, the class view controller,
 * the current FindErrorTemplate and the info in args[0]. It builds image or code content, the
 * streak badge and the title audio, and starts feedback logic that is driven from
 * AppModule.onUpdate. Each tap result updates the template counters, streak, sound, tracking and
 * the committed answer. Completion waits, runs the gold check, hides the window and finishes the
 * question, and OnRemove unsubscribes and disposes what OnRegister created.
 */
using System;

using System.Collections.Generic;

using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using Dravilix.Morton3D.Runtime;
using FSTask = VeryFS.Utilities.Async.FSTask;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;

using VeryFS.Framework.App;
using VeryFS.Framework;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;



namespace Scripts.Hotfix

{

    [View("PopupFindError.FindError", 0)]

    public class PopupFindErrorMediator : VeryMediator, IQuestionGold, IQuestionBehaviorInfo

    {

        public const string TAG = "[PopupFindError]";

        public new const string Name = "PopupFindError";



        private ClassViewController mClassViewController;

        private AppProxy mAppProxy;

        private CourseProxy mCourseProxy;

        private FindErrorQuestionFeedbackLogic mFeedbackLogic;



        private GComponent topBar;

        private GTextField qTitle;

        private GComponent questionBoard;

        private GComponent _audioButton;

        private Controller _audioSpeakerCtrl;

        private EventAudio _eventAudio;

        private GButton btnExit;

        private Controller existExitCtrl;



        private FindErrorTemplate mTemplate;

        private FindErrorMortonInfo mortonInfo;



        private BaseFindErrorContent baseFindErrorContent;

        private GComponent canvas;

        private GComponent questionContentRoot;



        private FindErrorStreak streak;



        private static readonly string[] notificationInterests = new string[]

        {

            NotificationNames.EVENT_LEAVE_QUESTION,

            NotificationNames.EVENT_MORTONG_SHUT_DOWN,

            NotificationNames.EVT_AUDIO_STOPPED,

            NotificationNames.EVT_SKIP_QUESTION,

        };



        public override string MediatorName => Name;



        private PopupWindow Window => ViewComponent as PopupWindow;



        /// <summary>
        /// Merges this mediator's names with those of ClassViewController and drops duplicates,
        /// keeping the first-seen order.
        /// </summary>
        public override string[] ListNotificationInterests()

        {

            List<string> interests = new List<string>();

            interests.AddRange(notificationInterests);

            interests.AddRange(ClassViewController.ListNotificationInterests());



            var uniqueInterests = new List<string>();

            foreach (var name in interests)

            {

                if (!uniqueInterests.Contains(name))

                {

                    uniqueInterests.Add(name);

                }

            }



            return uniqueInterests.ToArray();

        }

        /// <summary>
        /// The mediator handles its own cases first. Every notification, including those already
        /// handled, is then forwarded to the class view controller.
        /// </summary>
        public override void HandleNotification (INotification notification)

        {

            HotLog.LogTrack("{0}.HandleNotification()", MediatorName);

            switch (notification.Name)

            {

                case NotificationNames.EVT_AUDIO_STOPPED:

                    StopAudio();

                    break;

                case NotificationNames.EVENT_MORTONG_SHUT_DOWN:

                // A shutdown notification and a leave notification both just hide the window.
                case NotificationNames.EVENT_LEAVE_QUESTION:

                    Window.Hide();

                    break;

                case NotificationNames.EVT_SKIP_QUESTION:

                    mCourseProxy.FinishQuestion(false);

                    break;

            }

            mClassViewController?.HandleNotification(notification);

        }

        public override void OnCreate() {

            Window.onShowAnimation = (pop) => { };



            Window.MakeFullScreen();



            Window.bringToFontOnClick = false;

            Window.onShowAnimation = null;



            // questionContentRoot receives the question content, and the streak badge is looked up
            // under contentPane.
            canvas = Window.contentPane.GetChild("canvas").asCom;

            questionContentRoot = canvas.GetChild("content").asCom;



            OnCreateTopBar();

        }

        /// <summary>
        /// The order matters. The proxies must exist before ClassViewController and the
        /// message-helper callbacks are set up, and mTemplate must be set before ShowFindError,
        /// because tap results write to it.
        /// </summary>
        public override void OnRegister(object[] args) {

            HotLog.LogTrack (MediatorName, "OnRegister");



            mAppProxy = (VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy);

            mCourseProxy = VeryFacade.Instance.RetrieveProxy(CourseProxy.NAME) as CourseProxy;



            GComponent classCtrlCom = Window.contentPane.GetChild("classView").asCom;

            mClassViewController = new ClassViewController(classCtrlCom, this);

            // Keeps the button's current x and moves its y to 60% of the root height, for example
            // 648 on a 1080-high root.
            mClassViewController.SetIMBtnPosition(new Vector3(mClassViewController.BtnIm.position.x, (float)GRoot.inst.height * 0.6f, 0f));

            

            // Unsubscribed in OnRemove. It drives mFeedbackLogic.Update every frame.
            AppModule.onUpdate += OnUpdate;

            InitInteractionMessageHelperCallbacks();



            mTemplate = mCourseProxy.CurQuestion.template as FindErrorTemplate;

            mTemplate.OnQuestionViewAppear();



            // args[0] must be a FindErrorMortonInfo; any other type makes the cast throw
            // InvalidCastException.
            mortonInfo = (FindErrorMortonInfo)args[0];

            ShowFindError();



            // Stamps EnterTime on the template and creates the feedback logic. mTemplate is
            // reassigned to the same template here.
            OnFeedbackRegister(mTemplate);



            this.UpdateDifficulty(mCourseProxy.CurQuestion);

            this.UpdateGold(mCourseProxy.CurQuestion);

        }



        /// <summary>
        /// The lambdas capture the template, so the helper reads live values each time it calls
        /// them. When the current question is not a FindErrorTemplate, the helper's callbacks are
        /// left as they were.
        /// </summary>
        protected void InitInteractionMessageHelperCallbacks()

        {

            var question = mCourseProxy.CurQuestion?.template as FindErrorTemplate;



            if (question != null)

            {

                InteractionMessageHelper.Instance.StayTimeFunc = () =>

                {

                    // EnterTime is set later in OnFeedbackRegister, but it is read only when the
                    // lambda runs. For example, entering at 12.0 s and calling at 47.5 s gives
                    // 35.5.
                    return Time.realtimeSinceStartup - question.EnterTime;

                };

                InteractionMessageHelper.Instance.FindErrorCountFunc = () =>

                {

                    return question.FindNumber;

                };

            }

        }



        public override void OnRemove()

        {

            HotLog.LogTrack(MediatorName, "OnRemove");

            base.OnRemove();



            // StopAudio also turns the speaker page off and stops any feedback audio.
            StopAudio();



            AppModule.onUpdate -= OnUpdate;

            OnFeedbackRemove();



            // Disposed once and cleared, so a second OnRemove skips it.
            if (baseFindErrorContent != null)

            {

                baseFindErrorContent.Dispose();

                baseFindErrorContent = null;

            }



            streak?.Dispose();

        }



        private void OnFeedbackRegister(FindErrorTemplate template)

        {

            mTemplate = template;

            mTemplate.EnterTime = Time.realtimeSinceStartup;

            // The feedback logic calls back into OnFeedbackStart and OnFeedbackCompleted. It
            // advances only through OnUpdate.
            mFeedbackLogic = new FindErrorQuestionFeedbackLogic(mTemplate, mTemplate.commonConfig, OnFeedbackCompleted, OnFeedbackStart);

        }



        protected void OnPromptTriggered(Prompt config)

        {



        }



        private void OnFeedbackStart(bool isisHighLightAnswerHght)

        {

            // When the flag is true, the guide hand is placed over the first hot area still in the
            // None state.
            if (isisHighLightAnswerHght)

            {

                baseFindErrorContent._questionFindError.ShowGuideHand();

            }

        }



        private void OnFeedbackRemove()

        {

            mFeedbackLogic?.Dispose();

        }



        private void OnUpdate()

        {

            mFeedbackLogic?.Update();

        }



        private void OnFeedbackCompleted(bool isRight)

        {

        }



        public void FillBehaviourInfo(Question question)

        {

            var behaviorInfo = new BehaviorInfo();

            // Scores 1 only when IsRight is 1 and ErrorCount2 is 0. For example, IsRight 1 with
            // ErrorCount2 2 gives 0.
            behaviorInfo.isAllCorrect = (question.IsRight == 1 && question.ErrorCount2 == 0) ? 1 : 0;

            question.behaviorInfo = behaviorInfo;

        }



        public GComponent GetDifficultyCom()

        {

            // Returns null while the top bar has not been created.
            return topBar?.GetChild("difficulty").asCom;

        }



        public GComponent GetGoldLabel()

        {

            return topBar?.GetChild("gold").asCom;

        }



        /// <summary>How many wrong answers the current find-the-error question has had.</summary>
        public int GetWrongTimes()
        {
            return mTemplate != null ? mTemplate.WrongTimes : 0;
        }

        public double GetGoldTargetCount(Question question)

        {

            GoldProxy goldProxy = Facade.RetrieveProxy(GoldProxy.NAME) as GoldProxy;

            return goldProxy.GetGoldTargetCount(question);

        }



        public bool NeedShowGold(Question question)

        {

            GoldProxy goldProxy = Facade.RetrieveProxy(GoldProxy.NAME) as GoldProxy;

            return goldProxy.NeedShowGold(question);

        }

        public bool NeedShowDifficulty(Question question)

        {

            // Difficulty is shown for every question in this popup.
            return true;

        }



        public void SetDifficultyVisible(bool visible)

        {

            // The controller pages are named "true" and "false".
            topBar.GetController("showDifficulty").SetSelectedPage(visible ? "true" : "false");

        }



        public void SetGoldVisible(bool visible)

        {

            Controller ctrl = topBar.GetController("showGold");

            // A missing showGold controller is skipped here, whereas SetDifficultyVisible requires
            // its controller.
            ctrl?.SetSelectedPage(visible ? "true" : "false");

        }



        public void UpdateGoldLabelType(Question question)

        {

            var gold = GetGoldLabel();

            if (gold != null)

            {

                gold.GetController("type")?.SetSelectedPage("findError");

            }

        }



        private void OnCreateTopBar()

        {

            topBar = Window.contentPane.GetChild("topbar").asCom;



            var btnChoose = topBar.GetChild("btnChooseStage").asButton;

            btnChoose.onClick.Add(OnChooseStageButtonClicked);



            questionBoard = Window.contentPane.GetChild("questionBoard").asCom;

            questionBoard.GetController("isQuickQA").selectedIndex = 0;

            qTitle = questionBoard.GetChild("qTitle").asTextField;



            btnExit = topBar.GetChild("btnExit").asButton;

            btnExit.onClick.Add(OnExitButtonClicked);



            existExitCtrl = topBar.GetController("existExit");

            // Page 0 on mobile platforms and page 1 elsewhere.
            existExitCtrl.selectedIndex = UnityEngine.Application.isMobilePlatform ? 0 : 1;



            _audioButton = questionBoard.GetChild("btnVoice").asButton;

            _audioSpeakerCtrl = _audioButton.GetController("speaker");

            _audioButton.onClick.Add(OnAudioButtonClicked);



            // OnCreate runs OnCreateTopBar and can do so before OnRegister has fetched mAppProxy,
            // so the proxy is fetched here if needed.
            if (mAppProxy == null)

            {

                mAppProxy = (VeryFacade.Instance.RetrieveProxy(AppProxy.NAME) as AppProxy);

            }



            // Stage selection is hidden during a live course.
            btnChoose.visible = !mAppProxy.isInLiveCourse;

        }



        private void OnExitButtonClicked()

        {

            VeryFacade.Instance.SendNotification(NotificationNames.EVT_EXIT_CLASSROOM);

        }



        /// <summary>
        /// Disposes any previous audio before building the new one. The voice button stays visible
        /// only when audio exists.
        /// </summary>
        private async FSTask CreateVoice(IOnlineRes audio, bool autoPlay)

        {

            if (_eventAudio != null)

            {

                _eventAudio.Dispose();

                _eventAudio = null;

            }



            if(audio != null)

            {

                _eventAudio = new EventAudio(audio);



                if (autoPlay)

                {

                    PlayAudio();

                }



                // Tracks the voice button being shown only when audio was created.
                mCourseProxy.LearningProxy.TrackCodingMortonVoiceButtonShow();

            }



            _audioButton.visible = _eventAudio != null;

        }



        public void RenderTitle()

        {

            qTitle.text = mortonInfo.stemContent;

            CreateVoice(mortonInfo.markAudio, mortonInfo.autoPlay);

        }



        private void OnAudioButtonClicked()

        {

            var courseProxy = VeryFacade.Instance.RetrieveProxy(CourseProxy.NAME) as CourseProxy;

            // Taps are ignored while the screen is locked.
            if (courseProxy.lockScreenData.LockScreen)

            {

                return;

            }



            if (_eventAudio == null)

            {

                return;

            }



            // The event records "stop" when audio is already playing and "start" otherwise, before
            // the state is toggled.
            mCourseProxy.LearningProxy.TrackCodingMortonVoiceButtonClick(_eventAudio.playing ? "stop" : "start");



            if (_eventAudio.playing)

            {

                StopAudio();

            }

            else

            {

                PlayAudio();

            }

        }



        public void PlayAudio()

        {

            _audioSpeakerCtrl.SetSelectedPage("on");

            _eventAudio?.Play();



            // Both PlayAudio and StopAudio stop the feedback logic's audio, so starting or
            // stopping the title voice always silences feedback audio.
            mFeedbackLogic?.StopAudio();

        }



        public void StopAudio()

        {

            _audioSpeakerCtrl.SetSelectedPage("off");

            _eventAudio?.Stop();



            mFeedbackLogic?.StopAudio();

        }



        /// <summary>
        /// Students in a live course get a hint instead. Everyone else closes the IM view, is
        /// tracked, has the video paused and awaits a scene choice, and only a positive scene id
        /// leads to a jump.
        /// </summary>
        private async void OnChooseStageButtonClicked()

        {

            if (mAppProxy.isInLiveCourse && mAppProxy.isStudent)

            {

                VeryFacade.Instance.ShowHint("直播课中无法选关", false);

                return;

            }



            VeryFacade.Instance.SendNotification(NotificationNames.CLOSE_IM_VIEW);



            mCourseProxy.LearningProxy.TrackClassNodeListShowProperties();

            mCourseProxy.LearningProxy.TrackClassNodeListClickEvent();



            mCourseProxy.Player?.SetVideoPaused(true);

            int sceneId = await VeryFacade.Instance.ShowWindowAsync("PopupScratchJumpScene.Main");

            HotLog.LogTrack(TAG, "ShowSceneMenuAsync click sceneId: " + sceneId.ToString());

            if (sceneId > 0)

            {

                Jump2Scene(sceneId);

            }

        }



        /// <summary>
        /// The steps run in order: record the jump, prepare the transition texture, hide the
        /// window, wait 200 ms, and finish the question as true. Then, unless forceEnd is set, the
        /// eye-protection view is shown when that mode is active. After waiting for the end of the
        /// frame, the scene jump runs.
        /// </summary>
        private async void Jump2Scene(int sceneId, bool forceEnd = false)

        {

            mCourseProxy.LearningProxy.offlineClassData.OnJump2Scene(sceneId);



            var actionObject = mCourseProxy.LearningProxy.ActionObject;

            await AVGStage.Instance.PrepareTexture4TransitionAsync(actionObject);



            Window.Hide();



            await FSTask.Delay(200);

            mCourseProxy.FinishQuestion(true);



            //结束课前总是检测护眼模式，避免连课程导航时护眼模式没有退出的问题

            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active && !forceEnd)

            {

                await EyeProtection.Instance.ShowEyeProtectionView(true, true, mCourseProxy.LearningProxy.ActionObject);

            }



            await new WaitForEndOfFrame().AsTask();

            mCourseProxy.JumpScene(sceneId, forceEnd);

        }



        private void TrackFindErrorEvent(int duration, bool isRight, string hotZoneId = "", int hotZoneIndex = -1)

        {

            var learningProxy = mCourseProxy.LearningProxy;

            learningProxy.TrackFindErrorEvent(duration, isRight, hotZoneId, hotZoneIndex);

        }



        /// <summary>
        /// Time of the previous tap, or of when the question was shown. Tap durations are measured
        /// from it.
        /// </summary>
        public float lastClickTime;



        private void ShowFindError()

        {

            lastClickTime = Time.realtimeSinceStartup;



            var displayMode = mortonInfo.displayMode;



            // Any display mode other than IMAGE uses the code content.
            if (displayMode == FindErrorDisplayMode.IMAGE)

            {

                baseFindErrorContent = new ImageFindErrorContent(questionContentRoot);



            }

            else

            {

                baseFindErrorContent = new CodeFindErrorContent(questionContentRoot);

            }



            baseFindErrorContent.OnResult = FindErrorOnResult;

            // Set on the inner question rather than on the content, which replaces the completion
            // lambda the content's constructor installed.
            baseFindErrorContent._questionFindError.OnComplete = FindErrorOnComplete;

            baseFindErrorContent.SetConfig(mortonInfo);



            // Created after the content. It finds the "streak" child of contentPane and hides it
            // until the first correct tap.
            streak = new FindErrorStreak(Window.contentPane);



            RenderTitle();

        }



        /// <summary>
        /// foundCount is the number of errors found by the tap. 0 is a miss and resets the streak; a
        /// positive value uses the first id and index.
        /// </summary>
        private void FindErrorOnResult(int foundCount, List<string> ids, List<int> indices)

        {

            // FindNumber counts every tap. WrongTimes counts only misses and FindWrongNumber
            // counts only hits.
            mTemplate.FindNumber++;



            string id = string.Empty;

            int idx = 0;



            if (foundCount == 0)

            {

                HotLog.Debug("[PopupFindError] 没点中错误区域哦");

                streak.CurrentStreak = 0;

                mTemplate.WrongTimes ++;

            }

            else if (foundCount > 0)

            {

                HotLog.Debug($"{TAG} 找到了 {foundCount} 处错误！" + ids[0]);

                // Incrementing goes through the CurrentStreak setter, so the badge updates and its
                // hide timer restarts.
                streak.CurrentStreak += 1;

                id = ids[0];

                idx = indices[0];

                mTemplate.FindWrongNumber++;

            }



            VeryFS.Framework.Runtime.AudioUtil.PlaySound(foundCount > 0 ? "audio/taibangle.mp3" : "audio/zaixiangxiang.mp3");



            // The duration is truncated to whole seconds. Taps at 10.2 s and 13.9 s give 3.
            int duration = (int)(Time.realtimeSinceStartup - lastClickTime);

            lastClickTime = Time.realtimeSinceStartup;



            // On a miss the id is empty, so GetIndexById reports -1.
            TrackFindErrorEvent(duration, foundCount > 0, id, baseFindErrorContent._questionFindError.GetIndexById(id));



            // A hit commits the first found index with value 1. A miss commits index 0 with value
            // 0.
            mTemplate.CommitAnswer(idx, foundCount > 0 ? 1 : 0);

            mCourseProxy.CurQuestion.CommitAnswer(mTemplate.Answer, Dravilix.Morton3D.Player.EventBuilder.EventType.Answering);

        }



        private async void FindErrorOnComplete()

        {

            // Delays one second before the gold check, hiding the window and finishing the
            // question as false.
            await FSTask.Delay(1000);



            await this.CheckAndShowGold(mCourseProxy.CurQuestion, this);



            Window.Hide();

            mCourseProxy.FinishQuestion(false);

        }

    }

}
