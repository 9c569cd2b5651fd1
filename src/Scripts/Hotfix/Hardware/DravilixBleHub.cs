/*
 * Defines a BLE hub board whose static info is built by an object initializer. It has empty Python
 * snippets, an empty realtime function table, no battery command, and serial port name "H_BLE".
 * The constructor only forwards the connection to HardwareHub.
 */
using System;
using System.Collections.Generic;
using Scripts.Application;
using UnityEngine;

namespace Scripts.Hotfix.Hardware
{
    public class DravilixBleHub : HardwareHub
    {
        public static ControlBoardInfo BOARD_INFO = new ControlBoardInfo()
        {
            BoardName = "DraviLixBleHub",
            ShowName = "DraviLixBleHub",
            IconName = "DraviLixBleHub",
            Pid = 0x0111,
            BLEName = "DraviLixBleHub",
            TestOkName = "DraviLixBleHub",
            SerialPortName = "H_BLE",
            ScratchPrePython = "",
            ScratchStartPython = "",
            RealtimeMode = 1,
            RealtimeFuncList = new Dictionary<string, Func<string, bool>>(),
            ElectricityCommand = null,
            ElectricityKey = null,
            ProtocolVersion = 1,
            TopologyCommand = ""
        };
        
        /// <summary>
        /// Every hub instance returns the same static BOARD_INFO.
        /// </summary>
        public ControlBoardInfo BoardInfo => BOARD_INFO;
        
        public DravilixBleHub(IHardwareConnect replHandler) : base(replHandler)
        {
            
        }
    }
}
