using System.IO;
using Newtonsoft.Json;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController
    {
        /// <summary>The codes of the lesson as they stand in the editor (set before each save).</summary>
        private string _currentCodes;

        /// <summary>The folder of the files the play server (web view) reads and writes.</summary>
        private string WSFileDir
        {
            get
            {
                var dir = Path.Combine(UnityEngine.Application.persistentDataPath, "WSPlayServer");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>The key of the learner's draft of this question.</summary>
        private string _draftKey =>
            $"cpp_draft_{_appProxy?.UserId}_{_courseProxy?.CurQuestion?.id}_{curOpenFileName}";

        /// <summary>
        /// Makes the current codes ready to save: the open file's code from memory when none is
        /// held, with line ends as LF.
        /// </summary>
        private void CorrectionCode()
        {
            if (string.IsNullOrEmpty(_currentCodes) && !string.IsNullOrEmpty(curOpenFileName))
            {
                _currentCodes = GetCodeFromMemByFileName(curOpenFileName);
            }

            _currentCodes = (_currentCodes ?? "").Replace("\r\n", "\n");
        }

        /// <summary>The code the editor holds now (the task's generated code).</summary>
        private async FSTask<string> GenBlockCode()
        {
            return await GetEditorString();
        }

        /// <summary>The code as it is run: the lesson's template code first when it has one.</summary>
        private string GetRunModelCode(string codes)
        {
            codes = codes ?? "";
            if (_cppCodeCommonInfo.isTemplateCode && !string.IsNullOrWhiteSpace(_cppCodeCommonInfo.templateCode))
            {
                return _cppCodeCommonInfo.templateCode + "\n" + codes;
            }

            return codes;
        }

        /// <summary>The learner's own code to submit (without template code).</summary>
        private string GetFinalCodes()
        {
            return _currentCodes ?? curRunStudentCodeStr ?? "";
        }

        /// <summary>
        /// The picture of the IDE web view. The embedded browser draws nothing here, so there is
        /// no picture (null).
        /// </summary>
        private FSTask<byte[]> GetIDEWebTexture()
        {
            return FSTask.FromResult<byte[]>(null);
        }

        /// <summary>The code text sent with the answer of the given save kind.</summary>
        private FSTask<string> GetPackageCodes(int saveType, string codes)
        {
            return FSTask.FromResult(codes ?? "");
        }

        /// <summary>The "block count" of code lessons: the line count of the saved code.</summary>
        private int GetCurBlockCount(PythonSoftIdeType ideType)
        {
            return PythonSoftUtil.GetStringLineCount(_lastSaveCodes ?? "");
        }

        /// <summary>The judge result of the cloud judging as JSON, or an empty string.</summary>
        private string CalclRemoteCode()
        {
            var result = cppExJudging?.ojJudgeResult;
            return result == null ? "" : JsonConvert.SerializeObject(result);
        }

        /// <summary>Calls a function of the IDE page and waits for what it returns.</summary>
        private async FSTask<string> CallJsCodeForResult(string funcName, string value)
        {
            string ret = null;
            bool done = false;
            CallJsCodeCallback(funcName, value, (data) =>
            {
                ret = data;
                done = true;
            });
            await TimeOutCheck(() => done, JS_VALUE_READ_TIMEOUT);
            return ret ?? "";
        }
    }
}
