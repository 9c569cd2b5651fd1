/*
 * Describes a control-board model and binds a hardware connection to it at protocol version 1.
 * Alongside the names and the prelude and start code, its BOARD_INFO adds Python expressions for
 * reading power and topology, connection tip videos per platform, and a battery video.
 */
using System.Collections.Generic;
using Scripts.Application;

namespace Scripts.Hotfix.Hardware
{
    public class AlphaPiZeroS : ControlBoardBase
    {
        /// <summary>
        /// The loop generator runs Update and one step of play_record_loop per resumption. start()
        /// creates it without calling the module's init() first.
        /// </summary>
        public static ControlBoardInfo BOARD_INFO = new ControlBoardInfo()
        {
            BoardName = "controlBoardAlphaPiZeroS",
            ShowName = "AlphaPi ZeroS",
            IconName = "AlphaPiZeroS",
            Pid = 0x01_03,
            BLEName = "DRAVILIX_REPL_ZEROS",
            TestOkName = "ZEROS",
            SerialPortName = "AlphaPi_ZEROS",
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
import controlBoardAlphaPiZeroS
gc.collect()


def control_board_loop():
    sound_loop = controlBoardAlphaPiZeroS.play_record_loop()
    while True:
        controlBoardAlphaPiZeroS.Update()
        next(sound_loop)
        yield True


",
            ScratchStartPython =
                @"def start():
    main_loop = control_board_loop()
",
            Builder = (handler) => new AlphaPiZeroS(handler),
            RealtimeMode = 1,
            ProtocolVersion = 1,
            ElectricityCommand = "controlBoardAlphaPiZeroS.get_power_light()",
            TopologyCommand = "controlBoardAlphaPiZeroS.get_topology()",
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
            },
            BatteryVideo = "https://cdn.coursevideo.example/video/connect-tip-11.mp4"
        };

        public override ControlBoardInfo BoardInfo => BOARD_INFO;

        /// <summary>
        /// A null connection is stored and skipped. Otherwise its protocol version is set to 1,
        /// matching BOARD_INFO.
        /// </summary>
        public AlphaPiZeroS(IHardwareConnect replHandler)
        {
            Connect = replHandler;
            if (Connect != null)
            {
                Connect.ProtocolVersion = 1;
            }
        }
        
        /// <summary>
        /// Does the same as the Builder delegate in BOARD_INFO: it constructs a board around the
        /// given connection.
        /// </summary>
        public static IControlBoard Build(IHardwareConnect replHandler)
        {
            return new AlphaPiZeroS(replHandler);
        }
    }
}
