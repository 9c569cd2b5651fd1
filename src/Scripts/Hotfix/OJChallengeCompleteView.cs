/*
 * Shows the result page after an OJ challenge: it fills the time, memory, case and result text,
 * then either plays a treasure sequence or counts down. The gold controller chooses the path. With
 * a hit reward for the current chapter, the page shows the coin count and animates a progress bar
 * from the last to the current percent. At an end node with an unreceived reward, a box-opening
 * animation adds the coins and calls the gold callback. Otherwise a three-second countdown ends
 * with the countdown callback, and Dispose releases the animation controller.
 */
using FairyGUI.Utils;
using FairyGUI;
using Scripts.Hotfix.Proxies;
using System;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;
using UnityEngine.UI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Input for the page; either field may be null, and a null params object or a missing reward
    /// leads to the countdown path.
    /// </summary>
    public class OJCompleteParams
    {
        public CodeCommonErrorInfo codeCommonErrorInfo;
        public GoldRewardDataItem goldReward;
    }
    /// <summary>
    /// OJ挑战关完成页面
    /// </summary>
    public class OJChallengeCompleteView
    {
        const string TAG = "[OJChallengeCompleteView]";

        GComponent _viewCom;
        protected AnimContentController _animContentCtrl;
        protected LessonProxy _lessonProxy;
        OJCompleteParams _ojCompleteParams;
        System.Action _goldAnimFinishCallback;
        System.Action _countDownEndCallback;
        GComponent _coinNumView;

        private VeryFacade Facade { get { return VeryFacade.Instance; } }

        public OJChallengeCompleteView(GComponent view, OJCompleteParams ojCompleteParams, GComponent coinNumView, System.Action goldAnimCallback, System.Action coutDownCallback)
        {
            this._viewCom = view;
            this._ojCompleteParams = ojCompleteParams;
            this._coinNumView = coinNumView;
            this._goldAnimFinishCallback = goldAnimCallback;
            this._countDownEndCallback = coutDownCallback;

            // Init is async void, so the constructor returns once Init reaches its first await.
            Init();
        }

        public async void Init()
        {
            try
            {
                _lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;

                #region 成功面板部分
                SetSuccessBox(_ojCompleteParams?.codeCommonErrorInfo);
                #endregion


                #region 动画部分：（墨豆动画、金豆动画、进度条动画）

                // 获得当前章节对应的宝藏（金豆）
                var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                ChallengeReward curReward = _ojCompleteParams?.goldReward?.GetReward(courseProxy.CurChapterId);

                // Example: with params present but GetReward returning a reward whose isHit is
                // false, noGold is true, the page becomes "false" and the countdown starts after
                // 0.5 s.
                bool noGold = _ojCompleteParams == null ||
                             curReward == null ||
                             !curReward.isHit;
                var goldCtl = _viewCom.GetController("gold");
                goldCtl.SetSelectedPage(noGold ? "false" : "true");

                if (goldCtl.selectedPage == "true")
                {
                    // 这个界面的效果如下：
                    // 完成挑战后打开这个界面，要显示：墨豆数量 + 过关时间过关内存 + 宝藏
                    // 打开宝藏的方法是：每次点击/5秒后自动打开 + 金豆飞出墨豆数量增加（带数字+1动画）
                    InitTreasureBoxWindow(_ojCompleteParams.goldReward);
                }
                else
                {
                    await FSTask.Delay(500);
                    CountDown();
                }

                #endregion
            }
            catch (Exception e)
            {
                Debug.LogError($"{TAG} OnRegister exception {e.Message}");
            }

        }

        private void SetSuccessBox(CodeCommonErrorInfo pei)
        {
            // Without error info the text fields and the pass sound are left untouched.
            if (pei == null) return;

            var timeAndMem_text = _viewCom.GetChild("timeAndMem_text").asTextField;
            timeAndMem_text.text = pei.timeCost + "/" + pei.memoryCost;
            var casePass_text = _viewCom.GetChild("casePass_text").asTextField;
            casePass_text.text = pei.passCaseCount.ToString() + "/" + pei.caseCount.ToString();
            var result_text = _viewCom.GetChild("result_text").asTextField;
            result_text.text = PythonSoftUtil.GetResultShow(pei.result);

            AudioModule.PlaySound("audio/sb3Pass.mp3");
        }

        /// <summary>
        /// 初始化宝藏箱子数据
        /// </summary>
        /// <param name="goldRewards">算法题的赏金奖励，所有的数据</param>
        /// <returns></returns>
        protected async void InitTreasureBoxWindow(GoldRewardDataItem goldRewards)
        {
            // 初始 墨豆数量动画控制器
            var homeProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            HomepageUserProfile userProfile = homeProxy.model.Get<HomepageUserProfile>();
            NumSlotWidget numSlotWidget = new NumSlotWidget(_coinNumView.GetChild("numSlot").asCom);
            // Starts from the current coin total with no animation; the animated update happens
            // only after coins are added.
            numSlotWidget.SetNum(userProfile.coin, false);
            _coinNumView.visible = true;

            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            var learningProxy = courseProxy.LearningProxy;
            var chapterId = courseProxy.CurChapterId;

            // 初始化 进度条动画控制器
            var curIndex = goldRewards.IndexOf(chapterId);
            var total = goldRewards.challengeRewards.Count;
            var oldPercent = learningProxy.nodesLearnPercent.lastNodePercent;
            var curPercent = learningProxy.nodesLearnPercent.currentNodePercent;
            ChallengeReward curReward = goldRewards.GetReward(chapterId);
            // The predicate lets the animation controller ask whether the reward at a given index
            // has already been received.
            _animContentCtrl = new AnimContentController(_viewCom, numSlotWidget, (index) =>
            {
                return goldRewards.challengeRewards[index].isReceived;
            });
            var isEnd = learningProxy.nodesLearnPercent.isEndNode;
            // 初始化 宝藏箱子后面的墨豆数
            _animContentCtrl.SetCoinNum(curReward.coinNum);

            _animContentCtrl.InitTitle(curIndex, total, isEnd, false);
            // Keeps the start no higher than the target so the bar never runs backward: last 0.8
            // and current 0.5 start at 0.5.
            oldPercent = oldPercent < curPercent ? oldPercent : curPercent;
            _animContentCtrl.SetPercent(curIndex, total, oldPercent, 0, false);

            await FSTask.Delay(500);

            // The growth sound is awaited in full before the bar animation begins.
            await AudioUtil.PlaySound("audio/goldReward/进度条增长.mp3");

            // This callback runs when the bar animation finishes; the reward is claimed only on an
            // end node where it was not yet received.
            _animContentCtrl.SetPercent(curIndex, total, curPercent, oldPercent, true, (progressCom) =>
            {
                GProgressBar bar = progressCom.GetChild("bar").asProgress;

                // 是 宝藏箱子 && 是 终点
                // 领取宝藏
                if (curReward != null & isEnd && !curReward.isReceived)
                {
                    curReward.isReceived = true;

                    // Coins are added to the profile here; the coin display updates only later, in
                    // ReceiveCoinEndCallback.
                    userProfile.AddCoin(curReward.coinNum, "OJChallengeCompleteView");

                    _animContentCtrl.PlayOpenAnim(progressCom);
                    _animContentCtrl.ReceiveCoinEndCallback = () =>
                    {
                        // 更新 墨豆数
                        numSlotWidget.SetNum(userProfile.coin, true);
                        _coinNumView.GetTransition("scale").Play();

                        //界面中央的金豆飞出动画结束回调
                        this._goldAnimFinishCallback?.Invoke();
                    };
                }
                else
                {
                    // Without a claim the countdown follows; the claim path ends with the gold
                    // callback instead and runs no countdown here.
                    CountDown();
                }
            });
        }
        /// <summary>
        /// Calling this twice does no harm, because the field is nulled and the call uses
        /// null-conditional access.
        /// </summary>
        public void Dispose()
        {
            _animContentCtrl?.Dispose();
            _animContentCtrl = null;
        }
        /// <summary>
        /// Updates the label once per second (3, 2, then 1 second to the next level) and invokes
        /// the callback about three seconds after the call.
        /// </summary>
        public async void CountDown()
        {
            GTextField countDownTxt = _viewCom.GetChild("countDown").asTextField;
            countDownTxt.visible = true;
            countDownTxt.text = "3秒后进入下一关";
            await FSTask.Delay(1000);
            countDownTxt.text = "2秒后进入下一关";
            await FSTask.Delay(1000);
            countDownTxt.text = "1秒后进入下一关";
            await FSTask.Delay(1000);
            this._countDownEndCallback?.Invoke();
        }
    }
}
