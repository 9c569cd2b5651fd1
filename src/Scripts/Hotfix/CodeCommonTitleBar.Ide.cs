/*
 * Each member passes its arguments unchanged to _codeCommonViewController and returns that call's
 * value or task, so the bar keeps no state and adds no checks; any order of calls or null handling
 * is whatever that controller enforces. Every member is virtual, so a subclass can intercept one
 * call while the rest keep forwarding.
 */
using System.Collections.Generic;
using LitJson;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The title bar's part of <see cref="ICodeIdeViewController"/> that concerns the code IDE
    /// itself: each member hands on to the IDE view controller of the bar's mediator, the one
    /// whose settings (font size, debug mode, hints) the bar already drives.
    /// </summary>
    public partial class CodeCommonTitleBar
    {
        public virtual void CheckVirtualKeyboardRecovery() => _codeCommonViewController.CheckVirtualKeyboardRecovery();

        public virtual void SetCodeViewFocus() => _codeCommonViewController.SetCodeViewFocus();

        public virtual void RunCode(string blockName) => _codeCommonViewController.RunCode(blockName);

        public virtual void OnClickBtnDownload() => _codeCommonViewController.OnClickBtnDownload();

        public virtual void OnClickReset() => _codeCommonViewController.OnClickReset();

        public virtual void WebIDEOpenSystemKeyboard() => _codeCommonViewController.WebIDEOpenSystemKeyboard();

        public virtual void SetIdeFocused(bool focus) => _codeCommonViewController.SetIdeFocused(focus);

        /// <summary>
        /// Both defaults are fixed here and handed on explicitly, so a caller that omits them
        /// always sends an empty value with logging on, whatever defaults the controller itself
        /// declares.
        /// </summary>
        public virtual void CallJsCode(string funcName, string value = "", bool enableLog = true) => _codeCommonViewController.CallJsCode(funcName, value, enableLog);

        /// <summary>
        /// Two overloads lead to the controller's matching overloads: one by file name, with a tree
        /// refresh that is off by default, and one by list index.
        /// </summary>
        public virtual void AddCodeFileList(string fileName, bool refreshTree = false) => _codeCommonViewController.AddCodeFileList(fileName, refreshTree);

        public virtual void AddCodeFileList(int index) => _codeCommonViewController.AddCodeFileList(index);

        public virtual void OnSelectCode(int index) => _codeCommonViewController.OnSelectCode(index);

        public virtual void DeleteFile(string fileName) => _codeCommonViewController.DeleteFile(fileName);

        public virtual List<string> GetCodeList() => _codeCommonViewController.GetCodeList();

        public virtual void RenameFile(string sourceName, string destName) => _codeCommonViewController.RenameFile(sourceName, destName);

        /// <summary>
        /// FSTask members return the controller's own task, so awaiting here waits for exactly the
        /// controller's work, with nothing added before or after it.
        /// </summary>
        public virtual FSTask CacheEditingCode() => _codeCommonViewController.CacheEditingCode();

        public virtual void CloseSelectCode(int index) => _codeCommonViewController.CloseSelectCode(index);

        public virtual FSTask<byte[]> GetCodeDraft() => _codeCommonViewController.GetCodeDraft();

        public virtual FSTask LoadSB3Player(string path, bool unloadLast = false) => _codeCommonViewController.LoadSB3Player(path, unloadLast);

        public virtual FSTask InitDefaultCode(byte[] data) => _codeCommonViewController.InitDefaultCode(data);

        public virtual FSTask<bool> InitProjectData(byte[] data, string filePath = "") => _codeCommonViewController.InitProjectData(data, filePath);

        /// <summary>
        /// The default of -1 is passed on untouched; what it means is up to the controller.
        /// </summary>
        public virtual FSTask<string> GetEditorString(long timeOut = -1) => _codeCommonViewController.GetEditorString(timeOut);

        public virtual FSTask SetEditorString(string str) => _codeCommonViewController.SetEditorString(str);

        public virtual FSTask<bool> GetProjectData(byte[] Codes = null) => _codeCommonViewController.GetProjectData(Codes);

        /// <summary>
        /// All four flags are required and go through in the same order, so swapping two of them
        /// still compiles but changes what the controller is asked to do.
        /// </summary>
        public virtual void ResetProjectByUrl(string projectUrl, bool isByLive, bool isReset, bool resetDefaultCode) => _codeCommonViewController.ResetProjectByUrl(projectUrl, isByLive, isReset, resetDefaultCode);

        public virtual FSTask<bool> IsCodeOrFileChanged() => _codeCommonViewController.IsCodeOrFileChanged();

        public virtual FSTask<JsonData> GetGrammarJsonData() => _codeCommonViewController.GetGrammarJsonData();
    }
}
