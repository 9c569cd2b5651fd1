using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Reads Windows' privacy switch for a device (Settings, Privacy: camera, microphone): the
    /// user's consent store says "Allow" or "Deny" per capability. Other systems have no such
    /// switch, so there the answer is always "allowed".
    /// </summary>
    internal static class WindowsPrivacyConsent
    {
        private const string ConsentStore = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\";

        /// <summary>
        /// Whether apps may use <paramref name="capability"/> ("webcam", "microphone"): false only
        /// when Windows says "Deny"; an unset or unreadable switch counts as allowed.
        /// </summary>
        public static bool IsAllowed(string capability)
        {
            if (!OperatingSystem.IsWindows())
            {
                return true;
            }
            try
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(ConsentStore + capability))
                {
                    string value = key?.GetValue("Value") as string;
                    return !string.Equals(value, "Deny", StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception)
            {
                return true;
            }
        }
    }
}
