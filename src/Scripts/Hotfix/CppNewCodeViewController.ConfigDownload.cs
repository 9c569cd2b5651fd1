/*
 * Shows message boxes while the web view is captured, falls back from the local compile service
 * after runtime errors, and loads grammar and debug-blacklist settings from the server. The
 * grammar fetch retries up to five times and stores the accepted JSON on the shared
 * _cppCodeCommonInfo. The debug setup replaces the blacklists held on that same object. Failures
 * are logged and turned into a default result (0, an empty string or false) instead of being
 * thrown.
 */
#region

using System;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

#endregion

namespace Scripts.Hotfix
{



public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
{
    #region MsgBox工具类

    public async FSTask<int> ShowCCMsgBoxWithWebCapture(string style, string title, string msg, string okName,
        string cancleName,
        MsgBoxType type = MsgBoxType.Ok)
    {
        // Any exception, including one from starting the capture, is logged and turns into a
        // result of 0.
        try
        {
            await UIUtil.BeginCaptureWebView(logTag);
            try
            {
                // Null arguments become empty strings before they reach the box.
                return await UIUtil.MsgBox(style ?? "", title ?? "", msg ?? "", okName ?? "", cancleName ?? "", type);
            }
            finally
            {
                // Sits in finally so the capture ends even when MsgBox throws.
                UIUtil.EndCaptureWebView(logTag);
            }
        }
        catch (Exception e)
        {
            CustomLogCC("",e.Message+"\n"+e.StackTrace);
            return 0;
        }
    }

    #endregion

    /// <summary>
    /// Only the fallback work depends on the local service being ready and enabled; the terminal's
    /// compile-type controller is updated in every case.
    /// </summary>
    private async FSTask CheckRunningError(bool isRunningError, bool isForbiden, int errCode)
    {
        if (LocalCCManager.Instance.isLocalCCReady && enableLocalCC)
        {
            if (isForbiden) // 执行到某个函数时报异常，编译服务带到版本可能与函数不适配允许本次任务过后禁用；
                PlayerPrefs.SetInt("IsForbidLocalCCEnvironment", 1);

            // The local service is stopped first and then ChangeCCWsServer is awaited, so the
            // switch happens after the service is down.
            LocalCCManager.Instance.StopService();
            await ChangeCCWsServer(false, false, true, errCode);

            if (isRunningError)
            {
                var res = await ShowCCMsgBoxWithWebCapture(MsgBoxStyle.Common,
                    LocalizationUtils.__("本地编译服务器异常"), LocalizationUtils.__("已切换为云编译服务，请重新运行程序"),
                    LocalizationUtils.__("我知道了"), "", MsgBoxType.Ok);
            }
        }

        _cppNewCodeCommonTerminal.UpdateCCTypeController(true);
    }

    #region 系统配置处理表格

    public async FSTask<string> GetGrammarJsonStringData()
    {
        var res = string.Empty;
        var requestTime = 5;
        var i = 0;
        var text = "";
        // A response counts only if it contains "noticeDict"; otherwise the loop waits 500 ms and
        // tries again. A request that throws skips the delay, so three rejected responses followed
        // by a good one cost 1500 ms of waiting.
        while (i < requestTime)
        {
            try
            {
                var grammarString =
                    await _cppCodeCommonInfo.GetJsRegexFromWebJson(_cppCodeCommonInfo.grammarJudgementUrl);

                text = grammarString;
                if (grammarString.Contains("noticeDict"))
                {
                    _cppCodeCommonInfo.grammarJsonContent = grammarString;
                    res = grammarString;
                    _jsFileStatus = true;
                    break;
                }

                await FSTask.Delay(500);
            }
            catch (Exception e)
            {
                IL2Log.LogOnline(e.Message, "CppNewCodeViewControllerGetGrammarJsonData");
            }

            i++;
        }

        // Stays empty when none of the five attempts is accepted.
        return res;
    }

    /// <summary>
    /// Returns true even when the URL is empty or no data arrives, leaving the blacklists
    /// unchanged; false only when an exception is caught.
    /// </summary>
    public async FSTask<bool> CCDebugDataInit()
    {
        try
        {
            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.debugBlackListUrl))
            {
                var data = await GetDataFromServer(_cppCodeCommonInfo.debugBlackListUrl, null, true);
                if (data != null)
                {
                    var requestJsonObj = LitJson.JsonMapper.ToObject(System.Text.Encoding.UTF8.GetString(data));
                    if (requestJsonObj.ContainsKey("varBlackList"))
                    {
                        _cppCodeCommonInfo.debugVarBlackList =
                            CCDebugParseVarBlackList(requestJsonObj["varBlackList"]);
                    }

                    if (requestJsonObj.ContainsKey("funcBlackList"))
                    {
                        // Cleared before refilling, so an empty array in the response empties the
                        // function blacklist.
                        _cppCodeCommonInfo.debugFuncBlackList.Clear();
                        foreach (var item in requestJsonObj["funcBlackList"])
                        {
                            _cppCodeCommonInfo.debugFuncBlackList.Add(item.ToString());
                        }
                    }
                }
            }

            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"[CC Debug] {e.Message} {e.StackTrace}");
            return false;
        }
    }

    #endregion
}
}
