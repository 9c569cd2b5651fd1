// Stand-in for the block IDE's ScratchIDE.Proxy.BlockStep (the block IDE is not here): the step a
// hardware connection is stuck at, as the IDE reports it.
namespace ScratchIDE.Proxy
{
    /// <summary>The step a hardware connection is at (or stuck at).</summary>
    public enum BlockStep
    {
        None,
        NONE,
        InitEngine,
        BeginConnect,
        Bluetooth,
        BluetoothPermission,
        NoBlueAuthority,
        NEED_BLUETOOTH,
        Location,
        Find,
        FindBoard,
        BlueToothFind,
        DeviceFind,
        HubFind,
        NOT_FOUND_ANY,
        Connect,
        NEED_HARDWARE_CONNECT,
        NotMatch,
        HubNotMatch,
        HubConnectUnmatch,
        OnlyHub,
        Agent,
        Extension,
        NEED_TEST_ON,
        Low,
        Middle,
        LowBattery,
        MiddleBattery,
        BATTERY_LOW,
        BattaryLevelLow,
        BattaryLevelWarn,
        NEED_BATTERY,
        Lost,
        Interrupt,
        Running,
        Success,
    }
}
