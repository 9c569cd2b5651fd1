/*
 * Runs a gold reward popup. The constructor writes the coin amount into the view and aims the
 * "open" transition's flyTo keyframe at the number slot widget. It also starts a looping spine
 * glow in the guangBan loader and adds a sound to the "appear" transition. Callers start
 * transitions by name through PlayAnim, and ReceiveCoinEndCallback fires when the flying coin
 * reaches its target. Dispose releases the number slot widget and the spine loader.
 */
using System;
using Cysharp.Threading.Tasks;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    public class GoldRewardAnimWidget
    {
        private GComponent _viewCom;
        private NumSlotWidget _numSlotWidget;
        public Action ReceiveCoinEndCallback;
        private UISpineLoader _guangBanSpine;
        private GLoader3D _guangBanLoader;

        public GoldRewardAnimWidget(GComponent viewCom, NumSlotWidget numSlotWidget, int addCoinNum)
        {
            _viewCom = viewCom;
            _numSlotWidget = numSlotWidget;

            //设置金币数
            var coinNumText = _viewCom.GetChildByPath("coinNum.coinNum").asTextField;
            coinNumText.text = addCoinNum.ToString();
            _guangBanLoader = _viewCom.GetChild("guangBan").asLoader3D;
            _guangBanLoader.SetSize(0f, 0f);
            // This must run after _numSlotWidget is assigned, because the fly target is read from
            // that widget's view.
            InitCoinFlyToPosition();
            LoadGuangBanSpine();
            
            var transition = _viewCom.GetTransition("appear");
            transition.SetHook("open", 
               async ()=>
               {
                   await AudioUtil.PlaySound("audio/goldReward/开礼盒.mp3");
               });
        }

        public void Dispose()
        {
            _numSlotWidget?.Dispose();
            _numSlotWidget = null;

            _guangBanSpine?.Dispose();
            _guangBanSpine = null;
        }
        
        private void InitCoinFlyToPosition()
        {
            FairyGUI.GObject viewObj = _viewCom.GetChild("flyCoin");

            //飞向金币框的最终位置
            Vector2 finalPosVector = _numSlotWidget.ViewComponent.TransformPoint(new Vector2(0f, 30f), _viewCom);
            var transition = _viewCom.GetTransition("open");
            transition.SetValue("flyTo", finalPosVector.x, finalPosVector.y);
            // The callback field is read when the hook fires, not here, so a
            // ReceiveCoinEndCallback assigned after construction is still invoked.
            transition.SetHook("flyTo", () =>
            {
                //进金币框后金币框变化动画
                ReceiveCoinEndCallback?.Invoke();
            });
        }

        public void PlayAnim(string animName, PlayCompleteCallback onComplete = null)
        {
            var transition = _viewCom.GetTransition(animName);
            transition.Play(onComplete);
        }

        private void LoadGuangBanSpine()
        {
            // Disposing any earlier loader first keeps at most one spine load attached to
            // _guangBanLoader.
            if (_guangBanSpine != null)
            {
                _guangBanSpine.Dispose();
                _guangBanSpine = null;
            }

            Action<GameObject> resultCallback = (wrapObj) =>
            {
                // The lambda ignores wrapObj and reads the component from the loader's wrapTarget
                // instead.
                var skel = _guangBanLoader.wrapTarget.GetComponent<Spine.Unity.SkeletonAnimation>();
                skel.ClearState();
                skel.state.SetAnimation(0, "kuosan", true);
                // Update(0f) applies the first pose of "kuosan" at once rather than on the next
                // frame.
                skel.Update(0f);
            };
            _guangBanSpine = UISpineLoader.LoadSpine(_guangBanLoader, "prefab/eff_guangBan.prefab", 1.5f, resultCallback, true, false);
        }
    }
}
