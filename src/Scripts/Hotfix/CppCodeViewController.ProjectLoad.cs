/*
 * Moves the stage view between a windowed overlay and the embedded content area, and loads a C++
 * project's starting editor contents. LoadProjectData fetches project data, then the user's draft
 * (falling back to the server's default code), applies editable data when extend JSON is present,
 * and finally writes the draft or default code into the editor. InitProjectData prepares syntax
 * checking from a grammar-judgement config and falls back to the two-argument overload if that
 * fails. isSyntaxCheckReady is shared by InitProjectData and OnGrammarConfigLoaded.
 */
using System;
using System.IO;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Does nothing when StageView is null. The window state is recorded before the try block,
        /// so it changes even if attaching throws, and the finally block always makes the windowed
        /// components' visibility follow isOpen.
        /// </summary>
        public async FSTask OpenCppWindowMode(bool isOpen)
        {
            if (StageView != null)
            {
                _cppCodeCommonInfo.RunInWindowState = isOpen ? CodeCommonInfo.runInWindowState.Open : CodeCommonInfo.runInWindowState.None;
                try
                {
                    // Opening requires _isRunning as well; when not running, the stage is docked
                    // back into gContentCom, yet the finally block still shows the windowed
                    // components because isOpen is true.
                    if (isOpen && _isRunning)
                    {
                        // 打开后挂载CodeCommon里边的StageView
                        StageView.AttachTo(gWindowedContentCom, true, -1);
                        gWindowedContentCom.sortingOrder = 100;
                        GObject maskCur = gWindowedContentCom.GetChild("mask");
                        gWindowedContentCom.mask = maskCur.displayObject;
                        maskCur.visible = true;
                        // Capture starts only after the stage is attached and masked; the else
                        // branch ends it with the same "WindowedScratch" key.
                        await UIUtil.BeginCaptureWebView("WindowedScratch", true, true);
                        _courseProxy.LearningProxy.TrackIdeStageCommonNoParams("learning_class_stage_window_show");
                    }
                    else
                    {
                        UIUtil.EndCaptureWebView("WindowedScratch");
                        var maskCur = gWindowedContentCom.GetChild("mask");
                        gWindowedContentCom.mask = null;
                        maskCur.visible = false;
                        
                        StageView.AttachTo(gContentCom, true, -1);
                        gContentCom.sortingOrder = 100;
                        float width = this.stageAndTernimal.width;
                        // Keeps roughly a 4:3 stage; for example, width 400 gives height 400 /
                        // 1.33 ≈ 300.75, and _stageView becomes about 370.75, reserving 70 extra
                        // units.
                        float height = width / 1.33f;
                        this._stageView.height = height + 70;
                        this.gContentCom.height = height;
                        // The stage is sized from gContentCom after that container's height has
                        // been set, so it picks up the new height.
                        this.StageView.Width = this.gContentCom.width;
                        this.StageView.Height = this.gContentCom.height;
                        _courseProxy.LearningProxy.TrackIdeStageCommonNoParams("learning_class_stage_window_close");
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError(ex);
                }
                finally
                {
                    windowedStage.visible = isOpen;
                    gWindowedContentCom.visible = isOpen;
                }
            }
        }

        #region CPPCodeViewInit
        
        /// <summary>
        /// 向server请求获取项目默认数据
        /// </summary>
        public async FSTask LoadProjectData(byte[] bytesData)
        {
            CodeTimer.Start("Cpp Old GetProjectData");
            await GetProjectData(bytesData);
            CodeTimer.Stop("Cpp Old GetProjectData");
            // Drafts are fetched only when neither teacher mode nor free creation is active; in
            // those modes userDraftCode keeps whatever value it already had.
            if (!_cppCodeCommonInfo.isTeacherMode && !_cppCodeCommonInfo.isFreeCreation)
            {
                // 非免费创建模式且非老师预览模式，需要获取take的草稿数据
                CodeTimer.Start("Cpp Old GetProjectDraft");
                await GetProjectDraft();
                // 草稿箱获取结束后，由于判题那边需要重新设计，因此就在加载数据之前，写入一次默认的代码，而不是在加载结束后再进行一次设置
                if (!string.IsNullOrEmpty(userDraftCode))
                {
                    // _lastSaveCodes is set only from a real draft, before the fallback below
                    // overwrites userDraftCode with the server default.
                    _lastSaveCodes = userDraftCode;
                    UnityEngine.Debug.Log($"在普通模式下，_lastSaveCodes设置为:{userDraftCode}");
                }

                // A whitespace-only draft counts as missing and is replaced by
                // defaultCodeFromServer.
                if (string.IsNullOrEmpty(userDraftCode)
                    || string.IsNullOrWhiteSpace(userDraftCode))
                {
                    // 草稿没解析到，默认解析为服务器的代码
                    userDraftCode = defaultCodeFromServer;
                }

                CodeTimer.Stop("Cpp Old GetProjectDraft");
            }

            if (!string.IsNullOrEmpty(_cppCodeCommonInfo.projectDefaultExtendJson))
            {
                await FSTask.Delay(10);
                IL2Log.LogOnline($"SetEditableData->{_cppCodeCommonInfo.projectDefaultExtendJson}", TAG);
                // With isNot404DraftUrl set, homework editing still uses SetEditableData while
                // other cases use SetDefaultEditableData; otherwise SetEditableData is always
                // used.
                if (isNot404DraftUrl)
                {
                    if (!_isEditHomework)
                    {
                        SetDefaultEditableData();
                    }
                    else
                    {
                        SetEditableData();
                    }

                    IL2Log.LogOnline($"未拉取到用户的草稿数据->{_cppCodeCommonInfo.draftUrl}", TAG);
                }
                else
                {
                    SetEditableData();
                }

                await FSTask.Delay(20);
            }

            // 设置默认的编辑项目内容
            CodeTimer.Start("Cpp Old SetEdiorString");
            // For Skulpt with no draft, the editor string is not set; the button group is hidden
            // and the configured default file is opened instead.
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt && string.IsNullOrEmpty(userDraftCode))
            {
                this.groupBtns.visible = false;
                if (!string.IsNullOrEmpty(_cppCodeCommonInfo.defaultOpenFile))
                {
                    await OpenFile(ProjectPath + workspace + "/" + _cppCodeCommonInfo.defaultOpenFile);
                }
            }
            else
            {
                // Both branches do the same work, but the new-loading branch calls SetEditorString
                // without awaiting it, while the old branch awaits each call.
                if(GlobalDefine.IsUseNewLoading) {
                    if (!string.IsNullOrEmpty(userDraftCode)
                        && !string.IsNullOrWhiteSpace(userDraftCode)) {
                        SetEditorString(userDraftCode);
                    } else {
                        SetEditorString(defaultCodeFromServer);
                        if(_cppCodeCommonInfo.isFreeCreation) {
                            curOpenFileName = ".tmpCpp";
                            // The workspace directory is created first so that writing into
                            // workspace does not fail on a missing folder.
                            if(!Directory.Exists(ProjectPath + workspace)) {
                                Directory.CreateDirectory(ProjectPath + workspace);
                            }
                            // The same default code is written twice, once directly under
                            // ProjectPath and once inside the workspace subfolder.
                            File.WriteAllText(ProjectPath + curOpenFileName, defaultCodeFromServer);
                            File.WriteAllText(ProjectPath + workspace + "/" + curOpenFileName, defaultCodeFromServer);
                        }
                    }
                } else {
                    if (!string.IsNullOrEmpty(userDraftCode) && !string.IsNullOrWhiteSpace(userDraftCode))
                    {
                        await SetEditorString(userDraftCode);
                    }
                    else
                    {
                    
                        await SetEditorString(defaultCodeFromServer);
                    
                        // 如果是免费创作的话，将openfile文件命名为.tmpCpp文件且写入respondproject数据
                        if (_cppCodeCommonInfo.isFreeCreation)
                        {
                            curOpenFileName = ".tmpCpp";
                            if (!Directory.Exists(ProjectPath + workspace))
                            {
                                Directory.CreateDirectory(ProjectPath + workspace);
                            }
                            File.WriteAllText(ProjectPath + curOpenFileName, defaultCodeFromServer);
                            File.WriteAllText(ProjectPath + workspace + "/" + curOpenFileName, defaultCodeFromServer);
                        }
                    }    
                }
            }
            CodeTimer.Stop("Cpp Old SetEdiorString");
        }

        /// <summary>
        /// 新加一个初始化函数，结合判题的新逻辑
        /// </summary>
        /// <returns></returns>
        public async FSTask<bool> InitProjectData()
        {
            // Without a grammar-judgement URL, this returns true and leaves isSyntaxCheckReady
            // unchanged.
            if (string.IsNullOrEmpty(_cppCodeCommonInfo.grammarJudgementUrl)) {
                return true;
            }
            // Cleared first so that anything checking during loading sees syntax checking as not
            // ready.
            isSyntaxCheckReady = false;
            CodeTimer.Start("新判题逻辑时间");
            var result = await InitGrammarConfigByServer();
            CodeTimer.Stop("新判题逻辑时间");
            if (!result)
            {
                //如果json配置文件解析失败，需要用查询到index.js进行处理
                UnityEngine.Debug.Log("下载判题的json失败，此处开始走老的逻辑来解析");
                CodeTimer.Start("老判题逻辑时间");
                // The fallback's result is returned as is; this method does not set
                // isSyntaxCheckReady to true on this path.
                var isSucc = await InitProjectData(null, "");
                CodeTimer.Stop("老判题逻辑时间");
                return isSucc;
            }
            else
            {
                UnityEngine.Debug.Log("成功读取判题的json并解析");
                isSyntaxCheckReady = true;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Callback that sets readiness directly from the loader's result, so a false result turns
        /// syntax checking off again.
        /// </summary>
        private void OnGrammarConfigLoaded(bool isReady) 
        {
            this.isSyntaxCheckReady = isReady; 
        }
    }
}
