/*
 * Describes a control-board model whose realtime input report is parsed into the shared
 * RealtimeStatus dictionary. BOARD_INFO carries the names, the Python prelude and start code,
 * realtime mode 3, protocol version 2, Python expressions for power and topology queries, and
 * connection and battery videos. The constructor binds the connection at protocol version 2.
 * SetCurrentInputs takes each raw report string, rewrites the status entries under a lock, and
 * then passes the result on through UpdateInput2Web.
 */
using System;
using System.Collections.Generic;
using Scripts.Application;

namespace Scripts.Hotfix.Hardware
{
    public class AlphaPiOneS : ControlBoardBase
    {
        /// <summary>
        /// Before its loop, the prelude empties the module's label_list and refills it with one
        /// Label per entry of variable.screen_labels. As a result, the labels are rebuilt each time
        /// a new loop generator is first advanced.
        /// </summary>
        public static ControlBoardInfo BOARD_INFO = new ControlBoardInfo()
        {
            BoardName = "controlBoardOneS",
            ShowName = "AlphaPi OneS",
            IconName = "AlphaPiOneS",
            Pid = 0x01_04,
            BLEName = "DRAVILIX_ONES",
            TestOkName = "ONES",
            SerialPortName = "AlphaPi_ONES",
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
import controlBoardOneS
gc.collect()


def control_board_loop():
    controlBoardOneS.label_list.clear()
    for v in variable.screen_labels:
        controlBoardOneS.label_list.append(controlBoardOneS.Label(v))
    while True:
        controlBoardOneS.Update()
        yield True


",
            ScratchStartPython =
                @"def start():
    controlBoardOneS.init()
    main_loop = control_board_loop()
",
            Builder = (handler) => new AlphaPiOneS(handler),
            RealtimeMode = 3,
            ProtocolVersion = 2,
            ElectricityCommand = "controlBoardOneS.get_power_light()",
            TopologyCommand = "controlBoardOneS.get_topology()",
            ConnectTipVideos = new Dictionary<string, string[]>
            {
                {
                    "PC",
                    new[]
                    {
                        "https://cdn.coursevideo.example/video/connect-tip-01.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-06.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-07.mp4",
                    }
                },
                {
                    "Mobile",
                    new[]
                    {
                        "https://cdn.coursevideo.example/video/connect-tip-04.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-08.mp4",
                        "https://cdn.coursevideo.example/video/connect-tip-07.mp4",
                    }
                }
            },
            BatteryVideo = "https://cdn.coursevideo.example/video/connect-tip-07.mp4"
        };

        public override ControlBoardInfo BoardInfo => BOARD_INFO;
        
        public AlphaPiOneS(IHardwareConnect replHandler)
        {
            Connect = replHandler;
            if (Connect != null)
            {
                // Matches ProtocolVersion 2 in BOARD_INFO; a null connection is left untouched.
                Connect.ProtocolVersion = 2;
            }
        }

        public override void SetCurrentInputs(string inputs)
        {
            // A blank report, or one containing "error" anywhere, empties the whole status
            // dictionary and skips UpdateInput2Web.
            if (string.IsNullOrWhiteSpace(inputs) || inputs.Contains("error"))
            {
                lock (RealtimeStatus)
                {
                    RealtimeStatus.Clear();
                }
            }
            else
            {
                // Strips whitespace first and then surrounding single quotes. For example,
                // "'light_5__key_1'" followed by a newline becomes "light_5__key_1".
                inputs = inputs.Trim().Trim('\'');
                // From that example the blocks are "light_5" and "key_1", giving light1=5 and
                // key1=1. Keys absent from the new report are not removed, and a block without "_"
                // adds nothing.
                var blocks = inputs.Split(new[] { "__" }, StringSplitOptions.None);
                // The whole rewrite happens under one lock, so code locking the same dictionary
                // never sees a half-applied report.
                lock (RealtimeStatus)
                {
                    //每个输入块按"_"分割，首段为端口名，后面的值按顺序编号拼在端口名后面，比如 encoder_10_20 会变成 encoder1:10, encoder2:20
                    foreach (var block in blocks)
                    {
                        var kvs = block.Split('_');
                        for (int ii = 1; ii < kvs.Length; ii++)
                        {
                            RealtimeStatus[$"{kvs[0]}{ii}"] = kvs[ii];
                        }
                    }
                }

                // Called after the lock is released, and only when the report was parsed.
                UpdateInput2Web();
            }
        }

        public static IControlBoard Build(IHardwareConnect replHandler)
        {
            return new AlphaPiOneS(replHandler);
        }
    }
}
