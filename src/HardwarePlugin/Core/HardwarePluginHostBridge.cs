/*
 * Gives plugin code host services through IHardwareHostBridge: running JavaScript in an embedded
 * browser, asking for camera or microphone permission and then checking that a device exists,
 * sending analytics events, and raising host notifications through VeryFacade. A permission
 * request goes from RequestPermissionAsync to a per-device method. That method awaits the access
 * controller and then either shows a settings prompt and reports denial, or probes for devices and
 * shows an unavailable prompt. The _isMainHost flag is fixed in the constructor and gates every
 * message box, analytics event and notification. A non-main host still gets true/false results but
 * only writes logs. Both access controllers belong to this instance and are reused for every
 * request.
 */
using System;
using System.Collections.Generic;
using HardwarePlugin.PriviLio;
using HardwarePlugin.PriviLio.Common;
using Scripts.Application;
using Scripts.Hotfix;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using MsgBoxType = VeryFS.Framework.Runtime.MsgBoxType;

namespace HardwarePlugin.Core
{
    /// <summary>
    /// 硬件插件宿主桥接：由宿主注入给插件
    /// 负责 EmbeddedBrowser 回程、主进程事件通知、权限检查、设备状态查询
    /// 实现 IHardwareHostBridge，插件侧仅依赖接口类型，不依赖本类
    /// </summary>
    public sealed class HardwarePluginHostBridge : IHardwareHostBridge
    {
        private const string TAG = "[HardwarePluginHostBridge]";
        private const string DefaultMsgBoxViewName = "MsgBoxStyle3.Common";
        /// <summary>
        /// Analytics event name used for both popups, the missing-device one and the start-failure
        /// one, through TrackDeviceErrorPopupShow.
        /// </summary>
        private const string VirtualRunDeviceErrorPopupShowEvent = "coding_simulationRun_device_erro_popup_show";

        /// <summary>
        /// 是否为主宿主：仅主宿主响应弹窗等 UI
        /// </summary>
        private readonly bool _isMainHost;

        /// <summary>
        /// 内嵌浏览器实例：无参构造为 null（未注册 EmbeddedBrowser）
        /// </summary>
        private readonly EmbeddedBrowser _browser;

        /// <summary>
        /// 摄像头权限+可用性：直接通过权限控制器申请权限
        /// </summary>
        private readonly Scripts.Hotfix.CameraAccessController _cameraAccessController = new Scripts.Hotfix.CameraAccessController();

        /// <summary>
        /// 麦克风权限+可用性：直接通过权限控制器申请权限
        /// </summary>
        private readonly Scripts.Hotfix.AudioAccessController _audioAccessController = new Scripts.Hotfix.AudioAccessController();

        /// <summary>
        /// 构造函数：注入是否主宿主 + 浏览器实例
        /// </summary>
        public HardwarePluginHostBridge(bool isMainHost = false, EmbeddedBrowser browser = null)
        {
            // Both values are readonly, so host role and browser stay fixed for the bridge's
            // lifetime.
            _isMainHost = isMainHost;
            _browser = browser;
        }

        #region IHardwareHostBridge 实现

        /// <summary>
        /// 执行 JS 回程
        /// 当 _browser 为 null 时（无参构造/未注册浏览器）静默跳过，避免抛异常
        /// </summary>
        public void ExecuteJS(string jsCode)
        {
            // A null or empty script is logged and dropped before the browser is touched.
            if (string.IsNullOrEmpty(jsCode))
            {
                UnityEngine.Debug.LogWarning($"{PriviLioLog.Tag} [回程] ExecuteJS: jsCode 为空，跳过");
                return;
            }
            if (_browser == null)
            {
                // 未注册 EmbeddedBrowser 时回程无法生效，吞到这里避免空引用
                UnityEngine.Debug.LogWarning($"{PriviLioLog.Tag} [回程] ExecuteJS: browser 为 null，回程被丢弃");
                return;
            }
            _browser.EvaluateJavaScript(jsCode);
        }

        /// <summary>
        /// 按权限类型申请权限并检查设备；异常时记录日志并返回 false
        /// </summary>
        public async FSTask<bool> RequestPermissionAsync(HardwarePermission permission)
        {
            // The catch covers anything thrown on either permission path, including the awaited
            // message boxes, so the caller gets false instead of a faulted task.
            try
            {
                switch (permission)
                {
                    case HardwarePermission.Microphone:
                    {
                        bool granted = await RequestMicrophonePermissionAsync();
                        return granted;
                    }
                    case HardwarePermission.Camera:
                    {
                        bool granted = await RequestCameraPermissionAsync();
                        return granted;
                    }
                }

                // Any enum value other than Microphone or Camera falls out of the switch and
                // returns false without any prompt.
                UnityEngine.Debug.LogWarning($"{TAG} RequestPermissionAsync: unsupported permission={permission}");
                return false;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG} RequestPermissionAsync failed: permission={permission}, error={e}");
                return false;
            }
        }

        /// <summary>
        /// 上报运行期事件到神策；仅主宿主上报，避免重复埋点。
        /// </summary>
        public void TrackEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            // A null or empty event name is dropped with no log.
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            // Non-main hosts only log, so each event is reported by a single host.
            if (!_isMainHost)
            {
                UnityEngine.Debug.Log($"{TAG} TrackEvent skipped (not main host): {eventName}");
                return;
            }
            SensorsAnalytics.SensorsDataAPI.Track(eventName, parameters);
        }

        /// <summary>
        /// 设备启动失败弹窗：权限已授予但底层设备 Open/Start 失败时触发
        /// 复用 EVENT_PRIVILIO_DEVICE_START_FAILED 事件，主工程监听后弹出 MsgBox 警告
        /// </summary>
        public void NotifyDeviceStartFailed(HardwarePermission permission, string errorMessage)
        {
            // Any permission other than Camera is labelled as the microphone here and in the error
            // type below.
            string permissionName = permission == HardwarePermission.Camera ? "摄像头" : "麦克风";
            UnityEngine.Debug.LogWarning($"{TAG} NotifyDeviceStartFailed: {permissionName} 启动失败, error={errorMessage}");

            // The warning is logged on every host, but popup tracking and the notification happen
            // only on the main host.
            if (!_isMainHost)
            {
                return;
            }

            TrackDeviceErrorPopupShow(permission, permission == HardwarePermission.Camera ? "camera_start_failed" : "mic_start_failed");

            // errorMessage is appended as given; a null message interpolates to an empty string.
            PriviLioRunErrorData errorData = new PriviLioRunErrorData(
                $"{permissionName}启动失败",
                $"{permissionName}启动失败，请检查{permissionName}是否被其他应用占用，或重新插拔设备。\n错误详情：{errorMessage}");
            // Only the notification is sent here; showing the message is left to whoever listens
            // for this event name.
            VeryFacade.Instance.SendNotification("EVENT_PRIVILIO_DEVICE_START_FAILED", errorData);
        }

        #endregion

        #region 权限检查

        /// <summary>
        /// 请求摄像头权限：直接 await CameraAccessController.EnsurePermissionAsync()
        /// 权限拒绝 / 设备不可用 时使用 await 弹窗，确保玩家确认后才继续
        /// </summary>
        private async FSTask<bool> RequestCameraPermissionAsync()
        {
            // 直接通过权限控制器申请权限
            bool granted = await _cameraAccessController.EnsurePermissionAsync();

            // On the main host the box is awaited, so the caller's await does not resume until the
            // player closes it.
            if (!granted)
            {
                // 权限拒绝：用 await 弹窗等玩家点「去设置」
                if (_isMainHost)
                {
                    var msgBoxResult = await UIUtil.MsgBox(
                        DefaultMsgBoxViewName,
                        "小提示",
                        "运行过程中需要使用摄像头\n请在系统设置中开启权限",
                        "去设置", "取消",
                        MsgBoxType.TwoBtn
                    );
                    // Only a result of 1 opens system settings. Any other result goes straight to
                    // the denial notification. Either way false is returned, so a later request
                    // must check permission again.
                    if (msgBoxResult == 1)
                    {
                        _cameraAccessController.OpenSettings();
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"{TAG} RequestCameraPermissionAsync: denied, skipping MsgBox (not in main host)");
                }
                // Called on both branches; NotifyPermissionDenied applies its own main-host check.
                NotifyPermissionDenied();
                return false;
            }

            // 权限已授予后探测设备是否存在：
            // - 无摄像头设备时 await ShowDeviceUnavailablePopup → 返回 false
            if (!HasCameraDevice())
            {
                // The device probe runs only after permission is granted. A missing device awaits
                // the popup and the request reports false.
                await ShowDeviceUnavailablePopup(HardwarePermission.Camera);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 请求麦克风权限：直接 await AudioAccessController.EnsurePermissionAsync()
        /// 权限拒绝 / 设备不可用 时使用 await 弹窗，确保玩家确认后才继续
        /// </summary>
        private async FSTask<bool> RequestMicrophonePermissionAsync()
        {
            // 直接通过权限控制器申请权限
            bool granted = await _audioAccessController.EnsurePermissionAsync();

            // Mirrors the camera flow, using the audio controller and microphone wording; keep the
            // two methods in step when changing either.
            if (!granted)
            {
                // 权限拒绝：用 await 弹窗等玩家点「去设置」
                if (_isMainHost)
                {
                    var msgBoxResult = await UIUtil.MsgBox(
                        DefaultMsgBoxViewName,
                        "小提示",
                        "运行过程中需要使用麦克风\n请在系统设置中开启权限",
                        "去设置", "取消",
                        MsgBoxType.TwoBtn
                    );
                    if (msgBoxResult == 1)
                    {
                        _audioAccessController.OpenSettings();
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"{TAG} RequestMicrophonePermissionAsync: denied, skipping MsgBox (not in main host)");
                }
                NotifyPermissionDenied();
                return false;
            }

            // 权限已授予后探测设备是否存在：
            // - 无麦克风设备时 await ShowDeviceUnavailablePopup → 返回 false
            if (!HasMicrophoneDevice())
            {
                await ShowDeviceUnavailablePopup(HardwarePermission.Microphone);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 设备探测：检测摄像头设备是否存在
        /// </summary>
        private bool HasCameraDevice()
        {
            try
            {
                // A null or empty array counts as no camera. An exception is logged and also
                // counts as absent, so a failed probe leads to the unavailable popup rather than a
                // fault.
                UnityEngine.WebCamDevice[] devices = _cameraAccessController.GetDevices(true);
                return devices != null && devices.Length > 0;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"{TAG} HasCameraDevice failed: {e}");
                return false;
            }
        }

        /// <summary>
        /// 设备探测：检测麦克风设备是否存在
        /// </summary>
        private bool HasMicrophoneDevice()
        {
            try
            {
                // Same rules as the camera probe: null, empty or throwing all mean no microphone.
                string[] devices = _audioAccessController.GetDevices(true);
                return devices != null && devices.Length > 0;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning($"{TAG} HasMicrophoneDevice failed: {e}");
                return false;
            }
        }

        /// <summary>
        /// 设备不可用弹窗：告知玩家接入设备
        /// 主宿主时用 await 弹窗等玩家确认
        /// 非主宿主时不弹窗
        /// </summary>
        private async FSTask ShowDeviceUnavailablePopup(HardwarePermission permission)
        {
            // Tracking runs on every host but goes through TrackEvent, which drops it on non-main
            // hosts. error_type is no_camera for Camera and no_mic otherwise.
            TrackDeviceErrorPopupShow(permission, permission == HardwarePermission.Camera ? "no_camera" : "no_mic");

            string deviceName = permission == HardwarePermission.Camera ? "摄像头" : "麦克风";

            if (_isMainHost)
            {
                // One-button box; the empty second label goes with MsgBoxType.OneBtn.
                var result = await UIUtil.MsgBox(
                    DefaultMsgBoxViewName,
                    $"未检测到{deviceName}",
                    $"运行当前代码前需要使用{deviceName}，请检查{deviceName}连接情况。",
                    "知道了", "",
                    MsgBoxType.OneBtn);
                // 玩家确认后发送设备不可用通知
                if (result == 1)
                {
                    // Only a result of 1 sends the unavailable notification. Non-main hosts show
                    // nothing and return at once.
                    VeryFacade.Instance.SendNotification("EVENT_PRIVILIO_DEVICE_UNAVAILABLE");
                }
            }
        }

        /// <summary>
        /// 通知权限被拒绝（仅主宿主发送）
        /// </summary>
        private void NotifyPermissionDenied()
        {
            if (!_isMainHost)
            {
                return;
            }

            // 发模块通知
            VeryFacade.Instance.SendNotification("EVENT_PRIVILIO_PERMISSION_DENIED");
        }

        /// <summary>
        /// Builds the popup-show payload: AppProxy's common properties when available, then
        /// error_type and the hardware connection state added on top.
        /// </summary>
        private void TrackDeviceErrorPopupShow(HardwarePermission permission, string errorType)
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // An empty dictionary is used when the proxy is missing, is not an AppProxy, or
            // returns null properties.
            Dictionary<string, object> parameters = appProxy?.BuildCommonTrackProperties(false) ?? new Dictionary<string, object>();
            parameters["error_type"] = errorType;
            // Any status other than Connected is reported as "disconnect".
            parameters["hardware_connection_status"] = Singleton<HardwareManager>.Instance.HardwareStatus == ScratchIDE.Proxy.HardwareStatusEnum.Connected
                ? "connect"
                : "disconnect";
            // Sent through TrackEvent so the main-host check and the empty-name check still apply.
            TrackEvent(VirtualRunDeviceErrorPopupShowEvent, parameters);
        }

        #endregion
    }
}
