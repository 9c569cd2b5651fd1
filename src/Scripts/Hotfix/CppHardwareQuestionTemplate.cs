/*
 * Sets up and opens a C++ hardware coding question. It reads course config into a start-info
 * object, may restore the learner's latest draft URL from the server, checks whether homework was
 * already submitted, and then opens the IDE window with that start info. InitCustomConfig creates
 * a fresh start-info object, so anything written into it earlier is replaced. CreateAction stores
 * the question whose id ShowQuestionUI later matches against draft entries. GetDraft reads the
 * current code back through the IDE mediator's view controller, so it only works while that
 * mediator is registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using Dravilix.Morton3D.Runtime;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix {
    /// <summary>
    /// Question template identified by TemplateName; the same name tags saved answers and is
    /// checked when a draft is restored.
    /// </summary>
    public class CppHardwareQuestionTemplate : Scratch2DMortonQuestionTemplate, IQuestionElement {
        public const string TemplateName = "hardware-cplusplus";
        /// <summary>
        /// Single object handed to the IDE window; it collects config values, code templates,
        /// homework flags and the draft URL before EnterIDE sends it.
        /// </summary>
        private CppHardwareCourseStartInfo _startInfo;

        public CppHardwareCourseStartInfo StartInfo {
            get { return _startInfo; }
        }

        public override string GetDraftExtension() {
			return ".cpp";
		}
        public CppHardwareQuestionTemplate(IConfig config) : base(config) {
        }

        /// <summary>
        /// Each flag is written only when its key exists under questionItem; a key that is present
        /// but null becomes false, and a missing key keeps the earlier value.
        /// </summary>
        public void InitCodeTemplates(IConfig config) {
            if (config.Has("questionItem")) {
                var questionItem = config.Read("questionItem");
                if (questionItem != null) {
                    if (questionItem.Has("lockEnglishInput")) {
                        _startInfo.lockEnglishInput = questionItem.isNull("lockEnglishInput")
                            ? false
                            : questionItem.ReadBool("lockEnglishInput");
                    }

                    if (questionItem.Has("inputCursorEnableInDraft")) {
                        _startInfo.inputCursorEnableInDraft = questionItem.isNull("inputCursorEnableInDraft")
                            ? false
                            : questionItem.ReadBool("inputCursorEnableInDraft");
                    }

                    if (questionItem.Has("codeTemplatesUsedOnMobile")) {
                        _startInfo.UseQuickInputDefault = questionItem.isNull("codeTemplatesUsedOnMobile")
                            ? false
                            : questionItem.ReadBool("codeTemplatesUsedOnMobile");
                    }

                    if (questionItem.Has("codeTemplates")) {
                        // The key being present replaces any earlier list, even when the array is
                        // empty; entries keep array order, and fields missing from an entry stay
                        // at their defaults.
                        _startInfo.CodeTemplates = new List<CodeCommonTemplate>();
                        var codeTemplates = questionItem.ReadArray("codeTemplates");
                        for (int i = 0; i < codeTemplates.Length; i++) {
                            var codeTemplate = codeTemplates[i];
                            var item = new CodeCommonTemplate();
                            if (codeTemplate.Has("codeTemplateType")) {
                                item.codeTemplateType = codeTemplate.ReadString("codeTemplateType");
                            }

                            if (codeTemplate.Has("showText")) {
                                item.showText = codeTemplate.ReadString("showText");
                            }

                            if (codeTemplate.Has("content")) {
                                item.content = codeTemplate.ReadString("content");
                            }

                            if (codeTemplate.Has("description")) {
                                item.description = codeTemplate.ReadString("description");
                            }

                            this._startInfo.CodeTemplates.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts as free creation and switches to course mode for any non-null config; a null
        /// config leaves only the free-creation defaults.
        /// </summary>
        protected override void InitCustomConfig(IConfig config) {
            this._startInfo = new CppHardwareCourseStartInfo();
            this._startInfo.isFreeCreation = true;
            // The app proxy is marked as not free creation whenever it exists, whatever the config
            // holds.
            if (_appProxy != null)
                this._appProxy.IsFreeCreation = false;
            if (config != null) {
                this._startInfo.isFreeCreation = false;
                this._startInfo.courseName = config.ReadString("name");
                var projectUrl = config.Read("projectUrl");
                if (projectUrl != null) {
                    string httpPre = projectUrl.ReadString("httpPre");
                    string relativePath = projectUrl.ReadString("relativePath");
                    string suffix = projectUrl.ReadString("suffix");
                    // The three parts are joined without separators, e.g. "a/" + "b" + ".cpp"
                    // gives "a/b.cpp".
                    _startInfo.projectUrl = httpPre + relativePath + suffix;
                    _startInfo.isFreeCreation = false;
                }

                // sb3Url is built the same way as projectUrl but does not affect isFreeCreation.
                if (config.Has("sb3Url")) {
                    projectUrl = config.Read("sb3Url");
                    if (projectUrl != null) {
                        string httpPre = projectUrl.ReadString("httpPre");
                        string relativePath = projectUrl.ReadString("relativePath");
                        string suffix = projectUrl.ReadString("suffix");
                        _startInfo.sb3Url = httpPre + relativePath + suffix;
                    }
                }
            }
        }

        /// <summary>
        /// Order is: loading popup, optional draft fetch, optional homework check, then EnterIDE,
        /// which runs last so the draft URL and homework flag are already set.
        /// </summary>
        public override async void ShowQuestionUI() {
            _startInfo.isEditHomework = editHomework;

            bool isFunnyC = false;
            // Used only to tell whether the current learning unit is a FunnyC unit, which picks
            // the loading popup.
            var _appProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance
                    .RetrieveProxy("AppProxy")
                as AppProxy;
            var data = _appProxy?.GetLearningUnit();
            if (data != null && data.lessonLevelUnitData != null) {
                isFunnyC = data.lessonLevelUnitData.isFunnyCUnit();
            }

            // A loading popup is opened only when none is already visible.
            if (!PopupLoadingMediator.IsVisible) {
                if (isFunnyC) {
                    VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.ShowWindowAsync(
                        "PopupCommonCodeLoading.Common", null, true);
                } else {
                    VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.ShowWindowAsync(
                        "PopupLoading.Common", null, true);
                }
            }

            if (!_startInfo.isFreeCreation && !editHomework) {
                // 不是自由创作才拉取草稿，自由创作时不应该创建草稿
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately(
                    "UI_LOADING_TEXT", "获取工程历史数据...");
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotificationImmediately(
                    "UI_LOADING_PROGRESS", 100);
                var draftRaw =
                    await _courseProxy.LearningProxy.GetDraft(_courseProxy.LearningProxy.CurrentCalculusId, false);
                // When the user cancels the request, the course shuts down and the IDE is never
                // opened.
                if (WebAPI.Instance.IsRequestCanceled) {
                    await _courseProxy.Shutdown(false);
                    return;
                }

                if (draftRaw != null) {
                    // 解析草稿数据
                    try {
                        // The server may return either one draft or an array of drafts; for an
                        // array the last element is used, and an empty array yields no draft.
                        LitJson.JsonData draftList = draftRaw;
                        if (draftRaw != null && draftRaw.IsArray) {
                            if (draftRaw.Count > 0) {
                                draftList = draftRaw[draftRaw.Count - 1];
                            }
                            else {
                                draftList = null;
                            }
                        }

                        if (draftList != null && draftList.ContainsKey("contentJson")) {
                            // contentJson holds a JSON string, so it is parsed a second time to
                            // reach questionList.
                            var draftData = LitJson.JsonMapper.ToObject((string)draftList["contentJson"]);
                            if (draftData.ContainsKey("questionList") && draftData["questionList"].IsArray) {
                                foreach (LitJson.JsonData draftInfo in draftData["questionList"] as IEnumerable) {
                                    // 匹配ID
                                    if (draftInfo.ContainsKey("id") && _question.id == (int)draftInfo["id"]) {
                                        if (draftInfo.ContainsKey("answerList") && draftInfo["answerList"].IsArray &&
                                            draftInfo["answerList"].Count > 0) {
                                            var answerList = draftInfo["answerList"][0]["answer"];
                                            if (answerList.IsArray && answerList.Count > 0) {
                                                var answer = answerList[0];
                                                if (answer["type"].ToString() == CppHardwareQuestionTemplate
                                                        .TemplateName &&
                                                    answer["data"].IsArray && answer["data"].Count > 0) {
                                                    this.DraftUrl = answer["data"][0].ToString();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e) {
                        // Parse errors are logged and swallowed, so the IDE still opens, just
                        // without a draft URL.
                        Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
                    }
                }
            }

            if (IsHomework) {
                // Reset first so a failed or empty request leaves the flag false; it becomes true
                // only when homework items come back.
                this.HasAlreadySubmitHomework = false;
                var homework = await _courseProxy.LearningProxy.RequestHomework(0);
                if (homework != null && homework.homeworkItems?.Count > 0) {
                    this.HasAlreadySubmitHomework = true;
                }
            }

            EnterIDE();
        }

        public override StageElementAction CreateAction(Question q, IPlayer player, int errorCount) {
            // Saves the question for the id match in ShowQuestionUI, so this must run before that
            // method.
            _question = q;
            return new CustomQuestionDefaultRenderAction(q, name + "Element", player, errorCount);
        }

        /// <summary>
        /// Free creation navigates to the IDE view, while course mode opens it as a window; both
        /// pass the same start-info object.
        /// </summary>
        void EnterIDE() {
            this._startInfo.isHomework = IsHomework;
            this._startInfo.draftUrl = DraftUrl;
            Debug.LogFormat("cpp startinfo {0}", this._startInfo.ToString());
            if (this._startInfo.isFreeCreation) {
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.NavigateView(
                    "PopupCppHardIDE.PythonIDE",
                    new object[] { this._startInfo } // 发送代码模块创建信息
                );
            }
            else {
                VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.ShowWindowAsync(
                    "PopupCppHardIDE.PythonIDE",
                    new object[] { this._startInfo },
                    false
                );
            }
        }

        /// <summary>
        /// Looks up the IDE mediator by name and asks its view controller for the code bytes; this
        /// depends on the IDE being open with a CppHardwareViewController.
        /// </summary>
        public override FSTask<byte[]> GetDraft() {
            var popup = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance
                    .RetrieveMediator(
                        "PopupCppHardIDEMediator") as
                PopupCppHardIDEMediator;
            return (popup.ViewController as CppHardwareViewController).GetCodeBytes();
        }

        /// <summary>
        /// Fixed editor address with a cpp type parameter, ending in "url=".
        /// </summary>
        public override string GetDraftHeader() {
			return "https://py.editor.example/editor.html?type=cpp&url=";
		}
		/// <summary>
		/// Returns null, so no light draft is ever provided.
		/// </summary>
		public override async FSTask<byte[]> GetLightDraft() {
			return default;
		}
    }
}
