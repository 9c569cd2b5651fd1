/*
 * Drives a face enrollment popup in two stages: a tip panel with a consent checkbox and a camera
 * check, then a roll-in panel that shows the live webcam, freezes a frame, and uploads it as JPEG.
 * OnCreate looks up widgets and wires buttons, OnRegister subscribes to the webcam manager and the
 * per-frame update, and OnRemove undoes that and disposes the manager. The outer "state"
 * controller switches between "tip" and "rollin"; going back to "tip" stops the camera. Inside the
 * roll-in panel, a second "state" controller moves through "rollin", "confirm" and "recording".
 * The upload result comes back as a notification that either closes the window or returns to live
 * capture.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;
using Random = UnityEngine.Random;

namespace Scripts.Hotfix
{
    [View("PopupFaceRollIn.FaceRollIn")]
    public class PopupFaceRollInMediator : VeryMediator
    {
        /// <summary>
        /// Only these two notification names reach HandleNotification; both the upload result and
        /// protocol link clicks arrive this way.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "EVT_DOG_REFRESH_FACE_INPUT_STATE",
            "EVENT_LINKCLICK"
        };

        public override string MediatorName => nameof(PopupFaceRollInMediator);

        /// <summary>
        /// Null when the view component is not a PopupWindow, and every member below uses it
        /// without a check.
        /// </summary>
        protected PopupWindow Window => ViewComponent as PopupWindow;

        protected Controller _rollInPanelStateCtrl;
        protected GComponent _rollInPanel;
        protected WebCamTextureManager _webCamTextureManger;
        protected GLoader _faceLoader;
        protected GButton _btnShot;
        protected GButton _btnConfirm;

        protected GComponent _tipPanel;
        private GComboBox _cameraCombox;
        private Controller _noCameraCtrl;
        private Controller _stateCtrl;
        
        protected GRichTextField _protolTextField;

        protected GButton _protocolCheckBox;

        /// <summary>
        /// -1 matches no real device count, so the first UpdateOneSecond after registration always
        /// refreshes the "nocamera" controller.
        /// </summary>
        private int _cameraCount = -1;
        /// <summary>
        /// Seconds spent on the outer "rollin" page without the camera producing a frame; OnUpdate
        /// reads it to decide when to show the camera-starting hint.
        /// </summary>
        private float _cameraStartDuration = 0f;
        
        /// <summary>
        /// Put into the consent prompt's link by CheckProtocolChecked; subclasses can change it
        /// because it is protected.
        /// </summary>
        protected string ProtocolUrl = "https://img.example/protocol/gd/face-data-auth.html";
        
        /// <summary>
        /// Runs once when the view is built. The tip panel is set up first because that step also
        /// fetches the outer "state" controller used by later handlers.
        /// </summary>
        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            Window.bringToFontOnClick = false;
            Window.LinkButtonResult("btnClose");
            
            TipPanelOnCreate();

            _rollInPanel = Window.contentPane.GetChild("rollin").asCom;
            _rollInPanelStateCtrl = _rollInPanel.GetController("state");
            _btnConfirm = _rollInPanel.GetChild("btnConfirm").asButton;
            _btnShot = _rollInPanel.GetChild("btnShot").asButton;

            _btnShot.onClick.Add(OnClickBtnShot);
            
            _rollInPanel.GetChild("btnReRollIn").asButton.onClick.Add(OnClickBtnReRollin);
                
            _btnConfirm.onClick.Add(OnClickBtnConfirm);
            
            // btnBack may be missing from the layout, hence the null-conditional before wiring it.
            _rollInPanel.GetChild("btnBack")?.asButton.onClick.Add(OnClickBtnBack);
            
            _faceLoader = _rollInPanel.GetChild("face").asLoader;
        }
        
        /// <summary>
        /// Resets both controllers to their first pages and subscribes to the shared
        /// WebCamTextureManager's events. OnRemove must undo each subscription.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            _stateCtrl?.SetSelectedPage("tip");
            _rollInPanelStateCtrl.SetSelectedPage("rollin");
            AppModule.onUpdate += OnUpdate;
            
            _webCamTextureManger = WebCamTextureManager.Instance;
            _webCamTextureManger.OnWebCamStarted += OnWebCamStarted;
            _webCamTextureManger.OnWebCamFailed += OnWebCamFailed;
            _webCamTextureManger.OnWebCamStopped += OnWebCamStopped;
            _webCamTextureManger.OnWebCamPaused += OnWebCamPaused;
            _webCamTextureManger.OnWebCamResumed += OnWebCamResumed;
            
            // Disabled until OnWebCamStarted fires, so a frame cannot be shot before the camera
            // shows anything.
            _btnShot.enabled = false;
            
            TipPanelOnRegister(args);
        }

        /// <summary>
        /// Reverses OnRegister: unsubscribes from the update loop and every webcam event, then
        /// disposes the manager and stops the tip panel's timer.
        /// </summary>
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            AppModule.onUpdate -= OnUpdate;
            _webCamTextureManger.OnWebCamStarted -= OnWebCamStarted;
            _webCamTextureManger.OnWebCamFailed -= OnWebCamFailed;
            _webCamTextureManger.OnWebCamStopped -= OnWebCamStopped;
            _webCamTextureManger.OnWebCamPaused -= OnWebCamPaused;
            _webCamTextureManger.OnWebCamResumed -= OnWebCamResumed;
            _webCamTextureManger?.Dispose();
            TipPanelOnRemove();
        }
        
        
        private void OnWebCamStarted()
        {
            // Wraps the camera texture once, so the loader shows live frames for as long as the
            // camera runs.
            _faceLoader.texture = new NTexture(_webCamTextureManger.Texture);
            _btnShot.enabled = true;
            Debug.Log("摄像头启动成功！");
        }
        
        /// <summary>
        /// Only the no-device and unknown-error cases show a message box; other errors are just
        /// logged.
        /// </summary>
        private async void OnWebCamFailed(WebCamError error, string errorMsg)
        {
            Debug.LogError($"摄像头启动失败：error:{error}" + errorMsg);
            if (error == WebCamError.NoWebCamFound || error == WebCamError.UnknowError)
            {
                UIModule.MsgBox("", "未检测到摄像头设备", MsgBoxType.OK);
                return;
            }
        }

        private void OnWebCamStopped()
        {
            Debug.Log("摄像头已停止");
        }

        private void OnWebCamPaused()
        {
            Debug.Log("摄像头已暂停");
        }

        private void OnWebCamResumed()
        {
            Debug.Log("摄像头已恢复");
        }

        /// <summary>
        /// Pausing the camera freezes the loader on the current frame, which the user then confirms
        /// or retakes.
        /// </summary>
        private void OnClickBtnShot()
        {
            HotLog.LogTrack(MediatorName, "OnClickBtnShot");
            _webCamTextureManger.Pause();
            _rollInPanelStateCtrl.SetSelectedPage("confirm");
            _btnConfirm.touchable = true;
        }

        private void OnClickBtnReRollin()
        {
            HotLog.LogTrack(MediatorName, "OnClickBtnReRollin");
            _rollInPanelStateCtrl.SetSelectedPage("rollin");
            _webCamTextureManger.Resume();
        }

        /// <summary>
        /// Captures the current camera image as JPEG, uploads it for the current user ID, and moves
        /// to "recording". A null result only shows a hint, and the panel stays on "confirm".
        /// </summary>
        private void OnClickBtnConfirm()
        {
            HotLog.LogTrack(MediatorName, "OnClickBtnConfirm");
            _webCamTextureManger.CaptureJPGAsync(jpgBytes =>
            {
                if (jpgBytes != null)
                {
                    var appProxy = (AppProxy)Facade.RetrieveProxy(nameof(AppProxy));
                    appProxy.UploadFaceData(appProxy.UserId, jpgBytes);
                    _rollInPanelStateCtrl.SetSelectedPage("recording");
                    // Blocks a second upload while one is pending; OnClickBtnShot turns touch back
                    // on.
                    _btnConfirm.touchable = false;
                }else
                    Facade.ShowHint("人脸数据异常, 未获取到人脸数据", false);
            }, 90, 640, 480, 30);
        }

        /// <summary>
        /// Steps back one level. From live capture it returns to the outer "tip" page, which stops
        /// the camera through OnStatePageChanged. From "confirm" or "recording" it resumes live
        /// capture.
        /// </summary>
        private void OnClickBtnBack()
        {
            if (_rollInPanelStateCtrl.selectedPage == "rollin")
            {
                if (_stateCtrl != null)
                    _stateCtrl.selectedPage = "tip";
            }
            else if (_rollInPanelStateCtrl.selectedPage == "confirm" || _rollInPanelStateCtrl.selectedPage == "recording")
            {
                _rollInPanelStateCtrl.SetSelectedPage("rollin");
                _webCamTextureManger.Resume();
            }
            else
            {
                _rollInPanelStateCtrl.SetSelectedPage("rollin");
            }
        }

        /// <summary>
        /// Shows the "camera starting" hint once if the shot button is still disabled more than 0.5
        /// s after the outer "rollin" page appears. At 60 fps that is about 31 frames.
        /// </summary>
        protected virtual void OnUpdate()
        {
            if (_stateCtrl?.selectedPage == "rollin")
            {
                _cameraStartDuration += Time.deltaTime;
                if (!_btnShot.enabled)
                {
                    if (_cameraStartDuration > 0.5f)
                    {
                        // Adding deltaTime to float.MinValue never brings it back above 0.5, so
                        // the hint appears once per start. OnClickBtnStart sets the counter back
                        // to 0.
                        _cameraStartDuration = float.MinValue;
                        Facade.ShowHint("摄像头启动中");
                    }
                }
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// The body is cast without checks: JsonData for the face-state event and EventContext for
        /// link clicks.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {            
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
                        
            switch (notification.Name)
            {
                case "EVT_DOG_REFRESH_FACE_INPUT_STATE":
                    HandleRefreshFaceInputState((JsonData)notification.Body);
                    break;
                case "EVENT_LINKCLICK":
                    OnClickProtocolLink((EventContext)notification.Body);
                    break;
            }
        }

        /// <summary>
        /// 刷新人脸录入状态
        /// </summary>
        private void HandleRefreshFaceInputState(JsonData jd)
        {
            // A missing "result" reads as false, and any source other than "upload" is ignored.
            var source = (string)jd["source"];
            var result = jd.ReadBool("result", false);
            if (source == "upload")
            {
                if (result)
                {
                    Window.Hide();
                }
                else
                {
                    // A failed upload returns to live capture so the user can retake the photo.
                    _rollInPanelStateCtrl.SetSelectedPage("rollin");
                    _webCamTextureManger.Resume();
                }
            }
        }

        /// <summary>
        /// Binds the tip panel: camera combo box, start button, "nocamera" controller, protocol
        /// text with links not underlined, and consent checkbox. Virtual so variants can add to it,
        /// as the mobile view does.
        /// </summary>
        protected virtual void TipPanelOnCreate()
        {
            _tipPanel = Window.contentPane.GetChild("tip").asCom;
            _cameraCombox = _tipPanel.GetChild("comboxCamera")?.asComboBox;
            _cameraCombox?.onTouchBegin.Add(OnCameraComboxTouchBegin);
            _tipPanel.GetChild("btnStart")?.asButton.onClick.Add(OnClickBtnStart);
            _noCameraCtrl = _tipPanel.GetController("nocamera");
            _protolTextField = _tipPanel.GetChild("protocol").asRichTextField;
            var htmlParseOption = _protolTextField.richTextField.htmlParseOptions;
            htmlParseOption.linkUnderline = false;
            _protolTextField.onClickLink.Add(OnClickProtocolLink);
            
            _protocolCheckBox = _tipPanel.GetChild("protocolCheckBox").asButton;
            _protocolCheckBox.onClick.Add(OnClickProtocolCheckBox);
            // The outer controller that switches between "tip" and "rollin"; the `?.` checks
            // elsewhere allow layouts that lack it.
            _stateCtrl = Window.contentPane.GetController("state");
            _stateCtrl?.onChanged.Add(OnStatePageChanged);
        }

        /// <summary>
        /// Runs the device poll at once and then every 1000 ms. TipPanelOnRemove must remove it
        /// with the same interval and delegate.
        /// </summary>
        protected virtual void TipPanelOnRegister(object[] args)
        {
            _cameraCount = -1;
            UpdateOneSecond();
            TimeUtil.AddUpdate(1000, UpdateOneSecond);
            _cameraCombox?.onChanged.Add(OnCameraComboChanged);
            _protocolCheckBox.selected = false;
        }

        protected virtual void TipPanelOnRemove()
        {
            TimeUtil.RemoveUpdate(1000, UpdateOneSecond);
            _cameraCombox?.onChanged.Remove(OnCameraComboChanged);
        }

        private void OnClickProtocolCheckBox()
        {
        }

        /// <summary>
        /// Opens the link target in a separate web view popup, passing the URL in a JsonData under
        /// "url". Both clicks on the protocol text and EVENT_LINKCLICK notifications come here.
        /// </summary>
        private void OnClickProtocolLink(EventContext context)
        {
            var url = (string)context.data;
            JsonData jd = new JsonData();
            jd["url"] = url;
            Facade.ShowWindowAsync("PopupWebView.Common", new object[] { jd }, false);
        }

        /// <summary>
        /// Syncs the dropdown list's highlighted row with the combo box's current selection before
        /// the list opens.
        /// </summary>
        private void OnCameraComboxTouchBegin()
        {
            GList list = _cameraCombox.dropdown.GetChild("list").asList;
            list.selectedIndex = _cameraCombox.selectedIndex;
        }

        /// <summary>
        /// Gates the camera behind three checks in order: consent, at least one device, then
        /// authorization. Only when all pass does it switch to "rollin", reset the hint timer and
        /// start the camera. OnWebCamStarted later enables the shot button.
        /// </summary>
        protected virtual async void OnClickBtnStart()
        {
            HotLog.LogTrack(MediatorName, "OnClickBtnStart");

            var isChecked = await CheckProtocolChecked();
            if (!isChecked)
                return;

            var devices = WebCamTextureManager.GetAvailableDevices();
            if (devices == null || devices.Length == 0)
            {
                UIModule.MsgBox("", "未检测到摄像头设备", MsgBoxType.OK);
                return;
            }

            var auth = await AIDogProxy.Instance.CheckAuthorization(true, false);
            if (!auth)
                return;

            _stateCtrl.SetSelectedPage("rollin");
            _cameraStartDuration = 0;

            _webCamTextureManger.StartWebCam(null, 640, 480, 20, null);
        }

        /// <summary>
        /// Updates the "nocamera" page only when the device count changes. For example, 0 devices
        /// selects "true", and a later count of 2 selects "false".
        /// </summary>
        private void UpdateOneSecond()
        {
            var devices = WebCamTextureManager.GetAvailableDevices();
            if (_cameraCount != devices.Length)//handled change
            {
                _cameraCount = devices.Length;
                _noCameraCtrl.selectedPage = devices is not { Length: >= 1 } ? "true" : "false";
            }
        }

        private void OnCameraComboChanged()
        {
            Debug.Log("OnCameraComboChanged " + _cameraCombox.selectedIndex);
        }

        /// <summary>
        /// Leaving capture for the tip page always stops the camera, whatever caused the page
        /// change.
        /// </summary>
        private void OnStatePageChanged()
        {
            if (_stateCtrl.selectedPage == "tip")
            {
                _webCamTextureManger?.StopWebCam();
            }
        }

        /// <summary>
        /// Returns true at once if consent is already ticked. Otherwise it shows an OK/Cancel
        /// prompt with the protocol link and, on OK (result 1), ticks the box and returns true.
        /// </summary>
        protected async FSTask<bool> CheckProtocolChecked()
        {
            if (!_protocolCheckBox.selected)
            {
                string str_tips = $"请先阅读并同意<a href=\"{ProtocolUrl}\" text-decoration: none>《人脸信息授权处理协议》</a>";
                GTextField tf = null;
                int oldSize = 0;
                var ret = await UIUtil.MsgBox("MsgBoxStyle6.Common", "", str_tips,
                    "同意并录入", "取消", MsgBoxType.OKCancel,box =>
                    {
                        // Enlarges the prompt text to 24 and keeps the previous size in oldSize,
                        // so it can be written back after the box closes.
                        tf = box.promptTextField;
                        var textFormat = tf.textFormat;
                        oldSize = textFormat.size;
                        textFormat.size = 24;
                        tf.textFormat = textFormat;
                    });

                
                if (tf != null)
                {
                    tf.textFormat.size = oldSize;
                }
                
                if (ret == 1)
                {
                    _protocolCheckBox.selected = true;
                }

                return ret == 1;
            }

            return true;
        }
    }
}
