/*
 * Records a passing code run, restores the visibility of the two embedded browsers, and offers
 * helpers for opening files, waiting for the local Python web server and detecting edited code. A
 * pass marks question progress, saves, then builds and commits an answer snapshot before showing
 * either the commit button or the success result. Browser resets are serialized through
 * isReseting.
 */
using System;
using System.IO;
using FairyGUI;
using Dravilix.Morton3D.Player;
using LitJson;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using EventType = Dravilix.Morton3D.Player.EventBuilder.EventType;
using RunCodeErrorType = Dravilix.Morton3D.Player.EventBuilder.RunCodeErrorType;

namespace Scripts.Hotfix
{
	public partial class CppNewCodeViewController : ScratchMortonViewController, ICodeIdeViewController
	{
	private async FSTask CheckCCResultImpl()
	{
		// Shared views, exam papers and teacher mode record nothing on a pass.
		if (_courseProxy.IsInShareNode() || IsExamPaper() || this._cppCodeCommonInfo.isTeacherMode)
			return;
		// While editing homework, a pass only prints a submit reminder to the terminal; no
		// progress or answer is recorded.
		if (_isEditHomework)
		{
			PrintToTerminal("运行通过！不要忘记点击提交作业按钮哦~", false);
			return;
		}
		var template = _courseProxy.CurQuestion?.template as CodeQuestionTemplate;
		if (template != null)
			template.SuccessTimes++;
		_courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(_courseProxy.LearningProxy.ChapterId, _courseProxy.LearningProxy.CurrentCalculusId, "isRight", true).value = 1;
		await SaveAsync(showWait: false, "AutoSave");
		var editorCode = await GetEditorString();
		var codeBlockCount = editorCode;
		var ansParamBuilder = await ForcePrepareSnapshotAnswer(EventType.AutoSave);
		ansParamBuilder.SetIsRight(1);
		ansParamBuilder.SetErrorInfo("");
		ansParamBuilder.SetCodeBlockCount(codeBlockCount);
		ansParamBuilder.SetProjectUrl(this._cppCodeCommonInfo.draftUrl);
		// Editable data and its MD5 are sent only when the project has extension JSON; otherwise
		// both are set to empty strings.
		if (!string.IsNullOrEmpty(this._cppCodeCommonInfo.projectExtendJson))
			ansParamBuilder.SetEditableData(await GetEditableData(), this._cppCodeCommonInfo.projectExtendJsonMD5, null);
		else
			ansParamBuilder.SetEditableData("", "");
		TryCommitCurrentQuestionAnswer(ansParamBuilder, false);
		await UIUtil.BeginCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
		Facade.SendNotification("EVT_PYTHON_HIDE_FILESYSTEM_TREE");
		SendPassSensor();
		// With submit-on-pass in CC mode outside homework, the pass enables the commit button
		// instead of showing the success result.
		if (this._cppCodeCommonInfo.submitPass && this._cppCodeCommonInfo.ptoSUseCCMode && !this._cppCodeCommonInfo.isHomework)
		{
			this._cppNewCodeCommonTerminal.SetCommitBtnGray(false);
			ShowCommitBtnAnim();
		}
		else
		{
			ShowResultSuccess();
			FairyGUI.Stage.inst.SetFocus(GRoot.inst.displayObject, true);
		}
	}
	private async FSTask OnOpenCodeFileCb(INotification notification)
	{
		var fileFullName = (string)notification.Body;
		if (fileFullName != null)
			await OpenFile(fileFullName);
	}

	public async FSTask WaitPythonServerStart(float timeOut)
	{
		// isMobilePause stays true for the whole wait, including the extra 100 ms delay taken even
		// when the server is already running.
		this.isMobilePause = true;
		float waitTime = 0f;
		if (global::PythonWebServer.Instance.IsRunning)
		{
			await FSTask.Delay(100);
		}
		else
		{
			// Polls every 100 ms and adds 0.1 per poll, so timeOut is in seconds: a timeOut of 2
			// allows about 20 polls.
			while (!global::PythonWebServer.Instance.IsRunning && waitTime < timeOut)
			{
				await FSTask.Delay(100);
				waitTime += 0.1f;
			}
			await FSTask.Delay(100);
		}
		this.isMobilePause = false;
	}
	public async FSTask<bool> IsCodeCompiled()
	{
		string editedCodes = await GetEditorString();
		// True whenever the editor text differs from _originCodes.
		return !(editedCodes == _originCodes);
	}
public async FSTask ResetBrowerVisible()
{
	// A missing browser clears isReseting before returning, so a later call is not blocked.
	if (_ideBrowser == null)
	{
		UnityEngine.Debug.LogError("ResetBrowerVisible _ideBrowser is null");
		this.isReseting = false;
		return;
	}
	var browser = this.CodeCommonMission.missionContentWebBrowser;
	if (browser == null)
	{
		UnityEngine.Debug.LogError("ResetBrowerVisible missionContentWebBrowser is null");
		this.isReseting = false;
		return;
	}
	// A reset already in progress makes this call return at once.
	if (this.isReseting)
		return;
	this.isReseting = true;
	_ideBrowser.SetVisible(false);
	browser.SetVisible(false);
	bool succ1 = false, succ2 = false;
	// Each browser is retried until SetVisible returns true; 100 tries with 50 ms delays give up
	// after about 5 seconds and log which one failed.
	for (int i = 100; i > 0; i--)
	{
		if (!succ1)
			succ1 = _ideBrowser.SetVisible(true);
		if (!succ2)
			succ2 = browser.SetVisible(true);
		if (succ1 && succ2)
			break;
		await FSTask.Delay(50);
	}
	if (!(succ1 && succ2))
		UnityEngine.Debug.LogError($"ResetBrowerVisible timeout, succ1={succ1}, succ2={succ2}");
	this.isReseting = false;
}
	}
}
