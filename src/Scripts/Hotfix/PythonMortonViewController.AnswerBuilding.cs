/*
 * Builds and commits answers for the current question in a Python hardware course view, and holds
 * that view's title bar, change-detection and embedded-browser helpers. Answer data goes through a
 * small builder cache: QueryCachedCommitAnswerParamBuilder returns the front builder in
 * _answerParamBuilders or creates and caches one. Callers such as the one-second tick, hardware
 * results and TryBuildAnswer fill in save type, result and event type.
 * TryCommitCurrentQuestionAnswer then checks the builder, builds an AnswerBuildParam, turns it
 * into an answer through AnswerBuider and commits it to the current question. A builder is removed
 * from the cache only once it has been committed with its own project URL, or when it is consumed
 * or cleared explicitly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Hetu.Block;
using Hetu.IDE;
using LitJson;
using ScratchIDE.Proxy;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class PythonMortonViewController : ScratchMortonViewController
    {
        /// <summary>
        /// Notification names this controller declares interest in. The array is static and shared
        /// by every instance, and readonly fixes only the reference, not the elements.
        /// </summary>
        public static readonly string[] notificationInterests =
            new string[]
            {
                "EVENT_COMMIT_HOMEWORK",
                "APP_RESUME",
                "APP_SHUTDOWN",
                "EVT_IDE_ENTERED",
                "EVT_MAGIC_PYTHON_NOTICE_RESULT",
                "EVT_CHALLENGE_COMPLETE_COUNT_DOWN_END",
                "EVT_FILE_TREE_ITEM_DOUBLE_CLICKED",
                "EVT_RENAME_FILE_END",
                "EVT_DELETE_FILE",
                "EVT_RENAME_FILE",
                "EVT_UPDATE_KEYBOARD_STATE",
                "EVT_UPDATE_KEYBOARD_TYPE",
                "EVT_SHOW_DRAVILIX_KEYBOARD_TIP",
                "EVT_CHANGE_KEYBOARD_SETTING",
                "EVT_WEB_IDE_SHOW_HINT",
                "EVT_ON_POPUP_TASK_CLOSE",
            };

        /// <summary>
        /// Each call refreshes the connect widget and the download button, then counts how long a
        /// download has been successful. Example: after HandleHardwareDownloadSuccess the timer is
        /// 0. Calls one to five raise it to 5. The sixth call raises it to 6, which enables the
        /// complete button for non-homework and submits one auto-save answer. Later calls keep
        /// counting but commit nothing.
        /// </summary>
        private void UpdateOneSecond()
        {
            this._connectWidget?.Update();
            // The download button follows the live hardware status on every call, whatever the
            // download state.
            DownloadButtonEnabled = HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected;

            // Counting only runs after a successful download with no board error reported since,
            // so an error freezes the timer.
            if (!_downloadSuccess || _receivedBoardError) return;
            _downloadSuccessTimer += 1;
            if (!_courseStartInfo.isHomework && !CompleteButtonEnabled)
            {
                if (_downloadSuccessTimer > 5)
                {
                    CompleteButtonEnabled = true;
                }
            }

            // An equality test rather than a threshold, so the auto-save commit fires once per
            // successful download; a new download resets the timer to 0 and allows another.
            if (_downloadSuccessTimer != 6) return;
            // Submit answer.
            var builder = QueryCachedCommitAnswerParamBuilder().SetSaveType(AnswerBuildParam.Builder.SaveType1)
                                                               .SetIsRight(1)
                                                               .SetCommitEventType(EventBuilder.EventType.AutoSave);
            builder.SetRunTimes(_clickDownloadCount);
            // The builder is the cached one. If it has no project URL yet, the commit either uses
            // the last OSS URL as an in-progress placeholder or is skipped, and the builder stays
            // cached.
            TryCommitCurrentQuestionAnswer(builder);
        }

        /// <summary>
        /// Resets the state read by UpdateOneSecond so the six-call countdown starts over and a
        /// previous board error no longer blocks it.
        /// </summary>
        private void HandleHardwareDownloadSuccess()
        {
            _downloadSuccess = true;
            _downloadSuccessTimer = 0;
            _receivedBoardError = false;
        }

        /// <summary>
        /// Empty override: this view sets up no task target popup.
        /// </summary>
        protected override void InitTaskTargetPopup()
        {
        }

        /// <summary>
        /// Homework skip path. The upload window is opened without awaiting it, so the editor text
        /// is read and uploaded as UTF-8 bytes while the window appears. The answer is built inside
        /// the upload callback with the returned URL.
        /// </summary>
        protected override async void SkipSubmitHomework()
        {
            Facade.ShowWindowAsync("PopupUpload.Morton", null, true); //先弹出上传窗口
            var codes = await GetEditorString();
            var byteArray = Encoding.UTF8.GetBytes(codes);
            _courseProxy.UploadHomeworkDraft(PythonFileExt, byteArray,
                (url) =>
                {
                    // Uses save type 4 with result 2 and no commit event type. The answer is
                    // committed directly through CommitAnswer, which bypasses the completeness
                    // checks in TryCommitCurrentQuestionAnswer.
                    var asb = QueryCachedCommitAnswerParamBuilder()
                        .SetProjectUrl(url)
                        .SetSaveType(AnswerBuildParam.Builder.SaveType4)
                        .SetIsRight(2)
                        .SetCommitEventType(EventBuilder.EventType.None);
                    asb.SetRunTimes(_clickDownloadCount);

                    var param = asb.Build();
                    var answer = BuildAnswer(param);
                    answer.IsCompleted = true;
                    CommitAnswer(answer, param);
                    // The completed answer is handed back to UploadHomeworkDraft as the callback's
                    // result.
                    return answer;
                });
            // 跳级提交
        }

        /// <summary>
        /// Empty handler; clicking the browser button does nothing in this view.
        /// </summary>
        private  void OnClickBtnBrowser()
        {
        }

        /// <summary>
        /// The IME composition string is pushed to the IDE only while it has focus.
        /// </summary>
        private void OnUpdate()
        {
            if (isIdeFocus)
            {
                _quickInput.UpdateIDECompositionString();
            }
        }
        
        /// <summary>
        /// Manual save path. When no draft URL exists, captureData is uploaded to get a URL;
        /// otherwise the draft URL is reused. Either way the cached builder gets save type 3 and a
        /// right or error result, and is then committed and removed. Tracking and sensor events
        /// follow, including after an exception in the try block.
        /// </summary>
        public override async FSTask TryBuildAnswer(byte[] captureData, int retryTimes = 0)
        {
            if (_courseProxy.IsDebug)    //调试模式直接返回
                return;

            //手动提交不通知后端，走手动提交的通道
            string projectUrl = "";
            string behaviorInfo = "";
            int autotestResult = 0;
            BehaviorInfo bi = new BehaviorInfo();

            string info = new JsonData
            {
                ["courseId"] = _courseStartInfo.courseId + "",
                ["courseName"] = _courseStartInfo.courseName,
                ["ext"] = PythonFileExt,
            }.ToJson();

            try
            {
                // No draft yet, so the captured project must be uploaded before an answer can
                // reference it.
                if (string.IsNullOrWhiteSpace(_courseStartInfo.draftUrl))
                {
                    try
                    {
                        // The object name is a date-based folder path followed by the user id and
                        // the current tick count, so names from the same user stay apart between
                        // saves.
                        projectUrl = await _courseProxy.LearningProxy.UploadFile(PythonFileExt, captureData, null, null,
                            DateTime.Now.ToString(@"yyyy\/MM\/dd\/") + _appProxy.UserId + DateTime.Now.Ticks);
                    }
                    catch (Exception e)
                    {
                        // Upload errors are logged and swallowed; the empty URL check below then
                        // ends the method.
                        Debug.LogError($"OssHelper UploadFile:{e}");
                    }

                    // This return skips the commit and also the sensor reporting at the end of the
                    // method.
                    if (string.IsNullOrWhiteSpace(projectUrl)) return;
                    
                    AnswerBuildParam.Builder builder = QueryCachedCommitAnswerParamBuilder();
                    builder.SetSaveType(AnswerBuildParam.Builder.SaveType3);
                    builder.SetProjectUrl(projectUrl);
                    Debug.Log($"<color=#00ff00>[46013][draftUrl] 上传链接被获取：【{projectUrl}】 当前draftUrl：【{builder.ProjectUrl}】</color>");
                    // A board error always means an error result. Otherwise the result is right
                    // only when the current question reports IsRight == 1, and a null question
                    // counts as an error.
                    builder.SetIsRight(_receivedBoardError 
                        ? AnswerBuildParam.Builder.RunTypeError
                        : _courseProxy.CurQuestion?.IsRight == 1
                            ? AnswerBuildParam.Builder.RunTypeRight
                            : AnswerBuildParam.Builder.RunTypeError);
                    // Committed without consuming, so the builder stays cached until the explicit
                    // ConsumeAnswerParamBuilder call after this branch.
                    TryCommitCurrentQuestionAnswer(builder, false);
                }
                else
                {
                    projectUrl = _courseStartInfo.draftUrl;
                    // Fills the cached builder in place. The following line fetches that same
                    // builder again to commit it, and since its ProjectUrl is set, the commit
                    // removes it from the cache.
                    QueryCachedCommitAnswerParamBuilder()
                        .SetSaveType(AnswerBuildParam.Builder.SaveType3)
                        .SetProjectUrl(_courseStartInfo.draftUrl)
                        .SetIsRight(_receivedBoardError 
                            ? AnswerBuildParam.Builder.RunTypeError
                            : _courseProxy.CurQuestion?.IsRight == 1
                                ? AnswerBuildParam.Builder.RunTypeRight
                                : AnswerBuildParam.Builder.RunTypeError);
                    TryCommitCurrentQuestionAnswer(QueryCachedCommitAnswerParamBuilder());
                }
                // autoNew is false so no fresh builder is created only to be removed; if the
                // builder was already consumed, this call has nothing to remove.
                ConsumeAnswerParamBuilder(QueryCachedCommitAnswerParamBuilder(false));
                WebAPI.Instance.TrackU3D(_appProxy.BuildTrackU3DData(TrackDataScorePopPath,
                    new JsonData
                    {
                        ["sceneId"] = _courseProxy.LearningProxy.CurrentSceneId,
                        ["url"] = projectUrl,
                        ["challange"] = GetChallengeName(),
                    }));

                // bi stays a default BehaviorInfo unless the proxy, the question and its behavior
                // info are all present.
                _courseProxy?.CurQuestion?.behaviorInfo?.Build(ref bi);

                // autotestResult stays 0 when no autotester is attached.
                if (_courseProxy != null && _courseProxy._autotester != null)
                    autotestResult = _courseProxy._autotester.GetAutoTestResult();
            }
            catch (Exception e)
            {
                Debug.LogError("Morton2d TryBuildAnswer error: " + e.ToString());
                // The error is tracked with the app's current IdeErrorCode, which is then reset to
                // the default so later reports do not carry it over.
                if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                {
                    _courseProxy.LearningProxy.TrackError(
                    _courseProxy.CurQuestion.id,
                    _courseProxy.CurQuestion.template.name,
                    _appProxy.IdeErrorCode,
                    e.ToString(),
                    true);
                    _appProxy.IdeErrorCode = (int)IdeErrorType.IdeErrorDefault;
                }
            }
         	
            // Runs after the try/catch, so a failed commit is still reported here; each id is
            // parsed with 0 as the fallback argument.
            Sensors.push(new JsonData()
            {
                ["bi"] = JsonMapper.ToJson(bi),
                ["currentId"] = _courseStartInfo.currentId.ParseLong(0),
                ["courseId"] = _courseStartInfo.courseId.ParseInt(0),
                ["chapterId"] = _courseStartInfo.chapterId.ParseLong(0),
                ["courseName"] = _courseStartInfo.courseName,
                ["moduleId"] = _courseStartInfo.moduleId.ParseInt(0),
                ["lessonId"] = _courseStartInfo.lessonId.ParseInt(0),
                ["sceneId"] = _courseStartInfo.sceneId.ParseInt(0),
                ["unitId"] = _courseStartInfo.unitId.ParseInt(0),
                ["lessonLoadTime"] = _courseStartInfo.lessonLoadTime,
            }.ToJson(), "saveCode", true);

            // Snapshot event for the save; the behavior info and the question's answers are
            // serialized with Newtonsoft rather than LitJson.
            Sensors.track("u3d_ide_snapshot", new JsonData {
                ["url"] = projectUrl,
                ["ext"] = PythonFileExt,
                ["saveType"] = 3,
                ["behaviorInfo"] =  Newtonsoft.Json.JsonConvert.SerializeObject(bi),
                ["answers"] = Newtonsoft.Json.JsonConvert.SerializeObject(_courseProxy.CurQuestion.Answers),
                ["cost"] = 0,
                ["unitId"] = _courseStartInfo.unitId,
                ["lessonId"] = _courseStartInfo.lessonId,
                ["sceneId"] = _courseStartInfo.sceneId,
                ["describe"] = _appProxy.GetLearningUnitDetailItem()?.description.ToJson(),
                ["autotestResult"] = autotestResult,
                ["courseId"] = _courseStartInfo.courseId.ParseInt(0),
                ["courseName"] = _courseStartInfo.courseName,
                ["chapterId"] = _courseStartInfo.chapterId.ParseLong(0),
                ["moduleId"] = _courseStartInfo.moduleId.ParseInt(0),
                ["codeingLang"] = _courseProxy.CodeLang
            }, true);
        }

        /// <summary>
        /// Besides the base update, the title bar's "nodetype" controller shows page 1 when the
        /// course is in a share node and page 0 otherwise.
        /// </summary>
        protected override void UpdateShareNodeStatus()
        {
            base.UpdateShareNodeStatus();
            bool isOnStage = _courseProxy.IsInShareNode();
            _titleBar.GetController("nodetype").selectedIndex = isOnStage ? 1 : 0;
        }
        
        /// <summary>
        /// Without a draft, the code counts as changed only when exactly one side is blank (XOR).
        /// Example: blank origin and editor "print(1)" gives true, while two different non-blank
        /// texts give false. With a draft, the draft file is downloaded and decoded as UTF-8, and
        /// the answer comes from comparing the two strings' hash codes.
        /// </summary>
        protected override async FSTask<bool> IsCodeChanged()
        {
            int a, b;
            string s1, s2, s3;
            if (string.IsNullOrEmpty(_courseStartInfo.draftUrl))
            {
                return string.IsNullOrWhiteSpace(_originCodes) ^ 
                    string.IsNullOrWhiteSpace(await GetEditorString());
            }
            
            s1 = Encoding.UTF8.GetString(await WebRequestUtil.DownLoadFile(_courseStartInfo.draftUrl, null, false));
            s2 = await GetEditorString();
             
            a = s1.GetHashCode();
            b = s2.GetHashCode();

            // The direct string comparison only chooses which message to log; the return value
            // uses the hashes.
            if (s1 != s2)
            {
                Debug.Log($"[46013][IsCodeChanged Changed] code : [origina]：【{s1}】 current:[{s2}] 文件hash 原始：【{a}】 当前：【{b}】isChanged :　{a!=b}");
            }
            else
            {
                Debug.Log($"[46013][IsCodeChanged]code not change : [原始]：【{s1}】 当前:[{s2}] 文件hash 原始：【{a}】 当前：【{b}】isChanged :　{a!=b}");
            }

            return a != b;
        }

        /// <summary>
        /// A missing mission view is reported and treated as unchanged. Otherwise the proxy's
        /// ViewChanged flag is checked first, and the config comparison is awaited only when that
        /// flag is false.
        /// </summary>
        protected override async FSTask<bool> IsViewChanged()
        {
            if (_missionView == null)
            {
                BuzzReporter.ReportError("morton [IsViewChanged check] missionView is null.");
                return false;
            }

            return _courseProxy.ViewChanged ||
                   await _courseProxy.CheckConfigChanged(AppDomain.CurrentDomain.FriendlyName, _missionView.displayObject.gameObject);
        }

        /// <summary>
        /// Saves a free creation and commits it to the backend. Clearing draftUrl first means only
        /// a URL set by this SaveAsync counts, so an empty URL afterwards means the save failed and
        /// nothing is committed. Because the method is async void, callers cannot await it or
        /// observe its exceptions.
        /// </summary>
        protected override async void FreeCreationUpLoadAsync(string status, bool tips = true)
        {
            _courseStartInfo.draftUrl = string.Empty;
            await SaveAsync(true);
            if (string.IsNullOrEmpty(_courseStartInfo.draftUrl))
                return;

            string language = "Python";
            int category = 2;	// Python模块

            var api = WebAPI.Instance;
            //提交后端
            var freeCreationProxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
            // Passes 0 as the creation id when the user has not entered an existing creation of
            // their own, otherwise that creation's id.
            await api.CommitFreeCreation(1, status, this._appProxy.UserId, _courseStartInfo.draftUrl, 2, "GAMEPAD", freeCreationProxy.CurEnterMineFreeCreation == null ? 0 : freeCreationProxy.CurEnterMineFreeCreation.Id, inputTitle.text, language, _courseStartInfo.freeCreationCover, "", category); //项目类型 2->Python
            // An errorCode of 0 is taken as success; any other value goes to the resubmit call in
            // the else branch.
            if (api.errorCode == 0)
            {
                _originFreeCreationTitle = inputTitle.text; //解决外面空白初始化问题
                var data = api.requestedData["data"];
                // With tips, a "DRAFT" status shows the upload result window and keeps the view
                // open; any other status shows the finish window, then hides the view and
                // navigates back. Without tips, the view always closes and navigates back.
                if (tips)
                {
                    if (status == "DRAFT")
                    {
                        this.Facade.SendNotification("EVENT_UPLOAD_END");
                        await Facade.ShowWindowAsync("PopupUploadResult.Morton", new object[] { 0 }, true);
                        UIUtil.EndCaptureWebView(3);
                    }
                    else
                    {
                        await Facade.ShowWindowAsync("PopupFreeCreationFinish.Morton", new object[] { null, 2 }, true);
                        this.Facade.SendNotification("EVENT_UPLOAD_END");
                        //保存成功后则关闭
                        Window.Hide();
                        
                        //保存完作品直接回到首页(上一个页面)
                        Facade.NavigateBack();
                    }
                }
                else
                {
                    this.Facade.SendNotification("EVENT_UPLOAD_END");

                    //保存成功后则关闭
                    Window.Hide();

                    //保存完作品直接回到首页(上一个页面)
                    Facade.NavigateBack();
                }
                
                //上传成功后新加到名称列表里面
                if (freeCreationProxy.CurEnterMineFreeCreation == null)
                {
                    // Only for a creation not yet listed: the response data becomes the current
                    // item, so later saves send its Id instead of 0, and the red tip for the
                    // current type is switched on.
                    freeCreationProxy.CurEnterMineFreeCreation = new FreeCreationMineListItem(
                            data);
                    //添加红点
                    freeCreationProxy.SetFreeCreationMineRedTips(freeCreationProxy.CurFreeCreationType, true);
                }
            }
            else
            {
                // Failure path: resubmission with the same status is left to the proxy.
                freeCreationProxy._reSubmitFreeCreationWork(status);
            }
        }

        /// <summary>
        /// Fills only a builder that is already cached; none is created. The draft URL is applied
        /// only when the builder's ProjectUrl is still blank, so a URL set earlier is never
        /// overwritten.
        /// </summary>
        private void TryFillLastSavedDraftUrl()
        {
            var param = QueryCachedCommitAnswerParamBuilder(false);
            Debug.Log($"[46013] 使用历史草稿填充学情数据 [draftUrl：{_courseStartInfo.draftUrl}]");
            if (param is not null
                && string.IsNullOrWhiteSpace(param.ProjectUrl))
            {
                param?.SetProjectUrl(_courseStartInfo.draftUrl);
            }
        }

        /// <summary>
        /// Removes the first matching builder; a builder that is not cached, including null, is
        /// ignored.
        /// </summary>
        private void ConsumeAnswerParamBuilder(AnswerBuildParam.Builder builder)
        {
            if (_answerParamBuilders.Contains(builder))
            {
                _answerParamBuilders.Remove(builder);
            }
        }

        /// <summary>
        /// Returns the front entry, which is the most recently cached builder because caching
        /// inserts at index 0. More than one entry is logged as an error but still served. With
        /// autoNew false an empty cache yields null; otherwise a new builder is created and cached.
        /// </summary>
        private AnswerBuildParam.Builder QueryCachedCommitAnswerParamBuilder(bool autoNew = true)
        {
            if (_answerParamBuilders.Count > 0)
            {
                Debug.Log($"[46013] 查询当前缓存Builder数量：[{_answerParamBuilders.Count}]");
                if (_answerParamBuilders.Count > 1)
                {
                    Debug.LogError($"<color=#ff0000>[46013] 缓存Builder数量超过1, current: [{_answerParamBuilders.Count}]</color>");
                }
                return _answerParamBuilders[0];
            }

            if (!autoNew) return null;
            
            Debug.Log("[46013] 没有缓存的Builder，新建一个.");
            var newBuilder = AnswerBuildParam.Builder.NewBuilder();
            CacheCommitAnswerParamBuilder(newBuilder);
            return newBuilder;
        }

        /// <summary>
        /// A non-empty cache is logged as an error, yet the new builder is still inserted at the
        /// front and shadows any older ones.
        /// </summary>
        private void CacheCommitAnswerParamBuilder(AnswerBuildParam.Builder builder)
        {
            if (_answerParamBuilders.Count > 0)
            {
                Debug.LogError($"<color=#ff0000>[46013] 尚有缓存的builder没有使用，数量[{_answerParamBuilders.Count}]</color>");
            }

            _answerParamBuilders.Insert(0, builder);
        }

        /// <summary>
        /// Drops every cached builder, including any not yet committed.
        /// </summary>
        private void ClearCachedAnswerParamBuilder()
        {
            Debug.Log($"<color=#ff00ff>[46013] 清除所有缓存的Builder，数量: [{_answerParamBuilders.Count}]</color>");
            _answerParamBuilders.Clear();
        }

        /// <summary>
        /// Unpacks the built parameters into the AnswerBuider delegate, so the answer type depends
        /// on whatever that delegate is set to.
        /// </summary>
        private IQuestionAnswer BuildAnswer(AnswerBuildParam param)
        {
            var answer = AnswerBuider.Invoke(
                param.ProjectUrl,
                param.SaveType,
                param.IsRight,
                param.ErrorInfo,
                param.BlockCnt,
                param.RunTimes);
            return answer;
        }

        /// <summary>
        /// Tracks a "u3d_ide_snapshot" event with the URL and save type, then wraps the values in a
        /// PythonAnswer tagged "hardware-python" whose result JSON holds only the course name as
        /// title.
        /// </summary>
        private IQuestionAnswer BuildAnswer(
            string projectUrl,
            int saveType,
            int isRight,
            string errorInfo,
            int blockCnt,
            int runTimes)
        {
            WebAPI.Instance
                .TrackU3D(_appProxy.BuildTrackU3DData("u3d_ide_snapshot",
                    new JsonData()
                    {
                        ["sceneId"] = _courseProxy.LearningProxy.CurrentSceneId,
                        ["url"] = projectUrl,
                        ["save_type"] = saveType,
                        ["challange"] = GetChallengeName()
                    }));

            var result = new JsonData();
            result["title"] = _courseStartInfo.courseName;

            var answer = new PythonAnswer(
                projectUrl,
                "hardware-python",
                result,
                isRight,
                errorInfo,
                blockCnt,
                runTimes);
             return answer;
        }

        /// <summary>
        /// Commit gate, checked in order: a null builder, an unset result or save type (-1), or an
        /// event type never updated stops the commit. So does having neither the builder's URL nor
        /// OssHelper.LastOssURL. Example: a builder with IsRight 1, SaveType set, event type
        /// updated and an empty URL, while LastOssURL is set, commits an incomplete answer and
        /// stays cached.
        /// </summary>
        private void TryCommitCurrentQuestionAnswer(AnswerBuildParam.Builder builder, bool consumeBuilder = true)
        {
            if (builder == null)
            {
                Debug.Log("<color=#ff0000>[46013] Builder为空，不提交！</color>");
                return;
            }
            if (builder.IsRight == -1
                || builder.SaveType == -1
                || !builder.EventTypeUpdated)
            {
                Debug.Log($"<color=#ff0000>[46013] Builder状态不全，不提交！"
                          + $"\n[IsRight:{builder.IsRight}] "
                          + $"[SaveType:{builder.SaveType}] [EventTypeUpdated:{builder.EventTypeUpdated}]"
                          + $"\n[ProjectUrl:{builder.ProjectUrl}]</color>"
                );
                Debug.Log($"[46013][draftUrl]【{_courseStartInfo.draftUrl}】");
                return;
            }
            if (string.IsNullOrEmpty(builder.ProjectUrl) && string.IsNullOrEmpty(OssHelper.LastOssURL))
            {
                return;
            }

            try
            {
                // Only a builder with its own URL is consumed; placeholder commits leave it cached
                // so a later commit can reuse it with a real URL.
                if (consumeBuilder && !string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    ConsumeAnswerParamBuilder(builder); 
                }
                // The run count is always overwritten with the current download click count,
                // whatever the caller set.
                builder.SetRunTimes(_clickDownloadCount);
                var param = builder.Build();
                if (string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    // Placeholder URL: the last OSS URL plus "?uploading=true", and the answer
                    // below is marked not completed.
                    param.ProjectUrl = OssHelper.LastOssURL + "?uploading=true";
                }

                var answer = BuildAnswer(param);
                if (string.IsNullOrEmpty(builder.ProjectUrl))
                {
                    answer.IsCompleted = false;
                }
                else answer.IsCompleted = true;
                CommitAnswer(answer, param);
            }
            catch (Exception ex)
            {
                // The failure is tracked with fixed code 2007 outside debug mode and then only
                // logged; nothing is rethrown.
                if (!_courseProxy.IsDebug && _courseProxy.CurQuestion != null)
                {
                    _courseProxy.LearningProxy.TrackError(
                        _courseProxy.CurQuestion.id,
                        _courseProxy.CurQuestion.template.name,
                        2007,
                        ex.ToString(),
                        true);
                }

                Debug.LogError($"<color=#ff0000>[46013] 提交当前问题答案时发生错误：{ex.Message}</color>");
            }
            return;
        }

        /// <summary>
        /// With no current question nothing is committed, but the completion log is still written.
        /// </summary>
        private void CommitAnswer(IQuestionAnswer answer, AnswerBuildParam asbParam)
        {
            _courseProxy.CurQuestion?
                .CommitAnswer(answer, asbParam.CommitEventType);
            Debug.Log(
                $"<color=#00ff00>[46013] 提交当前问题答案结束 [{asbParam.CommitEventType}]\n"
                + $"[运行结果：({asbParam.IsRight})] \n"
                + $"[ProjectUrl: {asbParam.ProjectUrl}]</color>");
        }
        
        /// <summary>
        /// A connect or disconnect report is sent only after hardware init and only when the state
        /// differs from the button state, which is why the comparison comes before
        /// DownloadButtonEnabled is updated.
        /// </summary>
        private void OnConnectStateChanged(bool isConnected, int missionHeight)
        {
            if (_hardwareInited && DownloadButtonEnabled != isConnected)
            {
                _courseProxy?.LearningProxy?.ReportHardwareInfo(
                    isConnected ? "connect" : "disconnect", 
                    "pythonDownload",
                    HardwareManager.Instance.GetBoardShowName(_courseStartInfo.matchBoard),
                    0,
                    null);
            }
            DownloadButtonEnabled = isConnected;

            // missionHeight is used directly as the "hardware" controller index; the mission view
            // is rebuilt only when the value changes, keeping the current theme (index 1).
            _missionView.GetController("hardware").SetSelectedIndex(missionHeight);
            if (missionHeight != _lastHeight)
            {
                InitMissionView(_btnTheme.GetController("theme").selectedIndex == 1);
                _lastHeight = missionHeight;
            }
        }

        /// <summary>
        /// Defines window.SetIframeDomInfo in the page, which wraps its argument as a {key, value}
        /// message for __OnH5Msg; OnH5Msg below recognises that key.
        /// </summary>
        private void InitAirTestJavaScript(EmbeddedBrowser browser)
        {
            string scriptCode = @"window.SetIframeDomInfo=function(domInfo) {
                var jsonData = {
                    key : 'SetIframeDomInfo',
                    value : domInfo
                };
                __OnH5Msg(jsonData);
            };";
            browser?.EvaluateJavaScript(scriptCode);
        }

        /// <summary>
        /// Only the "SetIframeDomInfo" key is handled; its value goes to the delegate that
        /// GetDomInfoWithXPath sets for iframe lookups.
        /// </summary>
        private void OnH5Msg(JsonData data)
        {
            string key = data.ReadString("key");
            string value = data.ReadString("value");

            if (key == "SetIframeDomInfo")
            {
                setIframeDomInfoDelegate?.Invoke(value);
            }
        }

        /// <summary>
        /// Writes the hardware result into the cached builder. Save type and event type are not set
        /// here, so the commit succeeds only if earlier calls already set them on that builder.
        /// </summary>
        private async void HandleHardwareResult(int isRight, string msg, string step)
        {
            var asb = QueryCachedCommitAnswerParamBuilder()
                .SetIsRight(isRight);

            // A result of 0 records the failing step and detail as JSON; step "regex" counts as a
            // code error and any other step as UA.
            if (isRight == 0)
            {
                var errorInfo = new JsonData
                {
                    ["step"] = step,
                    ["detail"] = msg,
                };
                asb.SetErrorInfo(errorInfo.ToJson())
                    .SetRunErrorType(step == "regex"
                        ? EventBuilder.RunCodeErrorType.Code
                        : EventBuilder.RunCodeErrorType.UA);
            }

            TryCommitCurrentQuestionAnswer(asb);
        }

        public override FairyGUI.GComponent GetDifficultyCom()
        {
            return _titleBar.GetChild("difficulty").asCom;
        }

        /// <summary>
        /// The "showDifficulty" and "showGold" controllers switch between pages named "true" and
        /// "false".
        /// </summary>
        public override void SetDifficultyVisible(bool visible)
        {
            _titleBar.GetController("showDifficulty").SetSelectedPage(visible
                ? "true"
                : "false");
        }

        public override void SetGoldVisible(bool visible)
        {
            _titleBar.GetController("showGold").SetSelectedPage(visible
                ? "true"
                : "false");
        }

        public override FairyGUI.GComponent GetGoldLabel()
        {
            return _titleBar.GetChild("gold").asCom;
        }

        /// <summary>
        /// The label type depends only on _isHomework; the question argument is not used.
        /// </summary>
        public override void UpdateGoldLabelType(Question question)
        {
            this.SetGoldLabelType(_isHomework ? "homeworkDownload" : "download");
        }

        /// <summary>
        /// With no question template the wrong count is 0.
        /// </summary>
        public override int GetWrongTimes()
        {
            if (_questionTemplate != null)
            {
                return _questionTemplate.WrongTimes;
            }
            return 0;
        }

        /// <summary>
        /// isFirstTry is 1 only when the template has no wrong tries and the question is right, and
        /// the new BehaviorInfo replaces the question's existing one.
        /// </summary>
        public override void FillBehaviourInfo(Question question)
        {
            if (_questionTemplate != null && question != null)
            {
                BehaviorInfo bi = new BehaviorInfo();
                bi.isFirstTry = (_questionTemplate.WrongTimes < 1 && question.IsRight == 1) ? 1 : 0;
                question.behaviorInfo = bi;
            }
        }

        /// <summary>
        /// The "saveState" controller moves between "saving", "normal" and, on success, "success".
        /// </summary>
        protected override void SetSubmitBtnSaving(bool saving)
        {
            _btnComplete.GetController("saveState").SetSelectedPage(saving ? "saving" : "normal");
        }

        protected override void ShowSubmitBtnSaveSuccess()
        {
            _btnComplete.GetController("saveState").SetSelectedPage("success");
        }

        /// <summary>
        /// Text is written to the editor only when the custom keyboard is not in use.
        /// </summary>
        private void HandleSendMsg(string txt)
        {
            if (!_quickInput.useDiyKeyboard)
                    SetEditorString(txt);
        }

        /// <summary>
        /// Reads DOM info for an XPath from the embedded browser. The XPath is Base64 encoded and
        /// quoted so it can sit in the script call as a string literal. iframe 0 takes the result
        /// from the script callback, while iframe 1 waits for the page to call SetIframeDomInfo.
        /// Only "ide" maps to a browser; any other name leaves the target null and the call waits
        /// until it times out.
        /// </summary>
        private async Task<string> GetDomInfoWithXPath(string xPath, string browserName, int iframe)
        {
            xPath = Base64Decoder.Base64Encode(xPath);
            xPath = "\"" + xPath + "\"";
            
            
            string domInfo = string.Empty;
            bool successFlag = false;
            int waitTime = 0;
            EmbeddedBrowser targetBrowser = null;

            switch (browserName)
            {
                case "ide":
                    targetBrowser = _ideBrowser;
                    break;
            }

            // The previous delegate is cleared so a pending iframe reply cannot fill this call's
            // result.
            setIframeDomInfoDelegate = null;

            if (iframe == 1)
            {
                setIframeDomInfoDelegate = (data) =>
                    {

                        if (!UnityEngine.Application.isMobilePlatform)
                        {
                            // On non-mobile platforms the iframe payload is URL-unescaped before
                            // storing.
                            data = Uri.UnescapeDataString(data);
                        }

                        domInfo = data;
                        successFlag = true;
                    };
            }

            targetBrowser?.EvaluateJavaScript($"GetDomInfo({xPath},{iframe})", (data) =>
                {
                    if (iframe == 0)
                    {
                        domInfo = data;
                        successFlag = true;
                    }
                });

            // Polls every 200 ms for up to 3000 ms, which is at most 15 waits, before giving up.
            while (!successFlag && waitTime < 3000)
            {
                waitTime += 200;
                await FSTask.Delay(200);
            }

            if (waitTime >= 3000)
            {
                Debug.Log("AirTest GetDomInfo time out");
            }
            // The result is Base64-decoded; after a timeout domInfo is still the empty string it
            // started as.
            return Base64Decoder.Decode(domInfo);
        }

        /// <summary>
        /// Collects every cached file ending in PythonFileExt, in all subfolders, as a JSON array
        /// of {name, content} with Base64 content. Only the file name is kept, so files in
        /// different folders can share a name. Files named main.py are combined through
        /// AssembleCodes first.
        /// </summary>
        private async Task<string> GetAllTestCode()
        {
            // 要确保编辑内容已经刷新保存在缓存文件夹里面，防止编辑区域的最新内容没有同步到缓存文件夹
            await SaveEditingFile(true);
            
            string directoryPath = GetCacheDirectoryPath();
            //找到编辑器中的代码内容
            string[] allFiles = Directory.GetFiles(directoryPath, "*" + PythonFileExt, SearchOption.AllDirectories);
            JsonData codesJson = new JsonData();
            codesJson.SetJsonType(JsonType.Array);
            
            foreach (var file in allFiles)
            {
                JsonData oneFile = new JsonData();
                string fileName = Path.GetFileName(file);
                oneFile["name"] = fileName;
                string code = File.ReadAllText(file);
                //如果是main文件需要把main和tests.py中的代码汇编在一起
                if (fileName == "main.py")
                {
                    code = AssembleCodes(code);
                }
                oneFile["content"] = Base64Decoder.Base64Encode(code);
                codesJson.Add(oneFile);
            }
            return codesJson.ToJson();
        }

        /// <summary>
        /// Lower-case alias that forwards the scene id to Jump2Scene unchanged.
        /// </summary>
        private void jump2Scene(int sid)
        {
            Jump2Scene(sid);
        }
    }
}
