using System;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Sends code to boards over Bluetooth. There is no Bluetooth here: no board answers, so every
    /// download reports failure.
    /// </summary>
    public static class IBlockDownLoader
    {
        /// <summary>The board status given when no board is reachable.</summary>
        public const int NoDevice = -1;

        /// <summary>When (in ticks) the last download started; 0 before the first.</summary>
        public static long LastDownTime;

        /// <summary>
        /// Downloads <paramref name="code"/> to the board <paramref name="macAddress"/>; calls
        /// <paramref name="callback"/> with (result, board status): here always (0, <see cref="NoDevice"/>).
        /// </summary>
        public static FSTask DownLoadCode(string code, int unitId, int questionId, string macAddress, Action<int, int> callback)
        {
            UnityEngine.Debug.LogWarning($"[IBlockDownLoader] no Bluetooth device {macAddress}: code for unit {unitId} question {questionId} not sent");
            callback?.Invoke(0, NoDevice);
            return FSTask.CompletedTask;
        }
    }
}
