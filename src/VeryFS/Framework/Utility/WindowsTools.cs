using System;
using System.Diagnostics;

namespace VeryFS.Framework.Utility
{
    /// <summary>Desktop helpers: starting another program.</summary>
    public static class WindowsTools
    {
        /// <summary>Starts the program at <paramref name="exePath"/>; a failure is logged.</summary>
        public static void OpenExternalProgram(string exePath)
        {
            try
            {
                Process.Start(new ProcessStartInfo(exePath) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[WindowsTools] cannot start " + exePath + ": " + e.Message);
            }
        }
    }
}
