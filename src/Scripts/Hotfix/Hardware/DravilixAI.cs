/*
 * Defines the AI controller board. The static constructor fills the shared BOARD_INFO with names,
 * product id, the Python prelude and start snippets, the factory, realtime, protocol and battery
 * settings, and help video lists. The constructor is private, so instances come only from
 * BOARD_INFO.Builder. TranslateBinFile maps maintenance file names to their one-byte ids.
 */
using System.Collections.Generic;
using Scripts.Application;

namespace Scripts.Hotfix.Hardware
{
    /// <summary>
    /// 核桃人工智能控制器
    /// </summary>
    public class DravilixAI : ControlBoardWifi
    {
        public static ControlBoardInfo BOARD_INFO;
        public const int TOKEN_MIN_VERSION = 26070110;
        
        /// <summary>
        /// 最新token版本的最小版本，低于这个版本会返回updateMaintain，之后控制板升级了，需要增加该值
        /// </summary>
        public new int TokenMinVersion => TOKEN_MIN_VERSION;

        public override ControlBoardInfo BoardInfo => BOARD_INFO;

        static DravilixAI()
        {
            BOARD_INFO.BoardName = "DRAVILIX_AI";
            BOARD_INFO.ShowName = "核桃人工智能控制器";
            BOARD_INFO.IconName = "DravilixAI";
            BOARD_INFO.Pid = 0x0115;
            BOARD_INFO.BLEName = "DRAVILIX_AI";
            BOARD_INFO.TestOkName = "DRAVILIX_AI";
            BOARD_INFO.SerialPortName = "DRAVILIX_AI";
            // The prelude imports modules with gc.collect calls between them. It defines
            // control_board_loop, a generator that calls controlBoardAI.Update and yields True on
            // each step.
            BOARD_INFO.ScratchPrePython = "import gc\n" +
                                          "gc.collect()\n" +
                                          "import time\n" +
                                          "import math\n" +
                                          "import basic\n" +
                                          "from basic import DataStruct\n" +
                                          "from basic import wait_time\n" +
                                          "import ubinascii\n" +
                                          "gc.collect()\n" +
                                          "import controlBoardAI\n" +
                                          "gc.collect()\n" +
                                          "\n" +
                                          "\n" +
                                          "def control_board_loop():\n" +
                                          "    while True:\n" +
                                          "        controlBoardAI.Update()\n" +
                                          "        yield True\n" +
                                          "\n" +
                                          "\n";
            // start() runs controlBoardAI.init and then only creates the generator. Update does
            // not run until main_loop is advanced.
            BOARD_INFO.ScratchStartPython = "def start():\n" +
                                            "    controlBoardAI.init()\n" +
                                            "    main_loop = control_board_loop()\n";
            // The factory passes the connection handler to the private constructor.
            BOARD_INFO.Builder = handler => new DravilixAI(handler);
            BOARD_INFO.RealtimeMode = 0x05;
            BOARD_INFO.ProtocolVersion = 4;
            BOARD_INFO.ElectricityKey = "0x04";
            BOARD_INFO.ElectricityId = 4;
            BOARD_INFO.ElectricityThreshold = new byte[]
            {
                (byte)38,
                (byte)40,
            };
            BOARD_INFO.ConnectTipVideos = new Dictionary<string, string[]>
            {
                { "PC", new []
                    {
                        "https://cdn.example/video/connect-pc-1.mp4",
                        "https://cdn.example/video/connect-2.mp4",
                        "https://cdn.example/video/connect-3.mp4",
                    }
                },
                { "Mobile", new []
                    {
                        "https://cdn.example/video/connect-mobile-1.mp4",
                        "https://cdn.example/video/connect-2.mp4",
                        "https://cdn.example/video/connect-3.mp4",
                    }
                }
            };
            BOARD_INFO.BatteryVideo = "https://cdn.example/video/connect-3.mp4";
        }

        /// <summary>
        /// 维护的设备的名字资料MAP 具体规则在一键维护文档
        /// </summary>
        private readonly Dictionary<string, byte> _binFileMap = new()
        {
            {"user.bin", 0x01},
            {"lib.bin", 0x02}
        };

        /// <summary>
        /// The connection is assigned after base() runs, and a null handler leaves the protocol
        /// setting untouched. Setting the map entries repeats the values already given by the field
        /// initializer.
        /// </summary>
        private DravilixAI(IHardwareConnect replHandler) : base()
        {
            this.Connect = replHandler;
            _binFileMap["user.bin"] = 0x01;
            _binFileMap["lib.bin"] = 0x02;
            if (Connect != null)
                Connect.ProtocolVersion = 1;
        }

        public override byte TranslateBinFile(string binFile)
        {
            // Unknown names return 0x00, the same as the base default; for example "lib.bin" gives
            // 0x02.
            return _binFileMap.ContainsKey(binFile) ? _binFileMap[binFile] : (byte)0x00;
        }
    }
}
