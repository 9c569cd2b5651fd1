// Stand-in for the block IDE's ScratchIDE.Proxy.BlockStep (the block IDE is not here): the step a
// hardware connection is stuck at, as the IDE reports it.
namespace ScratchIDE.Proxy
{
    /// <summary>
    /// The step a hardware connection is at (or stuck at). The connect widgets of several
    /// generations name the same steps in their own spellings (their tip texts match); each
    /// spelling is an alias of one step.
    /// </summary>
    public enum BlockStep
    {
        None,
        NONE = None,
        InitEngine,
        BeginConnect,
        BluetoothPermission,
        Find,
        FindBoard,
        Connect,
        Agent,
        Interrupt,
        Running,
        Success,

        /// <summary>Bluetooth is not allowed: "未开启蓝牙权限".</summary>
        Location,
        NEED_BLUETOOTH = Location,
        NoBlueAuthority = Location,
        BlueToothFind = Location,

        /// <summary>No board found: "未找到可连接设备".</summary>
        NOT_FOUND_ANY,
        Bluetooth = NOT_FOUND_ANY,
        Lost = NOT_FOUND_ANY,
        DeviceFind = NOT_FOUND_ANY,

        /// <summary>The wireless adapter (hub) is missing: "无线适配器".</summary>
        Extension,
        NEED_HARDWARE_CONNECT = Extension,
        OnlyHub = Extension,
        HubFind = Extension,

        /// <summary>The board is not the one the course needs: "主板和课程不匹配".</summary>
        NotMatch,
        NEED_TEST_ON = NotMatch,
        HubNotMatch = NotMatch,
        HubConnectUnmatch = NotMatch,

        /// <summary>The battery is too low: "电量过低".</summary>
        LowBattery,
        NEED_BATTERY = LowBattery,
        Low = LowBattery,
        BattaryLevelLow = LowBattery,

        /// <summary>The battery is getting low: "电量不足".</summary>
        MiddleBattery,
        BATTERY_LOW = MiddleBattery,
        Middle = MiddleBattery,
        BattaryLevelWarn = MiddleBattery,
    }
}
