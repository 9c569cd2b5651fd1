/*
 * Models a second control board. A static constructor fills the shared BOARD_INFO, and because the
 * constructor is private, its Builder is how outside code gets an instance. Each instance keeps
 * its connection and a small table that TranslateBinFile uses to turn a firmware file name into a
 * one-byte number.
 */
using System.Collections.Generic;
using Scripts.Application;
using File = System.IO.File;

namespace Scripts.Hotfix.Hardware
{
    public class DravilixOmniCore : ControlBoardBase
    {
        // 控制板配置信息
        public static ControlBoardInfo BOARD_INFO;

        /// <summary>
        /// 获取控制板的信息
        /// </summary>
        public override ControlBoardInfo BoardInfo => BOARD_INFO;

        // BIN文件名到固件编号的映射字典
        private readonly Dictionary<string, byte> _binFileMap = new();

        /// <summary>
        /// 初始化HetaoOmniCore控制板实例
        /// </summary>
        /// <param name="replHandler">硬件连接处理器</param>
        private DravilixOmniCore(IHardwareConnect replHandler)
        {
            // 设置硬件连接
            Connect = replHandler;
            // 设置BIN文件映射关系
            _binFileMap["user.bin"] = 0x01;  // 用户程序固件
            // Filled per instance in the constructor, so it is ready before TranslateBinFile can
            // be called.
            _binFileMap["lib.bin"] = 0x02;   // 库文件固件
            // 设置连接的协议版本
            if (Connect != null)
            {
                // Only written when a connection is given.
                Connect.ProtocolVersion = 1;
            }
        }

        /// <summary>
        /// 转换BIN文件名到固件编号
        /// </summary>
        /// <param name="binFile">BIN文件名</param>
        /// <returns>固件编号</returns>
        public override byte TranslateBinFile(string binFile)
        {
            // Uses the dictionary's default ordinal key comparison, so "user.bin" gives 0x01 and
            // "lib.bin" gives 0x02, while "USER.BIN" or any unknown name gives 0x00. A null name
            // throws from ContainsKey.
            return _binFileMap.ContainsKey(binFile) ? _binFileMap[binFile] : (byte)0x00;
        }

        /// <summary>
        /// 初始化控制板的静态配置信息
        /// </summary>
        static DravilixOmniCore()
        {
            // RealtimeFuncList is not set and stays at its default, and both Python snippets are
            // empty strings. ElectricityKey "0x09" and ElectricityId 9 hold the same number as hex
            // text and as an integer.
            BOARD_INFO = new ControlBoardInfo
            {
                BoardName = "OMNI",
                ShowName = "OmniCore",
                IconName = "OmniCore",
                Pid = 275,
                BLEName = "DRAVILIX_OMNICORE",
                TestOkName = "OMNI",
                SerialPortName = "DRAVILIX_OMNICORE",
                ScratchPrePython = "",
                ScratchStartPython = "",
                Builder = handler => new DravilixOmniCore(handler),
                RealtimeMode = 5,
                ProtocolVersion = 3,
                ElectricityKey = "0x09",
                ElectricityId = 9,
                ElectricityThreshold = new byte[] { 70, 74 },
                ConnectTipVideos = new Dictionary<string, string[]>
                {
                    {
                        "PC", new[]
                        {
                            "https://media.example/video/connect-pc-1.mp4",
                            "https://media.example/video/omni-connect-2.mp4",
                            "https://media.example/video/omni-connect-3.mp4"
                        }
                    },
                    {
                        "Mobile", new[]
                        {
                            "https://media.example/video/connect-mobile-1.mp4",
                            "https://media.example/video/omni-connect-2.mp4",
                            "https://media.example/video/omni-connect-3.mp4"
                        }
                    }
                },
                BatteryVideo = "https://media.example/video/omni-connect-3.mp4"
            };
        }
    }
}
