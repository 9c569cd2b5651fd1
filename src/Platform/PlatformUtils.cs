using System;

namespace Platform
{
    /// <summary>
    /// What the desktop player asks of the operating system about its own window.
    /// </summary>
    public static class PlatformUtils
    {
        /// <summary>Whether the player's window was minimized (and not shown again since).</summary>
        public static bool IsWindowMinimized { get; private set; }

        /// <summary>Raised when the window is minimized.</summary>
        public static event Action WindowMinimized;

        /// <summary>Minimizes the player's window to the task bar.</summary>
        public static void MinimizeWindow()
        {
            IsWindowMinimized = true;
            WindowMinimized?.Invoke();
        }
    }
}
