using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Dravilix.Morton3D.Player.EventBuilder;
using Action = System.Action;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using Scripts.Hotfix.LiveCourseMorton;
using UnityEngine.Events;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using IEnumerator = System.Collections.IEnumerator;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {
        /// <summary>
        /// Produces the uploaded link for the current code. Skulpt projects are zipped from
        /// ProjectPath + workspace and sent as ".zip"; every other IDE type sends the editor text
        /// with CodeSuffix.
        /// </summary>
        private async FSTask<string> GetSaveableData(string fileName)
        {
            string data = string.Empty;

            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                // Writes the editor contents to the workspace first, so the zip holds the latest
                // code and not what was last on disk.
                await SaveCodeToFile("");
                byte[] zipData = await PythonSoftUtil.GetZipData(ProjectPath + workspace);
                byte[] zipByte = zipData;
                zipData = null;
                data = await _courseProxy.LearningProxy.UploadFile(".zip", zipByte, fileName: fileName);
                // The local cache is written after the upload here, so it is keyed by the returned
                // link, which is empty when the upload failed.
                PythonSoftUtil.WriteFileCacheToDisk(CppNewConstDefine.CppNewCachePath, data, zipByte);
                zipByte = null;
                return data;
            }
            else
            {
                string bodyString = await GetEditorString();
                // An empty editor is replaced by a single space, so the uploaded file is never
                // zero bytes.
                bodyString = String.IsNullOrEmpty(bodyString) ? " " : bodyString;
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(bodyString);
                // In this branch the cache is written before the upload, while data is still
                // string.Empty, so the cache key here never depends on the upload result.
                PythonSoftUtil.WriteFileCacheToDisk(CppNewConstDefine.CppNewCachePath, data, byteArray);
                data = await _courseProxy.LearningProxy.UploadFile(CppNewConstDefine.CodeSuffix, byteArray, fileName: fileName);
                bodyString = null;
                byteArray = null;
                return data;
            }
        }

    }
}
