/*
 * Models a control board. A static constructor fills the shared BOARD_INFO, and each instance ties
 * itself to an IHardwareConnect. SetCurrentInputs parses a raw status string into RealtimeStatus
 * under keys made of a controller id plus a two-digit port index, then calls UpdateInput2Web. The
 * realtime functions built in the instance constructor read that table through GetInputRaw and
 * answer sensor, touch and button queries from a string parameter. Because they are stored in the
 * static BOARD_INFO, each new instance replaces the set the previous one installed.
 */
using System;
using System.Collections.Generic;
using Scripts.Application;
using File = System.IO.File;

namespace Scripts.Hotfix.Hardware
{
    public class DravilixMiniP : ControlBoardBase
    {
        /// <summary>
        /// Shared by every instance. The static constructor creates it, and each instance
        /// constructor replaces its RealtimeFuncList.
        /// </summary>
        public static ControlBoardInfo BOARD_INFO;

        /// <summary>
        /// 获取控制板的信息
        /// </summary>
        public override ControlBoardInfo BoardInfo => BOARD_INFO;

        /// <summary>
        /// 初始化HetaoMiniP控制板实例
        /// </summary>
        /// <param name="replHandler">硬件连接处理器</param>
        public DravilixMiniP(IHardwareConnect replHandler)
        {
            // 设置硬件连接
            Connect = replHandler;
            // 设置协议版本为M1协议（Dravilix Mini Pro使用M1协议）
            if (Connect != null)
            {
                // Only set when a connection is given; with a null handler the constructor still
                // runs to the end, but no protocol version is written.
                Connect.ProtocolVersion = 1;
            }

            // 配置控制板信息，包括硬件特定的函数映射
            ref var b = ref BOARD_INFO;
            // Assigned through a reference to the static field, so BOARD_INFO itself changes. The
            // lambdas capture this instance, so queries read the status of the most recently
            // constructed board.
            b.RealtimeFuncList = new Dictionary<string, Func<string, bool>>()
            {
                {
                    "checkIrSensor", param =>
                    {
                        // 检查红外传感器状态
                        var leftIr = GetInputRaw("0308", "0") == "1";
                        // Keys follow the format SetCurrentInputs writes, so "0308" is controller
                        // "03", port 8. A value counts as active only when it equals "1".
                        var rightIr = GetInputRaw("0309", "0") == "1";

                        // "1" means either sensor, "2" left only, "3" right only, "4" both and "5"
                        // neither; anything else, including null, gives false.
                        switch (param)
                        {
                            case "1":
                                return leftIr || rightIr;
                            case "2":
                                return leftIr && !rightIr;
                            case "3":
                                return !leftIr && rightIr;
                            case "4":
                                return leftIr && rightIr;
                            case "5":
                                return !leftIr && !rightIr;
                            default:
                                return false;
                        }
                    }
                },
                {
                    "isTouch", param =>
                    {
                        // 检测触摸状态
                        var touchState = GetInputRaw("0304", "0") == "1";
                        // Parsed as (param == "1") == touchState, so "1" asks whether it is
                        // touched and any other param asks whether it is not. For example, param
                        // "0" with no touch gives true.
                        return param == "1" == touchState;
                    }
                },
                {
                    "isButtonPressed", param =>
                    {
                        // 检测按键状态（Dravilix Mini Pro有两个按键）
                        var button1 = GetInputRaw("0302", "0");
                        var button2 = GetInputRaw("0303", "0");

                        // Cases "1", "2" and "3" test for exactly "1", but "0" needs both values
                        // to be exactly "0". A value that is neither counts as not pressed yet
                        // fails the both-released test.
                        switch (param)
                        {
                            case "1":
                                return button1 == "1";
                            case "2":
                                return button2 == "1";
                            case "3":
                                return button1 == "1" || button2 == "1";
                            case "0":
                                return button1 == "0" && button2 == "0";
                            default:
                                return false;
                        }
                    }
                },
                {
                    "checkLinerSensor", param =>
                    {
                        // 检测线性传感器状态（用于寻线）
                        var left = GetInputRaw("0305", "0") == "1";
                        var right = GetInputRaw("0306", "0") == "1";

                        // param is a "left,right" pair of 0s and 1s with no spaces; "1, 0" or any
                        // other text gives false.
                        switch (param)
                        {
                            case "0,0":
                                return !left && !right;
                            case "1,0":
                                return left && !right;
                            case "0,1":
                                return !left && right;
                            case "1,1":
                                return left && right;
                            default:
                                return false;
                        }
                    }
                }
            };
        }

        /// <summary>
        /// 解析控制板输入状态数据
        /// </summary>
        /// <param name="inputs">输入状态字符串</param>
        public override void SetCurrentInputs(string inputs)
        {
            // 清空之前的状态数据
            lock (RealtimeStatus)
            {
                // Cleared before the input is checked, so an empty, whitespace-only or "error"
                // input leaves the table empty and skips UpdateInput2Web.
                RealtimeStatus.Clear();
            }
            
            // 检查输入是否为空或包含错误
            if (String.IsNullOrWhiteSpace(inputs) || inputs.Contains("error"))
            {
                
            }
            else
            {
                // Strips surrounding whitespace and then single quotes, so "'03_1_0'" becomes
                // "03_1_0".
                inputs = inputs.Trim().Trim('\'');

                // 按控制器分割数据
                var inputArr = inputs.Split("__");

                lock (RealtimeStatus)
                {
                    // 解析每个控制器的端口状态
                    foreach (var oneArr in inputArr)
                    {
                        // 按下划线分割端口数据
                        var subArr = oneArr.Split('_');
                        // The first field is the controller key, and the rest are its values
                        // numbered from 1; "03_1_0" stores "0301" = "1" and "0302" = "0".
                        var key = subArr[0];

                        for (var i = 1; i < subArr.Length; i++)
                        {
                            // 生成状态键名（端口号格式化为两位数）
                            RealtimeStatus[string.Format("{0}{1:D2}", key, i)] = subArr[i];
                            // The tenth and eleventh values are also stored under key + "992" and
                            // key + "993", so controller "03" gets both "0310" and "03992" for its
                            // tenth value.
                            if (i == 10)
                            {
                                RealtimeStatus[key + "992"] = subArr[i];
                            }

                            if (i == 11)
                            {
                                RealtimeStatus[key + "993"] = subArr[i];
                            }
                        }
                    }
                }

                UpdateInput2Web();
            }
        }

        /// <summary>
        /// 构建HetaoMiniP控制板实例的工厂方法
        /// </summary>
        /// <param name="replHandler">硬件连接处理器</param>
        /// <returns>控制板实例</returns>
        public static IControlBoard Build(IHardwareConnect replHandler)
        {
            // Same result as the Builder delegate set in BOARD_INFO.
            return new DravilixMiniP(replHandler);
        }

        /// <summary>
        /// 初始化控制板的静态配置信息
        /// </summary>
        static DravilixMiniP()
        {
            // Runs once, before the first instance is created or any static member is used, so
            // RealtimeFuncList is an empty dictionary until an instance constructor replaces it.
            // ElectricityKey "0301" uses the same controller-plus-port key format that
            // SetCurrentInputs builds.
            BOARD_INFO = new ControlBoardInfo
            {
                BoardName = "controlBoardMinipro",
                ShowName = "Dravilix Mini",
                IconName = "DravilixMiniP",
                Pid = 272,
                BLEName = "DRAVILIX_REPL_MINI_PRO",
                TestOkName = "MINIP",
                SerialPortName = "DRAVILIX_MINI_PRO",
                ScratchPrePython =
                    "import gc\ngc.collect()\nimport variable\nimport time\nimport math\nimport basic\nfrom basic import DataStruct\nfrom basic import wait_time\nimport ubinascii\ngc.collect()\nimport controlBoardMinipro\ngc.collect()\n\n\ndef control_board_loop():\n    while True:\n        controlBoardMinipro.Update()\n        yield True\n\n\n",
                ScratchStartPython =
                    "def start():\n    controlBoardMinipro.init()\n    main_loop = control_board_loop()\n",
                Builder = handler => new DravilixMiniP(handler),
                RealtimeMode = 2,
                ProtocolVersion = 1,
                RealtimeFuncList = new Dictionary<string, Func<string, bool>>(),
                ElectricityCommand = "controlBoardMinipro.get_battery()",
                ElectricityKey = "0301",
                TopologyCommand = "",
                StopRealtimeCommand = "multi_thread.stop_all()",
                ConnectTipVideos = new Dictionary<string, string[]>
                {
                    {
                        "PC", new[]
                        {
                            "https://media.example/video/connect-pc-1.mp4",
                            "https://media.example/video/connect-2.mp4",
                            "https://media.example/video/connect-3.mp4"
                        }
                    },
                    {
                        "Mobile", new[]
                        {
                            "https://media.example/video/connect-mobile-1.mp4",
                            "https://media.example/video/connect-2.mp4",
                            "https://media.example/video/connect-3.mp4"
                        }
                    }
                },
                BatteryVideo = "https://media.example/video/connect-3.mp4"
            };
        }
    }
}
