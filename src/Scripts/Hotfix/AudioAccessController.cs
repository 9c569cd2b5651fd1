/*
 * Reports whether the Windows microphone privacy state is authorized and lists Unity microphone
 * device names, caching the list after the first read until a caller asks for a refresh.
 */
using System;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class AudioAccessController
    {
        private string[] _cachedDevices;

        public bool HasPermissionAsync()
        {
            return WindowsMicrophonePrivacy.GetState() == MicrophonePrivacyState.Authorized;
        }

        public string[] GetDevices(bool refresh = false)
        {
            if (refresh || _cachedDevices == null)
            {
                RefreshDevices();
            }

            // If the list is still null after a refresh, callers get an empty array instead of
            // null.
            return _cachedDevices ?? Array.Empty<string>();
        }

        private void RefreshDevices()
        {
            _cachedDevices = UnityEngine.Microphone.devices;
        }

        public async FSTask<bool> EnsurePermissionAsync()
        {
            return WindowsMicrophonePrivacy.GetState() == MicrophonePrivacyState.Authorized;
        }

        public void OpenSettings()
        {
        }
    }
}
