/*
 * Declares the identity, Python prelude and start code, and protocol settings of a control-board
 * model. It also binds a hardware connection to that model at protocol version 1.
 */
using Scripts.Application;

namespace Scripts.Hotfix.Hardware
{
    public class AlphaPiZeroPlus : ControlBoardBase
    {
        /// <summary>
        /// The start code calls the module's init() and then creates the loop generator, whose
        /// every pass runs Update and one step of play_record_loop. No connection tip videos are
        /// set for this model.
        /// </summary>
        public static ControlBoardInfo BOARD_INFO = new ControlBoardInfo()
        {
            BoardName = "controlBoardZeroPlus",
            ShowName = "AlphaPi Zero Plus",
            IconName = "AlphaPiZeroPlus",
            Pid = 0x01_05,
            BLEName = "DRAVILIX_REPL_ZEROP",
            TestOkName = "ZEROP",
            SerialPortName = "AlphaPi_ZEROP",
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
import controlBoardZeroPlus
gc.collect()


def control_board_loop():
    sound_loop = controlBoardZeroPlus.play_record_loop()
    while True:
        controlBoardZeroPlus.Update()
        next(sound_loop)
        yield True


",
            ScratchStartPython =
                @"def start():
    controlBoardZeroPlus.init()
    main_loop = control_board_loop()
",
            Builder = (handler) => new AlphaPiZeroPlus(handler),
            RealtimeMode = 1,
            ProtocolVersion = 1,
        };

        public override ControlBoardInfo BoardInfo => BOARD_INFO;

        /// <summary>
        /// A null connection is accepted, and the protocol version is written only to a non-null
        /// one.
        /// </summary>
        public AlphaPiZeroPlus(IHardwareConnect replHandler)
        {
            Connect = replHandler;
            if (Connect != null)
            {
                Connect.ProtocolVersion = 1;
            }
        }
        
        public static IControlBoard Build(IHardwareConnect replHandler)
        {
            return new AlphaPiZeroPlus(replHandler);
        }
    }
}
