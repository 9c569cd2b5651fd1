using System;
using FairyGUI;
using Dravilix.Morton3D;
using Scripts.Hotfix.LiveCourseMorton;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using static Dravilix.Morton3D.Player.EventBuilder;
using CodeQuestionTemplate = Scripts.Hotfix.CodeQuestionTemplate;
using GamePlayTemplate = Dravilix.Morton3D.Player.GamePlayTemplate;
using EventType = Dravilix.Morton3D.Player.EventBuilder.EventType;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {

        /// <summary>
        /// Handles a passing run. Share nodes, exam papers and teacher mode only show the result
        /// and commit nothing.
        /// </summary>
        public async FSTask ClickRunResultPass()
        {
            if (_courseProxy.IsInShareNode() || IsExamPaper() || _cppCodeCommonInfo.isTeacherMode)
            {//演示模式下，只把运行结果显示出来，并不会向服务端提交结果;
                return;
            }

            //打印提示语;
            if (_isEditHomework)
            {
                PrintToTerminal("运行通过！不要忘记点击提交作业按钮哦~");
                return;
            }

            CodeQuestionTemplate codeQuestionTemplate = _courseProxy.CurQuestion?.template as CodeQuestionTemplate;
            if (codeQuestionTemplate != null) codeQuestionTemplate.SuccessTimes++;
            // The pass is marked as isRight = 1 in the unit learning info before the save, so the
            // save already carries the passing state.
            _courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(_courseProxy.LearningProxy.ChapterId, _courseProxy.LearningProxy.CurrentCalculusId, "isRight", true).value = 1;
            
            // The save goes first so that the builder below reuses the cached answer builder the
            // save just filled.
            await SaveAsync(false, "AutoSave", true, "");

            var editorCodes = await GetEditorString();
            var answerParamBuilder = QueryCachedCommitAnswerParamBuilder();
            
            answerParamBuilder.SetIsRight(1);
            answerParamBuilder.SetErrorInfo("");
            answerParamBuilder.SetRunErrorType(RunCodeErrorType.None);
            answerParamBuilder.SetCodeBlockCount(editorCodes);
            
            if (!String.IsNullOrEmpty(_cppCodeCommonInfo.projectExtendJson))
            {
                var projectExtendJsonString = await GetEditableData();
                answerParamBuilder.SetEditableData(projectExtendJsonString,
                    _cppCodeCommonInfo.projectExtendJsonMD5, null);
            }else{
                answerParamBuilder.SetEditableData("","",null);
            }

            await UIUtil.BeginCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
            
            Facade.SendNotification(HotEvents.EVT_PYTHON_HIDE_FILESYSTEM_TREE);
           
            SendPassSensor();
            OnCodeResultPass();
            
            ShowResultSuccess();

            FairyGUI.Stage.inst.SetFocus(GRoot.inst.displayObject, true);
        }
        /// <summary>
        /// Handles a pass/fail report from the judging page. "过关" means pass, and "没过关" or "失败"
        /// means fail.
        /// </summary>
        public async FSTask HandleMagicPythonNotice(string statusStr, string msgStr)
        {
            IL2Log.LogOnline($"HandleMagicPythonNotice->{statusStr}->{msgStr}", TAG);
            
            if (CheckSpecialMagic(statusStr, msgStr, "stage.param"))
            {
                return;
            }
            
            bool isPass = statusStr == "过关";
            int isRight = GetIsRightStatus(isPass);
            
            var answerParamBuilder = QueryCachedCommitAnswerParamBuilder();
            

            // A builder that already has a result was left over from an earlier report. It is
            // logged and then overwritten.
            if (answerParamBuilder.IsRight != -1)
            {
                Debug.LogError($"[46013] 查询到已有状态的Builder: {answerParamBuilder.IsRight}");
            }

            //需要记录的类型;Py ，JS Coding ，Scratch ，GPT， Js，Cpp, Cs
            answerParamBuilder.SetIsRight(isRight);
            if (!isPass)
            {
                // The failure detail is sent as JSON, for example
                // {"step":"result","detail":msgStr}.
                var errorInfo = new LitJson.JsonData
                {
                    ["step"] = "result",
                    ["detail"] = msgStr
                };
                answerParamBuilder.SetErrorInfo(errorInfo.ToJson());
                answerParamBuilder.SetRunErrorType(RunCodeErrorType.notErrorReg);
            }
            else
            {
                answerParamBuilder.SetErrorInfo("");
                answerParamBuilder.SetRunErrorType(RunCodeErrorType.None);
            }

            if (!String.IsNullOrEmpty(_cppCodeCommonInfo.projectExtendJson))
            {
                var projectExtendJsonString = await GetEditableData();
                answerParamBuilder.SetEditableData(projectExtendJsonString,
                    _cppCodeCommonInfo.projectExtendJsonMD5, null);
            }

            // Exam papers and free-creation projects are not auto-saved on a result.
            if (!IsExamPaper() && !_cppCodeCommonInfo.isFreeCreation)
                await SaveAsync(false, "AutoSave", true, "");

            // OJ-style judging handles the result itself. The pass popup and error box below are
            // not used for it.
            if (_cppCodeCommonInfo.IsJsCCScratchUseOJJudgingValid)
            {
                OnCppJsExJudgingScratchEnd(statusStr, msgStr);
                return;/*统一从OJ格式输出的，请不要使用以下处理*/
            }
            if (statusStr == "过关")
            { 
                ExcutePythonFinish();

                StopRun(false);
                await ShowPass();
                
                // The answer is committed only after the pass popup has finished showing.
                TryCommitCurrentQuestionAnswer(answerParamBuilder, true);
            }
            else if (statusStr == "没过关" || statusStr == "失败")
            {
                CombineErrorToTerminalAndErrorBox(msgStr);
            }
            
        }

        /// <summary>
        /// The callback runs only for Skulpt. Other IDE types read the editor but do nothing with
        /// it.
        /// </summary>
        public async FSTask AddCodeToCurTab(string fileName, Action callBack)
        {
            var editorCodes = await GetEditorString();
        
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                AddCodeToMemByName(fileName, editorCodes);
                
                callBack?.Invoke();
            }
        }

    }
}
