/*
 * Obtains a Python project's bytes, unpacks or decodes them by IDE type and seeds the default
 * code; it also hides popups while web-view capture starts, writes in-memory code buffers to the
 * workspace, compares the workspace zip with the last saved zip, and opens the post-exit web
 * popup. The methods share controller state: _pythonComminInfo selects each branch, nameAndCodeDic
 * and curOpenFileName feed saving, defaultCodeFromServer receives loaded code, and
 * _lastSaveZipBytes is the baseline for the zip comparison.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using FairyGUI;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Debug = UnityEngine.Debug;

namespace Scripts.Hotfix
{
    public partial class PythonMortonSoftViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// The source is picked in order: teacher mode with non-null Codes, then the bundled empty
        /// template for free creation without a project URL, then a download from projectUrl. A
        /// null byte array from any source makes the method return false.
        /// </summary>
        private async FSTask<bool> InitThirdPartyRegionLibs(byte[] Codes)
        {
            byte[] zipBytes = null;
            //老师模式
            if (Codes != null && _pythonComminInfo.isTeacherMode)
            {
                zipBytes = Codes;
            }
            else if (_pythonComminInfo.isFreeCreation && string.IsNullOrEmpty(_pythonComminInfo.projectUrl))
            {
              var task = VeryFS.Framework.Runtime.AssetLoader.StartLoad("json/emptyPythonProject.zip.bytes");
                var oo =  await task.WaitForCompletion();
                TextAsset textAsset;
                // Only a TextAsset result is usable; any other loaded object leaves zipBytes null,
                // so the method returns false.
                if (oo is TextAsset ta)
                {
                    textAsset =ta;
                }
                else
                {
                    textAsset = null;
                }
                if (textAsset != null)
                {
                    zipBytes = textAsset.bytes;
                };
                task = null;
                textAsset = null;
            }
            else
            {
                zipBytes = await GetDataFromServer(_pythonComminInfo.projectUrl);
            }
            if (zipBytes != null)
            {
                // For Skulpt the bytes are a zip archive to extract; for other IDE types they are
                // decoded directly as UTF-8 source text.
                if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
                {
                    var result = await UnzipFileToDir(zipBytes, _pythonComminInfo.projectUrl);
                    //解析压缩包
                    if (result)
                    {
                        // The draft code is filled from the archive only when cursor input is
                        // enabled in drafts and no server code is already held, so existing code
                        // is never overwritten here.
                        defaultskulptZipName = skulptZipName;
                        if (_pythonComminInfo.inputCursorEnableInDraft &&
                            string.IsNullOrEmpty(defaultCodeFromServer))
                        {
                            defaultCodeFromServer = GetSkulptCode(skulptZipName);
                        }

                        return true;
                    }

                    return false;
                }
                else
                {
                    defaultCodeFromServer = System.Text.Encoding.UTF8.GetString(zipBytes);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
        private async FSTask CheckPopupViews()
        {
            // Each cached popup is awaited in turn, so capture starts and stops follow the
            // dictionary's enumeration order.
            foreach (var item in popupCaches)
            {
                await CheckPopupView(item.Key, item.Value);
            }
        }
        private async FSTask CheckPopupView(UIPopup popup, bool show)
        {
            // Popups whose ViewName is not listed in PopViewNames are ignored in both the show and
            // hide cases.
            if (PopViewNames.Contains(popup.ViewName))
            {
                if (show)
                {
                    GGraph layer = GRoot.inst.GetModleLayer(ViewComponent);
                    GGraph layer_m = GRoot.inst.ModleLayerMultiMain;

                    UnityEngine.Debug.Log("[PopupPythonIDE]popup view show=>" + popup.ViewName);
                    // The popup and modal layers are made invisible while capture begins, then
                    // restored: the popup to its own earlier alpha, the layers to the alpha of
                    // UIConfig.modalLayerColor.
                    var originAlpha = 1.0f;
                    if (popup != null)
                    {
                        originAlpha = popup.Component.alpha;

                        popup.Component.alpha = 0;
                        popup.Component.scaleX = 0;

                        layer.alpha = 0;
                        if (layer_m != null) layer_m.alpha = 0;
                    }

                    await UIUtil.BeginCaptureWebView(popup.ViewName);

                    if (popup != null)
                    {
                        popup.Component.alpha = originAlpha;
                        popup.Component.scaleX = 1;

                        layer.alpha = UIConfig.modalLayerColor.a;
                        if(layer_m!=null) layer_m.alpha = UIConfig.modalLayerColor.a;
                    }

                    layer = null;
                    layer_m = null;
                }
                else
                {
                    UnityEngine.Debug.Log("[PopupPythonIDE]popup view hide=>" + popup.ViewName);
                    UIUtil.EndCaptureWebView(popup.ViewName);
                    // Hiding the upload result popup also ends the capture started for the upload
                    // popup.
                    if(popup.ViewName== "PopupUploadResult.Morton") 
                        UIUtil.EndCaptureWebView("PopupUpload.Morton");
                }
            }
        }
        protected async FSTask SaveProjectToServerOrLocal(string fileName = "")
        {
            // An open file's name replaces the fileName argument, and the editor text is stored
            // first so the loop below writes the latest edits.
            if (!string.IsNullOrEmpty(curOpenFileName))
            {
                fileName = curOpenFileName;
            }

            string code = await GetEditorString();
            //保存py文件
            AddCodeToMemByName(fileName, code);

            //遍历一遍map，把内存里的py文件统统保存到本地
            int saveNameNum = 0;
            foreach (var item in nameAndCodeDic)
            {
                // Entries with blank names are skipped and not counted; for example, three entries
                // where one key is empty write two files and log 2.
                string path = ProjectPath + workspace + "/" + item.Key;
                if (string.IsNullOrWhiteSpace(item.Key) == false)
                {
                    File.WriteAllText(path, GetCodeFromMemByFileName(item.Key));
                    saveNameNum++;
                }
            }

            // The project config file is written only in free creation mode.
            if (_pythonComminInfo.isFreeCreation)
            {
                SaveProjectCfgFile();
            }

            Debug.Log("[PythonMortonSoftViewController]本次保存了py文件个数为：" + saveNameNum);
        }
        protected async FSTask<bool> CheckZipModifed()
        {
            if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                bool isZipModifed = false;
                try
                {
                    //检查压缩包内容是否有变化
                    if (string.IsNullOrEmpty(curOpenFileName) == false)
                    {
                        // The open file is written first so the zip built from the workspace
                        // includes unsaved editor text.
                        await SaveCodeToFile();
                    }

                    var zipBytes = await PythonSoftUtil.GetZipData(ProjectPath + workspace);

                    // The variable holds the equivalence result, so the method returns true when
                    // the zips differ and also when an exception leaves it false; non-Skulpt IDEs
                    // always return false.
                    isZipModifed = PythonSoftUtil.AreZipsEquivalent(zipBytes, _lastSaveZipBytes);
                }
                catch (Exception e2)
                {
                    Debug.LogError("CheckZipModifed Exception " + e2.StackTrace);
                }

                return !isZipModifed;
            }

            return false;
        }
        private async FSTask OpenAIWebUserTipsView(ScratchExitAction backAction, bool retry, bool isSkip)
        {
            string fileName;
            string fileContent;
            FinishType finishType;
            // A first free-creation exit uses the CustomizeGenerate type with a fixed name and
            // empty content; otherwise the question id and editor text are sent.
            if (_pythonComminInfo.isFreeCreation && !retry)
            {
                finishType = FinishType.CustomizeGenerate;
                fileName = "FinishType_Customize_C";
                fileContent = "";
            }
            else
            {
                ScratchCreationAnswerBuilder data = GetCreationAnswerData();
                finishType = data.FinishType ?? FinishType.None;
                fileName = data.QuestionInfo.questionId.ToString();
                fileContent = await GetEditorString();

                // LevelClear marks the question as cleared with the cached block hash, while every
                // other finish type submits the answer for exit instead.
                if (finishType == FinishType.LevelClear)
                {
                    if (fileName != null)
                    {
                        SetQuestionFinishStatusToClear(fileName, curBlockDataCache.sha256);
                    }
                }
                else
                {
                    SubmitAnswerForExit();
                }
            }

            await UIStackViewHelper.OpenWebUserPopup(backAction, finishType, fileName, fileContent, isSkip,
                retry,
                GetNameMap(),
                GetImportAsResMap(),
                GetImportAsInt256Map());
        }
    }
}
