/*
 * Base template for C++ code questions. The constructor creates a CPPCommonInfo. InitConfig copies
 * flags from the "questionItem" config into it, and CreateTemplate chooses the concrete subclass
 * from the item's ideType. ShowQuestionUI shows a loading popup, checks for submitted homework,
 * awaits GetDraft, and then opens the C++ IDE window with that same CodeCommonInfo. Saving and
 * draft export go through the PopupCppCodeIDEMediator's view controller, so they expect that
 * window's mediator to be registered. BuildAnswerFromJson rebuilds a CppQuestionAnswer from stored
 * answer JSON.
 */
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using System;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player.CPP
{
    public abstract class CPPQuestionTemplate : CodeQuestionTemplate, IQuestionElement
    {
        /// <summary>
        /// This is a typed view of CodeCommonInfo. It is non-null only while CodeCommonInfo holds a
        /// CPPCommonInfo, which the constructor assigns.
        /// </summary>
        public CPPCommonInfo cppCommonInfo => CodeCommonInfo as CPPCommonInfo;
        // 是否需要对输入框进行标点自动翻译
        public bool needAutoTranslatePunctuation = false;



        /// <summary>
        /// The constructor does not read config. Callers must call InitConfig afterwards, as
        /// CreateTemplate does in its switch.
        /// </summary>
        public CPPQuestionTemplate(IConfig config, PythonSoftIdeType ideType)
        {
            CodeCommonInfo = new CPPCommonInfo();
            CodeCommonInfo.ideType = ideType;
            name = "CPP";
        }


        protected override void InitConfig(IConfig config)
        {
            base.InitConfig(config);

       
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var unit = appProxy?.GetLearningUnit();
            // When there is no learning unit or no level data, isFunnyC keeps its previous value.
            if (unit != null&&unit.lessonLevelUnitData!=null)
            {
                CodeCommonInfo.isFunnyC = unit.lessonLevelUnitData.isFunnyCUnit();
            }

            // questionId is read before AddTypeToDic, so the question is registered as C++ under
            // the config's id. Without the key, the existing value is used.
            if (config != null && config.Has("questionId"))
            {
                CodeCommonInfo.questionId = config.ReadInt("questionId");
            }

            var proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            proxy?.AddTypeToDic(CodeCommonInfo.questionId, CodeIDEType.CPP);
            if (config != null && config.Has("questionItem"))
            {
                var item = config.Read("questionItem");

                // Unlike the other flags below, beforeCommitForceRun is reset to false when the
                // key is missing. The others keep their prior values.
                if (item.Has("beforeCommitForceRun"))
                {
                    cppCommonInfo.beforeCommitForceRun = item.ReadBool("beforeCommitForceRun");
                }
                else
                {
                    cppCommonInfo.beforeCommitForceRun = false;
                }

                if (item.Has("answer"))
                {
                    CodeCommonInfo.answerUrl = item.ReadString("answer");
                }


                if (item.Has("needAutoTranslatePunctuation"))
                {
                    needAutoTranslatePunctuation = item.ReadBool("needAutoTranslatePunctuation");
                }

                if (item.Has("projectExtendJson"))
                {
                    CodeCommonInfo.projectDefaultExtendJson = item.ReadString("projectExtendJson");
                }

                if (item.Has("projectExtendJsonMD5"))
                {
                    CodeCommonInfo.projectExtendJsonMD5 = item.ReadString("projectExtendJsonMD5");
                }

                if (item.Has("stageScale"))
                {
                    // The stage is large only above 100. For example, 150 gives true, and 100
                    // gives false.
                    CodeCommonInfo.isLargeStage = (item.ReadInt("stageScale")>100);
                }
                if (item.Has("virtualKey"))
                {
                    CodeCommonInfo.virtualKey =item.ReadBool("virtualKey");
                }


                if (item.Has("runInWindow"))
                {
                    CodeCommonInfo.runInWindow =item.ReadBool("runInWindow");
                }
            
                if (item.Has("lockEnglishInput"))
                {
                    CodeCommonInfo.lockEnglishInput = item.ReadBool("lockEnglishInput");
                }

                if (item.Has("inputCursorEnableInDraft"))
                {
                    CodeCommonInfo.inputCursorEnableInDraft = item.ReadBool("inputCursorEnableInDraft");
                }

                if (item.Has("ojProblemId"))
                {
                    CodeCommonInfo.ojProblemId = item.ReadInt("ojProblemId");

                }

                if (item.Has("runResultVideoUrl"))
                {
                    cppCommonInfo.runResultVideoUrl = item.ReadString("runResultVideoUrl");
                }

                if (item.Has("stageDecoupling"))
                {
                    cppCommonInfo.IsUseStageDecoupling = item.ReadBool("stageDecoupling");
                }
                // The type is read only when decoupling is on, whether it was set just above or by
                // an earlier call.
                if (cppCommonInfo.IsUseStageDecoupling && item.Has("stageDecouplingType"))
                {
                    var decouplingType = item.ReadString("stageDecouplingType");
                    // An empty value or exactly "ALL" maps to 1, and any other string maps to 2.
                    // The comparison is case-sensitive, so "all" gives 2.
                    cppCommonInfo.stageDecouplingType = string.IsNullOrEmpty(decouplingType) || decouplingType.Equals("ALL") ? 1 : 2;
                }
                if (item.Has("fakeRun"))
                {
                    cppCommonInfo.fakeRun = item.ReadBool("fakeRun");
                }

            }

            

        }



        /// <summary>
        /// Factory for C++ templates. It first marks the app's current IDE type as C++, then picks
        /// the template from questionItem.ideType.
        /// </summary>
        public static CPPQuestionTemplate CreateTemplate(IConfig config)
        {

            var proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (proxy != null)
            {
                proxy.CodeIdeType = CodeIDEType.CPP;
            }

            if (config.Has("questionItem"))
            {
                var item = config.Read("questionItem");
                if (item != null)
                {
                    var ideType = item.ReadString("ideType");
                    // "JS" and any unrecognised value both produce a PtoS CPPJSTemplate. Only
                    // "OJServerRunning" produces the OJ template.
                    switch (ideType)
                    {
                        case "JS":
                            var js_template = new CPPJSTemplate(config, PythonSoftIdeType.PtoS);
                            js_template.InitConfig(config);
                            return js_template;
                        case "OJServerRunning":
                            var template = new CPPQuestionOJTemplate(config, PythonSoftIdeType.OJ);
                            template.InitConfig(config);
                            return template;
                        default:
                            var p2s_template = new CPPJSTemplate(config, PythonSoftIdeType.PtoS);
                            p2s_template.InitConfig(config);
                            return p2s_template;
                    }
                }
            }

            // When there is no questionItem, or it reads as null, the template is returned without
            // InitConfig, so CodeCommonInfo keeps only the constructor's values.
            return new CPPJSTemplate(config, PythonSoftIdeType.PtoS);
        }


        public override StageElementAction CreateAction(Question q, IPlayer player, int errorCount)
        {

            // With the name "CPP" set in the constructor, the element name becomes "CPPElement".
            return new CPPQuestionRenderAction(q, name + "Element", player, errorCount);

        }
        

        /// <summary>
        /// This is async void, so callers cannot await it. The IDE window opens only after the
        /// homework check and the draft load finish.
        /// </summary>
        public override async void ShowQuestionUI()
        {
            AvatarMgr.Instance.Destroy();
            EnterTime =  Time.realtimeSinceStartup;
            LoadFinish = false;
            // A loading popup is shown only when none is visible already, and only if loading is
            // not globally removed or the app is in a live course. Funny-C units get their own
            // popup.
            if (!PopupLoadingMediator.IsVisible&&(!GlobalDefine.isRemoveLoading||AppModule.IsInLiveCourse))
            {
                if (CodeCommonInfo.isFunnyC)
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupCommonCodeLoading.Common", null, true);
                }
                else
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);   
                }
                
            }

            

            if (IsHomework)
            {
                // The flag is reset before the request, then set to true only when the homework
                // response has at least one item.
                HasAlreadySubmitHomework = false;
                var mortonHomework = await CourseProxy.LearningProxy.RequestHomework(0);
                if (mortonHomework !=null && mortonHomework.homeworkItems !=null && mortonHomework.homeworkItems.Count > 0)
                {
                    HasAlreadySubmitHomework = true;
                }
            }
            // In homework-edit mode the draft is not loaded, so draftUrl keeps its current value.
            if (!editHomework)
            {
                await GetDraft();
            }
            // Free-creation questions navigate to the IDE view. Others open it as a window.
            if (CodeCommonInfo.isFreeCreation)
            {
                VeryFacade.Instance.NavigateView("PopupCppCodeIDE.PythonIDE", new object[] { CodeCommonInfo });
            }
            else {
                VeryFacade.Instance.ShowWindowAsync("PopupCppCodeIDE.PythonIDE", new object[] { CodeCommonInfo }, false);
            }
        }


        /// <summary>
        /// The IDE mediator builds and saves the answer from the capture bytes. It must be
        /// registered, which happens once the IDE window is open.
        /// </summary>
        public override async FSTask SaveQuestionData(byte[] captureData)
        {
        	var popupController = VeryFacade.Instance.RetrieveMediator("PopupCppCodeIDEMediator") as PopupCppCodeIDEMediator;
            await popupController.ViewController.TryBuildAnswer(captureData);
        }
        
        public override async FSTask<byte[]> GetDraftEx()
        {
            var popupController = VeryFacade.Instance.RetrieveMediator("PopupCppCodeIDEMediator") as PopupCppCodeIDEMediator;
          
            var draftData = await popupController.ViewController.GetCodeDraft();
            return draftData;
        }


        /// <summary>
        /// Every path returns null. The draft found is handed on through DraftUrl,
        /// CodeCommonInfo.draftUrl and the project-extend fields. Nothing is fetched when draftUrl
        /// is already set.
        /// </summary>
        public override async FSTask<byte[]> GetDraft()
        {
            JsonData drafts = null;
            
            // A locally cached draft is used before asking the server.
            if (string.IsNullOrEmpty(CodeCommonInfo.draftUrl))
            {
                //优先取本地草槁
                drafts = AppProxy.GetDraftContent(CourseProxy.LearningProxy.CurrentCalculusId);
                if (drafts == null)
                {
                    drafts = await CourseProxy.LearningProxy.GetDraft(CourseProxy.LearningProxy.CurrentCalculusId);
                }

                // A cancelled request shuts down the course proxy and stops before any draft is
                // parsed.
                if (WebAPI.Instance.IsRequestCanceled)
                {
                    await CourseProxy.Shutdown();
                    return null;
                }

                if (drafts != null)
                {
                    try
                    {
                        JsonData questionDraftItem = drafts;
                        if (drafts != null && drafts.IsArray)
                        {
                            if (drafts.Count > 0)
                            {
                                // An array response is read by its last element, and an empty
                                // array means there is no draft.
                                questionDraftItem = drafts[drafts.Count - 1];
                            }
                            else
                            {
                                questionDraftItem = null;
                            }
                        }
                        if (questionDraftItem != null && questionDraftItem.ContainsKey("contentJson"))
                        {
                            var contentJson = JsonMapper.ToObject((string)questionDraftItem["contentJson"]);
                            if (contentJson.ContainsKey("questionList") && contentJson["questionList"].IsArray)
                            {
                                foreach (JsonData questionItem in contentJson["questionList"])
                                {
                                    // Only the entry whose id equals the configured question id is
                                    // used. Only the first answer of that entry is read.
                                    if (questionItem.ContainsKey("id") && CommonConfig.questionId == (int)questionItem["id"])
                                    {
                                        if (questionItem.ContainsKey("answerList") && questionItem["answerList"].IsArray && questionItem["answerList"].Count > 0)
                                        {
                                            var item = questionItem["answerList"][0];

                                            if (item.ContainsKey("contentVersion"))
                                            {
                                                // A version that fails to parse sets both version
                                                // fields to 0.
                                                long.TryParse(item["contentVersion"].ToString(), out var decodeValue);
                                                CodeCommonInfo.ideActionBaseVersion = decodeValue;
                                                CodeCommonInfo.ideActionContentVersion = decodeValue;
                                            }
                                            var draftLegacyJson = questionItem["answerList"][0]["answer"];

                                            if (draftLegacyJson.IsArray && draftLegacyJson.Count > 0)
                                            {

                                                var answerItem = draftLegacyJson[0];
                                                // The answer is accepted when its type contains
                                                // "cpp" in any case, or contains "url" in lower
                                                // case.
                                                if ((answerItem["type"].ToString().ToLower().Contains("cpp")||answerItem["type"].ToString().Contains("url")) && answerItem["data"].IsArray && answerItem["data"].Count > 0)
                                                {
                                                    var data = answerItem["data"][0].ToString();

                                                    if (!string.IsNullOrEmpty(data) && !data.StartsWith("https:") && !data.StartsWith("http"))
                                                    {
                                                        string fullUrl = "https:";
                                                        if (!data.StartsWith("//"))
                                                        {
                                                            fullUrl += "//";
                                                        }
                                                        DraftUrl = fullUrl + data;
                                                    }
                                                    else
                                                    {
                                                        DraftUrl = data;
                                                    }

                                                    CodeCommonInfo.draftUrl = DraftUrl;

                                                    

                                                    //项目配置
                                                    if (answerItem.ContainsKey("projectExtendJson"))
                                                    {
                                                        CodeCommonInfo.projectExtendJson = answerItem["projectExtendJson"].ToString();
                                                    }     

                                                    // When the draft's project-extend MD5 differs from
                                                    // the config's, the draft is dropped. The project
                                                    // URL and the default extend JSON are used instead.
                                                    // A missing config MD5 counts as "" here.
                                                    if (answerItem.ContainsKey("projectExtendJsonMD5"))
                                                    {
                                                        CodeCommonInfo.projectDraftExtendJsonMD5 = answerItem["projectExtendJsonMD5"].ToString();
                                                        var basicProjectExtendJsonMD5 = string.IsNullOrEmpty(CodeCommonInfo.projectExtendJsonMD5) ? "" : CodeCommonInfo.projectExtendJsonMD5;
                                                        if (CodeCommonInfo.projectDraftExtendJsonMD5 != basicProjectExtendJsonMD5)
                                                        {
                                                            CodeCommonInfo.draftUrl = CodeCommonInfo.projectUrl;
                                                            CodeCommonInfo.projectExtendJson = CodeCommonInfo.projectDefaultExtendJson;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A draft with no MD5 is also dropped whenever the
                                                        // config carries one.
                                                        if (!string.IsNullOrEmpty(CodeCommonInfo.projectExtendJsonMD5))
                                                        {
                                                            CodeCommonInfo.draftUrl = CodeCommonInfo.projectUrl;
                                                            CodeCommonInfo.projectExtendJson = CodeCommonInfo.projectDefaultExtendJson;
                                                        }
                                                    }

                                                    // originProjectExtendJson is cleared on every parse
                                                    // and filled only inside a share node.
                                                    CodeCommonInfo.originProjectExtendJson = string.Empty;
                                                    if (CourseProxy.IsInShareNode())
                                                    {
                                                        CodeCommonInfo.originProjectExtendJson =  CodeCommonInfo.projectExtendJson;
                                                    }
                                                    // This stops at the first matching question, so
                                                    // later duplicates in questionList are ignored.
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
                        // Parse errors are logged and swallowed. Fields assigned before the
                        // failure keep their new values.
                        Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
                    }

                }

            }
           
            return null;
        }

        public override string GetDraftHeader()
        {
            return "https://py.editor.example/editor.html?type=cpp&url=";
        }

        /// <summary>
        /// C++ questions provide no light draft.
        /// </summary>
        public override async FSTask<byte[]> GetLightDraft()
        {
            return null;
        }
        public override string GetCodeFileSuffix()
        {
            return ".cpp";
        }

       

        public override string GetProjectInfo()
        {
            
            return "";
        }

        /// <summary>
        /// Each time the view appears, the timer and the success and wrong counters restart. The
        /// interaction check starts only when a current question exists.
        /// </summary>
        public override void OnQuestionViewAppear()
        {
            
            base.OnQuestionViewAppear();
            EnterTime = Time.realtimeSinceStartup;
            WrongTimes = 0;
            SuccessTimes = 0;
            MortonLearningProxy proxy = CourseProxy.LearningProxy;
            if (CourseProxy.CurQuestion != null)
            {
                InteractionMessageHelper.Instance.BeginCheck(proxy.CurrentNodeId, CourseProxy.CurQuestion.id);
            }       
        }

        /// <summary>
        /// This stops the interaction check started in OnQuestionViewAppear.
        /// </summary>
        public override void OnQuestionViewDisappear()
        {
            base.OnQuestionViewDisappear();
            InteractionMessageHelper.Instance.StopCheck();

        }

        /// <summary>
        /// Counters and URLs fall back to 0 or "" when absent. Only the first answer entry is read,
        /// and its type must contain "cpp" in any case. Otherwise the result is null.
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            int ideRunCount = answerJson.ReadInt("ideRunCount", 0);
            int shortcutkeyClickCount = answerJson.ReadInt("shortcutkeyClickCount", 0);
            string imageUrl = answerJson.ReadString("captureUrl", "");
            string snapURL = answerJson.ReadString("snapshotURL", "");
            if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
            {
                var item = answerJson["answer"][0];
                var ideType = (string) item["type"];
                if (ideType.ToLower().Contains("cpp") && item["data"].IsArray && item["data"].Count > 0)
                {
                    string cppFileApolloId = (string) item["data"][0];

                    if (!string.IsNullOrEmpty(cppFileApolloId) && !cppFileApolloId.StartsWith("https:"))
                    {
                        var fullUrl = "https:";
                        if (!cppFileApolloId.StartsWith("//"))
                        {
                            fullUrl += "//";
                        }

                        cppFileApolloId = fullUrl + cppFileApolloId;
                    }

                    string jsonExtend = "";
                    if (item.ContainsKey("projectExtendJson"))
                    {
                        jsonExtend = item["projectExtendJson"].ToString();
                    }
                    
                    // The extend JSON comes from the answer, while the MD5 and the IDE type come
                    // from this template's CodeCommonInfo.
                    CppQuestionAnswer cppAnswer = new CppQuestionAnswer(
                        IsHomework,
                        cppFileApolloId, snapURL, imageUrl, ideRunCount,
                        CodeCommonInfo.courseName, CodeCommonInfo.ideType, 2, string.Empty,
                        jsonExtend, CodeCommonInfo.projectExtendJsonMD5, 0, cppCommonInfo, shortcutkeyClickCount);

                    // Timing fields are copied only when present. Otherwise they keep the values
                    // CppQuestionAnswer set.
                    if (answerJson.ContainsKey("beginTime"))
                    {
                        cppAnswer.BeginTime = (long)answerJson["beginTime"];
                    }

                    if (answerJson.ContainsKey("costSec"))
                    {
                        cppAnswer.CostSec = (long)answerJson["costSec"];
                    }

                    if (answerJson.ContainsKey("timestamp"))
                    {
                        cppAnswer.Timestamp = (long)answerJson["timestamp"];
                    }
                    
                    return cppAnswer;
                }
            }
            return null;
        }
    }
}
