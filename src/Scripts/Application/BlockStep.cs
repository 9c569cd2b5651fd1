namespace Scripts.Application
{
    /// <summary>
    /// The step at which connecting to a board stopped, which decides the tip a connect widget
    /// shows. Names that different widgets use for the same step (None/NONE, the battery levels,
    /// a board that does not match) share a value; steps that one widget tells apart keep their
    /// own.
    /// </summary>
    public enum BlockStep
    {
        None = 0,
        NONE = None,
        Success = 1,
        BeginConnect = 2,
        Connect = 3,
        Find = 4,
        FindBoard = 5,
        DeviceFind = 6,
        BlueToothFind = 7,
        HubFind = 8,
        Bluetooth = 9,
        NEED_BLUETOOTH = Bluetooth,
        BluetoothPermission = 10,
        NoBlueAuthority = 11,
        Location = 12,
        Agent = 13,
        InitEngine = 14,
        Extension = 15,
        OnlyHub = 16,
        NotMatch = 17,
        HubNotMatch = NotMatch,
        HubConnectUnmatch = NotMatch,
        NOT_FOUND_ANY = 18,
        Lost = 19,
        NEED_TEST_ON = 20,
        NEED_HARDWARE_CONNECT = 21,
        NEED_BATTERY = 22,
        LowBattery = 23,
        BattaryLevelLow = LowBattery,
        Low = LowBattery,
        BATTERY_LOW = LowBattery,
        MiddleBattery = 24,
        BattaryLevelWarn = MiddleBattery,
        Middle = MiddleBattery,
        Interrupt = 25,
        Running = 26
    }
}
