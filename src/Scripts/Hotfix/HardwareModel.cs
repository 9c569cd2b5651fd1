using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The code-download entries for hardware boards (see <see cref="APP.hardwareModel"/>).</summary>
    public class HardwareModel
    {
        /// <summary>Downloads going to boards over Bluetooth.</summary>
        public readonly List<ble_block_info> BleBlockInfos = new List<ble_block_info>();

        /// <summary>Downloads going to boards over WiFi.</summary>
        public readonly List<block_info> BlockInfos = new List<block_info>();
    }
}
