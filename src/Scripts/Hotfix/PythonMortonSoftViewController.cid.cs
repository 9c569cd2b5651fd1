/*
 * Drives the whole start-up of the Python coding screen, from reset state to a ready IDE. The
 * single async OnRegister resets per-session fields, shows a loading popup, waits for the web IDE
 * to preload and load, then picks the IDE layout and hardware widgets from the PythonCommonInfo
 * passed in args[0]. Next come the default code, the judging data and mission content, the
 * optional H5 view and the SB3 or avatar player, each step pushing text and progress to the
 * loading popup. Update hooks, the file tree, quick input and the tutorial are wired last, and
 * readiness flags are raised only at the very end. Any exception either quits straight away or
 * asks the user before quitting.
 */
using System;
using System.Collections.Generic;

using FairyGUI;
using UnityEngine;

using Cysharp.Threading.Tasks;

using VeryFS.Utilities;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Runtime;

using Scripts.Application;


using VeryFS.BehaviorTree.Runtime;

namespace Scripts.Hotfix
{
    partial class PythonMortonSoftViewController
    {
		/// <summary>
		/// Being async void, no caller can await or catch this method, so every failure is handled
		/// by the catch at the bottom. args[0] must be a PythonCommonInfo, or the cast throws into
		/// that catch.
		/// </summary>
		public async override void OnRegister(params object[] args)
		{
			_classViewCom.GetChild("imEntry").visible = false;
			try
			{
				CodeTimer.Start("Loding总耗时");
				_pythonComminInfo = (PythonCommonInfo)args[0];
				_isHomework = _pythonComminInfo.isHomework;
				InitArgsData(args);
				InitUIStyle();

				PythonWebServer.ServerPath = "PythonWeb";

				_courseProxy.UseWebView = true;
				// Both readiness flags stay false until the last lines. An early return or an
				// exception therefore leaves them false.
				_isIdeRegisterReady = false;
				_isSb3Ready = false;

				IsInPythonIDE = true;
				isNot404DraftUrl = false;

				_hardwareInited = false;
				_lastUploadSuccessTime = 0;
				hasSetCursorDefault = false;
				createWebBroswrState = CreateWebBroswrState.None;
				isReseting = false;

				if (GlobalDefine.isRemoveLoading)
				{
					// Run state index 2 is for HardwareDownloadRun and 1 is for every other mode.
					// The same pair of calls runs again near the end, once loading is done.
					gRunState.SetSelectedIndex(CodeCommonInfo.hardwareMode == GameDef.HardwareMode.HardwareDownloadRun ? 2 : 1);
					_pythonQuickInput.SetRunState(1, _hardwareController.selectedIndex == 2);
				}
				_codeView.GetController("pythonMode").selectedIndex = 1;
				// The index is inverted: teacher mode selects 0 and learner mode selects 1.
				_rootView.GetController("isTeacherMode").selectedIndex = _pythonComminInfo.isTeacherMode ? 0 : 1;

				InitExamButton();
				CheckIsNeedReloadIde();
				SetIDEFocusCallback();

				PythonWebServer.ServerPath = "PythonWeb";
				if (_pythonComminInfo.isFreeCreation)
				{
					// In free creation the root view stays transparent until the IDE load check
					// has finished, and is made opaque again below.
					_rootView.alpha = 0;
				}

				await FSTask.Delay(20);

				//弹出loading
				if (!(PopupLoadingMediator.IsVisible || (GlobalDefine.isRemoveLoading && !AppModule.IsInLiveCourse)) || (GlobalDefine.isRemoveLoading && !CommonWebIdeUtil.Instance.IsPreloadCompete))
				{
					Facade.ShowWindowAsync("PopupLoading.Common");
				}

				Facade.SendNotificationImmediately("UI_LOADING_TEXT", "创建IDE...");
                Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 30);
                

				if (GlobalDefine.isRemoveLoading)
				{
					// With remove-loading on, nothing continues until the shared preloader reports
					// completion.
					await FSTask.When(() => CommonWebIdeUtil.Instance.IsPreloadCompete);
				}

                var protocol = "PythonWeb";
                PythonWebServer.ServerPath = protocol;
				var loadUrl = $"{PythonWebServer.GetHttpUrl()}ide.html";
				var loadUrlExportCode = "json/pythonwebcode.bytes";
				// Loads ide.html from the local PythonWeb server into _ideBrowser, using
				// pythonwebcode.bytes as the exported-code path. The call is repeated once
				// CheckWebIdeAndTurtle succeeds.
				await CommonWebIdeUtil.Instance.CheckIDELoadedStatus(this, _ideBrowser, loadUrl, protocol, loadUrlExportCode, CodeCommonMission, TAG, "pageStatus", "ide.html");
				isShowKeyboard = false;
				//重新初始化数据
				runClickTimes = 0;
				RunSuccessTimes = 0;
				_runTimes = 0;
				webH5SnapshotUrl = string.Empty;
				pcLockEnglishNotice = false;

				if (_pythonComminInfo.isFreeCreation)
				{
					var popupLoading = Facade.RetrieveMediator("PopupLoadingMediator");
					if (popupLoading != null)
					{
						var tmp = popupLoading.ViewComponent as GObject;
						if (tmp != null && tmp.onStage)
						{
							// The loading popup is raised above the now-visible root view so it
							// keeps covering the screen.
							UIUtil.BringViewToFront(tmp);
						}
					}
					_rootView.alpha = 1;
				}

				isFullWebLoaded = false;
				// The cache is created before subscribing, so HandlePopupShow has storage from its
				// first call. CacheHandlePopupShow is awaited later, once the browsers are
				// visible.
				popupCaches = new Dictionary<UIPopup, bool>();
				UIPopup.OnPopupShow += HandlePopupShow;
				await AVGStage.Instance.WaitMobileFading();

				// Only low-memory iPhones get a resolution factor of 1f.
				if (VeryFS.Framework.App.DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) VeryFS.Framework.Runtime.Utils.SetResolution(1f);

				_isHintShowing = false;
				isDebugMode = false;
				_lastSaveCodes = string.Empty;
				skulptZipName = string.Empty;
				userDraftCode = string.Empty;
				_nextSceneId = -1;
				if (_courseProxy.Player != null)
				{
					_pythonComminInfo.courseName = _courseProxy.Player.Course.CurrentNode.nodeName;
				}
				_titleBar.GetChild("courseName").asTextField.text = _pythonComminInfo.courseName;
				// H5 output is supported only for Skulpt with AIGC disabled. A Skulpt project with
				// enableAIGC set gets false here, and its H5 view is hidden further down.
				_pythonComminInfo.isSupportH5 = _pythonComminInfo.ideType == PythonSoftIdeType.Skulpt && !_pythonComminInfo.enableAIGC;

				//homework
				_btnComplete.visible = _isHomework;		
				if (_isHomework)
				{
					if (_courseProxy.Player != null && _questionTemplate is CodeQuestionTemplate codeQuestionTmp && codeQuestionTmp.HasAlreadySubmitHomework)
					{
						// Homework already submitted goes to state 3, the redo button. Anything
						// else, including a missing player or template, goes to state 0, the
						// submit view.
						if (_btnHomeWorkController != null) _btnHomeWorkController.selectedIndex = 3; // 到重做按钮
					}
					else
					{
						if (_btnHomeWorkController != null) _btnHomeWorkController.selectedIndex = 0; // 到提交界面
					}
				}

				if (_showSaveCtrl != null)
				{
					// Save is shown (index 0) unless the current node is a share node or homework
					// is being edited. Quit, just below, is shown unless homework is being edited
					// or this is free creation.
					var showSave = _courseProxy.IsInShareNode() == false && _isEditHomework == false;
					_showSaveCtrl.selectedIndex = showSave ? 0 : 1;
				}

				if (_showQuitCtrl != null)
				{
					_showQuitCtrl.selectedIndex = _isEditHomework == false && _pythonComminInfo.isFreeCreation == false ? 0 : 1;
				}

				UpdateShareNodeStatus();

				Facade.SendNotification("TECH_KEY_ENTER");
				int ideModeIndex = 0;
				// Order decides the layout when several tests could match. OJ is checked first and
				// gets 0. Then IsAvatarOrPtoS gets 1, Normal gets 2, and Skulpt or any other type
				// falls back to 0.
				if (_pythonComminInfo.ideType == PythonSoftIdeType.OJ)
				{
					ideModeIndex = 0;
				}
				else if (IsAvatarOrPtoS)
				{
					ideModeIndex = 1;
				}
				else if (_pythonComminInfo.ideType == PythonSoftIdeType.Normal)
				{
					ideModeIndex = 2;
				}
				else if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
				{
					ideModeIndex = 0;
				}

				if (_pythonComminInfo.isHomework == false)
					AddSkipProjectCompareDenominator();

				btn_submit.visible = _pythonComminInfo.ideType == PythonSoftIdeType.OJ && _isHomework == false;

                ideModeController.SetSelectedIndex(ideModeIndex);
				// The root layout has two states: index 1 only for the Normal layout (mode 2), and
				// 0 for the rest.
				ideModeRootController.SetSelectedIndex(ideModeIndex == 2 ? 1 : 0);

				_missionHeight = 0;
				// Any hardware mode above None selects hardware state 2, otherwise 0. Quick input
				// is greyed out and the mission view switched to match.
				_hardwareController.SetSelectedIndex(_pythonComminInfo.hardwareMode > GameDef.HardwareMode.None ? 2 : 0);
				_pythonQuickInput.UpdateGrayState(_hardwareController.selectedIndex == 2);
				_missionView.GetController("hardware").SetSelectedIndex(_pythonComminInfo.hardwareMode > GameDef.HardwareMode.None ? 2 : 0);
				if (_pythonComminInfo.hardwareMode > GameDef.HardwareMode.None)
				{
					// The board is looked up by controlBoardType. The widget gets download
					// behaviour and the "pythonDownload" tag only for HardwareDownloadRun, and
					// "pythonRealtime" otherwise.
					ControlBoardInfo board = HardwareManager.Instance.ControlBoardBuilder[_pythonComminInfo.controlBoardType];
					_connectWidgetNormal = new HardwareConnectWidgetNormal(this, _rootView.GetChild("connectWidget").asCom, board.BoardName, null, OnConnectStateChanged,
						true, _pythonComminInfo.hardwareMode == GameDef.HardwareMode.HardwareDownloadRun, _pythonComminInfo.hardwareMode == GameDef.HardwareMode.HardwareDownloadRun ? "pythonDownload" : "pythonRealtime");
					_connectWidget = _connectWidgetNormal;
				}

				if (_pythonComminInfo.ideType == PythonSoftIdeType.Normal)
				{
					_pythonQuickInput?.UpdateGrayState(false);
					// The Normal IDE enlarges the turtle view to defaultTurtleWidth + 70 before
					// the stage, turtle and terminal sizes are recomputed.
					_turtleView.height = defaultTurtleWidth + 70f;
					isLargeTurtle = true;
				}
				UpdateStageTurtleTerminalViewSize(false);
				AnswerBuider = BuildAnswer;

				if (_pythonComminInfo.isTeacherMode == false)
				{
					// A protocol-relative value such as one starting with "//" gets "https:" in
					// front. Values that already start with "https:", or are empty, are left
					// alone. The same rewrite appears again after the default code loads.
					if (!string.IsNullOrEmpty(_pythonComminInfo.grammarJudgementUrl) && !_pythonComminInfo.grammarJudgementUrl.StartsWith("https:"))
					{
						_pythonComminInfo.grammarJudgementUrl = "https:" + _pythonComminInfo.grammarJudgementUrl;
					}
				}

				//初始化网页
				CodeTimer.Start("初始化IDE");
				bool webReady = await CheckWebIdeAndTurtle();
				// A failed browser setup only logs and returns. Neither the catch's message box
				// nor the quit notification runs.
				if (webReady == false)
				{
					Debug.LogError("Python  web  浏览器初始化失败");
					return;
				}
				else
				{
					//加载
					_ideBrowser?.SetVisible(true);
					await CommonWebIdeUtil.Instance.CheckIDELoadedStatus(this, _ideBrowser, loadUrl, protocol, loadUrlExportCode, CodeCommonMission, TAG, "pageStatus", "ide.html");
				}
				CodeTimer.Stop("初始化IDE");

				Facade.SendNotificationImmediately("UI_LOADING_TEXT", "初始化代码...");
				Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 50);
				CodeTimer.Start("初始化代码");

				if (!_pythonComminInfo.isTeacherMode)
				{
					// Teacher mode skips loading default code.
					await InitDefaultCode();
				}

				CodeTimer.Stop("初始化代码");
				
				// Stops here if the controller was disposed while the awaits above were pending,
				// before any more UI is touched.
				if(_disposed) return;

				if(_pythonComminInfo.isTeacherMode == false)
                {
					if (!string.IsNullOrEmpty(_pythonComminInfo.grammarJudgementUrl) && !_pythonComminInfo.grammarJudgementUrl.StartsWith("https:"))
					{
						_pythonComminInfo.grammarJudgementUrl = "https:" + _pythonComminInfo.grammarJudgementUrl;
					}

					if (!GlobalDefine.isRemoveLoading || AppModule.IsInLiveCourse)
					{
						// The browser stays hidden on mobile unless remove-loading is on, this is
						// not a live course, and preload is complete. It is shown on mobile
						// unconditionally later, once loading finishes.
						SetBrowserShowOnMobile(false);
					}
					else
					{
						if (GlobalDefine.isRemoveLoading && !CommonWebIdeUtil.Instance.IsPreloadCompete)
						{
							SetBrowserShowOnMobile(false);
						}
						else
						{
							SetBrowserShowOnMobile(true);
						}
					}
					_ideBrowser.SetVisible(true);

					if (!_pythonComminInfo.isFreeCreation)
					{
						Facade.SendNotificationImmediately("UI_LOADING_TEXT", "解析判题代码...");
						Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 70);
						CodeTimer.Start("解析判题代码");
						isSyntaxCheckReady = true;
						bool isParseSuccess;
						// Under the new loading flow the parse is started without being awaited
						// and counted as a success. So the timeout exception below can only come
						// from the older, awaited path.
						if (GlobalDefine.IsUseNewLoading)
						{
							if (GlobalDefine.isUseNewJsLogic)
							{
								ParseJSDataByServer();
							}
							else
							{
								InitProjectData(null);
							}
							isParseSuccess = true;
						}
						else
						{
							isParseSuccess = await InitProjectData(null);
						}
						if (isParseSuccess == false)
						{
							throw new TimeoutException("Python->浏览器获取JS语法判定文件失败->超时");
						}
						CodeTimer.Stop("解析判题代码");

						Facade.SendNotificationImmediately("UI_LOADING_TEXT", "渲染任务目标...");
						Facade.SendNotificationImmediately("UI_LOADING_PROGRESS", 70);
						CodeTimer.Start("初始化任务目标");
						await CodeCommonMission.RegisterMissionWebContent(protocol);
						CodeTimer.Stop("初始化任务目标");
					}
				}

				if (_pythonComminInfo.isSupportH5)
				{
					var checkResult = await CreateH5BrowserIfNeeded();
					// The mission content browser becomes the only capture target. When the H5
					// browser check fails, the method returns after this assignment.
					CaptureEmbeddedBrowsers = new EmbeddedBrowser[] { CodeCommonMission.missionContentWebBrowser };
					if (checkResult == false)
					{
						return;
					}
				}
				else
				{
					_webH5ViewCom_View.visible = false;
				}
				Facade.SendNotificationImmediately("EVT_PYTHON_SOFT_IDE_WEB_LOADED");

				if (_isEditHomework)
				{
					_ideBrowser.SetVisible(true);
					SetBrowserShowOnMobile(false);
					// When editing homework, the editor text is kept as _originCodes right after
					// the web IDE has loaded.
					_originCodes = await GetEditorString();
				}

				_rootView.GetController("isPadSize").selectedIndex = 1;

				// Avatar takes its own registration. Other types load an SB3 player only when an
				// sb3Url is given outside teacher mode, with an http prefix added first.
				if (_pythonComminInfo.ideType == PythonSoftIdeType.Avatar)
				{
					OnAvatarRegister();
				}
				else
				{
					if (!string.IsNullOrEmpty(_pythonComminInfo.sb3Url) && !_pythonComminInfo.isTeacherMode)
					{
						_pythonComminInfo.sb3Url = WebAPI.AddHttpPrefix(_pythonComminInfo.sb3Url);
						LoadSB3Player(_pythonComminInfo.sb3Url);

						if (_pythonComminInfo.isLargeStage)
						{
							LargeStageResize();
						}
					}
				}

				gRunState.SetSelectedIndex(CodeCommonInfo.hardwareMode == GameDef.HardwareMode.HardwareDownloadRun ? 2 : 1);
				_pythonQuickInput.SetRunState(1, _hardwareController.selectedIndex == 2);
				Facade.SendNotification("EVT_HIDE_POPUP_LOADING");
				CodeTimer.Stop("Loding总耗时");

				if (_pythonComminInfo.ideType == PythonSoftIdeType.AIDog)
				{
					// The camera is needed for expression recognition or face input, and speech
					// for the microphone. Both browsers are hidden while authorization runs and
					// shown again afterwards.
					var needCamera = _pythonComminInfo.needExpressionRecognition || _pythonComminInfo.needFaceInput;
					var needSpeech = _pythonComminInfo.needMicrophone;
					SetBrowserVisible(false);
					await AIDogProxy.Instance.CheckAuthorization(needCamera, needSpeech);
					SetBrowserVisible(true);
				}

                // A stored PythonTheme of 1 selects the alternate theme. A missing key reads as 0.
                HandleEvtUpdateSoftTheme(PlayerPrefs.GetInt("PythonTheme", 0) == 1);
                _appProxy.CodeIdeType = CodeIDEType.PythonSoft;
                _appProxy.Status = AppStatus.InIDE;
                AppModule.onUpdate += OnUpdate;
                // The frame update (the hardware widget's poll, the download-mode checks) as well;
                // ScratchViewController.OnRemove takes it off again.
                AppModule.onUpdate += Update;

                if (_pythonComminInfo.ideType == PythonSoftIdeType.Normal)
                {
                    _turtleBrowser.SetVisible(true);
                }

                _ideBrowser.SetVisible(true);
                SetBrowserShowOnMobile(true);
                NotifyJsWebPort();
                // isFullWebLoaded becomes true only here, once every browser has been made
                // visible.
                isFullWebLoaded = true;
                HandleBrowserState(false);

                await CacheHandlePopupShow();

                if (!_pythonComminInfo.isTeacherMode && !_pythonComminInfo.isFreeCreation)
				{
					if (CodeCommonMission != null) Facade.SendNotification("CMD_SHOW_MISSION_WEB");
				}

				if (_pythonComminInfo.ideType == PythonSoftIdeType.Skulpt)
				{
					var treeParams = new FileTreeParams(_pythonComminInfo.isFreeCreation, ProjectPath + workspace, _pythonComminInfo.defaultOpenFile);
					if (_pythonComminInfo.isFreeCreation)
					{
						// In free creation the workspace's project.proj is hidden from the file
						// tree.
						string defaultProjPath = ProjectPath + workspace + "/project.proj";
						treeParams.invisibleFilePaths.Add(defaultProjPath);
					}
					Facade.ShowWindowAsync("PopupFileSystemTree.PythonIDE", new object[] { treeParams }, false);
					_codeView.GetController("noCodeFile").selectedIndex = 0;
					if (_pythonComminInfo.isFreeCreation)
					{
						// In free creation with no file open, the no-code state (1) is shown, the
						// button group is hidden and the folder is expanded. Outside teacher mode
						// the IDE also loses focus.
						_codeView.GetController("noCodeFile").selectedIndex = string.IsNullOrEmpty(curOpenFileName) ? 1 : 0;
						groupBtns.visible = !string.IsNullOrEmpty(curOpenFileName);
						if (string.IsNullOrEmpty(curOpenFileName))
						{
							Facade.SendNotificationImmediately("EVT_PYTHON_EXPAND_FOLDER");
						}
					}
					if (!_pythonComminInfo.isTeacherMode && string.IsNullOrEmpty(curOpenFileName))
					{
						SetIdeFocused(false);
					}
				}
				else
				{
					_codeView.GetController("noCodeFile").selectedIndex = 0;
				}

				var lu = _appProxy.GetLearningUnitDetailItem();
				var isLowAgeUI = lu != null && lu.useLowAgeUI;
				// Low-age UI is used if the learning unit asks for it or the course is pre-Python.
				// A missing learning unit counts as false.
				isLowAgeUI = isLowAgeUI || _pythonComminInfo.isPrepython;
				_pythonQuickInput.LowAgeOnRegister(_pythonComminInfo.enableMobileComment, _pythonComminInfo.defaultMobileComment, _pythonComminInfo.bulkDeleteEnabled, _missionView.width, isLowAgeUI);
				_pythonQuickInput.InitOnRegister(_pythonComminInfo.codeTemplates, PlayerPrefs.GetInt("PythonTheme", 0) == 1, _pythonComminInfo.lockEnglishInput, _pythonComminInfo.UseQuickInputDefault);
				_pythonQuickInput.UpdateQuickViewWidth();

				if (!_pythonComminInfo.isTeacherMode && !_pythonComminInfo.isFreeCreation)
				{
					await ShowTutorial();
					SetAssociateParam();
				}

				Facade.SendNotification("EVT_PYTHON_IDE_LOAD_SUCCESS");
				// PtoS and Avatar skip the general IDE-loaded event. For the same two types,
				// _isSb3Ready is not raised at the end.
				if (_pythonComminInfo.ideType != PythonSoftIdeType.PtoS && _pythonComminInfo.ideType != PythonSoftIdeType.Avatar)
				{
					Facade.SendNotification("EVT_IDE_LOAD_SUCCESS");
				}

				if (!_pythonComminInfo.isTeacherMode)
				{
					PythonSoftInitClassView();
				}
				_classViewCom.visible = !_pythonComminInfo.isTeacherMode;

				await CheckBoard();
				if (!_pythonComminInfo.isTeacherMode && _courseProxy.CurQuestion?.template is CodeQuestionTemplate codeQuestionTemplate)
				{
					codeQuestionTemplate.LoadFinish = true;
				}

				// Records the workspace directory hash as it stands once loading has finished.
				_workspaceHash = FileSystemOperationUtils.GetDirectoryHashString(ProjectPath + workspace);
				// Hands ConditionCheck the readiness test, a limit of 180f, and a callback. Once
				// run, the callback hooks scene jumping, tells a code question template it has
				// appeared, and sends CMD_IDE_READY.
				ConditionCheck(() => CheckIdeIsReady(), 180f, () =>
				{
					if (_courseProxy.CurQuestion?.template is CodeQuestionTemplate codeQuestionTemplateStep)
					{
						_courseProxy.LearningProxy.offlineClassData.JumpToSceneAction = Jump2Scene;
						codeQuestionTemplateStep.OnQuestionViewAppear();
					}
					Facade.SendNotification("CMD_IDE_READY");
				});

                OnAiDogRegister();
                OnHardwareDownloadRegister();

                _isIdeRegisterReady = true;
				if (_pythonComminInfo.ideType != PythonSoftIdeType.PtoS && _pythonComminInfo.ideType != PythonSoftIdeType.Avatar)
				{
					_isSb3Ready = true;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError($"[PythonMortonSoftViewController]--message--{ex.StackTrace}{ex.Message}");
				// Outside the InIDE status, or for an IDE_LOAD_EXCEPTION message, the screen quits
				// at once without a dialog.
				if (_appProxy.Status != AppStatus.InIDE || ex.Message == "IDE_LOAD_EXCEPTION")
				{
					Facade.SendNotification("IDE_QUIT_FROM_ERR");
					Debug.LogError("onregister IDE退出 完成 -- 非IDE状态，不弹提示框");
					return;
				}
				var r = await UIModule.MsgBox("提示", "加载数据出现错误，请重新进入课程", default(MsgBoxType), "ideLoadErr", null);
				// It quits only when the dialog returns 0. Any other result leaves the screen in
				// place.
				if (r == 0)
				{
					Facade.SendNotification("IDE_QUIT_FROM_ERR");
					Debug.LogError(" onregister IDE退出 完成 ");
				}
			}
		}
	}
}
