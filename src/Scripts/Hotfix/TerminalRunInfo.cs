/*
 * Pairs a terminal state message with a flag for whether the run's elapsed time is also shown.
 */
using FairyGUI.Utils;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class TerminalRunInfo
    {
        public string stateInfo;

        public bool isShowUseTime = true;

        public TerminalRunInfo(string stateInfo, bool isShowUseTime)
        {
            this.stateInfo = stateInfo;
            this.isShowUseTime = isShowUseTime;
        }
    }
}
