using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>The learning log's switches and its plain log lines.</summary>
    public static class LearningProxy
    {
        /// <summary>Whether the learning logs are uploaded.</summary>
        public static bool OpenOssLog;

        public static void LogInfo(string message, string tag)
        {
            Debug.Log("[" + tag + "] " + message);
        }
    }
}
