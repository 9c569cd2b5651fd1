/*
 * Runs the teacher-mode title bar of the C++ IDE: it shows the bar only when the registered info
 * is in teacher mode, and loads files the teacher picks, choosing the action by extension or
 * command. A .json project is parsed, its first question becomes the course's current question and
 * a template-built info object, and the IDE popup is shown again with it. Once the view controller
 * reports its web content loaded, the mission web and quick input are refreshed, then the
 * terminal, stage player and judgement data. The _codeCommonInfo field is the shared state:
 * OnRegister and InitCodeCommonInfo replace it, and the other methods read it.
 */
using FairyGUI;
using System;
using System.IO;
using System.Text;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using LitJson;
using Scripts.Hotfix.Proxies;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using Dravilix.Morton3D.Player.CppNew;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Later methods use cppNewCodeViewController without checking it, so the mediator's view
    /// controller must be a CppNewCodeViewController for them to work.
    /// </summary>
    public class CppNewCodeIDESoftTeacherTitleBar : CodeCommonTeacherTitleBar
    {
        private CppNewCodeViewController cppNewCodeViewController;
        CourseProxy mCourseProxy;
        private GComponent _view;

        private GTextField questionIdTxt;
        /// <summary>
        /// Optional controller on the root view; every use checks it for null because the view may
        /// not define one.
        /// </summary>
        private FairyGUI.Controller isMobileController;
        public CppNewCodeIDESoftTeacherTitleBar(GComponent view, VeryMediator mediator, CodeCommonMission mission) : base(view, mediator, mission)
        {
            // The mediator must implement ICodeIdeMediator; if the cast fails, construction stops
            // with an exception.
            _codeCommonMediator = mediator as ICodeIdeMediator;
            if (_codeCommonMediator == null)
                throw new System.NullReferenceException("mediator转化为ICodeIdeMediator失败,传递的参数mediator需要实现IICodeIdeMediator这个接口");
            _codeCommonViewController = _codeCommonMediator.ViewController;
            cppNewCodeViewController = _codeCommonViewController as CppNewCodeViewController;
            // Looked up by name with an "as" cast, so it is null when no CourseProxy is registered
            // under that name.
            mCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            _view = view;
        }
        public override void OnCreate()
        {
            base.OnCreate();
            // Page 1 is selected on mobile platforms and page 0 elsewhere; OnRemove sets it back
            // to 0.
            isMobileController = _view.GetController("isMobile");
            if(isMobileController != null)
            {
                isMobileController.selectedIndex = UnityEngine.Application.isMobilePlatform ? 1 : 0;
            }
            
            // Unlike the root view's controller, this title bar controller is used without a null
            // check, so the title bar must define "isMobile".
            FairyGUI.Controller mobileClassroomController = _titleBar.GetController("isMobile");
            mobileClassroomController.selectedIndex = UnityEngine.Application.isMobilePlatform ? 1 : 0;
            questionIdTxt = _titleBar.GetChild("questonID").asTextField;
        }

        protected override void clickOpenMorton()
        {
            base.clickOpenMorton();
        }

        /// <summary>
        /// args[0] must be a CodeCommonInfo, or the cast throws. Outside teacher mode the bar is
        /// hidden and base registration is skipped.
        /// </summary>
        public override void OnRegister(object[] args)
        {
            _codeCommonInfo = (CodeCommonInfo)args[0];
            if (!_codeCommonInfo.isTeacherMode)
            {
                _titleBar.visible = false;
                return;
            }

            _titleBar.visible = true;
            if (isMobileController != null)
            {
                isMobileController.selectedIndex = UnityEngine.Application.isMobilePlatform ? 1 : 0;
            }

            // Leaves the online class and then enters it again on each teacher-mode registration,
            // before base registration runs.
            IMHelper.Instance.OnlineClassInstance.ExitClass();
            IMHelper.Instance.OnlineClassInstance.EnterClass();

            base.OnRegister(args);
            // The theme flag is true only when the stored "CppNewTheme" value is 1; a missing key
            // reads as 0, which gives false.
            _codeCommonViewController.GetQuickInput().InitOnRegister(_codeCommonInfo.codeTemplates, PlayerPrefs.GetInt("CppNewTheme", 0) == 1, _codeCommonInfo.lockEnglishInput, _codeCommonInfo.UseQuickInputDefault);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            if(isMobileController != null)
            {
                isMobileController.selectedIndex = 0;
            }
        }

        /// <summary>
        /// Debug-mode switching is passed to the base class only in teacher mode; otherwise the
        /// call does nothing.
        /// </summary>
        protected override void _checkChangeDebugMode()
        {
            if (_codeCommonInfo.isTeacherMode)
            {
                base._checkChangeDebugMode();
            }
        }

        /// <summary>
        /// Because this is async void, callers such as LoadFile cannot await it and return before
        /// the project finishes loading. Remote paths are downloaded and decoded as UTF-8; local
        /// paths are read from disk.
        /// </summary>
        protected override async void InitCodeCommonInfo(string filePath, bool isRemote = false)
        {
            string jsonString = string.Empty;
            if (isRemote)
            {
                var bytes = await PythonSoftUtil.DownloadProject(filePath);
                jsonString = Encoding.UTF8.GetString(bytes);
            }
            else
            {
                jsonString = File.ReadAllText(filePath);
            }

            JsonData jsonData = JsonMapper.ToObject(jsonString);

            // Expects {"data":{"questions":[...]}}; if a key is missing or "questions" is not an
            // array, nothing happens.
            if (jsonData.ContainsKey("data"))
            {
                var data = jsonData["data"];
                if (data.ContainsKey("questions"))
                {
                    var questions = data["questions"];
                    if (questions.IsArray)
                    {
                        // Only the first question is used, both for the course proxy and for the
                        // template.
                        var question = questions[0];

                        JsonConfig json = new JsonConfig(data);
                        IConfig[] qlist = json.ReadArray("questions");
                        Question newQuestion = new Question(qlist[0]);
                        mCourseProxy.SetCurQuestion(newQuestion);

                        var template = CPPNewQuestionTemplate.CreateTemplate(new JsonConfig(question));
                        _codeCommonInfo = template.CodeCommonInfo;
                        _codeCommonInfo.isTeacherMode = true;
                        // If the IDE popup view is already registered, its mediators are removed
                        // before the window is shown again.
                        var view = VeryFacade.Instance.RetrieveView("PopupCppNewCodeIDE.CppNewIDE");
                        if (view != null)
                        {
                            var popup = view.Object as UIPopup;
                            var popWindow = popup.Component as PopupWindow;
                            view.RemoveMediators();
                        }

                        // The loading popup is shown only if it is not already visible, followed
                        // by a 100 ms delay.
                        if (!PopupLoadingMediator.IsVisible)
                        {
                            VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
                            await VeryFS.Utilities.Async.FSTask.Delay(100);
                        }
                        // The flag is cleared before showing the window, so the wait below waits
                        // for this load and does not pass at once on a true value left from an
                        // earlier one.
                        cppNewCodeViewController.isFullWebLoaded = false;
                        VeryFacade.Instance.ShowWindowAsync("PopupCppNewCodeIDE.CppNewIDE", new object[] { _codeCommonInfo }, false);

                        // After the window is shown, the template's info is set again, pushed to
                        // the view controller and forced into teacher mode.
                        _codeCommonInfo = template.CodeCommonInfo;
                        _codeCommonViewController.CodeCommonInfo = _codeCommonInfo;
                        _codeCommonInfo.isTeacherMode = true;
                        // Waits until the view controller sets isFullWebLoaded; the mission web
                        // and view controller refresh depend on its content, so they run after
                        // this.
                        await VeryFS.Utilities.Async.FSTask.When(() => cppNewCodeViewController.isFullWebLoaded);
                        RefreshMissionAndQuickInput();
                        RefreshViewController(filePath);
                    }
                }
            }
        }

        protected override async void RefreshMissionAndQuickInput()
        {
            var courseNameTxt = _titleBar.GetChild("courseName").asTextField;
            courseNameTxt.text = _codeCommonInfo.courseName;
            // The homework controller selects page 1 for homework and page 0 otherwise.
            _titleBar.GetController("homework").selectedIndex = _codeCommonInfo.isHomework ? 1 : 0;

            _codeCommonMission._codeComminInfo = _codeCommonInfo;
            // The "as" casts give null for other types: OnRegister runs only on a
            // CppNewCodeCommonMission, and imitation content only for CPPNewCommonInfo.
            CPPNewCommonInfo cppNewCommonInfo = _codeCommonInfo as CPPNewCommonInfo;
            (_codeCommonMission as CppNewCodeCommonMission)?.OnRegister(new object[] { cppNewCommonInfo });
            if (cppNewCommonInfo != null && cppNewCommonInfo.IsCodeImitation)
            {
                // Imitation content is registered without being awaited, before the mission
                // content that is awaited below.
                _codeCommonMission.RegisterImitationWebContent(CppNewConstDefine.WebCodeType);
            }
            await _codeCommonMission.RegisterMissionWebContent(CppNewConstDefine.WebCodeType);
            await _codeCommonMission.ShowMissionWeb();

            // Quick input is set up again here because the info, and with it the code templates,
            // changed.
            _codeCommonViewController.GetQuickInput().InitOnRegister(_codeCommonInfo.codeTemplates, PlayerPrefs.GetInt("CppNewTheme", 0) == 1, _codeCommonInfo.lockEnglishInput, _codeCommonInfo.UseQuickInputDefault);
        }

        protected override async void RefreshViewController(string jsonFilePath)
        {
            // The downloaded judgement file is saved in this directory, next to the project JSON.
            string jsonFileDir = Path.GetDirectoryName(jsonFilePath);
            // The terminal is removed and registered again so that it takes the current info.
            _codeCommonViewController.GetQuickInput().CodeTerminal.OnRemove();
            _codeCommonViewController.GetQuickInput().CodeTerminal.OnRegister(new object[] { _codeCommonInfo });
            // The stage player loads only for a non-empty sb3 URL that is not the debug
            // placeholder URL; otherwise the scratch panel is hidden.
            if (!string.IsNullOrEmpty(_codeCommonInfo.sb3Url) && _codeCommonInfo.sb3Url != CppCloudCompilationDef.ccDebugFakeSb3Url)
            {
                _codeCommonInfo.sb3Url = WebAPI.AddHttpPrefix(_codeCommonInfo.sb3Url);
                await _codeCommonViewController.LoadSB3Player(_codeCommonInfo.sb3Url, true);
                cppNewCodeViewController.taskScratch.visible = true;
            }
            else
            {
                cppNewCodeViewController.taskScratch.visible = false;
            }

            var mission = _codeCommonMission as CppNewCodeCommonMission;
            mission?.SetWebContentScrollHeight();

            //设置题目判定
            if (!string.IsNullOrEmpty(_codeCommonInfo.grammarJudgementUrl))
            {
                if (!string.IsNullOrEmpty(_codeCommonInfo.grammarJudgementUrl) && !_codeCommonInfo.grammarJudgementUrl.StartsWith("https:"))
                {
                    _codeCommonInfo.grammarJudgementUrl = "https:" + _codeCommonInfo.grammarJudgementUrl;
                }

                // The judgement bytes are saved locally and then handed to the view controller as
                // project data under the URL.
                var judgeData = await GetDataFromServer(_codeCommonInfo.grammarJudgementUrl);
                var judgeFilePath = SaveUrlFile(_codeCommonInfo.grammarJudgementUrl, jsonFileDir, judgeData);
                await _codeCommonViewController.InitProjectData(judgeData, _codeCommonInfo.grammarJudgementUrl);
            }

            if (!string.IsNullOrEmpty(_codeCommonInfo.projectUrl))
            {
                _codeCommonViewController.ResetProjectByUrl(_codeCommonInfo.projectUrl, false, false, true);
            }
        }

        protected virtual string SaveUrlFile(string url, string fileDirPath, byte[] fileBytes)
        {
            string filePath = fileDirPath;
            try
            {
                Uri uri = new Uri(url);
                string fileName = Path.GetFileName(uri.LocalPath);
                filePath = Path.Combine(fileDirPath, fileName);
                File.WriteAllBytes(filePath, fileBytes);
            }
            catch (Exception e)
            {
                IL2Log.LogOnlineTag(e.Message, "CodeCommonTeacherTitleBar");
            }

            return filePath;
        }

        /// <summary>
        /// The branches are checked in order. Because the answer-URL branch comes before the .cpp
        /// branch, a .cpp path given with CMD_SET_ANSWERURL is stored as answerUrl and not loaded
        /// as code. Paths that match no branch are ignored.
        /// </summary>
        public override void LoadFile(string filePath, string cmd = "")
        {
            if (filePath.EndsWith(".sb3") || cmd == CMD_OPEN_CREATIVE3D)
            {
                // The creative-3D command selects the creative stage, even for a path that does
                // not end in .sb3.
                _codeCommonInfo.stageType = cmd == CMD_OPEN_CREATIVE3D ? StageType.CreativeStage : StageType.Normal;
                _codeCommonInfo.sb3Url = filePath;
                _codeCommonViewController.GetQuickInput().CodeTerminal.OnRemove();
                _codeCommonViewController.GetQuickInput().CodeTerminal.OnRegister(new object[] { _codeCommonInfo });
                _codeCommonViewController.LoadSB3Player(filePath, true);
                cppNewCodeViewController.taskScratch.visible = true;
                // stageOpen is set on the view controller's info, which must be a
                // CPPNewCommonInfo.
                var cppnewCommonInfo = cppNewCodeViewController.CodeCommonInfo as CPPNewCommonInfo;
                cppnewCommonInfo.stageOpen = true;
            }
            else if (cmd == CMD_SET_ANSWERURL)
            {
                _codeCommonInfo.answerUrl = filePath;
            }
            else if (filePath.EndsWith(".py")
              || filePath.EndsWith(".cpp"))
            {
                byte[] datas = File.ReadAllBytes(filePath);
                _codeCommonViewController.InitDefaultCode(datas);
            }
            else if (filePath.EndsWith(".js")
                  || filePath.EndsWith(".txt"))
            {
                // Clears the grammar judgement URL and its cached content before loading the local
                // file as project data.
                var cppnewCommonInfo = cppNewCodeViewController.CodeCommonInfo as CPPNewCommonInfo;
                cppnewCommonInfo.stageOpen = true;
                cppnewCommonInfo.grammarJudgementUrl = "";
                cppnewCommonInfo.grammarJsonContent = null;
                byte[] datas = File.ReadAllBytes(filePath);
                _codeCommonViewController.InitProjectData(datas, filePath);
            }
            else if (filePath.EndsWith(".zip"))
            {
                // Zip archives go to InitDefaultCode, like .py and .cpp sources.
                byte[] datas = File.ReadAllBytes(filePath);
                _codeCommonViewController.InitDefaultCode(datas);
            }
            else if (filePath.EndsWith(".json"))
            {
                // Starts the full JSON reload described in InitCodeCommonInfo, which is not
                // awaited.
                InitCodeCommonInfo(filePath);
            }
        }

        /// <summary>
        /// Builds four course types keyed "cs", "cn", "co" and "cc". Each has parallel lists in
        /// which the label at index i matches the file extension at index i.
        /// </summary>
        protected override void InitCourseInfo()
        {
            TeacherCourseIno cs = new TeacherCourseIno();
            cs.comboxItems.Add("打开sb3文件");
            cs.comboxValues.Add("sb3");
            // The creative-3D command label is paired with the "zip" extension.
            cs.comboxItems.Add(CMD_OPEN_CREATIVE3D);
            cs.comboxValues.Add("zip");
            var openCppFile = "打开cpp文件";
            var suffixCpp = "cpp";
            ps_key = "cs";
            cs.comboxItems.Add(openCppFile);
            cs.comboxValues.Add(suffixCpp);
            cs.comboxItems.Add("打开判定文件");
            cs.comboxValues.Add("js");
            courseTypes.Add(ps_key, cs);

            TeacherCourseIno cn = new TeacherCourseIno();
            cn.comboxItems.Add("打开判定文件");
            cn.comboxValues.Add("js");
            cn.comboxItems.Add("打开zip文件");
            cn.comboxValues.Add("zip");
            pn_key = "cn";
            courseTypes.Add(pn_key, cn);

            TeacherCourseIno co = new TeacherCourseIno();
            var openCppFile2 = "打开cpp文件";
            var suffixCpp2 = "cpp";
            po_key = "co";
            co.comboxItems.Add(openCppFile2);
            co.comboxValues.Add(suffixCpp2);
            co.comboxItems.Add("打开判定文件");
            co.comboxValues.Add("js");
            co.comboxItems.Add("打开sb3文件");
            co.comboxValues.Add("sb3");
            co.comboxItems.Add(CMD_OPEN_CREATIVE3D);
            co.comboxValues.Add("zip");
            // The answer-URL command is paired with the "cpp" extension; LoadFile tells it apart
            // by the command.
            co.comboxItems.Add(CMD_SET_ANSWERURL);
            co.comboxValues.Add("cpp");
            courseTypes.Add(po_key, co);

            TeacherCourseIno cc = new TeacherCourseIno();
            var openCppFile3 = "打开cpp文件";
            var suffixCpp3 = "cpp";
            cc_key = "cc";
            cc.comboxItems.Add(openCppFile3);
            cc.comboxValues.Add(suffixCpp3);
            cc.comboxItems.Add("打开判定文件");
            cc.comboxValues.Add("js");
            cc.comboxItems.Add("打开sb3文件");
            cc.comboxValues.Add("sb3");
            cc.comboxItems.Add(CMD_OPEN_CREATIVE3D);
            cc.comboxValues.Add("zip");
            courseTypes.Add(cc_key, cc);
        }
    }
}
