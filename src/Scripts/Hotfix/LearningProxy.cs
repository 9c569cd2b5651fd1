using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>The learning log's switches and its plain log lines.</summary>
    public static class LearningProxy
    {

        public static void LogInfo(string message, string tag)
        {
            Debug.Log("[" + tag + "] " + message);
        }
    }
}
