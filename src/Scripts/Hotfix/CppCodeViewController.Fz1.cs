using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Members of the C++ code controller that CppCodeViewController.8 calls and no other piece
    /// declares.
    /// </summary>
    public partial class CppCodeViewController
    {
        /// <summary>Index of the file name among the parts of MortonUtils.CodeToArrayString.</summary>
        private const int CustomCodeFileNamePart = 4;

        /// <summary>The app's sprite loader.</summary>
        private PrefabLoader PrefabLoader
        {
            get { return API.View.GetPrefabLoader(); }
        }

        /// <summary>Sets the code that the editor puts before and after the student's code.</summary>
        private void SetFrontAndEndCode(string front, string end)
        {
            frontCode = front ?? string.Empty;
            endCode = end ?? string.Empty;
        }

        /// <summary>
        /// Records, for the current question, the file name that the custom code was saved under
        /// (part 4 of the split code file).
        /// </summary>
        private void UpdateStudyReportFilePath(string[] codeParts)
        {
            if (codeParts == null || _courseProxy?.CurQuestion == null) return;
            var fileName = codeParts.Length > CustomCodeFileNamePart ? codeParts[CustomCodeFileNamePart] : string.Empty;
            _customCodeFilePath[_courseProxy.CurQuestion.id] = fileName;
        }

        /// <summary>
        /// Tells the auto rules how a code run ended (2: failure), through the code.result rule
        /// variable.
        /// </summary>
        private void NotifyAutoRuleRunCodeEnd(int result)
        {
            EventManager.FireEvent(RuleVarType.CODE_RESULT, result.ToString());
        }

        /// <summary>
        /// Lets the student edit the code area or locks it, through the web editor. (The editor
        /// function's name is not in the code; it is called by this method's name.)
        /// </summary>
        private void SetCodeEditAreaState(bool editable)
        {
            CallJsCode("SetCodeEditAreaState", new Dictionary<string, object> { { "editable", editable } });
        }
    }
}
