/*
 * Opens code files into the editor, re-shows two embedded browsers, and loads grammar-check
 * settings either through JavaScript run in a browser page or from a downloaded JSON file. Opening
 * a file keeps one in-memory copy per file name and saves the current editor text before
 * switching. ResetBrowerVisible and JsFileContentIsValid each use a flag (isReseting,
 * isJsVerifyIng) so that overlapping calls do not interleave. Both grammar paths end by copying up
 * to three entries of frontRearCode into frontCode, endCode and studentCodeRetract.
 */
using System;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using FairyGUI;
using UnityEngine;
using DG.Tweening;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using System.IO;
using VeryFS.Framework.App;
using System.Linq;
using Hetu;
using Newtonsoft.Json;
using Hetu.Block;
using Hetu.IDE;
using VeryFS.BehaviorTree.Runtime;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        
        #region web验证内容

        //打开代码文件
        async FSTask OpenFile(string fileFullName)
        {
            // Only the Skulpt IDE type is handled here; for any other type this method does
            // nothing.
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                if (File.Exists(fileFullName))
                {
                    // Files are tracked by the name from GetFileName, not the full path, so two
                    // paths giving the same name share one memory entry.
                    string fileName = GetFileName(fileFullName);
                    // Opening the file that is already current skips the save and the reload.
                    if (fileName != curOpenFileName)
                    {
                        // The text being edited is stored in memory before switching, so edits
                        // survive; this is skipped when no file is open yet.
                        if (!string.IsNullOrWhiteSpace(curOpenFileName))
                        {
                            await SaveEditingStrToMem(curOpenFileName, null);
                        }

                        // The code stays empty when the file already has an open tab; it is only
                        // used to fill memory the first time.
                        string code = string.Empty;
                        if (!openCodePages.Contains(fileName))
                        {
                            // The memory copy wins over disk, and disk is read only when memory
                            // returns null. For example, the first open reads the file and caches
                            // it, and a later open returns the cached, possibly edited, text.
                            code = GetCodeFromMemByFileName(fileName);
                            if (code == null)
                            {
                                code = File.ReadAllText(fileFullName);
                                AddCodeToMemByName(fileName, code);
                            }
                        }

                        // This runs whether or not the code was loaded just now, so an already
                        // open tab is also passed to AddCodeFileList.
                        AddCodeFileList(fileName, false);
                    }
                }
                else
                {
                    // When the file no longer exists on disk, the current-file state and the file
                    // list are refreshed instead.
                    CheckCurOpenFile();
                    RefreshCodeItem();
                }
            }
        }

        async FSTask Handle_updateCode(INotification notification)
        {
            // A body that is not a string becomes null and the notification is ignored.
            string fileFullName = notification.Body as string;
            if (fileFullName != null)
            {
                await OpenFile(fileFullName);
            }
        }

        //浏览器中设置是否显示
        public async FSTask ResetBrowerVisible()
        {
            // Both null guards clear isReseting before returning, unlike the busy check below,
            // which returns without touching it.
            if (_ideBrowser == null)
            {
                Debug.LogError("ResetBrowerVisible _ideBrowser is null");
                isReseting = false;
                return; 
            }
            
            var missionBrowser = CodeCommonMission.missionContentWebBrowser;
            if (missionBrowser == null)
            {
                Debug.LogError("ResetBrowerVisible missionContentWebBrowser is null");
                isReseting = false;
                return;
            }
            
            // A call made while another reset is still waiting returns at once.
            if (isReseting)
                return;
            
            isReseting = true;
            // Both browsers are hidden first, then shown again in the loop below.
            _ideBrowser.SetVisible(false);
            missionBrowser.SetVisible(false);
            
            var succ1 = false;
            var succ2 = false;
            // Up to 100 attempts, 50 ms apart (about 5 seconds). Each browser is retried only
            // until its SetVisible returns true, so one that succeeds early is not called again.
            var retrycnt = 100;
            while (retrycnt-- > 0)
            {
                if (!succ1)
                    succ1 = _ideBrowser.SetVisible(true);
                if (!succ2)
                    succ2 = missionBrowser.SetVisible(true);
                if (succ1 && succ2)
                    break;
                await FSTask.Delay(50);
            }

            // The flag is cleared after the loop whether or not both browsers came back.
            if (!succ1 || !succ2)
                Debug.LogError($"ResetBrowerVisible timeout, succ1={succ1}, succ2={succ2}");
            
            isReseting = false;
        }
        

        //使用ResetBrowserPage进行重置页面前，未经二次验证文件，设置无效状态
        public void SetNoVerifyState()
        {
            // Clears the result flag, the cached value and the busy flag, so a later check starts
            // from a clean state.
            _jsFileStatus = false;
            _jsValueContent = "";
            isJsVerifyIng = false;
        }

        //判断jsFileContent是否有效
        async FSTask<bool> JsFileContentIsValid(EmbeddedBrowser embeddedBrowser, string jsPath, byte[] jsContent = null)
        {
            try
            {
                // Waits until no other verification is running, then claims the flag, so calls run
                // one after another.
                await FSTask.When(() => !isJsVerifyIng);
                isJsVerifyIng = true;
                // Without bytes, the page is asked to load the file by path, which is
                // JSON-serialized so it arrives as a quoted, escaped string. With bytes, the
                // content is passed as Base64, which needs no escaping inside the JavaScript
                // string literal.
                if (jsContent == null)
                {
                    IL2Log.LogOnline($"JS地址:{jsPath}");
                    embeddedBrowser?.EvaluateJavaScript($"GetJSFile({JsonConvert.SerializeObject(jsPath ?? "")})");
                }
                else
                {
                    string base64Str = Convert.ToBase64String(jsContent);
                    embeddedBrowser?.EvaluateJavaScript($"SetJSContent(\"{base64Str}\")");
                }

                // When TimeOutCheck returns true for _jsFileStatus, the flags are cleared and the
                // grammar JSON is read back through GetJSonByJs.
                if (await TimeOutCheck(() => _jsFileStatus, JS_FILE_SET_TIMEOUT, 20,
                    "InitGrammarConfig__jsFileStatus"))
                {
                    _jsFileStatus = false;
                    isJsVerifyIng = false;
                    CPPCommonInfo tempInfo = _cppCodeCommonInfo;
                    tempInfo.grammarJsonContent = await GetJSonByJs();
                }

                // Non-empty JSON is parsed, and frontRearCode entries are copied by position: 0 to
                // frontCode, 1 to endCode, 2 to studentCodeRetract. For example, a length of 2
                // leaves studentCodeRetract unchanged.
                if (!String.IsNullOrEmpty(_cppCodeCommonInfo.grammarJsonContent))
                {
                    _cppCodeCommonInfo.SetDataFromJson(_cppCodeCommonInfo.grammarJsonContent);
                    _jsFileStatus = false;

                    if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 1)
                    {
                        frontCode = _cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[0];
                    }

                    if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 2)
                    {
                        endCode = _cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[1];
                    }

                    if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 3)
                    {
                        studentCodeRetract = _cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[2];
                    }
                }
                else
                {
                    // Without JSON, each notice key is queried from the page one at a time.
                    _jsFileStatus = false;
                    string[] tempGrammarJSNoticdeDictKeys = CodeCommonInfo.GetGrammarJSNoticdeDictKeys;
                    for (int i = 0; i < tempGrammarJSNoticdeDictKeys.Length; i++)
                    {
                        string key = tempGrammarJSNoticdeDictKeys[i];
                        // The argument text looks like ("noticeDict","key"), with the key placed
                        // between escaped quotes.
                        string verifyValue = await GetJsValue(_ideBrowser, "(\"noticeDict\",\"" + key + "\")",
                            key);
                        if (!String.IsNullOrEmpty(verifyValue))
                        {
                            await _cppCodeCommonInfo.SetNoticeRegConfig(verifyValue, key, "_k=_", "_v=_");
                        }

                        // Cleared after every key, so each query starts with an empty value.
                        _jsValueContent = null;
                    }

                    // Front/rear and server code are read from the page only when no grammar JSON
                    // data exists; otherwise only an error is logged.
                    if (_cppCodeCommonInfo.grammarJsonData == null)
                    {
                        string frontEndCode = await GetJsValue(_ideBrowser, "(\"front_end_code\")",
                            "front_end_code");
                        // These three empty defaults mean that when front_end_code is missing, all
                        // three fields are reset to empty.
                        string[] tempFrontRears = new string[] { "", "", "" };
                        if (!String.IsNullOrEmpty(frontEndCode))
                        {
                            tempFrontRears =
                                await _cppCodeCommonInfo.SetFrontRearCodeConfig(frontEndCode, "_k=_", "_v=_");
                        }

                        //前后代码处理
                        if (tempFrontRears.Length >= 1) frontCode = tempFrontRears[0];
                        if (tempFrontRears.Length >= 2) endCode = tempFrontRears[1];
                        if (tempFrontRears.Length >= 3) studentCodeRetract = tempFrontRears[2];
                        //服务器连接
                        string serverContactCode = await GetJsValue(_ideBrowser, "(\"server_contact_code\")",
                            "server_contact_code");
                        if (!String.IsNullOrEmpty(serverContactCode))
                        {
                            // The parsed server code is assigned through a local reference to
                            // CPPRegConfig.
                            CPPRegConfig tempCPPRegConfig = _cppCodeCommonInfo.CPPRegConfig;
                            tempCPPRegConfig.serverContactCode =
                                await _cppCodeCommonInfo.SetConcatServerCodeConfig(serverContactCode, "_k=_", "_v=_");
                        }
                    }
                    else
                    {
                        Debug.LogError("CppCodeView->InitGrammarConfig->浏览器获取GetVerifyValue超时走Json了");
                    }
                }

                isJsVerifyIng = false;

                // The catch block also returns true, and the finally block below clears all three
                // fields after either return.
                return true;
            }
            catch (Exception e)
            {
                isJsVerifyIng = false;
                Debug.LogError("语法判定文件解析异常->" + e);
                return true;
            }
            finally
            {
                _jsValueContent = null;
                _jsFileStatus = false;
                isJsVerifyIng = false;
            }
        }

        //利用语法判定js文件，初始化语法判定配置
        public async FSTask<bool> InitGrammarConfig(string url, string jsPath, string ideType)
        {
            try
            {
                // The shown body does not read the url, jsPath or ideType parameters; the address
                // comes from grammarJudgementUrl.
                _cppCodeCommonInfo.InitRegConfigFromJSFile();
                byte[] jsContent = null;

                string jsJudgeUrl = _cppCodeCommonInfo.grammarJudgementUrl;
                // A .txt or .js address is rewritten to its JSON form, for example rules.js
                // becomes rules-v0.json. Replace changes every occurrence in the string, not only
                // the ending.
                if (jsJudgeUrl.EndsWith(".txt"))
                {
                    jsJudgeUrl = jsJudgeUrl.Replace(".txt", "-v0.json");
                }

                if (jsJudgeUrl.EndsWith(".js"))
                {
                    jsJudgeUrl = jsJudgeUrl.Replace(".js", "-v0.json");
                }

                // Appending the current tick count makes each request address different, for
                // example rules-v0.json?t=638000000000000000.
                jsJudgeUrl = string.Format("{0}?t={1}", jsJudgeUrl, DateTime.Now.Ticks);

                byte[] jsBytes = await GetContentFromServer(jsJudgeUrl, null, true);
                jsContent = jsBytes;
                if (jsContent != null)
                {
                    // The bytes are decoded with BOM handling, and H5 support is flagged when the
                    // text contains the createIframe marker.
                    string jsStr = IL2CppUtility.GetEncodingBOMStr(jsContent);
                    _cppCodeCommonInfo.isSupportH5 =
                        IL2CppUtility.IsContaintsTargetStr(jsStr, "walnut_webview.createIframe(");
                    if (!String.IsNullOrWhiteSpace(jsStr))
                    {
                        if (!String.IsNullOrEmpty(jsStr))
                        {
                            // The same positional copy of frontRearCode as in JsFileContentIsValid
                            // follows.
                            _cppCodeCommonInfo.SetDataFromJson(jsStr);
                            if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 1)
                            {
                                frontCode = _cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[0];
                            }

                            if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 2)
                            {
                                endCode = _cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[1];
                            }

                            if (_cppCodeCommonInfo.codeCommonRegConfig.frontRearCode.Length >= 3)
                            {
                                studentCodeRetract = _cppCodeCommonInfo.codeCommonRegConfig.frontRearCode[2];
                            }

                            // True is returned only when content was downloaded, is not blank and
                            // was parsed; a null download or blank text falls through to false.
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during download or parsing is logged and reported as false.
                Debug.LogError("语法判定文件解析异常->" + e);
                return false;
            }

            return false;
        }


        #endregion
    }
}
