/*
 * Holds the data shapes for code questions and the shared base that loads a code question's
 * configuration and draft. CodeQuestionRenderAction is a behavior-tree step. On its first tick it
 * enters the question through the learning proxy, passes the error count to the question's
 * template and shows its IDE. It then reports Running until one of the proxy's callbacks marks it
 * Completed or Canceled. CodeQuestionTemplate.InitConfig copies the "questionItem" section of the
 * question config into CodeCommonInfo, which must already be set. GetDraft later finds the saved
 * draft URL by the question id from CommonConfig, so InitConfig must first run with a non-null
 * config.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    using Config = Dravilix.Morton3D.Player.Config;

    /// <summary>
    /// 代码块，通用-服务器传
    /// </summary>
    public class CodeCommonTemplate
    {
        public string codeTemplateType;
        public string showText;
        public string content;
        public string description;
        public string coverImageUrl;

        /// <summary>
        /// Every field starts as an empty string rather than null, so a field that is never set
        /// later reads as "".
        /// </summary>
        public CodeCommonTemplate()
        {
            codeTemplateType = "";
            showText = "";
            content = "";
            description = "";
            coverImageUrl = "";

        }

    }

    /// <summary>
    /// 代码块，通用
    /// </summary>
    public class CodeCommonPiece
    {
        public string type;
        public string content;
    }

    /// <summary>
    /// 代码连接符号数据结构
    /// </summary>
    public class CodeCommonContactCode
    {
        public int lineNumber;
        public string contactCode;
    }

    /// <summary>
    ///  Resources/CodeCommon/CodeCommonRegConfig.json 代码辅助正则&Webview加载用的html
    /// </summary>
    public class CodeCommonRegConfig
    {
        public string frontCodeStr;     // 每行前的代码
        public string rearCodeStr;      // 每行后的代码
        public List<string> frontCode;  // 开发使用
        public List<string> rearCode;   // 开发使用
        public int indent;              // 特殊通配替换规则，多少空格缩进
        virtual public List<CodeCommonRegItem> ruleRegN { get; set; } // 不符合规则的正则
        virtual public List<CodeCommonRegItem> ruleRegY { get; set; } // 符合规则的正则
        virtual public List<CodeCommonRegItem> preRuleReg { get; set; } // 运行前需要的匹配
        virtual public List<CodeCommonRegItem> errReg { get; set; } // 运行报错的正则
        virtual public List<CodeCommonRegItem> noticeRegN { get; set; } // 不符合规则的正则的提示
        virtual public List<CodeCommonRegItem> noticeRegY { get; set; } // 符合规则的正则的提示
        virtual public string[] serverContactCode { get; set; } // 服务器给的连接符（作用于本地题目），本地题不是服务器给的
        virtual public string[] frontRearCode { get; set; } // 前后代码，根据该字段生成ruleRegN、ruleRegY，同时作为题目的前/后代码
        virtual public string[] frontRearCodeMobile { get; set; } // 前后代码，根据该字段生成ruleRegN、ruleRegY，同时作为题目的前/后代码
    }

    /// <summary>
    /// code 错误信息
    /// </summary>
    public partial class CodeCommonErrorInfo
    {
        public int runResult;       // 运行结果 0 成功 1 错误 -1 特殊

        /// <summary>Whether the run failed in the system rather than in the code (the special result, -1).</summary>
        public bool IsSystemError()
        {
            return runResult == -1;
        }
        public int result;          // 运行结果
        public int resultShow;      // typescript里这个值用！
        public int totalScore;      // 总答对得分
        public bool isHomework;     // 类型
        public string timeCost;     // 运行时间
        public string memoryCost;   // 运行占用的内存
        public int caseCount;       // 判题测试点个数
        public int passCaseCount;   // 判题通过个数
        public string errorRegxInfo;// 匹配生成的报错
        /// <summary>
        /// Only errorInfo starts as an empty string; the other string fields here start as null.
        /// </summary>
        public string errorInfo = string.Empty;// 报错内容
        public string testInputInfo;// 判题输入
        public string testOutputInfo;// 判题输出
        public bool isTeacherMode = false; // Js题目编辑器不可编辑模式
        public bool isPrepython = false;
        public bool isClickNextIng = false;     // 是否点击了下一题进行跳转题目，用这个参数来判断是否结束所有流程

        public PythonErrorType errorType;   // Pythond 报错类型
        public List<CodeCommonPiece> contentPiece;  // 详细内容

        // 离退出最近的
        public ScratchViewController.ScratchExitAction scratchExitAction;

        public string rule;
    }

    /// <summary>
    /// Round-trips the file to open through JSON under the single key "openFile", so FromJson reads
    /// back exactly what ToJson wrote.
    /// </summary>
    public class ProjectInfo
    {
        public string openFile;

        public JsonData ToJson()
        {
            JsonData jsonData = new JsonData();
            jsonData["openFile"] = openFile;
            return jsonData;
        }

        public void FromJson(JsonData jsonData)
        {
            openFile = jsonData.ReadString("openFile");
        }
    }

    public class NewOJJudgeParams
    {
    }

    public abstract class CodeQuestionRenderAction : StageElementAction
    {
        protected Question _question;
        protected IPlayer _player;

        protected int _errorCount;

        public CodeQuestionRenderAction(Question question, string name, IPlayer player, int errorCount) : base(name)
        {
            _question = question;
            _player = player;
            _errorCount = errorCount;
        }

        /// <summary>
        /// Runs on every tick, but only the first tick, while the status is Idle, does any work. It
        /// clears the skip flag and switches to Running before entering the question, so later
        /// ticks just report Running. It also registers two callbacks that each leave the question
        /// and then finish the step, one as Completed and one as Canceled. The returned status
        /// changes only when one of those callbacks fires.
        /// </summary>
        protected override VeryFS.BehaviorTree.Runtime.BTNodeStatus OnExecute()
        {
            if(_tmpstatus == VeryFS.BehaviorTree.Runtime.BTNodeStatus.Idle)
            {
                _question.IsSkip = false;
                _tmpstatus = VeryFS.BehaviorTree.Runtime.BTNodeStatus.Running;
                _player.GetLearningProxy().OnEnterQuestion(_question, () =>
                {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = VeryFS.BehaviorTree.Runtime.BTNodeStatus.Completed;
                },
                () => {
                    _player.GetLearningProxy().OnLeaveQuestion();
                    _tmpstatus = VeryFS.BehaviorTree.Runtime.BTNodeStatus.Canceled;
                });

                // The error count is set before the UI is shown, so the view opens with it already
                // in place. A template that is not an ICodeQuestionTemplate gets no UI, yet the
                // step still waits in Running for a callback.
                if(_question.template is ICodeQuestionTemplate template )
                {
                    template.SetErrorCount(_errorCount);
                    template.ShowQuestionUI();
                }
            }

            return _tmpstatus;
        }
    }

    /// <summary>
    /// FlatTaskProductModel.ts
    /// </summary>
    public abstract partial class CodeQuestionTemplate : GamePlayTemplate, ICodeQuestionTemplate
    {
        /// <summary>
        /// Makes the stage action that plays this question; each code question kind gives its own.
        /// </summary>
        public abstract StageElementAction CreateAction(Question q, IPlayer player, int errorCount);

        /// <summary>
        /// Opens the question's IDE view; each code question kind gives its own.
        /// </summary>
        public abstract void ShowQuestionUI();

        /// <summary>
        /// Both proxies are looked up from the facade when the template is constructed; the as cast
        /// leaves a property null if what is registered under that name is not of the expected
        /// type.
        /// </summary>
        public CourseProxy CourseProxy { get; set; } =
           VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
        public AppProxy AppProxy { get; set; } =
           VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

        public Config.Question CommonConfig { get; set; }

        public float EnterTime { get; set; }

        public bool LoadFinish { get; set; } = false;

        public int MaxErrorCount { get; set; }
        public int CurrentErrorCount { get; set; }

        public bool IsHomework { get; set; } = false;

        public bool HasAlreadySubmitHomework { get; set; } = false;

        public int WrongTimes { get; set; } = 0;

        public int SuccessTimes { get; set; } = 0;

        public Rect[] IdeWebRects { get; set; } = null;

        /// <summary>
        /// Throws unless a subclass overrides it, so every code question kind whose callers ask for
        /// a file suffix must supply one.
        /// </summary>
        public virtual string GetCodeFileSuffix()
        {
            throw new System.NotImplementedException("基类未进行重载");
        }

        public string DraftUrl { get; set; }

        public virtual CodeCommonInfo CodeCommonInfo { get; set; }

        public string ConfigJsonContent { get; set; }

        /// <summary>
        /// Reads a delay that may be stored as a float or an integer. A missing or null key gives
        /// 0. If ReadSingle throws, the value is read again as an int with 0 as default, so a
        /// stored 3 comes back as 3f either way.
        /// </summary>
        private static float ReadDelaySeconds(Config.IConfig config, string key)
        {
            if (!config.Has(key) || config.isNull(key)) return 0;
            try
            {
                return config.ReadSingle(key);
            }
            catch
            {
                return config.ReadInt(key, 0);
            }
        }

        /// <summary>
        /// Fills CommonConfig and CodeCommonInfo from the question config. A null config leaves
        /// CommonConfig as it was but still resets EnterTime. Everything else comes from the
        /// "questionItem" object and is skipped if that key is absent or reads as null.
        /// </summary>
        protected virtual void InitConfig(Config.IConfig config)
        {
            if (config != null)
            {
                CommonConfig = new Config.Question(config);
            }

            // Uses the real-time clock, which is unaffected by Time.timeScale, so the entry time
            // is not skewed by slowed or paused game time.
            EnterTime = Time.realtimeSinceStartup;
            if(config != null && config.Has("questionItem"))
            {
                Config.IConfig questionItemJson = config.Read("questionItem");
                if (questionItemJson != null)
                {
                    CodeCommonInfo.grammarJudgementUrl = questionItemJson.ReadString("grammarJudgementUrl");
                    CodeCommonInfo.sb3Url = questionItemJson.ReadString("playerUrl");
                    // Only overwritten when present, so without the key taskTargetContentJson
                    // keeps whatever this CodeCommonInfo already held.
                    if (questionItemJson.Has("taskTargetContentJson"))
                    {
                        CodeCommonInfo.taskTargetContentJson = questionItemJson.ReadString("taskTargetContentJson");
                    }
                    CodeCommonInfo.courseName = config.ReadString("name");
                    // Unlike the optional keys around it, showDebugMode is reset to false when
                    // missing, so it never keeps an earlier value.
                    if (questionItemJson.Has("showDebugMode"))
                    {
                        CodeCommonInfo.showDebugMode = questionItemJson.ReadBool("showDebugMode");
                    }
                    else
                    {
                        CodeCommonInfo.showDebugMode = false;
                    }

                    // H5按钮配置
                    if (questionItemJson.Has("h5") && !questionItemJson.isNull("h5"))
                    {
                        var h5Json = questionItemJson.Read("h5");
                        CodeCommonInfo.h5ButtonConfig = new H5ButtonConfig
                        {
                            enable = h5Json.ReadBool("enable", false),
                            url = h5Json.ReadString("url", string.Empty),
                            x = h5Json.ReadInt("x", 0),
                            y = h5Json.ReadInt("y", 0),
                            delaySeconds = ReadDelaySeconds(h5Json, "delaySeconds"),
                            buttonImageUrl = h5Json.ReadString("buttonImageUrl", string.Empty),
                            buttonName = h5Json.ReadString("buttonName", string.Empty),
                            animationStyle = h5Json.ReadString("animationStyle", string.Empty),
                            buttonDisplayRule = h5Json.ReadString("buttonDisplayRule", string.Empty),
                            buttonDisplayErrorCount = h5Json.ReadInt("buttonDisplayErrorCount", 0),
                            delaySecondsForErrorCount = ReadDelaySeconds(h5Json, "delaySecondsForErrorCount")
                        };
                        // The image resource is created only for a non-empty image URL; otherwise
                        // btnImageRes stays null.
                        if(CodeCommonInfo.h5ButtonConfig != null && !string.IsNullOrEmpty(CodeCommonInfo.h5ButtonConfig.buttonImageUrl))
                        {
                            CodeCommonInfo.h5ButtonConfig.btnImageRes = new Config.OnlineRes(CodeCommonInfo.h5ButtonConfig.buttonImageUrl);
                        }                  
                        // buttonAudioUrl is an object, not a string. Its url, name and autoPlay
                        // fields go into three separate settings, which stay null and false when
                        // the object is missing or null.
                        if(h5Json.Has("buttonAudioUrl") && !h5Json.isNull("buttonAudioUrl"))
                        {
                            var audioJson = h5Json.Read("buttonAudioUrl");
                            CodeCommonInfo.h5ButtonConfig.buttonAudioUrl = audioJson.ReadString("url", string.Empty);
                            CodeCommonInfo.h5ButtonConfig.buttonAudioName = audioJson.ReadString("name", string.Empty);
                            CodeCommonInfo.h5ButtonConfig.buttonAudioAutoPlay = audioJson.ReadBool("autoPlay", false);
                        }
                    }
                    else
                    {
                        CodeCommonInfo.h5ButtonConfig = null;
                    }

                    CodeCommonInfo.projectUrl = questionItemJson.ReadString("projectUrl");
                    // Only the exact string "MANUAL" marks the question as manually graded
                    // homework; any other value gives false. The flag is mirrored into IsHomework,
                    // which SkipQuestion checks.
                    CodeCommonInfo.isHomework = questionItemJson.ReadString("correctType") == "MANUAL" ? true : false;
                    IsHomework = CodeCommonInfo.isHomework;
                    CodeCommonInfo.defaultOpenFile = questionItemJson.ReadString("defaultOpenFile");
                    if (questionItemJson.Has("runResultShowUrl"))
                    {
                        CodeCommonInfo.runResultShowUrl = questionItemJson.ReadString("runResultShowUrl");
                    }
                    if (questionItemJson.Has("inputCursorEnableInDraft"))
                    {
                        CodeCommonInfo.inputCursorEnableInDraft = questionItemJson.ReadBool("inputCursorEnableInDraft");
                    }

                    // A key that is present but null turns quick input off, while an absent key
                    // leaves UseQuickInputDefault unchanged.
                    if (questionItemJson.Has("codeTemplatesUsedOnMobile"))
                    {
                        CodeCommonInfo.UseQuickInputDefault = !questionItemJson.isNull("codeTemplatesUsedOnMobile") && questionItemJson.ReadBool("codeTemplatesUsedOnMobile");
                    }

                    // Rebuilds the template list from scratch on each call. Each entry becomes a
                    // PythonCodeTemplate, and a key missing from an entry leaves that field at the
                    // value the new instance starts with.
                    if (questionItemJson.Has("codeTemplates") && !questionItemJson.isNull("codeTemplates"))
                    {

                        CodeCommonInfo.codeTemplates = new List<CodeCommonTemplate>();
                        var codeTarr = questionItemJson.ReadArray("codeTemplates");
                        for (var i = 0; i < codeTarr.Length; i++)
                        {
                            var item = codeTarr[i];
                            var ctem = new PythonCodeTemplate();
                            if (item.Has("codeTemplateType"))
                            {
                                ctem.codeTemplateType = item.ReadString("codeTemplateType");
                            }
                            if (item.Has("showText"))
                            {
                                ctem.showText = item.ReadString("showText");
                            }
                            if (item.Has("content"))
                            {
                                ctem.content = item.ReadString("content");
                            }
                            if (item.Has("description"))
                            {
                                ctem.description = item.ReadString("description");
                            }
                            CodeCommonInfo.codeTemplates.Add(ctem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty in the base. CodeQuestionRenderAction calls it with its error count just before
        /// ShowQuestionUI, so an override receives the count before the UI opens.
        /// </summary>
        public virtual void SetErrorCount(int errorCount)
        {
        }

        /// <summary>
        /// Homework can never be skipped: the method returns false with no side effects. Otherwise
        /// IDE_QUIT is sent with true at once, before the caller gets true back.
        /// </summary>
        public virtual bool SkipQuestion()
        {
            if(IsHomework)
            {
                return false;
            }
            VeryFacade.Instance.SendNotificationImmediately("IDE_QUIT", true);
            return true;
        }

        /// <summary>
        /// Empty in the base, so saving finishes immediately unless a subclass overrides it.
        /// </summary>
        public virtual async FSTask SaveQuestionData(byte[] captureData)
        {

        }

        public virtual async FSTask<byte[]> GetDraftEx()
        {
            return null;
        }

        /// <summary>
        /// 获取草稿_课件用的
        /// </summary>
        /// <returns></returns>
        public virtual async FSTask<byte[]> GetDraft()
        {
            // Looks up this question's saved draft URL and stores it in DraftUrl and
            // CodeCommonInfo.draftUrl. The returned bytes stay null on every path, so the result
            // arrives only through those two properties. The loop body runs once, since every path
            // ends in a break.
            byte[] ret = null;
            while (true)
            {
                var draftJsonData =
                    await  CourseProxy.LearningProxy.GetDraft(CourseProxy.LearningProxy.CurrentCalculusId, false);
                // If the request was canceled, the course is shut down and the method returns null
                // without parsing anything.
                if (WebAPI.Instance.IsRequestCanceled)
                {
                    await CourseProxy.Shutdown(false);
                    break;
                }

                JsonData jsonDataCodeData = draftJsonData;
                try
                {
                    // 如果是数组，取最后一个
                    if (draftJsonData != null && draftJsonData.IsArray)
                    {
                        // A draft list uses its newest, last entry, and an empty list means there
                        // is no draft. For example, with three entries, index 2 is read.
                        if (draftJsonData.Count > 0)
                        {
                            jsonDataCodeData = draftJsonData[draftJsonData.Count - 1];
                        }
                        else
                        {
                            jsonDataCodeData = null;
                        }
                    }

                    if (jsonDataCodeData != null)
                    {
                        // 存在数据之下解析
                        if (jsonDataCodeData.ContainsKey("contentJson"))
                        {
                            // contentJson holds JSON as a string, so it is parsed a second time
                            // before questionList can be searched.
                            var contentJson = JsonMapper.ToObject((string)jsonDataCodeData["contentJson"]);
                            if (contentJson.ContainsKey("questionList") && contentJson["questionList"].IsArray)
                            {
                                foreach (JsonData question in contentJson["questionList"])
                                {
                                    // Matches entries by id against CommonConfig.questionId. A
                                    // non-integer id makes the LitJson cast throw, and the catch
                                    // below logs it.
                                    if (question.ContainsKey("id") && CommonConfig.questionId == (int)question["id"])
                                    {
                                        if (question.ContainsKey("answerList") &&
                                            question["answerList"].IsArray &&
                                            question["answerList"].Count > 0)
                                        {
                                            // Only the first answer list and the first answer in
                                            // it are considered.
                                            var answerList = question["answerList"][0]["answer"];
                                            if (answerList.IsArray && answerList.Count > 0)
                                            {
                                                var answerItem = answerList[0];
                                                // The type test ignores case for "cpp" but is
                                                // case-sensitive for "url". The first data element
                                                // becomes the draft URL, and break stops the search
                                                // at the first matching question.
                                                if ((answerItem["type"].ToString().ToLower().Contains("cpp") || answerItem["type"].ToString().Contains("url"))
                                                    && answerItem["data"].IsArray
                                                    && answerItem["data"].Count > 0)
                                                {
                                                    DraftUrl = answerItem["data"][0].ToString();
                                                    CodeCommonInfo.draftUrl = DraftUrl;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }


                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Any parse failure is logged and leaves DraftUrl as it was; the method still
                    // returns null.
                    Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
                    ret = null;
                }

                break;
            }

            return ret;
        }

        public virtual string GetDraftHeader()
        {
            return "https://py.editor.example/editor.html?type=python&url=";
        }

        /// <summary>
        /// 获取轻量草稿
        /// </summary>
        /// <returns></returns>
        public virtual async FSTask<byte[]> GetLightDraft()
        {
            return null;
        }

        /// <summary>
        /// 获取input输入内容_挑战赛用的
        /// </summary>
        /// <returns></returns>
        public virtual string GetProjectInfo()
        {
            return "";
        }

        /// <summary>
        /// 初始化StageType
        /// </summary>
        /// <param name="config"></param>
        protected virtual void InitStageType(Config.IConfig config)
        {
            // Defaults to Normal and switches to CreativeStage only when sb3Url ends in ".zip",
            // case-sensitively. For example, "a.zip" gives CreativeStage, while "a.sb3" or "a.ZIP"
            // stays Normal.
            CodeCommonInfo.stageType = StageType.Normal;

            if (CodeCommonInfo.sb3Url.EndsWith(".zip"))
            {         
                CodeCommonInfo.stageType = StageType.CreativeStage;
            }
        }
    }
}
