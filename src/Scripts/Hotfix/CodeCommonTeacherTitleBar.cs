/*
 * Provides the teacher-mode title bar of a code IDE popup, where a teacher opens local files and
 * saves editor code. The constructor builds one open-menu definition per course type, and
 * OnRegister picks one by the info's ideType and fills the open combobox. Picked files go through
 * LoadFile to the IDE view controller. A course JSON is parsed into the shared CodeCommonInfo,
 * which then drives the mission web panel, the quick input and the downloading of player and judge
 * data. OnCreate must run before OnRegister because OnRegister fills openDrop, and OnRegister must
 * run before any file is loaded because it supplies _codeCommonInfo.
 */
using FairyGUI;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using Scripts.Hotfix;
using System.Collections.Generic;
using UnityEngine;
using Scripts.Application;
using System.IO;
using System.IO.Compression;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;
using LitJson;
using Spine;
using Newtonsoft.Json;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One open-menu definition: entry i of comboxItems is the label shown and entry i of
    /// comboxValues is the extension filter for it, so both lists must stay the same length because
    /// clickOpenItem reads both by the same index.
    /// </summary>
    public class TeacherCourseIno
    {
        public List<string> comboxItems = new List<string>();
        public List<string> comboxValues = new List<string>();
    }
    public class CodeCommonTeacherTitleBar : ScratchMortonViewController
    {
        /// <summary>
        /// Returned by ListNotificationInterests; HandleNotification only reads the name and acts
        /// on none of them.
        /// </summary>
        public readonly static string[] notificationInterests = new string[]{
            "EVT_UPDATE_KEYBOARD_STATE",
            "SHOW_HINT",
            "EVT_PROMPT_TIP_COUNT"
        };
        /// <summary>
        /// Compared in LoadFile against cmd, which clickOpenItem fills with the clicked item's
        /// label text, so a branch runs only when a menu label equals one of these strings exactly.
        /// </summary>
        public const string CMD_OPEN_CREATIVE3D = "打开3D工程";
        public const string CMD_SET_ANSWERURL = "设置答案页";

        GComponent _rootView;

        protected GComponent _titleBar;
        protected GList mOpenList;
        protected GList mSaveList;
        protected GComboBox openDrop;
        protected GComboBox saveDrop;

        protected ICodeIdeViewController _codeCommonViewController;
        protected ICodeIdeMediator _codeCommonMediator;
        protected CodeCommonInfo _codeCommonInfo;
        protected CodeCommonMission _codeCommonMission;


        /// <summary>
        /// Keys into courseTypes; InitCourseInfo overwrites the first three with c-prefixed keys
        /// for non-Python controllers, and CheckIdeTypeCorrect reads ps_key ("ps" or "cs") to tell
        /// which language the IDE runs.
        /// </summary>
        protected string ps_key = "ps";
        protected string pn_key = "pn";
        protected string po_key = "po";//py语言的商业模式的oj教师模式
        protected string cc_key = "cc";//cc语言的商业模式的oj教师模式

        /// <summary>
        /// Filled once by InitCourseInfo and read by OnRegister to choose the open-menu contents.
        /// </summary>
        protected Dictionary<string, TeacherCourseIno> courseTypes = new Dictionary<string, TeacherCourseIno>();

        /// <summary>
        /// Native file dialog bridge used for both open and save pickers.
        /// </summary>
        Platforms.BridgeBase bridge;

        public CodeCommonTeacherTitleBar(GComponent view, VeryMediator mediator, CodeCommonMission mission)
            : base(view, mediator)
        {
            // The mediator must implement ICodeIdeMediator: otherwise the cast gives null and
            // reading ViewController on the next statement throws.
            _codeCommonMediator = mediator as ICodeIdeMediator;
            _codeCommonViewController = _codeCommonMediator.ViewController;
            _codeCommonMission = mission;
            // Runs here so the language-specific keys and menus exist before OnRegister looks them
            // up.
            InitCourseInfo();

            bridge = new Platforms.BridgeWindows();
        }

        /// <summary>
        /// Builds three menus and adds them to courseTypes. With a Python controller they go under
        /// "ps", "pn" and "po", for example "ps" then holds sb3, py and js entries in that order.
        /// With any other controller the keys become "cs", "cn" and "co", and the code entries use
        /// cpp.
        /// </summary>
        protected virtual void InitCourseInfo()
        {
            TeacherCourseIno psIno = new TeacherCourseIno();
            psIno.comboxItems.Add("打开sb3文件");
            psIno.comboxValues.Add("sb3");
            string key = _codeCommonViewController is PythonMortonSoftViewController ? "打开py文件" : "打开cpp文件";
            string value = _codeCommonViewController is PythonMortonSoftViewController ? "py" : "cpp";
            // The key is rewritten before the Add below so the dictionary entry and the field that
            // OnRegister later uses agree.
            ps_key = _codeCommonViewController is PythonMortonSoftViewController ? "ps" : "cs";
            psIno.comboxItems.Add(key);
            psIno.comboxValues.Add(value);
            psIno.comboxItems.Add("打开判定文件");
            psIno.comboxValues.Add("js");
            courseTypes.Add(ps_key, psIno);

            TeacherCourseIno pnIno = new TeacherCourseIno();
            pnIno.comboxItems.Add("打开判定文件");
            pnIno.comboxValues.Add("js");
            pnIno.comboxItems.Add("打开zip文件");
            pnIno.comboxValues.Add("zip");
            pn_key = _codeCommonViewController is PythonMortonSoftViewController ? "pn" : "cn";
            courseTypes.Add(pn_key, pnIno);

            TeacherCourseIno poIno = new TeacherCourseIno();
            string k = _codeCommonViewController is PythonMortonSoftViewController ? "打开py文件" : "打开cpp文件";
            string v = _codeCommonViewController is PythonMortonSoftViewController ? "py" : "cpp";
            po_key = _codeCommonViewController is PythonMortonSoftViewController ? "po" : "co";
            poIno.comboxItems.Add(k);
            poIno.comboxValues.Add(v);
            poIno.comboxItems.Add("打开判定文件");
            poIno.comboxValues.Add("js");
            courseTypes.Add(po_key, poIno);
        }

        /// <summary>
        /// ViewComponent must be a PopupWindow whose content pane has a child named
        /// teacherTitleBar. Both dropdown lists get their click handlers here.
        /// </summary>
        public override void OnCreate()
        {
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _rootView = (ViewComponent as PopupWindow).contentPane;
            _titleBar = _rootView.GetChild("teacherTitleBar").asCom;
            // Starts in debug mode index 1; _checkChangeDebugMode flips it between 0 and 1.
            _titleBar.GetController("debugMode").selectedIndex = 1;
            openDrop = _titleBar.GetChild("openDropCom").asComboBox;
            mOpenList = openDrop.dropdown.GetChild("list") as GList;
            // Set replaces any earlier handler, so calling OnCreate again does not stack click
            // handlers on the list.
            mOpenList.onClickItem.Set(clickOpenItem);
            saveDrop = _titleBar.GetChild("saveDropCom").asComboBox;
            mSaveList = saveDrop.dropdown.GetChild("list") as GList;
            mSaveList.onClickItem.Set(clickSaveItem);

            GButton btn_return = _titleBar.GetChild("btn_return").asButton;

            // Unlike the list handlers this uses Add, so each OnCreate call appends another quit
            // handler.
            btn_return.onClick.Add(delegate ()
            {
                Facade.SendNotification("IDE_QUIT_FREECREATION");
            });
            GButton btn_morton = _titleBar.GetChild("btn_morton").asButton;
            btn_morton.onClick.Set(clickOpenMorton);
        }

        /// <summary>
        /// Polled every frame once OnRegister subscribes it in teacher mode. It fires only on the
        /// frame T goes down while left Ctrl is held, and then flips the debugMode index (1 becomes
        /// 0, 0 becomes 1) and the title bar's visibility together.
        /// </summary>
        protected virtual void _checkChangeDebugMode()
        {
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.T))
            {
                _titleBar.GetController("debugMode").selectedIndex = 1 - _titleBar.GetController("debugMode").selectedIndex;
                _titleBar.visible = !_titleBar.visible;
            }
        }

        /// <summary>
        /// Opens a single-file dialog filtered to .json. LoadFile gets the first chosen path with
        /// an empty cmd, so a .json pick reaches InitCodeCommonInfo, while cancelling returns an
        /// empty array and nothing loads.
        /// </summary>
        protected virtual void clickOpenMorton()
        {
            List<string> exceptions = new List<string>();
            exceptions.Add("json");
            string typeExceptions = "";
            typeExceptions = Platforms.PlatformUtils.BuildExtensionStr(exceptions);
            string[] strArray = bridge.OpenFileBrowser("打开morton文件", "", typeExceptions, false);
            string path = string.Empty;
            if (strArray.Length != 0)
            {
                path = strArray[0];
                LoadFile(path);
            }
        }

        /// <summary>
        /// Maps the clicked row to its index in the combobox, then uses the label and value at that
        /// index. For example, row 1 of the Python "ps" menu gives value "py", a dialog filtered to
        /// .py, and LoadFile(path, label).
        /// </summary>
        protected void clickOpenItem(EventContext context)
        {
            GObject item = (GObject)context.data;
            int index = mOpenList.GetChildIndex(item);
            string name = openDrop.items[index];
            string valueS = openDrop.values[index].ToString();

            List<string> exceptions = new List<string>() { valueS };
            // Judge files may also be .txt, matching the .js/.txt branch in LoadFile.
            if (valueS == "js")
            {
                exceptions.Add("txt");
            }
            string typeExceptions = "";
            if (valueS != null) typeExceptions = Platforms.PlatformUtils.BuildExtensionStr(exceptions);
            string[] strArray = bridge.OpenFileBrowser(name, "", typeExceptions, false);
            string path = string.Empty;
            if (strArray.Length != 0)
            {
                path = strArray[0];
                LoadFile(path, name);
            }
        }

        /// <summary>
        /// Dispatches on the path and cmd in a fixed order: an .sb3 extension wins over any cmd,
        /// and both cmd checks run before the remaining extension checks. EndsWith is
        /// case-sensitive here, so a path ending in ".PY" matches no branch and nothing is loaded.
        /// </summary>
        public virtual void LoadFile(string filePath, string cmd = "")
        {
            if (filePath.EndsWith(".sb3"))
            {
                _codeCommonViewController.LoadSB3Player(filePath);
            }
            else if (cmd == CMD_OPEN_CREATIVE3D)
            {
                // Marks the stage as creative before the player loads from the same path.
                _codeCommonInfo.stageType = StageType.CreativeStage;
                _codeCommonViewController.LoadSB3Player(filePath);
            }
            else if (cmd == CMD_SET_ANSWERURL)
            {
                _codeCommonInfo.answerUrl = filePath;
            }
            else if (filePath.EndsWith(".py") || filePath.EndsWith(".cpp"))
            {
                // Source files are handed over as raw bytes; the .zip branch below uses the same
                // call.
                byte[] bytes = File.ReadAllBytes(filePath);
                _codeCommonViewController.InitDefaultCode(bytes);
            }
            else if (filePath.EndsWith(".js") || filePath.EndsWith(".txt"))
            {
                byte[] bytes = File.ReadAllBytes(filePath);
                // Judge scripts also pass their path so the controller knows where the data came
                // from.
                _codeCommonViewController.InitProjectData(bytes, filePath);
            }
            else if (filePath.EndsWith(".zip"))
            {
                byte[] bytes = File.ReadAllBytes(filePath);
                _codeCommonViewController.InitDefaultCode(bytes);
            }
            else if (filePath.EndsWith(".json"))
            {
                InitCodeCommonInfo(filePath);
            }
        }

        /// <summary>
        /// Reads the course JSON and copies the first question's settings into _codeCommonInfo. If
        /// the question's ideType does not fit this IDE, a hint is shown and nothing is pushed or
        /// refreshed. If data, questions or questionItem is absent, parsing is skipped but the
        /// existing info is still pushed and both refresh steps still run.
        /// </summary>
        protected virtual async void InitCodeCommonInfo(string filePath, bool isRemote = false)
        {
            string jsonString = File.ReadAllText(filePath);
            JsonData jsonData = LitJson.JsonMapper.ToObject(jsonString);
            if (jsonData.ContainsKey("data"))
            {
                JsonData data = jsonData["data"];
                if (data.ContainsKey("questions"))
                {
                    JsonData questions = data["questions"];
                    if (questions.IsArray)
                    {
                        // Only the first question of the array is used; any others are ignored.
                        JsonData question = questions[0];
                        if (question.ContainsKey("questionItem"))
                        {
                            JsonData questionItem = question["questionItem"];
                            string ideType = questionItem["ideType"].ToString();
                            if (!CheckIdeTypeCorrect(ideType))
                            {
                                // Shows a hint that the question type does not match, then stops
                                // before touching the view controller.
                                VeryFacade.Instance.ShowHint("题目类型不匹配", false);
                                return;
                            }
                            _codeCommonInfo.courseName = question["name"].ToString();
                            _codeCommonInfo.taskTargetContentJson = questionItem["taskTargetContentJson"].ToString();
                            //判定文件链接
                            _codeCommonInfo.grammarJudgementUrl = questionItem["grammarJudgementUrl"].ToString();
                            _codeCommonInfo.sb3Url = questionItem["playerUrl"].ToString();
                            _codeCommonInfo.projectUrl = questionItem["projectUrl"].ToString();

                            // Reset before the optional key so a previous course's value does not
                            // carry over when the key is absent.
                            _codeCommonInfo.lockEnglishInput = false;
                            if (questionItem.ContainsKey("lockEnglishInput"))
                            {
                                _codeCommonInfo.lockEnglishInput = (bool)questionItem["lockEnglishInput"];
                            }

                            if (questionItem.ContainsKey("projectExtendJson"))
                            {
                                _codeCommonInfo.projectDefaultExtendJson = questionItem["projectExtendJson"].ToString();
                            }

                            if (questionItem.ContainsKey("projectExtendJsonMD5"))
                            {
                                _codeCommonInfo.projectExtendJsonMD5 = questionItem["projectExtendJsonMD5"].ToString();
                            }

                            if (questionItem.ContainsKey("stageScale"))
                            {
                                // Any scale above 100 counts as a large stage: 100 gives false,
                                // 150 gives true. If the key is absent the previous value is kept.
                                _codeCommonInfo.isLargeStage = (int)questionItem["stageScale"] > 100;
                            }
                            if (questionItem.ContainsKey("virtualKey"))
                            {
                                _codeCommonInfo.virtualKey = (bool)questionItem["virtualKey"];
                            }

                            if (questionItem.ContainsKey("runInWindow"))
                            {
                                _codeCommonInfo.runInWindow = (bool)questionItem["runInWindow"];
                            }

                            // Only the exact correctType "MANUAL" marks the course as homework;
                            // RefreshMissionAndQuickInput reads this flag for the homework
                            // controller.
                            _codeCommonInfo.isHomework = questionItem["correctType"].ToString() == "MANUAL";
                            //defaultOpenFile
                            if (questionItem.ContainsKey("defaultOpenFile"))
                            {
                                _codeCommonInfo.defaultOpenFile = questionItem["defaultOpenFile"].ToString();
                            }
                            if (questionItem.ContainsKey("runResultShowUrl"))
                            {
                                _codeCommonInfo.runResultShowUrl = questionItem["runResultShowUrl"].ToString();
                            }


                            if (questionItem.ContainsKey("realTimeMode"))
                            {
                                // realTimeMode true gives 1; false or an absent key gives 0.
                                _codeCommonInfo.hardwareMode = ((bool)questionItem["realTimeMode"]) ? 1 : 0;
                            }
                            else
                            {
                                _codeCommonInfo.hardwareMode = 0;
                            }
                            if (questionItem.ContainsKey("mainBoardType"))
                            {
                                // Converts the JSON board identifier to a board name through
                                // HardwareManager.
                                _codeCommonInfo.controlBoardType = Singleton<HardwareManager>.Instance.GetBoardName(questionItem["mainBoardType"].ToString());
                            }

                            if (questionItem.ContainsKey("codeTemplates"))
                            {
                                // A fresh list replaces earlier templates. Fields missing from a
                                // template entry keep the defaults of CodeCommonTemplate.
                                _codeCommonInfo.codeTemplates = new List<CodeCommonTemplate>();
                                JsonData codeTemplates = questionItem["codeTemplates"];
                                for (int i = 0; i < codeTemplates.Count; i++)
                                {
                                    CodeCommonTemplate cct = new CodeCommonTemplate();
                                    JsonData codeTemplate = codeTemplates[i];
                                    if (codeTemplate.ContainsKey("codeTemplateType"))
                                    {
                                        cct.codeTemplateType = codeTemplate["codeTemplateType"].ToString();
                                    }
                                    if (codeTemplate.ContainsKey("showText"))
                                    {
                                        cct.showText = codeTemplate["showText"].ToString();
                                    }
                                    if (codeTemplate.ContainsKey("content"))
                                    {
                                        cct.content = codeTemplate["content"].ToString();
                                    }
                                    if (codeTemplate.ContainsKey("description"))
                                    {
                                        cct.description = codeTemplate["description"].ToString();
                                    }
                                    _codeCommonInfo.codeTemplates.Add(cct);
                                }
                            }

                            if (questionItem.ContainsKey("ojProblem"))
                            {
                                JsonData ojConfig = questionItem["ojProblem"];
                                // The id comes from questionItem itself, not from the ojProblem
                                // object read above.
                                _codeCommonInfo.ojProblemId = (int)questionItem["ojProblemId"];
                                _codeCommonInfo.title = ojConfig["title"].ToString();
                                string description = ojConfig["description"].ToString();
                                _codeCommonInfo.descriptionSource = description;

                                // The raw text is kept in descriptionSource for the web panel,
                                // while this copy drops closing paragraph tags; opening tags stay.
                                _codeCommonInfo.description = description.Replace("</p>", "");

                                string inputSource = ojConfig["input"].ToString();
                                _codeCommonInfo.inputTextSource = inputSource;
                                string outputSource = ojConfig["output"].ToString();
                                _codeCommonInfo.outputTextSource = outputSource;
                                string userTime = ojConfig["userTime"].ToString();
                                string memory = ojConfig["memory"].ToString();

                                // Example: userTime "1000" and memory "128" give "1000MS/128MB";
                                // the formatted variant below wraps the same text in size tags
                                // with a heading.
                                _codeCommonInfo.userTmeAndMemorySource = userTime + "MS/" + memory + "MB";
                                // Rich-text versions with [size] tags and a bold heading; input
                                // and output also drop closing paragraph tags.
                                _codeCommonInfo.inputText = "[size=28]<b>输入：</b>[/size]\n[size=24]" + inputSource.Replace("</p>", "") + "[/size]";
                                _codeCommonInfo.outputText = "[size=28]<b>输出：</b>[/size]\n[size=24]" + outputSource.Replace("</p>", "") + "[/size]";
                                _codeCommonInfo.userTmeAndMemory = "[size=28]<b>用时/内存：</b>[/size]\n[size=24]" + userTime + "MS/" + memory + "MB[/size]";

                                //显示样例
                                JsonData sample = ojConfig["samples"];
                                _codeCommonInfo.tips = ojConfig["tips"].ToString();
                                // The sample lists are recreated only when there is at least one
                                // sample. With zero samples the loop below does not run and the
                                // earlier lists stay as they were.
                                if (sample.Count > 0)
                                {
                                    _codeCommonInfo.inputSampleText = new List<string>();
                                    _codeCommonInfo.inputSampleTextSource = new List<string>();
                                    _codeCommonInfo.outputSampleText = new List<string>();
                                    _codeCommonInfo.outputSampleTextSource = new List<string>();
                                    _codeCommonInfo.samplesSources = new OJSample[sample.Count];
                                }
                                // Each sample becomes an OJSample holding its raw fields, plus
                                // numbered display strings starting at 1, so the first sample is
                                // headed "样例1".
                                for (int i = 0; i < sample.Count; i++)
                                {
                                    string inputTtx = sample[i]["input"].ToString();
                                    string outputTxt = sample[i]["output"].ToString();
                                    _codeCommonInfo.samplesSources[i] = new OJSample()
                                    {
                                        input = inputTtx,
                                        output = outputTxt,
                                        inurl = sample[i]["inurl"].ToString(),
                                        outurl = sample[i]["outurl"].ToString(),
                                        type = (int)sample[i]["type"],
                                        sampleType = (int)sample[i]["sampleType"]
                                    };
                                    // Only the output source list is filled here;
                                    // inputSampleTextSource stays empty after being recreated.
                                    _codeCommonInfo.outputSampleTextSource.Add(outputTxt);
                                    _codeCommonInfo.inputSampleText.Add("[size=28]<b>输入样例" + (i + 1) + "：</b>[/size]\n[size=24]" + inputTtx + "[/size]");
                                    _codeCommonInfo.outputSampleText.Add("[size=28]<b>输出样例" + (i + 1) + "：</b>[/size]\n[size=24]" + outputTxt + "[/size]\n");//最后一行数据有几行自动修正，加大一个换行
                                }
                            }
                        }
                    }
                }
            }
            // Publishes the info to the controller, then starts both refresh steps. Being async
            // void, RefreshMissionAndQuickInput runs only until its first await before
            // RefreshViewController starts, so the two then interleave.
            _codeCommonViewController.CodeCommonInfo = _codeCommonInfo;
            RefreshMissionAndQuickInput();
            RefreshViewController(filePath);
        }

        /// <summary>
        /// Shows the course name and homework state, then registers the language's mission web page
        /// (PythonWeb or CppWeb) and waits for it. After that it fills the task panel from
        /// taskTargetContentJson, or for OJ courses without that JSON from the parsed OJ fields,
        /// and finally sets up quick input.
        /// </summary>
        protected virtual async void RefreshMissionAndQuickInput()
        {
            _titleBar.GetChild("courseName").asTextField.text = _codeCommonInfo.courseName;
            // Set early from isHomework; the branch without task JSON sets it again from the same
            // flag.
            _titleBar.GetController("homework").selectedIndex = _codeCommonInfo.isHomework ? 1 : 0;//先写死，下面会重新判断
            if (_codeCommonViewController is PythonMortonSoftViewController)
            {
                await _codeCommonMission.RegisterMissionWebContent("PythonWeb");
            }
            else
            {
                await _codeCommonMission.RegisterMissionWebContent("CppWeb");
            }
            if (!string.IsNullOrEmpty(_codeCommonInfo.taskTargetContentJson))
            {
                _codeCommonMission.RefreshWebTaskTarget(_codeCommonInfo.taskTargetContentJson);
            }
            else
            {
                //无json内容,直接展示数据
                if (_codeCommonInfo.ideType == PythonSoftIdeType.OJ)
                {
                    // Built only when no task JSON exists and the IDE type is OJ; other types
                    // without JSON get no task content.
                    OjDescriptData ojData = new OjDescriptData()
                    {
                        description = _codeCommonInfo.description,
                        input = _codeCommonInfo.inputTextSource,
                        output = _codeCommonInfo.outputTextSource,
                        samples = _codeCommonInfo.samplesSources,
                        timeAndMemory = _codeCommonInfo.userTmeAndMemorySource,
                        tips = _codeCommonInfo.tips
                    };
                    _codeCommonMission.RefreshWebTaskTarget(ojData);
                }

                if (_codeCommonInfo.isHomework)
                {
                    _titleBar.GetController("homework").selectedIndex = 1;
                }
                else
                {
                    _titleBar.GetController("homework").selectedIndex = 0;
                }
            }
            _codeCommonViewController.GetQuickInput().InitOnRegister(
                _codeCommonInfo.codeTemplates,
                PlayerPrefs.GetInt("PythonTheme") == 1,
                _codeCommonInfo.lockEnglishInput,
                _codeCommonInfo.UseQuickInputDefault);
        }

        /// <summary>
        /// Writes the bytes into fileDirPath under the file name from the URL's path. For example,
        /// a URL ending in /judge/check.js and the directory C:\c give C:\c\check.js. On any
        /// exception the error is logged and the directory path itself is returned.
        /// </summary>
        protected virtual string SaveUrlFile(string url, string fileDirPath, byte[] fileBytes)
        {
            string judgeFilePath = fileDirPath;
            try
            {
                //保存在原目录下
                System.Uri uri = new System.Uri(url);
                string fname = System.IO.Path.GetFileName(uri.LocalPath);
                judgeFilePath = System.IO.Path.Combine(fileDirPath, fname);
                System.IO.File.WriteAllBytes(judgeFilePath, fileBytes);
            }
            catch (System.Exception e)
            {
                IL2Log.LogOnlineTag(e.Message, nameof(CodeCommonTeacherTitleBar));
            }
            return judgeFilePath;
        }

        /// <summary>
        /// Runs sequentially: it loads the sb3 player if a URL is set, then downloads the judge
        /// package, saves a copy next to the course JSON and feeds the data to the controller, and
        /// finally resets the project from projectUrl.
        /// </summary>
        protected virtual async void RefreshViewController(string jsonFilePath)
        {
            string jsonFileDir = Path.GetDirectoryName(jsonFilePath);
            //sb3包
            if (!string.IsNullOrEmpty(_codeCommonInfo.sb3Url))
            {
                // The URL is normalized by WebAPI.AddHttpPrefix and stored back before the player
                // loads it.
                _codeCommonInfo.sb3Url = WebAPI.AddHttpPrefix(_codeCommonInfo.sb3Url);
                await _codeCommonViewController.LoadSB3Player(_codeCommonInfo.sb3Url);
            }
            //判定包
            if (!string.IsNullOrEmpty(_codeCommonInfo.grammarJudgementUrl))
            {
                if (!string.IsNullOrEmpty(_codeCommonInfo.grammarJudgementUrl) && !_codeCommonInfo.grammarJudgementUrl.StartsWith("https:"))
                {
                    _codeCommonInfo.grammarJudgementUrl = "https:" + _codeCommonInfo.grammarJudgementUrl;
                }
                // Waits until the download succeeds or the user quits from the retry dialog.
                byte[] judgeData = await GetDataFromServer(_codeCommonInfo.grammarJudgementUrl);
                //保存在原目录下
                string judgeFilePath = SaveUrlFile(_codeCommonInfo.grammarJudgementUrl, jsonFileDir, judgeData);
                await _codeCommonViewController.InitProjectData(judgeData, _codeCommonInfo.grammarJudgementUrl);
            }
            _codeCommonViewController.ResetProjectByUrl(_codeCommonInfo.projectUrl, false, false, false);
        }

        /// <summary>
        /// Accepts only five pairings of the JSON ideType with the IDE's own ideType and language.
        /// With ps_key "ps" (Python) the accepted pairs are PtoS, OJ and SKULPT. With "cs" they are
        /// JS with PtoS and OJServerRunning with OJ. For example, "OJ" on a C++ IDE returns false.
        /// </summary>
        protected bool CheckIdeTypeCorrect(string ideType)
        {
            if (ideType == "PtoS" && _codeCommonInfo.ideType == PythonSoftIdeType.PtoS && ps_key == "ps")
            {
                return true;
            }
            else if (ideType == "OJ" && _codeCommonInfo.ideType == PythonSoftIdeType.OJ && ps_key == "ps")
            {
                return true;
            }
            else if (ideType == "SKULPT" && _codeCommonInfo.ideType == PythonSoftIdeType.Skulpt && ps_key == "ps")
            {
                return true;
            }
            else if (ideType == "JS" && _codeCommonInfo.ideType == PythonSoftIdeType.PtoS && ps_key == "cs")
            {
                return true;
            }
            else if (ideType == "OJServerRunning" && _codeCommonInfo.ideType == PythonSoftIdeType.OJ && ps_key == "cs")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works like clickOpenItem but with a save dialog, filtered to the clicked item's value.
        /// SaveFile is started without being awaited.
        /// </summary>
        protected void clickSaveItem(EventContext context)
        {
            GObject item = (GObject)context.data;
            int index = mSaveList.GetChildIndex(item);
            // Logs the clicked index at error level so it shows in error-filtered logs.
            Debug.LogError("点击了保存---" + index);
            string name = saveDrop.items[index];
            string valueS = saveDrop.values[index].ToString();
            List<string> exceptions = new List<string>() { valueS };
            string typeExceptions = "";
            if (valueS != null) typeExceptions = Platforms.PlatformUtils.BuildExtensionStr(exceptions);
            string[] strArray = bridge.SaveFileBrowser(name, "", typeExceptions, false);
            string path = string.Empty;
            if (strArray.Length != 0)
            {
                path = strArray[0];
                SaveFile(path);
            }
        }

        /// <summary>
        /// Only .py and .cpp targets are written: the editor text is fetched, encoded as UTF-8 and
        /// overwrites the file. The .sb3, .js and .zip targets and any other extensions write
        /// nothing.
        /// </summary>
        protected async FSTask SaveFile(string filePath)
        {
            if (filePath.EndsWith(".sb3"))
            {
            }
            else if (filePath.EndsWith(".py") || filePath.EndsWith(".cpp"))
            {
                string editorCode = await _codeCommonViewController.GetEditorString();
                byte[] byteArr = System.Text.Encoding.UTF8.GetBytes(editorCode);
                File.WriteAllBytes(filePath, byteArr);
            }
            else if (filePath.EndsWith(".js"))
            {
            }
            else if (filePath.EndsWith(".zip"))
            {
            }
        }

        /// <summary>
        /// args[0] must be the CodeCommonInfo that every later load and refresh uses. In
        /// non-teacher mode nothing else happens. In teacher mode the open menu matching ideType
        /// fills the combobox, the mission web panel is cleared, and the debug-mode hotkey check is
        /// subscribed to the per-frame update.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            _codeCommonInfo = (CodeCommonInfo)args[0];
            if (_codeCommonInfo.isTeacherMode == false)
            {

            }
            else
            {
                TeacherCourseIno currentCourse = null;
                if (_codeCommonInfo.ideType == PythonSoftIdeType.PtoS)
                {
                    // These lookups use the keys InitCourseInfo set, so they follow the
                    // controller's language.
                    currentCourse = courseTypes[ps_key];
                }
                else if (_codeCommonInfo.ideType == PythonSoftIdeType.OJ)
                {
                    currentCourse = courseTypes[po_key];
                }
                else if (_codeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
                {
                    currentCourse = courseTypes[pn_key];
                }
                else if (_codeCommonInfo.ideType == PythonSoftIdeType.CC)
                {
                    currentCourse = courseTypes[cc_key];
                }
                // Items and values are copied as parallel arrays so that clickOpenItem can read
                // both by the row index.
                openDrop.items = currentCourse.comboxItems.ToArray();
                openDrop.values = currentCourse.comboxValues.ToArray();

                //先初始化成空的结构
                _codeCommonMission?.CallJsCode(_codeCommonMission.missionContentWebBrowser, "SetOjData", "");
                _codeCommonMission?.CallJsCode(_codeCommonMission.missionContentWebBrowser, "SetContentData", "");

                // Must stay paired with the removal in OnRemove; each teacher-mode OnRegister adds
                // one more subscription.
                AppModule.onUpdate += _checkChangeDebugMode;
            }
        }

        public override void OnRemove()
        {
            AppModule.onUpdate -= _checkChangeDebugMode;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Reads the name only; no notification changes any state.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            string notificationName = notification.Name;
        }

        protected async void ResetProjectByUrl(string projectUrl)
        {
        }

        /// <summary>
        /// Returns null at once for an empty URL. Otherwise it retries the download in a loop: a
        /// null result shows a retry-or-quit box, where choice 0 sends IDE_QUIT_FROM_ERR and
        /// returns null and any other choice tries again. Any exception is logged and gives null.
        /// </summary>
        protected async FSTask<byte[]> GetDataFromServer(string ur)
        {
            if (string.IsNullOrEmpty(ur))
            {
                Debug.Log(" GetDataFromServer url is null");
                return null;
            }
            try
            {
                while (true)
                {
                    byte[] data = await PythonSoftUtil.DownloadProject(ur);
                    if (data == null)
                    {
                        Debug.Log(" GetDataFromServer IDE退出 " + ur);
                        int choice = await UIModule.MsgBox("网络异常...", "请检查网络正常后重试", MsgBoxType.TryOrQuit, "ideLoadErr");
                        if (choice == 0)
                        {
                            VeryFacade.Instance.SendNotification("IDE_QUIT_FROM_ERR");
                            Debug.Log(" 下载工程包失败 IDE退出");
                            return null;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        return data;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogErrorFormat("GetDataFromServer Exception{0}", e.Message);
                return null;
            }

        }
    }
}
