/*
 * Drives the challenge-complete animation: a progress list through ChallengeProgressItem, a Spine
 * effect in the "guangBan" loader, and the "open" transition that flies a coin toward the
 * NumSlotWidget's view. The constructor runs Init, which plays "init", loads the Spine effect,
 * stores the coin's target point and registers transition hooks. The "float" hook "light" plays
 * "beijingguang", and the "open" hook "end" plays "shousuo" and a sound. SetPercent's callback
 * receives the current progress item component, which PlayOpenAnim uses as the starting point of
 * "open". When "open" reaches its "flyTo" hook, ReceiveCoinEndCallback is raised.
 */
using FairyGUI;
using Spine.Unity;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    public class AnimContentController
    {
        /// <summary>
        /// Raised from the "open" transition's "flyTo" hook, which SetCoinFlyToPosition registers.
        /// </summary>
        public System.Action ReceiveCoinEndCallback;

        GComponent _viewCom;
        private Controller _stateCtrl;
        private NumSlotWidget _numSlotWidget;
        private ChallengeProgressItem _progressItem;
        /// <summary>
        /// Kept so that LoadGuangBanSpine and Dispose can release the loaded effect.
        /// </summary>
        private UISpineLoader _guangBanSpine;
        private GLoader3D _guangBanLoader;

        public ChallengeProgressItem PogressItem
        {
            get => _progressItem;
        }

        public AnimContentController(GComponent viewCom, NumSlotWidget numSlotWidget, System.Func<int, bool> isBoxOpenFunc)
        {
            _viewCom = viewCom;
            _numSlotWidget = numSlotWidget;
            _progressItem = new ChallengeProgressItem(viewCom, isBoxOpenFunc);
            _guangBanLoader = _viewCom.GetChild("guangBan").asLoader3D;
            _guangBanLoader.SetSize(0, 0);
            // Init must run after the fields above are set, because it loads into _guangBanLoader
            // and reads the position of _numSlotWidget.
            Init();
        }

        void Init()
        {
            _viewCom.GetTransition("init").Play();
            LoadGuangBanSpine();
            SetCoinFlyToPosition();

            var boxFloatTrans = _viewCom.GetChild("openBox").asCom.GetTransition("float");
            boxFloatTrans.SetHook("light", () =>
            {
                GuangBanKuoSan();
            });
            var open = _viewCom.GetTransition("open");
            open.SetHook("end", () =>
            {
                GuangBanShouSuo();
                AudioUtil.PlaySound("audio/goldReward/进度条开礼盒.mp3");
            });
        }

        public void SetCoinNum(int coinNum)
        {
            _viewCom.GetChildByPath("coinNum.coinNum").asTextField.text = coinNum.ToString();
        }

        public void Dispose()
        {
            // Disposes the widget that was passed into the constructor, so the owner must not use
            // it after this call.
            _numSlotWidget?.Dispose();
            _numSlotWidget = null;
            _guangBanSpine?.Dispose();
            _guangBanSpine = null;
        }

        /// <summary>
        /// The default title is kept unless isEnd is true. With isEnd, current == total - 1 picks
        /// the all-done text, and total 2 with current 0 picks the half-done text. Otherwise, when
        /// total &gt; 2, the text shows a fraction; for example, current 1 and total 4 gives "2/4".
        /// isHomework overrides every other choice.
        /// </summary>
        public void InitTitle(int current, int total, bool isEnd, bool isHomework)
        {
            var titleTF = _viewCom.GetChild("title").asTextField;
            string title = "恭喜挑战完成！";
            if (isEnd)
            {
                if (current == total - 1)
                {
                    title = "恭喜完成全部课程！";
                }
                else if (total == 2 && current == 0)
                {
                    title = "恭喜你完成一半课程！";
                }
                else if (total > 2)
                {
                    title = $"恭喜你完成{current + 1}/{total}课程！";
                }
            }

            if (isHomework)
            {
                title = "作品提交成功！";
            }
            titleTF.text = title;
        }

        public void SetTitle(string txt)
        {
            _viewCom.GetChild("title").asTextField.text = txt;
        }

        /// <summary>
        /// The callback receives the progress item component only when tweenValue is true, because
        /// ChallengeProgressItem fires it after the bar's tween finishes.
        /// </summary>
        public void SetPercent(int current, int total, double percent, double oldPercent = 0,
            bool tweenValue = false,
            System.Action<GComponent> callback = null)
        {
            _progressItem.SetPercent(current, total, percent, oldPercent, tweenValue, (progressCom) =>
            {
                callback?.Invoke(progressCom);
            });
        }

        public void PlayOpenAnim(GComponent progressCom)
        {
            var node = progressCom.GetChild("presentIcon");
            // Converts the origin of "presentIcon" into _viewCom's coordinate space, so the
            // "start" value is in the same space the transition animates in.
            Vector2 localPos = node.TransformPoint(Vector2.zero, _viewCom);
            var open = _viewCom.GetTransition("open");
            open.SetValue("start", localPos.x, localPos.y);
            open.Play();
        }

        void SetCoinFlyToPosition()
        {
            var flyCoinNode = _viewCom.GetChild("flyCoin");
            // The target is the point (0, 30) in the widget's local space, converted into _viewCom
            // coordinates.
            Vector2 targetPos = _numSlotWidget.ViewComponent.TransformPoint(new Vector2(0, 30), _viewCom);
            var open = _viewCom.GetTransition("open");
            open.SetValue("flyTo", targetPos.x, targetPos.y);
            open.SetHook("flyTo", () =>
            {
                ReceiveCoinEndCallback?.Invoke();
            });
        }

        void LoadGuangBanSpine()
        {
            if (_guangBanSpine != null)
            {
                _guangBanSpine.Dispose();
                _guangBanSpine = null;
            }
            // Stays hidden until one of the hooks shows it and starts an animation.
            _guangBanLoader.visible = false;
            _guangBanSpine = UISpineLoader.LoadSpine(_guangBanLoader, "prefab/eff_guangBan.prefab", 1f);
        }

        void GuangBanShouSuo()
        {
            // Does nothing while the loader has no wrapped object yet.
            if (_guangBanLoader.wrapTarget == null)
                return;
            _guangBanLoader.visible = true;
            var anim = _guangBanLoader.wrapTarget.GetComponent<SkeletonAnimation>();
            // ClearState drops the previous track before the new animation is set, and Update(0)
            // applies its first pose at once instead of on the next tick.
            anim.ClearState();
            _guangBanLoader.SetScale(1.5f, 1.5f);
            anim.state.SetAnimation(0, "shousuo", false);
            anim.Update(0);
        }

        void GuangBanKuoSan()
        {
            if (_guangBanLoader.wrapTarget == null)
                return;
            _guangBanLoader.visible = true;
            _guangBanLoader.SetScale(1f, 1f);
            var anim = _guangBanLoader.wrapTarget.GetComponent<SkeletonAnimation>();
            anim.ClearState();
            anim.state.SetAnimation(0, "beijingguang", false);
            anim.Update(0);
        }
    }
}
