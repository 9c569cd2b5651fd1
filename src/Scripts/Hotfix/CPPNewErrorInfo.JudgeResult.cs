using System;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CPPNewErrorInfo
    {
        /// <summary>The explanation prompt made from the OJ's error message (empty until asked for).</summary>
        public string ojCodeRewriteExplainPrompt = string.Empty;

        public CPPNewErrorInfo()
        {
        }

        /// <summary>
        /// An error info filled from a judge result: result, runResult, the error message
        /// ("errorMsg"), the user's output ("userOut") and the parsed error kind ("error").
        /// </summary>
        public CPPNewErrorInfo(JsonData judgeResult)
        {
            if (judgeResult == null || !judgeResult.IsObject)
            {
                return;
            }
            result = judgeResult.ReadInt("result");
            runResult = judgeResult.ReadInt("runResult");
            errorType = result == 0 ? PythonErrorType.OjSuccess : PythonErrorType.OjError;
            errorInfo = judgeResult.ReadString("errorMsg", string.Empty);
            userOut = judgeResult.ReadString("userOut", string.Empty);
            ojParserErrorResult = new OJParserErrorResult();
            ojParserErrorResult.Info = errorInfo;
            ojParserErrorResult.Error = judgeResult.ReadString("error", string.Empty);
        }

        /// <summary>
        /// Keeps the OJ's error message of kind <paramref name="messageType"/> and asks
        /// <paramref name="controller"/> for its explanation, kept in
        /// <see cref="ojCodeRewriteExplainPrompt"/> for later.
        /// </summary>
        public async FSTask GetOJCodeRewriteExplainPrompt(CppNewCodeViewController controller, CppCodeMessageType messageType, string errorMessage)
        {
            ErrorContent = errorMessage;
            if (controller == null || string.IsNullOrEmpty(errorMessage))
            {
                ojCodeRewriteExplainPrompt = string.Empty;
                return;
            }
            string prompt = await controller.GetUserExplainPrompt(errorMessage, false);
            ojCodeRewriteExplainPrompt = prompt ?? string.Empty;
        }
    }
}
