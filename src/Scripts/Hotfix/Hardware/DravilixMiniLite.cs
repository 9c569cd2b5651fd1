/*
 * Drives a control board through a 52-byte register image. Incoming sensor bytes are mirrored into
 * one array indexed by register address and published as string status values. Block commands edit
 * a second array, and its bytes from index 17 onward are what gets sent. The constructor installs
 * named query and action closures into the shared static board description; most actions do
 * nothing until the first input has seeded the write image, or while an emotion sequence runs.
 * Motor commands bump a counter that WaitMotor1Step watches to decide which motor to stop, and
 * emotion sequences run asynchronously with fixed delays before restoring lights and motors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scripts.Application;
using UnityEngine;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix.Hardware
{
    /// <summary>
    /// Mini 编程狗 - 线上运行代码
    /// </summary>
    public class DravilixMiniLite : ControlBoardBin
    {
        /// <summary>
        /// 主控板详细信息
        /// </summary>
        public static ControlBoardInfo BOARD_INFO = new ControlBoardInfo()
        {
            BoardName = "MINIL",
            ShowName = "Dravilix Mini",
            IconName = "DravilixMiniP",
            Pid = 0xffff,
            BLEName = "DRAVILIX_MINI_LITE",
            TestOkName = "MINILITE",
            SerialPortName = "DRAVILIX_MINI_LITE",
            ScratchPrePython = "",
            ScratchStartPython = "",
            Builder = (handler) => new DravilixMiniLite(handler),
            RealtimeMode = 4, // 实时传输rawdata数据
            ProtocolVersion = 3,
            RealtimeFuncList = new Dictionary<string, Func<string, bool>>(),
            RealtimeActionList = new Dictionary<string, Action<object[]>>(),
            ElectricityCommand = "",
            ElectricityKey = "electricity",
            ElectricityId = 4,
            ElectricityThreshold = new byte[]{35, 37},
            TopologyCommand = "",
            StopRealtimeCommand = "",
            ConnectTipVideos = new Dictionary<string, string[]>()
            {
                {
                    "PC", new string[]{ 
                        "https://cdn.video.example/tips/connect-pc-step1.mp4",
                        "https://cdn.video.example/tips/connect-step2.mp4",
                        "https://cdn.video.example/tips/connect-step3.mp4"
                    } 
                },
                {
                    "Mobile",new string[]{ 
                        "https://cdn.video.example/tips/connect-mobile-step1.mp4",
                        "https://cdn.video.example/tips/connect-step2.mp4",
                        "https://cdn.video.example/tips/connect-step3.mp4"
                    } 
                }
            },
            BatteryVideo = "https://cdn.video.example/tips/connect-step3.mp4",
        };

        /// <summary>
        /// Returns the shared static description, so the closures the constructor places in it are
        /// the ones callers see.
        /// </summary>
        public override ControlBoardInfo BoardInfo => BOARD_INFO;

        /// <summary>
        /// Last received inputs, copied in at offset 4 so that each index equals its register
        /// address; indices 0 to 3 stay zero. Queries read single bytes from it, e.g. index 5 for
        /// the buttons.
        /// </summary>
        private byte[] _registerDataRaw = new byte[52];
        /// <summary>
        /// Outgoing register image with the same addressing as the raw array. Actions and emotions
        /// write into it, and GetBinRealtimeData sends indices 17 to 51. It is seeded from the
        /// first valid input, so registers no action has touched carry the values the device
        /// reported.
        /// </summary>
        private byte[] _registerDataWrite = new byte[52];
        /// <summary>
        /// Indices whose bit 7 goes through NegateHighestBit on the next GetBinRealtimeData call.
        /// The set is emptied after every send, and because it is a set, adding an index twice
        /// before a send still processes it once.
        /// </summary>
        private HashSet<byte> _negateHighestBitList = new HashSet<byte>();

        /// <summary>
        /// Maps register address to byte width. The entries tile addresses 4 through 51 with no
        /// gaps or overlaps (0x27, for example, spans eight bytes up to 0x2e), matching the 48
        /// input bytes.
        /// </summary>
        private Dictionary<int, int> _registerAddrMap;

        /// <summary>
        /// Incremented by every motor-changing action, emotion and reset; WaitMotor1Step compares
        /// it with a snapshot to learn whether a newer motor command arrived.
        /// </summary>
        private int _motorCmdIndex = 0;

        /// <summary>
        /// 马达结束运动条件，用于检查异步模块：1-motor1结束、2-motor2结束、3-两个motor都要结束
        /// </summary>
        private byte _motorCmdFilter = 0;

        /// <summary>
        /// 小地标是否正在播放某个表情
        /// </summary>
        private bool _inEmotion = false;

        /// <summary>
        /// 预置无数据静态，不停使用
        /// </summary>
        private static readonly byte[] EmptyBytes = new byte[52];

        /// <summary>
        /// Private, so instances come from BOARD_INFO.Builder. A null connection is accepted and
        /// left unconfigured; otherwise its protocol version is set to 1, independently of the
        /// ProtocolVersion of 3 listed in BOARD_INFO.
        /// </summary>
        private DravilixMiniLite(IHardwareConnect replHandler) : base()
        {
            Connect = replHandler;
            if (Connect != null)
            {
                Connect.ProtocolVersion = 1;
            }

            // SetCurrentInputs reads each width with LittleEndianBytes2Int at address minus 4 in
            // the input array.
            _registerAddrMap = new()
            {
                { 0x04, 1 },
                { 0x05, 1 },
                { 0x06, 1 },
                { 0x07, 2 },
                { 0x09, 2 },
                { 0x0b, 1 },
                { 0x0c, 2 },
                { 0x0e, 2 },
                { 0x10, 1 },
                { 0x11, 1 },
                { 0x12, 2 },
                { 0x14, 1 },
                { 0x15, 1 },
                { 0x16, 3 },
                { 0x19, 3 },
                { 0x1c, 3 },
                { 0x1f, 3 },
                { 0x22, 1 },
                { 0x23, 1 },
                { 0x24, 1 }, // 电机A
                { 0x25, 1 }, // 电机B
                { 0x26, 1 },
                { 0x27, 8 },
                
                { 0x2f, 1 },
                { 0x30, 1 },
                { 0x31, 1 },
                { 0x32, 1 },
                { 0x33, 1 },
            };

            // BOARD_INFO is static, so each construction replaces these query closures with ones
            // bound to this instance's raw array. Unrecognised parameters give false, except in
            // isTouch, where any value other than "1" asks whether the touch byte is not 1.
            BOARD_INFO.RealtimeFuncList = new Dictionary<string, Func<string, bool>>()
            {
                {
                    "checkIrSensor", (param) =>
                    {
                        // Register 0x10: "1" means any nonzero reading, "2" to "4" match the
                        // values 1 to 3 exactly, and "5" means zero.
                        byte irStatus = _registerDataRaw[16];

                        switch (param)
                        {
                            case "1":
                                return irStatus != 0;
                            case "2":
                                return irStatus == 1;
                            case "3":
                                return irStatus == 2;
                            case "4":
                                return irStatus == 3;
                            case "5":
                                return irStatus == 0;
                            default:
                                return false;
                        }
                    }
                },
                {
                    "isTouch", (param) => (param == "1") == (_registerDataRaw[6] == 1)
                },
                {
                    "isButtonPressed", (param) =>
                    {
                        // Register 0x05 is treated as two flags. Value 3 satisfies both "1" and
                        // "2", so with both pressed each button reports pressed; "0" needs the
                        // byte to be 0.
                        byte btnStatus = _registerDataRaw[5];
                        switch (param)
                        {
                            case "0":
                                return btnStatus == 0;

                            case "1":
                                return btnStatus == 1 || btnStatus == 3;
                            case "2":
                                return btnStatus == 2 || btnStatus == 3;
	
                        }

                        return false;
                    }
                },
                {
                    "checkLinerSensor", (param) =>
                    {
                        // Register 0x0b: the parameter's first digit matches bit 0 and its second
                        // digit bit 1, so "0,1" maps to value 2.
                        byte linerStatus = _registerDataRaw[11];

                        switch (param)
                        {
                            case "0,0":
                                return linerStatus == 0;
                            case "1,0":
                                return linerStatus == 1;
                            case "0,1":
                                return linerStatus == 2;
                            case "1,1":
                                return linerStatus == 3;
                            default:
                                return false;
                        }
                    }
                }
            };

            // Every action except waitMotor1Step, setEmotion and setEmotionAndWait returns early
            // until RegisterDataInited is set and while _inEmotion is true. Commands issued during
            // an emotion sequence are dropped, not queued.
            BOARD_INFO.RealtimeActionList = new Dictionary<string, Action<object[]>>()
            {
                {
                    "setIrThreshold", (param) =>
                    {
                        if (!RegisterDataInited || _inEmotion) return;
                        
                        if (param
                            != null
                            && param.Length > 0)
                        {
                            int[] intParams = ParseParam2Int(param, 1);
                            // The value is clamped to 0..1023 and goes into bytes 18 to 19 in the
                            // order Int2LittleEndianBytes returns; e.g. 1500 is written as 1023.
                            var threshold = Math.Clamp(intParams[0], 0, 1023);
                            var bytes = Int2LittleEndianBytes(threshold, 2);
                            Array.Copy(bytes, 0, _registerDataWrite, 18, 2);
                        }
                    }
                },
                {
                    "setLinerSensor", (param) =>
                    {
                        if (!RegisterDataInited || _inEmotion) return;
                        
                        if (param
                            != null
                            && param.Length > 0)
                        {
                            int[] intParams = ParseParam2Int(param, 1);
                            // Any positive first parameter writes 1; zero, negative or unparsable
                            // values write 0.
                            _registerDataWrite[17] = (byte)(intParams[0] > 0 ? 1 : 0);
                        }
                    }
                },
                {
                    "showPoints", (param) =>
                    {
                        if (!RegisterDataInited || _inEmotion) return;
                        
                        if (param!=null && param.Length > 0)
                        {
                            string inputString = (string)param[0];
                            if (!string.IsNullOrEmpty(inputString))
                            {
                                // Commas and apostrophes are stripped and the rest is read as base
                                // 2, e.g. "1,0,1" becomes "101" and then 5. Any other character
                                // makes Convert.ToInt32 throw FormatException.
                                string binaryString = inputString.Replace(",", "").Replace("'", "").Trim();
                                int number = Convert.ToInt32(binaryString, 2);
                                var bytes = Int2LittleEndianBytes(number,4);
                                // The number fills bytes 39 to 42, and byte 38 is set to 0,
                                // whereas showString puts 1 in its low bits.
                                Array.Copy(bytes, 0, _registerDataWrite, 39, 4);
                                _registerDataWrite[38] = 0;
                                
                                return;
                            }
                        }
                        
                        // Null, empty or missing input clears the four pattern bytes instead.
                        Array.Copy(EmptyBytes, 0, _registerDataWrite, 39, 4);
                        _registerDataWrite[38] = 0;
                    }
                },
                {
                    "showString", (param) =>
                    {
                        if (!RegisterDataInited || _inEmotion) return;
                        
                        if (param
                            != null
                            && param.Length > 0)
                        {
                            string inputString = (string)param[0];
                            // The eight-byte buffer starts zeroed, so shorter text leaves trailing
                            // zeros in bytes 39 to 46.
                            byte[] byteArrays= new byte[8];
                            int k = 0;
                            
                            foreach (char charStr in inputString)
                            {
                                // Characters with code 127 or above are skipped without using a
                                // slot, and the loop stops once eight characters are stored;
                                // "héllo" stores "hllo".
                                if (charStr < 127)
                                {
                                    byteArrays[k] = (byte)charStr;
                                    k++;
                                    if (k > 7)
                                    {
                                        break;
                                    }
                                }
                            }

                            Array.Copy(byteArrays, 0, _registerDataWrite, 39, 8);
                            // Bit 7 of byte 38 is kept and the low bits become 1. Queuing index 38
                            // then passes bit 7 through NegateHighestBit on the next send, so even
                            // a repeated string alters the byte.
                            _registerDataWrite[38] = (byte)((_registerDataWrite[38] & 0x80) + 1);
                            
                            _negateHighestBitList.Add(38);
                        }
                    }
                },
                {
                    "setMotorCommand",
                    (param) =>
                    {
                        if (!RegisterDataInited || _inEmotion) return;
                        
                        // Counts as a new motor command and sets the filter to 3, which ends any
                        // WaitMotor1Step wait without either motor being zeroed.
                        _motorCmdIndex++;
                        _motorCmdFilter = 3;
                        
                        if (param != null
                            && param.Length > 1)
                        {
                            var motorDir = (string)param[0];
                            var motorSpeed = (string)param[1];

                            if (string.IsNullOrWhiteSpace(motorDir) || string.IsNullOrWhiteSpace(motorSpeed))
                            {
                                return;
                            }

                            // The direction text picks one of registers 48 to 51: "0,0" or
                            // anything unlisted uses 48, "1,0" uses 49, "0,1" uses 50 and "1,1"
                            // uses 51.
                            byte speedOffset = 48;

                            switch (motorDir)
                            {
                                case "1,0":
                                    speedOffset = 49;
                                    break;
                                case "0,1":
                                    speedOffset = 50;
                                    break;
                                case "1,1":
                                    speedOffset = 51;
                                    break;
                            }

                            if (int.TryParse(motorSpeed, out var speed))
                            {
                                // Keeps bit 7, adds the parsed speed into the lower bits, then
                                // queues the index for bit-7 negation on send. An unparsable speed
                                // leaves the register untouched.
                                _registerDataWrite[speedOffset] = (byte)((_registerDataWrite[speedOffset] & 0x80) + speed);
                                _negateHighestBitList.Add(speedOffset);
                            }
                        }
                    }
                },
                {
                    "setMotorMove",
                    (param) =>
                    {
                        if (!RegisterDataInited || _inEmotion) return;
                        
                        _motorCmdIndex++;
                        _motorCmdFilter = 3;
                        
                        // Parameters are a speed and a direction code. Missing ones become 0, so a
                        // call without a direction stops both motors through the fallthrough
                        // below.
                        var intParams = ParseParam2Int(param, 2);
                        var speed = Math.Clamp(intParams[0], 0, 100);

                        // Negative speeds are cast to their two's-complement byte: speed 50 gives
                        // 50 forward and (byte)-50 = 206 (0xCE) in reverse. Codes: 1 both forward,
                        // -1 both reverse, 2 only B, -2 only A, 3 A reverse and B forward, -3 the
                        // opposite.
                        switch (intParams[1])
                        {
                            case 1:
                                _registerDataWrite[36] = (byte)speed;
                                _registerDataWrite[37] = (byte)speed;
                                return;
                            case -1:
                                _registerDataWrite[36] = (byte)-speed;
                                _registerDataWrite[37] = (byte)-speed;
                                return;
                            case 2:
                                _registerDataWrite[36] = 0;
                                _registerDataWrite[37] = (byte)speed;
                                return;
                            case -2:
                                _registerDataWrite[36] = (byte)speed;
                                _registerDataWrite[37] = 0;
                                return;
                            case 3:
                                _registerDataWrite[36] = (byte)-speed;
                                _registerDataWrite[37] = (byte)speed;
                                return;
                            case -3:
                                
                                _registerDataWrite[36] = (byte)speed;
                                _registerDataWrite[37] = (byte)-speed;
                                return;
                        }

                        // Any other direction code stops both motors.
                        _registerDataWrite[36] = 0;
                        _registerDataWrite[37] = 0;
                    }
                },
                {
                    "setMotorStatus",
                    (param) =>
                    {
                        if (!RegisterDataInited || _inEmotion) return;
                        
                        // Unlike setMotorMove, the filter is OR-ed per motor. A pending
                        // WaitMotor1Step therefore ends early only once both motors have been set,
                        // or once option 3 or an unknown option is used.
                        _motorCmdIndex++;

                        var intParams = ParseParam2Int(param, 3);
                        // Parameters are the motor (1, 2 or 3), a speed clamped to 0..100, and a
                        // multiplier applied before the byte cast; speed 40 with multiplier -1
                        // writes 216.
                        var speed = Math.Clamp(intParams[1], 0, 100);

                        switch (intParams[0])
                        {
                            case 1:
                                _registerDataWrite[36] = (byte)(speed * intParams[2]);
                                _motorCmdFilter |= 1;
                                return;
                            case 2:
                                _registerDataWrite[37] = (byte)(speed * intParams[2]);
                                _motorCmdFilter |= 2;
                                return;
                            case 3:
                                _registerDataWrite[36] = (byte)(speed * intParams[2]);
                                _registerDataWrite[37] = (byte)(speed * intParams[2]);
                                _motorCmdFilter = 3;
                                return;
                        }
                        
                        // Unknown motor numbers stop both motors and mark both as set.
                        _registerDataWrite[36] = 0;
                        _registerDataWrite[37] = 0;
                        _motorCmdFilter = 3;
                    }
                },
                {
                    "waitMotor1Step",
                    (param) => { WaitMotor1Step((param[0]) as Action<string>); }
                },
                {
                    "setRGBStatus",
                    (param) =>
                    {
                        if (!RegisterDataInited || _inEmotion) return;
                        
                        // 二级积木
                        if (param != null
                            && param.Length > 4)
                        {
                            // Five-parameter form: light mask, red, green, blue, mode. The colours
                            // are clamped to 0..255 and stored green first, then red, then blue.
                            var intParams = ParseParam2Int(param, 5);

                            var r = Math.Clamp(intParams[1], 0, 255);
                            var g = Math.Clamp(intParams[2], 0, 255);
                            var b = Math.Clamp(intParams[3], 0, 255);
                            byte[] colorByte = new[] { (byte)g, (byte)r, (byte)b };

                            SetRGB((byte)intParams[0], colorByte, (byte)intParams[4]);
                        }
                        // 老版
                        else if (param != null
                                 && param.Length > 2)
                        {
                            // Three- or four-parameter form with a string mask, colour code and
                            // mode. A mask or mode that is not an integer makes the call do
                            // nothing.
                            var lightFilter = (string)param[0];
                            var colorCode = (string)param[1];
                            var modeStr = (string)param[2];

                            if (string.IsNullOrEmpty(lightFilter) || string.IsNullOrEmpty(modeStr))
                            {
                                return;
                            }

                            if (int.TryParse(lightFilter, out var filter)
                                && int.TryParse(modeStr, out var mode))
                            {
                                // 告诉设备端外界开始控制，可以在其它模式想切换到此模式，会先清空灯光
                                _registerDataWrite[21] = 1;
                                var colorByte = ColorToBytes(colorCode);

                                SetRGB((byte)filter, colorByte, (byte)mode);
                            }
                        }
                        // 简易拼接积木
                        else if (param != null
                                 && param.Length == 1)
                        {
                            // The single-parameter form only clears lights; a two-parameter call
                            // matches no branch and changes nothing.
                            var modeStr = (string)param[0];

                            if (string.IsNullOrEmpty(modeStr))
                            {
                                return;
                            }

                            if (int.TryParse(modeStr, out var mode))
                            {
                                var oldMode = _registerDataWrite[21];

                                // 告诉设备端外界开始控制，可以在其它模式想切换到此模式，会先清空灯光
                                _registerDataWrite[21] = 1;

                                // Each mask bit clears one light's three colour bytes and that
                                // light's two flag bits in byte 34 (bits n and n+4); if byte 21
                                // was not 1 beforehand, all four lights are cleared whatever the
                                // mask. E.g. mask 5 with byte 21 already 1 clears the slots at 22
                                // and 28 and ANDs byte 34 with 0b11101110 and 0b10111011.
                                if ((mode & 0x01) > 0 || oldMode != 0x01)
                                {
                                    _registerDataWrite[22] = 0;
                                    _registerDataWrite[23] = 0;
                                    _registerDataWrite[24] = 0;
                                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] & 0b11101110));
                                }

                                if ((mode & 0x02) > 0 || oldMode != 0x01)
                                {
                                    _registerDataWrite[25] = 0;
                                    _registerDataWrite[26] = 0;
                                    _registerDataWrite[27] = 0;
                                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] & 0b11011101));
                                }

                                if ((mode & 0x04) > 0 || oldMode != 0x01)
                                {
                                    _registerDataWrite[28] = 0;
                                    _registerDataWrite[29] = 0;
                                    _registerDataWrite[30] = 0;
                                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] & 0b10111011));
                                }

                                if ((mode & 0x08) > 0 || oldMode != 0x01)
                                {
                                    _registerDataWrite[31] = 0;
                                    _registerDataWrite[32] = 0;
                                    _registerDataWrite[33] = 0;
                                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] & 0b01110111));
                                }
                            }
                        }
                    }
                },
                {
                    "setRGBBright",
                    (param) =>
                    {
                        if (!RegisterDataInited || _inEmotion) return;
                        
                        var intParams = ParseParam2Int(param, 1);
                        // Brightness lives in byte 20 and is clamped to 0..100.
                        var bright = Math.Clamp(intParams[0], 0, 100);

                        _registerDataWrite[20] = (byte)bright;
                    }
                },
                {
                    "changeRGBBright",
                    (param) =>
                    {
                        if (!RegisterDataInited || _inEmotion) return;
                        
                        var intParams = ParseParam2Int(param, 1);

                        // Relative change from the current outgoing value, then clamped: 90 plus
                        // 20 gives 100, and 10 minus 30 gives 0.
                        var bright = Math.Clamp(_registerDataWrite[20] + intParams[0], 0, 100);

                        _registerDataWrite[20] = (byte)bright;
                    }
                },
                {
                    "setLightMode",
                    (param) =>
                    {
                        if (!RegisterDataInited || _inEmotion) return;

                        // Parameters are a target and a value: target 1 writes byte 21, 2 writes
                        // byte 35 and 3 writes both; other targets change nothing.
                        var intParams = ParseParam2Int(param, 2);

                        if (intParams[0] == 1
                            || intParams[0] == 3)
                        {
                            _registerDataWrite[21] = (byte)intParams[1];
                        }

                        if (intParams[0] == 2
                            || intParams[0] == 3)
                        {
                            _registerDataWrite[35] = (byte)intParams[1];
                        }
                    }
                },
                {
                    "setEmotion",
                    (param) =>
                    {
                    }
                },
                {
                    "setEmotionAndWait",
                    (param) =>
                    {
                        // param[0]表情枚举
                        // param[1]表情结束回调
                        // param[2]开始表情回调
                        if (int. TryParse(param[0] as string, out var emotion))
                        {
                            // param[3] is optional; without it, the wait for an emotion already
                            // running cannot be cancelled. A non-integer emotion skips playback
                            // and still calls the start and end callbacks, in that order, with
                            // empty text.
                            SetEmotionAndWait(emotion, param[1] as Action<string>, param[2] as Action<string>, param.Length > 3 ? param[3] as Func<bool> : null);
                        }
                        else
                        {
                            (param[2] as Action<string>)?.Invoke("");
                            (param[1] as Action<string>)?.Invoke("");
                        }
                    }
                }
            };
        }


        /// <summary>
        /// Takes one packet of 48 bytes for registers 4 to 51. It mirrors the packet, seeds the
        /// write image once, and republishes every register as a string status entry before calling
        /// UpdateInput2Web.
        /// </summary>
        public override void SetCurrentInputs(byte[] inputs)
        {
            lock (RealtimeStatus)
            {
                // Status is cleared before the length check, so a short or null input leaves
                // RealtimeStatus empty until the next valid input.
                RealtimeStatus.Clear();
            }

            if (inputs == null || inputs.Length < 48)
            {
                Debug.LogWarningFormat("devlog--- inputs len {0} is not enough", inputs == null ? -1 : inputs.Length);
                return;
            }

            lock (_registerDataRaw)
            {
                // Copying to offset 4 makes each raw index equal its register address; bytes
                // beyond 48 in a longer input are ignored.
                Array.Copy(inputs, 0, _registerDataRaw, 4, 48);
            }

            // 处理逻辑模式没有数据可初始化问题
            if (!RegisterDataInited)
            {
                // Only the first valid packet seeds the outgoing image. Setting RegisterDataInited
                // afterwards unlocks the actions and lets GetBinRealtimeData return data.
                Array.Copy(inputs, 0, _registerDataWrite, 4, 48);
                RegisterDataInited = true;
            }

            lock (RealtimeStatus)
            {
                foreach (var register in _registerAddrMap)
                {
                    // Reads the register's width of bytes from the input at address minus 4, since
                    // the input starts at register 4.
                    var value = LittleEndianBytes2Int(inputs, register.Key - 4, register.Value);

                    // 电量额外处理
                    if (register.Key == BoardInfo.ElectricityId)
                    {
                        // 不支持则直接是空值，不进行传输数据，将不会有红绿灯，也不会禁用
                        if (BoardInfo.ElectricityThreshold != null
                            && BoardInfo.ElectricityThreshold.Length == 2)
                        {
                            // With thresholds {35, 37}, a reading below 35 gives "3", 35 or 36
                            // gives "2", and 37 or more gives "1"; a reading of 36 publishes "2".
                            // Without a two-element threshold array the key gets "0".
                            if (value < BoardInfo.ElectricityThreshold[0])
                            {
                                RealtimeStatus[BoardInfo.ElectricityKey] = "3";
                            }
                            else if (value < BoardInfo.ElectricityThreshold[1])
                            {
                                RealtimeStatus[BoardInfo.ElectricityKey] = "2";
                            }
                            else
                            {
                                RealtimeStatus[BoardInfo.ElectricityKey] = "1";
                            }
                        }
                        else
                        {
                            RealtimeStatus[BoardInfo.ElectricityKey] = "0";
                        }
                    }

                    // Every register, the battery one included, is also published under its
                    // address in lowercase hex; 0x1c becomes "0x1c" with its 3-byte value.
                    RealtimeStatus[string.Format("0x{0:x2}", register.Key)] = value.ToString();
                }
            }

            UpdateInput2Web();
        }


        /// <summary>
        /// Returns indices 17 to 51 (35 bytes) of the write image, matching GetBinRealtimeOffset,
        /// or null until the first input has arrived.
        /// </summary>
        public override byte[] GetBinRealtimeData()
        {
            lock (_registerDataWrite)
            {
                // 最高位取反
                foreach (var index in _negateHighestBitList)
                {
                    // Keeps the low 7 bits and adds NegateHighestBit's result for bit 7, once per
                    // queued index.
                    _registerDataWrite[index] = (byte)((_registerDataWrite[index] & 0b01111111) +
                                                       NegateHighestBit(_registerDataWrite[index]));
                }
            }

            // The set is cleared after each call, so a queued index is negated for one send only;
            // later sends repeat the same byte.
            _negateHighestBitList.Clear();

            return RegisterDataInited
                ? _registerDataWrite.Skip(17).ToArray()
                : null;
        }

        public override byte GetBinRealtimeOffset()
        {
            // Must equal the Skip count in GetBinRealtimeData so the reported offset matches the
            // first byte returned.
            return 17;
        }


        /// <summary>
        /// Writes one colour into every light selected by mask bits 0x01 to 0x08 (slots at 22, 25,
        /// 28 and 31) and updates byte 34, which holds one flag per light in each nibble.
        /// </summary>
        private void SetRGB(byte lightFilter, byte[] colorByte, byte mode)
        {
            var oldMode = _registerDataWrite[21];

            // 外部模式变更同样需要关闭使能，灯光将会立即切换，防止亮度为0的情况
            if (oldMode != 0x01
                || mode == 0x02
                || mode == 0x03)
            {
                // Clearing 13 bytes zeroes all four colour slots and byte 34. This happens when
                // coming from another light mode or for modes 2 and 3, so the lights not selected
                // go dark.
                Array.Copy(EmptyBytes, 0, _registerDataWrite, 22, 13);
            }

            // 告诉设备端外界开始控制，可以在其它模式想切换到此模式，会先清空灯光
            _registerDataWrite[21] = 1;

            // Mode 1 clears both of the light's flags; modes 3 and 7 set the low-nibble bit, and
            // any other mode sets the high-nibble bit. Mask 0x05 with mode 2 starts from a cleared
            // byte 34 and ends with 0x10 | 0x40 = 0x50, while mode 3 gives 0x05.
            if ((lightFilter & 0x01) > 0)
            {
                Array.Copy(colorByte, 0, _registerDataWrite, 22, 3);

                if (mode == 0x01)
                {
                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] & 0b11101110));
                }
                else
                {
                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] | (byte)(mode == 0x03 || mode == 0x07 ? 0x01 : 0x10)));
                }
            }

            if ((lightFilter & 0x02) > 0)
            {
                Array.Copy(colorByte, 0, _registerDataWrite, 25, 3);

                if (mode == 0x01)
                {
                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] & 0b11011101));
                }
                else
                {
                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] | (byte)(mode == 0x03 || mode == 0x07 ? 0x02 : 0x20)));
                }
            }

            if ((lightFilter & 0x04) > 0)
            {
                Array.Copy(colorByte, 0, _registerDataWrite, 28, 3);

                if (mode == 0x01)
                {
                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] & 0b10111011));
                }
                else
                {
                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] | (byte)(mode == 0x03 || mode == 0x07 ? 0x04 : 0x40)));
                }
            }

            if ((lightFilter & 0x08) > 0)
            {
                Array.Copy(colorByte, 0, _registerDataWrite, 31, 3);

                if (mode == 0x01)
                {
                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] & 0b01110111));
                }
                else
                {
                    _registerDataWrite[34] = (byte)((_registerDataWrite[34] | (byte)(mode == 0x03 || mode == 0x07 ? 0x08 : 0x80)));
                }
            }
        }


        /// <summary>
        /// 解析 Realtime 命令下发的参数，转为int数组
        /// </summary>
        private int[] ParseParam2Int(object[] paramList, int length)
        {
            // The result always has exactly length entries. Missing, null, unparsable or
            // other-typed parameters stay 0, and extra parameters are ignored.
            var intParams = new int[length];

            try
            {
                if (paramList != null && paramList.Length > 0)
                {
                    for (int i = 0; i < paramList.Length && i < length; i++)
                    {
                        if (paramList[i] == null)
                        {
                            intParams[i] = 0;
                        }
                        else if (paramList[i] is int 
                                 || paramList[i] is float 
                                 || paramList[i] is double
                                 || paramList[i] is bool)
                        {
                            // Convert.ToInt32 rounds floats and doubles to the nearest integer
                            // with halves going to even, and maps true to 1; ["30", 1.5, null]
                            // with length 3 gives [30, 2, 0].
                            intParams[i] = Convert.ToInt32(paramList[i]);
                        }
                        else if (paramList[i] is string)
                        {
                            if (int.TryParse((string)paramList[i], out int parsed))
                            {
                                intParams[i] = parsed;
                            }
                            else
                            {
                                intParams[i] = 0;
                            }
                        }
                    }
                }
            }
            finally
            {
            }
            
            return intParams;
        }


        /// <summary>
        /// Lets the caller continue at once, then watches for up to one second. The wait ends early
        /// once a newer motor command has marked both motors as set; afterwards any motor not
        /// commanded since is stopped.
        /// </summary>
        private async void WaitMotor1Step(Action<string> callback)
        {
            if (_inEmotion)
            {
                callback?.Invoke("");
                return;
            }
            
            var tempCmdIndex = _motorCmdIndex;
            // Resetting the filter lets setMotorStatus record which motors receive new commands
            // from this point on.
            _motorCmdFilter = 0;
            // The callback runs before the wait, so the next blocks run while the motors keep
            // their current speeds.
            callback?.Invoke("");
            var waitStart = Time.realtimeSinceStartup;
            await FSTask.When(() => (_motorCmdIndex != tempCmdIndex
                                     && _motorCmdFilter == 3)
                                    || Time.realtimeSinceStartup - waitStart > 1F);

            // With no new motor command within the second, both motors stop. Filter 1 means only
            // motor A (36) was set again, so B stops; filter 2 stops A; filter 3 stops neither. If
            // only motor 2 is commanded 0.4 s later, the wait times out and register 36 is zeroed.
            if (_motorCmdIndex == tempCmdIndex)
            {
                _registerDataWrite[36] = 0;
                _registerDataWrite[37] = 0;
            }
            else
            {
                if (_motorCmdFilter == 1)
                {
                    _registerDataWrite[37] = 0;
                }

                if (_motorCmdFilter == 2)
                {
                    _registerDataWrite[36] = 0;
                }
            }
        }

        /// <summary>
        /// Plays one emotion at a time. A later call waits until the current one finishes or until
        /// its stop check returns true, and _inEmotion blocks the other actions for the whole
        /// sequence.
        /// </summary>
        private async void SetEmotionAndWait(int emotion, Action<string> callback, Action<string> startCallback, Func<bool> isStopped)
        {
            await FSTask.When(() => !_inEmotion || (isStopped?.Invoke() ?? false));

            // A stopped request still invokes the start and end callbacks with empty text, so both
            // callbacks run exactly once on this path too.
            if (isStopped?.Invoke() ?? false)
            {
                startCallback?.Invoke("");
                callback?.Invoke("");   
                return;
            }
            
            _inEmotion = true;
            
            // Emotion numbers other than 1 to 4 play nothing but still run the cleanup and the end
            // callback.
            switch (emotion)
            {
                // 兴奋
                case 1:
                    startCallback?.Invoke("happy");
                    await EmotionHappy();
                    break;
                // 悲伤
                case 2:
                    startCallback?.Invoke("sad");
                    await EmotionSed();
                    break;
                // 开心
                case 3:
                    startCallback?.Invoke("success");
                    await EmotionSuccess();
                    break;
                // 失望
                case 4:
                    startCallback?.Invoke("fail");
                    await EmotionFail();
                    break;
            }
            
            // 表情结束清理动态参数
            _registerDataWrite[36] = 0; // 电机A
            // Cleanup stops both motors, sets bytes 21 and 35 to 1 and zeroes bytes 22 to 34; the
            // display bytes 38 to 42 written by the emotion are left unchanged.
            _registerDataWrite[37] = 0; // 电机B
            _registerDataWrite[21] = 1; // rgb 模式
            _registerDataWrite[35] = 1;
            _registerDataWrite[22] = 0;
            _registerDataWrite[23] = 0;
            _registerDataWrite[24] = 0;
            Array.Copy(EmptyBytes, 0, _registerDataWrite, 22, 13);
            _registerDataWrite[34] = 0;
            
            // _inEmotion is cleared before the callback, so actions from the next block are
            // accepted.
            _inEmotion = false;
            callback?.Invoke("");
        }
        
        // 兴奋
        private async FSTask<bool> EmotionHappy()
        {
            // Writes a fixed display pattern into bytes 38 to 42 and sets bytes 21 and 35 to 4. It
            // then drives both motors with 50 for 500 ms and with 0xC4 for 600 ms, 1.1 s in total.
            _registerDataWrite[38] = 0x00;
            _registerDataWrite[39] = 0b00101110;
            _registerDataWrite[40] = 0b00000010;
            _registerDataWrite[41] = 0b00000101;
            _registerDataWrite[42] = 0x00;

            // 告诉设备端外界不需要rgb 其余灯光会保留之前状态
            _registerDataWrite[21] = 4;
            // 可编程模式开启
            _registerDataWrite[35] = 4;

            // Bumping the counter with filter 3 ends any pending WaitMotor1Step wait without it
            // zeroing a motor.
            _motorCmdIndex++;
            _motorCmdFilter = 3;

            _registerDataWrite[36] = 50; // 电机A
            _registerDataWrite[37] = 50; // 电机B

            await FSTask.Delay(500);

            _registerDataWrite[36] = 0xC4;
            _registerDataWrite[37] = 0xC4;

            await FSTask.Delay(600);

            return true;
        }

        // 悲伤
        private async FSTask<bool> EmotionSed()
        {
            // Sets bytes 21 and 35 to 9 and alternates the motors between 206/50 and the swapped
            // pair, for 250, 500 and 250 ms, 1 s in total.
            _registerDataWrite[38] = 0x00;
            _registerDataWrite[39] = 0b11010001;
            _registerDataWrite[40] = 0b00000001;
            _registerDataWrite[41] = 0b00000101;
            _registerDataWrite[42] = 0x00;

            _registerDataWrite[21] = 0x09;
            _registerDataWrite[35] = 0x09;

            _motorCmdIndex++;
            _motorCmdFilter = 3;

            _registerDataWrite[36] = 0b11001110;
            _registerDataWrite[37] = 0b00110010;

            await FSTask.Delay(250);

            _registerDataWrite[36] = 0b00110010;
            _registerDataWrite[37] = 0b11001110;

            await FSTask.Delay(500);

            _registerDataWrite[36] = 0b11001110;
            _registerDataWrite[37] = 0b00110010;

            await FSTask.Delay(250);


            return true;
        }

        // 开心
        private async FSTask<bool> EmotionSuccess()
        {
            // Puts the same colour in all four light slots, with 0xFF in the first byte, the slot
            // setRGBStatus fills with green. It keeps the motors at 0 and holds for 1 s.
            _registerDataWrite[38] = 0x00;
            _registerDataWrite[39] = 0b10001000;
            _registerDataWrite[40] = 0b10001010;
            _registerDataWrite[41] = 0b00000000;
            _registerDataWrite[42] = 0b00000000;

            _registerDataWrite[21] = 1;
            _registerDataWrite[35] = 1;

            byte[] colorByte = new byte[] { 0xFF, 0x00, 0x00 };
            Array.Copy(colorByte, 0, _registerDataWrite, 22, 3);
            Array.Copy(colorByte, 0, _registerDataWrite, 25, 3);
            Array.Copy(colorByte, 0, _registerDataWrite, 28, 3);
            Array.Copy(colorByte, 0, _registerDataWrite, 31, 3);

            _motorCmdIndex++;
            _motorCmdFilter = 3;
            _registerDataWrite[36] = 0x00;
            _registerDataWrite[37] = 0x00;

            await FSTask.Delay(1000);

            return true;
        }

        // 失望
        private async FSTask<bool> EmotionFail()
        {
            // Same shape as EmotionSuccess, with another display pattern and 0xFF in the colour's
            // second byte, the slot setRGBStatus fills with red.
            _registerDataWrite[38] = 0x00;
            _registerDataWrite[39] = 0b01010001;
            _registerDataWrite[40] = 0b00010001;
            _registerDataWrite[41] = 0b00010101;
            _registerDataWrite[42] = 0b00000001;

            _registerDataWrite[21] = 1;
            _registerDataWrite[35] = 1;

            byte[] colorByte = new byte[] { 0x00, 0xFF, 0x00 };
            Array.Copy(colorByte, 0, _registerDataWrite, 22, 3);
            Array.Copy(colorByte, 0, _registerDataWrite, 25, 3);
            Array.Copy(colorByte, 0, _registerDataWrite, 28, 3);
            Array.Copy(colorByte, 0, _registerDataWrite, 31, 3);

            _motorCmdIndex++;
            _motorCmdFilter = 3;
            _registerDataWrite[36] = 0x00;
            _registerDataWrite[37] = 0x00;

            await FSTask.Delay(1000);

            return true;
        }

        /// <summary>
        /// Copies raw bytes into the write image at the given address. A write that would pass
        /// index 51 is dropped whole with a warning; offset 50 with 3 bytes is rejected because 53
        /// exceeds 52.
        /// </summary>
        public override void WriteRegister(byte offset, byte[] data)
        {
            if (offset + data.Length > _registerDataWrite.Length)
            {
                Debug.LogWarningFormat("devlog--- offset {0} + data {1} is over all {2}", offset, data.Length, _registerDataWrite.Length);

                return;
            }
            
            Array.Copy(data, 0, _registerDataWrite, offset, data.Length);
        }

        /// <summary>
        /// Returns the outgoing image to an idle state: display cleared, lights off with bytes 21
        /// and 35 set to 1, motors stopped, registers 48 to 51 cleared in their low 7 bits, and
        /// threshold bytes 18 to 19 zeroed.
        /// </summary>
        public override void ResetBinRealtime()
        {
            _registerDataWrite[38] = 0;
            _registerDataWrite[39] = 0;
            _registerDataWrite[40] = 0;
            _registerDataWrite[41] = 0;
            _registerDataWrite[42] = 0;

            _registerDataWrite[21] = 1;
            Array.Copy(EmptyBytes, 0, _registerDataWrite, 22, 13);
            _registerDataWrite[35] = 1;

            // The counter bump with filter 3 ends any pending WaitMotor1Step wait; the motors are
            // zeroed right after anyway.
            _motorCmdIndex++;
            _motorCmdFilter = 3;
            _registerDataWrite[36] = 0; // 电机A
            _registerDataWrite[37] = 0; // 电机B

            // Bit 7 is kept and each index is queued for negation as setMotorCommand does, so
            // these registers go out with bit 7 passed through NegateHighestBit on the next send.
            _registerDataWrite[48] = (byte)(_registerDataWrite[48] & 0x80);
            _negateHighestBitList.Add(48);
            _registerDataWrite[49] = (byte)(_registerDataWrite[49] & 0x80);
            _negateHighestBitList.Add(49);
            _registerDataWrite[50] = (byte)(_registerDataWrite[50] & 0x80);
            _negateHighestBitList.Add(50);
            _registerDataWrite[51] = (byte)(_registerDataWrite[51] & 0x80);
            _negateHighestBitList.Add(51);
            
            Array.Copy(EmptyBytes, 0, _registerDataWrite, 18, 2);
        }
    }
}
