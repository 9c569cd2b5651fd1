/*
 * Drives the quest-finished popup. Each registration adds a full-screen background and plays the
 * appear transition, then counts gold up to args[0], after which a three-second countdown hides
 * the popup. Background clicks close it only after a delay. For whitelisted players it loads the
 * avatar and moves the 3D camera to the unit-finish view, hiding the camera while other popups are
 * open. OnRemove undoes what registration added.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using static Scripts.Hotfix.PlayerCamera;

namespace Scripts.Hotfix
{
    [View("PopupQuestFinished.Universal")]
    public class PopupQuestFinishedMediator : VeryMediator
    {
        GoldAmountView _goldAmountView;
        GTextField _countdownText;
        Transition _appearTransition;

        /// <summary>
        /// This is the gold amount the animation counts up to, read from args[0] on each
        /// registration.
        /// </summary>
        int _targetGoldNum;

        /// <summary>
        /// Incremented on every registration, so countdown callbacks from an earlier showing can
        /// tell they are stale and skip hiding the popup.
        /// </summary>
        int _sessionId = 0;

        /// <summary>
        /// Blocks background clicks until two seconds after the gold animation starts, and is reset
        /// on each registration.
        /// </summary>
        bool _canClose = false;

        public override string MediatorName
        {
            get { return "PopupQuestFinishedMediator"; }
        }

        protected PopupWindow Window
        {
            get { return base.ViewComponent as PopupWindow; }
        }

        public override void OnCreate()
        {
            var goldCom = Window.contentPane.GetChild("gold").asCom;
            goldCom.GetChild("n1").visible = false;
            _goldAmountView = new GoldAmountView(goldCom);
            _countdownText = Window.contentPane.GetChild("countdown").asTextField;
            _appearTransition = Window.contentPane.GetTransition("appear");

            Window.contentPane.GetChild("bg").onClick.Add(OnBgClicked);
        }

        /// <summary>
        /// View names of the other popups currently open, used to keep the 3D camera hidden until
        /// all of them close.
        /// </summary>
        List<string> _popupNames = new List<string>();
        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            _targetGoldNum = (int)args[0];
            _goldAmountView.SetGoldNum(0);

            _canClose = false;

            _sessionId++;

            ViewComponent.SetSize(1920f, 1080f);
            //添加背景
            GObject bg = UIPackage.CreateObject("QuestionGold", "UnitCompleteBg");
            // Inserted at index 0 so it sits behind the existing content, and named bg so that
            // OnRemove can find and destroy it.
            Window.contentPane.AddChildAt(bg, 0);
            bg.name = "bg";
            bg.asCom.AddRelation(Window.contentPane, RelationType.Center_Center);
            bg.x = 38;

            ViewComponent.MakeFullScreen();
            Window.contentPane.onRemovedFromStage.Add(OnRemoveFromStage);

            UIPopup.OnPopupShow += HandlePopupShow;


            if (bg != null)
            {
                //动画

                Transition transition = bg.asCom.GetTransition("quest");
                transition.Play();
            }

            InitAvararModel();
            _appearTransition.Play(StartGoldAnimation);
        }

        protected void HandlePopupShow(UIPopup popup, bool isShow)
        {
            if (popup.Component == ViewComponent)
            {
                return;
            }
            CameraSate? cameraSate = AvatarMgr.Instance.Camera?.CurrentCameraState;
            if (isShow)
            {
                if (!_popupNames.Contains(popup.ViewName)) _popupNames.Add(popup.ViewName);
                if(cameraSate == CameraSate.UnitFinish)
                {
                    AvatarMgr.Instance.Camera.Visible = false;
                }
            }
            else 
            {
                _popupNames.Remove(popup.ViewName);
                // For example, if two popups are open and one closes, the count is 1 and the
                // camera stays hidden. It reappears after the second one closes, but only if the
                // camera is still in the UnitFinish state.
                if (_popupNames.Count == 0 && cameraSate == CameraSate.UnitFinish)
                {
                    AvatarMgr.Instance.Camera.Visible = true;
                }
            }
        }

        public override void OnRemove()
        {
            base.OnRemove();
            UIPopup.OnPopupShow -= HandlePopupShow;
            GObject bg = Window.contentPane.GetChild("bg");
            Window.contentPane.RemoveChild(bg, true);
            Window.contentPane.onRemovedFromStage.Remove(OnRemoveFromStage);
        }

        void OnBgClicked()
        {
            if (_canClose == false) return;
            Window.Hide();
        }

        async void StartGoldAnimation()
        {
            // StartCountdown is passed as the callback for when the gold count-up finishes.
            _goldAmountView.ShowGoldAnimation(_targetGoldNum, StartCountdown);

            //Wait for 2s
            await FSTask.Delay(2000);
            _canClose = true;
        }

        void StartCountdown()
        {
            int cnt = 3;

            // Captured so that both the fade callback and each timer tick can detect whether the
            // popup was registered again in the meantime.
            int startSessionId = _sessionId;
            _countdownText.text = $"（{cnt}秒后回到首页）";
            // Fades the countdown text to half alpha over 0.3 seconds before the ticking starts.
            _countdownText.TweenFade(0.5f, 0.3f).OnComplete(
                () =>
                {
                    if (startSessionId != _sessionId) return;
                    // Fires once per second, cnt times, so with cnt 3 the text shows 2, then 1,
                    // then 0, and the last tick hides the popup.
                    Timers.inst.Add(1f, cnt, x =>
                    {
                        _countdownText.text = $"（{--cnt}秒后回到首页）";

                        if (cnt == 0 && startSessionId == _sessionId)
                        {
                            Window.Hide();
                        }
                    });
                }
            );
        }

        private async FSTask InitAvararModel()
        {
            try
            {
                Player3DProxy proxy = VeryFacade.Instance.RetrieveProxy("Player3DProxy") as Player3DProxy;
                // Players outside the whitelist get no avatar and no camera change.
                if (proxy.IsInWhiteList == false)
                {
                    return; //不在白名单不显示
                }

                await AvatarMgr.Instance.Init();
                PlayerCamera camera = AvatarMgr.Instance.Camera;
                if (camera != null)
                {
                    camera.Visible = false;
                }

                await proxy.GetInitAvatar();

                AvatarMgr.Instance.TransitToUnitFinishPage();
                //avatar的播头动作需要隐藏场景，等avatar资源加载出来之后再播放
                Player3DModel avatar = AvatarMgr.Instance.PlayerModel;
                if (avatar != null)
                {
                    // Plays diantou now and again once the equipment finishes loading; the handler
                    // unsubscribes itself after its first call.
                    avatar.OnEquipDone += OnAvatarEquipDone;
                    AvatarMgr.Instance.PlayerModel?.PlayAnimation("diantou");
                }

                // A popup shown during the awaits above may have arrived before the camera reached
                // UnitFinish, which HandlePopupShow would not hide, so the camera is hidden here
                // explicitly.
                if (_popupNames.Count > 0)
                {
                    if (camera != null)
                    {
                        camera.Visible = false;
                    }
                }
            }
            catch (Exception e)
            {
                HotLog.Error(MediatorName + "-InitAvararModel exception:" + e);
            }
        }

        void OnAvatarEquipDone()
        {
            var avatarModel = AvatarMgr.Instance.PlayerModel;
            if (avatarModel != null)
                avatarModel.OnEquipDone -= OnAvatarEquipDone;
            AvatarMgr.Instance.PlayerModel?.PlayAnimation("diantou");
        }

        /// <summary>
        /// Whenever the content pane leaves the stage, this returns the camera to the personal view
        /// with its default field of view.
        /// </summary>
        void OnRemoveFromStage()
        {
            if (AvatarMgr.Instance.Camera != null)
            {
                AvatarMgr.Instance.Camera.Visible = false;
                AvatarMgr.Instance.Camera.ResetFieldOfView();
                AvatarMgr.Instance.Camera.TransitTo(CameraSate.Personal, true);
            }
        }
    }
}
