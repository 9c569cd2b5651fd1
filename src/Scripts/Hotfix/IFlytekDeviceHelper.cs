/*
 * Reads a device identifier through a static JNI call on an Android bridge class. GetDeviceId
 * makes a single synchronous call, and GetDeviceIdWithRetryAsync repeats it with delays until it
 * gets a non-empty value. Off Android, in the editor, or on any exception, the result is an empty
 * string rather than null.
 */
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 讯飞硬件设备标识查询桥接助手（通过 Android JNI 调用桥接层）
    /// 仅Android平台生效，其他平台返回空字符串
    /// </summary>
    public static class IFlytekDeviceHelper
    {
        private const string TAG = "[IFlytekDevice]";
        /// <summary>桥接类（fully-qualified class name）</summary>
        private const string kBridgeClass = "com.solvonor.unityide.controller.BridgeIDECall";

        /// <summary>
        /// 同步获取当前设备的唯一标识
        ///
        /// Returns:
        ///   设备唯一标识字符串；获取失败时返回空字符串
        /// </summary>
        public static string GetDeviceId()
        {
            // The editor is excluded even when its platform target is Android, because no JNI
            // bridge exists there.
            if (UnityEngine.Application.platform != RuntimePlatform.Android || UnityEngine.Application.isEditor)
            {
                Debug.Log($"{TAG} GetDeviceId: non-Android, return empty");
                return string.Empty;
            }
            try
            {
                // The using block releases the Java class reference after each call.
                using (var bridge = new AndroidJavaClass(kBridgeClass))
                {
                    var deviceId = bridge.CallStatic<string>("getDeviceId");
                    if (string.IsNullOrEmpty(deviceId))
                        Debug.LogWarning($"{TAG} GetDeviceId: empty — SDK may not have called back yet (timing issue) or device is not supported");
                    else
                        Debug.Log($"{TAG} GetDeviceId: deviceId=\"{deviceId}\"");
                    // A null returned from Java becomes an empty string.
                    return deviceId ?? string.Empty;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"{TAG} GetDeviceId: exception={e.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// 带重试的异步获取设备ID
        ///
        /// Args:
        ///   retries        — 最大尝试次数（默认 3 次）
        ///   intervalMs    — 每次重试间隔（毫秒，默认 500ms）
        ///
        /// Returns:
        ///   设备唯一标识字符串；全部重试失败时返回空字符串
        /// </summary>
        public static async System.Threading.Tasks.Task<string> GetDeviceIdWithRetryAsync(int retries = 3, int intervalMs = 500)
        {
            // With the defaults, this makes up to 3 calls and waits 500 ms after each empty one,
            // including the last, so it takes about 1500 ms before giving up. A retries value of 0
            // or less returns empty without calling.
            for (int i = 0; i < retries; i++)
            {
                var deviceId = GetDeviceId();
                Debug.Log($"{TAG} GetDeviceIdWithRetry retry={i}: deviceId=\"{deviceId}\"");
                if (!string.IsNullOrEmpty(deviceId))
                    return deviceId;
                await System.Threading.Tasks.Task.Delay(intervalMs);
            }
            Debug.LogWarning($"{TAG} GetDeviceIdWithRetry: all {retries} retries empty");
            return string.Empty;
        }
    }
}
