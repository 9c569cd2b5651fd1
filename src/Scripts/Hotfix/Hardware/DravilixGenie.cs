/*
 * Turns the board's text status report into keyed realtime values and defines the yes/no checks
 * that block programs evaluate against them. SetCurrentInputs splits the report into peripheral
 * parts, numbers repeated parts of the same type, and stores each field under a key built from
 * type, instance and field position. The lambdas registered by the constructor read those keys
 * back. The static constructor fills the shared board description and the song-title table used
 * for key 0208. Each instance constructor then replaces the shared check list, so the checks read
 * from the most recently built instance.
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
    public class DravilixGenie : ControlBoardBase
    {
        /// <summary>
        /// Shared by every instance. It is filled once by the static constructor, while each
        /// instance constructor swaps in its own RealtimeFuncList.
        /// </summary>
        public static ControlBoardInfo BOARD_INFO;

        /// <summary>
        /// Counts how many parts of the current report had each type prefix. It is cleared and
        /// rebuilt on every SetCurrentInputs call, so numbering restarts at 1 for each report.
        /// </summary>
        private Dictionary<string, int> _peripheralIndex = new Dictionary<string, int>();

        public override ControlBoardInfo BoardInfo => BOARD_INFO;

        /// <summary>
        /// Maps the song number in the 02 part to a display title; unknown numbers show a fixed
        /// placeholder instead.
        /// </summary>
        private static Dictionary<string, string> _musicName;

        public DravilixGenie(IHardwareConnect replHandler)
        {
            Connect = replHandler;
            if (Connect != null)
            {
                Connect.ProtocolVersion = 1;
            }

            BOARD_INFO.RealtimeFuncList = new Dictionary<string, Func<string, bool>>()
            { 
                { "isButtonPressed", (param) => {
                    // Keys 0202 and 0203 are fields 2 and 3 of the unnumbered 02 part. Parameter 1
                    // or 2 tests one button, 3 tests either and 0 tests neither; any other
                    // parameter gives false.
                    var b1 = GetInputRaw("0202", "0");
                    var b2 = GetInputRaw("0203", "0");
                    switch (param) {
                        case "1":
                            return b1 == "1";
                        case "2":
                            return b2 == "1";
                        case "3":
                            return b1 == "1" || b2 == "1";
                        case "0":
                            return b1 == "0" && b2 == "0";
                    }
                    return false; } 
                },
                { "isLoud", (param) =>  {
                    // Field 4 of the 02 part. A non-numeric value counts as neither loud nor
                    // quiet. Example: a reading of 7 gives true with param 1 and false with param
                    // 0.
                    var success = int.TryParse(GetInputRaw("0204", "0"), out var decibel);
                    if (!success) return false;
                    return param == "1" ? decibel > 5 : decibel <= 5;
                } },  
                { "isIrButtonPressed", (param) =>  
                    { 
                        // An exact match with the raw field is checked first, so both
                        // single-letter codes and the names below are accepted; N marks no key.
                        var irControl = GetInputRaw("0201","N");
                        if(irControl == param)
                            return true;
                        switch(param){
                            case "up":
                                return irControl == "u";
                            case "down":
                                return irControl == "d";
                            case "left":
                                return irControl == "l";
                            case "right":
                                return irControl == "r";
                            case "ok":
                                return irControl == "o";
                            case "any":
                                return irControl != "N";
                            case "none":
                                return irControl == "N";
                        }
                        return false;
                    } 
                },
                { "hasRecognizedWord", (param) =>  {
                    // Key 20101 is field 1 of the first part with prefix 20.
                    var str = GetInputRaw("20101","");
                    if(str == param)
                        return true;
                        return false;
                    }
                },
                { "isDetectedColor", (param) => {
                    // The parameter is instance_value. For example, 1_red reads 1d104, which is
                    // field 4 of the first 1d part, and compares it with red. Without exactly one
                    // underscore the check is false.
                    var part = param.Split('_');
                    if (part.Length == 2) {
                        var code = GetInputRaw("1d" + part[0] + "04", "");
                        return code == part[1];
                    }
                    return false;
                    } },

            };
        }

        public override void SetCurrentInputs(string inputs)
        {
            // Both tables are reset under the same lock, so readers never see values from an
            // earlier report. An empty or error report therefore leaves them empty and skips the
            // web update.
            lock (RealtimeStatus)
            {
                _peripheralIndex.Clear();
                RealtimeStatus.Clear();
            }

            if (string.IsNullOrWhiteSpace(inputs) || inputs.Contains("error"))
            {
                return;
            }

            // Outer whitespace and then single quotes are stripped before splitting. A quoted
            // report like '02_a_b__1d_1_2_3' therefore splits into two parts.
            inputs = inputs.Trim().Trim('\'');
            var inputPeripheral = inputs.Split("__");
            lock (RealtimeStatus)
            {
                foreach (var part in inputPeripheral)
                {
                    var periKeys = part.Split('_');
                    var prefix = periKeys[0];
                    if (_peripheralIndex.ContainsKey(prefix))
                    {
                        _peripheralIndex[prefix] += 1;
                    }
                    else
                    {
                        _peripheralIndex.Add(prefix, 1);
                    }
                    // Only the 02 part stays unnumbered. Every other prefix gets its running
                    // count, so the second 1d part becomes 1d2 and the tenth becomes 1d10.
                    if (prefix != "02")
                    {
                        prefix += _peripheralIndex[prefix].ToString("D1");
                    }

                    for (var i = 1; i < periKeys.Length; i++)
                    {
                        // Fields are keyed by position from 01. For example, part 1d_10_20_30 as
                        // the first 1d part yields 1d101=10, 1d102=20 and 1d103=30.
                        RealtimeStatus[string.Format("{0}{1:D2}", prefix, i)] = periKeys[i];
                    }

                    // With eight entries, the seventh field (key 0207) holds a song number, and
                    // its title goes into the extra key 0208.
                    if (prefix == "02" && periKeys.Length == 8)
                    {
                        if (_musicName.ContainsKey(periKeys[7]))
                        {
                            RealtimeStatus["0208"] = _musicName[periKeys[7]];
                        }
                        else
                        {
                            RealtimeStatus["0208"] = "无";
                        }
                    }
                    else if (prefix.Contains("1d") && periKeys.Length >= 4)
                    {
                        // These aliases assume the colour peripheral sent at least three fields.
                        // With fewer, no aliases are written.
                        RealtimeStatus[prefix + "R"] = RealtimeStatus[prefix + "01"];
                        RealtimeStatus[prefix + "G"] = RealtimeStatus[prefix + "02"];
                        RealtimeStatus[prefix + "B"] = RealtimeStatus[prefix + "03"];
                    }
                }
            }

            UpdateInput2Web();
        }

        public static IControlBoard Build(IHardwareConnect replHandler)
        {
            return new DravilixGenie(replHandler);
        }

        static DravilixGenie()
        {
            // ElectricityKey 0205 is field 5 of the 02 part. The RealtimeFuncList set here is
            // empty and is replaced when an instance is built.
            BOARD_INFO = new ControlBoardInfo
            {
                BoardName = "controlBoardGenie",
                ShowName = "核桃精灵",
                IconName = "DravilixGenie",
                Pid = 264,
                BLEName = "DRAVILIX_REPL_GENIE",
                TestOkName = "GENIE",
                SerialPortName = "DRAVILIX_GENIE",
                ScratchPrePython = "import gc\ngc.collect()\nimport variable\nimport time\nimport math\nimport basic\nfrom basic import DataStruct\nfrom basic import wait_time\nimport ubinascii\ngc.collect()\nimport controlBoardGenie\ngc.collect()\n\n\ndef control_board_loop():\n    while True:\n        controlBoardGenie.Update()\n        yield True\n\n\n",
                ScratchStartPython = "def start():\n    controlBoardGenie.init()\n    main_loop = control_board_loop()\n",
                Builder = handler => new DravilixGenie(handler),
                RealtimeMode = 2,
                ProtocolVersion = 1,
                RealtimeFuncList = new Dictionary<string, Func<string, bool>>(),
                ElectricityCommand = @"controlBoardGenie.get_power_light()",
                ElectricityKey = "0205",
                TopologyCommand = @"controlBoardGenie.get_topology()",
            };
            _musicName = new Dictionary<string, string>
            {
                {"1", "生日快乐"},
                {"2", "小星星"},
                {"3", "欢乐颂"},
                {"4", "天空之城"},
                {"5", "听妈妈的话"}
            };
        }

    }
}
