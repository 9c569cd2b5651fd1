/*
 * Translates raw C/C++ compiler and runner messages into short Chinese hints, and models an online
 * compile request, its JSON response and the download of the compiled binaries.
 * OnlineCompileErrorParse holds a static table of regex patterns mapped to message templates;
 * CovertError cuts a message down to its first diagnostic, finds the first matching pattern,
 * shifts the reported line number by preLine and fills the template. OnlineCompileOption
 * serializes a request; OnlineCompileResult.PraseJson fills the result fields and builds
 * CompileFileItem entries. Each CompileFileItem returns its binary from a memory cache, then from
 * a local file, and otherwise from a polled download.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using UnityEngine.Networking;

namespace Scripts.Hotfix {

    #region // 错误信息转译
    
    /// <summary>
    /// 在线编程错误信息转译
    /// </summary>
    public class OnlineCompileErrorParse
    {
        /// <summary>
        /// Shared instance, created on first read of Instance.
        /// </summary>
        private static OnlineCompileErrorParse _instance;

        /// <summary>
        /// The first read builds the instance and fills RegErrorDict once. Because RegErrorDict is
        /// a public static field, reading it before Instance has been read finds it empty.
        /// </summary>
        public static OnlineCompileErrorParse Instance
        {
            get
            {
                // The null check runs RegisterErrorReg only for the first instance, so the static
                // table is not filled twice by this path.
                if (_instance == null)
                {
                    _instance = new OnlineCompileErrorParse();
                    _instance.RegisterErrorReg();
                }

                return _instance;
            }
        }
        /// <summary>
        /// Fills RegErrorDict with pattern keys and template values. In a template, $1 is the line
        /// number, $3 and higher are capture groups copied from the message, and group 2, the
        /// column, is captured but never used.
        /// </summary>
        private void RegisterErrorReg()
        {
            try
            {
                // Each key begins with ":line:column: error:" so that it can match the
                // "file:line:col: error: text" form anywhere in the message. Group 1 is the line
                // and group 2 is the column.
                RegErrorDict.Add(@":(\d+):?(\d+): error: division by zero \[(.+)\]", "第$1行 除数不能为0");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected ';' before '(.)' token", "第$1行 '$3' 前缺少分号 ';'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected ',' or ';' before '(\w+)'", "第$1行 '$3' 前缺少逗号 ',' 或者分号 ';'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected ';' before '(\w+)'", "第$1行 '$3' 前缺少分号 ';'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected '\)' before '(.)'token", "第$1行 '$3' 前缺少括号 ')'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected '\)' before '(\w+)'", "第$1行 '$3' 前缺少括号 ')'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected '\}' at end of input", "第$1行 在输入的结尾缺少右大括号 '}'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected '\]' before '(.+)' token", "第$1行 '$3' 前缺少中括号 ']'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: stray '(\\\w+)' in program", "$1行 无法识别的字符，请切换成英文输入法");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected primary-expression before '(.)' token", "第$1行 '$3' 前出现了语法错误");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected primary-expression before '(\w+)'", "第$1行 '$3' 前出现了语法错误");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected declaration before '\}' token", "第$1行 大括号匹配错误");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected declaration before '(.)' token", "第$1行 '$3' 前出现了语法错误");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected unqualified-id before '(.)' token", "第$1行 '$3' 前出现了语法错误");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected unqualified-id before '(\w+)'", "第$1行 '$3' 前出现了语法错误");
                RegErrorDict.Add(@":(\d+):?(\d+): error: no match for 'operator(.+)' \(operand types are '(\w+)' and 'std::__cxx11::string \{aka std::__cxx11::basic_string<char>\}'\)", "第$1行 不能使用操作符 '$3' 对 '$4' 和 'string' 类型进行操作。");
                RegErrorDict.Add(@":(\d+):?(\d+): error: no match for 'operator(.+)' \(operand types are 'std::istream \{aka std::basic_istream<char>\}' and '(\w+)'\)", "第$1行 无效的操作符 '$3'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: no match for 'operator(.+)' \(operand types are 'std::ostream \{aka std::basic_ostream<char>\}' and '(\w+)'\)", "第$1行 无效的操作符 '$3'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: lvalue required as left operand of assignment", "第$1行 赋值操作 '=' 左侧的内容有误");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected constructor, destructor, or type conversion before '(.+)' token", "第$1行 '$3' 前出现了语法错误");
                RegErrorDict.Add(@":(\d+):?(\d+): error: lvalue required as unary '&' operand", "第$1行 操作符 '&' 无法获取临时对象的地址");
                RegErrorDict.Add(@":(\d+):?(\d+): error: cannot bind non-const lvalue reference of type '([^']+)' to an rvalue of type '([^']+)'", "第$1行 不能将引用类型 '$3' 绑定为临时对象");
                RegErrorDict.Add(@":(\d+):?(\d+): error: named return values are no longer supported", "第$1行 不再支持命名返回值，请检查声明函数时大括号是否写全");
                RegErrorDict.Add(@":(\d+):?(\d+): error: incompatible types in assignment of '(.+)' to '(.+)'", "第$1行 赋值时 '$3' 和 '$4' 的类型不兼容");
                RegErrorDict.Add(@":(\d+):?(\d+): error: '(.+)' has no member named '(\w+)'", "第$1行 '$3' 中没有 '$4' 命令");
                RegErrorDict.Add(@":(\d+):?(\d+): error: no matching function for call to '(\w+)\((.*)\)'", "第$1行 '$3()' 函数的调用出现错误");
                RegErrorDict.Add(@":(\d+):?(\d+): error: return-statement with no value, in function returning '(\w+)' \[-fpermissive\]", "第$1行 return 语句缺少一个'$1'类型的返回值");
                RegErrorDict.Add(@":(\d+):?(\d+): error: invalid operands of types '(\w+)' and '(\w+)' to binary 'operator(.+)'", "第$1行 类型'$3'和'$4'不能使用'$3'运算符进行运算");
                RegErrorDict.Add(@":(\d+):?(\d+): error: template argument (\w+) is invalid", "第$1行 模板参数无效");
                RegErrorDict.Add(@":(\d+):?(\d+): error: '(.+)' has no member named '(.+)'", "第$1行 '$3'库中没有'$4'函数");
                RegErrorDict.Add(@":(\d+):?(\d+): error: '(\w+)' was not declared in this scope", "第$1行 '$3' 没有被定义");
                RegErrorDict.Add(@":(\d+):?(\d+): error: redeclaration of '(.+)'", "第$1行 '$3' 被重复定义");
                RegErrorDict.Add(@":(\d+):?(\d+): error: conflicting declaration '(.+)'", "第$1行 '$3' 定义发生冲突");
                RegErrorDict.Add(@":(\d+):?(\d+): error: invalid conversion from '(.+)' to '(\w+)' \[-fpermissive\]", "第$1行 无法将 '$3' 转换为 '$4' 类型");
                RegErrorDict.Add(@":(\d+):?(\d+): error: conversion from '(\w+)' to non-scalar type 'std::string' \{aka 'std::__cxx11::basic_string<char>'\} requested", "第$1行 无法将 '$3' 转换为 'string' 类型");
                RegErrorDict.Add(@":(\d+):?(\d+): error: assignment of read-only variable '(\w+)'", "第$1行 不能对只读变量 '$3' 进行赋值操作");
                RegErrorDict.Add(@":(\d+):?(\d+): error: uninitialized 'const (\w+)' \[-fpermissive\]", "第$1行 常量 '$3' 未初始化");
                RegErrorDict.Add(@":(\d+):?(\d+): error: storage size of '(\w+)' isn't known", "第$1行 没有定义 '$3' 的储存大小 ");
                RegErrorDict.Add(@":(\d+):?(\d+): error: declaration of '(\w+)' as multidimensional array must have bounds for all dimensions except the first", "第$1行 多维数组 '$3' 没有定义界限");
                RegErrorDict.Add(@":(\d+):?(\d+): error: size of array '(\w+)' has non-integral type 'double'", "第$1行 数组 '$3' 的大小不是整型类型");
                RegErrorDict.Add(@":(\d+):?(\d+): error: invalid types '(.+)' for array subscript", "第$1行 数组下标中使用了无效的类型 '$3'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: '(\\\w+)' does not name a type", "第$1行 '$3' 没有定义类型 ");
                RegErrorDict.Add(@":(\d+):?(\d+): error: '(\w+)' does not name a type", "$1行 '$3' 没有定义类型 ");
                RegErrorDict.Add(@":(\d+):?(\d+): error: cannot convert '(.+)' to '(.+)' in initialization", "第$1行 不能在初始化时将 '$3' 转换为 '$4' ");
                // These two keys have no capture groups, so CovertError skips the line handling
                // and returns the template text unchanged whenever the message contains the
                // keyword (the match ignores case).
                RegErrorDict.Add(@"otherSignaled", "运算错误");
                RegErrorDict.Add(@"timeOut", "运行超时");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected initializer before '(\w+)'", "第$1行 '$3' 前缺少变量、数组等初始化的相关操作");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected initializer before '(.+)' token", "第$1行 '$3' 前缺少变量、数组等初始化的相关操作");
                RegErrorDict.Add(@":(\d+):?(\d+): error: variable or field '(\w+)' declared void", "第$1行 变量或字段 '$3' 被声明为 void 类型");
                RegErrorDict.Add(@":(\d+):?(\d+): error: a function-definition is not allowed here before '(.)' token", "第$1行 在 '$3' 前不允许有函数定义");
                RegErrorDict.Add(@":(\d+):?(\d+): error: unable to find numeric literal operator 'operator(.+)'", "第$1行 无法找到数字字面量运算符 '$3'");
                // This general "expected X before Y" form also matches text that several earlier
                // keys match. CovertError returns on the first key that matches in the
                // dictionary's enumeration order, so this template is used only when no earlier
                // key matched.
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected '(.)' before '(.)' token", "第$1行 '$4' 前缺少 '$3'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected unqualified-id before numeric constant", "第$1行 数字常量前缺少合法的变量或函数名称");
                RegErrorDict.Add(@":(\d+):?(\d+): error: array size missing in '(\w+)'", "第$1行 未指定 '$3' 数组的大小");
                RegErrorDict.Add(@":(\d+):?(\d+): error: too many initializers for 'std::__cxx11::string \[(\w+)\] \{aka std::__cxx11::basic_string<char> \[(\w+)\]\}'", "第$1行 对 'string' 进行初始化时，初始化内容过多。");
                RegErrorDict.Add(@":(\d+):?(\d+): error: too many initializers for '([^']+?)'", "第$1行 对 '$3' 进行初始化时，初始化内容过多。");
                RegErrorDict.Add(@".*:(\d+):?(\d+): error: expected identifier before numeric constant", "第$1行 数字常量前缺少合法的变量或函数名称");
                RegErrorDict.Add(@":(\d+):?(\d+): error: initializer fails to determine size of '(\w+)'", "第$1行 未定义数组 '$3' 的大小");
                RegErrorDict.Add(@":(\d+):?(\d+): error: array must be initialized with a brace-enclosed initializer", "第$1行 数组初始化必须使用大括号来包围初始值");
                RegErrorDict.Add(@":(\d+):?(\d+): error: no match for 'operator(.+)' \(operand types are 'std::basic_ostream<char>' and '<unresolved overloaded function type>'\)", "第$1行 无法匹配\"$3\"操作符后的内容");
                RegErrorDict.Add(@":(\d+):?(\d+): error: conversion from '(.+)' to '(.+)' in a converted constant expression", "第$1行 不能把 '$3' 类型的数据转换成 '$4' 类型的数据");
                RegErrorDict.Add(@":(\d+):?(\d+): error: could not convert '(.+)' from '(\w+)' to '(.+)'", "第$1行 不能把 $3 从 $4 类型转换到 $5 类型");
                RegErrorDict.Add(@":(\d+):?(\d+): error: missing terminating (.+) character", "第$1行 缺少终止字符 '$3'");
                RegErrorDict.Add(@":(\d+):?(\d+): error: too many arguments to function 'std::string Hardware::(\w+)\(\)'", "第$1行 '$3'()语句中的参数太多");
                RegErrorDict.Add(@":(\d+):?(\d+): error: comparison between distinct pointer types 'std::(.+) \(\*\)\(\)' {aka 'std::__cxx11::basic_string<char>\(\*\)\(\)'} and 'const (\w+)\*' lacks a cast", "$1行 不能将  '$3' 和 '$4'进行比较");
                RegErrorDict.Add(@":(\d+):?(\d+): error: too many arguments to function '(.+)::(\w+)\((.*)\)'", "第$1行 '$4'()语句中的参数太多");
                RegErrorDict.Add(@":(\d+):?(\d+): error: too few arguments to function '(.+)::(\w+)\((.*)\)'", "第$1行 '$4'()语句中的参数太少");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected identifier before '(.+)' token", "第$1行 '$3' 前缺少合法的变量或函数名称");
                RegErrorDict.Add(@":(\d+):?(\d+): error: expected '(.+)' before numeric constant", "第$1行 数字常量前缺少'$3'发生错误");
                RegErrorDict.Add(@":(\d+):?(\d+): error: invalid initialization of reference of type 'Hardware::cr_str' {aka 'const std::__cxx11::basic_string<char>&'} from expression of type '(\w+)'", "第$1行 无法将 '$3' 类型赋值给string类型");
                RegErrorDict.Add(@":(\d+):?(\d+): error: '\\(\w+)' was not declared in this scope", "出现了中文字符或者非法的英文字符");
                RegErrorDict.Add(@":(\d+):?(\d+): error: call of overloaded '(.+)' is ambiguous", "第$1行 重载的 '$3' 函数调用不明确");
            }
            catch (Exception ex)
            {
                // Dictionary.Add throws on a duplicate key. The exception is caught and logged
                // here, and every entry after the duplicate is then left unregistered.
                Debug.LogError("RegisterErrorReg:" + ex.Message);
            }
        }
        
        /// <summary>
        /// Rewrites each ".cpp:L:C: error:" span into L minus preLine, or into "-1" when the result
        /// falls outside 1..codeLine. The whole matched span, including the column and the error
        /// marker, is replaced by the number alone.
        /// </summary>
        private string ReplaceLineNum(string origStr, int preLine, int codeLine)
        {
            // A preLine of 0 means no lines were prepended, so the text is returned unchanged.
            if (preLine == 0)
                return origStr;
            
            string errorlinePara = @".cpp:(\d+):(\d+): error:";
            // Example: preLine 10, codeLine 20, "a.cpp:12:5: error: boom" becomes "a2 boom". A
            // line of 8 or 35 in the same message would give "a-1 boom".
            string modStr = Regex.Replace(origStr, errorlinePara, (Match Match) =>
            {
                int lineNum = int.Parse(Match.Groups[1].Value);
                lineNum -= preLine; // 减去函数行数
                // Reported lines at or before preLine belong to the prepended text, and lines past
                // codeLine lie outside the user's code. Both cases become -1.
                if (lineNum <= 0)
                    return "-1";
                else if (lineNum > codeLine)
                    return "-1";
                else
                    return $"{lineNum}";
            }, RegexOptions.IgnoreCase);
            return modStr;

        }

        /// <summary>
        /// 错误信息转译
        /// </summary>
        /// <param name="c">原始错误信息</param>
        /// <param name="preLine">错误信息上面的行数</param>
        /// <param name="codeLine">代码的行数</param>
        /// <returns></returns>
        public string CovertError(string c, int preLine, int codeLine)
        {
            // Returns either a filled template, or the raw message with its line numbers rewritten
            // when the line is out of range, when nothing matches, or when an exception is thrown.
            // The fallback paths return English compiler text, not a translation.
            try
            {
                var errInfo = c;
                // Keeps only the first diagnostic by cutting the text just before the second
                // "error:". When "error:" does not occur at all, index is -1, the second search
                // also returns -1, and errInfo stays the whole message.
                var index = c.IndexOf("error:");
                var idx2 = c.IndexOf("error:", index + 6);
                if (idx2 > (index + 5))
                {
                    errInfo = c.Substring(0, idx2);
                }
                
                // The first key that matches wins. Keys are tested against errInfo, the first
                // diagnostic only, not against the full text.
                foreach (var kvp in RegErrorDict)
                {
                    Match m = Regex.Match(errInfo, kvp.Key, RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        string res = kvp.Value;
                        // Groups[0] is the whole match, so a count of 3 or more means the key
                        // captured a line and a column. Keys without groups skip straight to
                        // returning the template.
                        if (m.Groups.Count >= 3)
                        {
                            var lineN = int.Parse(m.Groups[1].ToString());
                            // Example: preLine 10, codeLine 20, ":15:3: error: division by zero
                            // [-Werror]" gives lineN 5. A reported line of 10 or less, or a result
                            // above 20, becomes -1.
                            if (lineN > preLine) //特殊处理
                            {
                                lineN -= preLine;
                            }
                            else
                            {
                                lineN = -1; //小于此行数的错误过滤
                            }

                            if (lineN > codeLine)
                            {
                                lineN = -1;
                            }
                            // An out-of-range line is not translated. The truncated raw diagnostic
                            // goes back with its ".cpp:" line numbers rewritten, which marks those
                            // spans "-1".
                            if (lineN == -1)
                            {
                                errInfo = ReplaceLineNum(errInfo, preLine, codeLine);
                                return errInfo;
                            }
                            // Substitutes only the adjusted line. The column group is dropped,
                            // because no template contains $2.
                            res = res.Replace("$1", $"{lineN}");
                        }
                        // Replaces $3, $4 and so on with the matching captured text, in ascending
                        // order. A template that names a group the key does not capture keeps its
                        // literal "$n".
                        for (int j = 3; j < m.Groups.Count; j++)
                        {
                            res = res.Replace("$" + j.ToString(), m.Groups[j].ToString());
                        }

                        return res;
                    }
                }

            }
            catch (Exception ex)
            {
                Debug.LogError("CovertError:" + ex.Message);
            }

            // The fallback works on the original c, not on errInfo, so all diagnostics are kept,
            // cut to at most 500 characters before the line numbers are rewritten.
            c = c.Length > 500 ? c.Substring(0, 500) : c;
            return ReplaceLineNum(c, preLine, codeLine);

        }

        //错误信息转译字典
        public static Dictionary<string, string> RegErrorDict = new Dictionary<string, string>();
    }
    #endregion
    
    /// <summary>
    /// Request body for the online compiler, turned into LitJson data by ToJson. The comments on
    /// the fields give the accepted language codes and the armExtra shape.
    /// </summary>
    public class OnlineCompileOption
    {
        //学员帐号ID
        public long userId;

        //代码
        public string code;

        //0:CPP11，3：C11
        public int language;

        //选择编译集群，如果不填，系统会自动分配一个可用集群进行编译运行
        public string judgeCluster;

        //额外的参数，key-value的方式，有内容时需同时给出 lib 和 bootVersion
        //如：{"lib":1,"bootVersion":"1.3.24"}  //启用网课库，并指定执行引导程序版本
        public Dictionary<string, object> armExtra = new Dictionary<string, object>();

        /// <summary>
        /// Copies the four scalar fields on every call, and adds the nested armExtra object only
        /// when the dictionary has entries.
        /// </summary>
        public JsonData ToJson()
        {
            JsonData json = new JsonData();
            json["userId"] = userId;
            json["code"] = code;
            json["language"] = language;
            json["judgeCluster"] = judgeCluster;
            // A non-empty armExtra must hold "lib" as a boxed int and "bootVersion" as a string. A
            // missing key or a differently boxed type throws here, and only those two keys are
            // written.
            if (armExtra.Count > 0)
            {
                json["armExtra"] = new JsonData();
                json["armExtra"]["lib"] = (int)armExtra["lib"];
                json["armExtra"]["bootVersion"] = (string)armExtra["bootVersion"];
            }
            return json;
        }
    }

    /// <summary>
    /// One compiled output file: its name, its download URL, and a byte cache filled by a local
    /// read or by a download.
    /// </summary>
    public class CompileFileItem
    {
        public string fileName;
        public string url;
        /// <summary>
        /// Cached binary. Once it is non-empty, GetCode returns it without touching the disk or the
        /// network.
        /// </summary>
        private byte[] code;

        /// <summary>
        /// Download callback. It stores the response bytes only when the load reports success and
        /// the result object is a UnityWebRequest.
        /// </summary>
        private void OnLoadFinish(bool isOk,object resultObj)
        {
            if (isOk)
            {
                UnityWebRequest www = (UnityWebRequest) resultObj;
                if (www != null)
                {
                    code = www.downloadHandler.data;
                }
            }
        }

        /// <summary>
        /// Looks first in memory, then in the file path/fileName, and otherwise starts a download
        /// and polls it. Returns null when stopped, when an exception is thrown, or when the
        /// callback never stored any bytes.
        /// </summary>
        public async FSTask<byte[]> GetCode(string path,Action<int> onProgress,TaskStopDelegate stopDelegate = null)
        {
            // An empty array counts as no cache, so the file or download path is tried again.
            if (code != null && code.Length > 0)
            {
                return code;
            }
            // A local copy, for example under OnlineCompileResult.GetLocalSavePath, is read whole
            // and cached, with no progress reports.
            if (File.Exists(Path.Combine(path, fileName)))
            {
                code = File.ReadAllBytes(Path.Combine(path, fileName));
                return code;
            }
            else
            {
                try
                {
                    WwwLoader loader = WwwLoader.StartLoad(url, OnLoadFinish);
                    // Polls the loader instead of awaiting it, waiting FSTask.Delay(30) between
                    // checks so that the stop callback and the progress can be sampled.
                    while (!loader.isCompleted)
                    {
                        // A stop request returns null at once. The loader is left running, and its
                        // callback may still fill code later.
                        if (stopDelegate != null && stopDelegate.Invoke())
                        {
                            return null;
                        }
                        // Progress is the loader fraction scaled to 0–100 and cut to an int, for
                        // example 0.456 becomes 45. onProgress must be non-null on this path; a
                        // null callback throws, lands in the catch, and the method returns null.
                        onProgress.Invoke((int) (loader.progress * 100));
                        await FSTask.Delay(30);
                    }
            
                    loader = null;
                }
                catch (Exception ex)
                {
                    Debug.LogError("DownloadFile error:"+ex.Message);
                    return null;
                }
                // Returns whatever OnLoadFinish stored, which is null if the load failed.
                return code;
            }


        }
        
    }

    /// <summary>
    /// Client-side view of the compile service response. PraseJson fills it, and the GetCode
    /// overloads fetch the produced binaries listed in files.
    /// </summary>
    public class OnlineCompileResult
    {
        //创建编译任务成功与否,失败请查看errorCode和errorMessage
        public bool isSuccess;

        //sessionKey查询编译结果的时候会用到
        public string sessionKey;

        //错误码
        //公共错误码 100XXX
        //00001	非法请求	全部服务	
        //00002	必要参数为空	全部服务	
        //00004	参数类型异常	全部服务	
        //00005	完整性校验失败	全部服务	
        //00006	非法的终端	全部服务	
        //00099	服务器内存不足	全部服务
        //200XXX  编译类型服务返回的错误码。
        //200001 DB异常	编译类型服务
        //编译错误码220XXX
        //220001 代码为空	编译类型服务
        //220002 代码过大	编译类型服务
        //220003 编译服务配置错误	编译类型服务
        //220004 当前请求堆满，请稍后稍后重试	编译类型服务
        //220005 当前请求次数达到上限	编译类型服务
        //220006 编译信息参数错误、	编译类型服务
        //220007 非法代码	编译类型服务
        //220008 元数据为空	编译类型服务
        //220009 编译任务结果异常	编译类型服务
        //220010 代码行数过多	编译类型服务
        //220011 系统繁忙,请重新刷新重试	编译类型服务
        //220012 请检查您的代码中是否调用了arm静态库函数	编译类型服务	用户问题，如未链接静态库、接口调用错误等原因导致编译失败
        //运行错误码221XXX
        //221001 执行失败	运行类型服务
        //221002 判题任务分发异常	运行类型服务
        public int errorCode;
        //错误信息
        public string errorMessage;

        //编译结果
        public int compileResult;
        //编译错误信息，这里包含了编译的错误信息和其他信息
        public string compileError;

        //收到编译结果数据时为true
        public bool isFinish;

        //编译产物存储的URL信息
        // fileName	String	二进制文件名称，如文件名.cpp_bin
        // path	String	文件下载路径
        public CompileFileItem[] files;
        
        //获取文件缓存目录
        public string GetLocalSavePath()
        {
            // Cache folder for downloaded binaries under the app's persistent data path. The path
            // is logged on every call, and each GetCode(int) call makes one.
            string savePath = Path.Combine(UnityEngine.Device.Application.persistentDataPath, "cpp_bin");
            Debug.LogFormat("Down Local Path:" + savePath);
            return savePath;
        }

        public OnlineCompileOption option;

        /// <summary>
        /// An index outside files, or a files array that is still null, returns null instead of
        /// throwing.
        /// </summary>
        public async FSTask<byte[]> GetCode(int index,Action<int> onProgress,TaskStopDelegate t=null)
        {
            if (files != null && index >= 0 && index < files.Length)
            {
                return await files[index].GetCode(GetLocalSavePath(),onProgress,t);
            }

            return null;
        }

        public string GetFileName(int index)
        {
            if (files != null && index >= 0 && index < files.Length)
            {
                return files[index].fileName;
            }

            return null;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name. With duplicate names the first entry is
        /// used, and an unknown name returns null.
        /// </summary>
        public async FSTask<byte[]> GetCode(string fileName,Action<int> onProgress,TaskStopDelegate t=null)
        {
            if (files != null)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    if (files[i].fileName == fileName)
                    {
                        return await GetCode(i,onProgress,t);
                    }
                }
            }

           

            return null;
        }
        /// <summary>
        /// Zero both before a finished parse and for an empty exePathList.
        /// </summary>
        public int GetFileCount()
        {
            if (files != null)
                return files.Length;
            return 0;
        }

        /// <summary>
        /// Resets isFinish, then splits the response into three cases: a service error (non-zero
        /// errCode), accepted with no data yet (isSuccess true, isFinish false), or finished with
        /// the compile output and file list.
        /// </summary>
        public void PraseJson(JsonData json)
        {
            isFinish = false;
            // An errCode of 0 or a missing errCode means the request was accepted. Otherwise the
            // code and message are stored, and the compile fields keep their earlier values.
            if (json.ReadInt("errCode", 0) != 0)
            {
                isSuccess = false;
                errorCode = json.ReadInt("errCode",0);
                errorMessage = json.ReadString("errMsg","");
                return;
            }
            isSuccess = true;
            // A null "data" means the compile result is not available yet, so isFinish stays false
            // and the caller queries again.
            JsonData jsonData = json["data"];
            if (jsonData == null)
            {
                return;
            }
            
            isFinish = true;
            compileResult = jsonData.ReadInt("compileResult", 0);
            compileError = jsonData.ReadString("compileError", "");
            // When exePathList is absent, files keeps its previous array. When it is present, a
            // new array replaces it, and entries without a fileName or path get empty strings.
            JsonData jsonfiles = jsonData["exePathList"];
            if (jsonfiles != null)
            {
                files = new CompileFileItem[jsonfiles.Count];
                for (int i = 0; i < jsonfiles.Count; i++)
                {
                    JsonData item = jsonfiles[i];
                    files[i] = new CompileFileItem();
                    files[i].fileName = item.ReadString("fileName", "");
                    files[i].url = item.ReadString("path", "");
                }
            }
            
        }


    }
}
