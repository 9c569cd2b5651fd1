/*
 * Sets up and runs a C++ coding question in the course player. CreateTemplate reads the
 * questionItem's ideType and hardware flag to choose a concrete subclass, and then calls
 * InitConfig, which copies many optional questionItem keys into one shared CPPNewCommonInfo
 * object. ShowQuestionUI shows a loading popup, checks whether homework was already submitted,
 * loads the draft, and opens the C++ IDE window with that same commonInfo object. GetDraft reads
 * the latest saved draft and writes the draft URL, version numbers and extend JSON back into
 * commonInfo. Saving, reading the live draft and rebuilding submitted answers are passed to the
 * registered IDE mediator or built from answer JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FairyGUI.Utils;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Player.CPPNew;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Application;
using Scripts.Hotfix;
using GlobalDefine = Scripts.Hotfix.GlobalDefine;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using CorrectType = Scripts.Hotfix.CorrectType;
using Time = UnityEngine.Time;

namespace Dravilix.Morton3D.Player.CppNew
{
    /// <summary>
    /// Abstract base for the C++ question variants that CreateTemplate builds (hardware,
    /// cloud-compile, OJ and JS). It keeps every per-question setting in commonInfo, so all of its
    /// members read and write one settings object.
    /// </summary>
    public abstract class CPPNewQuestionTemplate : CodeQuestionTemplate, IQuestionElement
    {
            
        /// <summary>
        /// Settings object for this question. The constructor creates it, InitConfig and GetDraft
        /// fill it, and ShowQuestionUI passes it to the IDE window. The CodeCommonInfo property
        /// below returns this same reference, so assignments through either name change one object.
        /// </summary>
        protected CPPNewCommonInfo commonInfo;
        
        public override CodeCommonInfo CodeCommonInfo => commonInfo;
        

        /// <summary>
        /// Starts false. InitConfig sets it only when questionItem has a
        /// needAutoTranslatePunctuation key.
        /// </summary>
        public bool needAutoTranslatePunctuation = false;




        /// <summary>
        /// The config argument is not read here. A new instance holds only its IDE type and name
        /// until InitConfig runs, which is why CreateTemplate calls InitConfig right after each
        /// constructor in its switch.
        /// </summary>
        public CPPNewQuestionTemplate(IConfig config, PythonSoftIdeType ideType)
        {
            commonInfo = new CPPNewCommonInfo();
            commonInfo.ideType = ideType;
            // CreateAction adds "Element" to this name, so the action is named "CPPElement".
            name = "CPP";
        }
        
        /// <summary>
        /// Runs the base initialisation first, then reads the top-level questionId, then the
        /// optional questionItem block. A key that is missing leaves that field at its current
        /// value, unless a branch below sets an explicit default.
        /// </summary>
        protected override void InitConfig(IConfig config)
        {
            base.InitConfig(config);
            
            // The funny-C flag changes only when a current learning unit with lesson data exists.
            // If there is none, isFunnyC keeps its previous value, and ShowQuestionUI uses that
            // value to choose the loading popup.
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            UnitItemMoton currentUnit = appProxy?.GetLearningUnit();
            if (currentUnit is { lessonLevelUnitData: not null })
            {
                CodeCommonInfo.isFunnyC = currentUnit.lessonLevelUnitData.isFunnyCUnit();
            }
            
            // questionId has to be read before the AppProxy registration below, because that
            // registration uses the id as the key for the CPPNew IDE type. If the key is missing,
            // the id already in commonInfo is registered.
            if (config.Has("questionId"))
            {
                commonInfo.questionId = config.ReadInt("questionId");
            }
            AppProxy proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            proxy?.AddTypeToDic(commonInfo.questionId, CodeIDEType.CPPNew);
            
            
            // All remaining settings, including the InitStageType call at the end, apply only when
            // the config has a questionItem object.
            if (config.Has("questionItem"))
            {
                IConfig questionItem = config.Read("questionItem");
                if (questionItem.Has("playbackVideo"))
                {
                    commonInfo.playbackVideo = new PlaybackVideo(questionItem.Read("playbackVideo"));
                }
                  // The content value is a JSON array in string form, and each element becomes one
                  // Highlight. If element three fails to parse, the error is logged and highlights
                  // holds the first two. Highlights is assigned after the try block, so a failed
                  // parse still leaves an array, possibly empty.
                  if (questionItem.Has("projectExtend"))
                                {
                                    IConfig projectExtendConfig = questionItem.Read("projectExtend");
                                    string highlightsJson = projectExtendConfig.ReadString("content", string.Empty);
                                    if (!string.IsNullOrEmpty(highlightsJson))
                                    {
                                        List<Highlight> parsedHightLights = new();
                                        try
                                        {
                                            JsonData jsonData = JsonMapper.ToObject(highlightsJson);
                                            for (int i = 0; i < jsonData.Count; i++)
                                            {
                                                JsonData hdata = jsonData[i];
                                                Highlight h = new(new JsonConfig(hdata));
                                                parsedHightLights.Add(h);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            IL2Log.LogOnlineTag(e.Message, "CPPNewQuestionTemplate-projectExtend-highlights");
                                        }
                                        commonInfo.highlights = parsedHightLights.ToArray();
                                    }
                                }

                                // Enum.Parse is called without ignoreCase, so the value must match
                                // an ErrorTranslateType name exactly, including case. An empty
                                // value or the literal text "null" is skipped. An unknown name is
                                // logged, and errorTranslateType keeps its previous value.
                                if (questionItem.Has("errorDisplayMode"))
                                {
                                    string enumString = questionItem.ReadString("errorDisplayMode");
                                    if (!string.IsNullOrEmpty(enumString) && enumString != "null")
                                    {
                                        try
                                        {
                                            commonInfo.errorTranslateType = (ErrorTranslateType)Enum.Parse(typeof(ErrorTranslateType), enumString);
                                        }
                                        catch (Exception e)
                                        {
                                            IL2Log.LogError(e.Message, "CppNewQuestionTemplate");
                                        }
                                    }
                                }
                                // 是否强制提交前运行
                                if (questionItem.Has("beforeCommitForceRun"))
                                {
                                    commonInfo.beforeCommitForceRun = questionItem.ReadBool("beforeCommitForceRun");
                                }
                                else
                                {
                                    // 如果整个项目中的 questionItem 都没有 beforeCommitForceRun 就设置成false
                                    commonInfo.beforeCommitForceRun = false;
                                }
                        
                                // Read only when present. Otherwise the explain count keeps
                                // whatever value commonInfo already held.
                                if (questionItem.Has("errorExplainTimesLimit"))
                                {
                                    commonInfo.aviableExplainCount = questionItem.ReadInt("errorExplainTimesLimit");
                                }
                                
                                // The errorPositioning key is read twice and stored in two fields,
                                // errorPositioning and enableErrorPosition, so both end up with
                                // the same value.
                                if (questionItem.Has("errorPositioning"))
                                {
                                    commonInfo.errorPositioning = questionItem.ReadBool("errorPositioning");
                                }
                                
                                if (questionItem.Has("errorPositioning"))
                                {
                                    commonInfo.enableErrorPosition = questionItem.ReadBool("errorPositioning");
                                }

                                // The imitation file URL is read only when imitation is enabled.
                                // When imitation is disabled, codeImitationFileUrl is not changed.
                                if (questionItem.Has("codeImitationEnabled"))
                                {
                                    commonInfo.IsCodeImitation = questionItem.ReadBool("codeImitationEnabled");
                                    if (commonInfo.IsCodeImitation)
                                    {
                                        if (questionItem.Has("codeImitationFileUrl"))
                                        {
                                            commonInfo.codeImitationFileUrl = questionItem.ReadString("codeImitationFileUrl");
                                        }
                                    }
                                }
                                
                                if (questionItem.Has("autoOpenImitationArea"))
                                {
                                    commonInfo.autoOpenImitation = questionItem.ReadBool("autoOpenImitationArea");
                                }
                                
                                // The selfProblemConfig sub-object is kept as its raw string form.
                                // The htojContentEnhanced step below may replace it, so these two
                                // steps must stay in this order.
                                if (questionItem.Has("selfProblemConfig"))
                                {
                                    commonInfo.selfProblemConfig = questionItem.Read("selfProblemConfig").ToString();
                                }
                                
                                // When the enhanced content is non-empty, it replaces
                                // selfProblemConfig and marks the question as using the new OJ
                                // judge. When the key exists but its text is empty, IsNewOJJudge
                                // is set to false only if an older selfProblemConfig is present.
                                // In every other case the flag is not changed.
                                if (questionItem.Has("htojContentEnhanced"))
                                {
                                    string contentEnhanced = questionItem.Read("htojContentEnhanced").ToString();
                                    if (!string.IsNullOrEmpty(contentEnhanced))
                                    {
                                        commonInfo.selfProblemConfig = contentEnhanced;
                                        commonInfo.IsNewOJJudge = true;
                                    }
                                    else if(! string.IsNullOrEmpty(commonInfo.selfProblemConfig))
                                    {
                                        
                                         commonInfo.IsNewOJJudge = false;
                                    }
                                }
                                
                                 if (questionItem.Has("stageShow"))
                                {
                                    commonInfo.stageShow = questionItem.ReadBool("stageShow");
                                }

                                // A true value maps to RuningShow and false maps to RuningHide. If
                                // the key is missing, scratchRuningFoleState is not changed.
                                if (questionItem.Has("stageShowRunning"))
                                {
                                    bool stageShow = questionItem.ReadBool("stageShowRunning");
                                    commonInfo.scratchRuningFoleState = stageShow ? ScratchRuningFoleState.RuningShow : ScratchRuningFoleState.RuningHide;
                                }
                                if (questionItem.Has("version"))
                                {
                                    commonInfo.version = questionItem.ReadString("version").ToString();
                                }
                                // Homework mode is on only for MANUAL or AUTO_COMMIT. The result
                                // is also copied into IsHomework, which ShowQuestionUI reads. The
                                // enum is parsed from the upper-cased text, so "manual" becomes
                                // MANUAL. A name that is not in CorrectType makes Enum.Parse
                                // throw, and that exception leaves InitConfig.
                                if (questionItem.Has("correctType"))
                                {
                                    string correctTypeString = questionItem.ReadString("correctType");
                                    commonInfo.isHomework = correctTypeString == "MANUAL" || correctTypeString == "AUTO_COMMIT";
                                    IsHomework = CodeCommonInfo.isHomework;
                                    // 用户在做题中提交后,重新进入题目
                                    object correctTypeTemp = Enum.Parse(typeof(CorrectType), correctTypeString.ToUpper());
                                    commonInfo.correctType = (CorrectType)correctTypeTemp;
                                }
                                 
                                if (questionItem.Has("answer"))
                                {
                                    commonInfo.answerUrl = questionItem.ReadString("answer");
                                }

                                 if (questionItem.Has("needAutoTranslatePunctuation"))
                                {
                                    needAutoTranslatePunctuation = questionItem.ReadBool("needAutoTranslatePunctuation");
                                }

                                if (questionItem.Has("projectExtendJson"))
                                {
                                    commonInfo.projectDefaultExtendJson = questionItem.ReadString("projectExtendJson");
                                }

                                if (questionItem.Has("projectExtendJsonMD5"))
                                {
                                    commonInfo.projectExtendJsonMD5 = questionItem.ReadString("projectExtendJsonMD5");
                                }
                                
                                // Only scales above 100 count as large. For example, 150 gives
                                // true and 100 gives false.
                                if (questionItem.Has("stageScale"))
                                {
                                    commonInfo.isLargeStage = questionItem.ReadInt("stageScale") > 100;
                                }
                               
                                if (questionItem.Has("virtualKey"))
                                {
                                    commonInfo.virtualKey = questionItem.ReadBool("virtualKey");
                                }   
                                
                                if (questionItem.Has("runInWindow"))
                                {
                                    commonInfo.runInWindow = questionItem.ReadBool("runInWindow");
                                }

                                if (questionItem.Has("lockEnglishInput"))
                                {
                                    commonInfo.lockEnglishInput = questionItem.ReadBool("lockEnglishInput");
                                }
                                if (questionItem.Has("inputCursorEnableInDraft"))
                                {
                                    commonInfo.inputCursorEnableInDraft = questionItem.ReadBool("inputCursorEnableInDraft");
                                }

                                // An open stage takes its URL from playerUrl. A closed stage
                                // clears sb3Url to an empty string. This step has to run before
                                // enableDebug, because the debug fallback fills sb3Url only when
                                // it is still empty.
                                if (questionItem.Has("stageOpen"))
                                {
                                    commonInfo.stageOpen = questionItem.ReadBool("stageOpen");
                                    if (commonInfo.stageOpen)
                                    {
                                        if (questionItem.Has("playerUrl"))
                                        {
                                            commonInfo.sb3Url = questionItem.ReadString("playerUrl");
                                        }
                                    }
                                    else
                                    {
                                        commonInfo.sb3Url = "";
                                    }
                                }

                                // Empty text is treated as NONE, and the value is upper-cased
                                // before parsing. Names that are not in TerminalMode throw out of
                                // InitConfig, because this parse is not wrapped in a try block.
                                if (questionItem.Has("terminalMode"))
                                {
                                    string modeString = questionItem.ReadString("terminalMode");
                                    modeString = string.IsNullOrEmpty(modeString) ? "NONE" : modeString;
                                    object cmTeemp = Enum.Parse(typeof(TerminalMode), modeString.ToUpper());
                                    commonInfo.terminalMode = (TerminalMode)cmTeemp;
                                }

                                // Uses the same rule as terminalMode: empty text becomes NONE, the
                                // value is upper-cased, and an unknown name throws uncaught.
                                if (questionItem.Has("chinesAndEnglishVerify"))
                                {
                                    string verifyString = questionItem.ReadString("chinesAndEnglishVerify");
                                    verifyString = string.IsNullOrEmpty(verifyString) ? "NONE" : verifyString;
                                    object verify = Enum.Parse(typeof(ChineseAndEnglishVerify), verifyString.ToUpper());
                                    commonInfo.chinesAndEnglishVerify = (ChineseAndEnglishVerify) verify;
                                }
                                
                                // Follows the same empty-to-NONE and upper-casing rule, this time
                                // for InputCursorMode.
                                if (questionItem.Has("inputCursorMode"))
                                {
                                    string versionString = questionItem.ReadString("inputCursorMode");
                                    versionString = string.IsNullOrEmpty(versionString) ? "NONE" : versionString;
                                    object versionTemp = Enum.Parse(typeof(InputCursorMode), versionString.ToUpper());
                                    commonInfo.inputCursorMode = (InputCursorMode)versionTemp;
                                }

                                if (questionItem.Has("ojProblemId"))
                                {
                                    CodeCommonInfo.ojProblemId = questionItem.ReadInt("ojProblemId"); 
                                }

                                // htojId is read after ojProblemId, so it wins when both keys
                                // exist. With ojProblemId 12 and htojId 34, the stored id is 34.
                                if (questionItem.Has("htojId"))
                                {
                                    int ojProblemId = questionItem.ReadInt("htojId"); 
                                    CodeCommonInfo.ojProblemId = ojProblemId;
                                }

                                if (questionItem.Has("runResultVideoUrl"))
                                {
                                    commonInfo.runResultVideoUrl = questionItem.ReadString("runResultVideoUrl");
                                }
                                if (questionItem.Has("lockLineNumbers"))
                                {
                                    commonInfo.enableCodeImitationLock = questionItem.ReadBool("lockLineNumbers");
                                }

                                if (questionItem.Has("stageDecoupling"))
                                {
                                    commonInfo.IsUseStageDecoupling = questionItem.ReadBool("stageDecoupling");
                                }

                                // This is considered only when decoupling is already enabled. An
                                // empty type or "ALL" gives 1, and any other text, for example
                                // "PART", gives 2.
                                if (commonInfo.IsUseStageDecoupling && questionItem.Has("stageDecouplingType"))
                                {
                                    string decouplingType = questionItem.ReadString("stageDecouplingType");
                                    commonInfo.stageDecouplingType = string.IsNullOrEmpty(decouplingType) || decouplingType == "ALL"
                                        ? 1 : 2;
                                }

                                // When debugging is enabled and no stage URL was set by stageOpen,
                                // sb3Url falls back to the
                                // CppCloudCompilationDef.ccDebugFakeSb3Url constant.
                                if (questionItem.Has("enableDebug"))
                                {
                                    commonInfo.isEnableDebugMode = questionItem.ReadBool("enableDebug");

                                    if (commonInfo.isEnableDebugMode && string.IsNullOrEmpty(commonInfo.sb3Url))
                                    {
                                        commonInfo.sb3Url = CppCloudCompilationDef.ccDebugFakeSb3Url;
                                    }
                                }
                                
                                // 小题添加断点说明点
                                if (questionItem.Has("enableStudentAddDebugPoint"))
                                {
                                    commonInfo.isEnableStudentDebugBreakpoint = questionItem.ReadBool("enableStudentAddDebugPoint");
                                }
                                
                                
                                // 是否全部行调试
                                if (questionItem.Has("debugMode"))
                                {
                                    commonInfo.isAllLineDebugMode = questionItem.ReadString("debugMode") == "line";
                                }
                                else
                                {
                                    commonInfo.isAllLineDebugMode = true;
                                }

                                // 窗口监视 变量列表
                                // 窗口监视是否开启
                                if (questionItem.Has("variableMonitorEnabled"))
                                {
                                    commonInfo.variableMonitorEnabled = questionItem.ReadBool("variableMonitorEnabled");
                                }
                                else
                                {
                                    commonInfo.variableMonitorEnabled = false;
                                }

                                // The string array is turned into a list. Any exception while
                                // reading it leaves an empty list instead of null.
                                if (questionItem.Has("monitorExpressions"))
                                {
                                    try
                                    {
                                        commonInfo.monitorExpressions = new List<string>();
                                        commonInfo.monitorExpressions =
                                            questionItem.ReadStringArray("monitorExpressions").ToList() as List<string>;
                                    }
                                    catch
                                    {
                                        commonInfo.monitorExpressions = new List<string>();
                                    }
                                }
                                // 调试是否提交要通过
                                if (questionItem.Has("submitPass"))
                                {
                                    commonInfo.submitPass = questionItem.ReadBool("submitPass");
                                }
                                else
                                {
                                    commonInfo.submitPass = false;
                                }

                                // A null array from ReadIntArray becomes an empty list. A read
                                // that throws also produces an empty list.
                                if (questionItem.Has("defaultDebugPoints"))
                                {
                                    try
                                    {
                                        commonInfo.defaultDebugPoints = (questionItem.ReadIntArray("defaultDebugPoints") ?? Array.Empty<int>()).ToList() as List<int>;
                                    }
                                    catch
                                    {
                                        commonInfo.defaultDebugPoints = new List<int>();
                                    }
                                }

                                if (questionItem.Has("defaultDebugPointsMd5"))
                                {
                                    commonInfo.defaultDebugPointsMd5 = questionItem.ReadString("defaultDebugPointsMd5");
                                }

                                // The black list is a nested object, and only its url entry is
                                // kept.
                                if (questionItem.Has("varsMonitorBlackList"))
                                {
                                    var blackList = questionItem.Read("varsMonitorBlackList");
                                    if (blackList.Has("url"))
                                    {
                                        commonInfo.debugBlackListUrl = blackList.ReadString("url");
                                    }
                                }

                                if (questionItem.Has("o2ProfileEnabled"))
                                {
                                    commonInfo.isO2CompileEnable = questionItem.ReadBool("o2ProfileEnabled");
                                }
                                
                                if (questionItem.Has("showErrorSamples"))
                                {
                                    commonInfo.showErrorCaseInfoSample = questionItem.ReadBool("showErrorSamples");
                                }
                            
                                
                                // Called last, so it runs after every other questionItem setting
                                // has been applied to commonInfo.
                                InitStageType(questionItem);

                             


            }
        }
        
        
        
        /// <summary>
        /// Factory that first marks the app as using the CPPNew IDE. JS or AiCar with hardware true
        /// gives a hardware template. JS or AiCar without hardware breaks out of the switch to the
        /// JS template after it. ServerRun gives the cloud-compile template, OJServerRunning gives
        /// the OJ template, and any other ideType, including a missing one, gives the JS template.
        /// Each template is initialised before it is returned.
        /// </summary>
        public static CPPNewQuestionTemplate CreateTemplate(IConfig config)
        {
            AppProxy proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            if (proxy != null) proxy.CodeIdeType = CodeIDEType.CPPNew;
            if (config.Has("questionItem"))
            {
                IConfig question = config.Read("questionItem");
                if (question != null)
                {
                    string ideType = question.ReadString("ideType");
                    bool isHardware = false;
                    if (question.Has("hardware")) isHardware = question.ReadBool("hardware");
                    switch (ideType)
                    {
                        case "JS" : 
                        case "AiCar":
                            if (isHardware)
                            {
                                var hardwareTemplate = new CPPNewHardwareTemplate(config, PythonSoftIdeType.PtoS);
                                hardwareTemplate.InitConfig(config);
                                return hardwareTemplate;
                            }
                            break;
                        case "ServerRun" :
                            var ccTemplate = new CPPNewCCTemplate(config, PythonSoftIdeType.CC);
                            ccTemplate.InitConfig(config);
                            return ccTemplate;
                        case "OJServerRunning":
                            var ojTemplate = new CPPNewQuestionOJTemplate(config, PythonSoftIdeType.OJ);
                            ojTemplate.InitConfig(config);
                            return ojTemplate;
                        default:
                            var template = new CPPNewJSTemplate(config, PythonSoftIdeType.PtoS);
                            template.InitConfig(config);
                            return template;
                    }
                    
                    // This is reached only by JS or AiCar questions without the hardware flag.
                    var ptosTemplate = new CPPNewJSTemplate(config, PythonSoftIdeType.PtoS);
                    ptosTemplate.InitConfig(config);
                    return ptosTemplate;
                }
            }
            // Without a questionItem, a JS template is returned whose InitConfig has not been
            // called, so its commonInfo holds only the IDE type.
            return new CPPNewJSTemplate(config, PythonSoftIdeType.PtoS);
        }

        /// <summary>
        /// Builds the render action and passes along the current error count. The element name
        /// comes from the name field set in the constructor.
        /// </summary>
        public override StageElementAction CreateAction(Question q, IPlayer player, int errorCount)
        {
            return new CPPNewQuestionRenderAction(q, name + "Element", player, errorCount);
        }
        
        /// <summary>
        /// Order of steps: remove avatars, switch to the course scene for creative stages, record
        /// the entry time, show a loading popup, check homework status, load the draft, and finally
        /// open the IDE. The draft is awaited before the IDE opens so that commonInfo already holds
        /// draftUrl and the version numbers when the window receives it.
        /// </summary>
        public override async void ShowQuestionUI()
        {
            AvatarMgr.Instance.Destroy();

            if (commonInfo.stageType == StageType.CreativeStage)
            {
                await AppModule.ChangeSceneAsync("course");
            }

            // The entry time and load flag are reset on every show, so timing is measured from
            // this call and not from an earlier one.
            EnterTime = Time.realtimeSinceStartup;
            LoadFinish = false;

            //如果没有配置去除loading画面 或者 直播 显示Loading界面
            if (!PopupLoadingMediator.IsVisible &&
                (!GlobalDefine.isRemoveLoading || AppModule.IsInLiveCourse))
            {
                // Funny-C units use the common code loading popup. Every other unit uses the
                // standard one.
                if (commonInfo.isFunnyC)
                {
                     VeryFacade.Instance.ShowWindowAsync("PopupCommonCodeLoading.Common");
                }
                else
                {
                    VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common");
                }
            }
            
            // 这里和JS的类似，brief和answer是同时来的
            // 1.需要先判断是否作业，区分需要显示答案编辑器还是快照
            // 2.编辑器是一等Proxy，请求brief后会在brief请求的最后填充。而答案编辑器的数据和brief是同时来的，所以要不都在brief请求的回调里面填充
            if (IsHomework)
            {
                // This starts false and becomes true only when RequestHomework returns a record
                // with at least one homework item. A null result or an empty list leaves it false.
                HasAlreadySubmitHomework = false;
                
                MortonHomework mortonHomework = await CourseProxy.LearningProxy.RequestHomework(0);
                if (mortonHomework != null && mortonHomework.homeworkItems?.Count > 0)
                {
                    HasAlreadySubmitHomework = true;
                }
            }
            
            //请求草稿  编辑器题型最新一版编辑不用请求
            if (!editHomework)
            {
                // When editHomework is true, GetDraft is skipped, so commonInfo keeps only the
                // settings from InitConfig.
                await GetDraft();
            }
            
            // Passes the shared commonInfo object as the only window argument.
            VeryFacade.Instance.ShowWindowAsync("PopupCppNewCodeIDE.CppNewIDE", new object[] { commonInfo }, false);
        }

        /// <summary>
        /// 提交编程项目；
        /// </summary>
        /// <param name="captureData"></param>
        /// <returns></returns>
        public override async FSTask SaveQuestionData(byte[] captureData)
        {
            // The mediator is chosen by this object's runtime type: hardware templates use the
            // hardware IDE mediator, and all others use the standard one. Because of the `as`
            // casts, a missing mediator or one of a different type gives null.
            ICodeIdeMediator cppCodeIdeMediator = null;
            if (this is CPPNewHardwareTemplate)
            {
                cppCodeIdeMediator = VeryFacade.Instance.RetrieveMediator(
                    "PopupCppNewHardwareIDEMediator") as PopupCppNewHardwareIDEMediator;
            }
            else
            {
                cppCodeIdeMediator = VeryFacade.Instance.RetrieveMediator(
                    "PopupCppNewCodeIDEMediator") as PopupCppNewCodeIDEMediator;
            }
            
            // With no mediator, the error is only logged and nothing is built or saved. The task
            // still completes normally.
            if(cppCodeIdeMediator == null ) Debug.LogError("SaveQuestionData cppCodeIdeMediator is null");
            else
            {
                await cppCodeIdeMediator.ViewController.TryBuildAnswer(captureData);
            }
        }

        /// <summary>
        /// 获取草稿；
        /// </summary>
        /// <returns></returns>
        public override async FSTask<byte[]> GetDraftEx()
        {
            // Uses the same mediator choice as SaveQuestionData, but returns the IDE's current
            // code draft. An empty array is returned when no matching mediator is registered.
            ICodeIdeMediator cppCodeIdeMediator = null;
            if (this is CPPNewHardwareTemplate)
            {
                cppCodeIdeMediator = VeryFacade.Instance.RetrieveMediator(
                    "PopupCppNewHardwareIDEMediator") as PopupCppNewHardwareIDEMediator;
            }
            else
            {
                cppCodeIdeMediator = VeryFacade.Instance.RetrieveMediator(
                    "PopupCppNewCodeIDEMediator") as PopupCppNewCodeIDEMediator;
            }
            
            if(cppCodeIdeMediator == null ) Debug.LogError("SaveQuestionData cppCodeIdeMediator is null");
            else
            {
                byte[] data = await cppCodeIdeMediator.ViewController.GetCodeDraft();
                return data;
            }
            return Array.Empty<byte>();
        }

        //在IDEController 会有判断类型的 字段
        public override async FSTask<byte[]> GetDraft()
        {
            JsonData draftData = null;
            if (commonInfo.isEnableStudentDebugBreakpoint)
            {
                // 第一次请求的时候这里就要拿到网页草稿，保证相关设置 and 断点的一致性
                draftData = await CourseProxy.LearningProxy.GetDraft(CourseProxy.LearningProxy.CurrentCalculusId, false);
            }
            else
            {
                if (!string.IsNullOrEmpty(commonInfo.draftUrl))
                {
                    return null;
                }

                draftData = AppProxy.GetDraftContent(CourseProxy.LearningProxy.CurrentCalculusId);
                if (draftData == null)
                {
                    draftData = await CourseProxy.LearningProxy.GetDraft(CourseProxy.LearningProxy.CurrentCalculusId, false);
                }
            }

            // 网络请求草稿被取消
            if (WebAPI.Instance.IsRequestCanceled)
            {
                // If the draft request was cancelled, the course is shut down and nothing is
                // parsed.
                await CourseProxy.Shutdown();
                return null;
            }

            if (draftData != null)
            {
                try
                {
                    // The draft may be a single object or an array. For an array, only the last
                    // element is parsed. For example, with three entries, index 2 is used. An
                    // empty array leaves nothing to parse.
                    JsonData data = draftData;
                    if (draftData != null && draftData.IsArray)
                    {
                        if (draftData.Count > 0)
                        {
                            data = draftData[draftData.Count - 1];
                        }
                        else
                        {
                            data = null;
                        }
                    }

                    if (data != null && data.ContainsKey("contentJson"))
                    {
                        // contentJson holds JSON as a string and must be parsed a second time.
                        // Questions are matched by comparing their id with
                        // CommonConfig.questionId, and only the first answerList entry is read.
                        JsonData studentInfo = JsonMapper.ToObject((string)data["contentJson"]);

                        if (studentInfo.ContainsKey("questionList") && studentInfo["questionList"].IsArray)
                        {
                            foreach (JsonData questionInfo in studentInfo["questionList"])
                            {
                                if (questionInfo.ContainsKey("id") && CommonConfig.questionId == (int)questionInfo["id"])
                                {
                                    if (questionInfo.ContainsKey("answerList") && questionInfo["answerList"].IsArray && questionInfo["answerList"].Count > 0)
                                    {
                                        JsonData draftInfo = questionInfo["answerList"][0];
                                        if (draftInfo.ContainsKey("contentVersion"))
                                        {
                                            // 读取该版本草稿仓库版本号
                                            long.TryParse(draftInfo["contentVersion"].ToString(), out long ideVersion);
                                            CodeCommonInfo.ideActionBaseVersion = ideVersion;
                                            CodeCommonInfo.ideActionContentVersion = ideVersion;
                                        }

                                        if (draftInfo.ContainsKey("debugPoints"))
                                        {
                                            commonInfo.draftDebugPoints = draftInfo["debugPoints"].ToJson();
                                        }

                                        if (draftInfo.ContainsKey("defaultDebugPointsMd5"))
                                        {
                                            commonInfo.draftDebugPointsMd5 = draftInfo["defaultDebugPointsMd5"].ToString();
                                        }
                                        JsonData answerList = questionInfo["answerList"][0]["answer"];
                                        if (answerList.IsArray && answerList.Count > 0)
                                        {
                                            JsonData item = answerList[0];
                                            string type = item["type"].ToString();
                                            // The type check ignores case for "cpp" but is
                                            // case-sensitive for "url". The data array must
                                            // contain at least one entry.
                                            if ((type.ToLower().Contains("cpp") || type.Contains("url")) && item["data"].IsArray && item["data"].Count > 0)
                                            {
                                                string url = item["data"][0].ToString();

                                                if (!string.IsNullOrEmpty(url) && !url.StartsWith("https:") && !url.StartsWith("http"))
                                                {
                                                    string preffix = "https:";
                                                    if (!url.StartsWith("//"))
                                                    {
                                                        preffix += "//";
                                                    }
                                                    url = preffix + url;
                                                }
                                                
                                                DraftUrl = url;
                                                commonInfo.draftUrl = DraftUrl;
                                                // 拿一级扩展 JSON
                                                if (item.ContainsKey("projectExtendJson"))
                                                {
                                                    commonInfo.projectExtendJson = item["projectExtendJson"].ToString();
                                                }

                                                // The draft's extend MD5 is compared with the
                                                // question's MD5, where null counts as empty. If
                                                // they differ, the draft's project and extend JSON
                                                // are dropped and the question's projectUrl and
                                                // default extend JSON are used instead.
                                                if (item.ContainsKey("projectExtendJsonMD5"))
                                                {
                                                    commonInfo.projectDraftExtendJsonMD5 = item["projectExtendJsonMD5"].ToString();
                                                    string extendMd5 = string.IsNullOrEmpty(commonInfo.projectExtendJsonMD5) ? "" : commonInfo.projectExtendJsonMD5;
                                                    if (commonInfo.projectDraftExtendJsonMD5 != extendMd5)
                                                    {
                                                        commonInfo.draftUrl = commonInfo.projectUrl;
                                                        commonInfo.projectExtendJson = commonInfo.projectDefaultExtendJson;
                                                    }
                                                }
                                                else
                                                {
                                                    // 当前题型要求 没有修改过高亮赋值 限制  如果资源链接也被删除引起的 显示题目原始信息
                                                    if (!string.IsNullOrEmpty(commonInfo.projectExtendJsonMD5))
                                                    {
                                                        commonInfo.draftUrl = commonInfo.projectUrl;
                                                        commonInfo.projectExtendJson = commonInfo.projectDefaultExtendJson;
                                                    }
                                                }
                                                
                                                // Cleared on every match. It is filled with the
                                                // resolved extend JSON only when the course is in a
                                                // share node.
                                                commonInfo.originProjectExtendJson = string.Empty;
                                                //如果是暂态播放
                                                if (CourseProxy.IsInShareNode())
                                                {
                                                    commonInfo.originProjectExtendJson = commonInfo.projectExtendJson;
                                                }

                                                // Stops scanning questionList after the first
                                                // matching question whose answer had a usable cpp or
                                                // url entry.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Parse errors are only logged. Any fields already written to commonInfo
                    // before the error keep their new values.
                    Debug.LogErrorFormat("parse draft has e {0} \n {1}", ex.Message, ex.StackTrace);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a fixed editor address for the cpp type. It ends in an empty url query
        /// parameter.
        /// </summary>
        public override string GetDraftHeader()
        {
            return "https://py.code-editor.example/editor.html?type=cpp&url=";
        }
        
        //轻量版草稿暂时没有
        public override async FSTask<byte[]> GetLightDraft()
        {
            return null;
        }

        /// <summary>
        /// Saved C++ code uses the .cpp suffix.
        /// </summary>
        public override string GetCodeFileSuffix()
        {
            return ".cpp";
        }

        public override string GetProjectInfo()
        {
            return "";
        }

        /// <summary>
        /// Each time the view appears, the entry time and the wrong and success counters are reset.
        /// Interaction checking starts only when a current question exists, and it is keyed by the
        /// current node id and that question's id.
        /// </summary>
        public override void OnQuestionViewAppear()
        {
            base.OnQuestionViewAppear();
            EnterTime = UnityEngine.Time.realtimeSinceStartup;
            WrongTimes = 0;
            SuccessTimes = 0;

            MortonLearningProxy learningProxy = CourseProxy.LearningProxy;
            if (
                CourseProxy.CurQuestion != null
            )
            {
                InteractionMessageHelper.Instance.BeginCheck(learningProxy.CurrentNodeId, CourseProxy.CurQuestion.id);
            }
        }

        /// <summary>
        /// Stops the interaction check that OnQuestionViewAppear started, so the two calls are
        /// meant to be used as a pair.
        /// </summary>
        public override void OnQuestionViewDisappear()
        {
            base.OnQuestionViewDisappear();
            InteractionMessageHelper.Instance.StopCheck();
        }

        /// <summary>
        /// Rebuilds a submitted answer from its JSON. Run count and URLs default to 0 and empty
        /// strings when missing. Only the first answer entry is used, and it must have a type
        /// containing "cpp" in any case and a non-empty data array. Otherwise the result is null.
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            int ideRunCount = answerJson.ReadInt("ideRunCount", 0);
            string captureUrl = answerJson.ReadString("captureUrl", "");
            string snapshotUrl = answerJson.ReadString("snapshotURL", "");

            if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
            {
                var answerArray = answerJson["answer"][0];
                string typeString = (string)answerArray["type"];
                if (typeString.ToLower().Contains("cpp"))
                {
                    if (answerArray["data"].IsArray && answerArray["data"].Count > 0)
                    {
                        string camelCanStudentUrl = (string)answerArray["data"][0];
                        if (!string.IsNullOrEmpty(camelCanStudentUrl) && !camelCanStudentUrl.StartsWith("https:") && !camelCanStudentUrl.StartsWith("http"))
                        {
                            string preffix = "https:";
                            if (!camelCanStudentUrl.StartsWith("//"))
                            {
                                preffix += "//";
                            }
                            camelCanStudentUrl = preffix + camelCanStudentUrl;
                        }

                        //高亮  传入题型不一样
                        string highlights = answerArray.ContainsKey("projectExtendJson") ? answerArray["projectExtendJson"].ToString() : "";
                        CppNewQuestionAnswer answer =
                            new CppNewQuestionAnswer(commonInfo.isHomework, camelCanStudentUrl,
                                snapshotUrl, captureUrl, ideRunCount, commonInfo.courseName, 
                                commonInfo.ideType, 2, string.Empty, highlights, commonInfo.projectExtendJsonMD5,0,commonInfo);
                        // The optional timing fields are cast straight to long and copied only
                        // when their keys are present.
                        if (answerJson.ContainsKey("beginTime"))
                        {
                            answer.BeginTime = (long)answerJson["beginTime"];   
                        }
                        if (answerJson.ContainsKey("costSec"))
                        {
                            answer.CostSec = (long)answerJson["costSec"];
                        }
                        if (answerJson.ContainsKey("timestamp"))
                        {
                            answer.Timestamp = (long)answerJson["timestamp"];
                        }
                        return answer;
                    }
                }
            }

            return null;
        }
    }
    
}
