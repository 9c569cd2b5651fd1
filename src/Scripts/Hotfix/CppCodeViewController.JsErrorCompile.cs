/*
 * Handles C++ homework submission, checks whether the user's code has changed, and shows JS engine
 * compile or runtime errors in the OJ terminal. Both submission entry points raise isOJCompileIng
 * while they work and lower it when they finish. JsErrorOJCode extracts an error message only for
 * runtime or untyped errors. It then switches ideType to OJ for the duration of RunJSErrorOJCode
 * and restores the previous ideType in a finally block. The classes at the end are plain
 * containers for parsed error results.
 */
using Common;
using FairyGUI;
using Newtonsoft.Json;
using Scripts.Application;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Dravilix.Morton3D.Player;


namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Builds a fresh commit-parameter builder, marks it as save type 1 with an AutoSave event,
        /// and stops the current run. It then awaits SubmissionCode, and isOJCompileIng is cleared
        /// only after that await completes.
        /// </summary>
        async FSTask OnClickBtnHomeWork()
        {
            SendSubmitEmptyHomework();
            isOJCompileIng = true;
            ClearCachedAnswerParamBuilder();
            AnswerBuildParam.Builder commitAnswerParamBuilder = QueryCachedCommitAnswerParamBuilder(true);
            commitAnswerParamBuilder.SetSaveType(1);
            commitAnswerParamBuilder.SetCommitEventType(EventBuilder.EventType.AutoSave);
            StopRun(false);
            await SubmissionCode();
            isOJCompileIng = false;
        }

        /// <summary>
        /// Sets the flag and clears the cached builder before delegating. The delegated call
        /// repeats both steps and already resets the flag on completion.
        /// </summary>
        async FSTask WindowGetCurProblemGard()
        {
            isOJCompileIng = true;
            ClearCachedAnswerParamBuilder();
            await OnClickBtnHomeWork();
            isOJCompileIng = false;
        }

        /// <summary>
        /// Skulpt IDEs use IsCodeChanged. Other IDEs compare the editor text with the saved draft,
        /// or with the server's default code when there is no draft. For example, with no draft and
        /// an editor that still holds the server default, the result is false.
        /// </summary>
        public async FSTask<bool> GetUserDraftCodeTipsFlag()
        {
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                return await IsCodeChanged();
            }
            else
            {
                string codeContent = await GetEditorString();
                bool isChagned;
                if (string.IsNullOrEmpty(userDraftCode))
                {
                    isChagned = !defaultCodeFromServer.Equals(codeContent);
                }
                else
                {
                    isChagned = !userDraftCode.Equals(codeContent);
                }

                return isChagned;
            }
        }

        /// <summary>
        /// Saving first makes the workspace directory hash reflect the current editor contents
        /// before it is compared with _workspaceHash.
        /// </summary>
        public async FSTask<bool> GetSourceCodeChangedTipsFlag()
        {
            await SaveCodeToFile();
            string path = ProjectPath + workspace;
            string curHashString = FileSystemOperationUtils.GetDirectoryHashString(path);
            return curHashString != _workspaceHash;
        }

        /// <summary>
        /// When errorInfo is neither "runtime" nor empty, tempErrorMsg stays null and
        /// RunJSErrorOJCode receives no extracted message.
        /// </summary>
        async void JsErrorOJCode(string jsonData, string errorInfo)
        {
            IL2Log.LogOnline("window.GetCPPErrorType()" + errorInfo, TAG);
            string tempErrorMsg = null;
            if (errorInfo == "runtime" || string.IsNullOrEmpty(errorInfo))
            {
                if (jsonData != null && jsonData.Length > 0)
                {
                    string jsonDataStr = jsonData.ToString();
                    IL2Log.LogOnline(jsonDataStr, TAG);
                    string warningErrorPrex = jsonDataStr;

                    // Searches the text with a line:column pattern. If nothing is extracted, the
                    // whole raw error text is used as the message.
                    tempErrorMsg = CheckSystemError(warningErrorPrex, new string[] { "(\\d+):(\\d+)" }, true);
                    if (string.IsNullOrEmpty(tempErrorMsg))
                    {
                        tempErrorMsg = warningErrorPrex;
                    }
                }
                else
                {
                    tempErrorMsg = null;
                    IL2Log.LogError("GetCPPErrorType jsonData 为空，无法提取错误信息", TAG);
                }
                IL2Log.LogOnline("window.GetCPPErrorType()-tempErrorMsg=" + tempErrorMsg, TAG);
            }



            // Remembered so that the finally block can restore the IDE type after the temporary
            // switch to OJ, even if the run throws.
            PythonSoftIdeType oldIDE = _cppCodeCommonInfo.ideType;
            try
            {

                _ojRunOutputCom.visible = true;
                _ojRunStateContrl.selectedIndex = (int)OjState.Terminal;
                _output_area_input.SetSelectedPage("js_input");
                PrintToTerminal("编译中...");  //添加一条状态
                _codeInputAreaController.SetSelectedPage("none");

                _cppCodeCommonInfo.ideType = PythonSoftIdeType.OJ;
                string runJSCode = curRunStudentCodeStr;
                int skip = 0;

                // Without a regex config, the student code runs unchanged with a skip of 0. With
                // one, the code is concatenated with the server code, and skip is set by reference
                // to be passed along to RunJSErrorOJCode.
                if (_cppCodeCommonInfo.CPPRegConfig != null)
                {
                    //跟踪照原来拼接检索字符进行查是否有main,跳过数量为sojsOnlineFunc长度，修改跳过数量为正则得到数量

                    runJSCode = IL2CppUtility.ConcatCode(curRunStudentCodeStr, _cppCodeCommonInfo.CPPRegConfig.frontCode.Count, _cppCodeCommonInfo.CPPRegConfig.serverContactCode, ref skip);
                    IL2Log.LogOnline("拼接代码内容->\n" + runJSCode);
                }
                // Whether it succeeds or not, the callback stops the run without the option that
                // StopRun(true) would enable.
                await RunJSErrorOJCode((isSuccess) => { StopRun(false); }, curRunStudentCodeStr, runJSCode, skip, true, tempErrorMsg);
                CalculateOJListHeight();
                runJSCode = null;

            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
            finally
            {
                { isOJCompileIng = false; _cppCodeCommonInfo.ideType = oldIDE; SetWebH5Visiable(false); UpdateStageTurtleTerminalViewSize(); }
            }

            IL2Log.LogOnline("JS引擎报错->类型->" + errorInfo, TAG);
            IL2Log.LogOnline("JS引擎报错->提取->" + tempErrorMsg, TAG);
        }
    }

    public partial class OJParserErrorResult
    {
        /// <summary>
        /// Both strings start empty rather than null, while ParsedErrors starts null until it is
        /// assigned.
        /// </summary>
        public string Info = string.Empty;
        public string Info_SourceContent = string.Empty;
        public List<ParsedError> ParsedErrors;
    }

    public class ParsedError
    {
        public int LineNumber { get; set; }

        public int ColumnNumber { get; set; }

        public string WarningMsgStrs { get; set; }

        public string TranslateLaterStrs { get; set; }
    }

    public class LineItem
    {
        public string LineNumber { get; set; }

        public string LineData { get; set; }
    }
}
