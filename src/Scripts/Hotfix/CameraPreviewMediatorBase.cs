/*
 * Drives a live camera preview inside a FairyGUI view. OnCreate finds the container, preview
 * loader, prompt text and back button, and hooks resize events. OnRegister builds a
 * CameraAccessController from the subclass's requested width, height and frame rate, subscribes to
 * the late-update tick and starts StartCameraAsync. That method waits, checks permission, opens a
 * WebCamTexture, wraps it in an NTexture for the loader and sets _cameraReady, which the per-frame
 * handler checks before re-applying rotation and mirroring. OnRemove drops the subscriptions,
 * cancels any pending start and releases the camera through StopCamera, while subclasses supply
 * camera parameters and may override child names, prompt texts and lifecycle hooks.
 */
using System.Threading;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 通用摄像头预览 Mediator 基类。负责摄像头初始化、权限处理与画面同步，
    /// 子类只需要声明视图绑定与请求的摄像头参数。
    /// </summary>
    public abstract class CameraPreviewMediatorBase : VeryMediator
    {
        /// <summary>
        /// Root view cast in OnCreate; when the cast fails, the rest of OnCreate is skipped and
        /// every child reference stays null.
        /// </summary>
        protected GComponent _view;
        /// <summary>
        /// Child named by ContainerChildName, or the root view itself when that child is missing or
        /// is not a component; the preview is sized to fill it.
        /// </summary>
        protected GComponent _container;
        protected GLoader _previewLoader;
        protected GTextField _promptField;
        /// <summary>
        /// Colour read from the prompt at setup and restored for non-error messages; stays null
        /// when there is no prompt field.
        /// </summary>
        protected Color? _promptDefaultColor;
        protected WebCamTexture _webCamTexture;
        protected NTexture _previewNTexture;
        protected CameraAccessController _cameraController;
        /// <summary>
        /// Token source for the current start attempt; replaced on each start and cancelled on
        /// removal, so an older attempt stops at its next token check.
        /// </summary>
        protected CancellationTokenSource _cameraInitCts;
        /// <summary>
        /// Set only after a texture is bound; HandleLateUpdate does nothing while it is false.
        /// </summary>
        protected bool _cameraReady;
        /// <summary>
        /// Last rotation and mirror flag applied, so UpdateOrientation can skip frames where
        /// neither changed.
        /// </summary>
        protected int _lastRotation;
        protected bool _lastMirror;

        /// <summary>
        /// Shared by all instances and created on first request by GetBlackPlaceholder.
        /// </summary>
        private static NTexture s_BlackNTexture;
        private static Texture2D s_BlackTexture2D;

        /// <summary>
        /// Requested capture size and frame rate, read once when the controller is built in
        /// OnRegister.
        /// </summary>
        protected abstract int RequestedCameraWidth { get; }
        protected abstract int RequestedCameraHeight { get; }
        protected abstract int RequestedCameraFPS { get; }

        /// <summary>
        /// Child names looked up in the view; a missing child turns that feature off rather than
        /// failing, and a missing container falls back to the root view.
        /// </summary>
        protected virtual string ContainerChildName => "container";
        protected virtual string PreviewChildName => "preview";
        protected virtual string PromptChildName => "prompt";
        protected virtual string BackButtonName => "btnBack";

        /// <summary>
        /// Prompt texts for each stage of camera start-up; subclasses can override them with their
        /// own wording.
        /// </summary>
        protected virtual string PromptInitializing => "正在初始化摄像头...";
        protected virtual string PromptOpening => "正在打开摄像头...";
        protected virtual string PromptPermissionDenied => "摄像头权限未开启，请前往设置开启后点击重试。";
        protected virtual string PromptOpened => "摄像头已开启。";

        public override void OnCreate()
        {
            _view = ViewComponent as GComponent;
            if (_view == null)
            {
                Debug.LogError(GetType().Name + " requires a FairyGUI GComponent view.");
                return;
            }

            // ?.asCom yields null when the child is absent or is not a component, and the root
            // view then serves as the container.
            _container = _view.GetChild(ContainerChildName)?.asCom ?? _view;
            PreparePreviewLoader();
            PreparePrompt();
            BindButtons();

            // The container is subscribed separately only when it is a distinct object, so
            // OnViewResized is not added twice to the root view's event.
            if (_container != null && _container != _view)
            {
                _container.onSizeChanged.Add(OnViewResized);
            }
            _view.onSizeChanged.Add(OnViewResized);

            UpdatePrompt(PromptInitializing);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // The abstract camera properties are read here at registration, and the front-facing
            // preference is switched off.
            _cameraController = new CameraAccessController(RequestedCameraWidth, RequestedCameraHeight, RequestedCameraFPS)
            {
                PreferFrontFacing = false
            };
            // Paired with the matching removal in OnRemove.
            AppModule.onLateUpdate += HandleLateUpdate;
            // Not awaited: start-up runs in the background and reports its progress through the
            // prompt.
            StartCameraAsync();
        }

        public override void OnRemove()
        {
            AppModule.onLateUpdate -= HandleLateUpdate;
            _view?.onSizeChanged.Remove(OnViewResized);
            if (_container != null && _container != _view)
            {
                _container.onSizeChanged.Remove(OnViewResized);
            }

            // Cancelling makes a start that is still in progress stop at its next token check
            // instead of binding a texture after removal.
            _cameraInitCts?.Cancel();
            _cameraInitCts?.Dispose();
            _cameraInitCts = null;

            StopCamera();
            base.OnRemove();
        }

        protected virtual void PreparePreviewLoader()
        {
            var container = _container?.asCom ?? _view;
            _previewLoader = container?.GetChild(PreviewChildName)?.asLoader;
            if (_previewLoader == null)
            {
                return;
            }

            // The loader is centred on its pivot and scaled to cover the container, so
            // UpdateOrientation can rotate and flip it about its centre.
            _previewLoader.autoSize = false;
            _previewLoader.fill = FillType.ScaleNoBorder;
            _previewLoader.align = AlignType.Center;
            _previewLoader.verticalAlign = VertAlignType.Middle;
            _previewLoader.SetPivot(0.5f, 0.5f, true);
            UpdatePreviewSize();
        }

        protected virtual void PreparePrompt()
        {
            // The prompt is looked up on the root view, not inside the container.
            var prompt = _view.GetChild(PromptChildName);
            _promptField = prompt?.asTextField;
            if (_promptField != null)
            {
                _promptDefaultColor = _promptField.color;
            }
        }

        protected virtual void BindButtons()
        {
            var backButton = _view.GetChild(BackButtonName)?.asButton;
            if (backButton != null)
            {
                backButton.onClick.Add(OnBackButtonClicked);
            }
        }

        protected virtual void OnBackButtonClicked()
        {
            Facade.NavigateBack();
        }

        /// <summary>
        /// Each call replaces the previous token source, so a retry cancels any earlier start still
        /// in flight.
        /// </summary>
        protected async FSTask StartCameraAsync()
        {
            _cameraInitCts?.Cancel();
            _cameraInitCts?.Dispose();
            _cameraInitCts = new CancellationTokenSource();
            var cancellationToken = _cameraInitCts.Token;

            try
            {
                // A half-second pause before opening; cancellation during it ends the run silently
                // through the outer catch.
                await FSTask.Delay(500);
                cancellationToken.ThrowIfCancellationRequested();

                UpdatePrompt(PromptOpening);
                var hasPermission = await _cameraController.EnsurePermissionAsync();
                if (!hasPermission)
                {
                    // A result of 1 opens the system settings; either way the run ends in the
                    // denied state and has to be started again.
                    var result = await UIModule.MsgBox("权限申请", "使用该功能需要相机权限，请在系统设置中开启后重试。", MsgBoxType.Confirm, "setting");
                    if (result == 1)
                    {
                        try
                        {
                            _cameraController.OpenSettings();
                        }
                        catch (System.Exception settingsError)
                        {
                            Debug.Log("跳转系统设置失败，请用户手动操作。\n" + settingsError.Message);
                        }

                        await FSTask.Delay(200);
                    }

                    UpdatePrompt(PromptPermissionDenied, true);
                    OnPermissionDenied();
                    return;
                }

                // Releases any texture from an earlier run before opening a new one; this also
                // clears _cameraReady and fires OnCameraStopped.
                StopCamera();

                try
                {
                    _webCamTexture = await _cameraController.EnsureCameraAsync(cancellationToken);
                }
                catch (System.OperationCanceledException)
                {
                    return;
                }
                catch (System.Exception ex)
                {
                    Debug.LogError(string.Format("初始化摄像头失败: {0}", ex));
                    UpdatePrompt(ex.Message, true);
                    return;
                }

                // The old wrapper is disposed before a new one is built around the fresh camera
                // texture.
                _previewNTexture?.Dispose();
                _previewNTexture = new NTexture(_webCamTexture);

                // Without a preview loader the camera still starts, and OnCameraStarted still
                // receives the texture.
                if (_previewLoader != null)
                {
                    _previewLoader.texture = _previewNTexture;
                    UpdatePreviewSize();
                    // force applies the first orientation even when the camera reports the cached
                    // defaults; for example, rotation 0 and unmirrored would otherwise match the
                    // initial 0 and false and be skipped.
                    UpdateOrientation(true);
                }

                _cameraReady = true;
                UpdatePrompt(PromptOpened);
                OnCameraStarted(_webCamTexture);
            }
            catch (System.OperationCanceledException)
            {
                // 忽略取消
            }
            catch (System.Exception ex)
            {
                // Any other failure, including one from the permission check or the dialog, ends
                // with a generic error prompt.
                Debug.LogError(string.Format("初始化摄像头失败: {0}", ex));
                UpdatePrompt("初始化摄像头失败，请检查设备后重试。", true);
            }
        }

        /// <summary>
        /// Clears the ready flag first so HandleLateUpdate stops using the texture, then releases
        /// the NTexture wrapper and the camera texture and fires the stop hook.
        /// </summary>
        protected virtual void StopCamera()
        {
            _cameraReady = false;
            _previewNTexture?.Dispose();
            _previewNTexture = null;

            CameraAccessController.StopAndDispose(ref _webCamTexture);
            OnCameraStopped();
        }

        /// <summary>
        /// Builds a 1x1 black texture on first use and rebuilds it if either static is null;
        /// returns null if creation threw.
        /// </summary>
        private static NTexture GetBlackPlaceholder()
        {
            if (s_BlackNTexture == null || s_BlackTexture2D == null)
            {
                try
                {
                    s_BlackTexture2D = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                    s_BlackTexture2D.SetPixel(0, 0, Color.black);
                    s_BlackTexture2D.Apply();
                    s_BlackNTexture = new NTexture(s_BlackTexture2D);
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning(string.Format("Create black placeholder failed: {0}", e));
                }
            }
            return s_BlackNTexture;
        }

        /// <summary>
        /// Runs on every late update; it waits until the camera is ready and playing, then re-syncs
        /// orientation and hands the texture to the subclass hook.
        /// </summary>
        private void HandleLateUpdate()
        {
            if (!_cameraReady || _webCamTexture == null || !_webCamTexture.isPlaying)
            {
                return;
            }

            UpdateOrientation();
            OnCameraLateUpdate(_webCamTexture);
        }

        /// <summary>
        /// Empty extension points, called after a successful start, on every stop (including the
        /// one at the beginning of each start), on permission denial and on each late update while
        /// the camera is playing.
        /// </summary>
        protected virtual void OnCameraStarted(WebCamTexture texture) { }
        protected virtual void OnCameraStopped() { }
        protected virtual void OnPermissionDenied() { }
        protected virtual void OnCameraLateUpdate(WebCamTexture texture) { }

        protected void UpdateOrientation(bool force = false)
        {
            if (_webCamTexture == null || _previewLoader == null)
            {
                return;
            }

            var rotation = _webCamTexture.videoRotationAngle;
            var mirrored = _webCamTexture.videoVerticallyMirrored;

            // Unchanged rotation and mirroring need no re-apply, unless force is set.
            if (!force && rotation == _lastRotation && mirrored == _lastMirror)
            {
                return;
            }

            _lastRotation = rotation;
            _lastMirror = mirrored;

            // When there is no controller, the fallback counter-rotates by the reported angle and
            // flips vertically when mirrored; for example, 90 degrees mirrored gives Rotation -90,
            // ScaleX 1 and ScaleY -1.
            var orientation = _cameraController?.ComputeOrientation(_webCamTexture) ?? new CameraOrientation
            {
                Rotation = -rotation,
                ScaleX = 1f,
                ScaleY = mirrored ? -1f : 1f
            };

            _cameraController?.ApplyOrientationToLoader(_previewLoader, orientation);
        }

        protected void UpdatePreviewSize()
        {
            if (_previewLoader == null)
            {
                return;
            }

            var container = _container?.asCom ?? _view;
            if (container == null)
            {
                return;
            }

            // The loader spans the whole container and, with its centred pivot, sits at the
            // container centre; for example, a 1080x1920 container gives position (540, 960).
            _previewLoader.SetSize(container.width, container.height);
            _previewLoader.SetPosition(container.width / 2f, container.height / 2f, 0f);
        }

        private void OnViewResized()
        {
            UpdatePreviewSize();
        }

        /// <summary>
        /// Errors are tinted light red, and other messages restore the colour read at setup; with
        /// no prompt field, the message only goes to the log.
        /// </summary>
        protected void UpdatePrompt(string message, bool isError = false)
        {
            if (_promptField != null)
            {
                _promptField.text = message;
                if (_promptDefaultColor.HasValue)
                {
                    _promptField.color = isError ? new Color(1f, 0.36f, 0.36f) : _promptDefaultColor.Value;
                }
            }
            else
            {
                Debug.Log(message);
            }
        }
    }
}
