/*
 * Loads code into the Python IDE's embedded editor and adjusts that browser. It nudges the browser
 * after a Windows resume, sets the editor font size through JavaScript and waits for its callback,
 * downloads the last saved draft with user-driven retries, and opens local files into a tab list.
 * Loaded text goes to SetEditorString, and the loaders keep their own copies in fields:
 * DownloadLastSavedProject sets _lastSaveCodes, while OpenFile sets _openingFile and
 * _openingFileContent.
 */
using System;
using System.IO;
using System.Linq;
using BestHTTP;
using Cysharp.Threading.Tasks;
using FairyGUI;
using FairyGUI.Utils;
using Scripts.Application;
using UnityEngine;
using VeryFS.Creation.Common;
using VeryFS.Creation.Editor;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using ZenFulcrum.EmbeddedBrowser;
using Browser = ZenFulcrum.EmbeddedBrowser.Browser;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class PythonMortonViewController : ScratchMortonViewController
    {
        public async void OnApplicationResume()
        {
            if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
            {
                Debug.Log("python ide OnApplicationResume");
                // Waits 200 ms before sending input to the native browser.
                await FSTask.Delay(200);
                // The key press only happens when the IDE browser is a PCEmbeddedBrowser that
                // exposes a native browser; otherwise the cast yields null and nothing is sent.
                Browser nativeBrowser = (_ideBrowser as PCEmbeddedBrowser)?.NativeBrowser;
                if (nativeBrowser != null)
                {
                    nativeBrowser.PressKey(KeyCode.LeftAlt, KeyAction.Press);
                    nativeBrowser.PressKey(KeyCode.LeftAlt, KeyAction.Release);
                }
                nativeBrowser = null;
            }
        }

        public async FSTask SetFontSize(FontSize fntSize)
        {
            // Starts as true when there is no browser, so the polling loop below is skipped
            // entirely.
            bool ret = _ideBrowser == null;
            // Big maps to 40, Mid and Small to 28 and 24, and any other value keeps the default of
            // 28.
            int size = 28;
            if (fntSize == FontSize.Big)
                size = 40;
            else if (fntSize == FontSize.Mid)
                size = 28;
            else if (fntSize == FontSize.Small)
                size = 24;
            // The callback sets ret whatever the script returns, so completion is signalled even
            // if setEditorFontSize fails inside the page.
            _ideBrowser?.EvaluateJavaScript(string.Format("setEditorFontSize({0})", size), (res) => { ret = true; }, true);
            // Polls every 100 ms until the JavaScript callback sets ret. Without a browser there is
            // nothing to wait for.
            while (!ret)
                await FSTask.Delay(100);
        }
        
        // 更新代码
        protected async FSTask DownloadLastSavedProject()
        {
            HotLog.LogTrack(TAG, $"DownloadDraft {this._courseStartInfo.draftUrl}");
            if (!string.IsNullOrEmpty(this._courseStartInfo.draftUrl))
            {
                byte[] data = null;
                // The loop ends on a successful download, on a UnityWebRequestException whose
                // message contains "404", or when the message box returns 0; any other result
                // retries.
                while (true)
                {
                    try
                    {
                        data = await WebRequestUtil.DownLoadFile(this._courseStartInfo.draftUrl);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogErrorFormat("DownloadDraft exception : {0}", ex.ToString());
                        if (ex is UnityWebRequestException && ex.Message.Contains("404"))
                            break;
                    }
                    // A non-404 failure leaves data null and falls through to the retry prompt.
                    if (data != null)
                        break;
                    
                    int ret = await UIUtil.MsgBox("MsgBoxStyle4.Common", "下载保存的代码失败..", "文件下载失败，是否重试", "重试",
                        "取消", MsgBoxType.YesNo);
                    
                    if (ret == 0)
                        break;
                }
                // Data is still null after a 404 or a cancel, so the editor keeps its current
                // content.
                if (data != null) 
                {
                    string czmlStr = System.Text.Encoding.UTF8.GetString(data);
                    // The decoded draft is stored before being pushed to the editor.
                    this._lastSaveCodes = czmlStr;
                    await this.SetEditorString(czmlStr);
                }
            }
        }
        
        public async FSTask<string> OpenFile(string filePath)
        {
            try 
            {
                HotLog.LogTrack(TAG, "OpenFile", filePath);
                // Requesting the file that is already open returns an empty string without
                // rereading it.
                if (filePath == this._openingFile)
                {
                    return string.Empty;
                }
                else
                {
                    if (!File.Exists(filePath))
                    {
                        UIModule.MsgBox("错误", "文件不存在");
                        return string.Empty;
                    }

                    string content;
                    // Tabs are tracked only when the directory is visible: a known path selects
                    // its tab, while a new path is appended and selected as the last item.
                    if (_courseStartInfo.directoryVisible)
                    {
                        var isNewFile = true;
                        for (var i = 0; i < _fileTabListData.Count; i++)
                        {
                            if ((string)_fileTabListData[i] == filePath)
                            {
                                _fileTabList.selectedIndex = i;
                                isNewFile = false;
                                break;
                            }
                        }

                        if (isNewFile)
                        {
                            _fileTabListData.Add(filePath);
                            // numItems must grow before selectedIndex points at the new last item.
                            _fileTabList.numItems = _fileTabListData.Count;
                            _fileTabList.selectedIndex = _fileTabList.numItems - 1;
                        }

                        _fileTabList.ScrollToView(_fileTabList.selectedIndex);
                    }

                    content = File.ReadAllText(filePath);
                    this._openingFile = filePath;
                    // The stored content is the raw file text; only the copy sent to the editor
                    // has Chinese characters removed, and only for Python files.
                    this._openingFileContent = content;
                    _ideWebviewCom.visible = true;
                    if (filePath.EndsWith(PythonFileExt))
                        content = RemoveChineseChars(content);
                    await SetEditorString(content);
                    return content;
                }
            } 
            catch (Exception e) 
            {
                // Any failure ends with an empty string, as a missing file does, so callers cannot
                // tell the two apart.
                Debug.LogErrorFormat("OpenFile exception {0}, {1}", e.ToString(), e.StackTrace);
            }
            return string.Empty;
        }
        

    }

}
