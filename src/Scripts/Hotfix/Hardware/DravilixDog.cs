/*
 * Keeps two 52-byte register images indexed by register address: one mirrors the device's inputs
 * and one holds the values to send back to it. SetCurrentInputs copies each 48-byte input block
 * into addresses 4 to 51. On its first call it also seeds the outgoing image from that block. It
 * then publishes the decoded values and a battery level into RealtimeStatus. GetBinRealtimeData
 * returns the outgoing image from address 17 onward. The constructor installs named sensor checks
 * and actions into the shared board info; the actions edit the outgoing image, while motor waits
 * and emotion sequences run asynchronously and coordinate through a command counter, a per-motor
 * update mask and the _inEmotion flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Hardware
{
    public class DravilixDog : ControlBoardBin
    {
        /// <summary>
        /// Shared by every instance. ElectricityId 4 and the two thresholds drive the battery level
        /// computed in SetCurrentInputs. The empty realtime lists here are replaced by the
        /// constructor.
        /// </summary>
        public static ControlBoardInfo BOARD_INFO = new()
        {
            BoardName = "aidog",
            ShowName = "小布主控板",
            IconName = "DravilixDog",
            Pid = 65535,
            BLEName = "DRAVILIX_AI_LITE",
            TestOkName = "HT_L",
            SerialPortName = "",
            ScratchPrePython = "from basic import *\nfrom ai_modules import *\nimport broadcast as bc\nfrom broadcast import *\nimport hardware\nfrom dog_control import *\n\n",
            ScratchStartPython = "",
            Builder = handler => new DravilixDog(handler),
            RealtimeMode = 4,
            ProtocolVersion = 3,
            RealtimeFuncList = new Dictionary<string, Func<string, bool>>(),
            RealtimeActionList = new Dictionary<string, Action<object[]>>(),
            ElectricityCommand = "",
            ElectricityKey = "electricity",
            ElectricityId = 4,
            ElectricityThreshold = new byte[] { 35, 37 },
            TopologyCommand = "",
            StopRealtimeCommand = "",
            ConnectTipVideos = new Dictionary<string, string[]>()
            {
                ["PC"] = new[]
                {
                    "https://cdn.tutorial-videos.example/video/connect-pc.mp4",
                    "https://cdn.tutorial-videos.example/video/connect-step2.mp4",
                    "https://cdn.tutorial-videos.example/video/battery.mp4"
                },
                ["Mobile"] = new[]
                {
                    "https://cdn.tutorial-videos.example/video/connect-mobile.mp4",
                    "https://cdn.tutorial-videos.example/video/connect-step2.mp4",
                    "https://cdn.tutorial-videos.example/video/battery.mp4"
                }
            },
            BatteryVideo = "https://cdn.tutorial-videos.example/video/battery.mp4"
        };


        public override ControlBoardInfo BoardInfo => BOARD_INFO;

        /// <summary>
        /// Maps a register address to the byte width of the value published for it. For example,
        /// address 22 spans three bytes (22 to 24) and address 39 spans eight (39 to 46).
        /// </summary>
        private Dictionary<int, int> _registerAddrMap;

        /// <summary>
        /// Magnitude that setMotorSpeed keeps within 20 to 100 and that setMotorMove writes.
        /// Changing it does not alter motors that are already running.
        /// </summary>
        private byte _motorSpeed = 50;

        /// <summary>
        /// Latest device state, indexed by register address. SetCurrentInputs fills addresses 4 to
        /// 51, so entries 0 to 3 stay zero.
        /// </summary>
        private byte[] _registerDataRaw = new byte[52];
        /// <summary>
        /// Outgoing register image that the actions edit and GetBinRealtimeData sends from address
        /// 17. The first valid input seeds it, so registers no action has touched echo the device.
        /// </summary>
        private byte[] _registerDataWrite = new byte[52];
        /// <summary>
        /// All-zero source for Array.Copy when clearing ranges of the outgoing image.
        /// </summary>
        private static readonly byte[] EmptyBytes = new byte[52];

        /// <summary>
        /// Addresses whose bit 7 is recombined with NegateHighestBit on the next GetBinRealtimeData
        /// call, after which the set is emptied.
        /// </summary>
        private HashSet<byte> _negateHighestBitList = new HashSet<byte>();

        /// <summary>
        /// Incremented by each motor-changing call, so a pending WaitMotorSteps can tell that a new
        /// command arrived after it started.
        /// </summary>
        private int _motorCmdIndex = 0;
        /// <summary>
        /// Bit 1 marks the motor register at 0x24 as updated and bit 2 marks the one at 0x25. A
        /// value of 3 means both were updated, which ends a pending WaitMotorSteps early.
        /// </summary>
        private byte _motorCmdFilter = 0;

        /// <summary>
        /// True while SetEmotionAndWait plays a sequence. While it is set, the gated actions and
        /// WaitMotorSteps do nothing, so they cannot overwrite the sequence's registers.
        /// </summary>
        private bool _inEmotion = false;

        /// <summary>
        /// Writes into the static BOARD_INFO, so the sensor and action lists there close over the
        /// most recently constructed instance.
        /// </summary>
        private DravilixDog(IHardwareConnect replHandler)
        {
            Connect = replHandler;
            if (Connect != null)
            {
                Connect.ProtocolVersion = 1;
            }

            // The entries are contiguous: each key plus its width is the next key, so together
            // they tile addresses 4 through 51 with no gaps or overlaps.
            _registerAddrMap = new Dictionary<int, int>()
            {
                [4] = 1,
                [5] = 1,
                [6] = 1,
                [7] = 2,
                [9] = 2,
                [11] = 1,
                [12] = 2,
                [14] = 2,
                [16] = 1,
                [17] = 1,
                [18] = 2,
                [20] = 1,
                [21] = 1,
                [22] = 3,
                [25] = 3,
                [28] = 3,
                [31] = 3,
                [34] = 1,
                [35] = 1,
                [36] = 1,
                [37] = 1,
                [38] = 1,
                [39] = 8,
                [47] = 1,
                [48] = 1,
                [49] = 1,
                [50] = 1,
                [51] = 1,
            };

            // Each predicate reads the latest raw image and takes a string argument; an argument
            // it does not recognise yields false.
            BOARD_INFO.RealtimeFuncList = new Dictionary<string, Func<string, bool>>()
            {
                ["checkIrSensor"] = param =>
                {
                    // Reads register 16. Argument "1" is true for any nonzero value, "2" to "4"
                    // match the values 1 to 3, and "5" matches 0.
                    var value = _registerDataRaw[16];
                    return param switch
                    {
                        "1" => value != 0,
                        "2" => value == 1,
                        "3" => value == 2,
                        "4" => value == 3,
                        "5" => value == 0,
                        _ => false,
                    };
                },
                ["isTouch"] = param => (param == "1") == (_registerDataRaw[6] == 1),
                ["checkLinerSensor"] = param =>
                {
                    // Register 11 holds two bits, and the argument lists bit 0 then bit 1, so
                    // "0,1" matches 2 and "1,1" matches 3.
                    var value = _registerDataRaw[11];
                    return param switch
                    {
                        "0,0" => value == 0,
                        "1,0" => value == 1,
                        "0,1" => value == 2,
                        "1,1" => value == 3,
                        _ => false,
                    };
                }
            };

            // Every action except waitMotorSteps, setEmotion and setEmotionAndWait returns early
            // until the first input has seeded the outgoing image, and also while an emotion is
            // playing.
            BOARD_INFO.RealtimeActionList = new Dictionary<string, Action<object[]>>()
            {
                ["setMotorSpeed"] = param =>
                {
                    if (!RegisterDataInited || _inEmotion) return;

                    if (param is { Length: > 0 })
                    {
                        var paramList = ParseParam2Int(param, 1);
                        // For example, 150 becomes 100 and 5 becomes 20; an unparsable argument
                        // parses to 0 and so becomes 20.
                        _motorSpeed = (byte)Math.Clamp(paramList[0], 20, 100);
                    }
                },
                ["setIrThreshold"] = param =>
                {
                    if (!RegisterDataInited || _inEmotion) return;

                    if (param is { Length: > 0 })
                    {
                        var paramList = ParseParam2Int(param, 1);
                        // Clamped to 0 to 1023 and stored as two bytes at addresses 18 and 19,
                        // which ResetBinRealtime zeroes.
                        var irThreshold = Math.Clamp(paramList[0], 0, 1023);
                        var irThresholdBytes = Int2LittleEndianBytes(irThreshold, 2);
                        Array.Copy(irThresholdBytes, 0, _registerDataWrite, 18, 2);
                    }
                },
                ["setLinerSensor"] = param =>
                {
                    if (!RegisterDataInited || _inEmotion) return;

                    if (param is { Length: > 0 })
                    {
                        var paramList = ParseParam2Int(param, 1);
                        // Any positive value stores 1; zero, a negative value or an unparsable one
                        // stores 0.
                        _registerDataWrite[17] = (byte)(paramList[0] > 0 ? 1 : 0);
                    }
                },
                ["setMotorCommand"] = param =>
                {
                    if (!RegisterDataInited || _inEmotion) return;

                    // Counts as a command for both motors, so any pending WaitMotorSteps ends on
                    // its next check.
                    _motorCmdIndex++;
                    _motorCmdFilter = 3;
                    if (param is { Length: > 1 })
                    {
                        var motorType = (string)param[0];
                        var cmd = (string)param[1];
                        if (string.IsNullOrWhiteSpace(motorType) ||
                            string.IsNullOrWhiteSpace(cmd))
                        {
                            return;
                        }

                        // motorType chooses one of 0x30 to 0x33 (addresses 48 to 51); an unknown
                        // string falls back to 0x30.
                        byte address = 0x30;
                        switch (motorType)
                        {
                            case "1,0":
                                address = 0x31;
                                break;
                            case "0,1":
                                address = 0x32;
                                break;
                            case "1,1":
                                address = 0x33;
                                break;
                        }

                        if (int.TryParse(cmd, out var speed))
                        {
                            // Keeps bit 7 of the current byte, adds the speed, and queues the
                            // address so the next GetBinRealtimeData call recombines bit 7.
                            _registerDataWrite[address] = (byte)((_registerDataWrite[address] & 0x80) + speed);
                            _negateHighestBitList.Add(address);
                        }
                    }
                },
                ["setMotorMove"] = param =>
                {
                    if (!RegisterDataInited || _inEmotion) return;

                    _motorCmdIndex++;
                    _motorCmdFilter = 3;
                    // A missing or unparsable direction parses as 0 and takes the default case,
                    // which stops both motors.
                    var paramList = ParseParam2Int(param, 2);
                    switch (paramList[0])
                    {
                        case 1:
                            _registerDataWrite[0x24] = _motorSpeed;
                            _registerDataWrite[0x25] = _motorSpeed;
                            break;
                        case -1:
                            // Negative speeds are sent as two's-complement bytes; for example,
                            // speed 50 becomes 206.
                            _registerDataWrite[0x24] = (byte)(-_motorSpeed);
                            _registerDataWrite[0x25] = (byte)(-_motorSpeed);
                            break;
                        case 2:
                            _registerDataWrite[0x24] = 0;
                            _registerDataWrite[0x25] = _motorSpeed;
                            break;
                        case -2:
                            _registerDataWrite[0x24] = _motorSpeed;
                            _registerDataWrite[0x25] = 0;
                            break;
                        case 3:
                            _registerDataWrite[0x24] = (byte)(-_motorSpeed);
                            _registerDataWrite[0x25] = (byte)(_motorSpeed);
                            break;
                        case -3:
                            _registerDataWrite[0x24] = (byte)(_motorSpeed);
                            _registerDataWrite[0x25] = (byte)(-_motorSpeed);
                            break;
                        default:
                            _registerDataWrite[0x24] = 0;
                            _registerDataWrite[0x25] = 0;
                            break;
                    }
                },
                ["setMotorStatus"] = param =>
                {
                    if (!RegisterDataInited || _inEmotion) return;

                    _motorCmdIndex++;
                    var paramList = ParseParam2Int(param, 3);
                    var percent = Math.Clamp(paramList[1], 0, 100);
                    // Selector 1 or 2 sets one motor and adds that motor's bit to the mask, and 3
                    // sets both. The third argument multiplies the clamped percent, so 60 with -1
                    // stores 196. Any other selector stops both motors and sets the mask to 3.
                    switch (paramList[0])
                    {
                        case 1:
                            _registerDataWrite[0x24] = (byte)(percent * paramList[2]);
                            _motorCmdFilter |= 1;
                            break;
                        case 2:
                            _registerDataWrite[0x25] = (byte)(percent * paramList[2]);
                            _motorCmdFilter |= 2;
                            break;
                        case 3:
                            _registerDataWrite[0x24] = (byte)(percent * paramList[2]);
                            _registerDataWrite[0x25] = (byte)(percent * paramList[2]);
                            _motorCmdFilter = 3;
                            break;
                        default:
                            _registerDataWrite[0x24] = 0;
                            _registerDataWrite[0x25] = 0;
                            _motorCmdFilter = 3;
                            break;
                    }
                },
                ["waitMotorSteps"] = param =>
                {
                    // Not gated by RegisterDataInited or _inEmotion. param[1] is the completion
                    // callback.
                    var paramList = ParseParam2Int(param, 1);
                    WaitMotorSteps(paramList[0], param[1] as Action<string>);
                },
                ["setRGBStatus"] = param =>
                {
                    if (!RegisterDataInited || _inEmotion) return;

                    // With five or more arguments, the order is selector, green, red, blue and
                    // mode. The color bytes are stored in red, green, blue order.
                    if (param is { Length: > 4 })
                    {
                        var paramList = ParseParam2Int(param, 5);
                        var g = Math.Clamp(paramList[1], 0, 255);
                        var r = Math.Clamp(paramList[2], 0, 255);
                        var b = Math.Clamp(paramList[3], 0, 255);
                        var colorBytes = new byte[] { (byte)r, (byte)g, (byte)b };
                        SetRGB((byte)paramList[0], colorBytes, (byte)paramList[4]);
                    }
                    else if (param is { Length: > 2 })
                    {
                        // With three or four arguments, id, color and mode are strings. Register
                        // 21 is set to 1 before SetRGB runs, so SetRGB sees the old mode as 1 and
                        // clears only for modes 2 and 3.
                        var id = (string)param[0];
                        var colorStr = (string)param[1];
                        var mode = (string)param[2];

                        if (string.IsNullOrEmpty(id) ||
                            string.IsNullOrEmpty(mode))
                        {
                            return;
                        }

                        if (int.TryParse(id, out var idNum) &&
                            int.TryParse(mode, out var modeNum))
                        {
                            _registerDataWrite[21] = 0x01;
                            var colorByte = ColorToBytes(colorStr);
                            SetRGB((byte)idNum, colorByte, (byte)modeNum);
                        }
                    }
                    else if (param is { Length: 1 })
                    {
                        // A single argument is a bitmask of lights to switch off. Bits 1, 2, 4 and
                        // 8 clear the color slots at 22, 25, 28 and 31, along with both flag bits
                        // for that light in register 34.
                        var ledsStr = (string)param[0];
                        if (string.IsNullOrEmpty(ledsStr))
                        {
                            return;
                        }

                        if (int.TryParse(ledsStr, out var ledsValue))
                        {
                            var oldMode = _registerDataWrite[21];
                            _registerDataWrite[21] = 0x01;
                            // If register 21 was not already 1, every light is cleared whatever
                            // the mask. For example, mask 5 with the mode already 1 clears only
                            // the first and third lights.
                            if ((ledsValue & 1) > 0 || oldMode != 1)
                            {
                                Array.Clear(_registerDataWrite, 22, 3);
                                _registerDataWrite[34] = (byte)(_registerDataWrite[34] & 0xEE);
                            }

                            if ((ledsValue & 2) > 0 || oldMode != 1)
                            {
                                Array.Clear(_registerDataWrite, 25, 3);
                                _registerDataWrite[34] = (byte)(_registerDataWrite[34] & 0xDD);
                            }

                            if ((ledsValue & 4) > 0 || oldMode != 1)
                            {
                                Array.Clear(_registerDataWrite, 28, 3);
                                _registerDataWrite[34] = (byte)(_registerDataWrite[34] & 0xBB);
                            }

                            if ((ledsValue & 8) > 0 || oldMode != 1)
                            {
                                Array.Clear(_registerDataWrite, 31, 3);
                                _registerDataWrite[34] = (byte)(_registerDataWrite[34] & 0x77);
                            }
                        }
                    }
                },
                ["setRGBBright"] = param =>
                {
                    if (!RegisterDataInited || _inEmotion) return;

                    var paramList = ParseParam2Int(param, 1);
                    // Stored in register 20 as 0 to 100.
                    var brightValue = Math.Clamp(paramList[0], 0, 100);
                    _registerDataWrite[20] = (byte)brightValue;
                },
                ["changeRGBBright"] = param =>
                {
                    if (!RegisterDataInited || _inEmotion) return;

                    var paramList = ParseParam2Int(param, 1);
                    // Adds as int before clamping, so the byte never wraps: 90 + 30 gives 100 and
                    // 10 - 20 gives 0.
                    var brightValue = Math.Clamp(_registerDataWrite[20] + paramList[0], 0, 100);
                    _registerDataWrite[20] = (byte)brightValue;
                },
                ["setLightMode"] = param =>
                {
                    if (!RegisterDataInited || _inEmotion) return;

                    var paramList = ParseParam2Int(param, 2);
                    // Target 1 writes register 21, target 2 writes register 35 and target 3 writes
                    // both; any other target changes nothing.
                    switch (paramList[0])
                    {
                        case 1 or 3:
                            _registerDataWrite[21] = (byte)paramList[1];
                            break;
                    }

                    switch (paramList[0])
                    {
                        case 2 or 3:
                            _registerDataWrite[35] = (byte)paramList[1];
                            break;
                    }
                },
                // 已废弃
                ["setEmotion"] = param =>
                {
                },
                ["setEmotionAndWait"] = param =>
                {
                    // param[0] is the emotion number as a string, param[1] the completion
                    // callback, param[2] the start callback and the optional param[3] a stop
                    // check. If parsing fails, the start and completion callbacks run at once with
                    // empty text.
                    if (Int32.TryParse(param[0] as string, out var emotion))
                    {
                        SetEmotionAndWait(emotion, param[1] as Action<string>, param[2] as Action<string>,
                            param.Length > 3 ? param[3] as Func<bool> : null);
                    }
                    else
                    {
                        (param[2] as Action<string>)?.Invoke("");
                        (param[1] as Action<string>)?.Invoke("");
                    }
                },
            };
        }

        /// <summary>
        /// Returns exactly length ints. Missing entries, nulls and unrecognised types give 0;
        /// numbers and bools go through Convert.ToInt32, and strings through Int32.TryParse. For
        /// example, ["3", "x"] with length 3 gives [3, 0, 0], and 2.5 rounds to 2.
        /// </summary>
        private int[] ParseParam2Int(object[] paramList, int length)
        {
            var resultList = new int[length];
            try
            {
                    if (paramList is {Length: > 0})
                    {
                        for (var i = 0; i < paramList.Length && i < length; i++)
                        {
                            if (paramList[i] == null)
                            {
                                resultList[i] = 0;
                            }

                            switch (paramList[i])
                            {
                                case int or float or double or bool:
                                    resultList[i] = Convert.ToInt32(paramList[i]);
                                    break;
                                case string:
                                    if (Int32.TryParse((string) paramList[i], out var intValue))
                                    {
                                        resultList[i] = intValue;
                                    }
                                    else
                                    {
                                        resultList[i] = 0;
                                    }

                                    break;
                            }
                        }
                    }
            }
            finally
            {
            }

            return resultList;
        }

        /// <summary>
        /// Clears the published status first, so a short input leaves it empty until a full block
        /// arrives.
        /// </summary>
        public override void SetCurrentInputs(byte[] inputs)
        {
            lock (RealtimeStatus)
            {
                RealtimeStatus.Clear();
            }

            // Needs at least 48 bytes; any bytes beyond the first 48 are ignored.
            if (inputs == null || inputs.Length < 48)
            {
                Debug.LogWarningFormat("dogboard--- inputs len {0} is not enough", inputs?.Length ?? -1);
                return;
            }

            lock (_registerDataRaw)
            {
                // Input byte i lands at register address i + 4.
                Array.Copy(inputs, 0, _registerDataRaw, 4, 48);
            }

            // Only the first valid input seeds the outgoing image and unlocks the gated actions;
            // later inputs update only the raw image.
            if (!RegisterDataInited)
            {
                Array.Copy(inputs, 0, _registerDataWrite, 4, 48);
                RegisterDataInited = true;
            }

            lock (RealtimeStatus)
            {
                foreach (var kv in _registerAddrMap)
                {
                    // Reads with the mapped width starting at input index key - 4; for example,
                    // address 7 reads inputs 3 and 4.
                    var valueInt = LittleEndianBytes2Int(inputs, kv.Key - 4, kv.Value);
                    if (kv.Key == BoardInfo.ElectricityId)
                    {
                        // With thresholds 35 and 37, a reading of 34 publishes "3", 36 publishes
                        // "2", and 37 or more publishes "1". Without a two-entry threshold array
                        // the level is "0".
                        if (BoardInfo.ElectricityThreshold != null && BoardInfo.ElectricityThreshold.Length == 2)
                        {
                            if (valueInt < BoardInfo.ElectricityThreshold[0])
                            {
                                RealtimeStatus[BoardInfo.ElectricityKey] = "3";
                            }
                            else if (valueInt < BoardInfo.ElectricityThreshold[1])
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

                    // Status keys are two-digit lowercase hex, so address 22 becomes "0x16".
                    RealtimeStatus[$"0x{kv.Key:x2}"] = valueInt.ToString();
                }
            }

            UpdateInput2Web();
        }

        public override byte[] GetBinRealtimeData()
        {
            // Each queued address gets its bit 7 recombined once per call, before the bytes are
            // returned.
            lock (_registerDataWrite)
            {
                //检查并处理需要取反的寄存器（符号位在最高位0x80）
                foreach (var i in _negateHighestBitList)
                {
                    _registerDataWrite[i] = (byte)((_registerDataWrite[i] & 0x7F) + NegateHighestBit(_registerDataWrite[i]));
                }
            }

            _negateHighestBitList.Clear();
            // Returns registers 17 to 51 (35 bytes), matching GetBinRealtimeOffset, or null until
            // the first input has arrived.
            return RegisterDataInited ? _registerDataWrite.Skip(17).ToArray() : null;
        }

        public override byte GetBinRealtimeOffset()
        {
            return 17;
        }

        /// <summary>
        /// lightFilter bits 1, 2, 4 and 8 pick the color slots at 22, 25, 28 and 31. Modes 3 and 7
        /// set that light's low-nibble flag in register 34, other modes except 1 set its
        /// high-nibble flag, and mode 1 clears both of its flags.
        /// </summary>
        private void SetRGB(byte lightFilter, byte[] colorByte, byte mode)
        {
            var oldMode = _registerDataWrite[21];
            // Clears the 13 bytes from 22 to 34 (every slot plus register 34) when register 21 was
            // not 1 or the mode is 2 or 3. Otherwise, lights that are not chosen keep their color
            // and flags.
            if (oldMode != 0x01 || mode == 2 || mode == 3)
            {
                Array.Copy(EmptyBytes, 0, _registerDataWrite, 22, 13);
            }

            _registerDataWrite[21] = 0x01;
            if ((lightFilter & 1) > 0)
            {
                Array.Copy(colorByte, 0, _registerDataWrite, 22, 3);
                if (mode != 1)
                {
                    ref var rgbFlag = ref _registerDataWrite[34];
                    // For example, lightFilter 6 with mode 2 sets 0x20 and 0x40, while mode 3 sets
                    // 0x02 and 0x04.
                    rgbFlag |= (byte)(mode == 3 || mode == 7 ? 0x01 : 0x10);
                }
                else
                {
                    _registerDataWrite[34] = (byte)(_registerDataWrite[34] & 0xEE);
                }
            }

            if ((lightFilter & 2) > 0)
            {
                Array.Copy(colorByte, 0, _registerDataWrite, 25, 3);
                if (mode != 1)
                {
                    ref var rgbFlag = ref _registerDataWrite[34];
                    rgbFlag |= (byte)(mode == 3 || mode == 7 ? 0x02 : 0x20);
                }
                else
                {
                    _registerDataWrite[34] = (byte)(_registerDataWrite[34] & 0xDD);
                }
            }

            if ((lightFilter & 4) > 0)
            {
                Array.Copy(colorByte, 0, _registerDataWrite, 28, 3);
                if (mode != 1)
                {
                    ref var rgbFlag = ref _registerDataWrite[34];
                    rgbFlag |= (byte)(mode == 3 || mode == 7 ? 0x04 : 0x40);
                }
                else
                {
                    _registerDataWrite[34] = (byte)(_registerDataWrite[34] & 0xBB);
                }
            }

            if ((lightFilter & 8) > 0)
            {
                Array.Copy(colorByte, 0, _registerDataWrite, 31, 3);
                if (mode != 1)
                {
                    ref var rgbFlag = ref _registerDataWrite[34];
                    rgbFlag |= (byte)(mode == 3 || mode == 7 ? 0x08 : 0x80);
                }
                else
                {
                    _registerDataWrite[34] = (byte)(_registerDataWrite[34] & 0x77);
                }
            }
        }

        /// <summary>
        /// steps is a timeout in seconds of real time, clamped to 0 to 100. A value of 0 stops both
        /// motors and calls back at once.
        /// </summary>
        private async void WaitMotorSteps(int steps, Action<string> callback)
        {
            if (_inEmotion)
            {
                callback?.Invoke("");
                return;
            }

            var tempCmdIndex = _motorCmdIndex;
            var waitStart = Time.realtimeSinceStartup;
            steps = Math.Clamp(steps, 0, 100);
            if (steps == 0)
            {
                _registerDataWrite[0x24] = 0x00;
                _registerDataWrite[0x25] = 0x00;
                callback?.Invoke("");
                return;
            }

            // Clears the mask so only commands issued during the wait count. The wait ends when
            // the index has changed and both motors were commanded again, or when the timeout
            // passes.
            _motorCmdFilter = 0;
            await FSTask.When(() => (_motorCmdIndex != tempCmdIndex && _motorCmdFilter == 3) ||
                                      Time.realtimeSinceStartup - waitStart > steps);

            // If no new command arrived, both motors stop. If the timeout passed with only one
            // motor commanded again, the other one is stopped; a mask of 3 leaves both as set.
            if (_motorCmdIndex == tempCmdIndex)
            {
                _registerDataWrite[0x24] = 0x00;
                _registerDataWrite[0x25] = 0x00;
            }
            else
            {
                if (_motorCmdFilter == 1)
                {
                    _registerDataWrite[0x25] = 0x00;
                }
                else if (_motorCmdFilter == 2)
                {
                    _registerDataWrite[0x24] = 0x00;
                }
            }

            callback?.Invoke("");
        }

        /// <summary>
        /// Calls startCallback with empty text first, then waits until no other emotion is playing
        /// or the stop check is true. Only after that does it call startCallback again with the
        /// emotion's label.
        /// </summary>
        private async void SetEmotionAndWait(int emotion, Action<string> callback, Action<string> startCallback,
            Func<bool> isStopped)
        {
            startCallback?.Invoke("");
            await FSTask.When(() => !_inEmotion || (isStopped?.Invoke() ?? false));
            if (isStopped?.Invoke() ?? false)
            {
                startCallback?.Invoke("");
                callback?.Invoke("");
                return;
            }

            // Blocks the gated actions and WaitMotorSteps until the restore below. An emotion
            // number outside 1 to 4 plays nothing but still runs the restore.
            _inEmotion = true;
            switch (emotion)
            {
                case 1:
                    startCallback?.Invoke("happy");
                    await EmotionHappy();
                    break;
                case 2:
                    startCallback?.Invoke("sad");
                    await EmotionSed();
                    break;
                case 3:
                    startCallback?.Invoke("success");
                    await EmotionSuccess();
                    break;
                case 4:
                    startCallback?.Invoke("fail");
                    await EmotionFail();
                    break;
            }

            // Restore step: stops the motors, sets registers 0x15 and 0x23 to 1, and clears 0x16
            // to 0x22.
            _registerDataWrite[0x24] = 0;
            _registerDataWrite[0x25] = 0;
            _registerDataWrite[0x15] = 0x01;
            _registerDataWrite[0x23] = 0x01;
            _registerDataWrite[0x16] = 0x00;
            _registerDataWrite[0x17] = 0x00;
            _registerDataWrite[0x18] = 0x00;
            Array.Copy(EmptyBytes, 0, _registerDataWrite, 0x16, 13);
            _registerDataWrite[0x22] = 0x00;

            _inEmotion = false;
            callback?.Invoke("");
        }

        /// <summary>
        /// Writes 0x26 to 0x2A and both light-mode registers, and increments the index so pending
        /// waits end. It then runs both motors at 50 for 500 ms and at 178 for 600 ms.
        /// </summary>
        private async FSTask<bool> EmotionHappy()
        {
            _registerDataWrite[0x26] = 0x00;
            _registerDataWrite[0x27] = 0x2E;
            _registerDataWrite[0x28] = 0x02;
            _registerDataWrite[0x29] = 0x05;
            _registerDataWrite[0x2A] = 0x00;
            _registerDataWrite[0x15] = 0x04;
            _registerDataWrite[0x23] = 0x04;

            _motorCmdIndex++;
            _motorCmdFilter = 3;
            _registerDataWrite[0x24] = 50;
            _registerDataWrite[0x25] = 50;
            await FSTask.Delay(500);
            _registerDataWrite[0x24] = 50 + 128;
            _registerDataWrite[0x25] = 50 + 128;
            await FSTask.Delay(600);
            return true;
        }

        /// <summary>
        /// Same setup as EmotionHappy with other values; alternates the two motor registers between
        /// 228 and 50 for 250, 500 and 250 ms, one second in total.
        /// </summary>
        private async FSTask<bool> EmotionSed()
        {
            _registerDataWrite[0x26] = 0x00;
            _registerDataWrite[0x27] = 0xd1;
            _registerDataWrite[0x28] = 0x01;
            _registerDataWrite[0x29] = 0x05;
            _registerDataWrite[0x2A] = 0x00;
            _registerDataWrite[0x15] = 0x09;
            _registerDataWrite[0x23] = 0x09;

            _motorCmdIndex++;
            _motorCmdFilter = 3;
            _registerDataWrite[0x24] = 50 + 128 + 50;
            _registerDataWrite[0x25] = 50;
            await FSTask.Delay(250);
            _registerDataWrite[0x24] = 50;
            _registerDataWrite[0x25] = 50 + 128 + 50;

            await FSTask.Delay(500);
            _registerDataWrite[0x24] = 50 + 128 + 50;
            _registerDataWrite[0x25] = 50;
            await FSTask.Delay(250);

            return true;
        }

        /// <summary>
        /// Fills all four color slots with one three-byte value, keeps the motors stopped and holds
        /// for one second.
        /// </summary>
        private async FSTask<bool> EmotionSuccess()
        {
            _registerDataWrite[0x26] = 0x00;
            _registerDataWrite[0x27] = 136;
            _registerDataWrite[0x28] = 0xFF - 117;
            _registerDataWrite[0x29] = 0x00;
            _registerDataWrite[0x2A] = 0x00;
            _registerDataWrite[0x15] = 0x01;
            _registerDataWrite[0x23] = 0x01;
            var color = new byte[] { 0xFF, 0x00, 0x00 };
            Array.Copy(color, 0, _registerDataWrite, 0x16, 3);
            Array.Copy(color, 0, _registerDataWrite, 0x19, 3);
            Array.Copy(color, 0, _registerDataWrite, 0x1C, 3);
            Array.Copy(color, 0, _registerDataWrite, 0x1F, 3);
            _motorCmdIndex++;
            _motorCmdFilter = 3;
            _registerDataWrite[0x24] = 0;
            _registerDataWrite[0x25] = 0;
            await FSTask.Delay(1000);
            return true;
        }

        /// <summary>
        /// Same structure as EmotionSuccess with different register bytes and color.
        /// </summary>
        private async FSTask<bool> EmotionFail()
        {
            _registerDataWrite[0x26] = 0x00;
            _registerDataWrite[0x27] = 81;
            _registerDataWrite[0x28] = 17;
            _registerDataWrite[0x29] = 21;
            _registerDataWrite[0x2A] = 1;
            _registerDataWrite[0x15] = 0x01;
            _registerDataWrite[0x23] = 0x01;
            var color = new byte[] { 0x00, 0xFF, 0x00 };
            Array.Copy(color, 0, _registerDataWrite, 0x16, 3);
            Array.Copy(color, 0, _registerDataWrite, 0x19, 3);
            Array.Copy(color, 0, _registerDataWrite, 0x1C, 3);
            Array.Copy(color, 0, _registerDataWrite, 0x1F, 3);
            _motorCmdIndex++;
            _motorCmdFilter = 3;
            _registerDataWrite[0x24] = 0;
            _registerDataWrite[0x25] = 0;
            await FSTask.Delay(1000);
            return true;
        }

        /// <summary>
        /// Rejects writes that run past the 52-byte image; for example, offset 50 with 3 bytes
        /// reaches 53 and is dropped with a warning. Not gated by RegisterDataInited or _inEmotion.
        /// </summary>
        public override void WriteRegister(byte offset, byte[] data)
        {
            if (offset + data.Length > _registerDataWrite.Length)
            {
                Debug.LogWarningFormat("dogboard--- offset {0} + data {1} is over all {2}", offset, data.Length,
                    _registerDataWrite.Length);
                return;
            }

            Array.Copy(data, 0, _registerDataWrite, offset, data.Length);
        }

        /// <summary>
        /// Returns lights, motors and the action-driven registers to a neutral state. Incrementing
        /// the index ends any pending WaitMotorSteps.
        /// </summary>
        public override void ResetBinRealtime()
        {
            _registerDataWrite[0x26] = 0;
            _registerDataWrite[0x27] = 0;
            _registerDataWrite[0x28] = 0;
            _registerDataWrite[0x29] = 0;
            _registerDataWrite[0x2A] = 0;
            _registerDataWrite[0x15] = 0x01;
            Array.Copy(EmptyBytes, 0, _registerDataWrite, 0x16, 13);
            _registerDataWrite[0x23] = 0x01;
            _motorCmdIndex++;
            _motorCmdFilter = 3;
            _registerDataWrite[36] = 0;
            _registerDataWrite[37] = 0;
            // Registers 48 to 51 keep only bit 7 and are queued exactly like setMotorCommand
            // writes.
            _registerDataWrite[48] = (byte)(_registerDataWrite[48] & 0x80);
            _negateHighestBitList.Add(48);
            _registerDataWrite[49] = (byte)(_registerDataWrite[49] & 0x80);
            _negateHighestBitList.Add(49);
            _registerDataWrite[50] = (byte)(_registerDataWrite[50] & 0x80);
            _negateHighestBitList.Add(50);
            _registerDataWrite[51] = (byte)(_registerDataWrite[51] & 0x80);
            _negateHighestBitList.Add(51);
            // Zeroes 0x12 and 0x13, the two IR threshold bytes written by setIrThreshold.
            Array.Copy(EmptyBytes, 0, _registerDataWrite, 0x12, 2);
        }
    }
}
