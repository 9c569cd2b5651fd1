/*
 * Scans QR codes from a camera preview and hands the decoded text to the rest of the app. The base
 * class runs the camera and calls OnCameraLateUpdate each frame. That call asks the scan
 * controller to decode until a code is found. A found code sets _qrCodeDetected, which stops
 * further decoding, pauses the camera and sends CMD_QR_ROUTE with the text. Later notifications
 * decide what happens next: a handled code leaves the camera paused, an unsupported code resets
 * the flag and resumes scanning, and a close request stops the camera and navigates back.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;

namespace Scripts.Hotfix
{
    [View("ScanQRCodeView.Universal", 0)]
    public class ScanQRCodeMediator : CameraPreviewMediatorBase
    {
        /// <summary>
        /// The new modifier hides the base class's Name with this mediator's own name.
        /// </summary>
        public new const string Name = "ScanQRCodeMediator";

        private const int kRequestedCameraWidth = 1280;
        private const int kRequestedCameraHeight = 720;
        private const int kRequestedCameraFPS = 30;
        /// <summary>
        /// Passed to QRCodeScanController when each showing starts.
        /// </summary>
        private const float QRCodeScanInterval = 2f;

        private Texture2D _capturedTexture;
        private NTexture _capturedNTexture;
        /// <summary>
        /// While true, frames are not decoded, so one code triggers only one CMD_QR_ROUTE until it
        /// is reset.
        /// </summary>
        private bool _qrCodeDetected;
        private Controller _state;
        private QRCodeScanController _qrController;

        public override string MediatorName => Name;

        public override void OnCreate()
        {
            base.OnCreate();
            _state = _view.GetController("state");
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            _qrCodeDetected = false;
            // A new controller is made for each showing, and OnRemove disposes it.
            _qrController = new QRCodeScanController(QRCodeScanInterval);
        }

        public override void OnRemove()
        {
            // Released before base.OnRemove runs.
            DisposeCapturedTexture();
            _qrController?.Dispose();
            _qrController = null;
            base.OnRemove();
        }

        public override string[] ListNotificationInterests()
        {
            return new[]
            {
                "EVT_QR_ROUTE_HANDLED",
                "EVT_QR_ROUTE_UNSUPPORTED",
                "EVT_QR_CLOSE_SCANNER",
            };
        }

        public override void HandleNotification(INotification notification)
        {
            Debug.Log($"ScanQRCodeMediator HandleNotification: {notification.Name}");
            switch (notification.Name)
            {
                case "EVT_QR_ROUTE_HANDLED":
                {
                    OnQRHandled(notification.Body as string);
                    break;
                }
                case "EVT_QR_ROUTE_UNSUPPORTED":
                {
                    OnQRUnsupported(notification.Body as string);
                    break;
                }
                case "EVT_QR_CLOSE_SCANNER":
                {
                    try
                    {
                        // Any failure while stopping the camera is swallowed so that navigating
                        // back still happens.
                        StopCamera();
                    }
                    catch { }
                    Facade.NavigateBack(null);
                    break;
                }
            }
        }

        private void OnQRHandled(string code)
        {
            try
            {
                // Unity's bool conversion also treats a destroyed texture as false, not just a
                // null reference.
                if (_webCamTexture)
                {
                    if (_webCamTexture.isPlaying)
                    {
                        _webCamTexture.Pause();
                    }
                }
            }
            catch { }
        }

        private void OnQRUnsupported(string code)
        {
            Facade.ShowHint("暂不支持该二维码", false);
            // Sets the view's state controller back to page 0 and clears the detected flag so
            // decoding resumes on the next camera frame.
            _state?.SetSelectedIndex(0);
            _qrCodeDetected = false;
            // 错误提示，自动继续相机扫描
            try
            {
                // A paused camera is played again. If there is no camera texture at all, the
                // camera is started anew.
                if (_webCamTexture != null && !_webCamTexture.isPlaying)
                {
                    _webCamTexture.Play();
                }
                else if (_webCamTexture == null)
                {
                    StartCameraAsync();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            UpdatePrompt("请对准二维码", false);
        }

        private void DisposeCapturedTexture()
        {
            Debug.Log($"ScanQRCodeMediator DisposeCapturedTexture");
            // The preview loader is detached first so it never points at a disposed texture.
            if (_previewLoader != null && _previewLoader.texture == _capturedNTexture)
            {
                _previewLoader.texture = null;
            }

            _capturedNTexture?.Dispose();
            _capturedNTexture = null;

            if (_capturedTexture != null)
            {
                UnityEngine.Object.Destroy(_capturedTexture);
                _capturedTexture = null;
            }
        }

        protected override void OnCameraLateUpdate(WebCamTexture texture)
        {
            UpdateQrCodeScanning();
        }

        private void UpdateQrCodeScanning()
        {
            // Also returns when no controller exists, which is the case after OnRemove.
            if (_qrCodeDetected || _qrController == null)
                return;

            if (_qrController.TryDecode(_webCamTexture, out string code))
            {
                QRCodeDetected(code);
            }
        }

        private void QRCodeDetected(string code)
        {
            // Set before anything else so later frames skip decoding while the code is being
            // routed.
            _qrCodeDetected = true;
            UpdatePrompt($"检测到二维码：{code}", false);

            Debug.Log($"扫描到二维码内容: {code}");
            try
            {
                if (_webCamTexture)
                {
                    if (_webCamTexture.isPlaying)
                    {
                        _webCamTexture.Pause();
                    }
                }
            }
            catch { }
            // 发送二维码路由通知
            Facade.SendNotification("CMD_QR_ROUTE", code);
        }

        protected override int RequestedCameraWidth => kRequestedCameraWidth;
        protected override int RequestedCameraHeight => kRequestedCameraHeight;
        protected override int RequestedCameraFPS => kRequestedCameraFPS;
        /// <summary>
        /// With no camera permission, the scanner closes at once by navigating back.
        /// </summary>
        protected override void OnPermissionDenied()
        {
            Facade.NavigateBack(null);
        }
    }
}
