/*
 * Records the outcome of one C++ code run: its run state, the message type telling where it ended,
 * and the error text. SetData fills all three, wraps the error text as JSON when the state is
 * Error, and adds to the wrong-answer counters on a CPPNewCommonInfo. It returns the same instance
 * so calls can be chained. GetErrorType maps the message type onto the run-result error kind, and
 * Reset clears the state, the type and the text.
 */
using LitJson;
using System;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Cpp错误类型
    /// </summary>
    public class CppCodeRunInfo
    {
        /// <summary>The URL of the plot image that the run drew.</summary>
        public string plotPixMap;

        /// <summary>
        /// 错误类型
        /// </summary>
        private CppCodeMessageType _cppCodeMessageType;
        public CppCodeMessageType cppCodeMessageType { get { return _cppCodeMessageType; } }


        /// <summary>
        /// 消息类型
        /// </summary>
        private CppCodeRunState _cppCodeRunState;
        public CppCodeRunState cppCodeRunState
        {
            get { return _cppCodeRunState; }
        }


        /// <summary>
        /// 错误内容
        /// </summary>
        private string _errorInfo = string.Empty;
        public string ErrorInfo { get { return _errorInfo; } }



        /// <summary>
        /// Reads the same field as cppCodeMessageType under a second name.
        /// </summary>
        public CppCodeMessageType CodeMessageType => _cppCodeMessageType;

        /// <summary>
        /// The message type is left at its enum default here, whereas Reset sets Normal explicitly.
        /// </summary>
        public CppCodeRunInfo()
        {
            _cppCodeRunState = CppCodeRunState.None;
            _errorInfo = string.Empty;
        }

        public CppCodeRunInfo SetData(CodeCommonInfo codeCommonInfo, CppCodeRunState cppCodeRunState, string errorInfo, CppCodeMessageType cppCodeMessageType)
        {
            _cppCodeRunState = cppCodeRunState;
            try
            {
                // 0x20; 0x0; 是Unity展示Debuglog打印日志过滤掉的,错误信息会错乱,OJ之前过需要json文件件handler.py里面的处理了
                // 不能放在ErrorInfo里面处理, 会影响 是否报错判断
                if (!string.IsNullOrEmpty(errorInfo))
                {
                    // The cleanup runs before the Error check, so both the plain text and the
                    // JSON-wrapped text carry the cleaned string.
                    errorInfo = IL2CppUtility.ReplaceTargetStr(errorInfo, "[^|^]", "");
                }

                // Other states keep the text as it is. In the Error state it becomes JSON with the
                // message type name as step and the text as detail; for example, CompileError with
                // "x" gives {"step":"CompileError","detail":"x"}.
                if (cppCodeRunState != CppCodeRunState.Error)
                {
                    _errorInfo = errorInfo;
                }
                else
                {
                    JsonData errorData = new JsonData
                    {
                        ["step"] = cppCodeMessageType.ToString(),
                        ["detail"] = errorInfo,
                    };
                    _errorInfo = errorData.ToJson();
                }
                _cppCodeMessageType = cppCodeMessageType;

                if (codeCommonInfo != null)
                {
                    // Counters change only for a CPPNewCommonInfo, whatever the run state. Normal,
                    // both regex types, ScratchOutput and CombineError change nothing.
                    if(codeCommonInfo is CPPNewCommonInfo newCommon)
                    {
                        switch (cppCodeMessageType)
                        {
                            case CppCodeMessageType.Normal:
                                break;
                            case CppCodeMessageType.JSEngineOutput:
                            case CppCodeMessageType.JSEngineError:
                            case CppCodeMessageType.ScratchError:
                                newCommon.StageJsWrongNumber++;
                                break;
                            case CppCodeMessageType.RegexBeforePlayError:
                                break;
                            case CppCodeMessageType.RegexAfterPlayError:
                                break;
                            // OJError counts as a compile error in OJ run mode or JS-to-OJ mode
                            // and as a judge error otherwise. CCError below is the reverse: it
                            // counts a judge error only when IsJsCCScratchUseOJJudgingValid is
                            // true.
                            case CppCodeMessageType.OJError:
                                //一问题多报错 修改为舞台运行报的错打点（稳定性要求）
                                if (newCommon.isOjRunMode || newCommon.isJsToOjmode)
                                {
                                    newCommon.CompileWrongNumber++;
                                }
                                else
                                {
                                    newCommon.JudgeWrongNumber++;
                                }
                                break;
                            case CppCodeMessageType.ScratchOutput:
                                break;
                            case CppCodeMessageType.CombineError:
                                break;
                            case CppCodeMessageType.CCError:
                                if (newCommon.IsJsCCScratchUseOJJudgingValid)
                                {
                                    newCommon.JudgeWrongNumber++;
                                }
                                else
                                {
                                    newCommon.CompileWrongNumber++;
                                }
                                break;
                            case CppCodeMessageType.CompileError:
                                newCommon.CompileWrongNumber++;
                                break;

                        }
                    }

                }

            }
            catch (Exception e)
            {
                // Failures are only logged. Fields assigned before the exception keep their new
                // values, and the instance is still returned.
                IL2Log.LogError(e.Message, "CodeCommonInfo-SetData");
            }


            return this;
        }

        /// <summary>
        /// 将错误类型转换违堂堂运行结果类型
        /// </summary>
        public Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType GetErrorType()
        {
            // Both regex failures map to errorReg, every other failing type to notErrorReg, and
            // Normal to None. ScratchOutput and any value not listed fall through to the default,
            // None.
            switch (_cppCodeMessageType)
            {
                case CppCodeMessageType.Normal:
                    return Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.None;
                case CppCodeMessageType.JSEngineOutput:
                case CppCodeMessageType.JSEngineError:
                case CppCodeMessageType.OJError:
                case CppCodeMessageType.ScratchError:
                case CppCodeMessageType.CombineError:
                case CppCodeMessageType.CCError:
                case CppCodeMessageType.CompileError:
                    return Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.notErrorReg;
                case CppCodeMessageType.RegexBeforePlayError:
                case CppCodeMessageType.RegexAfterPlayError:
                    return Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.errorReg;
                default:
                    return Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType.None;
            }
        }

        /// <summary>
        /// Puts the object back to a None state with Normal type and empty text, so the same
        /// instance can be reused for the next run.
        /// </summary>
        public void Reset()
        {
            _cppCodeRunState = CppCodeRunState.None;
            _cppCodeMessageType = CppCodeMessageType.Normal;
            _errorInfo = string.Empty;
        }
    }

}
