/*
 * Part of the C++ code editor controller: it reads values back from the embedded browser with a
 * polling timeout, starts grammar setup, shows and voices the H5 entry button, and turns an OJ
 * judge result into console output, run state, a popup and a committed answer. GetJsValue sends a
 * script command and uses TimeOutCheck to poll the shared _jsValueContent field until the browser
 * side fills it. OnOJReceiveResult first parses the result into an error-info object. It then
 * takes either a regex-analysed error path or a plain-output path; both set the shared answer
 * builder's correctness, error info and commit event type before TryCommitCurrentQuestionAnswer
 * sends it. RunJsCcExJudging runs extended judging and writes its verdict into a stage variable.
 */
using Cysharp.Threading.Tasks;
using FairyGUI;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.CPP;
using static Dravilix.Morton3D.Player.EventBuilder;
using LitJson;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VeryFS.Framework;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
	/// <summary>
	/// CPP代码编辑器控制器
	/// </summary>
	public partial class CppCodeViewController : ScratchMortonViewController, ICodeIdeViewController
	{
		#region 获取JS的数据方法统一

		/// <summary>
		/// 封装的执行JS并超时检测方法
		/// </summary>
		/// <param name="embeddedBrowser">浏览器引用</param>
		/// <param name="jsValue">js传过来的tocken值</param>
		/// <param name="key">锁所对应的json数据的key</param>
		/// <returns></returns>
		async FSTask<string> GetJsValue(EmbeddedBrowser embeddedBrowser, string jsValue, string key)
		{
			var jsCommand = "GetVerifyValue" + jsValue;
			var result = string.Empty;

			// Only queries the browser while no grammar JSON data is loaded; otherwise the shared
			// slot is just cleared and an empty string is returned.
			if (_cppCodeCommonInfo.grammarJsonData == null)
			{
				// 先清空
				_jsValueContent = null;
				// 执行获取方法
				embeddedBrowser?.EvaluateJavaScript(jsCommand);

				// Polls every 20 ms. A true result means the value never arrived in time or the
				// class token was cancelled, not that the read succeeded.
				var isSuccess = await TimeOutCheck(() => _jsValueContent != null, JS_VALUE_READ_TIMEOUT, 20, jsCommand);

				// 执行获取方法完成把值取出来
				result = _jsValueContent;

				// 超时兼容处理
				if (isSuccess)
				{
					// On the timed-out path, a non-empty key makes the method fall back to the
					// bundled JSON through GetDataFromJson.
					_jsValueContent = null;

					if (string.IsNullOrEmpty(key) == false)
					{
						_cppCodeCommonInfo.GetDataFromJson(key, this);
					}

					UnityEngine.Debug.LogError($"CppCodeView->浏览器获取GetVerifyValue{jsValue}失败->超时");
				}
				// The slot is cleared on every path so a late browser reply cannot be read as the
				// answer to the next command.
				_jsValueContent = null;
			}
			else
			{
				// 如果已经使用了Json的数据为免重复赋值这边直接清空掉
				UnityEngine.Debug.LogError($"CppCodeView->浏览器获取GetVerifyValue{jsValue}已经触发过走Json了");
				_jsValueContent = null;
			}

			return result;
		}
		/// <summary>
		/// 通用方法超时机制
		/// </summary>
		/// <param name="time">超时时长</param>
		/// <param name="internalTime">每次判断的间隔ms</param>
		/// <param name="funcName">方法标记</param>
		/// <returns>返回true标识方法执行超时或者失败</returns>
		async FSTask<bool> TimeOutCheck(Func<bool> condition, float time, int internalTime, string funcName = "")
		{
			// Returning false means the condition held, and true means the wait gave up, so
			// callers read true as timeout or failure.
			if (condition.Invoke()) return false;//一开始就成功退出

			float elapsed = 0f;
			float checkIntervalSeconds = internalTime / 1000f;

			// Elapsed time is summed from intervals, not measured: time 2 with internalTime 20
			// adds 0.02 each pass, giving at most about 100 checks. A null or cancelled
			// exitClassTokenSource ends the loop at once, and the method returns true.
			while (elapsed < time && exitClassTokenSource != null && !exitClassTokenSource.Token.IsCancellationRequested)
			{
				if (condition.Invoke()) return false;
				await FSTask.Delay(internalTime);
				elapsed += checkIntervalSeconds;
			}

			IL2Log.LogError($"方法执行超时->是否主动取消-{exitClassTokenSource?.Token.IsCancellationRequested}-{funcName}", TAG);
			return true;
		}
		#endregion

		#region 初始化文法库等
		/// <summary>
		/// 初始化文法库和浏览器库
		/// </summary>
		/// <param name="embeddedBrowser">通过ZFBrowser初始化好的浏览器库</param>
		/// <param name="jsPath">js的路径</param>
		/// <param name="jsContent">js的二进制内容流</param>
		/// <param name="onGrammarConfigReady">bundle里的json文件事件回调</param>
		async FSTask<bool> DoInitGrammarConfig(EmbeddedBrowser embeddedBrowser, string jsPath, byte[] jsContent, Action<bool> onGrammarConfigReady)
		{
			//被迫同步执行保证文法库和浏览器的兼容状态
			var isGrammarInitReady = await InitGrammarConfig(embeddedBrowser, jsPath, jsContent);
			// The callback runs only when setup succeeded; on failure the caller sees just the
			// false return value.
			if (isGrammarInitReady)
			{
				onGrammarConfigReady(isGrammarInitReady);
			}

			return isGrammarInitReady;
		}
		#endregion

		#region H5入口按钮相关
		/// <summary>
		/// 延迟显示H5入口按钮
		/// </summary>
		/// <param name="seconds">延迟秒数</param>
		async FSTask ShowH5ButtonDelayed(float seconds)
		{
			// Seconds are converted to whole milliseconds by truncation, so 1.5 waits 1500 ms.
			await FSTask.Delay((int)(seconds * 1000f));
			ShowH5Button();
		}
		async FSTask PlayH5EntryAudio(string url)
		{
			try
			{
				var normalizedUrl = WebAPI.AddHttpPrefix(url);
				// Records the newest requested URL so that a slower, older download can tell it
				// has been superseded.
				_h5EntryAudioUrl = normalizedUrl;

				if (!VeryFS.Framework.Runtime.AudioModule.IsSoundExists(normalizedUrl))
				{
					// Downloads only when the sound is not already cached in the audio module.
					byte[] index = await WebRequestUtil.DownLoadFile(normalizedUrl, null, false, "H5Entry");
					// Loads the bytes only if the button still exists and no newer URL has
					// replaced this one while the download was running.
					if (_btnJinNang != null && _h5EntryAudioUrl == normalizedUrl)
					{
						if (index == null || index.Length == 0)
						{
							HotLog.Warn($"[H5Button] 入口音频下载失败 url={normalizedUrl}");
							return;
						}
						VeryFS.Framework.Runtime.AudioModule.LoadSound(normalizedUrl, index);
						index = null;
					}
				}

				// 异步下载后再确认一次：仅在按钮仍存在且 URL 未被新值覆盖时播放
				if (_btnJinNang != null && _h5EntryAudioUrl == normalizedUrl)
				{
					VeryFS.Framework.Runtime.AudioModule.PlaySound(normalizedUrl, AudioChannel.Main);
					HotLog.Info($"[H5Button] 播放入口音频 url={normalizedUrl}");
				}
			}
			catch (Exception error)
			{
				// Errors are only logged, so a failed download or playback never reaches the
				// caller.
				HotLog.Warn($"[H5Button] 播放入口音频异常 url={url}, error={error}");
			}
		}

		#endregion

		#region 获取H5&&获取OJ错误数据

		/// <summary>
		/// 处理OJ回调结果
		/// </summary>
		/// <param name="ojData">返回的OJ数据</param>
		/// <param name="isOnlyPrint">是否只是打印到OJ控制台</param>
		/// <param name="isRun">是否是执行</param>
		/// <param name="lineCount">用户代码的行数</param>
		/// <returns></returns>
		async FSTask OnOJReceiveResult(LitJson.JsonData ojData, bool isOnlyPrint, bool isRun, int lineCount, bool isJsToOJMode = false, string jsEngineInfo = "")
		{
			// Saves an auto-save snapshot of the answer before the result changes any state.
			ForcePrepareSnapshotAnswer(Dravilix.Morton3D.Player.EventBuilder.EventType.AutoSave);
			if (msgbox != null) { msgbox.visible = false; }
			var pei = PythonSoftUtil.ParseCppOJResult(ojData);
			CodeCommonErrorInfo = pei;
            if (isJsToOJMode)
            {
                pei.errorType = PythonErrorType.JS2ojError;
                pei.jsEngineErrorInfo = jsEngineInfo;
            }
            // The error text is later split on this whole string as a literal separator, not as a
            // regex.
            var splitChar = "[^|^]";
			// This builder collects the correctness flag, error info and event type, and is
			// committed at the end of either path.
			var asb = QueryCachedCommitAnswerParamBuilder(true);
			// A successful submit (not a run) with leftover error text drops that text, so it goes
			// down the plain-output path below.
			if (!isRun && pei.errorType == PythonErrorType.OjSuccess && !string.IsNullOrEmpty(pei.errorInfo))
			{
				pei.errorInfo = string.Empty;
				IL2Log.LogOnline($"后端在提交成功 的情况下  有些题型会返回报错  这种情况不当做报错处理 {pei.errorInfo}", null);
			}
			// 如果包含报错信息则要用正则方式分析报错信息
			if (!string.IsNullOrEmpty(pei.errorInfo))
			{
				OnCodeResultFail();
				var errorRegInfo = ParseCppErrorString(pei.errorInfo, lineCount, isJsToOJMode, true, splitChar);
				// Falls back to the raw error text when regex parsing produced nothing.
				errorRegInfo.Info = string.IsNullOrEmpty(errorRegInfo.Info) ? pei.errorInfo : errorRegInfo.Info;

				// The rest of the error handling runs in the local callback once the regex lookup
				// has produced display text.
				GetRegInfoForOjError(errorRegInfo.Info, OnRunTimeErrorCallback, isJsToOJMode);

				void OnRunTimeErrorCallback(string errorInfo, bool isRegexError)
				{
					try
					{
						pei.errorRegxInfo = errorInfo;
						pei.isHomework = _isHomework;
						pei.contentPiece = new List<CodeCommonPiece>();
						CodeCommonPiece codeCommonPiece = new CodeCommonPiece();
						codeCommonPiece.type = "softwareRegError";
						codeCommonPiece.content = errorInfo;
						pei.contentPiece.Add(codeCommonPiece);
						bool isPopup = false;
						// In this path an OjSuccess result only comes with isRun true, because a
						// submit success has already had its error text cleared.
						if (_isHomework && pei.errorType == PythonErrorType.OjSuccess)
						{
							// 作业OJ校验成功 则标记为正确
							asb.SetIsRight(isRun ? (int)QuestionAnswerStatus.INVALID : (int)QuestionAnswerStatus.RIGHT);
							asb.SetErrorInfo("");
							asb.SetRunErrorType(EventBuilder.RunCodeErrorType.None);
							pei.ojCompileRunState = OJCompileRunState.sampleSuccess;
							cppCommonInfo.cppCodeRunInfo.SetData(cppCommonInfo, CppCodeRunState.Success, "", CppCodeMessageType.Normal);
							// 关闭编辑器
							QuitIDE(ScratchViewController.ScratchExitAction.FinishHomework);
						}
						else
						{
							var isSuccess = (pei.errorType == PythonErrorType.OjSuccess &&
								string.IsNullOrEmpty(pei.errorInfo));

							var msgType = isSuccess ? CppCodeMessageType.Normal : (isRegexError ? CppCodeMessageType.softwareRegError : CppCodeMessageType.softwareError);
							cppCommonInfo.cppCodeRunInfo.SetData(cppCommonInfo, isSuccess ? CppCodeRunState.Success : CppCodeRunState.Error, isSuccess ? "" : errorInfo, msgType);

							// 不管成功失败，这里还是转为跟网页保持一致，分为正确、错误、未判断三种
							int isRight = GetIsRightStatus(isSuccess);
							asb.SetIsRight(isRight);
							if (!isSuccess)
							{
								JsonData tplProgramBehaviorData = new JsonData()
								{
									["step"] = string.IsNullOrEmpty(errorInfo) ? "result" : "regex",
									["detail"] = string.IsNullOrEmpty(errorInfo) ? pei.result : errorInfo
								};
								asb.SetErrorInfo(tplProgramBehaviorData.ToJson());
								asb.SetRunErrorType(EventBuilder.RunCodeErrorType.notErrorReg);
							}
							else
							{
								asb.SetErrorInfo("");
								asb.SetRunErrorType(EventBuilder.RunCodeErrorType.None);
							}
							ClearConsole();
							pei.ojCompileRunState = OJCompileRunState.compileFailed;
							if (errorInfo != null)
							{
								// 将报错信息转为数组
								var errorList = errorInfo.Split(splitChar, StringSplitOptions.None).ToList();
								if (errorList.Count >= 2)
								{
									var last = errorList.Last();
									if (string.IsNullOrWhiteSpace(last))
									{
										errorList.RemoveAt(errorList.Count - 1);
									}
								}

								var printContentList = IL2CppUtility.CppUBBTextConvert(errorList.ToArray());
								// When the result is only printed, the contents are not stored on
								// the result and no popup is raised.
								if (!isOnlyPrint)
								{
									pei.printContents = printContentList;
									// 如果只是只是JsToOj不弹错误框
									if (isJsToOJMode == true && pei.ojCompileRunState == OJCompileRunState.compileSuccess)
									{

									}
									else
									{
										isPopup = true;
									}
								}
								OnPrintOJTerminal(printContentList, OJCompileRunState.compileFailed, pei);
							}
						}
						// 判断JS运行结果
						if (pei.errorType == PythonErrorType.OjSuccess)
						{
							// 标记ok
							pei.ojCompileRunState = OJCompileRunState.compileSuccess;
							asb.SetIsRight(isRun ? (int)QuestionAnswerStatus.INVALID : (int)QuestionAnswerStatus.RIGHT);
							asb.SetErrorInfo("");
							asb.SetRunErrorType(EventBuilder.RunCodeErrorType.None);

							if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate cpptlp)
							{
								cpptlp.SuccessTimes++;
							}
						}
						else
						{

							if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate cpptlp)
							{
								cpptlp.WrongTimes++;
							}

							// 判定JS运行错误 OJ-Run
							_cppCodeCommonInfo.cppCodeRunInfo.SetData(cppCommonInfo, CppCodeRunState.Error, errorInfo, isRegexError ? CppCodeMessageType.softwareRegError : CppCodeMessageType.softwareError);
						}
						// OJ-Run时退出时提交为运行状态 否则提交为提交行为
						if (isRun)
						{
							asb.SetCommitEventType(EventBuilder.EventType.AutoSave);
						}
						else
						{
							asb.SetCommitEventType(EventBuilder.EventType.SnapShot);
						}
						TryCommitCurrentQuestionAnswer(asb);
						if (isPopup)
						{
							// 报错时自动弹出OJ错误弹框
							VeryFacade.Instance.ShowWindowAsync("PopupCppIDEMsgBox.PythonIDE", new object[] { pei });
						}
					}
					catch (Exception e)
					{
						IL2Log.LogError("<color=#ff0000>[46013] OJ错误回调处理发生异常：" + e.Message + "</color>", TAG);
					}
				}
			}
			else
			{
				// Each value falls back to the other field, so allContent is userOut when it is
				// non-empty, else testOutputInfo.
				var userInput = string.IsNullOrEmpty(pei.userOut) ? pei.testOutputInfo : pei.userOut;    // 用户输入 
				var userExpect = string.IsNullOrEmpty(pei.testOutputInfo) ? pei.userOut : pei.testOutputInfo;   // 期望输出
				var allContent = string.IsNullOrEmpty(userInput) ? userExpect : userInput;
				var jsResult = allContent;   // js返回的结果 

				pei.isHomework = _isHomework;
				ClearConsole();

				// Non-empty engine output replaces the OJ text as what gets printed.
				if (!string.IsNullOrEmpty(jsEngineInfo)) jsResult = jsEngineInfo;

				// 判断JS运行结果
				var isSuccess = pei.errorType == PythonErrorType.OjSuccess;
				var isRight = GetIsRightStatus(isSuccess);
				// A plain run is never graded; it always commits as INVALID.
				isRight = isRun ? (int)QuestionAnswerStatus.INVALID : isRight;
				asb.SetIsRight(isRight);
				if (isSuccess)
				{
					asb.SetErrorInfo("");
					asb.SetRunErrorType(EventBuilder.RunCodeErrorType.None);

					if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate cpptlp)
					{
						cpptlp.SuccessTimes++;
					}
				}

				if (!isRun)
				{
					asb.SetCommitEventType(EventBuilder.EventType.SnapShot);
				}
				else
				{
					asb.SetCommitEventType(EventBuilder.EventType.AutoSave);
				}

				//如果是OJ且返回失败content为空就不打印了
				if (pei.errorType == PythonErrorType.OjError)
				{
					// This path is only reached with empty errorInfo, so an OjError result prints
					// an empty line.
					if (string.IsNullOrEmpty(pei.errorInfo))
					{
						jsResult = "";
					}
				}

				onPrintTerminal(jsResult, false);
				// A run stays in the judging state, while a submit that got here counts as
				// compiled.
				pei.ojCompileRunState = isRun ? OJCompileRunState.judging : OJCompileRunState.compileSuccess;
				if (!isOnlyPrint)
				{
					// When editing homework, a passing result closes the IDE instead of showing
					// the popup.
					if (_isEditHomework && pei.errorType == PythonErrorType.OjSuccess)
					{
						// 编辑器编辑作业OJ通过时，自动关闭编辑器交还作业编辑回调
						QuitIDE(ScratchViewController.ScratchExitAction.FinishHomework);
					}
					else
					{
						pei.printContents = new[] { jsResult };
						pei.errorRegxInfo = jsResult;
						// In JS-to-OJ mode, no popup is shown for blank output or for a
						// compileSuccess state.
						if (string.IsNullOrWhiteSpace(jsResult) & isJsToOJMode)
						{
						}
						else
						{
							if (isJsToOJMode == true && pei.ojCompileRunState == OJCompileRunState.compileSuccess)
							{

							}
							else
							{
								VeryFacade.Instance.ShowWindowAsync("PopupCppIDEMsgBox.PythonIDE", new object[] { pei });
							}
						}
					}
				}
				cppCommonInfo.cppCodeRunInfo.SetData(cppCommonInfo, isSuccess ? CppCodeRunState.Success : CppCodeRunState.Error,
					"", isSuccess ? CppCodeMessageType.Normal : CppCodeMessageType.softwareError);

				var isJudge = isRun ? OJCompileRunState.judging : OJCompileRunState.compileSuccess;
				// Any engine output marks the terminal print as a compile failure, whatever the OJ
				// state was.
				if (!string.IsNullOrEmpty(jsEngineInfo)) isJudge = OJCompileRunState.compileFailed;
				var printContentList = IL2CppUtility.CppUBBTextConvert(new[] { jsResult });
				OnPrintOJTerminal(printContentList, isJudge, pei);
				TryCommitCurrentQuestionAnswer(asb);
			}
		}

		#endregion

		#region 用户代码的相关运行

		/// <summary>
		/// 执行JS扩展判题并把判题结果写入舞台变量
		/// </summary>
		/// <param name="code">用户代码</param>
		async FSTask RunJsCcExJudging(string code)
		{
			await cppExJudging.StartJsCcExJudging(code, _cppCodeCommonInfo.stageDecouplingType, _cppCodeCommonInfo.ojProblemId, _cppCodeCommonInfo.IsNewOJJudge);
			// Writes "1" or "0" to the stage variable; nothing is written when StageView is null.
			StageView?.SetVariableValue("*OJ_Judge", cppExJudging.isExJudgingSuccess ? "1" : "0");
		}

		#endregion

	}
}
