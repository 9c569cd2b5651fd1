/*
 * Mirrors a 54-byte register block of a board. The binary report fills a read copy and named
 * status values, while block actions edit a write copy that is sent back from register 11 onward.
 * Register addresses equal array indexes, because reports start at register 4 and are copied to
 * index 4. The first report also seeds the write copy, and most actions do nothing before then.
 * Motor actions bump a counter and set a filter mask that WaitMotor1Step watches, and motor
 * command registers 50–53 are queued for a top-bit pass before sending.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Scripts.Application;
using VeryFS.Utilities.Async;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix.Hardware
{
    public class DravilixLiteAir : ControlBoardBin
    {
        public static ControlBoardInfo BOARD_INFO;

        /// <summary>
        /// Holds the last report, indexed by register address; indexes 0–3 stay zero.
        /// </summary>
        private readonly byte[] _registerDataRaw = new byte[54];
        /// <summary>
        /// Holds the outgoing registers; only indexes 11–53 are ever sent.
        /// </summary>
        private readonly byte[] _registerDataWrite = new byte[54];
        /// <summary>
        /// Start address of the three colour bytes for each of the ten LEDs. The gap at 30–31 holds
        /// the mode bits for LEDs 0–4, and 47–48 hold them for LEDs 5–9.
        /// </summary>
        private readonly List<byte> _ledColorPos = new List<byte> {15, 18, 21, 24, 27, 32, 35, 38, 41, 44};

        private const int Left_Motor = 12;
        private const int Right_Motor = 13;
        
        /// <summary>
        /// Maps a register address to its byte width for decoding into RealtimeStatus. For example,
        /// 0x06 and 0x08 are two-byte values, and 0x0f–0x2c are three-byte colour groups.
        /// </summary>
        private Dictionary<int, int> _registerAddrMap;
        /// <summary>
        /// All zeros; used as the copy source when clearing register ranges.
        /// </summary>
        private static readonly byte[] EmptyBytes = new byte[54];

        public override ControlBoardInfo BoardInfo => BOARD_INFO;
        
        /// <summary>
        /// Motor command addresses whose top bit GetBinRealtimeData rewrites on the next send.
        /// </summary>
        private HashSet<byte> _negateHighestBitList = new HashSet<byte>();

        /// <summary>
        /// Incremented by every motor action and by ResetBinRealtime. WaitMotor1Step compares it
        /// with a saved copy to see whether a newer command arrived.
        /// </summary>
        private int _motorCmdIndex = 0;
        /// <summary>
        /// Bit 1 means the left motor was set since the last wait began and bit 2 the right; 3
        /// means both, or a whole-drive command.
        /// </summary>
        private byte _motorCmdFilter = 0;

        private DravilixLiteAir(IHardwareConnect replHandler)
        {
            Connect = replHandler;
            if (Connect != null)
            {
                Connect.ProtocolVersion = 1;
            }
            
            _registerAddrMap = new Dictionary<int, int>
            {
                { 0x04, 1 },
                { 0x05, 1 },
                { 0x06, 2 },
                { 0x08, 2 },
                { 0x0a, 1 },
                { 0x0b, 1 },
                { Left_Motor, 1 },
                { Right_Motor, 1 },
                { 0x0e, 1 },
                { 0x0f, 3 },
                { 0x12, 3 },
                { 0x15, 3 },
                { 0x18, 3 },
                { 0x1b, 3 },
                { 0x1e, 1 },
                { 0x1f, 1 },
                { 0x20, 3 },
                { 0x23, 3 },
                { 0x26, 3 },
                { 0x29, 3 },
                { 0x2c, 3 },
                { 0x2f, 1 },
                { 0x30, 1 },
                { 0x31, 1 },
                { 0x32, 1 },
                { 0x33, 1 },
                { 0x34, 1 },
                { 0x35, 1 }
            };
            
            
            // Each construction replaces the shared check and action lists, so they act on the
            // latest instance's buffers.
            BOARD_INFO.RealtimeFuncList = new Dictionary<string, Func<string, bool>>()
            {
                {"checkIrSensor", (paramStr) =>
                {
                    // Reads register 0x0a. Bit 0 is the first sensor in the parameter and bit 1
                    // the second, so 0,1 matches value 2.
                    var inputStatus = _registerDataRaw[10];
                    return paramStr switch
                    {
                        "0,0" => inputStatus == 0,
                        "1,0" => inputStatus == 1,
                        "0,1" => inputStatus == 2,
                        "1,1" => inputStatus == 3,
                        _ => false
                    };
                }}
            };
            BOARD_INFO.RealtimeActionList = new Dictionary<string, Action<object[]>>
            {
                {"setIrEnable", (param) =>
                        {
                            if(!RegisterDataInited)
                                return;
                            if(param == null || param.Length <= 0) 
                                return;
                            ParseParam2Int(param, 1);
                            _registerDataWrite[11] = 1;
                        }},
                {"setMode", (param) =>
                        {
                            if(!RegisterDataInited)
                                return;
                            if(param == null || param.Length <= 0) 
                                return;
                            var p = ParseParam2Int(param, 1);
                            // The mode goes to register 49 truncated to a byte, so 300 becomes 44.
                            _registerDataWrite[49] = (byte)p[0];
                        }},
                {"setMotorCommand", (param) =>
                        {
                            if(!RegisterDataInited)
                                return;
                            // The counter and full filter are set before the parameter checks.
                            // Even a rejected call therefore ends a pending WaitMotor1Step.
                            _motorCmdIndex++;
                            _motorCmdFilter = 3;
                            if(param == null || param.Length <= 1)
                                return;
                            var motor = (string) param[0];
                            var powerStr = (string) param[1];
                            if(string.IsNullOrWhiteSpace(motor) || string.IsNullOrWhiteSpace(powerStr))
                                return;
                            // Parameter 1,0 selects 51, 0,1 selects 52 and 1,1 selects 53.
                            // Anything else, including 0,0, selects 50.
                            byte motorAddr = 50;
                            switch(motor)
                            {
                                case "1,0":
                                    motorAddr = 51;
                                    break;
                                case "0,1":
                                    motorAddr = 52;
                                    break;
                                case "1,1":
                                    motorAddr = 53;
                                    break;
                            }
                            
                            if(int.TryParse(powerStr, out var power))
                            {
                                // Bit 7 of the old value is kept and the power is added to it, so
                                // old 0x80 with power 30 gives 158. The address is then queued for
                                // the top-bit pass in GetBinRealtimeData.
                                _registerDataWrite[motorAddr] = (byte) ((_registerDataWrite[motorAddr] & 0x80) + power);
                                _negateHighestBitList.Add(motorAddr);
                            }
                        }},
                {"setMotorMove", (param) =>
                        {
                            if(!RegisterDataInited)
                                return;
                            _motorCmdIndex++;
                            _motorCmdFilter = 3;
                            var p = ParseParam2Int(param, 2);
                            // Speed is clamped to 0–100, and reverse is stored as two's
                            // complement, so speed 50 backward writes 206. Directions 2 and -2
                            // stop one wheel, 3 and -3 run the wheels opposite ways, and any other
                            // value stops both.
                            var speed = System.Math.Clamp(p[0], 0, 100);
                            switch (p[1])
                            {
                                case 1://前进
                                    _registerDataWrite[Left_Motor] = (byte) speed;
                                    _registerDataWrite[Right_Motor] = (byte) speed;
                                    break;
                                case -1://后退
                                    _registerDataWrite[Left_Motor] = (byte) -speed;
                                    _registerDataWrite[Right_Motor] = (byte) -speed;
                                    break;
                                case 2://左转
                                    _registerDataWrite[Left_Motor] = 0;
                                    _registerDataWrite[Right_Motor] = (byte) speed;
                                    break;
                                case -2://右转
                                    _registerDataWrite[Left_Motor] = (byte) speed;
                                    _registerDataWrite[Right_Motor] = 0;
                                    break;
                                case 3://左拐弯
                                    _registerDataWrite[Left_Motor] = (byte) -speed;
                                    _registerDataWrite[Right_Motor] = (byte) speed;
                                    break;
                                case -3://右拐弯
                                    _registerDataWrite[Left_Motor] = (byte) speed;
                                    _registerDataWrite[Right_Motor] = (byte) -speed;
                                    break;
                                default:
                                    _registerDataWrite[Left_Motor] = 0;
                                    _registerDataWrite[Right_Motor] = 0;
                                    break;
                            }
                        }},
                {"setMotorStatus", (param) =>
                        {
                            if(!RegisterDataInited)
                                return;
                            _motorCmdIndex++;
                            // The parameters are motor (1 left, 2 right, 3 both), speed, and a
                            // multiplier applied after clamping, so 40 with -1 writes 216.
                            // Single-motor cases only add their bit to the filter, so a wait ends
                            // early only once both motors have been set or the both/stop case
                            // runs.
                            var p = ParseParam2Int(param, 3);
                            var speed = System.Math.Clamp(p[1], 0, 100);
                            switch (p[0])
                            {
                                case 1:
                                    _registerDataWrite[Left_Motor] = (byte) (speed * p[2]);
                                    _motorCmdFilter |= 1;
                                    break;
                                case 2:
                                    _registerDataWrite[Right_Motor] = (byte) (speed * p[2]);
                                    _motorCmdFilter |= 2;
                                    break;
                                case 3:
                                    _registerDataWrite[Left_Motor] = (byte) (speed * p[2]);
                                    _registerDataWrite[Right_Motor] = (byte) (speed * p[2]);
                                    _motorCmdFilter = 3;
                                    break;
                                default:
                                    _registerDataWrite[Left_Motor] = 0;
                                    _registerDataWrite[Right_Motor] = 0;
                                    _motorCmdFilter = 3;
                                    break;
                            }
                        }},
                {"waitMotor1Step", (param) =>
                        {
                            // A first parameter that isn't an Action<string> becomes null, and no
                            // callback runs.
                            WaitMotor1Step(param[0] as Action<string>);
                        }},
                {"showPoints", (param) =>
                        {
                            if(!RegisterDataInited)
                                return;
                            // Clears 15–48, which covers all LED colours and both pairs of mode
                            // bytes, before the selected LEDs are lit.
                            Array.Copy(EmptyBytes, 0, _registerDataWrite, 15, 34);
                            if(param != null && param.Length > 1)
                            {
                                // Register 14 is set to 1 only when a pin list and colour were
                                // given; otherwise the LEDs stay cleared.
                                _registerDataWrite[14] = 1;
                                var pin = (string) param[0];
                                var color = (string) param[1];
                                var cByte = ColorToBytes(color);
                                if(!string.IsNullOrEmpty(pin))
                                {
                                    var pinParts = pin.Split(',');
                                    // The pin list must have exactly ten comma-separated entries,
                                    // one per LED. Each 1 lights that LED with mode 1.
                                    if(pinParts.Length == 10)
                                    {
                                        for(var index = 0; index < 10; index++)
                                        {
                                            //亮以设置的颜色亮
                                            if(pinParts[index] == "1")
                                            {
                                                SetRGB(index, cByte, 1);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Debug.LogFormat("jdoe--- show points has {0}", pin);
                                    }
                                }
                            }
                        }},
                {"closeLed", (paramm) =>
                        {
                            // Clears 14–48, including register 14. Unlike the other LED actions,
                            // this one also runs before the first report.
                            Array.Copy(EmptyBytes, 0, _registerDataWrite, 14, 35);
                        }},
                {"setRGBStatus", (param) =>
                        {
                            if(!RegisterDataInited)
                                return;
                            var pin = (string) param[0];
                            var color = (string) param[1];
                            var mode = (string) param[2];
                            if(string.IsNullOrEmpty(pin) || string.IsNullOrEmpty(mode))
                                return;
                            _registerDataWrite[14] = 1;
                            var pinParts = pin.Split(',');
                            if(pinParts.Length != 10)
                            {
                                Debug.LogFormat("jdoe--- set rgb status with {0}", pin);
                                return;
                            }
                            // A non-numeric mode leaves every LED unchanged, although register 14
                            // has already been set to 1.
                            if(int.TryParse(mode, out var m))
                            {
                                var cByte = ColorToBytes(color);
                                for(var index = 0; index < 10; index++)
                                {
                                    if(pinParts[index] == "1")
                                    {
                                        SetRGB(index, cByte, (byte) m);
                                    }
                                }
                            }
                        }},
                {"setLightMode", (param) =>
                        {
                            if(!RegisterDataInited)
                                return;
                            // Clears the LED colours and mode bits, then writes the requested
                            // light mode into register 14. Missing parameters write 0.
                            Array.Copy(EmptyBytes, 0, _registerDataWrite, 15, 34);
                            var p = ParseParam2Int(param, 1);
                            _registerDataWrite[14] = (byte)p[0];
                        }},
                {"defaultAction", (param) =>
                        {
                        }}
                
            };
        }

        public override void SetCurrentInputs(byte[] inputs)
        {
            // Status is cleared first, so a short or missing report leaves it empty and skips the
            // web update.
            lock(RealtimeStatus)
                RealtimeStatus.Clear();
            if(inputs == null || inputs.Length < 50)
            {
                Debug.LogWarningFormat("jdoe--- inputs len {0} is not enough", inputs?.Length ?? -1);
                return;
            }
            lock(_registerDataRaw)
            {
                // Only the first 50 bytes are kept. They are copied to index 4 so each byte lands
                // at its register address, and longer reports are cut off.
                Array.Copy(inputs, 0, _registerDataRaw, 4, 50);
            }
            if(!RegisterDataInited)
            {
                // On the first report the write copy starts from the device's own values, so
                // untouched registers are sent back unchanged.
                Array.Copy(inputs, 0, _registerDataWrite, 4, 50);
                RegisterDataInited = true;
            }
            lock(RealtimeStatus)
            {
                foreach(var kv in _registerAddrMap)
                {
                    // The report starts at register 4, hence the offset of key minus 4.
                    var intData = LittleEndianBytes2Int(inputs, kv.Key - 4, kv.Value);

                    // With the ElectricityId register and thresholds 34 and 40, a reading of 30
                    // gives 3, 36 gives 2 and 45 gives 1. Without exactly two thresholds the value
                    // is 0.
                    if(kv.Key == BoardInfo.ElectricityId)
                    {
                        var threshold = BoardInfo.ElectricityThreshold;
                        if(threshold != null && threshold.Length == 2)
                        {
                            if(intData < threshold[0])
                                RealtimeStatus[BoardInfo.ElectricityKey] = "3";
                            else if(intData < threshold[1])
                                RealtimeStatus[BoardInfo.ElectricityKey] = "2";
                            else
                                RealtimeStatus[BoardInfo.ElectricityKey] = "1";
                        }
                        else
                        {
                            RealtimeStatus[BoardInfo.ElectricityKey] = "0";
                        }
                    }
                    
                    // Every mapped register is also exposed under its lowercase hex address, for
                    // example 0x0f.
                    RealtimeStatus[$"0x{kv.Key:x2}"] = intData.ToString();
                }
            }
            UpdateInput2Web();
        }

        public override byte[] GetBinRealtimeData()
        {
            lock (_registerDataWrite)
            {
                foreach (var i in _negateHighestBitList)
                {
                    // Keeps the low seven bits of each queued motor register and adds the result
                    // of NegateHighestBit.
                    _registerDataWrite[i] = (byte)((_registerDataWrite[i] & 0x7F) + NegateHighestBit(_registerDataWrite[i]));
                }
            }
            // Emptying the queue means each queued register is rewritten only once per send.
            _negateHighestBitList.Clear();
            // Returns indexes 11–53 (43 bytes), matching GetBinRealtimeOffset, or null before the
            // first report.
            return RegisterDataInited ? _registerDataWrite.Skip(11).ToArray() : null;
        }

        public override byte GetBinRealtimeOffset()
        {
            return 11;
        }

        public override void WriteRegister(byte offset, byte[] data)
        {
            // Rejects writes that would run past the 54-byte block, such as offset 50 with 5
            // bytes. A write ending exactly at 54 is allowed.
            if (offset + data.Length > _registerDataWrite.Length)
            {
                Debug.LogWarningFormat("jdoe--- offset {0} + data {1} is over all {2}", offset, data.Length, _registerDataWrite.Length);
                return;
            }
            Array.Copy(data, 0, _registerDataWrite, offset, data.Length);
        }

        public override void ResetBinRealtime()
        {
            // Restores the idle state: register 11 is set, LEDs and register 14 are cleared, and
            // both drive motors and register 49 are zeroed. The counter bump and full filter end
            // any pending motor wait without a later overwrite.
            _registerDataWrite[11] = 1;
            Array.Copy(EmptyBytes, 0, _registerDataWrite, 14, 35);
            _motorCmdIndex++;
            _motorCmdFilter = 3;
            _registerDataWrite[Left_Motor] = 0;
            _registerDataWrite[Right_Motor] = 0;
            _registerDataWrite[49] = 0;
            for (byte addr = 50; addr <= 53; addr++)
            {
                // Command registers 50–53 keep only bit 7 and are queued for the top-bit pass.
                _registerDataWrite[addr] = (byte)(_registerDataWrite[addr] & 0x80);
                _negateHighestBitList.Add(addr);
            }
        }
        
        private void SetRGB(int pos, byte[] colorByte, byte mode)
        {
            // LEDs 0–4 share one mode-register pair and LEDs 5–9 the other, using bit pos mod 5.
            // For example, LED 7 uses bit value 4 (mask 251 to clear) in registers 47 and 48, with
            // colour bytes from 38.
            var b = 1 << (pos % 5);
            var notB = 0xFF - b;
            var modeAddr = pos > 4 ? 47 : 30;
            var sMode = pos > 4 ? 48 : 31;
            Array.Copy(colorByte, 0, _registerDataWrite, _ledColorPos[pos], 3);
            // Mode 1 clears the LED's bit in both mode registers. Mode 2 sets it in the second
            // register of the pair and mode 3 in the first; any other mode changes only the
            // colour.
            if(mode == 1)
            {
                _registerDataWrite[sMode] &= (byte) notB;
                _registerDataWrite[modeAddr] &= (byte) notB;
            }
            else if(mode == 2)
            {
                _registerDataWrite[sMode] |= (byte) b;
                _registerDataWrite[modeAddr] &= (byte) notB;
            }
            else if(mode == 3)
            {
                _registerDataWrite[sMode] &= (byte) notB;
                _registerDataWrite[modeAddr] |= (byte) b;
            }
        }
        
        /// <summary>
        /// Returns exactly length values: missing, null or unparsable entries become 0, and extra
        /// entries are ignored. Numbers and bools go through Convert.ToInt32, which rounds ties to
        /// even, so 2.5 gives 2. Strings use int.TryParse, so the text 3.7 gives 0, and other types
        /// stay 0.
        /// </summary>
        private int[] ParseParam2Int(object[] paramList, int length)
        {
            var result = new int[length];
            try
            {
                if (paramList != null && paramList.Length > 0)
                {
                    for (var i = 0; i < paramList.Length && i < length; i++)
                    {
                        if (paramList[i] == null)
                        {
                            result[i] = 0;
                            continue;
                        }
                        if (paramList[i] is int or float or double or bool)
                        {
                            result[i] = Convert.ToInt32(paramList[i]);
                            continue;
                        }
                        if (paramList[i] is not string sParam)
                            continue;
                        if(int.TryParse(sParam, out int intParam))
                            result[i] = intParam;
                        else
                            result[i] = 0;
                    }
                }
            }
            finally
            {
            }

            return result;
        }

        private async void WaitMotor1Step(Action<string> callback)
        {
            var tempCmdIndex = _motorCmdIndex;
            // Clearing the filter before the callback lets commands issued in response be tracked
            // from zero.
            _motorCmdFilter = 0;
            callback?.Invoke("");
            var waitStart = Time.realtimeSinceStartup;
            // Waits up to one second of real time. It ends early only when a newer command has
            // left the filter at 3.
            await FSTask.When(() =>
                (_motorCmdIndex != tempCmdIndex && _motorCmdFilter == 3) ||
                Time.realtimeSinceStartup - waitStart > 1f);
            // If no newer motor command arrived, both drive motors are stopped, ending the step.
            // Otherwise a filter of exactly 1 zeroes the left register and exactly 2 zeroes the
            // right.
            if (_motorCmdIndex == tempCmdIndex)
            {
                _registerDataWrite[Left_Motor] = 0;
                _registerDataWrite[Right_Motor] = 0;
            }
            else
            {
                if (_motorCmdFilter == 1)
                {
                    _registerDataWrite[Left_Motor] = 0;
                }
                if (_motorCmdFilter == 2)
                {
                    _registerDataWrite[Right_Motor] = 0;
                }
            }
        }

        static DravilixLiteAir()
        {
            // ElectricityId and ElectricityThreshold drive the battery mapping in
            // SetCurrentInputs. The empty lists set here are replaced when an instance is built.
            BOARD_INFO = new ControlBoardInfo
            {
                BoardName = "liteAir",
                ShowName = "小核",
                IconName = "LiteAir",
                Pid = 65535,
                BLEName = "DRAVILIX_LITE_AIR",
                TestOkName = "DRAVILIX_LITE_AIR",
                SerialPortName = "DRAVILIX_LITE_AIR",
                ScratchPrePython = "from basic import *\nfrom ai_modules import *\nimport broadcast as bc\nfrom broadcast import *\nimport hardware\nfrom xiaohe_control import *\n\n",
                ScratchStartPython = "",
                Builder = handler => new DravilixLiteAir(handler),
                RealtimeMode = 4,
                ProtocolVersion = 3,
                RealtimeFuncList = new Dictionary<string, Func<string, bool>>(),
                RealtimeActionList = new Dictionary<string, Action<object[]>>(),
                ElectricityCommand = "",
                ElectricityKey = "electricity",
                ElectricityId = 4,
                ElectricityThreshold = new byte[] {34, 40},
                TopologyCommand = "",
                StopRealtimeCommand = "",
                ConnectTipVideos = new Dictionary<string, string[]>
                {
                    {"PC", new[]
                    {
                        "https://media.example/videos/connect-tip-pc.mp4",
                        "https://media.example/videos/connect-tip-2.mp4",
                        "https://media.example/videos/connect-tip-3.mp4"
                    }},
                    {"Mobile", new[]
                    {
                        "https://media.example/videos/connect-tip-mobile.mp4",
                        "https://media.example/videos/connect-tip-2.mp4",
                        "https://media.example/videos/connect-tip-3.mp4"
                    }}
                },
                BatteryVideo = "https://media.example/videos/connect-tip-3.mp4",
            };
        }

    }
}
