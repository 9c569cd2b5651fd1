// Stand-in for the block IDE's ScratchIDE.Proxy.HardwareStatusEnum (the block IDE is not here): the
// state of the hardware connection. Callers use several spellings of some states; those names are
// aliases of one value.
namespace ScratchIDE.Proxy
{
    /// <summary>The state of the hardware connection (some states have alias spellings).</summary>
    public enum HardwareStatusEnum
    {
        None = 0,
        Init,
        Idle,
        NotConnected,
        UnConnect = NotConnected,
        Disconnected,
        Search,
        Found,
        NotFound,
        Waiting,
        WAITING_CONNECTING = Waiting,
        WaitingPortOpen,
        PortOpen,
        Opened,
        Connecting,
        CONNECTING = Connecting,
        Connected,
        CONNECTED = Connected,
        connected = Connected,
        HardwareConnected,
        HARDWARE_CONNECT = HardwareConnected,
        HardwareConnectedSucceed,
        HARDWARE_SUCCESS = HardwareConnectedSucceed,
        HARDWARE_STATUS_CONNECT_SYNC,
        ExtensionConnected,
        PCConnected,
        JsConnectedState,
        Online,
        Download,
        Downloading,
        Success,
        Run,
        Running,
        IDE_HARDWARE_STATUS_RUNNING = Running,
        Real_Time,
        REAL_TIME = Real_Time,
    }
}
