/*
 * Describes one control-board model and binds a hardware connection to it. BOARD_INFO holds its
 * names, identifiers, realtime mode, protocol version and the Python text placed ahead of a block
 * program, and the constructor stores the connection and sets its protocol version to match.
 */
using Scripts.Application;

namespace Scripts.Hotfix.Hardware
{
    public class AlphaPiMni : ControlBoardBase
    {
        /// <summary>
        /// The prelude imports the board module between garbage collections, and its loop generator
        /// calls Update once per resumption. This start code calls init() and then only creates the
        /// generator, which runs none of its body until something advances it.
        /// </summary>
        public static ControlBoardInfo BOARD_INFO = new ControlBoardInfo()
        {
            BoardName = "controlBoardMini",
            ShowName = "AlphaPi Mini",
            IconName = "AlphaPiMiniCar",
            Pid = 0x01_07,
            BLEName = "DRAVILIX_REPL_MINI",
            TestOkName = "MINI",
            SerialPortName = "AlphaPi_MINI",
            ScratchPrePython =
                @"import gc
gc.collect()
import variable
import time
import math
import basic
from basic import DataStruct
from basic import wait_time
import ubinascii
gc.collect()
import controlBoardMini
gc.collect()


def control_board_loop():
    while True:
        controlBoardMini.Update()
        yield True


",
            ScratchStartPython =
                @"def start():
    controlBoardMini.init()
    main_loop = control_board_loop()
",

            Builder = (handler) => new AlphaPiMni(handler),
            RealtimeMode = 1,
            ProtocolVersion = 1,
        };

        public override ControlBoardInfo BoardInfo => BOARD_INFO;

        public AlphaPiMni(IHardwareConnect c)
        {
            // A null connection is stored as is, and the protocol version assignment is skipped
            // for it.
            Connect = c;
            if (Connect != null)
            {
                Connect.ProtocolVersion = 1;
            }
        }
        
        public static IControlBoard Build(IHardwareConnect c)
        {
            return new AlphaPiMni(c);
        }
    }
}
