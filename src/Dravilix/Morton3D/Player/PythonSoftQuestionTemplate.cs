/*
 * Builds and drives Python coding questions for the PythonSoft IDE. A static factory picks a
 * concrete template from the question item's ideType, and InitConfig parses the question config
 * into a fresh PythonCommonInfo that the IDE window receives when ShowQuestionUI opens it. Before
 * the window opens, GetDraft may fetch the learner's saved draft and redirect the info's draft URL
 * and extension JSON, while BuildAnswerFromJson turns a stored answer record back into a
 * PythonSoftAnswer. Saving and draft capture go through the IDE popup's mediator, so those calls
 * need that window registered. The default subclass runs the base InitConfig before its own
 * override, because the base creates the commonInfo the override writes to.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Scripts.Application;
using Scripts.Hotfix;
using GlobalDefine = Scripts.Hotfix.GlobalDefine;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player
{
    public abstract class PythonQuestionTemplate : CodeQuestionTemplate
    {
        /// <summary>
        /// Log tag for the draft URL trace written in GetDraft.
        /// </summary>
        private const string TAG = "PythonQuestionTemplate";
        /// <summary>
        /// Serves as the template name, as the answer type that BuildAnswerFromJson and GetDraft
        /// match case-insensitively, and as the type stored in built answers.
        /// </summary>
        public const string TemplateName = "PYTHON";
        /// <summary>
        /// Created anew by each InitConfig call; it is the object handed to the IDE window and to
        /// every answer this template builds.
        /// </summary>
        protected PythonCommonInfo commonInfo;

        /// <summary>
        /// Returns the same object as commonInfo, so writes through CodeCommonInfo and through
        /// commonInfo below land on one instance.
        /// </summary>
        public override CodeCommonInfo CodeCommonInfo => commonInfo;

        /// <summary>
        /// Only sets the name and looks up the proxies; it does not parse the config, so a subclass
        /// must call InitConfig itself before commonInfo is usable.
        /// </summary>
        protected PythonQuestionTemplate(Config.IConfig config)
        {
            name = TemplateName;
            AppProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy;
            CourseProxy = VeryFacade.Instance.RetrieveProxy(CourseProxy.Name) as CourseProxy;
        }

        /// <summary>
        /// Marks the app as in PythonSoft IDE mode before choosing a subclass, even when the config
        /// holds no question item. A missing questionItem, a null one, "PtoS" and any unlisted
        /// ideType all yield DefaultPythonQuestionTemplate.
        /// </summary>
        public static PythonQuestionTemplate CreateTemplate(Config.IConfig config)
        {
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy;
            if (appProxy != null)
            {
                appProxy.CodeIdeType = CodeIDEType.PythonSoft;
            }

            if (config.Has("questionItem"))
            {
                var questionItemConfig = config.Read("questionItem");
                if (questionItemConfig != null)
                {
                    var ideType = questionItemConfig.ReadString("ideType");
                    switch (ideType)
                    {
                        case "OJ":
                            return new PythonOJQuestionTemplate(config);
                        case "PtoS":
                            return new DefaultPythonQuestionTemplate(config);
                        case "Normal":
                            return new PythonNormalQuestionTemplate(config);
                        case "SKULPT":
                            return new PythonSkulptQuestionTemplate(config);
                        case "AIDog":
                            return new PythonAIDogQuestionTemplate(config);
                        case "Avatar":
                            return new PythonAvatarQuestionTemplate(config);
                        case "hardwareDownload":
                            return new PythonHardwareDownloadQuestionTemplate(config);
                        default:
                            return new DefaultPythonQuestionTemplate(config);
                    }
                }
            }

            return new DefaultPythonQuestionTemplate(config);
        }

        /// <summary>
        /// Parses the question item into a new commonInfo. When config is null, CommonConfig keeps
        /// its previous value and only the timestamp, an empty info object and the registration at
        /// the end are produced.
        /// </summary>
        protected override void InitConfig(Config.IConfig config)
        {
            if (config != null)
            {
                CommonConfig = new Config.Question(config);
            }
            

            // Entry time is measured on the unscaled real-time clock, so pauses or time scaling in
            // the scene do not shift it.
            EnterTime = Time.realtimeSinceStartup;
            commonInfo = new PythonCommonInfo();
            if (CommonConfig != null)
            {
                // The question id comes from the parsed Question rather than from questionItem; it
                // is also the key used when registering the IDE type at the end.
                commonInfo.questionId = CommonConfig.questionId;
            }
            if (config != null && config.Has("questionItem"))
            {
                var questionItemConfig = config.Read("questionItem");
                if (questionItemConfig != null)
                {
                    commonInfo.grammarJudgementUrl = questionItemConfig.ReadString("grammarJudgementUrl");
                    commonInfo.sb3Url = questionItemConfig.ReadString("playerUrl");
                    if (questionItemConfig.Has("beforeCommitForceRun"))
                    {
                        // Absent flags of this kind are written as false explicitly, so a reused
                        // info object never carries a stale true.
                        commonInfo.beforeCommitForceRun = questionItemConfig.ReadBool("beforeCommitForceRun");
                    }
                    else
                    {
                        commonInfo.beforeCommitForceRun = false;
                    }
                    
                    if (questionItemConfig.Has("answer"))
                    {
                        commonInfo.answerUrl = questionItemConfig.ReadString("answer");
                    }
                    if (questionItemConfig.Has("projectExtendJson"))
                    {
                        commonInfo.projectDefaultExtendJson =questionItemConfig.ReadString("projectExtendJson");
                    }
                    if (questionItemConfig.Has("projectExtendJsonMD5"))
                    {
                        commonInfo.projectExtendJsonMD5 = questionItemConfig.ReadString("projectExtendJsonMD5"); 
                    }
                    
                    if (questionItemConfig.Has("taskTargetContentJson"))
                    {
                        commonInfo.taskTargetContentJson =questionItemConfig.ReadString("taskTargetContentJson"); 
                    }
                    // Course name is read from the top-level config, not from questionItem.
                    commonInfo.courseName = config.ReadString("name");
                    if (questionItemConfig.Has("showDebugMode"))
                    {
                        commonInfo.showDebugMode = questionItemConfig.ReadBool("showDebugMode");
                    }
                    else
                    {
                        commonInfo.showDebugMode = false;
                    }

                    commonInfo.projectUrl = questionItemConfig.ReadString("projectUrl");
                    if (commonInfo.projectUrl.StartsWith("//"))
                    {
                        commonInfo.projectUrl = "https:" + commonInfo.projectUrl;
                    }
                    // Only the exact value "MANUAL" makes the question homework; the template's
                    // own IsHomework flag mirrors it and gates skipping, draft loading and the
                    // submitted-homework check.
                    commonInfo.isHomework = questionItemConfig.ReadString("correctType") == "MANUAL";
                    IsHomework = commonInfo.isHomework;
                    commonInfo.defaultOpenFile = questionItemConfig.ReadString("defaultOpenFile");
                    if (questionItemConfig.Has("runResultShowUrl"))
                    {
                        commonInfo.runResultShowUrl = questionItemConfig.ReadString("runResultShowUrl");
                    }

                    // H5 support is switched off for every Python question regardless of config.
                    commonInfo.isSupportH5 = false;

                    // For these optional flags a key present with a null value becomes false,
                    // while an absent key leaves the field at its existing value.
                    if (questionItemConfig.Has("lockEnglishInput"))
                    {
                        CodeCommonInfo.lockEnglishInput = !questionItemConfig.isNull("lockEnglishInput") && questionItemConfig.ReadBool("lockEnglishInput");
                    }

                    if (questionItemConfig.Has("inputCursorEnableInDraft"))
                    {
                        commonInfo.inputCursorEnableInDraft = !questionItemConfig.isNull("inputCursorEnableInDraft") && questionItemConfig.ReadBool("inputCursorEnableInDraft");
                    }
                    if (questionItemConfig.Has("runInWindow"))
                    {
                        CodeCommonInfo.runInWindow = !questionItemConfig.isNull("runInWindow") && questionItemConfig.ReadBool("runInWindow");
                    }
                    if (questionItemConfig.Has("virtualKey"))
                    {
                        commonInfo.virtualKey = !questionItemConfig.isNull("virtualKey") && questionItemConfig.ReadBool("virtualKey");
                    }

                    if (questionItemConfig.Has("codeTemplatesUsedOnMobile"))
                    {
                        commonInfo.UseQuickInputDefault = !questionItemConfig.isNull("codeTemplatesUsedOnMobile") && questionItemConfig.ReadBool("codeTemplatesUsedOnMobile");
                    }
                    
                    // The template list is only created when the key exists and is non-null;
                    // otherwise codeTemplates keeps its default.
                    if (questionItemConfig.Has("codeTemplates") && !questionItemConfig.isNull("codeTemplates"))
                    {
                        commonInfo.codeTemplates = new List<CodeCommonTemplate>();

                        var codeTemplatesConfig = questionItemConfig.ReadArray("codeTemplates");
                        // Each array entry becomes one PythonCodeTemplate; fields missing from an
                        // entry stay at the template's defaults, and entries are added in config
                        // order.
                        foreach (var config1 in codeTemplatesConfig)
                        {
                            var codeTemplate = new PythonCodeTemplate();
                            if (config1.Has("codeTemplateType"))
                            {
                                codeTemplate.codeTemplateType = config1.ReadString("codeTemplateType");
                            }

                            if (config1.Has("showText"))
                            {
                                codeTemplate.showText = config1.ReadString("showText");
                            }

                            if (config1.Has("content"))
                            {
                                codeTemplate.content = config1.ReadString("content");
                            }

                            if (config1.Has("description"))
                            {
                                codeTemplate.description = config1.ReadString("description");
                            }

                            if (config1.Has("coverImageUrl"))
                            {
                                codeTemplate.coverImageUrl = config1.ReadString("coverImageUrl");
                            }

                            commonInfo.codeTemplates.Add(codeTemplate);
                        }
                    }

                    // realTimeModeType takes precedence over the older boolean realTimeMode:
                    // "hardWareDownload" maps to 2, "hardWareRealTime" to 1, any other string to
                    // 0. With only realTimeMode, true maps to 1 and false to 0; with neither key,
                    // 0.
                    if (questionItemConfig.Has("realTimeModeType"))
                    {
                        var type = questionItemConfig.ReadString("realTimeModeType");
                        if (type == "hardWareDownload")
                        {
                            commonInfo.hardwareMode = 2;
                        }else if (type == "hardWareRealTime")
                        {
                            commonInfo.hardwareMode = 1;
                        }
                        else
                        {
                            commonInfo.hardwareMode = 0;
                        }
                    }
                    else if (questionItemConfig.Has("realTimeMode"))
                    {
                        commonInfo.hardwareMode = questionItemConfig.ReadBool("realTimeMode") ? 1 : 0;
                    }
                    else
                    {
                        commonInfo.hardwareMode = 0;
                    }

                    if (questionItemConfig.Has("mainBoardType"))
                    {
                        // The raw mainBoardType value is translated to a board name through the
                        // hardware manager; with no key the board type is reset to null.
                        commonInfo.controlBoardType = Singleton<HardwareManager>.Instance.GetBoardName(questionItemConfig.ReadString("mainBoardType"));
                    }
                    else
                    {
                        commonInfo.controlBoardType = null;
                    }
                    
                    if (questionItemConfig.Has("enableMobileComment"))
                    {
                        CodeCommonInfo.enableMobileComment = !questionItemConfig.isNull("enableMobileComment") && questionItemConfig.ReadBool("enableMobileComment");
                    }

                    if (questionItemConfig.Has("defaultMobileComment"))
                    {
                        CodeCommonInfo.defaultMobileComment = !questionItemConfig.isNull("defaultMobileComment") && questionItemConfig.ReadBool("defaultMobileComment");
                    }
                    
                    if (questionItemConfig.Has("bulkDeleteEnabled"))
                    {
                        CodeCommonInfo.bulkDeleteEnabled = !questionItemConfig.isNull("bulkDeleteEnabled") && questionItemConfig.ReadBool("bulkDeleteEnabled");
                    }
                    
                    // Runs last so the stage setup sees the question item after all fields above
                    // have been filled.
                    InitStageType(questionItemConfig);
                }
            }
            
            var appProxy = VeryFacade.Instance.RetrieveProxy(AppProxy.Name) as AppProxy;
            // This registers the question id as a PythonSoft IDE question. The id is read from
            // commonInfo, which takes it from the question config above.
            appProxy?.AddTypeToDic(commonInfo.questionId, CodeIDEType.PythonSoft);
        }

        /// <summary>
        /// Rebuilds an answer only from the first entry of the "answer" array, and only when its
        /// type equals "PYTHON" ignoring case and it has at least one data item. Any other shape
        /// returns null.
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            // Missing run count defaults to 0 and missing capture and snapshot addresses to empty
            // strings.
            var ideRunCount = answerJson.ReadInt("ideRunCount", 0);
            var captureUrl = answerJson.ReadString("captureUrl", "");
            var snapshotUrl = answerJson.ReadString("snapshotURL", "");
            if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
            {
                var answerJsonData = answerJson["answer"][0];
                var answerType = (string) answerJsonData["type"];
                if (answerType.ToUpper() == TemplateName && answerJsonData["data"].IsArray &&
                    answerJsonData["data"].Count > 0)
                {
                    var urlString = (string) answerJsonData["data"][0];
                    if (!string.IsNullOrEmpty(urlString) && !urlString.StartsWith("https:") &&
                        !urlString.StartsWith("http:"))
                    {
                        var str = "https:";
                        if (!urlString.StartsWith("//"))
                        {
                            str += "//";
                        }

                        urlString = str + urlString;
                    }


                    // The extension JSON is re-serialised from the answer entry; absent, it
                    // becomes an empty string.
                    var projectExtendJson = answerJsonData.ContainsKey("projectExtendJson")
                        ? answerJsonData["projectExtendJson"].ToString()
                        : "";

                    var answer = new PythonSoftAnswer(IsHomework, urlString, snapshotUrl, captureUrl, ideRunCount,
                        TemplateName, commonInfo.courseName, commonInfo.ideType, 2, string.Empty, projectExtendJson,
                        CodeCommonInfo.projectExtendJsonMD5, string.Empty, 0, string.Empty, commonInfo);

                    // Timing fields are copied only when present, so absent ones keep the answer's
                    // own defaults.
                    if (answerJson.ContainsKey("beginTime"))
                    {
                        answer.BeginTime = (long) answerJson["beginTime"];
                    }

                    if (answerJson.ContainsKey("costSec"))
                    {
                        answer.CostSec = (long) answerJson["costSec"];
                    }

                    if (answerJson.ContainsKey("timestamp"))
                    {
                        answer.Timestamp = (long) answerJson["timestamp"];
                    }

                    return answer;
                }
            }

            return null;
        }

        /// <summary>
        /// The element name is the template name plus "Element"; with the name set in the
        /// constructor that gives "PYTHONElement".
        /// </summary>
        public override Runtime.StageElementAction CreateAction(Question q, IPlayer player, int errorCount)
        {
            return new PythonQuestionDefaultRenderAction(q, name + "Element", player, errorCount);
        }

        public override void SetErrorCount(int errorCount)
        {
            // 不处理
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it and exceptions from the awaited steps are
        /// not returned to them. Each call resets the entry time and the load-finished flag before
        /// showing the IDE.
        /// </summary>
        public override async void ShowQuestionUI()
        {
            AvatarMgr.Instance.Destroy();
            EnterTime = Time.realtimeSinceStartup;
            LoadFinish = false;
            // The loading popup is shown only if it is not already visible, and either loading
            // removal is off globally or the app is in a live course.
            if (!PopupLoadingMediator.IsVisible && (!GlobalDefine.isRemoveLoading || AppModule.IsInLiveCourse))
                VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
            // Exams, homework editing and free creation skip draft loading, so they open with the
            // project from config rather than a saved draft.
            if (commonInfo.isExam == false && editHomework == false && !commonInfo.isFreeCreation)
            {
                // 获取草稿
                await GetDraft();
            }

            if (IsHomework)
            {
                HasAlreadySubmitHomework = false;
                // Any homework item returned marks the homework as already submitted; a null
                // result or an empty list leaves the flag false.
                var homeworkResult = await CourseProxy.LearningProxy.RequestHomework(0);
                if (homeworkResult != null && homeworkResult.homeworkItems != null && homeworkResult.homeworkItems.Count > 0)
                {
                    HasAlreadySubmitHomework = true;
                }
            }

            if (commonInfo.isFreeCreation)
            {
                UIModule.ShowModalWait();
                // Free creation first checks the web IDE scripts; only a result of 1 lets the IDE
                // open, any other value shows an error box, hides the loading popup and returns.
                var ret = await PythonSoftUtil.CheckJsCodeSingleUpdate("PythonWeb");
                UIModule.CloseModalWait();

                if (ret != 1)
                {
                    await UIModule.MsgBox("IDE资源异常", "请检查网络正常后重试");
                    VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");
                    return;
                }
                
                // Free creation navigates to the IDE view, whereas normal questions open it as a
                // window; both receive commonInfo as their only argument.
                VeryFacade.Instance.NavigateView("PopupPythonSoftIDE.PythonIDE", new object[] { commonInfo });
            }
            else
            {
                    VeryFacade.Instance.ShowWindowAsync("PopupPythonSoftIDE.PythonIDE", new object[] { commonInfo }, false);
            }
        }

        /// <summary>
        /// Homework can never be skipped. Otherwise the IDE is told to quit immediately, before
        /// this returns true.
        /// </summary>
        public override bool SkipQuestion()
        {
            if (IsHomework)
            {
                return false;
            }

            VeryFacade.Instance.SendNotificationImmediately("IDE_QUIT", true);
            return true;
        }

        /// <summary>
        /// Requires the IDE popup mediator to be registered under that name; if it is not, the cast
        /// yields null and the dereference throws, because the ! operator only silences the
        /// nullable warning.
        /// </summary>
        public override async FSTask SaveQuestionData(byte[] captureData)
        {
            var mediator =
                VeryFacade.Instance.RetrieveMediator("PopupPythonIDESoftMediator") as PopupPythonIDESoftMediator;
            await mediator!.ViewController.TryBuildAnswer(captureData);
        }

        /// <summary>
        /// Reads the current code straight from the open IDE through its mediator, with the same
        /// registration requirement as SaveQuestionData.
        /// </summary>
        public override async FSTask<byte[]> GetDraftEx()
        {
            var mediator =
                VeryFacade.Instance.RetrieveMediator("PopupPythonIDESoftMediator") as PopupPythonIDESoftMediator;
            return await mediator!.ViewController.GetCodeDraft();
        }

        /// <summary>
        /// Returns null on every path; its real output is written into commonInfo and DraftUrl. It
        /// does nothing if a draft URL is already set, so a second call after a successful load
        /// makes no request.
        /// </summary>
        public override async FSTask<byte[]> GetDraft()
        {
            CodeTimer.Start("GetDraftall");
            if (string.IsNullOrEmpty(commonInfo.draftUrl))
            {
                CodeTimer.Start("GetDraftContent");
                // A draft already cached in the app proxy is used first; the network is only asked
                // when the cache has none for the current calculus id.
                var dic = AppProxy.GetDraftContent(CourseProxy.LearningProxy.CurrentCalculusId);
                CodeTimer.Stop("GetDraftContent");
                CodeTimer.Start("GetDraft");
                if (dic == null)
                {
                    dic = await CourseProxy.LearningProxy.GetDraft(CourseProxy.LearningProxy.CurrentCalculusId);
                }

                CodeTimer.Stop("GetDraft");
                // A cancelled request shuts the course proxy down and stops before any parsing.
                if (WebAPI.Instance.IsRequestCanceled)
                {
                    await CourseProxy.Shutdown();
                    return null;
                }

                if (dic != null)
                {
                    try
                    {
                        var answer = dic;
                        // When the draft comes as an array, only its last element is used; an
                        // empty array leaves nothing to parse.
                        if (dic != null && dic.IsArray)
                        {
                            if (dic.Count > 0)
                            {
                                answer = dic[dic.Count - 1];
                            }
                            else
                            {
                                answer = null;
                            }
                        }


                        if (answer != null && answer.ContainsKey("contentJson"))
                        {
                            // contentJson is itself a JSON string and must be parsed again to
                            // reach the question list.
                            var jsonData = JsonMapper.ToObject((string) answer["contentJson"]);
                            if (jsonData.ContainsKey("questionList") && jsonData["questionList"].IsArray)
                            {
                                foreach (JsonData o in jsonData["questionList"])
                                {
                                    // Only the entry whose id equals this question's id is used;
                                    // only the first entry of its answerList is read.
                                    if (o.ContainsKey("id") && CommonConfig.questionId == (int) o["id"])
                                    {
                                        if (o.ContainsKey("answerList") && o["answerList"].IsArray &&
                                            o["answerList"].Count > 0)
                                        {
                                            var answerList = o["answerList"][0];
                                            if (answerList.ContainsKey("contentVersion"))
                                            {
                                                // A contentVersion that fails to parse gives 0, and
                                                // both the base and the content version are set to
                                                // that same value.
                                                long.TryParse(answerList["contentVersion"].ToString(), out var bv);
                                                CodeCommonInfo.ideActionBaseVersion = bv;
                                                CodeCommonInfo.ideActionContentVersion = bv;
                                            }

                                            var answerJsonData = o["answerList"][0]["answer"];
                                            if (answerJsonData.IsArray && answerJsonData.Count > 0)
                                            {
                                                var answerJsonDataZero = answerJsonData[0];
                                                // A draft entry qualifies either by the PYTHON type
                                                // or by any type containing "url"; its first data
                                                // item is the draft address.
                                                if ((answerJsonDataZero["type"].ToString().ToUpper() == TemplateName ||
                                                     answerJsonDataZero["type"].ToString().Contains("url")) &&
                                                    answerJsonDataZero["data"].IsArray &&
                                                    answerJsonDataZero["data"].Count > 0)
                                                {
                                                    var urlString = answerJsonDataZero["data"][0].ToString();
                                                    if (!string.IsNullOrEmpty(urlString) &&
                                                        !urlString.StartsWith("https:") &&
                                                        !urlString.StartsWith("http:"))
                                                    {
                                                        var str = "https:";
                                                        if (!urlString.StartsWith("//"))
                                                        {
                                                            str += "//";
                                                        }

                                                        urlString = str + urlString;
                                                    }

                                                    DraftUrl = urlString;
                                                    commonInfo.draftUrl = DraftUrl;
                                                    HotLog.LogTrack(TAG, $" draftUrl: {DraftUrl}");

                                                    if (answerJsonDataZero.ContainsKey("projectExtendJson"))
                                                    {
                                                        commonInfo.projectExtendJson =
                                                            answerJsonDataZero["projectExtendJson"].ToString();
                                                    }

                                                    if (answerJsonDataZero.ContainsKey("projectExtendJsonMD5"))
                                                    {
                                                        commonInfo.projectDraftExtendJsonMD5 =
                                                            answerJsonDataZero["projectExtendJsonMD5"].ToString();
                                                        var projectExtendJsonMD5 =
                                                            string.IsNullOrEmpty(commonInfo.projectExtendJsonMD5)
                                                                ? ""
                                                                : commonInfo.projectExtendJsonMD5;
                                                        // When the draft's extension MD5 differs from the
                                                        // question's (a missing question MD5 counts as
                                                        // empty), the draft is dropped in favour of the
                                                        // project address and default extension JSON from
                                                        // config.
                                                        if (commonInfo.projectDraftExtendJsonMD5 !=
                                                            projectExtendJsonMD5)
                                                        {
                                                            commonInfo.draftUrl = commonInfo.projectUrl;
                                                            commonInfo.projectExtendJson =
                                                                CodeCommonInfo.projectDefaultExtendJson;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A draft without an MD5 is also dropped when the
                                                        // question defines one.
                                                        if (!string.IsNullOrEmpty(CodeCommonInfo.projectExtendJsonMD5))
                                                        {
                                                            CodeCommonInfo.draftUrl = CodeCommonInfo.projectUrl;
                                                            CodeCommonInfo.projectExtendJson =
                                                                CodeCommonInfo.projectDefaultExtendJson;
                                                        }
                                                    }

                                                    // The original extension JSON is cleared, then set
                                                    // to the JSON chosen above only when the course is
                                                    // in a share node.
                                                    CodeCommonInfo.originProjectExtendJson = string.Empty;
                                                    if (CourseProxy.IsInShareNode())
                                                    {
                                                        CodeCommonInfo.originProjectExtendJson =
                                                            CodeCommonInfo.projectExtendJson;
                                                    }

                                                    // Stops after the first matching question entry, so
                                                    // later duplicates with the same id are ignored.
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
                        Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
                    }
                }
            }

            CodeTimer.Stop("GetDraftall");
            return null;
        }

        /// <summary>
        /// Returns a fixed editor address whose query string ends with an empty url parameter.
        /// </summary>
        public override string GetDraftHeader()
        {
            return "https://py.example/editor.html?type=python&url=";
        }

        /// <summary>
        /// There is no light draft for Python questions; the method always returns null.
        /// </summary>
        public override async FSTask<byte[]> GetLightDraft()
        {
            return null;
        }

        public override string GetProjectInfo()
        {
            return "";
        }

        /// <summary>
        /// Python code files are saved with the .py suffix.
        /// </summary>
        public override string GetCodeFileSuffix()
        {
            return ".py";
        }

        /// <summary>
        /// Each appearance restarts the entry time and clears the wrong and success counters. The
        /// interaction check starts only while a current question exists, keyed by the current node
        /// id and that question's id.
        /// </summary>
        public override void OnQuestionViewAppear()
        {
            base.OnQuestionViewAppear();
            EnterTime = Time.realtimeSinceStartup;
            this.WrongTimes = 0;
            this.SuccessTimes = 0;
            var courseProxy = CourseProxy.LearningProxy;
            if (CourseProxy.CurQuestion != null)
            {
                InteractionMessageHelper.Instance.BeginCheck(courseProxy.CurrentNodeId, CourseProxy.CurQuestion.id);
            }
        }

        /// <summary>
        /// Stops the interaction check started when the view appeared.
        /// </summary>
        public override void OnQuestionViewDisappear()
        {
            base.OnQuestionViewDisappear();
            InteractionMessageHelper.Instance.StopCheck();
        }
    }
    
    
    
    public class DefaultPythonQuestionTemplate : PythonQuestionTemplate
    {
        /// <summary>
        /// Must run the base InitConfig first: the base constructor does not parse config, and the
        /// override below writes to commonInfo, which only the base InitConfig creates.
        /// </summary>
        public DefaultPythonQuestionTemplate(Config.IConfig config) : base(config)
        {
            base.InitConfig(config);
            InitConfig(config);
        }

        /// <summary>
        /// Adds the default-template fields on top of the base parse: the IDE type is always PtoS,
        /// and the stage is treated as large only when stageScale is above 100, so 100 gives false
        /// and 150 gives true.
        /// </summary>
        protected override void InitConfig(Config.IConfig config)
        {
            commonInfo.ideType = PythonSoftIdeType.PtoS;
            if (config.Has("questionItem"))
            {
                var questionItemConfig = config.Read("questionItem");
                if (questionItemConfig != null)
                {
                    if (questionItemConfig.Has("stageScale"))
                    {
                        commonInfo.isLargeStage = questionItemConfig.ReadInt("stageScale") > 100;
                    }
                }
            }
        }
        public override Runtime.StageElementAction CreateAction(Question q, IPlayer player, int errorCount)
        {
            return new PythonQuestionDefaultRenderAction(q, name + "Element", player, errorCount);
        }
    }
}
