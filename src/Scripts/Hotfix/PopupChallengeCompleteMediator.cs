/*
 * Runs the popup shown when a challenge is finished, choosing between a plain countdown view and a
 * treasure-box progress view. OnCreate caches the child components once. OnRegister reads the
 * arguments and picks a view from the current chapter's reward data. The simple view plays its pop
 * transition and then CountDown. The treasure view animates a progress bar and, on the end node
 * with an unclaimed reward, grants coins and hides after the coin animation; otherwise it also
 * ends in CountDown.
 */
using System;
using FairyGUI;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupChallengeComplete.Morton")]
    public class PopupChallengeCompleteMediator : VeryMediator
    {
        public override string MediatorName
        {
            get { return "PopupChallengeCompleteMediator"; }
        }

        protected PopupWindow Window
        {
            get { return ViewComponent as PopupWindow; }
        }

        private GComponent _challengeWindow1;
        private GComponent _challengeWindow2;
        protected AnimContentController _animContentCtrl;
        /// <summary>
        /// Its pages "simple" and "treasureBox" pair with _challengeWindow2 and _challengeWindow1,
        /// and CountDown reads the selected page to find which window holds the countdown text.
        /// </summary>
        private Controller _windowTypeCtl;

        protected LessonProxy _lessonProxy;
        protected GComponent _coinNumWidget;
        private bool _isCommitHomework;
        private string _titleText;
        /// <summary>
        /// Kept so CountDown can run the caller's onCountDownCompleted hook; it stays null when the
        /// positional argument form is used.
        /// </summary>
        private PopupChallengeCompleteArgs _popupArgs;

        override public void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            // Replaces the default show animation with a no-op, so the window appears at once.
            Window.onShowAnimation = (pop) => { };
            ViewComponent.MakeFullScreen();

            _challengeWindow1 = Window.contentPane.GetChild("challengeWindow1").asCom;
            _challengeWindow2 = Window.contentPane.GetChild("challengeWindow2").asCom;
            _windowTypeCtl = Window.contentPane.GetController("windowType");
            _coinNumWidget = Window.contentPane.GetChild("coinNumWidget").asCom;
        }

        override public async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            try
            {
                // Cleared before parsing, so an argument that is left out gives an empty title and
                // no hook.
                _titleText = string.Empty;
                _popupArgs = null;
                _coinNumWidget.visible = false;
                _lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                GoldRewardDataItem goldReward = null;
                // Two argument forms are accepted: a PopupChallengeCompleteArgs object, or
                // positional [GoldRewardDataItem, bool isHomework, string title], where trailing
                // items may be left off.
                if (args != null && args.Length > 0 && args[0] is PopupChallengeCompleteArgs popupArgs)
                {
                    _popupArgs = popupArgs;
                    goldReward = popupArgs.goldReward;
                    _isCommitHomework = popupArgs.isHomework;
                    _titleText = popupArgs.titleText;
                }
                else if (args != null && args.Length > 0)
                {
                    // A first element of another type yields a null goldReward, which later forces
                    // the simple view.
                    goldReward = args[0] as GoldRewardDataItem;
                    if (args.Length > 1)
                        _isCommitHomework = (bool)args[1];
                    if (args.Length > 2)
                        _titleText = (string)args[2];
                }

                CourseProxy courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                MortonLearningProxy learningProxy = courseProxy.LearningProxy;
                ChallengeReward curReward = goldReward?.GetReward(courseProxy.CurChapterId);
                // The treasure box is shown only for a visible chapter whose reward exists and was
                // hit; any one of hidden, no reward or not hit selects the simple view.
                bool simple = learningProxy.ChapterData.hide || curReward == null || !curReward.isHit;
                _windowTypeCtl.SetSelectedPage(simple ? "simple" : "treasureBox");
                GComponent windowRoot = simple ? _challengeWindow2 : _challengeWindow1;
                GTextField countDownTxt = windowRoot.GetChild("countDown").asTextField;
                countDownTxt.visible = false;

                if (_windowTypeCtl.selectedPage == "treasureBox")
                {
                    InitTreasureBoxWindow(goldReward);
                }
                else
                {
                    _challengeWindow2.GetController("isHomework").SetSelectedPage(_isCommitHomework ? "true" : "false");
                    Transition popTransition = Window.contentPane.GetTransition("t0");
                    popTransition.Stop();
                    // Stopping first restarts t0 from its beginning, and the countdown starts only
                    // when the transition completes.
                    popTransition.Play(() => { CountDown(); });
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(MediatorName + " OnRegister exception " + e.Message);
                CountDown();
            }
        }
        
        /// <summary>
        /// Expects a non-null goldReward; OnRegister calls this only when a reward for the current
        /// chapter was found. It shows the coin counter, then moves the bar from the last node's
        /// percentage to the current one, with curIndex and total placing it among the reward
        /// boxes.
        /// </summary>
        protected async void InitTreasureBoxWindow(GoldRewardDataItem goldReward)
        {
            HomepageProxy homeProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            HomepageUserProfile userProfile = homeProxy.model.Get<HomepageUserProfile>();
            _coinNumWidget.visible = true;
            NumSlotWidget numSlotWidget = new NumSlotWidget(_coinNumWidget.GetChild("numSlot").asCom);
            numSlotWidget.SetNum(userProfile.coin);
            
            CourseProxy courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            MortonLearningProxy learningProxy = courseProxy.LearningProxy;
            int chapterId = courseProxy.CurChapterId;
            int curIndex = goldReward.IndexOf(chapterId);
            int total = goldReward.challengeRewards.Count;

            double oldPercent = learningProxy.nodesLearnPercent.lastNodePercent;
            double curPercent = learningProxy.nodesLearnPercent.currentNodePercent;
            ChallengeReward curReward = goldReward.GetReward(chapterId);

            _animContentCtrl = new AnimContentController(_challengeWindow1, numSlotWidget,
                boxIndex => goldReward.challengeRewards[boxIndex].isReceived);
            bool isEnd = learningProxy.nodesLearnPercent.isEndNode;
            _animContentCtrl.SetCoinNum(curReward.coinNum);
            _animContentCtrl.InitTitle(curIndex, total, isEnd, _isCommitHomework);
            if (!string.IsNullOrEmpty(_titleText))
            {
                _animContentCtrl.SetTitle(_titleText);
            }
            // Clamps the start so the bar does not run backwards: old 0.8 and current 0.5 give a
            // start of 0.5.
            oldPercent = oldPercent < curPercent ? oldPercent : curPercent;
            _animContentCtrl.SetPercent(curIndex, total, oldPercent, 0);
            await FSTask.Delay(250);
            await AudioUtil.PlaySound("audio/goldReward/进度条增长.mp3");
            _animContentCtrl.SetPercent(curIndex, total, curPercent, oldPercent, true, async progressCom =>
            {
                GProgressBar bar = progressCom.GetChild("bar").asProgress;
                // Coins are granted only on the end node and once per reward: isReceived is set
                // before the coins are added, so finishing again with the same reward takes the
                // countdown branch.
                if (curReward != null && isEnd && !curReward.isReceived)
                {
                    curReward.isReceived = true;
                    userProfile.AddCoin(curReward.coinNum, MediatorName);
                    await AudioUtil.PlaySound("audio/goldReward/进度弹窗获取礼盒.mp3");
                    _animContentCtrl.PlayOpenAnim(progressCom);
                    // Runs when the controller reports the coin receive is done; it rolls the
                    // counter to the new balance, pulses the widget, waits 2 s and hides without a
                    // countdown.
                    _animContentCtrl.ReceiveCoinEndCallback = async () =>
                    {
                        await AudioUtil.PlaySound("audio/goldReward/增加金币.mp3");
                        numSlotWidget.SetNum(userProfile.coin, true);
                        _coinNumWidget.GetTransition("scale").Play();
                        await FSTask.Delay(2000);
                        Window.Hide();
                    };
                }
                else
                {
                    CountDown();
                }
            });
        }
        
        override public void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            // Only the treasure-box view creates this controller, so it can already be null here.
            _animContentCtrl?.Dispose();
            _animContentCtrl = null;
        }

        private static readonly string[] notificationInterests = new string[] {};

        override public string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        override public void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }

        /// <summary>
        /// Must run after OnRegister has set the window type, since that decides which window's
        /// text is used. It counts 3, 2, 1 at one-second steps, then awaits the optional hook with
        /// that window, so the hook can finish its own work before Hide.
        /// </summary>
        public async void CountDown()
        {
            GComponent windowRoot = _windowTypeCtl.selectedPage == "simple" ? _challengeWindow2 : _challengeWindow1;
            GTextField countDownTxt = windowRoot.GetChild("countDown").asTextField;
            countDownTxt.visible = true;

            countDownTxt.text = "3秒后进入下一关";
            await FSTask.Delay(1000);
            countDownTxt.text = "2秒后进入下一关";
            await FSTask.Delay(1000);
            countDownTxt.text = "1秒后进入下一关";
            await FSTask.Delay(1000);
            if (_popupArgs?.onCountDownCompleted != null)
            {
                await _popupArgs.onCountDownCompleted.Invoke(windowRoot);
            }

            Window.Hide();
        }
    }
}
