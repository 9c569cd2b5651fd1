namespace ScratchIDE.Proxy
{
    /// <summary>
    /// Connection state of the hardware board that HardwareManager reports. The screens were
    /// written against several spellings of the same states; each spelling is an alias of one
    /// state, while the states that a screen tells apart (for example NotFound, Found, Connecting,
    /// Connected and Disconnected in one switch) keep their own values.
    /// </summary>
    public enum HardwareStatusEnum
    {
        /// <summary>No board and no search going on.</summary>
        None = 0,
        Idle = None,
        UnConnect = None,
        NotConnected = None,
        Waiting = None,

        /// <summary>Searching, no board found yet.</summary>
        NotFound = 1,
        Init = NotFound,
        Search = NotFound,
        WAITING_CONNECTING = NotFound,
        WaitingPortOpen = NotFound,

        /// <summary>A matching board was found and is about to be opened.</summary>
        Found = 2,

        /// <summary>The port to the board is being opened and the board tested.</summary>
        Connecting = 3,
        CONNECTING = Connecting,

        /// <summary>The board is open, tested and answers real-time commands.</summary>
        Connected = 4,
        CONNECTED = Connected,
        connected = Connected,
        HardwareConnected = Connected,
        HardwareConnectedSucceed = Connected,
        HARDWARE_CONNECT = Connected,
        HARDWARE_SUCCESS = Connected,
        HARDWARE_STATUS_CONNECT_SYNC = Connected,
        Success = Connected,
        Online = Connected,
        Opened = Connected,
        PortOpen = Connected,
        JsConnectedState = Connected,
        REAL_TIME = Connected,
        Real_Time = Connected,

        /// <summary>The link was lost after a successful connection.</summary>
        Disconnected = 5,

        /// <summary>Only an extension hub is connected.</summary>
        ExtensionConnected = 6,

        /// <summary>Connected through the desktop helper.</summary>
        PCConnected = 7,

        /// <summary>Code is being sent to the board.</summary>
        Downloading = 8,
        Download = Downloading,

        /// <summary>The board runs downloaded code.</summary>
        Running = 9,
        Run = Running,
        IDE_HARDWARE_STATUS_RUNNING = Running
    }
}
