/*
 * Starts and stops the camera through the shared WebCamTextureManager instance and reports whether
 * it is showing. ShowAsync answers at once when the camera is already showing, a start is already
 * pending, no device exists, or the manager is already running. Otherwise it subscribes to the
 * manager's started and failed events, asks it to start, and returns a task that the first of
 * those events or the Success start callback completes. Each completion path unsubscribes both
 * handlers and clears the pending source before setting the result, so later signals find nothing
 * to complete. Hide, also called by Dispose, resolves any pending show with false and stops the
 * camera.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using VeryFS.Framework.Utility;

namespace HardwarePlugin.Boards.PriviLio
{
    public sealed class PriviLioCameraRuntime : IDisposable
    {
        private readonly WebCamTextureManager _webCamTextureManager;
        /// <summary>
        /// Non-null only while a start is in flight; every ShowAsync call made in that time gets
        /// this same task.
        /// </summary>
        private TaskCompletionSource<bool> _pendingShowCompletion;
        private Action _onWebCamStarted;
        private Action<WebCamError, string> _onWebCamFailed;
        private string _deviceName = string.Empty;

        public PriviLioCameraRuntime()
        {
            _webCamTextureManager = WebCamTextureManager.Instance;
        }

        public bool IsShowing { get; private set; }
        public Texture CurrentTexture => _webCamTextureManager.Texture;

        public Task<bool> ShowAsync()
        {
            // Showing without a texture does not count and falls through to a fresh start.
            if (IsShowing && _webCamTextureManager.Texture != null)
                return Task.FromResult(true);

            // A second call during a start shares the pending task instead of starting the camera
            // again.
            if (_pendingShowCompletion != null)
                return _pendingShowCompletion.Task;

            WebCamDevice[] devices = WebCamTextureManager.GetAvailableDevices();
            if (devices == null || devices.Length == 0)
            {
                Debug.LogWarning("[PriviLioCameraRuntime] No camera device found.");
                return Task.FromResult(false);
            }

            // No start is needed here; the result is true only if the manager already has a
            // texture.
            if (_webCamTextureManager.IsRunning)
            {
                IsShowing = true;
                _deviceName = _webCamTextureManager.Texture != null ? _webCamTextureManager.Texture.deviceName : string.Empty;
                return Task.FromResult(_webCamTextureManager.Texture != null);
            }

            var completion = new TaskCompletionSource<bool>();
            // Stored before subscribing and starting, so a callback that fires during StartWebCam
            // still finds the pending source.
            _pendingShowCompletion = completion;
            _onWebCamStarted = () =>
            {
                UnsubscribeWebCamEvents();
                IsShowing = true;
                _deviceName = _webCamTextureManager.Texture != null ? _webCamTextureManager.Texture.deviceName : string.Empty;
                // Taking and clearing the source before completing it means a second signal for
                // the same start sees null; TrySetResult also tolerates an already completed task.
                var pending = _pendingShowCompletion;
                _pendingShowCompletion = null;
                pending?.TrySetResult(_webCamTextureManager.Texture != null);
            };
            _onWebCamFailed = (error, message) =>
            {
                UnsubscribeWebCamEvents();
                Debug.LogWarning($"[PriviLioCameraRuntime] Start camera failed: error={error}, message={message}");
                IsShowing = false;
                var pending = _pendingShowCompletion;
                _pendingShowCompletion = null;
                pending?.TrySetResult(false);
            };
            _webCamTextureManager.OnWebCamStarted += _onWebCamStarted;
            _webCamTextureManager.OnWebCamFailed += _onWebCamFailed;

            // PermissionRequested is ignored so the task keeps waiting for the events. Other
            // errors are also left to the OnWebCamFailed event. If neither fires, the task stays
            // pending until Hide resolves it with false.
            _webCamTextureManager.StartWebCam(null, 640, 480, 20, (error, message) =>
            {
                if (error == WebCamError.PermissionRequested)
                    return;
                if (error == WebCamError.Success)
                {
                    UnsubscribeWebCamEvents();
                    IsShowing = true;
                    _deviceName = _webCamTextureManager.Texture != null ? _webCamTextureManager.Texture.deviceName : string.Empty;
                    var pending = _pendingShowCompletion;
                    _pendingShowCompletion = null;
                    pending?.TrySetResult(_webCamTextureManager.Texture != null);
                }
            }, 2);

            return completion.Task;
        }

        /// <summary>
        /// Any waiting ShowAsync caller gets false before the camera is stopped.
        /// </summary>
        public void Hide()
        {
            UnsubscribeWebCamEvents();
            IsShowing = false;
            var pending = _pendingShowCompletion;
            _pendingShowCompletion = null;
            pending?.TrySetResult(false);
            _webCamTextureManager.StopWebCam();
        }

        /// <summary>
        /// Each handler is nulled after removal, so repeated calls are harmless.
        /// </summary>
        private void UnsubscribeWebCamEvents()
        {
            if (_onWebCamStarted != null)
            {
                _webCamTextureManager.OnWebCamStarted -= _onWebCamStarted;
                _onWebCamStarted = null;
            }
            if (_onWebCamFailed != null)
            {
                _webCamTextureManager.OnWebCamFailed -= _onWebCamFailed;
                _onWebCamFailed = null;
            }
        }

        public Dictionary<string, object> Snapshot()
        {
            return new Dictionary<string, object>
            {
                { "isShowing", IsShowing },
                { "deviceName", _deviceName },
                { "hasTexture", _webCamTextureManager.Texture != null }
            };
        }

        public void Dispose()
        {
            Hide();
        }
    }
}
