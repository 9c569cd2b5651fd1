using System;
using System.IO;
using UnityEngine;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// What the app's launcher knows about this launch, for the start-up analytics: when the
    /// launch began, whether the previous launch reached its first screen, whether assets were
    /// updated, and which start-up events were sent.
    /// <para>
    /// A launch leaves a flag file ("startupFlag" in the persistent-data folder) until its first
    /// screen is reached, when <see cref="DeleteStartUpFlagFile"/> removes it; a flag found at the
    /// next launch means that launch never got there. When the app quits,
    /// <see cref="OnQuitSendStartupEvent"/> is raised so that a launch that never reached its
    /// first screen is reported too.
    /// </para>
    /// </summary>
    public static class BaseLauncher
    {
        private const string StartUpFlagFileName = "startupFlag";

        /// <summary>Identifies this launch in analytics events.</summary>
        public static readonly string sessionId = Guid.NewGuid().ToString("N");

        /// <summary>Time.realtimeSinceStartupAsDouble when the launch began (the process start).</summary>
        public static double LaunchStartRealtime = 0d;

        /// <summary>Whether the previous launch reached its first screen (true on a first launch).</summary>
        public static bool LastStartSuccess;

        /// <summary>Whether this launch downloaded an asset update before starting.</summary>
        public static bool HasHotUpdate;

        /// <summary>Whether this is the first launch of the app on this device.</summary>
        public static bool FirstEnter;

        /// <summary>Whether the start-up event of this launch was sent.</summary>
        public static bool HasSendStartUp;

        /// <summary>Whether the start-up result event of this launch was sent.</summary>
        public static bool HasSendStartupResult;

        /// <summary>Raised when the app quits, to send the start-up result if it was not sent.</summary>
        public static event Action OnQuitSendStartupEvent;

        static BaseLauncher()
        {
            string flagPath = StartUpFlagFilePath;
            LastStartSuccess = !File.Exists(flagPath);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(flagPath));
                File.WriteAllText(flagPath, DateTime.UtcNow.ToString("o"));
            }
            catch (Exception e)
            {
                Debug.LogWarning("[BaseLauncher] cannot write the start-up flag: " + e.Message);
            }
            UnityEngine.Application.quitting += OnQuit;
        }

        private static string StartUpFlagFilePath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, StartUpFlagFileName); }
        }

        /// <summary>
        /// Marks this launch's start-up as finished and reported: removes the flag file and sets
        /// <see cref="HasSendStartupResult"/>.
        /// </summary>
        public static void DeleteStartUpFlagFile()
        {
            HasSendStartupResult = true;
            try
            {
                string flagPath = StartUpFlagFilePath;
                if (File.Exists(flagPath))
                {
                    File.Delete(flagPath);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[BaseLauncher] cannot delete the start-up flag: " + e.Message);
            }
        }

        private static void OnQuit()
        {
            try
            {
                OnQuitSendStartupEvent?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
