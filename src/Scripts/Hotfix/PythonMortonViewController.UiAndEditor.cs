/*
 * Sets up the Python IDE screen and moves code between Unity and the editor page hosted in an
 * embedded browser. InitScratchUI resets the open-file state, sets up the title bar and buttons,
 * creates the browser and waits until the page reports it is loaded. Only after that does it
 * register the page callbacks, load reg.json and the cached main.py, build the hardware connect
 * widget and apply the theme. SetEditorString pushes text into the page and reads it back through
 * GetEditorString to check it, retrying on a mismatch. GetEditorString turns the callback-based
 * GetCodes into an awaitable, and OnCodeFileWrite turns its result into UTF-8 bytes.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using FairyGUI;
using LitJson;
using Newtonsoft.Json.Linq;
using PureMVC.Interfaces;
using Scripts;
using Scripts.Application;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using Dravilix.Morton3D.Player;
using UnityEngine.Events;
using VeryFS.Framework.App;
using VeryFS.Creation.Common;
using Button = FairyGUI.GButton;
using Exception = System.Exception;
using File = System.IO.File;

namespace Scripts.Hotfix
{
    public partial class PythonMortonViewController : ScratchMortonViewController
    {
        #region initAction

        
        /// <summary>
        /// Clears the open file and tab list first, so anything the page or main.py loading
        /// triggers later starts from an empty state.
        /// </summary>
        private async FSTask InitScratchUI()
        {
            this._openingFile = "";
            this._openingFileContent = "";
            this._fileTabListData.Clear();

            _titleBar.GetController("freeCreation").SetSelectedPage(_isFreeCreation ? "true" : "false");
            _titleBar.GetController("editHomework").SetSelectedPage(_isEditHomework ? "true" : "false");

            _terminalOutputList.numItems = 0;
            _courseName.text = _isFreeCreation ? "自由创作" : _courseStartInfo.courseName;
            // Free creation or homework gets a submit label, with a resubmit variant once the
            // template reports an earlier submission. Any other case gets the complete label. A
            // template that is not a CustomQuestionTemplate, or is null, counts as not yet
            // submitted.
            _btnComplete.title = (_isFreeCreation || _isHomework) ? 
                (_questionTemplate as CustomQuestionTemplate)?.HasAlreadySubmitHomework ?? false ? "再次提交" : "提交" : "完成";
                
            this.inputTitle.text = _courseStartInfo.courseName;
            _originFreeCreationTitle = _courseStartInfo.courseName;
            _btnExport.visible = _courseStartInfo.saveFileVisible;
            _btnImport.visible = _courseStartInfo.openFileVisible;
            _titleBar.GetController("keyboardtipsPos").selectedIndex = _courseStartInfo.openFileVisible ? 1 : 0;

            this.DownloadButtonEnabled = false;
            // Enabled only for homework, and then forced on for free creation or air-test runs.
            this.CompleteButtonEnabled = _courseStartInfo.isHomework;
            if (_isFreeCreation || AppDefines.IsAirTest)
                this.CompleteButtonEnabled = true;

            this._ideWebviewCom.displayObject.gameObject.SetActive(false);

            string url = $"localGame://ide/index.html";

            var x = _ideWebviewCom.x;
            // The browser is created once and reused on later calls; only prepare-course launches
            // turn on back scroll-wheel handling.
            if (_ideBrowser == null)
            {
                _ideBrowser = VeryFS.Framework.Runtime.EmbeddedBrowser.Create(url, _ideWebviewCom, false, false, false);
                if (AppModule.LaunchArgument is PrepareCourseArgument)
                {
                    _ideBrowser?.OpenBackScrollWheel();
                }
            }

            this._ideWebviewCom.displayObject.gameObject.SetActive(true);

            // The first wait is on the browser's own load flag, polled every 100 ms with no limit.
            // It is skipped when no browser exists.
            while (_ideBrowser != null && !_ideBrowser!.IsLoaded)
            {
                await FSTask.Delay(100);
            }

            bool loaded = false;
            var count = 0;
            // The page's pageStatus answer arrives through a callback, so the flag is usually seen
            // on a later pass. After 201 delays of 100 ms (about 20 s) the loop stops and setup
            // goes on even if the page never said "loaded".
            while (!loaded)
            {
                _ideBrowser?.EvaluateJavaScript("pageStatus", ret =>
                {
                    if (ret == "loaded")
                        loaded = true;
                });
                Debug.Log("EmbeddedBrowser loaded " + loaded + " with loop " + count);
                if (loaded)
                    break;

                await FSTask.Delay(100);
                count++;
                if (count > 200)
                    break;
            }

            UIUtil.SetBrowserTitle(_ideBrowser, "ide");
            this.InitBrowserEx(_ideBrowser);
            
            // Big maps to "big" and Mid to "mid"; any other value falls through to "small".
            var fontSizeKey = _fontSize == FontSize.Big? "big":
                _fontSize == FontSize.Mid? "mid" : "small";
            _fontSizeRadioCtl.SetSelectedPage(fontSizeKey);
            
            var unit = _appProxy.GetLearningUnit();
	        // The heartbeat and online status are set up only when a learning unit exists.
	        if (unit != null)
	        {
		        IMHelper.Instance.SendHeartBeat = true;
		        IMHelper.Instance.ClassId = unit.classId;
		        await _appProxy.GetOnlineStatus(unit.classId);
	        }
	        // A missing or malformed reg.json is only logged, and _regConfig keeps whatever value
	        // it already had.
	        try
	        {
		        var regText = File.ReadAllText(ProjectPath + "/reg.json");

		        var json = LitJson.JsonMapper.ToObject(regText);
		        this._regConfig = RegConfig.FromJson(json);
	        }
	        catch (Exception e)
	        {
		       Debug.LogErrorFormat("construct regConfig exception {0}", e.ToString()); 
	        }

	        // The cached main.py becomes both the last saved code and defaultCodeFromServer.
	        // SetEditorString sends the latter to the page as the original value.
	        var mainPythonPath = this.GetCacheDirectoryPath() + "/scripts/main.py";
	        if (File.Exists(mainPythonPath))
	        {
		        var fileInfo = new FileInfo(mainPythonPath);
		        this._lastSaveCodes = await this.OpenFile(fileInfo.FullName);

		        this.defaultCodeFromServer = this._lastSaveCodes;
	        }
	        else
	        {
		        Debug.LogError("Default main.py doesn't exist.");
	        }

            this._connectWidget = new HardwareConnectWidgetNormal(this, _rootView.GetChild("connectWidget").asCom, _courseStartInfo.matchBoard, _courseStartInfo.minVersion, OnConnectStateChanged, true, true, "pythonDownload");
            
             Debug.LogFormat("devuser--- hcw size pos mm {0} {1} {2} {3}", _missionView.width, _missionView.height, _missionView.x, _missionView.y);

            await SetTheme(_isDarkTheme, false);

            // The air-test bridge is registered only when both testing and air-test flags are set.
            if (AppDefines.IsTesting && AppDefines.IsAirTest)
            {
                InitAirTestJavaScript(_ideBrowser);
                _ideBrowser?.RegisterFunctionEx("__OnH5Msg", this.OnH5Msg);
            }
        }
        


        /// <summary>
        /// The text is Base64-encoded so it can sit inside the double-quoted JavaScript string
        /// argument without escaping. Without a browser nothing happens, and exceptions are only
        /// logged.
        /// </summary>
        private async FSTask SetEditorString(string str)
        {
            if (_ideBrowser != null)
            {
                try
                {
                    HotLog.LogTrack(TAG, "SetEditorString codes is : " + str);
                    var originCodes = str;
                    str = Base64Decoder.Base64Encode(str);

                    bool finish = false;
                    var count = 0;
                    float waitForEmbeddedBrowserDuration = 0;

                    var jsFuncName = "setMobileEditorValue";
                    //只有草稿存在，且不是第一次设置编辑器内容才做判断
                    if (_courseStartInfo.inputCursorEnableInDraft && !hasSetCursorDefault && !string.IsNullOrEmpty(defaultCodeFromServer))
                    {
	                    // Because hasSetCursorDefault is set in the callback, this original-value
	                    // call happens at most once per controller.
	                    var defaultEncodedCode = Base64Decoder.Base64Encode(defaultCodeFromServer);
                        _ideBrowser?.EvaluateJavaScript($"SetOriginalValue(\"{defaultEncodedCode}\")", ret =>
                        {
	                        finish = true;
                            hasSetCursorDefault = true;
                        });
                        
                        // This loop adds 1 per 200 ms step, so the limit of 5 means about 1 s. The
                        // flag is then reset so the loop below waits for its own callback.
                        while (!finish && waitForEmbeddedBrowserDuration < 5f)
                        {
	                        await FSTask.Delay(200);
	                        waitForEmbeddedBrowserDuration += 1;
                        }
                        finish = false;
                    }

                    // Up to five attempts are made. Each one waits up to about 5 s in 0.1 s steps
                    // for the page's reply and then reads the text back; a match ends the loop.
                    // After five mismatches the method returns without reporting it.
                    while (count < 5)
                    {
                        _ideBrowser?.EvaluateJavaScript($"{jsFuncName}(\"{str}\")", ret =>
                        {
                            finish = true;
                        });
                        
                        waitForEmbeddedBrowserDuration = 0;
                        while (!finish && waitForEmbeddedBrowserDuration < 5f)
                        {
                            await FSTask.Delay(100);
                            waitForEmbeddedBrowserDuration += 0.1f;
	                        Debug.Log("PythonMortonViewControllerEmbeddedBrowser waiting " + waitForEmbeddedBrowserDuration + "秒");
                        }
                        
                        // 校验一次
                        var editorStr = await GetEditorString();
                        // The read-back has full-width characters folded to half-width, so it
                        // matches only when that folding leaves originCodes unchanged.
                        if (editorStr != originCodes)
                        {
                            finish = false;
                            HotLog.LogTrack(TAG, "EmbeddedBrowser SetEditorString is wrong, set again, count: " + count);
                        }
                        else
                        {
                            break; 
                        }

                        count++;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }

        
        /// <summary>
        /// An empty or null editor result gives a zero-length array.
        /// </summary>
        private async FSTask<byte[]> OnCodeFileWrite()
        {
            var content = "";
            var codes = await GetEditorString();
            if (!string.IsNullOrEmpty(codes))
            {
                content = codes;
            }
            
            byte[] datas = System.Text.Encoding.UTF8.GetBytes(content);
            return datas;
        }
        #endregion

        /// <summary>
        /// Registers the editor page's calls that keep Unity's focus flag and IME position in step
        /// with the editor.
        /// </summary>
        private void InitBrowserEx(EmbeddedBrowser browser)
        {
            // Focus sets the flag, broadcasts the focus notification and, when a quick-input panel
            // exists, tells it too.
            browser.RegisterFunction("window.EditorFocus", args =>
            {
                isIdeFocus = true;
                Facade.SendNotification("EVT_PYTHON_IDE_FOCUS");
                _quickInput?.OnEditorFocus();
            });

            browser.RegisterFunction("window.OnEditorBlur", args =>
            {
                // Blur only clears the flag; no notification is sent.
                isIdeFocus = false;
            });

            browser.RegisterFunction("window.UpdateEditorCursorPos", args =>
            {
                // The page sends a JSON array whose first element is the "x,y" string.
                JsonData jd = JsonMapper.ToObject(args.AsJSON);
                UpdateEditorCursorPos(jd[0].ToString());
            });
        }

        /// <summary>
        /// pos is "x,y" as fractions of the web view's size, moved to a centred origin (x=0.5
        /// gives 0) and turned into screen space for the IME's composition window.
        /// </summary>
        private void UpdateEditorCursorPos(string pos)
        {
            string[] poss = pos.Split(',');
            // Input without exactly one comma is ignored. A part that is not a number makes
            // float.Parse throw, which nothing here catches.
            if (poss.Length == 2)
            {
                float x = float.Parse(poss[0]);
                float y = float.Parse(poss[1]);
                // With a width of 800 and x = 0.75, the local x is 600 − 400 = 200, i.e. 200 right
                // of centre. y is handled the same way with the height.
                Vector2 po = _ideWebviewCom.LocalToGlobal(new Vector2(
                    x * _ideWebviewCom.width - _ideWebviewCom.width / 2,
                    y * _ideWebviewCom.height - _ideWebviewCom.height / 2));
                Input.compositionCursorPos = po;
            }
        }

        /// <summary>
        /// Asks the editor page for its text; without a browser, or when the call throws, the
        /// callback gets an empty string.
        /// </summary>
        private void GetCodes(Action<string> callback)
        {
            try
            {
                if (_ideBrowser == null)
                {
                    callback?.Invoke(string.Empty);
                    return;
                }
                // The callback runs whenever the page answers, which can be after this method has
                // returned.
                _ideBrowser.EvaluateJavaScript("GetEditorValue()", codes => callback?.Invoke(codes));
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetCodes exception {0}", e.ToString());
                callback?.Invoke(string.Empty);
            }
        }
        
        /// <summary>
        /// Polls every 30 ms with no timeout, so the await ends only once GetCodes calls back.
        /// Without a browser, or when the call throws, that happens at once with an empty string.
        /// </summary>
        public async FSTask<string> GetEditorString()
        {
            string ret = "";
            bool done = false;
            GetCodes(txt =>
            {
                ret = txt;
                done = true;
            });

            while (!done)
            {
                await FSTask.Delay(30);
            }

            // Folding full-width characters to half-width means callers never get full-width forms
            // back, even if the editor holds them.
            ret = IL2CppUtility.FullWidthToHalfWidth(ret);
            return ret;
        }
    }
}
