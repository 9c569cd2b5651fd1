/*
 * Runs the gold-reward popup. The constructor shows the reward amount, selects the single or
 * double page, and starts the "appear" transition. Its hooks enable the receive button. At
 * "saoGuangEnd" they also start a one-second tick that counts down from 5 and claims automatically
 * after 0 is shown. A claim, from a click or the countdown, plays a sound, stops "appear" and
 * plays "open" from the gift icon's position. The "flyTo" hook of "open" then raises
 * ReceiveCoinEndCallback. Dispose stops the tick, the Spine effects and the looping sound.
 */
using System.Threading.Tasks;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    public class GoldRewardAnimContent
    {
        private GComponent _viewCom;
        private NumSlotWidget _numSlotWidget;
        private GButton _btnReceive;
        private GTextField _countDownText;
        public System.Action ReceiveCoinEndCallback;
        private UISpineLoader _guangBanSpine;
        private GLoader3D _guangBanLoader;
        private GLoader3D _caidaiLoader;
        private UISpineLoader _caidaiSpine;
        /// <summary>
        /// Looping sound started in PlayAppearAnim and stopped in Dispose.
        /// </summary>
        private ISoundInstance _xingXingBlingBling;
        private int _coinNum;
        /// <summary>
        /// Lets PlayAppearAnim stop its sound if Dispose ran while the sound was still loading.
        /// </summary>
        private bool _disposed;
        private bool _receiving;

        /// <summary>
        /// First value shown. Ticks display 5, 4, 3, 2, 1, 0, and the tick after showing 0 leaves
        /// -1, which triggers the claim.
        /// </summary>
        private int _countDown = 5;

        public GoldRewardAnimContent(GComponent viewCom, NumSlotWidget numSlotWidget, int addCoinNum, bool isDouble)
        {
            _viewCom = viewCom;
            _numSlotWidget = numSlotWidget;
            _btnReceive = _viewCom.GetChild("btnReceive").asButton;
            _btnReceive.onClick.Set(OnClickReceive);
            _countDownText = _viewCom.GetChild("countDown").asTextField;
            var coinNumCom = _viewCom.GetChildByPath("coinNum").asCom;
            var addCoinNumTf = coinNumCom.GetChild("coinNum").asTextField;
            addCoinNumTf.text = addCoinNum.ToString();
            // Reported with the click tracking event when the reward is claimed.
            _coinNum = addCoinNum;
            _guangBanLoader = _viewCom.GetChild("guangBan").asLoader3D;
            _guangBanLoader.SetSize(0, 0);
            _caidaiLoader = _viewCom.GetChild("caidai").asLoader3D;
            _caidaiLoader.SetSize(0, 0);
            _viewCom.GetController("times").SetSelectedPage(isDouble ? "double" : "single");
            coinNumCom.GetController("times").SetSelectedPage(isDouble ? "double" : "single");
            // Not awaited, so the constructor returns before the looping sound has loaded.
            PlayAppearAnim();
        }

        public void Dispose()
        {
            _numSlotWidget?.Dispose();
            _numSlotWidget = null;
            // Uses the same interval and delegate as AddUpdate so that the registered tick is
            // matched and removed.
            TimeUtil.RemoveUpdate(1000, UpdateOneSecond);
            _guangBanSpine?.Dispose();
            _guangBanSpine = null;
            _caidaiSpine?.Dispose();
            _caidaiSpine = null;
            _disposed = true;
            _xingXingBlingBling?.Stop();
        }

        private async void OnClickReceive()
        {
            Transition openTransition = _viewCom.GetTransition("open");
            // Ignores clicks once a claim has started or while the open transition plays, so a manual
            // click and the countdown cannot start it twice.
            if (_receiving || openTransition.playing)
                return;
            _receiving = true;
            UniversalEventTrack.TrackCheckingInClick(_coinNum);
            // The sound is awaited before "open" plays, so _receiving must already be true to
            // block a second call during the wait.
            await AudioUtil.PlaySound("audio/goldReward/开礼盒.mp3");
            Vector3 curPos = _viewCom.GetChild("liBaoIcon").position;
            _viewCom.GetTransition("appear").Stop();
            // Starts "open" from the icon's current position, wherever "appear" left it.
            openTransition.SetValue("scalePosition", curPos.x, curPos.y);
            openTransition.Play();
            // Stops the countdown; any later tick would return early anyway because _receiving is
            // set.
            TimeUtil.RemoveUpdate(1000, UpdateOneSecond);
        }

        private void SetCoinFlyToPosition()
        {
            var flyCoinNode = _viewCom.GetChild("flyCoin");
            Vector2 targetPos = _numSlotWidget.ViewComponent.TransformPoint(new Vector2(0, 30), _viewCom);
            var open = _viewCom.GetTransition("open");
            open.SetValue("flyTo", targetPos.x, targetPos.y);
            open.SetHook("flyTo", () =>
            {
                ReceiveCoinEndCallback?.Invoke();
            });
        }

        private async Task PlayAppearAnim()
        {
            // The button stays untouchable until "appear" reaches its "receiveReady" hook.
            _btnReceive.touchable = false;
            SetCoinFlyToPosition();
            var appearTransition = _viewCom.GetTransition("appear");
            appearTransition.SetHook("receiveReady", () =>
            {
                _btnReceive.touchable = true;
            });
            appearTransition.Play();
            appearTransition.SetHook("saoGuangEnd", () =>
            {
                // Removing first keeps the tick from being registered twice if the hook fires
                // again.
                TimeUtil.RemoveUpdate(1000, UpdateOneSecond);
                TimeUtil.AddUpdate(1000, UpdateOneSecond);
            });
            LoadGuangBanSpine();

            var floatTrans = _viewCom.GetChild("openBaoXiang").asCom.GetTransition("float");
            floatTrans.SetHook("opened", () =>
            {
                LoadCaiDaiSpine();
            });
            _xingXingBlingBling = await AudioUtil.PlaySound("audio/goldReward/礼物星星音效.mp3");
            _xingXingBlingBling.Loop = true;
            // Handles a Dispose that happened during the await above.
            if (_disposed)
                _xingXingBlingBling.Stop();
        }

        private void UpdateOneSecond()
        {
            // Once the count has passed below zero, later ticks do nothing.
            if (_countDown < 0)
                return;
            _countDownText.SetVar("count", _countDown.ToString()).FlushVars();
            _countDown--;
            if (_countDown == -1)
                OnClickReceive();
        }

        private void LoadGuangBanSpine()
        {
            if (_guangBanSpine != null)
            {
                _guangBanSpine.Dispose();
                _guangBanSpine = null;
            }

            // Loads at scale 1.5. When the effect loads, it starts "kuosan" looping, with the same
            // clear-then-update steps used elsewhere.
            _guangBanSpine = UISpineLoader.LoadSpine(_guangBanLoader, "prefab/eff_guangBan.prefab", 1.5f, (GameObject wrapObj) =>
            {
                var anim = _guangBanLoader.wrapTarget.GetComponent<Spine.Unity.SkeletonAnimation>();
                anim.ClearState();
                anim.state.SetAnimation(0, "kuosan", true);
                anim.Update(0);
            });
        }
        
        private void LoadCaiDaiSpine()
        {
            if (_caidaiSpine != null)
            {
                _caidaiSpine.Dispose();
                _caidaiSpine = null;
            }

            _caidaiSpine = UISpineLoader.LoadSpine(_caidaiLoader, "prefab/eff_caidai.prefab", 1f);
        }
    }
}
