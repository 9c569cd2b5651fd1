/*
 * Drives a FairyGUI widget that holds camera and microphone buttons. The constructor binds the
 * child buttons and their click handlers. SetButtonsVisible picks a layout page and moves the
 * divider, and UpdateComboBox keeps the microphone button's state page in step with permission and
 * device count. The microphone click reads that state page: it shows a hint when there is no
 * device or access is already granted, and asks for authorization otherwise. The camera click
 * opens a mobile or desktop face-capture window, and Dispose detaches the two handlers that Init
 * added.
 */
using DG.Tweening;
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class MicCamButtons
    {
        private const string TAG = "[MicCamButtons]";
        private GComponent _view;
        private Controller _micStateCtrl;
        private GButton _btnCamera;
        private GButton _btnMic;
        private int _microphoneCount = -1;

        public MicCamButtons(GComponent view)
        {
            _view = view;
            Init();
        }

        private void Init()
        {
            // The divider starts hidden, and SetButtonsVisible only moves it and never shows it
            // again.
            var midline = _view.GetChild("midline");
            midline.visible = false;

            _btnCamera = _view.GetChild("camera").asButton;
            _btnCamera.onClick.Add(OnClickBtnCamera);

            _btnMic = _view.GetChild("microphone").asButton;
            // This controller holds the pages nodevice, authed and noauth, which UpdateComboBox
            // sets and OnClickMicrophone reads.
            _micStateCtrl = _btnMic.GetController("state");
            _btnMic.onClick.Add(OnClickMicrophone);
        }

        public void SetButtonsVisible(bool needFaceInput, bool needMicrophone)
        {
            var typeCtrl = _view.GetController("btnType");
            var onlyMic = needMicrophone && !needFaceInput;
            var onlyCamera = !needMicrophone && needFaceInput;
            var twoBtn = needMicrophone && needFaceInput;

            var midline = _view.GetChild("midline");
            // When neither flag is true, no branch runs, so the type page and the divider keep
            // their previous values.
            if (twoBtn)
            {
                typeCtrl.SetSelectedPage("two");
                // For a 200-wide view and a 10-wide line, the divider lands at 100 with both
                // buttons, at 15 with the microphone only and at 185 with the camera only.
                midline.x = _view.width / 2;
            }
            else if (onlyMic)
            {
                typeCtrl.SetSelectedPage("microphone");
                midline.x = 20 - midline.width / 2;
            }
            else if (onlyCamera)
            {
                typeCtrl.SetSelectedPage("camera");
                midline.x = _view.width - 20 + midline.width / 2;
            }

            // Bounds are refreshed after the page change so the buttons' sizes match the newly
            // selected layout.
            _btnCamera?.EnsureBoundsCorrect();
            _btnMic?.EnsureBoundsCorrect();
        }

        void OnClickMicrophone()
        {
            HotLog.LogTrack(TAG, "OnClickBtnMicrophone");
            if (_micStateCtrl.selectedPage == "nodevice")
            {
                VeryFacade.Instance.ShowHint("当前设备没有可用的麦克风");
            }
            else if (_micStateCtrl.selectedPage == "authed")
            {
                VeryFacade.Instance.ShowHint("已获得麦克风授权");
            }
            else
            {
                // Any other page, such as the noauth page that UpdateComboBox sets, leads to a
                // microphone authorization request.
                AIDogProxy.Instance.CheckAuthorization(false, true);
            }
        }

        async void OnClickBtnCamera()
        {
            HotLog.LogTrack(TAG, "OnClickBtnCamera");
            if (UnityEngine.Application.isMobilePlatform)
            {
                // The window call is not awaited, so the handler returns right after starting to
                // open it.
                VeryFacade.Instance.ShowWindowAsync("PopupFaceRollIn_Mobile.FaceRollIn");
            }
            else
            {
                VeryFacade.Instance.ShowWindowAsync("PopupFaceRollIn.FaceRollIn");
            }
        }

        /// <summary>
        /// Starts at -1, so the first check after permission always counts the devices. When the
        /// count is unchanged and nonzero, the page stays on "authed"; no device sets "nodevice"
        /// again on every check.
        /// </summary>
        public void UpdateComboBox()
        {
            var accessController = new AudioAccessController();
            // HasPermissionAsync returns a bool directly here, so the permission check finishes
            // before the page is set.
            bool hasPermission = accessController.HasPermissionAsync();
            _micStateCtrl.SetSelectedPage(hasPermission ? "authed" : "noauth");
            if (!hasPermission)
            {
                return;
            }

            var devices = AudioUtil.GetSortedMicrophoneDevices();
            if (_microphoneCount == devices.Length && devices.Length != 0)
            {
                return;
            }

            _microphoneCount = devices.Length;
            if (devices.Length == 0)
            {
                _micStateCtrl.SetSelectedPage("nodevice");
            }
        }

        public void Dispose()
        {
            // Only the click handlers are detached, and the view and its controllers are left
            // untouched.
            _btnCamera.onClick.Remove(OnClickBtnCamera);
            _btnMic.onClick.Remove(OnClickMicrophone);
        }

        public void SetFaceRecordState(bool recorded)
        {
            // The recorded state is stored as the page names true and false, which
            // GetFaceRecordState compares against.
            _btnCamera.GetController("recorded").SetSelectedPage(recorded ? "true" : "false");
        }

        public bool GetFaceRecordState()
        {
            return _btnCamera.GetController("recorded").selectedPage == "true";
        }
        
        
        public void SetTheme(string theme)
        {
            // The theme string is used directly as the page name on the view's theme controller.
            _view.GetController("theme").SetSelectedPage(theme);
        }
    }
}
