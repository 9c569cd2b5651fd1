/*
 * Partial controller code for the C++/Python IDE view. It moves code between the embedded editor
 * browser and the app, and downloads project or content bytes through an optional local disk
 * cache. It also handles homework submission and starts the first-run tutorial. Browser calls go
 * through EvaluateJavaScript callbacks. The async methods then poll a flag or a timeout check,
 * because the editor answers asynchronously. GetEvalSource turns the editor code into a script
 * file in the cache folder and hands that file's path to its callback.
 */
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CppNew;
using static Dravilix.Morton3D.Player.EventBuilder;
using Newtonsoft.Json;
using Scripts.Application;
using SFB;
using System;
using System.IO;
using System.IO.Compression;
using FairyGUI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using DG.Tweening;
using File = System.IO.File;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController,ICodeIdeViewController
    {
        /// <summary>
        /// 独立获取代码转化JS
        /// </summary>
        /// <param name="isRun"></param>
        /// <param name="errorMsg">错误信息,用于数据上报</param>
        /// <param name="isJsToOJMode">是否进行js转化为oj了模式的优化</param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public async FSTask GetEvalSource(bool isRun, string errorMsg, bool isJsToOJMode, System.Action<string, bool, bool> callback)
        {
            string info = string.Empty;
            bool isError = false;
            bool isRegexError = false;
            bool isNeedConvert = false;

            GetCodes((codes) =>
            {
                string data = codes;
                // If the editor returns null or empty code, the callback gets info instead of a
                // path, so callers must check the flags or the string before treating it as a
                // file.
                if (string.IsNullOrEmpty(data))
                {
                    LogUtils.Error($"获取代码错误:{info}");
                    callback?.Invoke(info, isError, isRegexError);
                    return;
                }
                if (isRegexError)
                {
                    //正则表达式错误
                    LogUtils.Error($"正则表达式验证错误:{info}");
                    callback?.Invoke(info, isError, isRegexError);
                    return;
                }

                var path = "";
                Debug.LogError("GetEvalSource接口路径:" + _cppNewPlayerProxy.RequestDataProcessor.GetGenerateTabUrl());
                // Each call writes to the same fixed file name in the cache folder, so a later
                // call overwrites the script produced by an earlier one.
                path = Path.Combine(CppNewConstDefine.CppNewCachePath ,CppNewConstDefine.CppNewEvalJSRunFile);

               
                // isNeedConvert is passed in as false and is only read again for the report below.
                string content = Interpreter.Instance.EvalSource(_cppCodeCommonInfo.kernal, data, isNeedConvert, isJsToOJMode);

                if (content == null)
                {
                    // When no content is returned, an empty file is still written, so the
                    // callback always receives an existing path.
                    content = "";
                }

                CppNewUtils.LogReport($"代码转化状态isReport:{isNeedConvert} 是否成功isSuccessed:{true} ");

                // The callback fires only after the write, so the path it receives always points
                // to a file that holds the latest result.
                File.WriteAllText(path, content);
                callback?.Invoke(path, isError, isRegexError);
            });
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="ur"></param>
        /// <param name="resetDefaultUrl"></param>
        /// <param name="useLocalCache"></param>
        /// <returns></returns>
        public async FSTask<byte[]> GetDataFromServer(string ur, string resetDefaultUrl = null, bool useLocalCache = true)
        {
            byte[] fromServerdata = null;
            if (string.IsNullOrEmpty(ur))
            {
                IL2Log.LogOnline(" GetDataFromServer url is null", TAG);
                return null;
            }
            try
            {
                // A null result with no fallback URL shows a message box and goes round again, so
                // this loop can repeat until the network recovers or the dialog returns 0.
                while (fromServerdata == null)
                {
                    fromServerdata = null;
                    if (useLocalCache)
                        fromServerdata = PythonSoftUtil.CheckLocalFIle(CppNewConstDefine.CppNewCachePath, ur);
                    if (fromServerdata == null)
                    {
                        fromServerdata = await PythonSoftUtil.DownloadProject(ur);

                        if (useLocalCache)
                            if (fromServerdata != null)
                                PythonSoftUtil.WriteFileCacheToDisk(CppNewConstDefine.CppNewCachePath, ur,
                                    fromServerdata);

                        //如果没有拿到判断是否进行重定向到默认源
                        if (fromServerdata == null && !string.IsNullOrEmpty(resetDefaultUrl))
                        {
                            IL2Log.LogOnline("资源" + ur + "异常-加载默认数据" + resetDefaultUrl, TAG);
                            fromServerdata = await PythonSoftUtil.DownloadProject(resetDefaultUrl);
                            if (fromServerdata == null)
                            {
                                IL2Log.LogOnline("资源" + ur + "和默认数据" + resetDefaultUrl + "均异常", TAG);
                                // Replacing null with a zero-length array ends the loop without
                                // the retry dialog. If both the primary and the fallback fail, the
                                // caller gets an empty array, not null.
                                fromServerdata = Array.Empty<byte>();
                            }
                            else
                            {
                                // Fallback bytes are cached under the primary URL's key even when
                                // useLocalCache is false. A later cached lookup of ur will then
                                // return the default data.
                                PythonSoftUtil.WriteFileCacheToDisk(CppNewConstDefine.CppNewCachePath, ur,
                                    fromServerdata);
                            }
                        }
                    }


                    if (fromServerdata == null)
                    {
                        IL2Log.LogError(" GetDataFromServer IDE退出" + " " + ur, TAG);
                        int res = await UIModule.MsgBox("网络异常...", "请检查网络正常后重试", MsgBoxType.Ok, "ideLoadErr");
                        // A result of 0 from the dialog quits the IDE. Any other value falls
                        // through and starts the next download attempt.
                        if (res == 0)
                        {
                            Facade.SendNotification("IDE_QUIT_FROM_ERR");
                            IL2Log.LogError("下载工程包失败 IDE退出" + ur, TAG);
                            return null;
                        }
                    }
                    else
                    {
                        return fromServerdata;
                    }

                    fromServerdata = null;
                }
            }
            catch (Exception ex)
            {
                IL2Log.LogError("GetDataFromServer Exception" + ex.Message, TAG);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Makes one attempt with no retry or fallback. The callback receives the bytes or null,
        /// except when an exception occurs: then null is returned and the callback is not called.
        /// </summary>
        public async FSTask<byte[]> GetContentFromServer(string ur, bool isUseCache, bool overriderCache, System.Action<byte[]> callBack)
        {
            byte[] fromServerdata = null;
            if (string.IsNullOrEmpty(ur))
            {
                IL2Log.LogOnline(" GetContentFromServer url is null", TAG);
                return null;
            }
            try
            {
                fromServerdata = null;
                if (isUseCache)
                    fromServerdata = PythonSoftUtil.CheckLocalFIle(CppNewConstDefine.CppNewCachePath, ur);
                if (fromServerdata == null)
                {
                    fromServerdata = await PythonSoftUtil.DownloadProject(ur);
                }

                // With caching on, the bytes are written back even when they were just read from
                // the cache. overriderCache decides whether an existing entry is replaced.
                if (isUseCache)
                {
                    if (fromServerdata != null)
                    {
                        PythonSoftUtil.WriteFileCacheToDisk(CppNewConstDefine.CppNewCachePath, ur,
                            fromServerdata, overriderCache);
                    }
                }

                // When the cache is not used for reading, overriderCache still lets freshly
                // downloaded bytes refresh the disk copy.
                if (overriderCache && !isUseCache)
                {
                    if (fromServerdata != null)
                    {
                        PythonSoftUtil.WriteFileCacheToDisk(CppNewConstDefine.CppNewCachePath, ur,
                            fromServerdata, true);
                    }
                }

                callBack?.Invoke(fromServerdata);
                return fromServerdata;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Reports an empty submission only when neither the code nor the files have changed. It
        /// labels the report "draft" if the question template has a draft URL, otherwise
        /// "original", and "homework" or "challenge" by mode.
        /// </summary>
        protected async FSTask CheckOpenTabEmpty()
        {
            if (!await IsCodeOrFileChanged())
            {
                string draftUrl = "";
                var template = _courseProxy.CurQuestion?.template as CPPNewQuestionTemplate;
                if (template != null)
                {
                    draftUrl = template.DraftUrl;
                }
                _courseProxy.LearningProxy.TrackSubmitEmptyHomework(string.IsNullOrEmpty(draftUrl) ? "original" : "draft", _isHomework ? "homework": "challenge");
            }
        }
        
        protected async FSTask<string> GetEditorData()
        {
            string ret = "";

            bool received = false;
            // If there is no browser, the callback never fires, and the method returns an empty
            // string once TimeOutCheck returns.
            _ideBrowser?.EvaluateJavaScript("GetEditableData()", (codes) =>
            {
                ret = codes;
                received = true;
            });

            await TimeOutCheck(() => { return received; });

            return ret;
        }

        protected async FSTask<string> GetCurrentCodes(long timeOut)
        {
            // With the Skulpt IDE and no open file, there is nothing to read, so a single space is
            // returned without querying the editor.
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt &&
                string.IsNullOrEmpty(curOpenFileName))
            {
                return " ";
            }

            string ret = "";

            bool received = false;
            GetCodes((txt) =>
            {
                ret = txt;
                received = true;
            });

            await TimeOutCheck(() => { return received; });

            // An empty or missing reply becomes a single space, so callers never receive an empty
            // string from this method.
            return string.IsNullOrEmpty(ret) ? " " : ret;
        }

        protected async FSTask SetCodeToIde(string code)
        {
            try
            {
                if (_ideBrowser != null)
                {
                    if (string.IsNullOrEmpty(code))
                    {
                        code = "";
                    }

                    // Base64 lets arbitrary code, including quotes and newlines, sit inside the
                    // double-quoted JavaScript string argument without escaping.
                    code = Base64Decoder.Base64Encode(code);
                    bool finish = false;
                    int count = 0;
                    float waitTime = 0;
                    string method = "SetMobileEditorValue";
                    // The original answer is pushed to the editor only once, when the draft cursor
                    // option is on and server default code exists. hasSetCursorDefault is set in
                    // the callback, so a missing reply lets the next call try again.
                    if (_cppCodeCommonInfo.inputCursorEnableInDraft
                        && !hasSetCursorDefault
                        && !string.IsNullOrEmpty(defaultCodeFromServer))
                    {
                        //直接设置正确答案 最
                        var originDefaultValue = Base64Decoder.Base64Encode(defaultCodeFromServer);
                        _ideBrowser?.EvaluateJavaScript(
                            $"SetOriginalValue(\"{originDefaultValue}\")", (data) =>
                            {
                                finish = true;
                                hasSetCursorDefault = true;
                            }, true);
                        // Waits at most 5 rounds of 200 ms, about one second, and then continues
                        // whether or not the editor has replied.
                        while (!finish && waitTime < 5)
                        {
                            await FSTask.Delay(200);
                            waitTime += 1;
                        }

                        // The flag is reset so the next wait is not satisfied early by this first
                        // call's reply.
                        finish = false;
                    }


                    // isSetCoding marks that an editor update is in flight, and the JavaScript
                    // callback clears it. If no reply arrives, it stays true after the wait times
                    // out.
                    isSetCoding = true;
                    _ideBrowser?.EvaluateJavaScript($"{method}(\"{code}\")",
                        (data) =>
                        {
                            finish = true;
                            isSetCoding = false;
                        },
                        true);
                    waitTime = 0;
                    count++;

                    // This is the same bounded wait of about one second. The method returns after
                    // that even if the editor has not confirmed the new code.
                    while (!finish && waitTime < 5)
                    {
                        await FSTask.Delay(200);
                        waitTime += 1;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers cannot tell whether the code reached
                // the editor.
                Debug.LogError(e.ToString());
            }
        }

        protected async FSTask HandleHomeworkSubmit(System.Action<bool> submissionComplete)
        {
            //先提交一次空代码作为一种类型。
            SendSubmitEmptyHomework();


            var confirm = await HandleViewHomeworkSubmit();
            if (!confirm)
            {
                // On cancel, submissionComplete is not invoked.
                return;
            }

            var cachedCommitParamBuilder = QueryCachedCommitAnswerParamBuilder(true);
            // The cached commit builder is marked as a snapshot with save type 2 before either
            // branch uses it. Only the non-OJ branch then passes it to a commit.
            cachedCommitParamBuilder.SetSaveType(2);
            cachedCommitParamBuilder.SetCommitEventType(EventBuilder.EventType.SnapShot);

            // OJ questions hand the completion callback to SubmissionCode. The other branch saves,
            // computes correctness and commits the cached answer without calling
            // submissionComplete here.
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.OJ)
            {
                HookClickBtnComplete(_questionTemplate?.HasAlreadySubmitHomework ?? false);
                StopRun(false);
                await SubmissionCode(submissionComplete);
            }
            else
            {
                OnClickBtnComplete();

                // Free-creation mode skips the save before commit.
                if (!_cppCodeCommonInfo.isFreeCreation)
                {
                    await SaveAsync();
                }

                var isRight = GetIsRightStatus(true);
                cachedCommitParamBuilder.SetIsRight(isRight);
                StopRun(false);
                TryCommitCurrentQuestionAnswer(cachedCommitParamBuilder, false, false);
            }
        }

        /// <summary>
        /// Empty by default; subclasses override it to open the help window.
        /// </summary>
        public virtual async FSTask GotoSandBoxHelpWindow(bool open)
        {
        }

        public async FSTask InitTutorialView()
        {
            // No tutorial in AirTest or offline builds.
            if (AppDefines.IsAirTest ||
                AppDefines.IsOfflineVersion)
                return;
            // The tutorial runs only for normal units outside live courses, when no tutorial is
            // active. The stored index must also be 0: any positive value means it was already
            // seen, and it is skipped.
            if (_appProxy.GetLearningUnit().unitType == UnitTypeDefine.Normal && tutorialIndex == 0 && !AppModule.IsInLiveCourse)
            {
                tutorialIndex = PlayerPrefs.GetInt("PythonTutorialIndex", 0);
                if (tutorialIndex > 0)
                {
                    tutorialIndex = 0;
                    ShowNeedRestart(false);
                    return;
                }
            }
            else
            {
                tutorialIndex = 0;
                ShowNeedRestart(false);
                return;
            }

            // Index 1 marks the tutorial as started, before its state is checked and the view is
            // built.
            tutorialIndex = 1;
            await CheckTutorialState(true);
            InitTutorial();

            UpdateRectSizeAndPos();
            var controller = tutorialView.GetChild("tutorial").asCom.GetController("step");
            // The tutorial always opens at its first step.
            controller.SetSelectedIndex(0);

        }
    }
}
