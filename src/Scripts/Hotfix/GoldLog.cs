/*
 * Sends messages to Unity's console prefixed with "[Gold]-", either as normal logs or errors.
 */
using UnityEngine;

namespace Scripts.Hotfix 
{
    public class GoldLog 
    {
        public static void Log(string log)
        {
            Debug.Log("[Gold]-" + log);
        }

        public static void LogError(string error)
        {
            Debug.LogError("[Gold]-" + error);
        }
    }
}
