/*
 * Fetches a remote project and stores it either as an unpacked archive or as default source text,
 * writes the in-memory code files to the workspace on disk, and reacts to popups of this view
 * being shown or hidden by starting or ending a web view capture. Loading and saving share the
 * current project state fields, and the popup path is driven by iterating popupCaches, whose value
 * gives the show or hide direction for each popup.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FairyGUI;
using Scripts.Application;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        #region 远程加载项目
        private async FSTask<bool> LoadProjectIfNeeded()
        {
            // A null response is the only failure signal here and leaves all state untouched.
            var data = await GetDataFromServer(_cppCodeCommonInfo.projectUrl, null);
            if (data == null)
            {
                return false;
            }
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                // For the Skulpt IDE type the bytes are treated as an archive;
                // defaultskulptZipName is copied from skulptZipName only when unpacking succeeds.
                var result = await UnzipFileToDir(data, _cppCodeCommonInfo.projectUrl);
                
                if (result) {
                    this.defaultskulptZipName = this.skulptZipName;
                }
                return result;
            }
            // Every other IDE type takes the bytes as UTF-8 source text.
            this.defaultCodeFromServer = System.Text.Encoding.UTF8.GetString(data);
            return true;
        }
        #endregion

        private async FSTask SaveCodeToLocal(string fileName)
        {
            // The currently open file name overrides the argument.
            if (!string.IsNullOrEmpty(curOpenFileName))
            {
                fileName = curOpenFileName;
            }
            // The editor text is stored in memory first, so the loop below writes the latest edits
            // along with every other cached file.
            var codeString = await GetEditorString(-1);
            AddCodeToMemByName(fileName, codeString);
            int count = 0;
            foreach (var elem in nameAndCodeDic)
            {
                // Plain concatenation: ProjectPath and workspace must already carry their own
                // separators.
                string projectPath = ProjectPath + workspace + "/" + elem.Key;
                // Blank keys are skipped and not counted, so count is the number of files actually
                // written.
                if (!string.IsNullOrWhiteSpace(elem.Key)) {
                    System.IO.File.WriteAllText(
                        projectPath,
                        GetCodeFromMemByFileName(elem.Key)
                    );
                    count++;
                }
            }
            Debug.Log($"CppCodeViewController本次保存了cpp文件个数为：{count}");
        }

        private async FSTask DestroyOutsideLayers()
        {
            // Popups are handled one at a time, each awaited before the next.
            foreach (var pair in popupCaches)
            {
                await CheckPopupView(pair.Key, pair.Value);
            }
        }

        private async FSTask CheckPopupView(UIPopup popup, bool show)
        {
            // 如果打开的弹出视图属于本视图,截图Webview
            if (PopViewNames.Contains(popup.ViewName))
            {
                if (show)
                {
                    // 获取当前视图所在根组件
                    GGraph root = GRoot.inst.GetModleLayer(ViewComponent);
                    GGraph currentModleLayerMultiMain = GRoot.inst.ModleLayerMultiMain;
                    Debug.Log($"[PopupPythonIDE]popup view show=>{popup.ViewName}");
                    float oldAlpha = 1;
                    if (popup != null)
                    {
                        // The popup, its modal layer and the multi-main layer are made fully
                        // transparent while the capture runs.
                        oldAlpha = popup.Component.alpha;
                        popup.Component.alpha = 0;
                        root.alpha = 0;
                        if (currentModleLayerMultiMain != null)
                            currentModleLayerMultiMain.alpha = 0;
                    }

                    // 捕获webview
                    await UIUtil.BeginCaptureWebView(popup.ViewName);
                    // 当前图层恢复透明度
                    if (popup != null)
                    {
                        popup.Component.alpha = oldAlpha;
                        // Both layers are restored to the modal color's alpha, not their earlier
                        // values.
                        root.alpha = UIConfig.modalLayerColor.a;
                        if (currentModleLayerMultiMain != null)
                            currentModleLayerMultiMain.alpha = UIConfig.modalLayerColor.a;
                    }
                }
                else
                {
                    Debug.Log($"[PopupPythonIDE]popup view hide=>{popup.ViewName}");
                    // Hide事件
                    UIUtil.EndCaptureWebView(popup.ViewName);
                    // Hiding the upload result popup also ends the capture started for the upload
                    // popup.
                    if (popup.ViewName == "PopupUploadResult.Morton")
                    {
                        UIUtil.EndCaptureWebView("PopupUpload.Morton");
                    }
                }
            }
        }
    }
}
