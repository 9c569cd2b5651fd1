// Stand-in for the app's VLC video plugin (libVLC, an outside native library, is not here):
// start-up takes the library's options; no library is loaded, so nothing is ever initializing.
using System;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// The VLC video plugin. <see cref="Startup"/> is called once at launch with the library's
    /// options; the real plugin then initializes libVLC on a worker thread, during which
    /// <see cref="onThreading"/> is true and video players must not use VLC.
    /// </summary>
    public static class PluginVLC
    {
        /// <summary>Whether the library is initializing on its thread (never, here).</summary>
        public static bool onThreading { get; private set; }

        /// <summary>Whether <see cref="Startup"/> was called.</summary>
        public static bool IsStarted { get; private set; }

        /// <summary>The options given to the library at start-up.</summary>
        public static string[] Options { get; private set; } = new string[0];

        /// <summary>Starts the plugin with libVLC's command-line options (fixed until the app restarts).</summary>
        public static void Startup(string[] options)
        {
            if (IsStarted)
            {
                return;
            }
            IsStarted = true;
            Options = options != null ? (string[])options.Clone() : new string[0];
            onThreading = false;
        }
    }
}
