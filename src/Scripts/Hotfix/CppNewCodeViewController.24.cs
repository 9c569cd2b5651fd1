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
		// Share nodes, exam papers and teacher mode never record a pass here. Homework only gets a
		// terminal reminder, because it still needs a manual submit.
		if (_courseProxy.IsInShareNode() || IsExamPaper() || this._cppCodeCommonInfo.isTeacherMode)
			return;
		if (_isEditHomework)
		{
			PrintToTerminal("运行通过！不要忘记点击提交作业按钮哦~", false);
			return;
		}
		var template = _courseProxy.CurQuestion?.template as CodeQuestionTemplate;
		if (template != null)
			template.SuccessTimes++;
		// The pass is written into the learning info and saved before the snapshot answer is
		// prepared, so the committed answer follows the saved state.
		_courseProxy.LearningProxy.UnitLearningInfo.GetOrCreateSoValue(_courseProxy.LearningProxy.ChapterId, _courseProxy.LearningProxy.CurrentCalculusId, "isRight", true).value = 1;
		await SaveAsync(autoSave: false, "AutoSave");
		var editorCode = await GetEditorString();
		var codeBlockCount = editorCode;
		var ansParamBuilder = await ForcePrepareSnapshotAnswer(EventType.AutoSave);
		ansParamBuilder.SetIsRight(1);
		ansParamBuilder.SetErrorInfo("");
		ansParamBuilder.SetCodeBlockCount(codeBlockCount);
		ansParamBuilder.SetProjectUrl(this._cppCodeCommonInfo.draftUrl);
		if (!string.IsNullOrEmpty(this._cppCodeCommonInfo.projectExtendJson))
			ansParamBuilder.SetEditableData(await GetEditableData(), this._cppCodeCommonInfo.projectExtendJsonMD5, null);
		else
			ansParamBuilder.SetEditableData("", "");
		TryCommitCurrentQuestionAnswer(ansParamBuilder, false);
		await UIUtil.BeginCaptureWebView(WEBVIEW_UPLOAD_CONTEXT);
		Facade.SendNotification("EVT_PYTHON_HIDE_FILESYSTEM_TREE");
		SendPassSensor();
		// In submit-pass CC mode outside homework, the student has to press the commit button.
		// Otherwise the success result is shown directly.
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
	private async FSTask HandleMagicPythonNotice(string statusStr, string msgStr)
	{

		IL2Log.LogOnline($"HandleMagicPythonNotice->{statusStr}->{msgStr}", TAG);
		var isRight = (statusStr == "过关");
		int rightCode = GetIsRightStatus(isRight);
		// A pass always gives 1. A failure that has a message gives 0. A failure with no message
		// keeps the value from GetIsRightStatus.
		rightCode = isRight ? 1 : !string.IsNullOrEmpty(msgStr) ? 0 : rightCode;
		// The cached builder may already hold a result from an earlier run. It is overwritten
		// below and only logged here.
		var ansParamBuilder = QueryCachedCommitAnswerParamBuilder(true);
		msgStr = string.IsNullOrEmpty(msgStr) ? "" : msgStr;
		if (ansParamBuilder.IsRight != -1)
		{
			IL2Log.LogOnline($"[46013] 查询到已有状态的Builder: {ansParamBuilder.IsRight}");
		}
		ansParamBuilder.SetIsRight(rightCode);
		if (!isRight)
		{
			JsonData jsonData = new JsonData()
            {
				["step"] = "result",
				["detail"] = msgStr,
			};
			ansParamBuilder.SetErrorInfo($"{jsonData.ToJson()}");

			ansParamBuilder.SetRunErrorType(RunCodeErrorType.notErrorReg);
		}
		else
		{
			ansParamBuilder.SetErrorInfo("");
		}
		if (!string.IsNullOrEmpty(this._cppCodeCommonInfo.projectExtendJson))
			ansParamBuilder.SetEditableData(await GetEditableData(), this._cppCodeCommonInfo.projectExtendJsonMD5, this._cppCodeCommonInfo);
		else
			ansParamBuilder.SetEditableData("", "");

		// The run flag is cleared before the save and before any early return, so the external
		// judging branch also sees the run as finished.
		this._cppCodeCommonInfo.isOJScratchRuning = false;
		if ((!IsExamPaper()) && (!this._cppCodeCommonInfo.isFreeCreation))
			await SaveAsync(autoSave: false, "AutoSave");

		// With external judging, that handler takes over the result display. The pass and fail
		// notifications below are skipped.
		if (this.UseExJudging)
		{
			this.OnCppNewJsCCScratchEnd(statusStr, msgStr);
			return;
		}

		if (statusStr == "过关")
		{
			ExcutePythonFinish();
			StopRun(false);
			VeryFacade.Instance.SendNotification("EVT_CPP_SCRATCH_RUN_RESULT", ScratchRunResult.Success);
			await ShowPass();
		}
		else
		{
			if ((statusStr == "运行结束"))
			{
				VeryFacade.Instance.SendNotification("EVT_CPP_SCRATCH_RUN_RESULT", ScratchRunResult.End);
				CombineErrorToTerminalAndErrorBox(CppCodeMessageType.ScratchOutput, msgStr, false);
			}
			else
			{
				if ((statusStr == "没过关") || (statusStr == "失败"))
				{
					VeryFacade.Instance.SendNotification("EVT_CPP_SCRATCH_RUN_RESULT", ScratchRunResult.Faild);
					CombineErrorToTerminalAndErrorBox(CppCodeMessageType.ScratchError, msgStr, true);
				};
			}
		};
	}
	private async FSTask OnOpenCodeFileCb(INotification notification)
	{
		var fileFullName = (string)notification.Body;
		if (fileFullName != null)
			await OpenFile(fileFullName);
	}

	/// <summary>
	/// Polls every 100 ms until the server reports running or timeOut (in seconds) elapses, e.g.
	/// timeOut 3 gives at most 30 polls. isMobilePause stays true for the whole wait and is cleared
	/// even on timeout.
	/// </summary>
	public async FSTask WaitPythonServerStart(float timeOut)
	{
		this.isMobilePause = true;
		float waitTime = 0f;
		if (global::PythonWebServer.Instance.IsRunning)
		{
			await FSTask.Delay(100);
		}
		else
		{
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
		// This is true whenever the editor text differs from _originCodes.
		return !(editedCodes == _originCodes);
	}
	public async FSTask SaveEditingStrToMem(string fileName, System.Action callBack)
	{
		var editorCode = await GetEditorString();
		if (this._cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
		{
			AddCodeToMemByName(fileName, editorCode);
			if (callBack != null)
				callBack();
		}
	}
	public async FSTask OpenFile(string fileFullName)
	{
		if (this._cppCodeCommonInfo.ideType == PythonSoftIdeType.Skulpt)
		{
			if (File.Exists(fileFullName))
			{
				var filename = GetFileName(fileFullName);
				// 文件打开模式
				if (filename != curOpenFileName)
				{
					if (!String.IsNullOrWhiteSpace(curOpenFileName))
					{
						await SaveEditingStrToMem(curOpenFileName, null);
					}
					// 添加到代码代码
					string code = string.Empty;
					if (!openCodePages.Contains(filename))
					{
						code = GetCodeFromMemByFileName(filename);
						if (code == null)
						{
							code = File.ReadAllText(fileFullName);
							AddCodeToMemByName(filename, code);
						}
					}
					this.AddCodeFileList(filename);
				}
			}
			else
			{
				// If the file no longer exists on disk, the open-file state and the code item list
				// are refreshed instead.
				this.CheckCurOpenFile();
				RefreshCodeItem();
			}
		}
	}
/// <summary>
/// Hides both browser panels, then retries showing each one every 50 ms, up to 100 attempts (about
/// 5 s). A panel that has already succeeded is not shown again.
/// </summary>
public async FSTask ResetBrowerVisible()
{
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
	// isReseting keeps overlapping calls from interleaving hide/show cycles. The null checks above
	// clear it first, so a missing browser never leaves it stuck at true.
	if (this.isReseting)
		return;
	this.isReseting = true;
	_ideBrowser.SetVisible(false);
	browser.SetVisible(false);
	bool succ1 = false, succ2 = false;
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
