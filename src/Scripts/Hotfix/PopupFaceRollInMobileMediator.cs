/*
 * Mobile variant of the face roll-in popup, full screen and opened with a tip overlay driven by
 * the "showTip" controller. It drops the device polling and the device check before starting, and
 * it mirrors the camera image in landscape according to orientation and platform.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupFaceRollIn_Mobile.FaceRollIn")]
    public class PopupFaceRollInMobileMediator : PopupFaceRollInMediator
    {
        public override string MediatorName => nameof(PopupFaceRollInMobileMediator);

        private Controller _showTipCtrl;

        protected override void TipPanelOnCreate()
        {
            base.TipPanelOnCreate();

            _tipPanel.GetChild("btnOK").asButton.onClick.Add(OnClickBtnStart);
        }

        /// <summary>
        /// Replaces the base registration entirely: no device-poll timer and no combo listener,
        /// only the consent box is cleared. TipPanelOnRemove is empty to match.
        /// </summary>
        protected override void TipPanelOnRegister(object[] args)
        {
            _protocolCheckBox.selected = false;
        }

        protected override void TipPanelOnRemove()
        {
        }

        /// <summary>
        /// Assigns an empty show animation, so the popup appears without one. btnBack becomes a
        /// result button that closes the window, and btnTip reopens the tip overlay.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            Window.MakeFullScreen();
            Window.onShowAnimation = pop =>
            {
            };

            Window.LinkButtonResult("btnBack");
            
            _showTipCtrl = Window.contentPane.GetController("showTip");
            Window.contentPane.GetChild("btnTip").asButton.onClick.Add(() =>
            {
                _showTipCtrl.SetSelectedPage("true");
            });
            
            _tipPanel.GetChild("btnClose").asButton.onClick.Add(() =>
            {
                Window.Hide();
            });
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            _showTipCtrl.SetSelectedPage("true");
        }
        /// <summary>
        /// Same consent and authorization gates as the base, but without the device check; success
        /// hides the tip overlay and starts the camera.
        /// </summary>
        protected override async void OnClickBtnStart()
        {
            var isChecked = await CheckProtocolChecked();
            if (!isChecked)
                return;

            var auth = await AIDogProxy.Instance.CheckAuthorization(true, false);
            if (!auth)
            {
                return;
            }
            _showTipCtrl.SetSelectedPage("false");
            _webCamTextureManger.StartWebCam(null, 640, 480, 30,null);
        }

        /// <summary>
        /// Flips the loader by scale. LandscapeLeft on Android gives (-1,1), a horizontal mirror,
        /// and (1,1) elsewhere. LandscapeRight gives (1,-1) on Android and (-1,-1) elsewhere. Other
        /// orientations keep the last scale.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();
            if (UnityEngine.Application.isMobilePlatform)
            {
                if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
                {
                    _faceLoader.SetScale(UnityEngine.Application.platform == RuntimePlatform.Android ? -1 : 1, 1);
                }
                else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
                {
                    _faceLoader.SetScale(UnityEngine.Application.platform == RuntimePlatform.Android ? 1 : -1, -1);
                }
            }
        }
    }
}
