/*
 * Runs a Python coding question through its whole flow. InitCustomConfig builds the start info
 * from the question config, and a missing config means free creation. InitCodeTemplates adds
 * editor flags and code templates to that start info. ShowQuestionUI restores a saved draft URL
 * and the homework status, then EnterIDE opens the Python IDE with the start info.
 * InitCustomConfig creates _startInfo anew, so if it runs after InitCodeTemplates the settings
 * written there are lost. GetDraft reads drafts back from the open IDE's view controller as code
 * bytes, saved under a .py extension.
 */
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using UnityEngine;
using Dravilix.Morton3D.Runtime;
using VeryFS.Framework.Runtime.MVC;
using LitJson;
using System;
using VeryFS.Utilities.Async;
using Cysharp.Threading.Tasks;

namespace Scripts.Hotfix
{
    public class RabbitRobotPythonTemplate : Scratch2DMortonQuestionTemplate, IQuestionElement
    {
        /// <summary>
        /// The answer type of PythonAnswer uses this name, and a saved draft answer must carry it
        /// to be reused in ShowQuestionUI.
        /// </summary>
        public const string TemplateName = "hardware-python";

        private PythonCourseStartInfo _startInfo;
        public PythonCourseStartInfo StartInfo => _startInfo;
        
        public RabbitRobotPythonTemplate(IConfig config) : base(config)
        {
        }

        /// <summary>
        /// Reads optional settings from the "questionItem" section. Each flag is set only when its
        /// key is present, and a present but null value counts as false. When "codeTemplates" is
        /// present the list is replaced by a fresh one, so earlier entries are dropped. Template
        /// fields whose keys are absent keep their defaults.
        /// </summary>
        public void InitCodeTemplates(IConfig config)
        {
            if (config.Has("questionItem"))
            {
                var questionItemConfig = config.Read("questionItem");
                if (questionItemConfig != null)
                {
                    if (questionItemConfig.Has("inputCursorEnableInDraft"))
                    {
                        _startInfo.inputCursorEnableInDraft = !questionItemConfig.isNull("inputCursorEnableInDraft") && questionItemConfig.ReadBool("inputCursorEnableInDraft");
                    }

                    if (questionItemConfig.Has("bulkDeleteEnabled"))
                    {
                        _startInfo.bulkDeleteEnabled = !questionItemConfig.isNull("bulkDeleteEnabled") && questionItemConfig.ReadBool("bulkDeleteEnabled");
                    }

                    if (questionItemConfig.Has("defaultMobileComment"))
                    {
                        _startInfo.defaultMobileComment = !questionItemConfig.isNull("defaultMobileComment") && questionItemConfig.ReadBool("defaultMobileComment");
                    }

                    if (questionItemConfig.Has("enableMobileComment"))
                    {
                        _startInfo.enableMobileComment = !questionItemConfig.isNull("enableMobileComment") && questionItemConfig.ReadBool("enableMobileComment");
                    }

                    if (questionItemConfig.Has("codeTemplates"))
                    {
                        _startInfo.CodeTemplates = new List<CodeCommonTemplate>();
                        var templates = questionItemConfig.ReadArray("codeTemplates");
                        foreach (var t in templates)
                        {
                            var template = new CodeCommonTemplate();
                            if (t.Has("codeTemplateType"))
                            {
                                template.codeTemplateType = t.ReadString("codeTemplateType");
                            }

                            if (t.Has("showText"))
                            {
                                template.showText = t.ReadString("showText");
                            }

                            if (t.Has("content"))
                            {
                                template.content = t.ReadString("content");
                            }

                            if (t.Has("description"))
                            {
                                template.description = t.ReadString("description");
                            }

                            if (t.Has("coverImageUrl"))
                            {
                                template.coverImageUrl = t.ReadString("coverImageUrl");
                            }

                            _startInfo.CodeTemplates.Add(template);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts from a free-creation start info. Any non-null config turns free creation off,
        /// even one without a projectUrl. Both URLs are joined from three parts, so httpPre "a/",
        /// relativePath "b" and suffix ".py" give "a/b.py".
        /// </summary>
        protected override void InitCustomConfig(IConfig config)
        {
            _startInfo = new PythonCourseStartInfo();
            _startInfo.isFreeCreation = true;
            // The app proxy is marked as not free creation whatever the config says; this step is
            // skipped when there is no proxy.
            if (_appProxy != null) _appProxy.IsFreeCreation = false;
            //is no config,is free creation
            if (config != null)
            {
                _startInfo.isFreeCreation = false;
                _startInfo.courseName = config.ReadString("name");
                var url = config.Read("projectUrl");
                if (url != null)
                {
                    var httpPre = url.ReadString("httpPre");
                    var relativePath = url.ReadString("relativePath");
                    var suffix = url.ReadString("suffix");
                    _startInfo.projectUrl = httpPre + relativePath + suffix;
                    _startInfo.isFreeCreation = false;
                }
                // sb3Url is read only when the key exists, whereas a missing projectUrl simply
                // leaves projectUrl unset.
                if (config.Has("sb3Url"))
                {
                    url = config.Read("sb3Url");
                    if (url != null)
                    {
                        var httpPre = url.ReadString("httpPre");
                        var relativePath = url.ReadString("relativePath");
                        var suffix = url.ReadString("suffix");
                        _startInfo.sb3Url = httpPre + relativePath + suffix;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the loading popup if it is not already visible. It then restores a draft URL,
        /// checks for submitted homework and finally opens the IDE. EnterIDE runs only after both
        /// awaited requests finish.
        /// </summary>
        public override async void ShowQuestionUI()
        {
            _startInfo.isEditHomework = editHomework;
            if (!PopupLoadingMediator.IsVisible)
                VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);

            // Free creation and homework editing skip the draft lookup, and DraftUrl keeps
            // whatever value it already holds.
            if (!_startInfo.isFreeCreation && !editHomework)
            {
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_TEXT", "获取工程历史数据...");
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
                var draftRaw = await _courseProxy.LearningProxy.GetDraft(_courseProxy.LearningProxy
                    .CurrentCalculusId, false);
                // If the request was cancelled during the wait, the course shuts down and the IDE
                // is never opened.
                if (WebAPI.Instance.IsRequestCanceled)
                {
                    await _courseProxy.Shutdown(false);
                    return;
                }

                if (draftRaw != null)
                {
                    try
                    {
                        // The draft may be a single object or an array. For an array the last
                        // entry is used, and an empty array means there is no draft.
                        JsonData draftList = draftRaw;
                        if (draftRaw is { IsArray: true })
                        {
                            if (draftRaw.Count > 0)
                            {
                                draftList = draftRaw[draftRaw.Count - 1];
                            }
                            else
                            {
                                draftList = null;
                            }
                        }

                        if (draftList != null && draftList.ContainsKey("contentJson"))
                        {
                            // contentJson holds a JSON string that has to be parsed again. Only
                            // the question whose id matches the current question is examined, and
                            // only the first answer of its first answer-list entry.
                            var draftData = JsonMapper.ToObject((string)draftList["contentJson"]);
                            if (draftData.ContainsKey("questionList") && draftData["questionList"].IsArray)
                            {
                                foreach (JsonData draftInfo in draftData["questionList"])
                                {
                                    if (draftInfo.ContainsKey("id") && _question.id == (int)draftInfo["id"])
                                    {
                                        if (draftInfo.ContainsKey("answerList") && draftInfo["answerList"].IsArray &&
                                            draftInfo["answerList"].Count > 0)
                                        {
                                            var answerList = draftInfo["answerList"][0]["answer"];
                                            if (answerList.IsArray && answerList.Count > 0)
                                            {
                                                var answer = answerList[0];
                                                // Answers of another type are ignored. The first
                                                // data element of a matching answer becomes
                                                // DraftUrl, and break stops the search at that first
                                                // match.
                                                if (answer["type"].ToString() == TemplateName &&
                                                    answer["data"].IsArray && answer["data"].Count > 0)
                                                {
                                                    DraftUrl = answer["data"][0].ToString();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception while parsing is only logged. DraftUrl keeps its previous
                        // value and the IDE still opens.
                        Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
                    }
                }
            }

            if (IsHomework)
            {
                // The flag is reset first, so it ends up true only when the request returns at
                // least one homework item.
                HasAlreadySubmitHomework = false;
                var homework = await _courseProxy.LearningProxy.RequestHomework(0);
                if (homework != null && homework.homeworkItems is { Count: > 0 })
                {
                    HasAlreadySubmitHomework = true;
                }
            }

            EnterIDE();
        }

        public override StageElementAction CreateAction(Question q, IPlayer player, int errorCount)
        {
            // ShowQuestionUI matches draft entries against _question.id, so this must run before a
            // draft lookup.
            _question = q;
            return new CustomQuestionDefaultRenderAction(q, name + "Element", player, errorCount);
        }

        /// <summary>
        /// Copies the homework flag and draft URL into the start info just before opening, so the
        /// IDE receives the values ShowQuestionUI settled on.
        /// </summary>
        private void EnterIDE()
        {
            _startInfo.isHomework = IsHomework;
            _startInfo.draftUrl = DraftUrl;
            Debug.LogFormat("python startinfo {0}", _startInfo.ToString());
            // Free creation navigates to the IDE view. A course question instead shows it as a
            // window, passing false as the last argument.
            if (_startInfo.isFreeCreation)
            {
                //打开编程IDE
                VeryFacade.Instance.NavigateView("PopupPythonIDE.PythonIDE", new object[] { _startInfo });
            }
            else
            {
                //作业 无路存储 返回时还回到之前的Morton页面
                VeryFacade.Instance.ShowWindowAsync("PopupPythonIDE.PythonIDE", new object[] { _startInfo }, false);
            }
        }

        public override async FSTask<byte[]> GetDraft()
        {
            // Depends on the IDE that EnterIDE opened being registered under this mediator name
            // with a PythonMortonViewController as its view controller.
            var ideMediator = VeryFacade.Instance.RetrieveMediator("PopupPythonIDEMediator") as PopupPythonIDEMediator;            
            return await ((PythonMortonViewController)ideMediator.ViewController).GetCodeBytes();
        }

        public override string GetDraftHeader()
        {
            // Fixed editor page prefix with the type set to python, ending in an open url=
            // parameter.
            return "https://py.editor.example/editor.html?type=python&url=";
        }

        /// <summary>
        /// 获取轻量草稿 为空表示没有轻量草稿
        /// </summary>
        /// <returns></returns>
        public override async FSTask<byte[]> GetLightDraft()
        {
            return null;
        }

        public override string GetDraftExtension()
        {
            // Drafts are stored as Python source files.
            return ".py";
        }
    }
}
