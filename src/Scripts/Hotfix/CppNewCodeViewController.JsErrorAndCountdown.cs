/*
 * Handles a C++ run that fails inside the page's JS engine, and the countdown after a level is
 * passed. CheckSystemError pulls a short message out of the error text, builds the code to resend
 * (adding configured front code when a regex config exists) and reruns it through
 * RunJSErrorOJCode; its finally block clears the compiling flag and hides the web page. Each reset
 * handler checks and sets its own flag, so while that flag stays true a repeated reset message
 * does nothing. DoCountDown wraps its work in Start_SW/Stop_SW and, unless a message box is
 * already up, waits on one of three endings before closing the box and finishing the question as
 * passed.
 */
using Cysharp.Threading.Tasks;
using Scripts.Application;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using System;
using System.Linq;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine.EventSystems;
using UnityEngine;
using VeryFS.Utilities.Async;
using VeryFS;
using DG.Tweening;
using UnityEngine.Video;
using UnityEngine.Networking;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        //初始化数据
        #region 初始化数据
        private string tempErrorMsg;

        /// <summary>
        /// The controller itself, under the name this part's JS-engine error handling reads its
        /// run state through.
        /// </summary>
        private CppNewCodeViewController _cppNewCommonController => this;

        /// <summary>
        /// Handles a JS-engine error once the page has told its kind: errorInfo is the kind that
        /// window.GetCPPErrorType() answered, jsonData the error text that window.SetError sent.
        /// </summary>
        async void CheckSystemError(string errorInfo, string jsonData)
        {
            IL2Log.LogOnline("window.GetCPPErrorType()" + errorInfo, TAG);
            // The pattern matches a digits:digits pair such as "12:5" in the error text; the
            // result may be null or empty when nothing matches.
            var find = await _cppNewCommonController.CheckSystemError(jsonData.ToString(), new string[] { "(\\d+):(\\d+)" }, true);
            tempErrorMsg = find;
            // With no extracted message, the raw error text is kept, so tempErrorMsg is empty only
            // if jsonData itself is.
            tempErrorMsg = string.IsNullOrEmpty(tempErrorMsg) ? jsonData.ToString() : tempErrorMsg;
            IL2Log.LogOnline("window.GetCPPErrorType()-tempErrorMsg=" + tempErrorMsg, TAG);
            try
            {
                // The flag stays true for the whole rerun; the finally block resets it whether the
                // rerun succeeds or throws.
                _cppNewCommonController.isOJCompileIng=true;
                var newCppContent = _cppNewCommonController.curRunStudentCodeStr;
                // Without a regex config, newCppContent stays equal to the student code and
                // addCodeLength stays 0.
                var addCodeLength = 0; 
                if (_cppNewCommonController._cppCodeCommonInfo.CPPRegConfig != null)
                {
                    // ConcatCode fills addCodeLength by ref; that count travels with the joined
                    // code to RunJSErrorOJCode, with the unjoined student code passed alongside.
                    newCppContent = IL2CppUtility.ConcatCode(_cppNewCommonController.curRunStudentCodeStr, _cppNewCommonController._cppCodeCommonInfo.CPPRegConfig.frontCode.Count, _cppNewCommonController._cppCodeCommonInfo.CPPRegConfig.serverContactCode, ref addCodeLength);
                    IL2Log.LogOnline("拼接代码内容->\n" + newCppContent, TAG);
                }
                await _cppNewCommonController.RunJSErrorOJCode((isSuccess) =>
                {
                    // The run is stopped whatever isSuccess reports.
                    _cppNewCommonController.StopRun(false);
                }, _cppNewCommonController.curRunStudentCodeStr, newCppContent, addCodeLength, true, tempErrorMsg);
                newCppContent = null;
            }
            catch (Exception e)
            {
                // The terminal shows the extracted message when there is one, otherwise a default
                // prompt asking the user to check the code and retry.
                var logInfo= string.IsNullOrEmpty(tempErrorMsg)? "代码执行异常，请检查代码后重试" :tempErrorMsg;
                _cppNewCommonController.onPrintTerminal.Invoke(logInfo, true);
                IL2Log.LogError(e.ToString(), TAG);
                logInfo = null;
            }finally
            {
                _cppNewCommonController.isOJCompileIng = false;
                _cppNewCommonController.SetWebH5Visiable(false);
            }
            IL2Log.LogOnline("JS引擎报错->类型->" + errorInfo, TAG);
            IL2Log.LogOnline("JS引擎报错->提取->" + tempErrorMsg, TAG);
            find = null;
        }

        //C模拟器点击重新加载时处理
        public bool isWebH5Kill = false;
        private void _windows_on_reset_message(string x)
        {
            if (isWebH5Kill == false)
            {
                isWebH5Kill = true;
                // Finishing the run before hiding the page means a reload from the C emulator ends
                // the current run rather than leaving it pending.
                ExcutePythonFinish();
                SetWebH5Visiable(false);
            }
        }

        public bool isKillRet = false;
        private async void window_on_local_reset(string x)
        {
            if (isKillRet == false)
            {
                // Same one-shot handling as the emulator reload, but tracked by its own flag for
                // local resets.
                isKillRet = true;
                ExcutePythonFinish();
                SetWebH5Visiable(false);
            }
        }
        #endregion
        #region 倒计时
        //通关弹弹框倒计时
        protected async FSTask DoCountDown(bool isHomework)
        {
            Scripts.Hotfix.Proxies.CourseProxy.Start_SW();
            try
            {
                // A box already shown is closed at once and the method returns without calling
                // FinishQuestion; Stop_SW is called here because this path skips the end of the
                // method.
                if (_hasMsgBoxShown)
                {
                    Facade.SendNotification("EVT_POPUP_MSGBOX_CLOSE");
                    msgbox.visible = false;
                    msgbox.alpha = 1;
                    this.DestroySpine();
                    Scripts.Hotfix.Proxies.CourseProxy.Stop_SW();
                    return;
                }
                GTextField countDown = msgbox.GetChild("countdown").asTextField;
                ScratchViewController.ISCOUNTDOWNING = true;
                LessonProxy tint = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                LessonLevelUnitData unitData = tint.model.learningUnit?.lessonLevelUnitData;
                // The gold check here goes through the lesson proxy, while the next branch asks
                // the unit data itself.
                if (unitData != null && tint.IsGoldRewardUnit(unitData))
                {
                    bool goldFinish = false;
                    LessonUnitUser unitUser = unitData.unitUser;
                    GoldRewardDataItem goldRewardData = null;
                    if (unitUser != null)
                    {
                        goldRewardData = tint.model.GetGoldRewardData(unitUser.subjectId, unitUser.classId, unitUser.templateId, unitUser.courseId, unitUser.unitId);
                    }
                    msgbox.alpha = 0;
                    // This branch reads the _isHomework field, not the isHomework argument.
                    if (!_isHomework)
                    {
                        this.CheckAndShowGold(_courseProxy.CurQuestion, this,
                            async () =>
                            {
                                goldFinish = true;
                                await FSTask.Delay(1000); //多停1秒方便看到金币结算界面
                            });
                    }
                    else
                    {
                        this.ShowQuestionFinish(
                            async () =>
                            {
                                goldFinish = true;
                                await FSTask.Delay(1000);
                            });
                    }
                    int totalMillis = 3000;
                    // The loop runs while gold is unfinished or time remains, so it waits at least
                    // 3000 ms and then until goldFinish is set: if settlement ends at 1200 ms it
                    // exits at 3000 ms, if at 4500 ms it exits near 4500 ms, with no upper limit.
                    while (!goldFinish || totalMillis > 0)
                    {
                        await FSTask.Delay(100);
                        totalMillis -= 100;
                    }
                    Facade.SendNotification("EVT_POPUP_MSGBOX_CLOSE");

                    ScratchViewController.ISCOUNTDOWNING = false;
                    msgbox.visible = false;
                    msgbox.alpha = 1;
                    this.DestroySpine();
                    FinishQuestion(FinishType.FinishType_Pass);
                }
                else if (unitData != null && unitData.IsGoldRewardUnit())
                {
                    msgbox.alpha = 0;
                    // The popup call is awaited, so the box closes only after the
                    // challenge-complete window has finished.
                    await Facade.ShowWindowAsync("PopupChallengeComplete.Morton", new object[] { new PopupChallengeCompleteArgs(null,isHomework) });
                    Facade.SendNotification("EVT_POPUP_MSGBOX_CLOSE");

                    ScratchViewController.ISCOUNTDOWNING = false;
                    msgbox.visible = false;
                    msgbox.alpha = 1;
                    this.DestroySpine();
                    FinishQuestion(FinishType.FinishType_Pass);
                }else
                {
                    //倒计时
                    countDown.asTextField.text = "3秒后进入下一关";
                    await FSTask.Delay(2000);
                    countDown.asTextField.text = "2秒后进入下一关";
                    await FSTask.Delay(1000);
                    countDown.asTextField.text = "1秒后进入下一关";
                    await FSTask.Delay(1000);
                    Facade.SendNotification("EVT_POPUP_MSGBOX_CLOSE");

                    ScratchViewController.ISCOUNTDOWNING = false;
                    msgbox.visible = false;
                    msgbox.alpha = 1;
                    this.DestroySpine();
                    FinishQuestion(FinishType.FinishType_Pass);
                }
            }
            catch (Exception e)
            {
                // Any error in the countdown still clears the countdown flag, resets the box and
                // passes the question, so the user is moved on rather than stuck.
                Debug.LogErrorFormat("倒计时出错 {0}，直接跳关", e);
                ScratchViewController.ISCOUNTDOWNING = false;
                msgbox.visible = false;
                msgbox.alpha = 1;
                this.DestroySpine();
                FinishQuestion(FinishType.FinishType_Pass);
                Scripts.Hotfix.Proxies.CourseProxy.Stop_SW();
            }
            Scripts.Hotfix.Proxies.CourseProxy.Stop_SW();
        }
        #endregion
    }
}
