using UnityEngine;
using static VeryFS.Framework.App.Log;
using VeryFS.Framework.App;
using Spine.Unity;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using System;
using Dravilix.Morton3D.Player;
using Newtonsoft.Json;
using UnityEngine.Networking;  //这个是unity的web请求，不可以直接用于跨域
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
    {

        async FSTask<string> GetSendFileData(string fileName)
        {
            string requestUrl = string.Empty;
            if (_cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
            {
                var fileData = await PythonSoftUtil.GetZipData(ProjectPath + workspace);
                requestUrl = await _courseProxy.LearningProxy.UploadFile(".zip", fileData, fileName: fileName);
                // With the new loading, the uploaded bytes are also cached on disk under the
                // returned URL.
                if (GlobalDefine.IsUseNewLoading)
                {
                    PythonSoftUtil.WriteFileCacheToDisk(CppConstDefine.CppCachePath, requestUrl, fileData);
                }
                fileData = null;
            }
            else
            {
                var codeString = await GetEditorString();
                // Empty editor text becomes a single space, so the uploaded file is never zero
                // bytes.
                codeString = string.IsNullOrEmpty(codeString) ? " " : codeString;

                var fileData = System.Text.Encoding.UTF8.GetBytes(codeString);
                requestUrl = await _courseProxy.LearningProxy.UploadFile(CppConstDefine.CodeSuffix, fileData, fileName: fileName);
                if (GlobalDefine.IsUseNewLoading)
                {
                    PythonSoftUtil.WriteFileCacheToDisk(CppConstDefine.CppCachePath, requestUrl, fileData);
                }
            }

            return requestUrl;
        }
    }
}
