/*
 * Runs a Python AI content project by building a query URL and opening it in an embedded web view,
 * and also uploads editor code as a .py file, fetches project bytes through a local disk cache,
 * polls for conditions with a timeout, loads the IDE stage view and grades run output. RunProj
 * locks the run button and shows a transparent modal wait, then awaits BuildURL before
 * CreateAIGCWeb. BuildURL reuses the shared codeToken once it has been fetched.
 * ToLoadScratchIdeStage clears scratchIdeIsReady first and sets it and _isSb3Ready only after the
 * stage view has finished initializing.
 */
using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using LitJson;
using static Scripts.Hotfix.Model;
using Scripts.Hotfix.Proxies;
using ScratchIDE;
using System.Text;
using VeryFS.Creation.Common;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        private async FSTask RunProj()
        {
            // The run button stays untouchable and in its wait state from here on, so a second
            // click cannot start another run.
            this._rootView.GetChild("btn_run").asButton.touchable = false;
            this._rootView.GetChild("btn_run").asButton.GetController("isWaitState").selectedIndex = 1;
            // The current modal alpha is saved to modalLayerColorAlpha before it is zeroed, so the
            // wait modal blocks input without tinting the screen.
            modalLayerColorAlpha = UIConfig.modalLayerColor.a;
            UIConfig.modalLayerColor.a = 0;
            UIModule.ShowModalWait();

            CodeTimer.Start("BuildURL");
            //构造URL
            var url = await BuildURL();
            CodeTimer.Stop("BuildURL");
            // The web view is made active but fully transparent before the page is created.
            this._webH5ViewCom.visible = true;
            this._webH5ViewCom.alpha = 0;
            CreateAIGCWeb(url);
            runClickTimes++;
            RunSuccessTimes += 1;
            this.Facade.SendNotification("EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE",false);
        }

		//构造URL
		private async FSTask<string> BuildURL()
		{
			// The token is requested only while codeToken is empty. If the response has no "code"
			// key it stays empty, and the next run asks again.
			if(codeToken == string.Empty)
			{
				var token = _appProxy.AccessToken;

				JsonData rsp = await WebAPI.Instance.GetCodeByToken(token);

				if (rsp!=null && rsp.ContainsKey("code"))
				{
					codeToken = rsp.ReadString("code");
				}
			}

            var uid = _appProxy.UserId;//学员Id
            var from = "IDE";
            // The later checks override this pick. Text2Image gets text2imageUrl, and any other
            // type keeps the text2textUrl chosen by the ternary.
            var url = _pythonComminInfo.argcType == ArgcType.IntelligentAgent ? intelligentAgentUrl : text2textUrl;
            if (_pythonComminInfo.argcType == ArgcType.IntelligentAgent) { url = intelligentAgentUrl; }
            if (_pythonComminInfo.argcType == ArgcType.Text2Text) { url = text2textUrl; }
            if (_pythonComminInfo.argcType == ArgcType.Text2Image) { url = text2imageUrl; }
            var learningProxy = _courseProxy.LearningProxy;//拿到课程代理
            var learningUnit = _appProxy.GetLearningUnit();//拿到课程单元
            var subjectId = learningProxy.AppProxyHandle.GetLearningSubjectId(); //获取学科Id
            var classId = learningProxy.ClassId;//获取班级Id
            var templateId = learningUnit.templateId;//获取模板Id
            var unitId = learningProxy.UnitId;//获取单元Id
            var questionId = _courseProxy.CurQuestion.id;//获取题目Id
            var chapterId = learningProxy.ChapterId;
            var nodeId = learningProxy.CurrentNodeId;


            // Each parameter is joined with "&", so the base URL must already carry a query
            // string.
            var all = $"{url}&userId={uid}&code={codeToken}&from={from}&version={UnityEngine.Application.version}&id={_pythonComminInfo.robotId}";
            all = $"{all}&subjectId={subjectId}&classId={classId}&templateId={templateId}&unitId={unitId}&questionId={questionId}&chapterId={chapterId}&nodeId={nodeId}";

            // Live parameters are added only in a live course and only when live class info
            // exists. For example, a class with status Finish appends isReplay=True.
            if (AppModule.IsInLiveCourse)
            {
                var liveClassInfo = learningProxy.AppProxyHandle.CurLiveClassInfo;
                var liveId = liveClassInfo?.liveId ?? "";
                var liveName = liveClassInfo?.liveName ?? "";
                if (liveClassInfo != null)
                {
                    all = $"{all}&liveId={liveId}&liveName={liveName}";
                    int liveBType = (int)liveClassInfo.btype;
                    bool isReplay = liveClassInfo.status == eLiveStatus.Finish;
                    all += $"&liveBType={liveBType}&isReplay={isReplay}";
                }

                // For non-students, the same user id is also sent as teacherId.
                if (!learningProxy.AppProxyHandle.isStudent)
                {
                    all += $"&teacherId={uid}";
                }

               
            }

            return all;
        }
        
         public async FSTask<string> SaveExpFileAsync(string codes)
           {
                string result = null;
                try
                {
                    // The capture started here is ended in finally, on success and on failure
                    // alike.
                    await UIUtil.BeginCaptureWebView(PyCaptureType.PyFileScreenShoot);
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(codes);
                    // The "N" format gives 32 hex digits with no hyphens, and this is passed as
                    // the upload's identifier.
                    string uid = Guid.NewGuid().ToString("N");
                    string hanleUrl = await _courseProxy.LearningProxy.UploadFile(".py", data, null, null, uid);
                    result = hanleUrl;

                    // EVENT_UPLOAD_END is sent on both paths, so listeners always learn the upload
                    // has finished. On an exception the method returns null.
                    this.Facade.SendNotification("EVENT_UPLOAD_END");

                    return result;
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.Log("SaveExpFileAsync exception : " + ex.Message);
                    this.Facade.SendNotification("EVENT_UPLOAD_END");
                    return null;
                }
                finally
                {
                    UIUtil.EndCaptureWebView(PyCaptureType.PyFileScreenShoot);
                }
           }


         public async FSTask<byte[]> GetContentFromServer(string ur, Action<byte[]> callBack, bool isUseCache = true, bool overriderCache = false)
         {
             try
             {
                 // An empty URL returns null without invoking the callback.
                 if (string.IsNullOrEmpty(ur))
                 {
                     IL2Log.LogOnline(" GetContentFromServer url is null",TAG);
                     return null;
                 }

                 byte[] _rData = null;
                 // With caching on, the local file is tried first, and only a miss downloads.
                 if (isUseCache)
                     _rData = PythonSoftUtil.CheckLocalFIle(PythonCachePath, ur);

                 if (_rData == null)
                 {
                     _rData = await PythonSoftUtil.DownloadProject(ur);
                 }
                 // Cached or downloaded bytes are written back when caching is on. With
                 // overriderCache also true, they are written a second time with overwrite forced.
                 // With caching off, overriderCache alone still downloads and writes.
                 if (isUseCache)
                 {
                     if (_rData != null)
                     {
                         PythonSoftUtil.WriteFileCacheToDisk(PythonCachePath, ur, _rData, overriderCache);
                     }
                 }

                 if (overriderCache)
                 {
                     if (_rData != null)
                     {
                         PythonSoftUtil.WriteFileCacheToDisk(PythonCachePath, ur, _rData, true);
                     }
                 }

                 // The callback receives null when the download produced nothing. An exception
                 // skips the callback and returns null.
                 callBack?.Invoke(_rData);
                 return _rData;

             }
             catch
             {
                 return null;
             }
         }

         /// <summary>
         /// Returns false as soon as the condition holds and true on timeout. Each loop waits 200
         /// ms and adds 0.2 to waitTime, so time is in seconds: time = 1 allows about 5 checks. A
         /// throwing condition is logged and polled again.
         /// </summary>
         async FSTask<bool> WaitCondition(Func<bool> condition, float time ,string funcname)
         {
             float waitTime = 0;
             float waitInterval = .2f;
             while (waitTime < time)
             {

                 try
                 {
                     if (condition())
                         return false;
                 }
                 catch (Exception err)
                 {
                     IL2Log.LogError(err.Message);
                 }

                 await FSTask.Delay(200);
                 waitTime += waitInterval;
             }
             IL2Log.LogError("方法执行超时->-" + funcname,TAG);
             return true;
         }

        private async FSTask LoadSkulptEditorCurrentFile() //冲编辑器中获取数据（代码）
        {
            // The editor text is fetched with -1 and stored in memory under curOpenFileName.
            var content = await GetEditorString(-1);
            AddCodeToMemByName(curOpenFileName, content);
        }

        private async FSTask<byte[]> GetEditorSb3FileByteArray()
        {
            var content = "";
            // Reading is skipped only when no file is open in a Skulpt IDE, and the result is then
            // an empty byte array. An empty editor string also yields an empty array.
            if (!(string.IsNullOrEmpty(curOpenFileName) && _pythonComminInfo.ideType == PythonSoftIdeType.Skulpt))
            {
                var isPa = await GetEditorString(-1);
                if (!string.IsNullOrEmpty(isPa))
                {
                    content = isPa;
                }
            }

            return System.Text.Encoding.UTF8.GetBytes(content);
        }

        #region 打开沙盒IDE

        /// <summary>
        /// 此处的加载逻辑实在不好改，只能是这样嵌套 
        /// </summary>
        public async FSTask ToLoadScratchIdeStage(string sb3Url,bool unloadLast = true)
        {
            // The ready flag is cleared first, so callers see the IDE as not ready during the
            // reload.
            scratchIdeIsReady = false;
            StageViewInitContext context = null;

            var ideType = _pythonComminInfo.ideType;
            // Only PtoS builds an init context carrying the project URL, and other types call Init
            // with null.
            if (ideType == PythonSoftIdeType.PtoS)
            {
                context = new IDEPlayerInitContext()
                {
                    url = sb3Url,
                };
            }

            // With unloadLast false an existing stage view is kept, skipping creation and
            // resizing.
            if (unloadLast)
            {
                StageView?.Dispose();//先删除之前加载的IDE
                StageView = null;
            }
            
            if (StageView == null)
            {
                // Only PtoS and Avatar create a stage view here.
                if (_pythonComminInfo.ideType == PythonSoftIdeType.PtoS)
                {
                    StageView = new StageViewIDEPlayer(true);
                }
                else if (_pythonComminInfo.ideType == PythonSoftIdeType.Avatar)
                {
                    StageView = new StageViewAvatar(true);
                }

                StageView.AttachTo(this.gContentCom, true, -1);
                
                this.gContentCom.sortingOrder = 100;
                float widt = this.stageAndTernimal.width;

                // Height comes from width over 1.33. For a width of 665, the content is 500 high
                // and _stageView is 570, which is 70 taller.
                float hei = widt / 1.33f;
                
                _stageView.height = hei + 70;
                this.gContentCom.height = hei;

                StageView.Width = this.gContentCom.width;
                StageView.Height = this.gContentCom.height;
            }

            this.gContentCom.visible = true;

            // The AI dog proxy is wired in and its TTS cache cleared before Init, so the new stage
            // starts without old speech data.
            global::ScratchIDE.Proxy.IDEProxy.AiDog = AIDogProxy.Instance;

            AIDogProxy.Instance.ClearTtsCache();
            StageView.Init(context);

            // The ready flags and the load-success notification wait for initialization to finish.
            await StageView.WaitForInitialized();

            scratchIdeIsReady = true;
            this.Facade.SendNotification("EVT_IDE_LOAD_SUCCESS");
            // The keyboard check is a lambda, so it reads the quick input's state each time the
            // IDE asks.
            global::ScratchIDE.Proxy.IDEProxy.IsKeyBoardShown = () => _pythonQuickInput?.IsShown == true;
            _isSb3Ready = true;
        }
        #endregion

        private async FSTask CheckResult(string result)
        {
            // On a pass marker the cached answer is committed as right before the pass view shows.
            // Otherwise every "::edu_result:" marker is stripped, so "::edu_result:fail x" becomes
            // "fail x" in the terminal and error box.
            if (result.Contains("::edu_result:pass"))
            {
                var answerParamBuilder = QueryCachedCommitAnswerParamBuilder(true);
				answerParamBuilder.SetIsRight(1);
				TryCommitCurrentQuestionAnswer(answerParamBuilder, true);
                await ShowPass();
                answerParamBuilder = null;
            }
            else
            {
                CombineErrorToTerminalAndErrorBox(result.Replace("::edu_result:", ""), true, false);
            }
        }
    }
}
