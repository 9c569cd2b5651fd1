namespace Scripts.Application
{
    /// <summary>
    /// Settings of the block editor's devices. On macOS and iOS the start-up says which kinds of
    /// Bluetooth device the editor may offer to connect to; elsewhere none is offered.
    /// </summary>
    public static class ScratchDefine
    {
        /// <summary>Whether classic (paired, serial-port) Bluetooth devices may be used.</summary>
        public static bool EnableClassicBluetooth { get; private set; }

        /// <summary>Whether Bluetooth Low Energy devices may be used.</summary>
        public static bool EnableBluetoothLE { get; private set; }

        /// <summary>Whether Bluetooth hubs (several boards behind one connection) may be used.</summary>
        public static bool EnableBluetoothHub { get; private set; }

        /// <summary>Sets which kinds of Bluetooth device the editor may use.</summary>
        public static void SetEnableBluetoothDevice(bool classic, bool lowEnergy, bool hub)
        {
            EnableClassicBluetooth = classic;
            EnableBluetoothLE = lowEnergy;
            EnableBluetoothHub = hub;
        }
    }
}
