using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>Reports faults that the app notices but can live with (to the error log).</summary>
    public static class BuzzReporter
    {
        /// <summary>Logs the fault as an error.</summary>
        public static void ReportError(string message)
        {
            Debug.LogError("[BuzzReporter] " + message);
        }
    }
}
