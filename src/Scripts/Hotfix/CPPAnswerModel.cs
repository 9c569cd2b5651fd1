using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A C++ answer as it is submitted: the code, its syntax analysis, the action, the extra
    /// parameters of the learning control and the page blocks the learner looked at.
    /// </summary>
    public class CPPAnswerModel
    {
        public string code;
        public CodeSyntaxResult scratchBlockInfo;
        public string actionType;
        public string extraParams;
        public List<OJBrowseBlockJSInfo> browserBlockList;

        public string GetActualCode()
        {
            return GameManager.Shared.GetCodeActualString(code);
        }

        public string GetCodeAnalyze()
        {
            return scratchBlockInfo != null ? scratchBlockInfo.ToJson() : string.Empty;
        }

        public string GetExtraParams()
        {
            return string.IsNullOrEmpty(extraParams) ? "{}" : extraParams;
        }

        /// <summary>The variables of the run; a submission carries none.</summary>
        public string GetVariableDump()
        {
            JsonData json = new JsonData();
            json.SetJsonType(JsonType.Object);
            return json.ToJson();
        }
    }
}
