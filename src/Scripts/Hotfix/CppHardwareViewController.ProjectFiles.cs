/*
 * Supports a PC lesson in which the learner edits C++/Python project files in an embedded browser
 * IDE. It keeps the lesson's project files in a per-lesson cache directory and rebuilds the file
 * tabs from that directory's python_test folder. The editor, the tab list and the pair
 * _openingFile/_openingFileContent are kept in step: the content read at open time is the baseline
 * for later "has it changed" checks before a write-back. The rest checks code against regex rules
 * before a run, relays values to a running Python process and builds the mission panel from a text
 * config. It also zips the cache directory for upload or export and handles submit, finish and
 * leave.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Timers;
using Debug = UnityEngine.Debug;
using System.Threading.Tasks;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using VeryFS.Creation.Runtime;
using VeryFS.Creation.Common;
using VeryFS.Framework.Runtime;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using Newtonsoft.Json;

using FairyGUI;
using Scripts.Application;
using static Scripts.Hotfix.Model;
using Scripts.Hotfix.Proxies;

using PureMVC.Interfaces;

using ZenFulcrum.EmbeddedBrowser;
using ScratchIDE.Proxy;

using LitJson;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    /// <summary>
    /// PC端影视级C++硬件课
    /// </summary>
    public partial class CppHardwareViewController : ScratchMortonViewController
    {        
        /// <summary>
        /// Applies every pattern in SystemError.errorList in list order, so each replacement works
        /// on the output of the one before. For example, if the first rule turns a raw compiler
        /// message into a hint, a later rule sees and can rewrite that hint. If no pattern matches,
        /// the message comes back unchanged.
        /// </summary>
        private string CheckSystemError(string errorMsg)
        {
            foreach (var item in SystemError.errorList)
            {
                errorMsg = Regex.Replace(errorMsg, item.pattern, item.tip);
            }

            return errorMsg;
        }

        /// <summary>
        /// Returns the tip of the first failed rule, or null when the code passes. All "Y" rules
        /// are checked before any "N" rule. A Y rule fails when its regex matches the code, and an
        /// N rule fails when its regex does not match. A missing _regConfig or missing rule list
        /// counts as passing.
        /// </summary>
        private string CheckRegBeforePlay(string codes)
        {
            // Regex.Match throws on a null input, so null code is checked as an empty string.
            if (string.IsNullOrEmpty(codes))
                codes = "";

            try
            {
                // Each regex gets its own 5 second limit. A timeout throws, lands in the catch
                // below and returns null, so the code is treated as passing.
                int timeout = 5;//最大等待时间为5s
                if (_regConfig != null)
                {
                    if (_regConfig.regBeforePlayY != null)
                    {
                        foreach (var item in _regConfig.regBeforePlayY)
                        {
                            Match match = Regex.Match(codes, item.regExp, RegexOptions.None, TimeSpan.FromSeconds(timeout));
                            if (match != null && match.Success)
                            { //匹配到符合的正则表达式，则返回相关提示语。
                                return item.tip;
                            }
                        }
                    }

                    if (_regConfig.regBeforePlayN != null)
                    {
                        foreach (var item in _regConfig.regBeforePlayN)
                        {
                            Match match = Regex.Match(codes, item.regExp, RegexOptions.None, TimeSpan.FromSeconds(timeout));
                            if (match != null && match.Success == false)
                            { //没有 匹配到符合的正则表达式，则返回相关提示语。
                                return item.tip;
                            }
                        }
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("CheckRegBeforePlay exception {0}", e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Passing true routes keyboard and pointer input to the embedded browser and forces IME
        /// composition on so text can be composed inside it. Passing false returns IME to Auto only
        /// when input was enabled and focus is not on a FairyGUI InputTextField; otherwise the IME
        /// mode set by that field is left alone. Does nothing while no IDE browser exists.
        /// </summary>
        public void SetIdeFocused(bool flag)
        {
            if (_ideBrowser == null) return;
            // The cast assumes the IDE browser is the PC embedded browser; the input toggle sits
            // on a component of its native browser object.
            ZenFulcrum.EmbeddedBrowser.Browser nativeBrowser = (_ideBrowser as PCEmbeddedBrowser).NativeBrowser;
            var ipgui = nativeBrowser.gameObject.GetComponent<ZenFulcrum.EmbeddedBrowser.PointerFairyGUI>();
            if (ipgui.enableInput && !flag && !(Stage.inst.touchTarget is InputTextField))
            {
                Input.imeCompositionMode = IMECompositionMode.Auto;
            }
            else if (flag)
            {
                Input.imeCompositionMode = IMECompositionMode.On;
            }

            ipgui.enableInput = flag;
        }

        private void OnApplicationShutDown()
        {
            // Null-conditional calls, because either timer may never have been created.
            _outputTimer?.Dispose();
            _errorTimer?.Dispose();
        }

        /// <summary>
        /// Fills the IDE's static data (subject, unit, chapter, class, project URL, user) and sets
        /// it to C/C++ mode before loading LoadingScene. When the IDE reports it has entered, the
        /// first registered callback broadcasts EVT_IDE_ENTERED, and tracking calls are forwarded
        /// to the course proxy.
        /// </summary>
        private void EnterScratchIDE(string sb3Url)
        {
            AppProxy appProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            CourseProxy courseProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            // Throws if no learning unit is set, because unitId and classId are read from it
            // without a check.
            UnitItemMoton unitItem = appProxy.GetLearningUnit();

            ScratchIDEProxy.InitializeIDEData
            (
                appProxy.GetLearningSubjectId(), -1,
                unitItem.unitId, courseProxy.CurChapterId,
                -1, unitItem.classId,
                sb3Url, false,
                "", null, null, null,   //这几个数据主要是用在普通关卡的竞速列表中，用于判断竞速房间是否存在，是否人数已满，不需要
                appProxy.UserId, -1, null,
                false, null, null
            );

            ScratchIDEProxy.SetIDEMode(ScratchIDEProxy.IDEMode.C_Cpp, false);

            ScratchIDEProxy.RegisterListener(
                () => { VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.SendNotification("EVT_IDE_ENTERED", null, null); },
                null, null, null,
                (actionType, customParam) =>{ courseProxy?.TrackReportEvent(actionType, customParam); },
                () =>{ return -1; },
                null, null, null, null, null, null);

            SceneManager.LoadScene("LoadingScene");
        }

        /// <summary>
        /// Makes the view visible, then restricts the main camera to the area of the "contentbg"
        /// child so the 3D scene renders only inside that panel.
        /// </summary>
        private void HandleEvtIDEEntered()
        {
            UnityEngine.Debug.Log("PopupPythonIDE HandleEvtIDEEntered");

            ((GObject)ViewComponent).visible = true;

            GObject content = _stageView.GetChild("contentbg");
            Vector2 topleft = content.LocalToGlobal(Vector2.zero + new Vector2(-content.width / 2, content.height / 2));
            Vector2 bottomright = content.LocalToGlobal(Vector2.zero + new Vector2(content.width / 2, -content.height / 2));
            // FairyGUI global coordinates put y = 0 at the top, while Camera.rect uses y = 0 at
            // the bottom, so y is flipped against the screen height.
            topleft.y = UnityEngine.Screen.height - topleft.y;
            bottomright.y = UnityEngine.Screen.height - bottomright.y;

            // Builds the viewport from normalized values. Example: on a 1000x800 screen with
            // topleft (100, 200) and bottomright (600, 600) after the flip, the rect is (0.1,
            // 0.25, 0.5, 0.5).
            Camera.main.rect = new UnityEngine.Rect(topleft.x / Screen.width, topleft.y / Screen.height, (bottomright.x - topleft.x) / Screen.width, (bottomright.y - topleft.y) / Screen.height);
        }



        /// <summary>
        /// Only logs the command and reports every command as handled.
        /// </summary>
        private bool HandlePythonCommand(string cmd)
        {
            Debug.LogWarningFormat("python hardware has DRAVILIX_COMMAND {0}", cmd);

            return true;
        }

        /// <summary>
        /// A failed set is only logged; nothing is retried or reported to the learner.
        /// </summary>
        private void SetVariableValue(string variableName, string value)
        {
            if (!ScratchIDEProxy.SetVarialbleValue(variableName, value))
            {
                Debug.LogError("PopupPythonIDE SetVariableValue failed");
            }
        }

        /// <summary>
        /// Answers a variable query from the Python process by writing the value back to its
        /// standard input.
        /// </summary>
        private void GetVariableValue(string variableName)
        {
            string value = ScratchIDEProxy.GetVariableValue(variableName);
            WriteToPython(value);
        }

        /// <summary>
        /// Each value is sent as one newline-terminated line. With no Python process running, the
        /// input is dropped.
        /// </summary>
        private void WriteToPython(string inputStr)
        {
            if (_pythonProcess == null) return;

            if (UnityEngine.Application.platform == RuntimePlatform.WindowsEditor || UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer)    //Windows
            {
                byte[] utf8Bytes = Encoding.UTF8.GetBytes(inputStr + "\n");
                // On Windows the bytes are converted from UTF-8 to GB2312 and written to the raw
                // stream. This keeps the StandardInput writer's own encoding out of the way, so
                // the process receives the text in that code page.
                byte[] bytes = Encoding.Convert(Encoding.UTF8, Encoding.GetEncoding("GB2312"), utf8Bytes);  //将发送流编码转换为当前系统编码

                _pythonProcess.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
                _pythonProcess.StandardInput.BaseStream.Flush();
            }
            else
            {
                _pythonProcess.StandardInput.WriteLine(inputStr);
            }
        }

        /// <summary>
        /// Ends the current run before parsing the notice: the Python process is stopped and the
        /// run button is reset even if the JSON lacks a "result". A pass result opens the hardware
        /// completion popup. A fail result shows the "msg" text in a message box, and only when
        /// "msg" is present. Any other result does nothing further.
        /// </summary>
        private void HandleMagicPythonNotice(string jsonStr)
        {
            UnityEngine.Debug.LogFormat("HandleMagicPythonNotice {0}", jsonStr);

            StopPythonProcess();
            SetRunButtonState(false);
            JsonData json = JsonMapper.ToObject(jsonStr);
            if (json == null) return;

            if (json.ContainsKey("result"))
            {
                string result = (string)json["result"];
                if (result == "过关")
                {
                    Facade.ShowWindowAsync("PopupChallengeComplete.Hardware", null, true);
                }
                else if (result == "没过关")
                {
                    if (json.ContainsKey("msg"))
                    {
                        string resText = (string)json["msg"];
                        VeryFS.Framework.Runtime.UIModule.MsgBox("错误提示", resText, default(MsgBoxType), "default");
                    }
                }
            }
        }

        /// <summary>
        /// Picks the IDE layout from the course start info: Python only, or Python and Scratch. It
        /// sets the controller page and runs the matching init. Nothing happens while
        /// _courseStartInfo is null.
        /// </summary>
        private void OnProjectLoaded()
        {
            if (_courseStartInfo != null)
            {
                _ideModeCtl.SetSelectedPage(_courseStartInfo.pythonIdeMode == PythonIDEMode.PythonOnly ? "python" : "pythonAndScratch");
                if (_courseStartInfo.pythonIdeMode == PythonIDEMode.PythonOnly)
                {
                    InitPythonOnlyView();
                }
                else
                {
                    InitPyAndScratchView();
                }
            }
        }

        /// <summary>
        /// Builds the list of files to copy to the board, each file's bytes held as Base64 with its
        /// length. For a OneS board, the reset script is put first as "init_ones" with its own
        /// flag. After that comes every file in the top level of sourceDir; subfolders are not
        /// read. On any error the exception is logged and the files gathered so far are returned.
        /// </summary>
        private List<IMicroPythonFileInfo> CopyPrefilesToBoard(string sourceDir, bool isOneS)
        {
            List<IMicroPythonFileInfo> localFiles = new List<IMicroPythonFileInfo>();
            if (isOneS)
            { //控制板额外添加初始化文件
                localFiles.Add(new HardwarePythonFileInfo("init_ones", "py", ControlBoardResetBase64String, ControlBoardResetBytes.Length, null, true));
            }

            try
            {
                DirectoryInfo theFolder = new DirectoryInfo(sourceDir);
                FileInfo[] arrayFileInfo = theFolder.GetFiles();
                foreach (FileInfo fileInfo in arrayFileInfo)
                {
                    byte[] bytes = File.ReadAllBytes(fileInfo.FullName);
                    string base64String = Convert.ToBase64String(bytes);

                    localFiles.Add(new HardwarePythonFileInfo(fileInfo.Name, null, base64String, (int)bytes.Length, null, false));
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("CopyPrefilesToBoard Exception {0}", e.ToString());
            }

            return localFiles;
        }

        /// <summary>
        /// Binds one tab to the path at the same index in _fileTabListData. The tab shows only the
        /// file name, while the full path is stored as data on both the tab and its close button,
        /// which is how the click handlers find the file.
        /// </summary>
        private void RenderFileTabItem(int index, GObject item)
        {
            string filePath = _fileTabListData[index];
            (item as GButton).title = Path.GetFileName(filePath);
            item.data = filePath;
            item.onClick.Add(OnClickFileTabItem);

            GObject btnClose = item.asCom.GetChild("btn_close");
            btnClose.data = filePath;
            btnClose.onClick.Add(OnClickFileTabClose);
        }

        /// <summary>
        /// Saves the current work (which also rebuilds the tab list) before opening the
        /// double-clicked file, so the open tab state is what the file tree item is added to.
        /// </summary>
        private async void HandleEvtDoubleClickFileTreeItem(INotification notification)
        {
            string fileInfo = (string)notification.Body;
            if (fileInfo == null) return;
            await SaveEditingFile();//Normal IDE直接保存
            OpenFile(fileInfo);
        }

        /// <summary>
        /// Clicking the tab that is already open does nothing. Otherwise the editor text is written
        /// back to the previously open file, and only when it differs from the content read when
        /// that file was opened.
        /// </summary>
        private async void OnClickFileTabItem(EventContext context)
        {
            var item = context.sender as GObject;
            string filePath = (string)item.data;
            if (filePath != _openingFile)
            {
                string content = await GetEditorString();
                if (content != _openingFileContent)
                {
                    File.WriteAllText(_openingFile, content);
                }
                OpenFile(filePath);
            }
        }

        /// <summary>
        /// Reads the file, marks it as open, selects its tab (-1 when it has no tab) and pushes the
        /// text into the browser editor. The text is kept as the unchanged baseline for later
        /// comparisons. An empty file sets CacheEnable_OnceEntry. Returns the file text.
        /// </summary>
        private async FSTask<string> OpenFile(string filePath)
        {
            var content = await File.ReadAllTextAsync(filePath);
            _openingFile = filePath;
            _fileTabList.selectedIndex = GetFileTabItemIndex(filePath);

            UnityEngine.Debug.Log("open IDE: " + filePath);

            CppCallJsSetPythonString(content);

            _openingFileContent = content;
            if (string.IsNullOrEmpty(content)) CacheEnable_OnceEntry = true;

            // Anything after CacheTag is read as ScratchIDEData JSON. When it carries an iconUrl,
            // the current AI item is one of its pluginIds, and the user has authorized that item,
            // the URL becomes the item's submit URL. The AI window is then announced as Creative
            // for free creation and Task otherwise. A parse failure is only logged, and the file
            // still opens.
            int tagIndex = content.IndexOf(CacheTag);
            if (tagIndex != -1)
            {
                string data = content.Substring(tagIndex + CacheTag.Length);
                if (!string.IsNullOrEmpty(data))
                {
                    try
                    {
                        ScratchIDEData dataDict = JsonMapper.ToObject<ScratchIDEData>(data);
                        AIItemInfo currentAIData = FacadeExtension.RetrieveSingleton<AIModuleProxy>().GetAIItemInfo();
                        if (!string.IsNullOrEmpty(dataDict.iconUrl))
                        {
                            if (currentAIData != null &&
                                dataDict.pluginIds.Contains(currentAIData.pluginId) &&
                                currentAIData.state == AIItemInfoState.UserAuthorized)
                            {
                                currentAIData.submitUrl = dataDict.iconUrl;
                                if (_courseStartInfo.isFreeCreation)
                                    Facade.SendNotification(AppConst.EventControllerInfo, new WindowControllerInfo(WindowType.Creative, currentAIData));
                                else
                                    Facade.SendNotification(AppConst.EventControllerInfo, new WindowControllerInfo(WindowType.Task, currentAIData));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat("parse cachedata error, message = {0}", e.Message);
                    }
                }
            }

            return content;
        }

        /// <summary>
        /// Compares paths by exact string equality, so the same file spelled differently is not
        /// found. Returns -1 when absent.
        /// </summary>
        private int GetFileTabItemIndex(string filePath)
        {
            for (int i = 0; i < _fileTabListData.Count; i++)
            {
                if (filePath == _fileTabListData[i])
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Removes the path and its pooled tab at the same index, so data and UI stay aligned. A
        /// path with no tab is ignored.
        /// </summary>
        private void RemoveFileTabItem(string filePath)
        {
            int index = GetFileTabItemIndex(filePath);
            try
            {
                UnityEngine.Debug.LogFormat("RemoveFileTabItem index {0}, selectedIndex {1}", index, _fileTabList.selectedIndex);
                if (index >= 0 && index < _fileTabListData.Count)
                {
                    _fileTabListData.RemoveAt(index);
                    _fileTabList.RemoveChildToPoolAt(index);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("RemoveFileTabItem exception {0}, {1}", e.ToString(), e.StackTrace);
            }
        }

        /// <summary>
        /// Re-rendering the tab refreshes its title and the path stored on the tab and its close
        /// button. Without it, clicks would still carry the old path.
        /// </summary>
        private void RenameFileTabItem(string oldFilePath, string newFilePath)
        {
            int index = GetFileTabItemIndex(oldFilePath);
            UnityEngine.Debug.LogFormat("RenameFileTabItem oldPath:{0}, newPath:{1}, index:{2}", oldFilePath, newFilePath, index);
            if (index >= 0)
            {
                _fileTabListData[index] = newFilePath;

                GObject child = _fileTabList.GetChildAt(index);
                if (child != null)
                {
                    RenderFileTabItem(index, child);
                }
            }
        }

        /// <summary>
        /// Stops the click from bubbling to the tab, so closing does not also run the tab's own
        /// open handler.
        /// </summary>
        private async void OnClickFileTabClose(EventContext context)
        {
            context.StopPropagation();

            GObject item = context.sender as GObject;
            string filePath = (string)item.data;
            int index = GetFileTabItemIndex(filePath);
            // The selection is read before removal. After RemoveAt, the same index points to the
            // tab that followed the closed one.
            int selectIndex = _fileTabList.selectedIndex;
            RemoveFileTabItem(filePath);
            // Only closing the open tab needs a new selection. Example: tabs [a, b, c] with b
            // open; closing b leaves [a, c], index 1 is valid, so c opens. Closing c at index 2
            // leaves two tabs, so the last one, b, opens. Closing the only tab clears the editor
            // and hides it.
            if (index == selectIndex)
            {
                string content = await GetEditorString();
                if (content != _openingFileContent)
                {
                    // The unsaved editor text belongs to the closed file, so it is written to that
                    // file, and only if it changed since it was opened.
                    File.WriteAllText(filePath, content);
                }
                if (index < _fileTabListData.Count)
                {
                    _fileTabList.selectedIndex = index;
                    OpenFile(_fileTabListData[index]);
                }
                else if (_fileTabListData.Count > 0)
                {
                    _fileTabList.selectedIndex = _fileTabListData.Count - 1;
                    OpenFile(_fileTabListData[_fileTabListData.Count - 1]);
                }
                else
                {
                    _openingFile = "";
                    _openingFileContent = "";
                    SetEditorString("");
                    _ideWebviewCom.visible = false;
                }
            }
        }

        /// <summary>
        /// Same reselection as closing a tab, but the editor text is not saved, because the file is
        /// being deleted, and the editor stays visible when no tab is left.
        /// </summary>
        private async void HandleEvtDeleteFile(INotification notification)
        {
            string filePath = notification.Body as string;
            int index = GetFileTabItemIndex(filePath);
            int selectIndex = _fileTabList.selectedIndex;
            RemoveFileTabItem(filePath);
            if (index == selectIndex)
            {
                if (index < _fileTabListData.Count)
                {
                    _fileTabList.selectedIndex = index;
                    OpenFile(_fileTabListData[index]);
                }
                else if (_fileTabListData.Count > 0)
                {
                    _fileTabList.selectedIndex = _fileTabListData.Count - 1;
                    OpenFile(_fileTabListData[_fileTabListData.Count - 1]);
                }
                else
                {
                    _openingFile = "";
                    _openingFileContent = "";
                    SetEditorString("");
                }
            }
        }

        /// <summary>
        /// Free creation shares one fixed folder. Course work gets a path per class, unit, course,
        /// scene and calculus. Example: class 3, unit 12, course 5, scene 2, calculus 7 gives
        /// CachePath/class_3/unit_12/5_2_7. Only the unit folder is created here; the last segment
        /// is returned as a path only.
        /// </summary>
        private string GetCacheDirectoryPath()
        {
            if (_courseStartInfo.isFreeCreation)
            {
                return CachePath + "/freeCreation";
            }
            else
            {
                CourseProxy courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                MortonLearningProxy learningProxy = courseProxy.LearningProxy;
                int unitId = learningProxy.UnitId;
                int courseId = learningProxy.CourseId;
                int sceneId = learningProxy.CurrentSceneId;
                int calculusId = learningProxy.CurrentCalculusId;
                int classId = learningProxy.ClassId;
                string unitDir = CachePath + $"/class_{classId}/unit_{unitId}";
                if (!Directory.Exists(unitDir))
                    Directory.CreateDirectory(unitDir);
                return unitDir + $"/{courseId}_{sceneId}_{calculusId}";
            }
        }

        /// <summary>
        /// Mirrors src into dest by replacing the src prefix in each path and overwriting existing
        /// files. Example: src/python_test/a.py becomes dest/python_test/a.py. Subfolders are
        /// created first so each copy has its target folder. Unity .meta files are skipped.
        /// </summary>
        private static void CopyDirectory(string src, string dest)
        {
            //先创建目的文件夹
            foreach (string dirPath in Directory.GetDirectories(src, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dirPath.Replace(src, dest));
            }

            //拷贝文件
            foreach (string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                if (file.EndsWith(".meta"))
                {
                    continue;
                }
                File.Copy(file, file.Replace(src, dest), true);
            }
        }

        /// <summary>
        /// Rebuilds the cache project and its tabs, then returns the text of the Python file the
        /// lesson should start on. Steps run in order: refresh the cache from the question package,
        /// write the open editor text into python_test, list python_test's .py files as tabs, and
        /// select the file for the chosen option.
        /// </summary>
        private async FSTask<string> SaveEditingFile()
        {
            // The cache directory is cleared only when the learner starts again from a fresh
            // project, so files from the earlier work cannot survive the copy that follows.
            if (NewProjectHelp.IsResetLastCommit())
                NewProjectHelp.DeleteYAMLDir(GetCacheDirectoryPath());//使用全新项目时清空缓存路径里的创作文件，确保之前的代码都被清空
            string yamlDir = QuestionPackageDir; //全新项目时的文件路径
            // An empty path means there is nothing to unpack, so the package folder is copied in
            // as a new project.
            string extractPath = await GetExtractPath(); //还未解压的yaml

            Debug.Log($"----------- path {extractPath}");
            if (string.IsNullOrEmpty(extractPath))
            {
                //extractPath当做全新项目处理
                NewProjectHelp.CopyDirectory(yamlDir, GetCacheDirectoryPath());
            }
            else
            {
                YAMLProject.Load(extractPath);

                if (NewProjectHelp.IsResetLastCommit())
                {//删除上次缓存的创作数据，使用全新项目创作
                    NewProjectHelp.CopyDirectory(yamlDir, GetCacheDirectoryPath());
                }
                else
                {
                    //用新项目里的文件全部覆盖创作缓存文件夹，这样做目的是为了同步创作文件的内容
                    CopyDirectory(yamlDir, GetCacheDirectoryPath());
                }

                // The template source is not part of the learner's project, so it is removed from
                // the cache after the copy.
                File.Delete(GetCacheDirectoryPath() + "/main.template.c");//删除无用文件
            }

            //确定是哪个选项进行创作,参加比赛页面有所改变
            string pythonFile = "";
            // The option being worked on is the first with state 0. Indexes 0 to 2 use that
            // option's target file. Any other value, including -1 when no option has state 0, uses
            // the fourth option.
            int selectedIndex = _courseStartInfo.questionInfo.options.FindIndex(o => o.state == 0);

            if (_courseStartInfo.isFreeCreation)
            {
                pythonFile = "master";  //自由创作

            }
            else
            { //课关选择的第几个选项，就用相应的python文件
                switch (selectedIndex)
                {
                    case 0:
                        pythonFile = _courseStartInfo.questionInfo.options[0].target;   //option的第一个表示选项的名字
                        break;
                    case 1:
                        pythonFile = _courseStartInfo.questionInfo.options[1].target;
                        break;
                    case 2:
                        pythonFile = _courseStartInfo.questionInfo.options[2].target;
                        break;
                    default:
                        pythonFile = _courseStartInfo.questionInfo.options[3].target;
                        break;
                }
            }

            // The open file is saved only when it still exists and lies inside this lesson's cache
            // folder.
            if (_openingFile != null && File.Exists(_openingFile) && _openingFile.Contains(GetCacheDirectoryPath()))
            {
                string extension = Path.GetExtension(_openingFile);
                // Takes the word-character name before a .yaml or .py ending. Example:
                // ".../python_test/main.py" yields "main" and ".py", so the text goes to
                // python_test/main.py in the current cache folder.
                Match match = Regex.Match(_openingFile, @"(?<name>\w+)\.(yaml|py)$");
                if (match != null && match.Success)
                {
                    string filePath = GetCacheDirectoryPath() + $"/python_test/" + match.Groups["name"].Value + extension;
                    File.WriteAllText(filePath, await GetEditorString());
                }
            }

            // Tabs are rebuilt from scratch, so files added or removed by the copy above show up.
            _fileTabListData.Clear();
            _fileTabList.numItems = 0;
            //查找文件夹内的py文件
            DirectoryInfo thePyFolder = new DirectoryInfo(GetCacheDirectoryPath() + "/python_test");
            foreach (FileInfo fileInfo in thePyFolder.GetFilesByNameOrder(new Regex(@"(?<name>\w+)\.py$")))
            {
                // One pooled tab is added per .py file in name order, and its path is registered
                // without waiting for that call to finish.
                _fileTabList.AddItemFromPool();
#pragma warning disable CS4014
                AddFileTabItem(fileInfo.FullName);
#pragma warning restore CS4014
            }

            string filepath = GetCacheDirectoryPath() + $"/python_test/{pythonFile}.py";
            if (pythonFile == "master")
            { //自由创作或者在课堂出现问题时打开master项目
                // For "master" the last tab is selected, which is the last .py file in name order.
                _fileTabList.selectedIndex = _fileTabListData.Count - 1;
            }
            else
            {
                // A target file with no tab gives -1, which leaves no tab selected.
                _fileTabList.selectedIndex = GetFileTabItemIndex(filepath);
            }
            _ideModeCtl.SetSelectedPage(_isCourseChallenged ? "challenge" : "normal");

            // Returns the chosen file's text, which is read from disk rather than from the editor.
            return string.IsNullOrEmpty(filepath) ? "" : File.ReadAllText(filepath);
        }

        /// <summary>
        /// While a run is going, jumps the terminal to the newest output row and focuses its input
        /// if that row accepts typing.
        /// </summary>
        private void OnClickTerminal()
        {
            if (_isRunning)
            {
                int index = _runOutputInfo.Count - 1;
                _terminalOutputList.ScrollToView(index);
                GObject child = _terminalOutputList.GetChildAt(index);
                if (child != null)
                {
                    GTextInput input = child.asCom.GetChild("input").asTextInput;
                    if (input.editable)
                    {
                        // UIConfig.inputCaretSize is global, so it is set to 5 only around
                        // RequestFocus and then restored, leaving other inputs with their previous
                        // caret size.
                        float oldCaretSize = UIConfig.inputCaretSize;
                        UIConfig.inputCaretSize = 5;
                        input.RequestFocus();
                        UIConfig.inputCaretSize = oldCaretSize;
                    }
                }
            }
        }

        #region 上传作品
        /// <summary>
        /// 获取工程zip的二进制数据
        /// </summary>
        /// <returns></returns>
        public byte[] GetProjectZipData()
        {
            // Zips the whole cache folder into memory, with paths relative to the cache root.
            // Every folder gets an entry ending in "/" so empty folders survive. Returns null on
            // any error.
            try
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(memoryStream, System.IO.Compression.ZipArchiveMode.Create))
                    {
                        string cacheDirPath = GetCacheDirectoryPath();
                        //create directory entries - they have to end in a / and have no content ... So I literally copy the entire folder structure in
                        string[] directoryPaths = Directory.GetDirectories(cacheDirPath, "*", SearchOption.AllDirectories);
                        string[] filePaths = Directory.GetFiles(cacheDirPath, "*", SearchOption.AllDirectories);

                        foreach (string directory in directoryPaths)
                        {
                            string adjustedPath = directory.Replace(cacheDirPath, string.Empty) + "/";
                            archive.CreateEntry(adjustedPath);
                        }

                        foreach (string file in filePaths)
                        {
                            string adjustedPath = file.Replace(cacheDirPath, string.Empty);
                            System.IO.Compression.ZipArchiveEntry entry = archive.CreateEntry(adjustedPath);

                            using (BinaryWriter writer = new BinaryWriter(entry.Open()))
                            {
                                writer.Write(File.ReadAllBytes(file));
                            }
                        }
                    }

                    // ToArray runs after the archive's using block has closed it, because the
                    // zip's central directory is only written on dispose; reading earlier would
                    // give an incomplete zip.
                    return memoryStream.ToArray();
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("PopupPythonIDe GetProjectZipData exception : {0}", e.ToString());
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Writes the same archive as GetProjectZipData, but to a file. FileMode.Create overwrites
        /// an existing file. Errors are only logged, so the caller gets no signal that the export
        /// failed.
        /// </summary>
        private void ExportProject(string zipFile)
        {
            try
            {
                using (FileStream fs = new FileStream(zipFile, FileMode.Create))
                {
                    using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(fs, System.IO.Compression.ZipArchiveMode.Create))
                    {
                        string cacheDirPath = GetCacheDirectoryPath();
                        //create directory entries - they have to end in a / and have no content ... So I literally copy the entire folder structure in
                        string[] directoryPaths = Directory.GetDirectories(cacheDirPath, "*", SearchOption.AllDirectories);
                        string[] filePaths = Directory.GetFiles(cacheDirPath, "*", SearchOption.AllDirectories);

                        foreach (string directory in directoryPaths)
                        {
                            string adjustedPath = directory.Replace(cacheDirPath, string.Empty) + "/";
                            archive.CreateEntry(adjustedPath);
                        }

                        foreach (string file in filePaths)
                        {
                            string adjustedPath = file.Replace(cacheDirPath, string.Empty);
                            System.IO.Compression.ZipArchiveEntry entry = archive.CreateEntry(adjustedPath);

                            using (BinaryWriter writer = new BinaryWriter(entry.Open()))
                            {
                                writer.Write(File.ReadAllBytes(file));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("PopupPythonIDe ExportProject exception : {0}", e.ToString());
            }
        }

        /// <summary>
        /// Clears the tab data and the list, and sets the open file to null, whereas closing the
        /// last tab sets it to "".
        /// </summary>
        private void CloseAllFiles()
        {
            _fileTabListData.Clear();
            _fileTabList.numItems = 0;
            _openingFile = null;
        }

        /// <summary>
        /// Turns mission/config.txt into display elements, one per non-empty line. "[img]" lines
        /// become image paths under the mission folder, "[audio]" lines are dropped, "[video]"
        /// lines become video URLs, lines from "[code ...]" to "[/code]" form one code block, and
        /// any other line is text. Returns null when the file is missing.
        /// </summary>
        private List<MixElement> GetMissionData(bool dark = false)
        {
            string dirPath = GetCacheDirectoryPath() + $"/mission";
            string missionPath = dirPath + $"/config.txt";
            if (!File.Exists(missionPath)) return null;

            string mission = File.ReadAllText(missionPath);
            mission = mission.Trim();
            string darkSeparator = "%#DARK#%";
            // Text after the separator is the dark version. It is used only when dark is requested
            // and the file splits into exactly two parts; otherwise the first part is shown.
            string[] infos = mission.Split(darkSeparator);    //白天黑夜分离信息
            string missionInfo = string.Empty;
            if (infos.Length == 2 & dark)
                missionInfo = infos[1];
            else
                missionInfo = infos[0];

            string[] lines = missionInfo.Split('\n');
            if (lines == null || lines.Length == 0) return null;
            var elements = new List<MixElement>();

            int index = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim('\r');
                if (line.Length == 0) continue;

                if (line.StartsWith("[img]"))
                {
                    elements.Add(new MixElement(EImgTxtElementType.Img, index++, VeryFS.Framework.Runtime.ResourceModule.FileProtocol + dirPath + "/" + line.Replace("[img]", ""), false));
                }
                else if (line.StartsWith("[audio]"))
                {
                    continue;
                }
                else if (line.StartsWith("[video]"))
                {
                    elements.Add(new MixElement(EImgTxtElementType.Video, index++, line.Replace("[video]", ""), false));
                    // In free creation, showing a video is also reported to tracking.
                    if (_isFreeCreation)
                    {
                        HomepageCreationModel model = new HomepageCreationModel()
                        {
                            name = "Python硬件创作",
                            desc = "用代码探索科技的奥秘",
                            type = HomepageCreationModel.Type.PythonHardware
                        };//埋点事件的参数，为了可以直接使用，用了个HomepageCreationModel类型，实际上和主页的无关
                        UniversalEventTrack.TrackCodingMajorCreationVideoShow(model);
                    }
                }
                else if (line.StartsWith("[code"))
                {
                    // Reads attributes from the opening tag. Example: "[code size=20 copy=true]"
                    // gives font size 20 with a copy button. Without them the size is 16 and there
                    // is no copy button.
                    Match match = Regex.Match(line, @"size\s*=\s*\d*");
                    int size = 16;
                    bool showCopy = false;
                    if (match != null && match.Success)
                        size = int.Parse(match.Value.Replace("size", string.Empty).Replace("=", string.Empty).Trim());

                    match = Regex.Match(line, @"copy\s*=\s*true");
                    if (match == null || !match.Success)
                    {
                        match = Regex.Match(line, @"copy\s*=\s*false");
                    }

                    if (match != null && match.Success)
                        showCopy = bool.Parse(match.Value.Replace("copy", string.Empty).Replace("=", string.Empty).Trim());

                    string code = string.Empty;
                    // Consumes the lines up to "[/code]" by advancing the shared loop index, so
                    // the outer loop resumes after the block. A missing "[/code]" takes the rest
                    // of the file as code.
                    while (++i < lines.Length)
                    {
                        if (lines[i].StartsWith("[/code]"))
                        {
                            break;
                        }
                        else
                        {
                            code += lines[i];
                            code += '\n';
                        }
                    }
                    code = code.TrimEnd('\n');
                    var element = new MixElementCode(EImgTxtElementType.Code, index++, code);
                    if (dark)
                        element.fontColor = "#FFFFFF";
                    element.fontSize = size;
                    element.showCopy = showCopy;
                    elements.Add(element);

                }
                else
                {
                    // Plain text is shown at font size 24, and white on the dark theme.
                    var element = new MixElementTxt(EImgTxtElementType.Txt, index++, line, 26, 5);
                    if (dark)
                        element.fontColor = "#FFFFFF";
                    element.fontSize = 24;
                    elements.Add(element);
                }
            }

            return elements;
        }

        /// <summary>
        /// Rebuilds the mission panel from the config. When there is no config, the existing panel
        /// is left as it is. The previous view control is disposed before a new one fills the
        /// content area's height.
        /// </summary>
        private void InitMissionView(bool isDark = false)
        {
            var missionData = GetMissionData(isDark);
            if (missionData == null) return;
            _missionContentCtl?.Dispose();
            var com = _missionView.GetChild("content").asCom;
            UnityEngine.Debug.LogFormat("jdoe--- cpp mission height is {0}", com.height);
            _missionContentCtl = new ImgTxtMixViewControl(com, (int)com.height, (int)com.height, missionData, null, true, false);
            _missionContentCtl.IsImgShowMax = () =>
            {
                return true;
            };

            _missionContentCtl.Init();
            // The theme page is set on the panel and on every element that has a "theme"
            // controller, so all elements match the light or dark mode.
            _missionView.GetController("theme").SetSelectedPage(isDark ? "dark" : "light");

            var elements = _missionContentCtl.Elements;
            foreach (var element in elements)
            {
                Controller controller = element.GetController("theme");
                if (controller != null)
                {
                    controller.SetSelectedPage(isDark ? "dark" : "light");
                }
            }

            // Only free creation subscribes video clicks to tracking; each rebuild subscribes on
            // its own new control.
            if (_isFreeCreation)
            {//Video埋点统计
                _missionContentCtl.TaskVideoClick += () =>
                {
                    HomepageCreationModel model = new HomepageCreationModel()
                    {
                        name = "Python硬件创作",
                        desc = "用代码探索科技的奥秘",
                        type = HomepageCreationModel.Type.PythonHardware
                    };//埋点事件的参数，为了可以直接使用，用了个HomepageCreationModel类型，实际上和主页的无关
                    UniversalEventTrack.TrackCodingMajorCreationVideoClick(model);
                };
            }
        }


        /// <summary>
        /// Shows the upload popup, then uploads the editor text as UTF-8 with the C++ code suffix.
        /// The upload callback builds and commits an answer marked completed, as a snapshot with
        /// save type 4. The download click count is sent as its run count.
        /// </summary>
        protected override async void OnSubmit(bool force)
        {
            EnsureSetSubmitBtnSaving(true);
            var isGold = IsGoldRewardUnit();
            // The same flag chooses both the popup argument and the last ShowWindowAsync argument,
            // so the two always change together on gold reward units.
            Facade.ShowWindowAsync("PopupUpload.Morton", new object[] { !isGold }, !isGold);//课关加载参与比赛页面
            #region 学习

            string projectContent = await GetEditorString();
            byte[] byteArray = Encoding.UTF8.GetBytes(projectContent);
            _courseProxy.SubmitCustomHomeworkOnlyOSS(CppConstDefine.CodeSuffix, byteArray, (url) =>
                {
                    AnswerBuildParam.Builder builder = QueryCachedCommitAnswerParamBuilder(true);
                    builder.SetIsRight(1);//这个C++硬件课是C++版的PythonIDE，不考虑对错，考虑是否完成编程内容即可。
                    builder.SetCommitEventType(EventBuilder.EventType.SnapShot);
                    builder.SetProjectUrl(url);
                    builder.SetSaveType(4);
                    builder.SetRunTimes(_clickDownloadCount);//发送点击下载次数

                    var param = builder.Build();
                    var result = BuildAnswer(param);
                    result.IsCompleted = true;
                    CommitAnswer(result, param);
                    return result;
                },
                null);
            #endregion
        }

        /// <summary>
        /// A passed result on a gold reward unit shows the completion popup for 5 seconds and skips
        /// submitting. Any other case submits without waiting. Both paths then report the finished
        /// question to the course proxy.
        /// </summary>
        protected override async FSTask FinishQuestion(FinishType finishType)
        {
            UnityEngine.Debug.Log("CppHardwareViewController FinishQuestion");
            if (IsGoldRewardUnit() && MortonPassResolver.IsEQFinishTypeWithPassOutCome(finishType))
            {
                var submitView = Facade.ShowOnlyWindowAsync(UIConst.PopupComplete, finishType);
                await Timers.inst.SecondsAsync(5);
                submitView.HideWindow();
            }
            else
            {
                OnSubmit(false);
            }
            //反馈信息，帮助下标准库的查看点击了多少次
            await _courseProxy.FinishQuestion(true, 0, 0, Util.GetEventBuilderEnumByString(FSFinishQuestionAnswer.AUTO_NEXT), EventBuilder.EventType.SnapShot);
        }

        /// <summary>
        /// Hides this view and its message box, then waits 100 ms before hiding the root
        /// "IDELoader" child. After that it shuts the course down when leaving outside homework
        /// editing, and jumps to the next scene only when one is set above zero.
        /// </summary>
        protected override async void OnLeave()
        {
            if (msgbox != null) msgbox.visible = false;

            DestroySpine();
            Facade.SendNotification("EVENT_MORTON_STAGE_VISIABLE", null, null);
            Window.Hide();

            await FSTask.Delay(100);

            string ideLoaderName = "IDELoader";
            GObject ideChild = GRoot.inst.GetChild(ideLoaderName);
            if (ideChild != null)
            {
                ideChild.visible = false;
            }

            if (_leaveCourse && !_isEditHomework)
            { //有退出扩展模块逻辑
                await _courseProxy.Shutdown(false);
            }

            if (_nextSceneId > 0)
            {
                _courseProxy.JumpScene(_nextSceneId, false, true);
            }
        }

        /// <summary>
        /// 检查草稿作品
        /// </summary>
        /// <returns></returns>
        protected override bool HaveDraft()
        {
            // A null template or one without a draft URL means there is no draft.
            return !string.IsNullOrEmpty(_questionTemplate?.DraftUrl);
        }

        /// <summary>
        /// Skipping flags the original project for refresh before Reset, because the scene changes
        /// afterwards and the view cannot refresh itself then. A normal quit removes this mediator
        /// first, so it no longer receives notifications while the exit action runs.
        /// </summary>
        public override async FSTask QuitIDE(ScratchExitAction backAction, bool isSkip = false, bool retry = false)
        {
            if (isSkip)
            {//refreshOriginProj：这个值比较特殊。因为执行到这行代码的时候跳转场景了无法做显示更新，所以只能在跳转之前设置标记
                ScratchIDESettingProxy proxy = Facade.RetrieveProxy(ScratchIDESettingProxy.NAME) as ScratchIDESettingProxy;
                proxy.scratchOriginProjUpdateType = ScratchUpdateType.RefreshOriginProj;
                await Reset();
                return;
            }
            Facade.RemoveMediator(NAME);//先反注册
            await QuitWithAction(backAction);
        }

        /// <summary>
        /// No title setup runs for this view.
        /// </summary>
        protected override void InitTitle()
        {

        }

        protected override void ShowParentGuide()
        {
        }

        /// <summary>
        /// Sets the title bar and the right-side panel to their PC and normal layouts.
        /// </summary>
        protected override void InitUIStyle()
        {
            _uiStyleController = _titleBar.GetController("uiStyle");
            _rightPosCtrl?.SetSelectedPage("normal");
            _uiStyleController.SetSelectedPage("pc");
        }

        /// <summary>
        /// After the base setup, the tips list is always shown, and its click counter reports the
        /// download click count.
        /// </summary>
        protected override void InitClassView()
        {
            base.InitClassView();
            PromptTipsView tipsView = _classViewController.PromptTipsView;
            tipsView.TipsList.visible = true;
            PromptData promptData = _appProxy.PromptDatas;
            if (promptData != null)
            {
                promptData.ClickStartTimesFunc = delegate
                {
                    return _clickDownloadCount;
                };
            }
        }

        /// <summary>
        /// Chooses where to go back to on exit. It defaults to the question, and free creation
        /// takes priority over homework editing when both flags are set. Arguments that are not
        /// CppHardwareCourseStartInfo keep the default.
        /// </summary>
        protected override void InitIde(object[] args)
        {
            _lastExitAction = ScratchExitAction.BackFromQuestion;
            if (args.Length > 0 && (args[0] is CppHardwareCourseStartInfo))
            {
                CppHardwareCourseStartInfo courseStartInfo = args[0] as CppHardwareCourseStartInfo;
                if (courseStartInfo != null && courseStartInfo.isFreeCreation)
                {
                    _lastExitAction = ScratchExitAction.BackFromFreeCreation;
                }
                else if (courseStartInfo != null && courseStartInfo.isEditHomework)
                {
                    _lastExitAction = ScratchExitAction.BackFromViewHomework;
                }
            }
        }
    }
}
