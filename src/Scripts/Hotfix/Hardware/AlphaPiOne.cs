/*
 * Defines the metadata and connection wrapper for one control-board model. BOARD_INFO supplies
 * display and transport names, realtime mode 1 and protocol version 1, the Python prelude and
 * start code for block programs, and three connection tip videos each for the "PC" and "Mobile"
 * keys. Builder and Build both route to the private constructor, which stores the connection and
 * sets its protocol version.
 */
using System.Collections.Generic;
using Scripts.Application;

namespace Scripts.Hotfix.Hardware
{
    public class AlphaPiOne : ControlBoardBase
    {
        /// <summary>
        /// Besides calling Update, the prelude's loop creates the module's play_record_loop
        /// generator once and advances it with next() on every pass, so the two move in lockstep,
        /// one step per yield.
        /// </summary>
        public static ControlBoardInfo BOARD_INFO = new ControlBoardInfo()
        {
            BoardName = "controlBoardAlphaPiOne",
            ShowName = "AlphaPi One",
            IconName = "AlphaPiOne",
            Pid = 0x01_02,
            BLEName = "DRAVILIX_REPL_ONE",
            TestOkName = "ONE",
            SerialPortName = "AlphaPi_ONE",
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
import controlBoardAlphaPiOne
gc.collect()


def control_board_loop():
    sound_loop = controlBoardAlphaPiOne.play_record_loop()
    while True:
        controlBoardAlphaPiOne.Update()
        next(sound_loop)
        yield True


",
            ScratchStartPython =
                @"def start():
    controlBoardAlphaPiOne.init()
    main_loop = control_board_loop()
",
            Builder = (handler) => new AlphaPiOne(handler),
            RealtimeMode = 1,
            ProtocolVersion = 1,
            ConnectTipVideos = new Dictionary<string, string[]>
            {
                {
                    "PC",
                    new[]
                    {
                        "https://cdn.coursevideo.example/video/connect-tip-01.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-02.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-03.mp4",
                    }
                },
                {
                    "Mobile",
                    new[]
                    {
                        "https://cdn.coursevideo.example/video/connect-tip-04.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-05.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-03.mp4",
                    }
                }
            }
        };

        public override ControlBoardInfo BoardInfo => BOARD_INFO;

        /// <summary>
        /// Private, so instances come only through Build or the BOARD_INFO Builder. A null handler
        /// is stored as is, and the protocol version assignment is skipped for it.
        /// </summary>
        private AlphaPiOne(IHardwareConnect replHandler)
        {
            Connect = replHandler;
            if (Connect != null)
            {
                // Version 1 here agrees with ProtocolVersion in BOARD_INFO.
                Connect.ProtocolVersion = 1;
            }
        }
        
        public static IControlBoard Build(IHardwareConnect replHandler)
        {
            return new AlphaPiOne(replHandler);
        }
    }
}
