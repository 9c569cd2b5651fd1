using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The WiFi dropdown options of every board, one entry a board.</summary>
    public class AllBoardDropdownWifiInfo
    {
        /// <summary>The boards' options.</summary>
        public readonly List<HardwareDropdownWifiInfo> boardModels = new List<HardwareDropdownWifiInfo>();
    }
}
