/*
 * Writes microphone and camera availability into a caller's property dictionary under the keys
 * mic_state_jc and cam_state_jc. Each check asks its access controller for permission and, only
 * when permission is granted, whether any device is listed. When both are true the value is
 * "normal". Otherwise mobile and standalone macOS players get "no_permission" and other platforms
 * get "no_device". An exception during a check also writes "no_device".
 */
using UnityEngine;

namespace Scripts.Hotfix
{
    using UnityEngine;
    using System.Collections.Generic;

    public static class DeviceStateHelper
    {
        // 权限控制器
        private static readonly AudioAccessController AudioController = new AudioAccessController();
        private static readonly CameraAccessController CameraController = new CameraAccessController();

		//填充摄像头麦克风权限状态
		public static void FillMicAndCamState(Dictionary<string, object> property)
		{
			// A null dictionary is logged and skipped, so neither key is written.
			if (property == null)
			{
				Debug.LogError("[46013] error fill cam & mic state, property is null");
				return;
			}

			// 平台特定处理流程
			bool isMobile = Application.isMobilePlatform;
			// Only the standalone macOS player counts here, because the macOS editor reports a
			// different RuntimePlatform value.
			bool isMac = Application.platform == RuntimePlatform.OSXPlayer;

			// Android/iOS 统一走权限流程
			FillMicState(property, isMobile, isMac);
			FillCamState(property, isMobile, isMac);
		}

		private static void FillMicState(Dictionary<string, object> property, bool isMobile, bool isMac)
        {
            try
            {
				// 权限检查流程
				bool hasPermission = AudioController.HasPermissionAsync();
				// The && short-circuits, so the device list is only queried after permission is
				// granted.
				bool hasDevice = hasPermission && AudioController.GetDevices(true).Length > 0;

				// Example: on Windows with permission granted but zero microphones, the result is
				// "no_device". On Android, the same case gives "no_permission".
				string micState = (hasPermission && hasDevice)
					? "normal"
					: (isMobile || isMac) ? "no_permission" : "no_device";

				property["mic_state_jc"] = micState;
				Debug.Log($"[46013] fill mic state: {micState}");
			}
            catch (System.Exception ex)
            {
                Debug.LogError($"[46013] error fill mic state: {ex.Message}");
                property["mic_state_jc"] = "no_device";
            }
        }

        private static void FillCamState(Dictionary<string, object> property, bool isMobile, bool isMac)
        {
            try
            {
				// 权限检查流程
				bool hasPermission = CameraController.HasPermission();
				bool hasDevice = hasPermission && CameraController.GetDevices(true).Length > 0;

				string camState = (hasPermission && hasDevice)
					? "normal"
					: (isMobile || isMac) ? "no_permission" : "no_device";

				property["cam_state_jc"] = camState;
				Debug.Log($"[46013] fill cam state: {camState}");

			}
            catch (System.Exception ex)
            {
                Debug.LogError($"[46013] error fill cam state: {ex.Message}");
                property["cam_state_jc"] = "no_device";
            }
        }
    }
}
