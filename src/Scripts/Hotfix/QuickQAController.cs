/*
 * Runs a timed quick-quiz screen inside a popup window: it builds the view, loads the quiz
 * questions from the course proxy, and shows one question at a time as either a choice question or
 * a find-the-error question. A repeating one-second timer counts down the current question,
 * applies waits after right or wrong answers, and moves on with OnNext, which carries unused
 * seconds into the next question's budget. OnRegister must run first, because it creates the top
 * bar, timer widgets, layout roots and result animation before PrepareData picks the starting
 * question. When the last question ends, the learning End event is reported, the gold reward popup
 * is shown, and the course proxy is told the quiz is finished. Dispose releases the timer, the
 * per-frame update hook, the content objects and the audio.
 */
using System;
using SkiaSharp;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Dravilix.Morton3D.Player;
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using Cysharp.Threading.Tasks;
using VeryFS.Framework.App;
using System.Runtime.CompilerServices;
using Scripts.Hotfix.Proxies;
using DG.Tweening;
using static FairyGUI.Relations;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using EventContext = FairyGUI.EventContext;
using Spine;
using AnimationState = Spine.AnimationState;
using Question = Dravilix.Morton3D.Player.Question;
using QuestionLayOutType = Dravilix.Morton3D.Player.Config.Question.LayOutType;
using VeryFS.Framework.Utility;


namespace Scripts.Hotfix
{
    /// <summary>
    /// Also answers gold and difficulty queries for the top bar through the two interfaces it
    /// implements; every countdown and answer step reads and writes the QuestionTopItem chosen by
    /// curQuestionIndex.
    /// </summary>
    public class QuickQAController : IQuestionGold, IQuestionBehaviorInfo
    {
        /// <summary>
        /// Per-question runtime state kept beside the Question: the time budget, the wait counters
        /// that the one-second timer decrements, and the error tally for find-the-error questions.
        /// </summary>
        public class QuestionTopItem
        {
            public Question question;
            public string questionTitle;
            
            public int _totalTime;
            public bool isAnswerNull;
            public bool IsFindError;
            public float lastClickTime;
            
            /// <summary>
            /// The setter clamps into 0..MAX_TIME, so subtracting a penalty larger than the time
            /// left gives 0, not a negative count. For example, 3 left minus a penalty of 5 stores
            /// 0.
            /// </summary>
            public int leftTime
            {
                get { 
                    return _leftTime;   
                }
                set {
                    value = Mathf.Min(value, MAX_TIME);
                    value = Mathf.Max(value, 0);
                    _leftTime = value;
                }
            }
            
            /// <summary>
            /// Only capped at MAX_TIME and not floored, because it only grows when leftover seconds
            /// are added in OnNext.
            /// </summary>
            public int totalTime
            {
                get {
                    return _totalTime;   
                }
                set {
                    value = Mathf.Min(value, MAX_TIME);
                    _totalTime = value;
                }
            }
            
            /// <summary>
            /// Find-the-error items report _IsRight, which becomes true only after every error has
            /// been found; other questions read the Question's own IsRight flag, where 1 means
            /// correct.
            /// </summary>
            public bool IsRight
            {
                get
                {
                    if (IsFindError) {
                        return _IsRight;
                    }
                    else {
                        return question.IsRight == 1;
                    }
                }
            }
            
            public bool locked = false;
            
            public bool FirstExposure = true;
            public int _leftTime;

            /// <summary>
            /// These counters are counted in timer ticks (seconds). While errorWaitTime,
            /// rightWaitTime or startWaitTime is above zero, the countdown in OnTimerUpdate does
            /// not decrease leftTime.
            /// </summary>
            public int overTimeWait = 0;
            public int errorWaitTime = 0;
            public int rightWaitTime = 0;
            /// <summary>
            /// Starts at 1 and is decremented on every tick without being reset, so only the first
            /// tick spent on this item skips the countdown.
            /// </summary>
            public int startWaitTime = 1;
            
            /// <summary>
            /// Set to true by CheckAnswerRight only when hasGetErrorNum reaches errorNum.
            /// </summary>
            public bool _IsRight = false;
            /// <summary>
            /// errorNum comes from the template's total error count. hasGetErrorNum grows by
            /// foundCount on each successful click in FindErrorOnResult.
            /// </summary>
            public int errorNum = 0;
            public int hasGetErrorNum = 0;
        }

        private GProgressBar gProgressBar;
        
        /// <summary>
        /// Upper bound for both leftTime and totalTime, so carried-over seconds cannot push a
        /// budget past 999.
        /// </summary>
        private const int MAX_TIME = 999;
        private GObject gBarRed;
        private GLoader3D _resultEffLoader;
        private UISpineLoader _resultEffSpine;
        private float ANI_SHOW_TIME = 2.0f;

        private double _lastProgressValue = -1;

        /// <summary>
        /// Loads the result Spine effect into the "resultEff" loader only once. The loader is
        /// hidden until ShowAnswerResult makes it visible, and a later call only hides it again.
        /// </summary>
        private void OnCreateAni()
        {
            if (_resultEffLoader == null)
            {
                _resultEffLoader = quickQAView.GetChild("resultEff").asLoader3D;
            }

            if (_resultEffSpine != null)
            {
                _resultEffLoader.visible = false;
            }
            else
            {
                _resultEffLoader.visible = false;
                // The callback only logs. If loading fails, ShowAnswerResult sees no wrapTarget
                // and plays just the sound.
                _resultEffSpine = UISpineLoader.LoadSpine(_resultEffLoader, "prefab/eff_program_reading_result.prefab", 0.5f, go => {
                    if (go == null)
                        HotLog.Error($"{TAG} LoadSpine failed: eff_program_reading_result wrapTarget is null");
                }, false, false);
            }
        }

        /// <summary>
        /// Called on each countdown tick with leftTime / totalTime. It looks up the bar widgets
        /// lazily, scales the fraction to the bar's 0..100 range, keeps bar_red's width equal to
        /// the main bar, and starts or stops the final-seconds sound.
        /// </summary>
        public void UpdateProgressBar(double value)
        {
            if (gProgressBar == null) {
                gProgressBar = quickQAView.GetChild("timeProgressBar").asProgress;
                gBarRed = gProgressBar.GetChild("bar_red");
            }
            
            // Example: 7 left out of 28 gives 0.25, which becomes a bar value of 25.
            double valueD = value * 100;

            gProgressBar.value = valueD;
            
            if (gBarRed != null) {
                gBarRed.width = gProgressBar.GetChild("bar").width;
            }
            
            // The leftTime setter never stores a negative value, so this is true for 10 seconds or
            // less. The main bar is then hidden so only the same-width bar_red shows.
            var isRed = CurQuestion.leftTime <= 10 && CurQuestion.leftTime >= 0;

            GObject bar = gProgressBar.GetChild("bar");
            bar.visible = !isRed;
            
            // 倒计时最后5秒播报
            if (CurQuestion.leftTime <= 5 && CurQuestion.leftTime != 0 && cdSound == null)
            {
                Last5Audio();

            }

            if (CurQuestion.leftTime == 0  && cdSound != null && cdSound.IsPlaying)
            {
                cdSound.Stop();
                cdSound = null;
            }
        }

        /// <summary>
        /// Used after a wrong answer. It sets the new value, then pulses the bar's scale and lets
        /// bar_red shrink from its old width to the new one over ANI_SHOW_TIME seconds, so the lost
        /// time is visible.
        /// </summary>
        public void UpdateProgressWithEffect(double value)
        {
            if (gProgressBar == null) {
                gProgressBar = quickQAView.GetChild("timeProgressBar").asProgress;
                gBarRed = gProgressBar.GetChild("bar_red");
            }
                
            double valueD = value * 100;
            GObject bar = gProgressBar.GetChild("bar");
            // bar_red takes the width from before the value changes. That old width is the
            // starting point of the shrink tween further down.
            if (gBarRed != null) {
                gBarRed.width = bar.width;
            }
            
            // current bar
            gProgressBar.value = valueD;
                        
            // Animation
            GTween.To(gProgressBar.scale, new Vector2(1.0f, 2.0f), ANI_SHOW_TIME) 
                .SetTarget(gProgressBar)
                .OnUpdate(delegate(GTweener t) {
                    // The tween runs from the current scale to (1, 2). Every frame the tweened
                    // vector is written back, and OnComplete snaps the bar back to its normal
                    // scale.
                    gProgressBar.SetScale(t.value.x, t.value.y);
                }).OnComplete(delegate() {
                    gProgressBar.SetScale(1.0f, 1.0f);
                });
            // Shows the floating penalty label at the right end of the bar.
            ReduceTimeAnimation(bar);
            // The target is bar.width read after the new value was set, so the red bar slides down
            // to the shortened length.
            if (gBarRed != null)  {
                GTween.To(gBarRed.width, bar.width, ANI_SHOW_TIME) 
                    .SetTarget(gBarRed)
                    .OnUpdate(delegate(GTweener t) {
                        gBarRed.width = t.value.x;
                    });
            }
        }
        
        
        /// <summary>
        /// Fills the bar completely (100) whenever a question's time is set up again. It uses the
        /// same lazy widget lookup as the other progress methods.
        /// </summary>
        private void ResetProgressBar()
        {
            if (gProgressBar == null) {
                gProgressBar = quickQAView.GetChild("timeProgressBar").asProgress;
                gBarRed = gProgressBar.GetChild("bar_red");
            }
            
            // current bar
            gProgressBar.value = 100;
            
        }
        /// <summary>
        /// Animates the added seconds. The time text counts up from sourceTime to sourceTime +
        /// addTime over one second, while the "addTime" badge plays its t0 transition and hides
        /// itself afterwards. Example: limit 20 and 8 carried seconds count 20 up to 28.
        /// </summary>
        private void AddTimeAnimation( float sourceTime, float addTime)
        {
            // The tweened value runs from 0 to addTime and is floored onto the source time, so the
            // text shows whole seconds only.
            GTween.To(0f, addTime, 1.0f) 
                .SetTarget(gBarRed)
                .OnUpdate(delegate(GTweener t) {
                    qTimeText.text = Mathf.Floor(sourceTime + t.value.x).ToString();
                    
                });
            
            GComponent addTimeCom = quickQAView.GetChild("addTime").asCom;
            addTimeCom.visible = true;
            addTimeCom.GetTransition("t0").Play(delegate() {
                addTimeCom.visible = false;
            });
            
            addTimeCom.GetChildByPath("com.title").asTextField.text = addTime.ToString(); 
        }
        
        /// <summary>
        /// Places the "reduceTime" badge centred above the right end of the main bar and plays its
        /// transition. It shows penaltyTime, so it matches the seconds taken off in
        /// CheckAnswerRight.
        /// </summary>
        private void ReduceTimeAnimation(GObject mainBar)
        {
            float x = mainBar.x + mainBar.width;
            float y = mainBar.y + mainBar.height/ 2;
            GComponent effect = quickQAView.GetChild("reduceTime").asCom;
            effect.visible = true;
            // The point is in the progress bar's local space. It goes through global space into
            // quickQAView's space so it can position a sibling of the bar.
            Vector2 go = gProgressBar.LocalToGlobal(new Vector2(x, y));
            Vector2 local = quickQAView.GlobalToLocal(go);
            effect.SetXY(local.x - effect.width /2, local.y - effect.height );
            effect.GetChildByPath("com.title").asTextField.text = penaltyTime.ToString(); 
            effect.GetTransition("t0").Play(delegate() { 
                effect.visible = false;
            });
        }
        
        /// <summary>
        /// Records the outcome on the find-the-error template used for feedback. A right answer
        /// increments FindWrongNumber and a wrong one increments WrongTimes; nothing happens until
        /// OnFeedbackRegister has set mTemplate.
        /// </summary>
        public void SetAnswerResult(bool isRight)
        {
            if (mTemplate == null)
            {
                return;
            }
            
            if (isRight)
            {
                mTemplate.FindWrongNumber++;
            }
            else {
                mTemplate.WrongTimes++;
            }
        }
        
        
        /// <summary>
        /// Plays the "startAnswer" transition and the count-in sound 1.4 s later. PrepareData does
        /// not await it.
        /// </summary>
        private async FSTask StartAnimation()
        {
            GComponent startAnimation = quickQAView.GetChild("startAnswer").asCom;
            startAnimation.visible = true;
            startAnimation.GetTransition("t0").Play(delegate() {
                startAnimation.visible = false;
            });
            await FSTask.Delay(1400);
            AudioUtil.PlaySound("audio/321.mp3");
        }
        
        /// <summary>
        /// The sound is played before the checks below, so feedback is still heard when the Spine
        /// effect is not loaded or has no SkeletonAnimation.
        /// </summary>
        private void ShowAnswerResult(bool isRight)
        {
            AudioUtil.PlaySound(isRight ? "audio/taibangle.mp3" : "audio/zaixiangxiang.mp3");

            if (_resultEffLoader == null || _resultEffLoader.wrapTarget == null)
            {
                // Spine 还没加载好（如网络极慢），跳过动画但保证 audio 播放
                HotLog.Debug($"{TAG} ShowAnswerResult: resultEff not loaded yet, skip spine anim");
                return;
            }

            Spine.Unity.SkeletonAnimation skeletonAnimation = _resultEffLoader.wrapTarget.GetComponent<Spine.Unity.SkeletonAnimation>();
            if (skeletonAnimation == null)
            {
                HotLog.Debug($"{TAG} ShowAnswerResult: SkeletonAnimation component not found, skip");
                return;
            }

            // "great" and "think again" must match animation names in the Spine asset, and
            // OnResultAnimCompleted compares against the same names.
            string anim = isRight ? "great" : "think again";
            // ClearState removes the previous answer's animation before track 0 is set to a
            // non-looping clip.
            skeletonAnimation.ClearState();
            TrackEntry completed = skeletonAnimation.state.SetAnimation(0, anim, false);
            completed.Complete += OnResultAnimCompleted;

            skeletonAnimation.Update(0); // update once to make it start rendering
            // The effect is shown only for choice questions. Find-the-error questions get the
            // sound but the loader stays hidden.
            _resultEffLoader.visible = !CurQuestion.IsFindError;
        }
        
        private void HideAnswerResult()
        {
            _resultEffLoader.visible = false;
        }
        
        protected void OnResultAnimCompleted(TrackEntry trackEntry)
        {
            if (trackEntry.Animation.Name == "great")
            {

            }
            else
            {

            }
        }

        private ISoundInstance cdSound = null;
        /// <summary>
        /// Keeps the handle to the final-countdown sound so UpdateProgressBar and SetLeftTime can
        /// stop it when time runs out or the question changes.
        /// </summary>
        async private void Last5Audio()
        {
           cdSound = await AudioUtil.PlaySound("audio/54321.mp3");  
        }

        PopupWindow Window = null;
        public int limitTime = 0; // 单道题目限时
        public int penaltyTime = 0; // 减时数
        private int ExamStartTimeWait = 4; // 考试开始等待时间,用于开场播报
        private QuestionLayOutType _layOutType = QuestionLayOutType.Default;
        private ExamQuestionContent questionContent = null;
        
        /// <summary>
        /// The quiz view is created from the FindError package, sized to the window's content pane
        /// and inserted at child index 0, behind whatever the pane already holds. OnRegister must
        /// be called afterwards to build the rest.
        /// </summary>
        public QuickQAController(GComponent rootView, FindErrorClassViewController classViewController)
        {
            Window = rootView as PopupWindow;
            mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            mCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            quickQAView = UIPackage.CreateObjectFromURL("ui://FindError/QuickQAView").asCom;
            quickQAView.SetSize(Window.contentPane.width,Window.contentPane.height);
            Window.contentPane.AddChildAt(quickQAView, 0);
            quickQAView.SetXY(0, 0);
            mClassViewController = classViewController;
        }
        /// <summary>
        /// Tears down in this order: the per-frame hook, the streak display, both content kinds,
        /// the countdown timer, the Spine effect and the view. Feedback logic and audio come last.
        /// </summary>
        public void Dispose()
        {
            AppModule.onUpdate -= OnUpdate;

            streak?.Dispose();
            if (questionContent != null)
            {
                questionContent.Dispose(true);
                questionContent = null;
            }

            if (baseFindErrorContent != null)
            {
                baseFindErrorContent.Dispose();
                baseFindErrorContent = null;
            }

            Timers.inst.Remove(OnTimerUpdate);
            _resultEffSpine?.Dispose();
            _resultEffSpine = null;
            quickQAView?.Dispose();
            quickQAView = null;
            OnFeedbackRemove();
            StopAudio();
        }

        public const string TAG = "[QuickQAController]";
        private FindErrorClassViewController mClassViewController;
        private AppProxy mAppProxy;
        private CourseProxy mCourseProxy;


        public GComponent quickQAView;
        private FindErrorQuestionFeedbackLogic mFeedbackLogic;
        
        private FindErrorTemplate mTemplate;
        /// <summary>
        /// Keeps the template for SetAnswerResult and FindErrorOnResult, stamps the entry time, and
        /// creates feedback logic wired to OnFeedbackStart and OnFeedbackCompleted. RefreshQuestion
        /// calls it only for find-the-error questions, after disposing the previous feedback logic.
        /// </summary>
        private void OnFeedbackRegister(FindErrorTemplate template)
        {
            mTemplate = template;
            mTemplate.EnterTime = Time.realtimeSinceStartup;
            mFeedbackLogic = new FindErrorQuestionFeedbackLogic(mTemplate, mTemplate.commonConfig,OnFeedbackCompleted, OnFeedbackStart);
        }
        
        protected void OnPromptTriggered(Prompt config)
        {
           
        }

        /// <summary>
        /// When the feedback logic asks for the answer highlight, the current find-the-error
        /// content shows its guide hand.
        /// </summary>
        private void OnFeedbackStart(bool isisHighLightAnswerHght)
        {
            if (isisHighLightAnswerHght)
            {
                baseFindErrorContent._questionFindError.ShowGuideHand();
            }
        }
        
        /// <summary>
        /// Disposing is null-safe, and the field is replaced by the next OnFeedbackRegister.
        /// </summary>
        private void OnFeedbackRemove()
        {
            mFeedbackLogic?.Dispose();
        }
        
        private void OnFeedbackCompleted(bool isRight)
        {
            
        }
        
        GComponent _classicContentRoot;
        GComponent _leftRightContentRoot;
        GComponent _upDownContentRoot;

        GTextField qTitle;
        GTextField qTimeText;
        GTextField qTimeSText;
        
        GComponent questionBoard;
        GButton btnNext;
        GButton btnSubmit; 
        
        GGraph maskClick;
        Controller showNextController;
        Color sourceTimeTextColor;
        
        public ulong lastTime;
        public FindErrorStreak streak;

        private GComponent QAContent;
        private GComponent questionContentRoot;
        private Controller canvasBackgroundCtrl;
        private GLoader questionBgLoader;
        private GComponent canvas;
        private BaseFindErrorContent baseFindErrorContent;

        /// <summary>
        /// Switches the top bar's "showGold" controller page; a missing controller is ignored.
        /// </summary>
        public void SetGoldVisible(bool visible)
        {
            var controller = topBar.GetController("showGold");
            controller?.SetSelectedPage(visible ? "true" : "false");
        }

        public GComponent GetGoldLabel()
        {
            return topBar
                .GetChild("gold").asCom;
        }

        public GComponent GetDifficultyCom()
        {
            return topBar
                .GetChild("difficulty").asCom;
        }

        public void SetDifficultyVisible(bool visible)
        {
            topBar.GetController("showDifficulty").SetSelectedPage(visible ? "true" : "false");
        }

        /// <summary>
        /// Estimates the maximum gold for the whole quiz: the base count of every question, times
        /// the all-correct weight when the "QUICK_ANSWER" rule has weights, plus a time bonus from
        /// the full time limit.
        /// </summary>
        public double GetGoldTargetCount(Question question)
        {
            GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
            double allCount = 0;
            // Passes true for each item, unlike the reward calculation, which passes false and
            // counts only correct questions.
            foreach (var item in questions)
            {
                allCount += goldProxy.model.GetQuestionBaseCount(item.question, true);
            }
            var weights = goldProxy.model.GetQuestionRule("QUICK_ANSWER")?.behaviorWeights;
            if (weights != null)
            {
                allCount *= weights.allCorrectWeight;
            }

            // 计算闯关时间奖励金币数
            int calculTime = limitTime * questions.Count;
            // Totals of 30 or more get a 1.5 multiplier, and the bonus is capped at 90. Example:
            // limit 20 × 3 questions = 60, times 1.5 = 90, which stays 90; limit 5 × 5 = 25 stays
            // 25.
            float tmpTime = calculTime >= 30 ? calculTime * 1.5f : calculTime;
            tmpTime = Mathf.Min(tmpTime, 90);
            var gold2Int =  Mathf.Clamp((int)Math.Ceiling(tmpTime), 0, 90); 
            allCount += gold2Int;
            // Rounded to three decimals after the integer time bonus has been added.
            return Math.Round(allCount, 3);
        }

        public void UpdateGoldLabelType(Question question)
        {
            var goldCom = GetGoldLabel();
            if (goldCom != null)
            {
                var topController = "all";
                goldCom.GetController("type")?.SetSelectedPage(topController);
            }
        }

        public int GetWrongTimes()
        {
            return 0;
        }

        public void FillBehaviourInfo(Question question) { }

        /// <summary>
        /// Left to the gold proxy's rule for the given question.
        /// </summary>
        public bool NeedShowGold(Question question)
        {
            GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
            return goldProxy.NeedShowGold(question);
        }

         public bool NeedShowDifficulty(Question question)
         {
            return true;
        }
        
        /// <summary>
        /// 绑定布局根节点
        /// </summary>
        private void InitQuestionLayoutRoots()
        {
            // Returns early once set up, so repeated calls do not create second copies of the
            // alternative layout containers.
            if (_classicContentRoot != null)
                return;

            _classicContentRoot = canvas.GetChild("content").asCom;
            questionContentRoot = _classicContentRoot;

            // The horizontal and vertical layout containers come from the "Morton" package and are
            // placed over the classic content area, starting hidden.
            _leftRightContentRoot = UIPackage.CreateObject("Morton", "LeftRightLayOutContainer").asCom;
            _leftRightContentRoot.name = "leftRightLayOut";
            FitLayoutRootToCanvas(_leftRightContentRoot);

            _upDownContentRoot = UIPackage.CreateObject("Morton", "QuestionContainer").asCom;
            _upDownContentRoot.name = "upDownLayOut";
            FitLayoutRootToCanvas(_upDownContentRoot);
            
            _leftRightContentRoot.visible = false;
            _upDownContentRoot.visible = false;
        }

        /// <summary>
        /// Copies the classic root's size and position and adds relations, so the layout root keeps
        /// following the classic root when that resizes or moves. Then it adds the root to the
        /// canvas.
        /// </summary>
        private void FitLayoutRootToCanvas(GComponent layoutRoot)
        {
            layoutRoot.SetSize(_classicContentRoot.size.x, _classicContentRoot.size.y);
            layoutRoot.SetXY(_classicContentRoot.x, _classicContentRoot.y);
            layoutRoot.AddRelation(_classicContentRoot, RelationType.Width);
            layoutRoot.AddRelation(_classicContentRoot, RelationType.Height);
            layoutRoot.AddRelation(_classicContentRoot, RelationType.Left_Left);
            layoutRoot.AddRelation(_classicContentRoot, RelationType.Top_Top);
            canvas.AddChild(layoutRoot);
        }

        /// <summary>
        /// Returns Default when the question has no QuestionTemplate or the template has no common
        /// config.
        /// </summary>
        private QuestionLayOutType GetQuestionLayOutType(Question question)
        {
            var template = question?.template as QuestionTemplate;
            var config = template?.commonConfig;
            return (QuestionLayOutType)(config != null ? (int)config.layOutType : (int)QuestionLayOutType.Default);
        }

        /// <summary>
        /// Exactly one of the three roots is visible for each enum value. The title text is hidden
        /// for the horizontal and vertical layouts, and the voice button is then re-evaluated
        /// against the new layout.
        /// </summary>
        private void ApplyLayOutVisibility(QuestionLayOutType layOutType)
        {
            _layOutType = layOutType;
            _classicContentRoot.visible = layOutType == QuestionLayOutType.Default;
            _leftRightContentRoot.visible = layOutType == QuestionLayOutType.HORIZONTAL;
            _upDownContentRoot.visible = layOutType == QuestionLayOutType.VERTICAL;
            bool isLayOut = layOutType != QuestionLayOutType.Default;
            qTitle.visible = !isLayOut;
            UpdateVoiceButtonVisibility();
        }

        /// <summary>
        /// Moves a "stem" child into the given root at index 0 when the root has none. The stem is
        /// taken from a freshly created QuestionContainer; if that container also lacks one,
        /// nothing changes.
        /// </summary>
        private void EnsureStemOnRoot(GComponent root)
        {
            if (root == null || root.GetChild("stem") != null)
                return;

            GComponent tempContainer = UIPackage.CreateObject("Morton", "QuestionContainer").asCom;
            GObject stem = tempContainer.GetChild("stem");
            if (stem == null)
                return;

            tempContainer.RemoveChild(stem);
            root.AddChildAt(stem, 0);
        }

        /// <summary>
        /// Builds the question content into the right-hand container and sends the detailed
        /// statement to the "statement" child. It also subscribes to size changes so
        /// OnContentSizeChanged can keep the content clear of the submit button.
        /// </summary>
        private void RefreshLayoutLeftRight()
        {
            if (CurQuestion == null) return;
            var curQuestion = CurQuestion.question;
            var rightContainer = _leftRightContentRoot.GetChild("rightContainer").asCom;
            EnsureStemOnRoot(rightContainer);
            // The QuickQA mode is passed so the template builds content for this quiz flow.
            questionContent = (curQuestion.template as QuestionTemplate).CreateExamQuestionContent(rightContainer, curQuestion, EQuestionContentMode.QuickQA);
            questionContent.viewComponent = Window.contentPane;
            questionContent.QuestionDetailRoot = _leftRightContentRoot.GetChild("statement").asCom;
            questionContent.OnContentSizeChanged += OnContentSizeChanged;
            questionContent.EnableAutoContentSize();
        }

        /// <summary>
        /// Builds the content directly into the vertical container. It uses the same viewComponent
        /// and size-change wiring as the horizontal layout but no separate statement root.
        /// </summary>
        private void RefreshLayoutUpDown()
        {
            if (CurQuestion == null) return;
            var curQuestion = CurQuestion.question;
            questionContent = (curQuestion.template as QuestionTemplate).CreateExamQuestionContent(_upDownContentRoot, CurQuestion.question, EQuestionContentMode.QuickQA);
            questionContent.viewComponent = Window.contentPane;
            questionContent.OnContentSizeChanged += OnContentSizeChanged;
            questionContent.EnableAutoContentSize();
        }

        /// <summary>
        /// Records the current question id on the course proxy and builds content into the classic
        /// root. It does not subscribe to size changes, because OnContentSizeChanged returns early
        /// for the Default layout.
        /// </summary>
        private void ShowChoiceClassic()
        {
            if (CurQuestion == null) return;
            mCourseProxy.CurExamQuestionId = CurQuestion.question.id;
            questionContent = (CurQuestion.question.template as QuestionTemplate)
                .CreateExamQuestionContent(_classicContentRoot, CurQuestion.question, EQuestionContentMode.QuickQA);
            questionContent.viewComponent = Window.contentPane;
        }

        /// <summary>
        /// Converts the content's bottom edge to root coordinates and compares it with the submit
        /// button's bottom. When the content reaches lower, the layout container gets a bottom
        /// margin so it ends above the button; otherwise the margin is cleared.
        /// </summary>
        private void OnContentSizeChanged(EventContext context)
        {
            var contentGComponent = context.sender as GComponent;
            if (contentGComponent == null) return;
            // The y coordinate is the content's height, so the point lies on its bottom edge in
            // its own space.
            Vector2 bottomLeftOfView = new Vector2(contentGComponent.x, contentGComponent.height);
            Vector2 rootPoint = contentGComponent.LocalToRoot(bottomLeftOfView, GRoot.inst);

            GComponent container;
            if (_layOutType == QuestionLayOutType.HORIZONTAL)
            {
                container = _leftRightContentRoot.GetChild("rightContainer").asCom;
            }
            else if (_layOutType == QuestionLayOutType.VERTICAL)
            {
                container = _upDownContentRoot;
            }
            else
            {
                return;
            }

            // Both points are in GRoot space, so the two y values can be compared directly.
            var submitRootPoint = CalculateSubmitButtonBottom();
            if (rootPoint.y > submitRootPoint.y)
            {
                // The horizontal layout reserves 170 and the vertical one 130.
                int bottomMargin = _layOutType == QuestionLayOutType.HORIZONTAL ? 170 : 130;
                var margin = container.margin;
                margin.bottom = bottomMargin;
                container.margin = margin;
            }
            else
            {
                var margin = container.margin;
                margin.bottom = 0;
                container.margin = margin;
            }
        }

        /// <summary>
        /// Returns the submit button's bottom-left corner in GRoot coordinates, measured through
        /// its parent because x and y are parent-relative.
        /// </summary>
        private Vector2 CalculateSubmitButtonBottom()
        {
            Vector2 compLeftBottom = new Vector2(btnSubmit.x, btnSubmit.y + btnSubmit.height);
            return btnSubmit.parent.LocalToRoot(compLeftBottom, GRoot.inst);
        }

        /// <summary>
        /// Must run before the content is disposed, so that a disposed content no longer calls
        /// OnContentSizeChanged.
        /// </summary>
        private void DetachQuestionContentEvents()
        {
            if (questionContent == null) return;
            questionContent.OnContentSizeChanged -= OnContentSizeChanged;
        }
        
        
        /// <summary>
        /// Finds the question board, timer texts, buttons, mask and "isShowNext" controller, and
        /// wires the click handlers. It also reads limitTime and penaltyTime from the current
        /// quick-QA exam; PrepareData needs these, which is why OnRegister calls this first.
        /// </summary>
        private void OnCreateTimeInfo()
        {
            questionBoard = quickQAView.GetChild("questionBoard").asCom;
            questionBoard.GetController("isQuickQA").selectedIndex = 1;
            qTitle = questionBoard.GetChild("qTitle").asTextField;
            qTimeText = questionBoard.GetChildByPath("timer.timeText").asTextField;
            qTimeSText = questionBoard.GetChildByPath("timer.n2").asTextField;
            sourceTimeTextColor = qTimeText.color;
            btnNext = quickQAView.GetChild("btnNext").asButton;
            btnNext.onClick.Add(OnNextClick);
            btnSubmit = quickQAView.GetChild("btnSubmit").asButton;
            btnSubmit.onClick.Add(OnSubmitClick);
            showNextController = quickQAView.GetController("isShowNext");
            maskClick = quickQAView.GetChild("maskClick").asGraph;
            // Both values are read as integers from the exam attributes. limitTime seeds every
            // item's leftTime and totalTime.
            limitTime = mCourseProxy.CurQuickQAExam.attributes.GetIntValue("limitTime");
            penaltyTime = mCourseProxy.CurQuickQAExam.attributes.GetIntValue("penaltyTime");
            streak = new FindErrorStreak(quickQAView);
        }

        /// <summary>
        /// Restarts the countdown display for an item: it stamps the click timer, clears the mask,
        /// hides the next-button state, fills the bar and stops any final-seconds sound. If time is
        /// left it shows the seconds, animates carried-over time and registers a one-second
        /// repeating timer.
        /// </summary>
        public void SetLeftTime(QuestionTopItem questionItem)
        {
            // FindErrorOnResult measures the time until the first click from this stamp.
            questionItem.lastClickTime = Time.realtimeSinceStartup;
            SetMaskVisible(false);
            showNextController.SetSelectedPage("false");
            ResetProgressBar();
            // The old timer is removed first, so re-entering a question never leaves two timers
            // calling OnTimerUpdate.
            Timers.inst.Remove(OnTimerUpdate);
            if (cdSound != null) {
                if (cdSound.IsPlaying) cdSound.Stop();
                cdSound = null;
            }
            if (questionItem.leftTime >= 0) {
                qTimeText.text = questionItem.leftTime.ToString();
                
                // Ten seconds or less turns the number red. The seconds label gets the same
                // colour.
                qTimeText.color = questionItem.leftTime <= 10 ? Color.red : sourceTimeTextColor;
                qTimeSText.color = qTimeText.color;
                // Only positive when OnNext added leftover seconds. Example: totalTime 28 with
                // limit 20 animates +8.
                int addTimeVal = questionItem.totalTime - limitTime;
                if (addTimeVal > 0) {
                    AddTimeAnimation(limitTime, addTimeVal);
                }
                // A repeat count of 0 keeps the timer running until it is removed in SetLeftTime,
                // OnNext or Dispose.
                Timers.inst.Add(1.0f, 0, OnTimerUpdate);
            }
        }

        private void SetTimeText()
        {
        }

        /// <summary>
        /// Runs once per second. It decreases leftTime only when no wait is active, handles
        /// timeout, refreshes the time text, and counts down the wrong- and right-answer waits.
        /// When a wait ends it either re-enables answering or calls OnNext.
        /// </summary>
        private void OnTimerUpdate(object param)
        {
            // While the message box watched by HandlePopupShow is open, the whole tick is skipped,
            // so waits freeze too.
            if (isNeedPauseTime)
            {
                return;
            }
            // ExamStartTimeWait starts at 4 and is decreased on every tick, so the first countdown
            // step happens on the fifth tick; after that only the per-question waits block it.
            if (CurQuestion.errorWaitTime <= 0
                && CurQuestion.rightWaitTime <= 0
                && CurQuestion.startWaitTime <= 0
                && ExamStartTimeWait <= 0)
            {
                CurQuestion.leftTime -= 1;
                UpdateProgressBar(CurQuestion.leftTime / (float)CurQuestion.totalTime);
            }
            
            // Once time is used up, the answer is revealed. overTimeWait then counts ticks: on the
            // fourth tick after timeout OnNext is called, and until then the next button is shown.
            if (CurQuestion.leftTime <= 0)
            {
                baseFindErrorContent?.ShowTimeoutState();
                ShowAnswer();
                CurQuestion.overTimeWait++;
                if (CurQuestion.overTimeWait > 3)
                {
                    OnNext();
                } 
                else
                {
                    showNextController.SetSelectedPage("true");
                }
                // The label counts 3, 2, 1 for overTimeWait values 1 to 3, matching the ticks left
                // before the automatic OnNext.
                btnNext.text = $"下一题({4 - CurQuestion.overTimeWait})";
            }

            qTimeText.color = CurQuestion.leftTime <= 10 ? Color.red : sourceTimeTextColor;
            qTimeText.text = CurQuestion.leftTime.ToString();
            qTimeSText.color = qTimeText.color;
            // After a wrong answer the mask blocks input for two ticks. When the wait reaches
            // zero, answer checking ends and the mask is removed so the player can try again.
            if (CurQuestion.errorWaitTime > 0)
            {
                CurQuestion.errorWaitTime--;
                if (CurQuestion.errorWaitTime == 0)
                {
                    questionContent?.EndCheckAnswer();
                    SetMaskVisible(false);
                }
            }

            // After a correct answer the mask stays for rightWaitTime ticks, then OnNext moves on.
            if (CurQuestion.rightWaitTime > 0)
            {
                CurQuestion.rightWaitTime--;
                if (CurQuestion.rightWaitTime == 0)
                {
                    SetMaskVisible(false);
                    OnNext();
                }
            }

            // Both counters go below zero and keep falling; the countdown condition only needs
            // them to be zero or less.
            CurQuestion.startWaitTime--;
            ExamStartTimeWait--;
        }

        /// <summary>
        /// Applies an answer result: it updates template feedback counts, plays the result sound
        /// and animation, and sets the wait counters that OnTimerUpdate uses. A wrong answer also
        /// takes penaltyTime off the clock and resets the streak.
        /// </summary>
        private void CheckAnswerRight(bool isRight)
        {
            SetAnswerResult(isRight);
            ShowAnswerResult(isRight);
            
            if (isRight)
            {
                if (CurQuestion.IsFindError) {
                    // A find-the-error question counts as solved only when every error has been
                    // found. Partial hits still raise the streak but set no wait, so the player
                    // keeps clicking.
                    if (CurQuestion.hasGetErrorNum == CurQuestion.errorNum)
                    {
                        // The last question waits 3 ticks instead of 2 before OnNext runs.
                        CurQuestion.rightWaitTime = curQuestionIndex == questions.Count - 1 ? 3 : 2;
                        CurQuestion._IsRight = true;
                        CurQuestion.question.IsRight = 1;
                        SetMaskVisible(true);
                    }
                } else {
                    CurQuestion.rightWaitTime = 2;
                    SetMaskVisible(true);
                }
                streak.CurrentStreak++;
            }
            else
            {
                // The leftTime setter clamps the result at 0. Example: 12 left, penalty 5, total
                // 20 gives 7, shown as a bar of 35.
                CurQuestion.leftTime -= penaltyTime;
                UpdateProgressWithEffect(CurQuestion.leftTime / (float)CurQuestion.totalTime);
                CurQuestion.errorWaitTime = 2;
                SetMaskVisible(true);
                streak.CurrentStreak = 0;
            }
        }
        
        public bool isAnswerMode = false;

        /// <summary>
        /// Hiding the mask also hides the result animation, so the Spine effect disappears when
        /// input is allowed again.
        /// </summary>
        private void SetMaskVisible(bool isVisible)
        {
            maskClick.visible = isVisible;
            
            if (!isVisible)
            {
                HideAnswerResult();
            }
        }

        private void OnNextClick()
        {
            OnNext();
        }

        /// <summary>
        /// Handles submitting a choice question. Find-the-error questions are answered by clicks
        /// through FindErrorOnResult, so they are ignored here.
        /// </summary>
        private void OnSubmitClick()
        {
            if (CurQuestion == null)
            {
                HotLog.Error($"{TAG} OnSubmitClick: CurQuestion is null");
                return;
            }

            if (CurQuestion.IsFindError)
            {
                return;
            }

            if (questionContent == null)
            {
                HotLog.Error($"{TAG} OnSubmitClick: questionContent is null");
                return;
            }

            // When the content says no answer is ready yet, its hint text is shown and nothing is
            // checked.
            if (!questionContent.IsAnswerReady)
            {
                VeryFacade.Instance.ShowHint(questionContent.NoAnswerHintText);
                return;
            }

            // The answer is saved, answering is closed and checking begins before the result is
            // read. CheckAnswerRight reads the question's IsRight flag, and the error wait later
            // calls EndCheckAnswer.
            questionContent.OnAnswer(EventBuilder.EventType.AutoSave);
            questionContent.EndAnswer();
            questionContent.BeginCheckAnswer();
            CheckAnswerRight(questions[curQuestionIndex].IsRight);
            // Re-setting numItems re-renders the top list so the item's state reflects the new
            // result.
            topList.numItems = questions.Count;
        }

        public int curQuestionIndex = 0;

        public bool isNeedPauseTime = false;
        /// <summary>
        /// Decides completion only by position: the current index is the last one. In that case it
        /// builds the action snapshot, adds behaviour info, reports the End event, awaits the gold
        /// popup and finishes the quiz without jumping.
        /// </summary>
        private async FSTask<bool> isFinish()
        {
            var isFinish =  curQuestionIndex == questions.Count - 1; 
            if (isFinish)
            {
                var ao = mCourseProxy.LearningProxy.ActionObject;
                // FillGoldEventData writes into this snapshot before it is sent, so the reported
                // End event carries behaviorInfo.
                var actionObject_snapshot = ao.GetSnapshot(ao.currentState);
                
                FillGoldEventData(ao as Examination, actionObject_snapshot);
                
                // 上报LearningEvents
                mCourseProxy.LearningProxy?.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.End, ao.SourceType,
                    ao.SourceId, ao.ParentType, ao.ParentId, actionObject_snapshot));
                
                CurQuestion.rightWaitTime = 10;
                await CheckAndShowGetGold();
                // Runs after the gold popup, because CheckAndShowGetGold is awaited and catches
                // its own exceptions.
                mCourseProxy.FinishQuickQA(false);
            }
            
            return isFinish;
        }
        /// <summary>
        /// Advances to the next question, or ends the quiz when the current one is the last. Timer
        /// callbacks and the next button both call it.
        /// </summary>
        private async void OnNext()
        {
           
            // Removing the timer first stops further ticks while isFinish awaits the reward popup.
            Timers.inst.Remove(OnTimerUpdate);
            bool isFinish = await this.isFinish();
            if (isFinish)
            {
                return;
            }
            
            if (curQuestionIndex < questions.Count - 1) {
                // Seconds left on the finished question go to the next one. Example: 8 left and a
                // next totalTime of 20 give 28, and SetLeftTime then animates +8.
                int lastLeftTime = CurQuestion.leftTime;
                curQuestionIndex++;
                
                // 防止真实用时统计错乱.增加未做题目时间加成
                CurQuestion.totalTime += lastLeftTime;
                // Assigned through the property setters, so both values are capped at MAX_TIME.
                CurQuestion.leftTime = CurQuestion.totalTime;
                if (questions[curQuestionIndex].locked) {
                    questions[curQuestionIndex].locked = false;
                }
                topList.numItems = questions.Count;
                topList.selectedIndex = curQuestionIndex;
                topList.ScrollToView(topList.selectedIndex, true);
                RefreshQuestion();
                
            }
        }

        void ShowAnswer()
        {
            questionContent?.RenderAnswer();
            baseFindErrorContent?.RenderAnswer();
            baseFindErrorContent?.CorrectAll();
        }

        /// <summary>
        /// True only when every question in the examination has ErrorCount2 of zero or less and
        /// IsRight equal to 1; an empty list gives true. Any exception is logged and counts as
        /// false.
        /// </summary>
        private bool IsAllCorrectAtOnce(Examination currentCalcul)
        {
            try
            {
                var isAllCorrectAtOnce = true;
                var questions = currentCalcul.questions;
                foreach (var item in questions)
                {
                    if (item.ErrorCount2 > 0 || item.IsRight != 1)
                    {
                        isAllCorrectAtOnce = false;
                        break;
                    }
                }

                return isAllCorrectAtOnce;
            }
            catch (Exception e)
            {
                Debug.LogError($"[QuickQAController] IsAllCorrectAtOnce {e.ToString()}");
                return false;
            }
        }

        /// <summary>
        /// Adds behaviorInfo (all correct at once, and seconds left on the current question) to the
        /// End-event snapshot, but only for gold-reward units. Errors are logged and swallowed, so
        /// reporting goes on.
        /// </summary>
        private void FillGoldEventData(Examination currentCalcul, JsonData examData)
        {
            try
            {

                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
                var unitData = appProxy.GetLearningUnit()?.lessonLevelUnitData;
                if (unitData == null || !lessonProxy.IsGoldRewardUnit(unitData))
                {
                    return;
                }

                // 记录快速问答行为信息
                var behaviorInfo = new JsonData();
                behaviorInfo["isAllCorrect"] = IsAllCorrectAtOnce(currentCalcul); // 全部一次做对
                behaviorInfo["remainingSecond"] = CurQuestion.leftTime; // 剩余时间

                examData["behaviorInfo"] = behaviorInfo;
            }
            catch (Exception e)
            {
                Debug.LogError($"[QuickQAController]FillGoldEventData {e.ToString()}");
            }
        }

        /// <summary>
        /// Works out and shows the end-of-quiz gold: the base count of correct questions times the
        /// all-correct or base weight, plus a time bonus from the seconds left. The reward window
        /// gets a follow-up step that animates the bonus, and every exception is logged instead of
        /// thrown.
        /// </summary>
        public async FSTask CheckAndShowGetGold()
        {
    
            try
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var lessonProxy = VeryFacade.Instance.RetrieveProxy("LessonProxy") as LessonProxy;
                var goldProxy = VeryFacade.Instance.RetrieveProxy("GoldProxy") as GoldProxy;
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;

                var currentCalcul = courseProxy.LearningProxy.ActionObject as Examination;

                var unitData = appProxy.GetLearningUnit()?.lessonLevelUnitData;

                // Read before the reward-unit check. A null examination throws here and ends in
                // the catch block.
                var isReceive = goldProxy.IsGoldReceived(currentCalcul.SourceId, currentCalcul.BusinessKey);
                if (unitData != null && unitData != null && lessonProxy.IsGoldRewardUnit(unitData))
                {
                    double calculateCount = 0.0;
                    var questions = currentCalcul.questions;
                    foreach (var item in questions)
                    {
                        //只计算答对的标签
                        if (item.IsRight == 1)
                        {
                            // Passing false here, unlike the true used by GetGoldTargetCount, is
                            // the flag this reward total uses for each correct item.
                            calculateCount += goldProxy.model.GetQuestionBaseCount(item, false);
                        }
                    }

                    var weights = goldProxy.model.GetQuestionRule("QUICK_ANSWER")?.behaviorWeights;
                    var isAllCorrectAtOnce = IsAllCorrectAtOnce(currentCalcul);
                    if (weights != null)
                    {
                        // With no rule weights the raw sum is used unchanged.
                        calculateCount *= isAllCorrectAtOnce ? weights.allCorrectWeight : weights.baseWeight;
                    }

                    // 计算闯关时间奖励金币数
                    var remainingSecond = CurQuestion.leftTime;  
                    // More than 30 seconds left earns 1.5 times the seconds, capped at 90.
                    // Example: 40 gives 60, exactly 30 stays 30, and 70 becomes 105, capped to 90.
                    var tmpTime = remainingSecond > 30 ? remainingSecond * 1.5f : remainingSecond;
                    tmpTime = Mathf.Min(tmpTime, 90);
                    var timeGoldInt = Mathf.Clamp((int)Math.Ceiling(tmpTime), 0, 90);
                    // The question gold is rounded up separately, so the popup's coinNum leaves
                    // out the time bonus, which is added later by ShowQuickTimeGold.
                    var goldInt = (int)Math.Ceiling(calculateCount);

                    var examData = new JsonData();
                    examData["page"] = "question";
                    examData["coinNum"] = goldInt;
                    examData["received"] = isReceive;
                    examData["isAllCorrectAtOnce"] = isAllCorrectAtOnce;
                    examData["numAnim"] = true;
                    
                    //记录行为附加的闯关时间奖励
                    var quickAnswerExamGamePlay = currentCalcul.examGamePlay as QuickAnswerExamGamePlay;
                    if (quickAnswerExamGamePlay != null)
                    {
                        quickAnswerExamGamePlay.timeBonusGold = timeGoldInt;
                    }
                    
                    GoldLog.Log(examData.ToJson());
                    
                    // The popup runs this after its coin animation to count from goldInt up to
                    // goldInt + timeGoldInt.
                    Func<FSTask> afterCoinIn = () => ShowQuickTimeGold(goldInt, timeGoldInt);
                    // No bonus animation when the gold was already received or there is no
                    // question gold.
                    if (isReceive || goldInt <= 0)
                        afterCoinIn = null;

                    await VeryFacade.Instance.ShowWindowAsync("PopupGoldReward.QuestionGold", new object[] {
                        examData,
                        null,
                        afterCoinIn
                    });
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[QuickQAController] CheckAndShowGetGold() Exception: {e.Message}");
            }
        }
        
        /// <summary>
        /// Bonus step run by the reward popup: after half a second the progress bar fades while
        /// bar_red follows it, and the popup's gold label counts up by the time bonus. The final
        /// 1.5 s wait keeps the popup waiting until the count animation has had time to play.
        /// </summary>
        private async FSTask ShowQuickTimeGold(int goldInt, int timeGoldInt)
        {
            await FSTask.Delay(500);
            
            // The start value is the bar's current 0..100 value, tweened to 0 and applied to the
            // bar's alpha.
            GTween.To((float)gProgressBar.value, 0f, 1.0f)
                .SetTarget(gProgressBar, TweenPropType.Alpha)
                .OnUpdate(t => {
                    gBarRed.width = gProgressBar.GetChild("bar").width;
                })
                .OnComplete(() => {
                });
            
            var mediator = VeryFacade.Instance.RetrieveMediator("PopupGoldRewardMediator") as PopupGoldRewardMediator;
            var goldLabel = mediator.GetGoldLabel();
            // Counts from goldInt to goldInt + timeGoldInt in 30 steps. The coin sound plays only
            // on frames divisible by 3, which thins the repeats.
            UIUtil.PlayNumberChangeAnim(goldLabel,"+{0}", goldInt, goldInt + timeGoldInt, 30, null,
                () => { if (Time.frameCount % 3 == 0) AudioModule.PlaySound("audio/goldReward/gold.mp3"); });
            await FSTask.Delay(1500);
        }

        /// <summary>
        /// The call order matters. The top bar provides topList, OnCreateTimeInfo provides
        /// limitTime and the timer widgets, and OnCreateChoiceCom provides the layout roots;
        /// PrepareData uses all of them when it shows the first question.
        /// </summary>
        public void OnRegister(object[] args)
        {
            OnCreateTopBar();
            OnCreateTimeInfo();
            OnCreateChoiceCom();
            OnCreateAni();
            PrepareData(args);
        }

        /// <summary>
        /// Builds a QuestionTopItem for each quiz question and resumes at the first one without an
        /// answer. If every question is answered, all are reset and the quiz starts over. It then
        /// locks later items, shows the current question and hooks the per-frame update.
        /// </summary>
        void PrepareData(object[] arg)
        {
            if (questions == null)
            {
                questions = new List<QuestionTopItem>();
            }
            else {
                questions.Clear();
            }
            
            // With no questions the list stays empty, curQuestionIndex becomes -1 and no question
            // is shown.
            if (mCourseProxy.CurQuickQAQuestions != null)
            {
                int count = mCourseProxy.CurQuickQAQuestions.Length;
                for (int i = 0; i < count; i++)
                {
                    QuestionTopItem item = new QuestionTopItem();
                    item.question = mCourseProxy.CurQuickQAQuestions[i];
                    item.leftTime = limitTime;
                    item.totalTime = limitTime;
                    item.questionTitle = item.question.stem;
                    item.IsFindError = false;
                    
                    // A FindErrorTemplate marks the item as find-the-error and takes its error
                    // count and stem text from the template's info, instead of the question stem.
                    var template = item.question.template as FindErrorTemplate;
                    if (template != null) {
                        item.errorNum = template.mortonInfo.totalErrorCount;
                        item.IsFindError = true;
                        item.questionTitle = template.mortonInfo.stemContent;
                    }
                    questions.Add(item);
                }
            }
            else
            {
                HotLog.Error("mCourseProxy.CurExamQuestions is null");
            }

            if (questions.Count > 0) {
                curQuestionIndex = -1;

                for (int i = 0; i < questions.Count; i++)
                {
                    if (!questions[i].question.HasAnswer)
                    {
                        curQuestionIndex = i;
                        break;
                    }
                }

                // No unanswered question was found. Every question is reset, and the last finish
                // cost time is zeroed so the replay starts from scratch.
                if (curQuestionIndex == -1)
                {
                    curQuestionIndex = 0;
                    for (int i = 0; i < questions.Count; i++)
                    {
                        questions[i].question.ResetAll();
                        questions[i].FirstExposure = true;
                    }
                    
                    ((mCourseProxy.LearningProxy.ActionObject as Examination)!).CostSecLastFinish = 0;
                }
                // Items after the current one are locked, and the current and later ones count as
                // first exposure. Example: resuming at index 2 of 5 locks 3 and 4.
                for (int i = 0; i < questions.Count; i++)
                {
                    questions[i].locked = i > curQuestionIndex;
                    questions[i].FirstExposure = i >= curQuestionIndex;
                }
            }
            else
            {
                curQuestionIndex = -1;
            }


            // numItems is set before selectedIndex, so the list has its items when the selection
            // is applied.
            topList.numItems = questions.Count;
            if (curQuestionIndex != -1) {
                topList.selectedIndex = curQuestionIndex;
                topList.ScrollToView(topList.selectedIndex);
                RefreshQuestion();
                // Not awaited; the count-in runs alongside the four-tick ExamStartTimeWait that
                // holds back the first countdown.
                StartAnimation();
            }
            
            // Subscribed only here and removed in Dispose.
            AppModule.onUpdate += OnUpdate;
         }

        /// <summary>
        /// Returns null when the index is -1 or past the end, which the guards in ShowChoice and
        /// the layout methods check for.
        /// </summary>
        private QuestionTopItem CurQuestion
        {
            get
            {
                if (curQuestionIndex >= 0 && curQuestionIndex < questions.Count)
                    return questions[curQuestionIndex];
                return null;
            }
        }

        /// <summary>
        /// Finds the canvas before building the layout roots, because InitQuestionLayoutRoots reads
        /// children from it.
        /// </summary>
        private void OnCreateChoiceCom()
        {
            canvas = quickQAView.GetChild("canvas").asCom;
            InitQuestionLayoutRoots();
        }


        /// <summary>
        /// Creates image-based or code-based find-the-error content in the current content root,
        /// based on the template's display mode. It wires the click result and completion callbacks
        /// before applying the config.
        /// </summary>
        void ShowFindError()
        {
            var mortonInfo = ((CurQuestion.question.template as FindErrorTemplate)!).mortonInfo;
            FindErrorDisplayMode displayMode = mortonInfo.displayMode;
            if (displayMode == FindErrorDisplayMode.IMAGE)
            {
                baseFindErrorContent = new ImageFindErrorContent(questionContentRoot); 
            }
            else
            {
                baseFindErrorContent = new CodeFindErrorContent(questionContentRoot);
            }

            baseFindErrorContent.OnResult = FindErrorOnResult;
            baseFindErrorContent.OnComplete = FindErrorOnComplete;
            baseFindErrorContent.SetConfig(mortonInfo);
        }
        
        /// <summary>
        /// Handles one click on find-the-error content. A foundCount of 0 is a miss; a positive
        /// count records the first hit id and index and adds to the found tally. The result then
        /// goes through CheckAnswerRight, tracking, and both commit calls.
        /// </summary>
        private void FindErrorOnResult(int foundCount, List<string> ids, List<int> indices )
        {
            var findErrorIndex = String.Empty;
            int findIndex = 0;
            if (foundCount == 0) // 没点中错误区域
            {
                HotLog.Debug($"{TAG} 没点中错误区域哦");
            } else if (foundCount > 0) { //　点中错误区域，找到了多少处错误。
                HotLog.Debug($"{TAG} 找到了 {foundCount} 处错误！" + ids[0]);
                findErrorIndex = ids[0];
                findIndex = indices[0];
                // Added before CheckAnswerRight, so the all-errors-found comparison includes this
                // click.
                CurQuestion.hasGetErrorNum += foundCount;
            }
            
            CheckAnswerRight(foundCount > 0);
            // Whole seconds since the previous click or since the question's timer was set.
            // Example: 12.4 then 15.9 gives 3.
            int duration = (int)(Time.realtimeSinceStartup - CurQuestion.lastClickTime);
            CurQuestion.lastClickTime = Time.realtimeSinceStartup;
            TrackFindErrorEvent(duration, foundCount > 0 ,findErrorIndex, baseFindErrorContent._questionFindError.GetIndexById(findErrorIndex));
            // Commits the hit index and 1 or 0 to the template, then passes the template's answer
            // on to the question as an answering event. mTemplate must have been set by
            // OnFeedbackRegister for this question.
            mTemplate.CommitAnswer(findIndex, foundCount > 0 ? 1 : 0);
            CurQuestion.question.CommitAnswer(mTemplate.Answer, EventBuilder.EventType.Answering);
        }

        private void FindErrorOnComplete()
        {
            HotLog.Debug($"[QuestionFindError] 恭喜！所有图片错误已找完");
        }
        
        /// <summary>
        /// Picks the layout from the question's template config, builds the content in the matching
        /// root, hooks the ready and scroll callbacks and renders.
        /// </summary>
        void ShowChoice()
        {
            if (CurQuestion == null) return;

            var question = CurQuestion.question;

            var layOutType = GetQuestionLayOutType(question);
            ApplyLayOutVisibility(layOutType);

            if (_layOutType == QuestionLayOutType.HORIZONTAL)
            {
                RefreshLayoutLeftRight();
            }
            else if (_layOutType == QuestionLayOutType.VERTICAL)
            {
                RefreshLayoutUpDown();
            }
            else
            {
                ShowChoiceClassic();
            }

            if (questionContent != null)
            {
                questionContent.OnAnswerReady = OnAnswerReady;
                questionContent.OnShowScrollDown = OnShowScrollDown;
                questionContent.Render();
                if (_layOutType == QuestionLayOutType.Default)
                {
                    // In the classic layout qTitle already shows the question stem, so the
                    // content's own stem is hidden.
                    questionContent.SetStemShow(false);
                }
            }
        }

        /// <summary>
        /// Shows the current item: it updates the class view controller, restarts the countdown and
        /// title, and disposes the previous content, audio and feedback. Then it builds either
        /// find-the-error content with its voice and feedback, or choice content with the stem
        /// audio.
        /// </summary>
        void RefreshQuestion()
        {
            mClassViewController.question = CurQuestion.question;
            mClassViewController.OnRegister(null);
            mClassViewController.SetIMBtnPosition(new Vector3(
                mClassViewController.BtnIm.position.x, GRoot.inst.height * 0.6f, 0));
            // This restarts the one-second timer, so each refresh also removes the previous timer.
            SetLeftTime(CurQuestion);
            qTitle.text = CurQuestion.questionTitle;
            
            if (questionContent != null)
            {
                // Events are detached before disposal so the old content cannot call
                // OnContentSizeChanged.
                DetachQuestionContentEvents();
                questionContent.Dispose(true);
                questionContent = null;
            }

            // Resets to the classic layout. ShowChoice then applies the question's own layout;
            // find-the-error questions keep the classic root.
            ApplyLayOutVisibility(QuestionLayOutType.Default);

           
            if (baseFindErrorContent != null)
            {
                baseFindErrorContent.Dispose();
                baseFindErrorContent = null;
            }
            StopAudio();
            OnFeedbackRemove();
            // Find-the-error content always goes into the classic root, with both alternative
            // layout roots hidden.
            if (CurQuestion.IsFindError) {
                _classicContentRoot.visible = true;
                _leftRightContentRoot.visible = false;
                _upDownContentRoot.visible = false;
                questionContentRoot = _classicContentRoot;
                ShowFindError();
                
                var mortonInfo = ((CurQuestion.question.template as FindErrorTemplate)!).mortonInfo;
                CreateVoice(mortonInfo.markAudio, mortonInfo.autoPlay);
                OnFeedbackRegister(CurQuestion.question.template as FindErrorTemplate);
                
            } else {
                ShowChoice();
                CreateVoice(CurQuestion.question.stemAudio, true);
            }
           
            // Only choice questions use the submit button.
            btnSubmit.visible = !CurQuestion.IsFindError;
            // The next button is hidden on the last question; in that case OnNext is reached only
            // through the timer.
            if (curQuestionIndex >= questions.Count - 1)
            {
                btnNext.visible = false;
            }

            UpdateBackground();
            
            this.UpdateDifficulty(CurQuestion.question);
            this.UpdateGold(CurQuestion.question);
        }

        private void OnAnswerReady(bool ready)
        {
            if (isAnswerMode) return;
        }
        
        private void OnShowScrollDown(bool show)
        {
         }
        void UpdateBackground()
        {
            
            if (CurQuestion != null)
            {
                return;
            }
        }

        private Vector2I backgroundSize;
        
        
        /// <summary>
        /// Runs every frame: it updates the question content, refits the background when its source
        /// size changes, and updates the feedback logic.
        /// </summary>
        private void OnUpdate()
        {
            if (questionContent != null)
            {
                questionContent.Update();
            }

            if (CurQuestion != null && CurQuestion.question.backgroundRes != null && questionBgLoader != null)
            {
                // Refits only when the loaded image size differs from the size used last time, not
                // on every frame.
                if (backgroundSize.x != questionBgLoader.sourceWidth || backgroundSize.y != questionBgLoader.sourceHeight)
                {
                    backgroundSize.x = questionBgLoader.sourceWidth;
                    backgroundSize.y = questionBgLoader.sourceHeight;
                
                    UIContentScaler contentScaler = Stage.inst.gameObject.GetComponent<UIContentScaler>();
                    float spaceAspectRatio = (float) backgroundSize.x / backgroundSize.y;
                    float designAspectRatio = (float)contentScaler.designResolutionX / contentScaler.designResolutionY;
                    // An image wider than the design ratio is scaled to match height, otherwise to
                    // match width. Example: 2400×1080 (2.22) against 1920×1080 (1.78) matches
                    // height.
                    if (spaceAspectRatio > designAspectRatio) {
                        //横向撑满
                        questionBgLoader.fill = FillType.ScaleMatchHeight;
                    } else {
                        //纵向撑满
                        questionBgLoader.fill = FillType.ScaleMatchWidth;
                    }
                }
            }
            
            mFeedbackLogic?.Update();
        }

        /// <summary>
        /// Binds the top bar buttons, the question-number list and the voice button. The exit
        /// control shows page 0 on mobile platforms and page 1 elsewhere.
        /// </summary>
        void OnCreateTopBar()
        {
            topBar = quickQAView.GetChild("topbar").asCom;
            var btnChooseStage = topBar.GetChild("btnChooseStage").asButton;
            btnChooseStage.onClick.Add(OnChooseStageButtonClicked);

            btnExit = topBar.GetChild("btnExit").asButton;
            btnExit.onClick.Add(OnExitButtonClicked);

            existExitCtrl = topBar.GetController("existExit");
            existExitCtrl.selectedIndex = UnityEngine.Application.isMobilePlatform ? 0 : 1;

            var controller = quickQAView.GetController("isShow");
            controller.selectedIndex = 1;

            topList = topBar.GetChild("numItem").asList;
            topList.itemRenderer = RenderQuestionButton;
            topList.onClickItem.Add(OnClickQuestion);
            _audioButton = quickQAView.GetChildByPath("questionBoard.btnVoice").asButton;
            _audioSpeakerCtrl = _audioButton.GetController("speaker");
            _audioButton.onClick.Add(OnAudioButtonClicked);

            if (mAppProxy == null)
            {
                mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            }

            // Stage selection is hidden during a live course.
            btnChooseStage.visible = !mAppProxy.isInLiveCourse;
        }

        private void OnExitButtonClicked()
        {
            VeryFacade.Instance.SendNotification("EVT_EXIT_CLASSROOM");
        }

        private EventAudio _eventAudio;
        /// <summary>
        /// Replaces any previous voice with a new EventAudio for the given resource. On the first
        /// question autoplay waits ExamStartTimeWait seconds, which RefreshQuestion reaches before
        /// the first tick, so it is 4 s, timed after the count-in. Callers do not await it.
        /// </summary>
        private async FSTask CreateVoice(IOnlineRes audio, bool autoPlay)
        {
            if (_eventAudio != null)
            {
                _eventAudio.Dispose();
                _eventAudio = null;
            }
            
            if (audio != null)
            {
                _eventAudio = new EventAudio(audio);

                // play audio
                if (autoPlay)
                {
                    // Only the first question waits; later questions start their audio at once.
                    if (curQuestionIndex == 0)
                    {
                        await FSTask.Delay(ExamStartTimeWait * 1000);
                    }
                    PlayAudio();
                }
                mCourseProxy.LearningProxy.TrackCodingMortonVoiceButtonShow();
            }
            
            // Runs even when audio is null, so the button hides for questions with no voice.
            UpdateVoiceButtonVisibility();
        }

        /// <summary>
        /// The button shows only when a voice exists, and not for a choice question in the
        /// horizontal or vertical layout.
        /// </summary>
        private void UpdateVoiceButtonVisibility()
        {
            var isHorizontalChoice = CurQuestion != null
                && !CurQuestion.IsFindError
                && _layOutType != QuestionLayOutType.Default;
            _audioButton.visible = _eventAudio != null && !isHorizontalChoice;
        }
        /// <summary>
        /// Toggles the voice: playing, or _enableAudio being false, stops it; otherwise it plays.
        /// Clicks are ignored while the screen is locked or when no voice exists.
        /// </summary>
        private void OnAudioButtonClicked()
        {
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (courseProxy.lockScreenData.LockScreen)
                return;
            
            if (_eventAudio == null)
                return;
            mCourseProxy.LearningProxy.TrackCodingMortonVoiceButtonClick(_eventAudio.playing ? "stop" : "start");
            // The tracking call above has already logged "stop" or "start" from the state before
            // the toggle.
            if (_eventAudio.playing || !_enableAudio)
                StopAudio();
            else
                PlayAudio();
        }

        private bool _enableAudio = true;

        /// <summary>
        /// Sets the speaker controller to "on" and stops the feedback logic's audio, so only the
        /// question voice plays.
        /// </summary>
        public void PlayAudio()
        {
            _audioSpeakerCtrl.SetSelectedPage("on");
            _eventAudio?.Play();
            mFeedbackLogic?.StopAudio();
        }

        /// <summary>
        /// Sets the speaker to "off" and stops both sources. RefreshQuestion and Dispose call this
        /// to end playback when the question changes.
        /// </summary>
        public void StopAudio()
        {
            _audioSpeakerCtrl.SetSelectedPage("off");
            _eventAudio?.Stop();
            mFeedbackLogic?.StopAudio();
        }

        private GComponent topBar;
        private GButton btnExit;
        private Controller existExitCtrl;
        private GComponent _audioButton;
        private Controller _audioSpeakerCtrl;
        private GList topList;
        private float _topListOriginWidth;

        private List<QuestionTopItem> questions;

        /// <summary>
        /// Labels each button from 1. State page 1 means locked; for unlocked items page 0 is the
        /// current one, 2 is right and 3 is not right.
        /// </summary>
        private void RenderQuestionButton(int index, GObject item)
        {
            item.asButton.text = (index + 1).ToString();
            
            var qi = questions[index];
            var controller = item.asCom.GetController("state");

            if (!qi.locked)
            {
                if (curQuestionIndex == index)
                {
                    controller.selectedIndex = 0;
                }
                else {
                    controller.selectedIndex = qi.IsRight ? 2 : 3;
                }
                
            }
            else
            {
                controller.selectedIndex = 1;
            }
            // Touch is switched off on every rendered button.
            item.asButton.touchable = false;
        }

        /// <summary>
        /// Switches to the list's selected question and ignores a reselect of the current one.
        /// </summary>
        private void OnClickQuestion()
        {
            if (curQuestionIndex == topList.selectedIndex)
                return;

            curQuestionIndex = topList.selectedIndex;
            RefreshQuestion();
        }

        /// <summary>
        /// Students in a live course only get a hint. Otherwise the IM view is closed, the node
        /// list is tracked, the video is paused, and the awaited popup result is used as the target
        /// scene id.
        /// </summary>
        private async void OnChooseStageButtonClicked()
        {
            if (mAppProxy.isInLiveCourse && mAppProxy.isStudent)
            {
                VeryFacade.Instance.ShowHint("直播课中无法选关");
                return;
            }

            VeryFacade.Instance.SendNotification("CLOSE_IM_VIEW");
            mCourseProxy.LearningProxy.TrackClassNodeListShowProperties();
            mCourseProxy.LearningProxy.TrackClassNodeListClickEvent();
            
            mCourseProxy.Player?.SetVideoPaused(true);
            
            // Only a positive id leads to a jump.
            var sceneId = await VeryFacade.Instance.ShowWindowAsync("PopupScratchJumpScene.Main");

            HotLog.LogTrack(TAG, "ShowSceneMenuAsync click sceneId: " + sceneId);
            if (sceneId > 0)
            {
                Jump2Scene(sceneId);
            }
        }

        

        /// <summary>
        /// Leaves the quiz for another scene. It records the jump, prepares the transition texture,
        /// stores the current question for resuming, hides the window and finishes the quiz as a
        /// jump. The eye-protection view may come first, and the scene changes after the end of the
        /// frame.
        /// </summary>
        public async void Jump2Scene(int sceneId, bool forceEnd = false)
        {
            mCourseProxy.LearningProxy.offlineClassData.OnJump2Scene(sceneId);

            var actionObject = mCourseProxy.LearningProxy.ActionObject;
            await AVGStage.Instance.PrepareTexture4TransitionAsync(actionObject);
            // 记录上次练习题目
            mCourseProxy.CurQuickQAQuestion = CurQuestion.question;
            
            Window.Hide();
            await FSTask.Delay(200);
            mCourseProxy.FinishQuickQA(true);

            // The eye-protection view is skipped when forceEnd is set, and only shown while that
            // feature is active.
            if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active && !forceEnd) {
                await EyeProtection.Instance.ShowEyeProtectionView(true, true, mCourseProxy.LearningProxy.ActionObject);
            }

            // Waits one frame end, so the hide and finish steps are done before JumpScene runs.
            await new WaitForEndOfFrame().AsTask();

            mCourseProxy.JumpScene(sceneId, forceEnd, false);
        }

        public void SetVisible(bool isShow)
        {
            var controller = quickQAView.GetController("isShow");
           
            controller.selectedIndex = isShow ? 1 : 0;
        }
        /// <summary>
        /// Only the "MsgBoxOkCancel.Common" popup pauses the countdown: isNeedPauseTime follows its
        /// shown state.
        /// </summary>
        public void HandlePopupShow(UIPopup popup ,bool show)
        {
            if(popup.ViewName.Equals("MsgBoxOkCancel.Common"))
            {
                isNeedPauseTime = show;
            }
        }

        /// <summary>
        /// Sends the find-the-error click through the learning proxy, which is cast to
        /// MortonLearningProxy.
        /// </summary>
        void TrackFindErrorEvent(int duration, bool isRight, string hotZoneId = "", int hotZoneIndex = -1)
        {
            var proxy = mCourseProxy.LearningProxy as MortonLearningProxy;
            proxy.TrackFindErrorEvent(duration, isRight, hotZoneId, hotZoneIndex);
        }
        
        /// <summary>
        /// Reports an End learning event with a fresh snapshot. Unlike isFinish, it adds no
        /// behaviorInfo.
        /// </summary>
        void SendLearningEvent()
        {
            var ao = mCourseProxy.LearningProxy.ActionObject;

            mCourseProxy.LearningProxy?.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.End, ao.SourceType,
                ao.SourceId, ao.ParentType, ao.ParentId, ao.GetSnapshot(ao.currentState)));
        }
        
        private void SyncRedBarWidth(GTweener t) {
            gBarRed.width = gProgressBar.GetChild("bar").width;
        }
    }
}
