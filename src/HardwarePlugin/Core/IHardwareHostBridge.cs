/*
 * Declares the host services a hardware plugin calls: running JavaScript, requesting microphone or
 * camera permission asynchronously, tracking events and reporting device start failures.
 */
using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace HardwarePlugin.Core
{
    public enum HardwarePermission
    {
        Microphone = 0,
        Camera = 1
    }

    public interface IHardwareHostBridge
    {
        void ExecuteJS(string jsCode);
        FSTask<bool> RequestPermissionAsync(HardwarePermission permission);
        void TrackEvent(string eventName, Dictionary<string, object> parameters = null);
        void NotifyDeviceStartFailed(HardwarePermission permission, string errorMessage);
    }
}
