/*
 * Holds the settings and parsers for compiling, running and debugging C++ through either a local
 * service on the loopback address or a cloud WebSocket gateway. The settings cover the local MinGW
 * folder paths, unit whitelists chosen by WebAPI.IsTesting, message and task type strings, gdb
 * command strings and error-code tables. The parsing half turns one JSON debugger reply into a
 * DebuggerData. ParseGdbData reads breakpoints, per-function variables and watch expressions, and
 * calls ParseValue, with SplitTopLevelElements and LooksLikeStructMember, to turn brace-delimited
 * values into nested lists. ParseFloatValue then rounds floating values, and FlattenArrayOrdered
 * later turns a parsed nested list into indexed name/value pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using FairyGUI;
using Hetu.IDE;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public partial class CppCloudCompilationDef
    {
        //是否启用本地调试接口，方便本地调试接口更改
        public static bool useLocalWs { get; set; } = false;
        public static readonly string localCCUrlWin = "https://cdn.example/u3d/test/cpp/mingw/winlibs-x86_64-posix-seh-gcc-15.2.0-mingw-w64ucrt-13.0.0-r3.zip";
        //windows
        public static readonly string localCCPathWin = Path.Combine(LocalCCManager.basePath, "LocalCC", "mingw");

        /// <summary>
        /// Built from localCCPathWin, so it must stay declared after it: static initializers within
        /// one file run in text order, and moving this line above would pass null to Path.Combine,
        /// which throws.
        /// </summary>
        public static readonly string localCCBinWin = Path.Combine(localCCPathWin, "mingw64", "bin");

        /// <summary>
        /// Also depends on localCCPathWin being initialized first; the tag file sits directly in
        /// the mingw folder, beside the mingw64 subfolder used for the bin path.
        /// </summary>
        public static readonly string localCCTagFileWin = Path.Combine(localCCPathWin, "____LocalCCTag____.txt");

        public static readonly string localCClegalFileListUrl = "https://cdn.example/u3d/test/cpp/mingw/mingw_file_list_042302.txt";
        private static readonly Dictionary<int, bool> localCCUnitWhiteDicTesting = new Dictionary<int, bool>()
        {
            //本地重构测试白名单
            {141979, true },//调试才支持的
            {142025, true },//调试才支持的
        };
        private static readonly Dictionary<int, bool> localCCUnitWhiteDicOnline = new Dictionary<int, bool>()
        {
            //本地重构测试白名单
            {155681, true },//接龙才支持的
        };
        /// <summary>
        /// Chooses one of the two fixed dictionaries by WebAPI.IsTesting on every read, so testing
        /// builds see the testing IDs and all others see the online IDs; the shared static instance
        /// itself is returned.
        /// </summary>
        public static Dictionary<int, bool> localCCUnitWhiteDic
        {
            get
            {
                return WebAPI.IsTesting ? localCCUnitWhiteDicTesting : localCCUnitWhiteDicOnline;
            }
        }
        //编译结果类型
        public enum ComplieResultType
        {
            Success = 0,
            /// <summary>
            /// Failed uses 7, the same code that ErrorCodeDescriptions and LocalCCValidErrorDic
            /// treat as a compile error.
            /// </summary>
            Failed = 7,
        }
        
        /// <summary>
        /// Evaluated on every access, so it uses whatever port LocalCCManager.Instance reports at
        /// that moment; the loopback address means the service must run on this machine.
        /// </summary>
        public static string wsCppLocalUrl => $"ws://127.0.0.1:{LocalCCManager.Instance.ServicePort}/ws";
        /// <summary>
        /// Picks the testing or production gateway address by WebAPI.IsTesting each time it is
        /// read.
        /// </summary>
        public static string wsCppCloudUrl => WebAPI.IsTesting ? "wss://gateway.testing.example/hyper-gateway/ws" : "wss://gateway.example/hyper-gateway/ws";

        #region 云端编译

        //---------------------文件服务返回相关------------------
        public const string CMD_GET_VARIABLE = "[[**CMD_GET_VARIABLE**]]";
        public const string CMD_SET_VARIABLE = "[[**CMD_SET_VARIABLE**]]";
        public const string CMD_WAIT_VARIABLE_EQUALS = "[[**CMD_WAIT_VARIABLE_EQUALS**]]";
        public const string CMD_RUN_SCRATCH = "[[**CMD_RUN_SCRATCH**]]";
        public const string CMD_NORMAL_INPUT = "[[**CMD_NORMAL_INPUT**]]";
        public const string CMD_OJ_RESULT = "[[**CMD_OJ_RESULT**]]";
        public const string CMD_SHOW_CONSOLE = "[[**CMD_SHOW_CONSOLE**]]";
        public const string CMD_DEBUG_LOG = "[[**CMD_DEBUG_LOG**]]";
        public const string CMD_TASK_SUCCESS = "[[**CMD_TASK_SUCCESS**]]";
        public const string CMD_TASK_FAILED = "[[**CMD_TASK_FAILED**]]";
        public const string CMD_GET_GDB_VARIABLE = "[[**CMD_GET_GDB_VARIABLE**]]";
        
        /// <summary>
        /// Matches one marker wrapped in [[** and **]]: the part after CMD_ needs at least one
        /// character and may not contain ']', whitespace or '*'.
        /// </summary>
        public const string CMD_REGEX_PATTERN = @"\[\[\*\*CMD_[^\]\s\*]+?\*\*\]\]"; // 例如: [[**CMD_GET_VARIABLE**]]
        public const string CMD_PARAM_SPLIT_DELIMITER = "|::|";
        /// <summary>
        /// Every CMD_ marker above starts with this text, and CMD_REGEX_PATTERN requires it
        /// literally, so a string without it cannot contain a marker.
        /// </summary>
        public const string CMD_CMD_PREFIX_PATTERN = "[[**CMD_";
        
        //消息类型
        public const string MSG_TYPE_AUTH = "auth";
        public const string MSG_TYPE_HEART_BEAT = "heartbeat";//心跳
        public const string MSG_TYPE_RECOVER = "recover";//断线重连数据恢复
        public const string MSG_TYPE_MESSAGE = "message";//发送数据/接收数据
        public const string MSG_TYPE_ACK = "ack";//应答
        public const string MSG_TYPE_NOTIFY = "notify";//代码编译、开始执行消息通知
        public const string MSG_TYPE_ERROR = "error";//编译运行报错
        public const string MSG_TYPE_DISCONNECT = "disconnect";
        
        //任务类型
        //请求
        public const string TASK_TYPE_CODE_RUN = "code_run";
        public const string TASK_TYPE_CODE_STOP = "code_stop";
        public const string TASK_TYPE_CODE_RUNNING_INPUT = "code_running_input";
        public const string TASK_TYPE_CODE_COMPILE = "code_compile";
        
        //响应状态
        public const string TASK_TYPE_CODE_RUNNING_STATUS = "code_status_running";
        public const string TASK_TYPE_CODE_RUNNING_OUTPUT = "code_running_output";
        public const string TASK_TYPE_CODE_STATUS_STOP = "code_status_stop";
        public const string TASK_TYPE_CODE_COMPILE_STATUS = "code_status_compile";
        public const string TASK_TYPE_GBD_VAR_GET = "code_running_gdb_var_get";//本地获取gbd变量内容
        public const string TASK_TYPE_GBD_VAR_OUTPUT = "code_running_gdb_var_output";//变量返回
        public const string TASK_TYPE_GBD_OUTPUT = "code_running_gdb_output";//调试模式下gdb命令的反馈
        public static readonly string gbdGetFuncVarParttern = "getFuncVar";
        
        public const string GDB_CMD_CONTINUE = "(gdb)continue";
        public const string GDB_CMD_RUN = "(gdb)run";
        public const string GDB_CMD_GET_ALL_VARS = "get_global_function_var main.cpp    __current__,main     __all_vars__";
        public const string GDB_CMD_STEP = "(gdb)step";
        public const string GDB_CMD_NEXT = "(gdb)next";
        public const string GDB_CMD_ADD_BREAK = "(gdb)break";
        public const string GDB_CMD_DEL_BREAK = "(gdb)delete";
        public const string GDB_CMD_DISABLE_BREAK = "(gdb)disable";
        public const string GDB_CMD_ENABLE_BREAK = "(gdb)enable";

        public static readonly Dictionary<int, bool> LocalCCValidErrorDic = new Dictionary<int, bool>()
        {
            { 7, true},//编译错误
        };
        
        //本地编译运行出错，需要禁止调试的code列表
        public static readonly Dictionary<int, bool> LocalCCForbidWhenRunErrorDic = new Dictionary<int, bool>()
        {
            { 499, true},//参数错误
            { 500, true},//服务器系统错误
        };

        public static readonly string ccDebugFakeSb3Url = "https://fake-sb3";//假装远端sb3数据url
        
        //本地code集合
        public static readonly Dictionary<int, string> ErrorCodeDescriptions = new Dictionary<int, string>
        {
            { 0, "成功" },
            { 1, "代码运行格式错误" },
            { 2, "单次运行超时（＞6 mins)，请检查后重试！" },
            { 3, "代码运行超内存" },
            { 5, "程序异常终止" },
            { 6, "代码输出内容超限" },
            { 7, "编译错误" },
            { 8, "代码运行系统错误" },
            { 499, "参数错误" },
            { 500, "服务器系统错误" },
            { 5000, "内部错误" },
            { 5001, "请求参数无效" },
            { 5002, "未授权" },
            { 5003, "强制关闭连接" },
            { 5004, "重复连接" },
            { 5005, "解析数据失败" },
            { 5006, "认证失败" },
            { 5007, "连接已失效" }
        };
        

        /// <summary>
        /// These values lie outside every key of ErrorCodeDescriptions, so a code in this range can
        /// be told apart from a server code by value alone.
        /// </summary>
        public enum CustomCCErrorCodeEnum
        {
            OOT = 1001, //请求超时
            CacheOver = 1002,//运行缓冲用尽(debug模式过多导致?)
            NetErr = 1003,//本地客户端连接失败
            RemoteDisconnect = 1004,//服务端主动断开
            AuthFail = 1005, //连接认证失败
            Undefined = 9999,
        }

        /// <summary>
        /// Describes only OOT (1001) and NetErr (1003); the other CustomCCErrorCodeEnum values have
        /// no entry, so a lookup for them finds nothing.
        /// </summary>
        public static readonly Dictionary<int, string> LocalCCErrorCodeDescriptions = new Dictionary<int, string>()
        {
            { 1001, "本地运行30s等待超时" },
            { 1003, "本地ws连接异常"},
        };
        
        /// <summary>
        /// Static but neither readonly nor const, so any code can reassign this default notice at
        /// run time.
        /// </summary>
        public static string CC_DEFAULT_ERROR_NOTICE = "程序错误，请修改后，再试一次吧~";
        
        /// <summary>
        /// 调试模式前置代码（原cpp代码）：
        /// #include "dravilix.h"
        /// namespace dravilix 
        /// {
        ///     template<typename T> void _cin(std::string type, T& val)
        ///     {    
        ///         dravilix::stdCin(val);
        ///     }
        /// 
        ///     template<typename T> void _cout(const std::string type, const std::string value, const T& val)
        ///     {
        ///         dravilix::stdCout(val);
        ///     }
        /// }
        /// #define cin dravilix::dravilixCin
        /// </summary>
        public const string DEBUG_MODE_PREV_CODE = "#include \"dravilix.h\"\r\nnamespace dravilix \r\n{\r\n    template<typename T> void _cin(std::string type, T& val)\r\n    {    \r\n        dravilix::stdCin(val);\r\n    }\r\n\r\n    template<typename T> void _cout(const std::string type, const std::string value, const T& val)\r\n    {\r\n        dravilix::stdCout(val);\r\n    }\r\n}\r\n#define cin dravilix::dravilixCin\r\n";
        /// <summary>
        /// 调试模式前置代码行数
        /// </summary>
        public const int DEBUG_MODE_PREV_CODE_LINE_COUNT = 14;
        public const string CC_DEBUG_VAR_CONTINUE_TIPS = "CC_DEBUG_VAR_CONTINUE_TIPS";
        public const string CC_DEBUG_VAR_SHOW_EXPAND_TIPS = "CC_DEBUG_VAR_SHOW_EXPAND_TIPS";
        public const string CC_DEBUG_VAR_SHOW_BTN_TIPS = "CC_DEBUG_VAR_SHOW_BTN_TIPS";
        /// <summary>
        /// A tip counts as visible until its key exists in PlayerPrefs; the stored value is not
        /// read here, so any value saved under the key hides the tip.
        /// </summary>
        public static bool GetCCDebugTipsVisible(string key)
        {
            return !PlayerPrefs.HasKey(key);
        }

        /// <summary>
        /// Saves the dismissal by writing 1 under the key, then hides the object both through
        /// visible and alpha; afterwards GetCCDebugTipsVisible returns false for the same key.
        /// </summary>
        public static void SetCCDebugTipsInvisible(string key, GObject obj)
        {
            PlayerPrefs.SetInt(key, 1);
            obj.visible = false;
            obj.alpha = 0;
        }

        //判断Debug返回的数据是否有效
        public static bool IsGbdDebugInfoValid(JsonData json)
        {
            // A reply whose current breakpoint has a pointLine is valid at once. Otherwise a reply
            // to (gdb)continue is rejected, and any other reply is valid only if it lists
            // allBreakpoints; for example, a step reply with neither key returns false.
            if (json != null && json.ContainsKey("currentBreakPoint") && json["currentBreakPoint"] != null && json["currentBreakPoint"].ContainsKey("pointLine"))
            {
                return true;
            }

            var originCmd = json.ReadString("originCmd");
            if (originCmd == GDB_CMD_CONTINUE)
            {
                return false;
            }

            return json.ContainsKey("allBreakpoints");
        }

        //接口的debug返回中的变量信息
        public class VariableInfo
        {
            public string Name;
            public string Type;
            /// <summary>
            /// Left null for arrays: ParseGdbData and the watch parsing set RawValue only when
            /// isArray is false.
            /// </summary>
            public string RawValue;
            public object ParsedValue;
            /// <summary>
            /// ParseValue returns a list only for brace values that are not structs; struct text
            /// stays a string, so structs report false here.
            /// </summary>
            public bool isArray => ParsedValue is IList;
            /// <summary>
            /// Set only by ParseGdbData's comparison with the previous showVariables; watch entries
            /// are never marked.
            /// </summary>
            public bool IsNew;
        }
        
        //断点
        public class BreakPoint
        {
            /// <summary>
            /// For entries of allBreakPoints this is the JSON key that grouped them.
            /// </summary>
            public string fileName;
            /// <summary>
            /// Already shifted down by DEBUG_MODE_PREV_CODE_LINE_COUNT when ParseGdbData builds it,
            /// except for a current breakpoint whose line failed to parse, which is 0.
            /// </summary>
            public int pointLine;
            public bool enabled;
            public int hitCount; // 当前命中次数
            public string condition; // 条件表达式
            public string lineContent;
        }
        
        //debug信息
        public class DebuggerData
        {
            public string originCmd = ""; //对应的命令
            public BreakPoint currentBreakPoint;//当前命中的断点
            public List<BreakPoint> allBreakPoints = new List<BreakPoint>();//所有断点
            public List<string> funcNames = new List<string>(); // 所有的函数名何__global__
            /// <summary>
            /// Replaced on every ParseGdbData call with the filtered per-function lists, so
            /// functions missing from a reply disappear.
            /// </summary>
            public Dictionary<string, List<VariableInfo>> variables = new Dictionary<string, List<VariableInfo>>(); // 所有变量数据
            public Dictionary<string, VariableInfo> monitors = new Dictionary<string, VariableInfo>(); // 监视
            /// <summary>
            /// Not written by ParseGdbData, which puts its filtered dictionary into variables
            /// instead.
            /// </summary>
            public Dictionary<string, List<VariableInfo>> sortedVariables = new Dictionary<string, List<VariableInfo>>();// 过滤黑名单后变量数据
            /// <summary>
            /// ParseGdbData reads this but never writes it; when a function has no entry here, none
            /// of its variables are marked new.
            /// </summary>
            public Dictionary<string, List<VariableInfo>> showVariables = new Dictionary<string, List<VariableInfo>>();//显示用 用来存储前后新旧变量信息
        }

        //解析Debug返回的每行内容
        public static void ParseGdbData(JsonData jsonData, ref DebuggerData result, List<string> funcBlackList, Dictionary<string, List<string>> varBlackList)
        {
            // Because result is passed by ref, a null argument is replaced by a new DebuggerData
            // the caller then sees. A non-null result is updated in place, so currentBreakPoint,
            // allBreakPoints and monitors keep their earlier values when the new JSON lacks them.
            if (result == null)
            {
                result = new DebuggerData();
            }

            result.originCmd = jsonData.ReadString("originCmd");
            JsonData currentBreakPointJson = jsonData["currentBreakPoint"];
            if (currentBreakPointJson != null && currentBreakPointJson.ContainsKey("pointLine"))
            {
                // 如果断点行数不为空
                var pointLineStr = currentBreakPointJson.ReadString("pointLine"); 
                var pointLine = 0;
                try
                {
                    pointLine = int.Parse(pointLineStr) - DEBUG_MODE_PREV_CODE_LINE_COUNT;
                }
                catch (Exception e)
                {
                    pointLine = 0;
                }
                
                result.currentBreakPoint = new BreakPoint()
                {
                    fileName = currentBreakPointJson.ReadString("fileName"),
                    pointLine = pointLine,
                    enabled = currentBreakPointJson.ReadBool("enabled"),
                    hitCount = currentBreakPointJson.ReadInt("hitCount"),
                    condition = currentBreakPointJson.ReadString("condition"),
                    lineContent = currentBreakPointJson.ReadString("lineContent")
                };
            }
            
            if (jsonData.ContainsKey("allBreakpoints"))
            {
                try
                {
                    // Cleared before filling, so the list reflects only this reply; if an
                    // exception occurs partway, the entries added before it remain and the error
                    // is only logged.
                    result.allBreakPoints.Clear();
                    JsonData allBreakpointsJson = jsonData["allBreakpoints"];
                    var bpDicKeys = allBreakpointsJson.Keys;
                    foreach (var bpKey in bpDicKeys)
                    {
                        // bpDic[bpKey]是一个数组
                        foreach (JsonData bp in allBreakpointsJson[bpKey])
                        {
                            // 检查 pointLine 字段是否存在
                            int pointLine = 0;
                            var pointLineStr = bp.ReadString("pointLine");
                            // An entry whose pointLine is not an integer is skipped with a warning
                            // instead of aborting the remaining entries.
                            if (int.TryParse(pointLineStr, out pointLine))
                            {
                                var breakpoint = new BreakPoint
                                {
                                    fileName = bpKey,
                                    pointLine = pointLine - DEBUG_MODE_PREV_CODE_LINE_COUNT,
                                    enabled = bp.ReadBool("enabled"),
                                    hitCount = bp.ReadInt("hitCount"),
                                    condition = bp.ReadString("condition"),
                                    lineContent = bp.ReadString("lineContent")
                                };
                                result.allBreakPoints.Add(breakpoint);
                            }
                            else
                            {
                                Debug.LogWarning($"[Debug CC] invalid breakpoint line: {pointLineStr} in file {bpKey}");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"[Debug CC] failed to parse allBreakpoints: {e}");
                }
            }
            
            // 过滤黑名单的变量信息
            var showVariables = result.showVariables;
            // A fresh dictionary on each call, so functions absent from this reply do not carry
            // over into result.variables.
            var sortedVariables = new Dictionary<string, List<VariableInfo>>();
            // 遍历 JSON 中的两个数组
            var variables = jsonData["variables"];
            result.funcNames.Clear();
            // 收集所有函数名
            var funcNames = variables.Keys;
            // main and then __global__ go first when present and not blacklisted, and the loop
            // below appends the other functions in key order, so keys [f, main, __global__] give
            // funcNames [main, __global__, f].
            if (funcNames.Contains("main") && !funcBlackList.Contains("main"))
            {
                result.funcNames.Add("main");
            }

            if (funcNames.Contains("__global__") && !funcBlackList.Contains("__global__"))
            {
                result.funcNames.Add("__global__");
            }

            foreach (var funcName in funcNames)
            {
                if (funcBlackList.Contains(funcName))
                {
                    Debug.Log($"[Debug CC] skip func：{funcName}");
                    continue;
                }
                if (funcName != "main" && funcName != "__global__")
                {
                    result.funcNames.Add(funcName);
                }

                // True when the previous step had no list for this function; then every variable
                // in it keeps IsNew false.
                var isNewArr = !showVariables.ContainsKey(funcName);

                var varBlackInfo = varBlackList.ContainsKey(funcName) ? varBlackList[funcName] : null;
                var values = new List<VariableInfo>();
                // 遍历数组中的每个项
                foreach (JsonData map in variables[funcName])
                {
                    var varName = map.ReadString("name");

                    // Nameless entries, and names blacklisted for this function, are dropped
                    // before any value parsing.
                    if (string.IsNullOrEmpty(varName) || (varBlackInfo != null && varBlackInfo.Contains(varName)))
                    {
                        Debug.Log($"[Debug CC] skip var：{varName}");
                        continue;
                    }

                    var varValue = map.ReadString("value");

                    var varIsNew = false;
                    if (!isNewArr)
                    {
                        var lateVar = showVariables[funcName].Find(v => v.Name == varName);
                        // New when the name was absent before, or when the old entry was a scalar
                        // whose raw text differs (old "3", new "4" gives true); an array seen
                        // before is never marked, since its RawValue is null.
                        varIsNew = lateVar == null || !lateVar.isArray && lateVar.RawValue != varValue;
                    }
                    
                    // Only the first entry with a given name is kept, so later same-named
                    // variables in one function are dropped.
                    if (values.Find(v => v.Name == varName) == null) //过滤掉都叫i的变量
                    {
                        string varType = map.ReadString("type");
                        // Array types lose their bracket part, so "int [5]" becomes "int"; the
                        // element count is still available from ParsedValue.
                        if (varType.Contains("["))
                        {
                            varType = varType.Substring(0, varType.IndexOf("[")).Trim();
                        }
                        var varInfo = new VariableInfo
                        {
                            Name = varName,
                            IsNew = varIsNew,
                            Type = varType,
                            ParsedValue = ParseValue(varValue)
                        };
                        if (!varInfo.isArray)
                        {
                            varInfo.RawValue = varValue;
                        }

                        values.Add(varInfo);
                        // Runs after the entry is added and rounds only when Type mentions float
                        // or double, replacing ParsedValue on the same object.
                        ParseFloatValue(varInfo);
                    }
                }

                sortedVariables[funcName + ""] = values;
            }

            // 解析monitors
            result.variables = sortedVariables;
            // monitors is replaced only when watchExpressions exists; a later expression with the
            // same name overwrites an earlier one.
            if (jsonData.ContainsKey("watchExpressions"))
            {
                Dictionary<string, VariableInfo> monitors = new Dictionary<string, VariableInfo>();
                JsonData monitorArr = jsonData["watchExpressions"];
                foreach (JsonData monitorItem in monitorArr)
                {
                    // 读取监视表达式信息
                    string name = monitorItem.ReadString("name");
                    var raw = monitorItem.ReadString("value");
                    var type = monitorItem.ReadString("type");
                    VariableInfo monitor = null;
                    // An empty type is shown with a fixed not-in-current-context text in both
                    // value fields, and parsing and rounding are skipped.
                    if (string.IsNullOrEmpty(type))
                    {
                        monitor = new VariableInfo
                        {
                            Name = name,
                            Type = "",
                            ParsedValue = "不在当前语境中",
                            RawValue = "不在当前语境中"
                        };
                    }
                    else
                    {
                        if (type.Contains("["))
                        {
                            type = type.Substring(0, type.IndexOf("[")).Trim();
                        }
                        monitor = new VariableInfo
                        {
                            Name = name,
                            Type = type,
                            ParsedValue = ParseValue(raw)
                        };
                        if (!monitor.isArray)
                        {
                            monitor.RawValue = raw;
                        }
                        ParseFloatValue(monitor);
                    }
                    
                    monitors[name] = monitor;
                }

                result.monitors = monitors;
            }
        }

        // 解析变量值
        private static object ParseValue(string raw)
        {
            // Anything not starting with '{' after trimming is returned as the trimmed string, so
            // scalars stay as text.
            raw = raw.Trim();
            if (!raw.StartsWith("{")) return raw;

            // 处理空值 "{}"
            string originalRaw = raw;
            // Only one outer brace pair is removed; "{}" or "{ }" leaves nothing and yields an
            // empty list.
            if (raw.StartsWith("{") && raw.EndsWith("}"))
                raw = raw.Substring(1, raw.Length - 2).Trim();

            if (string.IsNullOrWhiteSpace(raw))
                return new List<object>();

            // A value containing the <No data fields> marker is returned as the original braced
            // text.
            if (raw.Contains("<No data fields>"))
                return originalRaw;

            // 分割顶层元素（结构体块 或 基础类型元素）
            List<string> elements = SplitTopLevelElements(raw);

            // 检测结构体模式
            foreach (string element in elements)
            {
                // If any top-level element looks like name = value, the whole value is treated as
                // a struct and returned as text, so "{x = 1, y = 2}" stays a string.
                if (LooksLikeStructMember(element.Trim()))
                    return originalRaw;
            }

            // 数组解析（基础类型或嵌套数组）
            List<object> resultList = new List<object>();
            // Otherwise each element becomes an item: nested braces recurse and scalars lose
            // surrounding double quotes, so "{1, 2, {3, 4}}" gives ["1", "2", ["3", "4"]].
            foreach (string element in elements)
            {
                string trimmed = element.Trim();

                // 递归解析嵌套数组
                if (trimmed.StartsWith("{") && trimmed.EndsWith("}"))
                {
                    resultList.Add(ParseValue(trimmed));
                }
                // 基础类型处理
                else
                {
                    // 移除字符串类型的引号
                    if (trimmed.StartsWith("\"") && trimmed.EndsWith("\""))
                        trimmed = trimmed.Substring(1, trimmed.Length - 2);
                    resultList.Add(trimmed);
                }
            }

            return resultList;
        }

        // 强化结构体识别（需同时满足变量名和等号）
        private static bool LooksLikeStructMember(string element)
        {
            // Requires the first " = " to follow a plain identifier: "count = 3" passes, while
            // "{1,2} = x", "a.b = 1" and "a==b" fail on the brace, the dot, or the missing spaces.
            if (string.IsNullOrEmpty(element)) return false;

            // 要求等号必须在首单词附近（允许前后空格）
            int equalsSignIndex = element.IndexOf(" = ", StringComparison.Ordinal);
            if (equalsSignIndex <= 0) return false;

            // 提取等号前的变量名部分（排除等号和值）
            string potentialVarName = element.Substring(0, equalsSignIndex).Trim();

            // 变量名必须为连续字母数字（如数组表达式{1,2,3}会被排除）
            if (potentialVarName.Length == 0) return false;
            if (!char.IsLetter(potentialVarName[0]) && potentialVarName[0] != '_') return false;

            // 剩余字符需全部是字母数字或下划线
            for (int i = 1; i < potentialVarName.Length; i++)
            {
                char c = potentialVarName[i];
                if (!char.IsLetterOrDigit(c) && c != '_') return false;
            }

            return true;
        }

        // 解析浮点数
        private static void ParseFloatValue(VariableInfo value)
        {
            // A substring test, so "float", "double" and "long double" all qualify; values of
            // other types are left untouched. ParsedValue goes through a local and is written
            // back.
            if (value.Type.Contains("float") || value.Type.Contains("double"))
            {
                var pv = value.ParsedValue;
                ParseFloatValueCore(ref pv);
                value.ParsedValue = pv;
            }
        }

        /// <summary>
        /// Lists are handled element by element, recursing into nested lists, with each result
        /// written back into the same list. Leaves that parse as invariant-culture doubles become
        /// text rounded to five places with trailing zeros dropped: "3.14159265" gives "3.14159"
        /// and "2.500000" gives "2.5". Text that does not parse, such as struct text, stays as it
        /// was.
        /// </summary>
        private static void ParseFloatValueCore(ref object value)
        {
            if (value is IList ii)
            {
                for (int i = 0; i < ii.Count; i++)
                {
                    // 1. 先在本地复制当前值
                    var rawElement = ii[i];

                    // 2. 把这个拷贝传进 Parse 方法
                    ParseFloatValueCore(ref rawElement);

                    // 3. Parse 方法执行完之后 rawElement 已经包含了最新结果
                    //    但是它并没有直接修改 ii[i]；所以这里要写回去
                    ii[i] = rawElement;
                }
            }
            else
            {
                if (double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture,
                        out double doubleValue))
                {
                    double rounded = System.Math.Round(doubleValue, 5); // round to 5 decimal places
                    value = rounded.ToString("0.#####", CultureInfo.InvariantCulture);
                }
            }
        }
        
        // 专门处理顶层花括号的分割
        private static List<string> SplitTopLevelElements(string input)
        {
            List<string> elements = new List<string>();
            int depth = 0;
            int start = 0;
            bool inString = false; // 跳过字符串内括号干扰

            // One pass that tracks brace depth and whether it is inside double quotes. Commas
            // split only at depth 0 outside quotes, and each balanced top-level {...} is taken
            // whole, so 1, {2, 3}, "a,b" splits into 1, {2, 3} and "a,b" with its comma kept.
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];

                // 字符串处理（避免干扰解析）
                if (c == '"' && (i == 0 || input[i - 1] != '\\'))
                {
                    inString = !inString;
                }

                if (!inString)
                {
                    // 识别顶层块（同时跟踪结构体和嵌套数组）
                    if (c == '{')
                    {
                        if (depth == 0)
                            start = i; // 顶层块起始
                        depth++;
                    }
                    else if (c == '}')
                    {
                        depth--;
                        // Closing the outer brace ends an element; the comma that follows then
                        // yields an empty piece, which the whitespace check drops.
                        if (depth == 0)
                        {
                            elements.Add(input.Substring(start, i - start + 1));
                            start = i + 1;
                        }
                    }
                    else if (c == ',' && depth == 0)
                    {
                        // 仅在顶层分割基础类型元素
                        string elem = input.Substring(start, i - start);
                        if (!string.IsNullOrWhiteSpace(elem))
                            elements.Add(elem);
                        start = i + 1;
                    }
                }
            }

            // 添加尾部元素
            if (start < input.Length)
            {
                string last = input.Substring(start).Trim();
                if (!string.IsNullOrEmpty(last))
                    elements.Add(last);
            }

            // 后处理 - 保留结构体内部逗号
            for (int i = 0; i < elements.Count; i++)
                elements[i] = elements[i].Trim().Trim(',');

            return elements;
        }

        /// <summary>
        /// 把 (名字, ParsedValue) 打到有序列表里
        /// 例如：("arr", {1,2,3}) => [("arr[0]","1"), ("arr[1]","2"), ("arr[2]","3")]
        /// </summary>
        public static List<KeyValuePair<string, string>>
            FlattenArrayOrdered(string name, object parsedValue)
        {
            // The name is used as given and only indices are appended; a non-list value yields one
            // pair keyed by the bare name, and an empty list yields no pairs.
            var result = new List<KeyValuePair<string, string>>();
            // 从根节点开始，递归下钻，构建键
            FlattenRecursive(name, parsedValue, new List<int>(), result);
            return result;
        }

        /// <summary>
        /// 深度优先的递归：
        /// 如果当前节点是 IList，就给索引再加1并递归到子元素；
        /// 否则（叶子节点）就「生成键」并把 (键, 值) 加到列表末尾。
        /// </summary>
        private static void FlattenRecursive(
            string name,
            object value,
            List<int> indices,
            List<KeyValuePair<string, string>> result)
        {
            // One indices list is shared through the whole walk: each index is pushed before the
            // recursive call and popped after, so its length always equals the current nesting
            // depth. ("m", [[1, 2], [3]]) gives m[0][0]=1, m[0][1]=2, m[1][0]=3, in depth-first
            // order.
            if (value is IList list)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    indices.Add(i);
                    FlattenRecursive(name, list[i], indices, result);
                    indices.RemoveAt(indices.Count - 1);
                }
            }
            else
            {
                string key = BuildKey(name, indices);
                result.Add(new KeyValuePair<string, string>(key, value.ToString()));
            }
        }

        // 辅助函数：把基础名称name（不带任何下标）和索引列表indices拼成「arr[0][1]」这种格式
        private static string BuildKey(string name, List<int> indices)
        {
            // No indices means a top-level scalar, which keeps the bare name.
            if (indices == null || indices.Count == 0)
                return name;

            // 使用 StringBuilder 拼接 `[i]`
            var sb = new StringBuilder(name);
            foreach (int i in indices)
                sb.Append($"[{i}]");
            return sb.ToString();
        }

        #endregion
    }
}
