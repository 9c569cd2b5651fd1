using System;
using System.Collections.Generic;

namespace Scripts.Application
{
    /// <summary>
    /// Description of one kind of control board: how it is found (Bluetooth or serial-port name,
    /// product id), how it is shown (names, icon, tip videos), the Python that starts its
    /// real-time mode, how its battery level is read, and the builder of its handler. Each board
    /// class keeps one in its static BOARD_INFO and registers it with HardwareManager.
    /// </summary>
    public struct ControlBoardInfo
    {
        /// <summary>Key of the board in the registry and in course configs, e.g. "controlBoard".</summary>
        public string BoardName;
        /// <summary>Name shown to the user.</summary>
        public string ShowName;
        /// <summary>Icon name, also the page of the "boardType" controllers.</summary>
        public string IconName;
        /// <summary>USB product id.</summary>
        public int Pid;
        /// <summary>Bluetooth name the board advertises.</summary>
        public string BLEName;
        /// <summary>Name the board answers with when tested.</summary>
        public string TestOkName;
        /// <summary>Name of the serial port of the board.</summary>
        public string SerialPortName;
        /// <summary>Python sent before the Scratch program.</summary>
        public string ScratchPrePython;
        /// <summary>Python that starts the Scratch program's loop.</summary>
        public string ScratchStartPython;
        /// <summary>Run mode the board is switched to for real-time work.</summary>
        public int RealtimeMode;
        /// <summary>Version of the real-time protocol.</summary>
        public int ProtocolVersion;
        /// <summary>Builds the board's handler on an open link.</summary>
        public Func<IHardwareConnect, IControlBoard> Builder;
        /// <summary>Tip videos by platform ("PC", "Mobile").</summary>
        public Dictionary<string, string[]> ConnectTipVideos;
        /// <summary>Video that shows how to charge the board.</summary>
        public string BatteryVideo;
        /// <summary>Python that reads the battery level, or null/empty when not supported.</summary>
        public string ElectricityCommand;
        /// <summary>Status key under which the battery level (1 good, 2 middle, 3 low) is kept.</summary>
        public string ElectricityKey;
        /// <summary>Register that holds the battery level in binary mode.</summary>
        public int ElectricityId;
        /// <summary>Two limits: below the first the battery is low, below the second middle.</summary>
        public byte[] ElectricityThreshold;
        /// <summary>Python that lists the connected peripherals.</summary>
        public string TopologyCommand;
        /// <summary>Python that stops the real-time program.</summary>
        public string StopRealtimeCommand;
        /// <summary>Checks on the board's inputs that blocks ask for, by name.</summary>
        public Dictionary<string, Func<string, bool>> RealtimeFuncList;
        /// <summary>Actions on the board that blocks call, by name.</summary>
        public Dictionary<string, Action<object[]>> RealtimeActionList;

        public override string ToString()
        {
            return BoardName + " (" + ShowName + ")";
        }
    }
}
