/*
 * Describes a control-board model and wraps its hardware connection. BOARD_INFO gives the names,
 * realtime mode 1, protocol version 1, the Python prelude and start code for block programs, and
 * connection tip videos keyed by "PC" and "Mobile". The constructor stores the connection and sets
 * its protocol version to agree.
 */
using System.Collections.Generic;
using Scripts.Application;

namespace Scripts.Hotfix.Hardware
{
    public class AlphaPiZero : ControlBoardBase
    {
        /// <summary>
        /// The prelude's loop generator advances the module's play_record_loop once alongside each
        /// Update. Unlike most start code among these boards, start() here calls no init() before
        /// creating the loop generator.
        /// </summary>
        public static ControlBoardInfo BOARD_INFO = new ControlBoardInfo()
        {
            BoardName = "controlBoard",
            ShowName = "AlphaPi Zero",
            IconName = "AlphaPiZero",
            Pid = 0x01_01,
            BLEName = "DRAVILIX_REPL",
            TestOkName = "ZERO",
            SerialPortName = "AlphaPi",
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
import controlBoard
gc.collect()


def control_board_loop():
    sound_loop = controlBoard.play_record_loop()
    while True:
        controlBoard.Update()
        next(sound_loop)
        yield True


",
            ScratchStartPython =
                @"def start():
    main_loop = control_board_loop()
",
            
            Builder = (handler) => new AlphaPiZero(handler),
            RealtimeMode = 1,
            ProtocolVersion = 1,
            ConnectTipVideos = new Dictionary<string, string[]>
            {
                {
                    "PC",
                    new[]
                    {
                        "https://cdn.coursevideo.example/video/connect-tip-09.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-10.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-11.mp4",
                    }
                },
                {
                    "Mobile",
                    new[]
                    {
                        "https://cdn.coursevideo.example/video/connect-tip-04.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-10.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-11.mp4",
                    }
                }
            }
        };

        public override ControlBoardInfo BoardInfo => BOARD_INFO;

        /// <summary>
        /// A null connection is kept as null and its protocol version is left unset. Otherwise
        /// version 1 is written to match BOARD_INFO.
        /// </summary>
        public AlphaPiZero(IHardwareConnect replHandler)
        {
            Connect = replHandler;
            if (Connect != null)
            {
                Connect.ProtocolVersion = 1;
            }
        }
        
        public static IControlBoard Build(IHardwareConnect replHandler)
        {
            return new AlphaPiZero(replHandler);
        }
    }
}
