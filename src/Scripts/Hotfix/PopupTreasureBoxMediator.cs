/*
 * Plays a reward sequence for a finished lesson, using the score and gold passed in as JsonData.
 * The gold is credited to the user profile as soon as the popup registers, and the animations come
 * after. A medal Spine animation, chosen by the score, plays while the score and progress views
 * are revealed on timers. Its Complete event loads the treasure chest animation and tweens the
 * progress bar to the score. The chest's appear animation then opens the chest, shows the gold and
 * hides the window. The Spine loaders are disposed in OnRemove.
 */
using System;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Spine.Unity;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    [VeryFS.Framework.Runtime.MVC.View("PopupTreasureBox.Morton")]
    public class PopupTreasureBoxMediator : VeryFS.Framework.Runtime.MVC.VeryMediator
    {
        /// <summary>
        /// Empty, so HandleNotification is never called with anything to handle.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
        };

        private GLoader3D _baoXiangLoader;
        private GLoader3D _jiangPaiLoader;
        
        private VeryFS.Framework.Utility.UISpineLoader _baoXiangSpine;
        private VeryFS.Framework.Utility.UISpineLoader _jiangPaiSpine;

        private Controller _scoreCtrl;
        private Controller _goldCtrl;
        private Controller _progressCtrl;
        private GProgressBar _progressBar;
        private GTextField _scoreLabel;
        private GTextField _goldLabel;
        
        /// <summary>
        /// Chooses the medal animation and is the value the progress bar tweens to.
        /// </summary>
        private int _score;
        /// <summary>
        /// Coins credited on register; zero selects the empty chest-opening animation and skips the
        /// gold sound.
        /// </summary>
        private int _gold;
        
        public override string MediatorName => "PopupTreasureBoxMediator";

        private VeryFS.Framework.Runtime.PopupWindow Window => ViewComponent as VeryFS.Framework.Runtime.PopupWindow;
        
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate()");
            var content = Window.contentPane;
            _baoXiangLoader = content.GetChild("baoXiang").asLoader3D;
            _jiangPaiLoader = content.GetChild("jiangPai").asLoader3D;
	        _progressBar = content.GetChild("progress").asProgress;
            
            _goldCtrl = content.GetController("gold");
            _scoreCtrl = content.GetController("score");
            _progressCtrl = content.GetController("progress");
            
            _scoreLabel = content.GetChild("score").asTextField;
            _goldLabel = content.GetChild("gold").asTextField;
        }

        /// <summary>
        /// All three reveal controllers start hidden. args[0] must be JsonData with int "score" and
        /// "gold"; when args is null, the values from the previous show are reused, and those coins
        /// are credited again.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister()");
            
            _goldCtrl.SetSelectedPage("false");
            _scoreCtrl.SetSelectedPage("false");
            _progressCtrl.SetSelectedPage("false");

            if (args != null)
            {
                var arg = (JsonData)args[0];
                _score = (int)arg["score"];
                _gold = (int)arg["gold"];
            }
            
            _progressBar.value = 0;
            _scoreLabel.text = _score.ToString();
            _goldLabel.SetVar("cnt",_gold.ToString()).FlushVars();

            var homeProxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            var profile = homeProxy.model.Get<HomepageUserProfile>();
            // The gold is added before any animation plays, so closing the popup early does not
            // skip the reward.
            profile?.AddCoin(_gold, MediatorName);

            LoadSpine();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove()");
            _baoXiangSpine?.Dispose();
            _baoXiangSpine = null;
            _jiangPaiSpine?.Dispose();
            _jiangPaiSpine = null;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }

        /// <summary>
        /// Any loaders from an earlier show are disposed first, so a second show does not stack
        /// animations.
        /// </summary>
        private void LoadSpine()
        {
            if (_baoXiangSpine != null)
            {
                _baoXiangSpine.Dispose();
                _baoXiangSpine = null;
            }

            if (_jiangPaiSpine != null)
            {
                _jiangPaiSpine.Dispose();
                _jiangPaiSpine = null;
            }

            _jiangPaiSpine = VeryFS.Framework.Utility.UISpineLoader.LoadSpine(_jiangPaiLoader, "prefab/eff_jiangpai.prefab", 1.0f, async (gameObject) =>
            {
                VeryFS.Framework.Runtime.AudioUtil.PlaySound("audio/jiangPai.mp3");
                string aniName = "";
                // 100 picks the first animation and 60–99 the second; anything else, including
                // scores above 100 or negative ones, picks the third, e.g. 75 gives "2zhuoyue".
                if (_score == 100)
                {
                    aniName = "1wanmei";
                }
                else if (_score >=60 && _score <= 99)
                {
                    aniName = "2zhuoyue";
                }
                else
                {
                    aniName = "3zaijie";
                }
                Debug.Log("animation name : " + aniName);
                SkeletonAnimation skeletonAnimCom = _jiangPaiLoader.wrapTarget.GetComponent<SkeletonAnimation>();
                skeletonAnimCom.ClearState();
                skeletonAnimCom.state.TimeScale = 0.85f;
                skeletonAnimCom.state.SetAnimation(0, aniName, false).Complete += OnJiangPaiAnimationCompleted;
                
                // Applies the new animation's first pose right away, before the loader is made
                // visible.
                skeletonAnimCom.Update(0);

                _jiangPaiLoader.visible = true;
                
                // After load: 500 ms in, the medal page and score appear; 1500 ms later the
                // progress appears; 120 ms after that the medal page is hidden again.
                var hideJiangPaiCtrl = Window.contentPane.GetController("hideJiangPai");
                await VeryFS.Utilities.Async.FSTask.Delay(500);
                hideJiangPaiCtrl.SetSelectedPage("false");
                _scoreLabel.SetScale(1f,1f);
                _scoreCtrl.SetSelectedPage("true");
                await VeryFS.Utilities.Async.FSTask.Delay(1500);
                _progressCtrl.SetSelectedPage("true");
                await VeryFS.Utilities.Async.FSTask.Delay(120);
                hideJiangPaiCtrl.SetSelectedPage("true");
            });
        }

        /// <summary>
        /// Runs when the medal animation ends: loads the chest animation, tweens the progress bar
        /// linearly to _score over 0.5 s and hides the score view.
        /// </summary>
        private void OnJiangPaiAnimationCompleted(Spine.TrackEntry trackEntry)
        {
            VeryFS.Framework.Runtime.AudioUtil.PlaySound("audio/kaiBaoXiang.mp3");
            _baoXiangSpine = VeryFS.Framework.Utility.UISpineLoader.LoadSpine(_baoXiangLoader, "prefab/eff_baoxiang.prefab", 1.0f, async (gameObject) =>
            {
                _baoXiangLoader.visible = true;
                SkeletonAnimation skeletonAnimCom = _baoXiangLoader.wrapTarget.GetComponent<SkeletonAnimation>();
                skeletonAnimCom.ClearState();
                skeletonAnimCom.state.TimeScale = 0.85f;
                skeletonAnimCom.state.SetAnimation(0, "appear", false).Complete += OnBaoXiangAppearAnimationCompleted;
                skeletonAnimCom.Update(0);
                _progressBar.TweenValue(_score, 0.5f).SetEase(EaseType.Linear);
                _scoreCtrl.SetSelectedPage("false");
            });
        }

        /// <summary>
        /// After the chest appears, "open" plays when there is gold and "open-0" when there is
        /// none. The gold view shows 200 ms later, and the window hides itself 2 s after that.
        /// </summary>
        private async void OnBaoXiangAppearAnimationCompleted(Spine.TrackEntry trackEntry)
        {
            if (_gold > 0) VeryFS.Framework.Runtime.AudioUtil.PlaySound("audio/gold.mp3");
            SkeletonAnimation skeletonAnimCom = _baoXiangLoader.wrapTarget.GetComponent<SkeletonAnimation>();
            skeletonAnimCom.state.TimeScale = 0.85f;
            var animName = _gold > 0 ? "open" : "open-0";
            skeletonAnimCom.state.SetAnimation(0, animName, false);
            await VeryFS.Utilities.Async.FSTask.Delay(200);
            _goldCtrl.SetSelectedPage("true");
            await VeryFS.Utilities.Async.FSTask.Delay(2000);
            Window.Hide();
        }
    }
}
