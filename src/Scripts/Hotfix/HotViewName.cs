/*
 * Names the UI views as two-part dotted strings and wires mediator classes into VeryMediator's
 * factory registry. RegisterMediators calls RegisterMediatorFactory for a fixed list of mediator
 * types. That method reads each type's ViewAttribute by reflection and registers a closure under
 * the attribute's Name. Later, the closure builds a fresh mediator, attaches the view component
 * and runs OnCreate. Registration never reads the string constants: each mediator's key comes only
 * from its own attribute. The constants are what other code can pass around as view names.
 */
using System;
using UnityEngine;
using VeryFS.Creation.Runtime;
using VeryFS.Framework;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
namespace Scripts.Hotfix
{
	/// <summary>
	/// UI界面名称
	/// </summary>
	public static class HotViewName
	{
		/// <summary>
		/// Every value has two parts split by a dot. Related views share the suffix (Common, Main,
		/// Morton, PythonIDE and others). The full string, not the field name, is the value a
		/// caller receives.
		/// </summary>
		public const string PopupWebViewBare = "PopupWebViewBare.Common";
		public const string PopupUnlockNewAchievement = "PopupUnlockNewAchievement.Main";
		public const string PopupReadingView = "PopupReading.Morton";
		public const string PopupUpdate = "PopupUpdate.Common";
		public const string PopupChildProtect = "PopupChildProtect.Common";
		public const string PopupParentAgree = "PopupParentAgree.Common";
		/// <summary>
		/// The first part need not match the field name. PopupMortonExam holds PopupExam.Morton,
		/// and the quit and result entries below follow the same pattern.
		/// </summary>
		public const string PopupMortonExam = "PopupExam.Morton";
		public const string PopupMortonExamQuit = "PopupExamQuit.Morton";
		public const string PopupMortonExamResult = "PopupExamResult.Morton";
		public const string PopupMortonExamResult2= "PopupExamResult2.Morton";
		/// <summary>
		/// PopupMortonQuestion holds PopupQuestion.Morton, while PopupQuestion further down holds
		/// PopupQuestion.Main. The two differ only after the dot, so only the full string tells
		/// them apart.
		/// </summary>
		public const string PopupMortonQuestion = "PopupQuestion.Morton";
		public const string PopupImageFeedback = "PopupImageFeedback.Morton";
		public const string PopupVideoFeedback = "PopupVideoFeedback.Morton";
		public const string ConnectMicphone = "ConnectMicphone.Morton";
		public const string ConnectVideo = "ConnectVideo.Morton";
		public const string PopupVideoView = "PopupVideo.Morton";
		public const string PopupSelectLevelView = "PopupSelectLevel.Main";
		public const string PopupTaskTextImgView = "PopupTaskTextImg.Morton";
		public const string PopupPromptImageView = "PopupPromptImageView.Morton";
		public const string PopupLoadingView = "PopupLoading.Common";
		public const string PopupViewImageView = "PopupViewImageView.Common";
		/// <summary>
		/// PopupIMView and PopupIMPCView share the first part PopupIMView and differ only in the IM
		/// versus PCIM suffix.
		/// </summary>
		public const string PopupIMView = "PopupIMView.IM";
		public const string PopupIMPCView = "PopupIMView.PCIM";
		public const string PopupSendImageView = "PopupSendImageView.PCIM";
		public const string PopupEyecareView = "PopupEyecareView.Common";
		public const string PopupCloudView = "PopupCloudView.Common";
		public const string PopupTextView = "PopupTextView.Common";
		public const string PopupUnitFinish = "PopupUnitFinish.Morton";
		public const string PopupUnitFinishPractice = "PopupUnitFinishWithPractice.Morton";
		public const string PopupUnitFinishHighLight = "PopupUnitFinishHighLight.QuestionGold";
		public const string PopupFreeCreationFinish = "PopupFreeCreationFinish.Morton";
		public const string PopupScratchJumpScene = "PopupScratchJumpScene.Main";
		public const string PopupLiveReminderView = "PopupLiveReminder.Main";
		public const string PopupUpload = "PopupUpload.Morton";
		public const string PopupUploadResult = "PopupUploadResult.Morton";
		public const string ExtensionClass = "ExtensionClass.Main";
		public const string CreativeSpace = "CreativeSpace.Main";
		public const string FreeCreationSelectHardware = "PopupSelectHardware.Main";
		public const string FreeCreation = "FreeCreation.Main";
		public const string LiveClassList = "LiveClassList.Main";
		public const string LiveRoom = "LiveRoom.Main";
		public const string LiveRoomSpecial = "LiveRoomSpecial.Main";
		public const string LiveRoomSpecialPad = "LiveRoomSpecialPad.Main";
		public const string LiveRoomPrepare = "LiveRoomPrepare.Main";
		public const string PopupLiveRoomDevice = "PopupLiveRoomDevice.Main";

		public const string LiveRoomSmallClass = "LiveRoomSmallClass.Main";
		public const string LiveRoomSmallClassPad = "LiveRoomSmallClassPad.Main";
		public const string LiveReplaySmallClassPC = "LiveReplaySmallClassPC.Main";
		public const string LiveReplaySmallClassPad = "LiveReplaySmallClassPad.Main";
		public const string LiveRoomBigClassPC = "LiveRoomBigClassPC.Main";
		public const string LiveRoomBigClassPad = "LiveRoomBigClassPad.Main";
		public const string PopupQuestion = "PopupQuestion.Main";

		public const string LiveRoomQuestion = "LiveRoomQuestion.Main";
		public const string PopupQuestionComplete = "PopupQuestionComplete.Main";
		/// <summary>
		/// Field and value differ here: PopupLiveRoomChat holds PopupLiveChat.Main.
		/// </summary>
		public const string PopupLiveRoomChat = "PopupLiveChat.Main";
		public const string LiveRoomAdaptSmallClass = "LiveRoomAdaptSmallClass.Main";
		public const string PopupDeviceCheckSetting = "PopupDeviceCheckSetting.Main";

        public const string PopupLiveReplay = "PopupLiveReplay.Morton";

		/// 高难度编译器
		public const string PopupPythonIDE = "PopupPythonIDE.PythonIDE";
		/// <summary>
		/// Despite their C++ names, the C++ editors in this group use the PythonIDE suffix. The
		/// entries from PopupCppNewCodeIDE on use CppNewIDE instead.
		/// </summary>
		public const string PopupCppHardIDE = "PopupCppHardIDE.PythonIDE";
		public const string PopupBluetoothKeyboardTips = "PopupBluetoothKeyboardTips.PythonIDE";
		public const string PopupCppCodeIDE = "PopupCppCodeIDE.PythonIDE";
		public const string PopupCppNewCodeIDE = "PopupCppNewCodeIDE.CppNewIDE";
		public const string PopupCppNewIDEMsgBox = "PopupCppNewIDEMsgBox.CppNewIDE";
		public const string PopupCppNewHardwareCodeIDE = "PopupCppNewHardwareCodeIDE.CppNewIDE";
        public const string PopupRunError = "PopupRunError.CppNewIDE";
        public const string PopupVirtualCarUI = "PopupVirtualCarUI.CppNewIDE";

        /// 中等难度编译器
        public const string PopupPythonSoftIDE = "PopupPythonSoftIDE.PythonIDE";

		/// 编译器弹窗
		public const string PopupSoftPythonMsgBox = "PopupSoftPythonMsgBox.PythonIDE";
		public const string PopupCppIDEMsgBox = "PopupCppIDEMsgBox.PythonIDE";

		/// 编译器文件管理
		public const string PopupFileSystemTree = "PopupFileSystemTree.PythonIDE";
		public const string PopupFileSystemImageView = "PopupFileSystemImageView.PythonIDE";
		public const string PopupFileSystemAudioView = "PopupFileSystemAudioView.PythonIDE";
		public const string PopupSimpleAudioPlayer = "PopupSimpleAudioPlayer.Common";
		/// <summary>
		/// PopupMistake holds Mistake.Morton, one of the few values whose first part has no Popup
		/// prefix.
		/// </summary>
		public const string PopupMistake = "Mistake.Morton";
		public const string PopupCoinDetail = "PopupCoinDetail.Main";
		public const string ExamPaper = "ExamPaper.Exam";

		public const string ExamPaperList = "PaperList.Exam";
		public const string PlayerCustomUI = "PlayerCustomUI.3DPlayer";
		public const string PopupPhoto = "PopupPhoto.3DPlayer";
		public const string PopupPhotoAvatar = "PopupPhotoAvatar.3DPlayer";
		public const string PopupShopBuy = "PopupShopBuy.3DPlayer";
		public const string PopupMsgboxPortrait = "PopupMsgboxPortrait.3DPlayer";

		/// <summary>
		/// PopupModalLoading holds PopupModalWaiting.Common. PopupLoadingCommon, two lines below,
		/// uses the Exam suffix despite its name.
		/// </summary>
		public const string PopupModalLoading = "PopupModalWaiting.Common";
		public const string PopupContinueExam = "PopupContinueExam.Exam";
		public const string PopupLoadingCommon = "PopupLoadingCommon.Exam";
		public const string PopupExamPaperFinish = "PopupExamPaperFinish.Exam";
		public const string PopupExamPaperAssessFinish = "PopupExamPaperAssessFinish.Exam";
		public const string PopupExamPaperResult = "PopupExamPaperResult.Exam";
		public const string PopupExamPaperHistoryRecord = "PopupExamPaperHistoryRecord.Exam";
		public const string PopupExamPaperVideo = "PopupExamPaperVideo.Exam";
		public const string PopupMyWorks = "PopupMyWorks.Main";	// 主界面
		public const string PopupMyWorksSelectLevelView = "PopupMyWorksSelectLevel.Main";
		public const string PopupLeaveClassRecommendView = "PopupLeaveClassRecommend.Main";
		public const string PopupTreasureBoxView = "PopupTreasureBox.Morton";

		public const string PopupLoadingMultiMain = "PopupLoadingMulti.MultiWindowMain";	// 首次进入AR三合一课程加载界面
        public const string PopupTypewritingWebView = "PopupTypewritingWebView.Common";
		public const string PopupOpenGift = "PopupOpenGift.Main";
		public const string PopupMiniGameView = "PopupMiniGameView.Morton";
		public const string PopupLiveCourseQuiz = "PopupLiveCourseQuiz.MultiWindowMain";
		public const string PopupAttendClassReward = "PopupAttendClassReward.Morton";
		public const string PopupChallengeComplete = "PopupChallengeComplete.Morton";
		public const string PopupLockScreenView = "PopupLockScreen.Main";
		public const string PopupLockNodeView = "PopupLockNode.Main";
		public const string PopupFullH5 = "PopupFullH5.Morton";
        public const string PopupDiyKeyboard = "PopupDiyKeyboard.Main";     // 自定义键盘弹框
		public const string PopupTypingUpgrade = "PopupTypingUpgrade.Universal";
		public const string PopupProgramReading = "PopupProgramReading.Morton";
		public const string PopupCommonCodeLoadingView = "PopupCommonCodeLoading.Common";
		public const string PopupWaitQuestionView = "PopupWaitQuestion.Main";
		public const string PopupLowAgePromptTipView = "PopupLowAgePromptTip.Morton";
		/// <summary>
		/// Three face roll-in views share the FaceRollIn suffix and are told apart by the _Mobile
		/// and _Wifi endings on the first part. PopupScanToExpView also uses this suffix.
		/// </summary>
		public const string PopupFaceRollInView = "PopupFaceRollIn.FaceRollIn";
		public const string PopupScanToExpView = "PopupScanToExp.FaceRollIn";
		public const string PopupFaceRollInViewMobile = "PopupFaceRollIn_Mobile.FaceRollIn";
		public const string PopupDogRunningView = "PopupDogRunning.AIDog";
		public const string PopupGoldRewardView = "PopupGoldReward.QuestionGold";
		public const string PopupFindError = "PopupFindError.FindError";
		/// <summary>
		/// PopupQuickQA sits under the FindError suffix together with PopupFindError.
		/// </summary>
		public const string PopupQuickQA = "PopupQuickQA.FindError";
		public const string PopupGeneGuidePanel = "PopupGeneGuidePanel.Common";
		public const string PopupFaceRollInViewWifi = "PopupFaceRollIn_Wifi.FaceRollIn";

		/// <summary>
		/// Every call below passes no argument, so each type is registered with mutex left at its
		/// default of false. Adding a type here has an effect only if it carries a ViewAttribute.
		/// Without one, RegisterMediatorFactory registers nothing and reports nothing. The string
		/// constants above play no part in this method.
		/// </summary>
		public static void RegisterMediators()
		{
			RegisterMediatorFactory<LoginMediator>();
			RegisterMediatorFactory<MainMediator>();
			RegisterMediatorFactory<ClassCenterMediator2> ();
			RegisterMediatorFactory<UserProfileMediator>();
			RegisterMediatorFactory<PopupUserProfileMediator> ();
			RegisterMediatorFactory<SchoolScheduleMediator> ();
			RegisterMediatorFactory<MortonStageMediator>();
			RegisterMediatorFactory<EditHomeworkMediator>();
			RegisterMediatorFactory<MortonEntryMediator> ();
			RegisterMediatorFactory<BrowerTestMediator>();
			RegisterMediatorFactory<PopupProtocolMediator>();
			RegisterMediatorFactory<PopupSetHeadBoxMediator>();
			RegisterMediatorFactory<PopupSelectStageMediator>();
			RegisterMediatorFactory<PopupScratchJumpSceneMediator>();
			RegisterMediatorFactory<PopupHistoryVideoMediator>();
			RegisterMediatorFactory<PopupWebViewMediator>();
			RegisterMediatorFactory<PopupWebViewBareMediator>();		// WebView
			RegisterMediatorFactory<UnitDetailMediator>();
			RegisterMediatorFactory<PopupAuxiliaryTipMediator>();
			RegisterMediatorFactory<PopupTakePhotoMediator>();
			RegisterMediatorFactory<PopupMortonWaitingMediator>();
			RegisterMediatorFactory<AchievementGroupMediators>();
			RegisterMediatorFactory<AchievementListMediators>();
			RegisterMediatorFactory<PopupQRCodeMediator>();
			RegisterMediatorFactory<PopupIMMediator>();				// IM
			RegisterMediatorFactory<PopupIMPCMediator>();			// IM PC
			RegisterMediatorFactory<PopupViewImageMediator>();
			RegisterMediatorFactory<PopupSendImageMediator>();
			RegisterMediatorFactory<PopupUnlockNewAchievementMediator>();
			RegisterMediatorFactory<PopupSettingsMediator>();
			RegisterMediatorFactory<PopupSettings_PadMediator>();
			RegisterMediatorFactory<PopupDownloadMediator>();
			RegisterMediatorFactory<PopupRecordMediator>();
			RegisterMediatorFactory<PopupRecordDeviceMediator>();
			RegisterMediatorFactory<PopupProgramReadingMediator>();
			RegisterMediatorFactory<PopupUpdateMediator>();
			RegisterMediatorFactory<PopupShareScreenMediator> ();
			RegisterMediatorFactory<PopupLiveClassMediator> ();
			RegisterMediatorFactory<PopupMortonExamMediator>();
			RegisterMediatorFactory<PopupMortonExamQuitMediator>();
			RegisterMediatorFactory<PopupMortonExamResultMediator>();
			RegisterMediatorFactory<PopupMortonExamResult2Mediator>();
			RegisterMediatorFactory<PopupMortonQuestionMediator>();
			RegisterMediatorFactory<PopupSelectLevelMediator>();
			RegisterMediatorFactory<PopupLoadingMediator>();
			RegisterMediatorFactory<PopupEyecareMediator>();
			RegisterMediatorFactory<PopupCloudMediator>();
			RegisterMediatorFactory<PopupImageFeedbackMediator>();
			RegisterMediatorFactory<PopupVideoFeedbackMediator>();
			RegisterMediatorFactory<PopupVideoMediator>();
			RegisterMediatorFactory<PopupPromptImgMediator>();
			RegisterMediatorFactory<PopupVerfyViewMediator>();
			RegisterMediatorFactory<ConnectMicphoneMediator>();
			RegisterMediatorFactory<ConnectVideoMediator>();
			RegisterMediatorFactory<PopupChildProtectMediator>();
			RegisterMediatorFactory<PopupParentAgreeMediator>();
			RegisterMediatorFactory<PopupPrivacyMediator>();
			RegisterMediatorFactory<PopupLiveReminderMediator>();
			RegisterMediatorFactory<PopupUploadMediator>();
			RegisterMediatorFactory<PopupUploadResultMediator>();
			RegisterMediatorFactory<FreeCreationMediator>();
			RegisterMediatorFactory<LiveClassListMediator>();
			RegisterMediatorFactory<LiveRoomMediator>();
			RegisterMediatorFactory<LiveRoomSpecialMediator>();
			RegisterMediatorFactory<LiveRoomSpecialPadMediator>();
			RegisterMediatorFactory<LiveRoomPrepareMediator>();
			RegisterMediatorFactory<PopupLiveRoomDeviceMediator>();
			RegisterMediatorFactory<LiveChatMediator>();
			RegisterMediatorFactory<LiveOverlayMediator>();
			RegisterMediatorFactory<LiveOverlaySpedialMediator>();
			RegisterMediatorFactory<PopupQuestionMediator>();
			RegisterMediatorFactory<PopupQuestionCompleteMediator>();
			RegisterMediatorFactory<LiveRoomQuestionMediator>();
			RegisterMediatorFactory<PopupChatMediator>();

			RegisterMediatorFactory<LiveRoomSmallClassMediator> ();
			RegisterMediatorFactory<LiveRoomSmallClassPadMediator> ();
			RegisterMediatorFactory<LiveReplaySmallClassPCMediator> ();
			RegisterMediatorFactory<LiveReplaySmallClassPadMediator>();
			RegisterMediatorFactory<LiveReplayVideoShowDragPCMediator>();
			RegisterMediatorFactory<LiveReplayVideoShowDragPadMediator>();
			RegisterMediatorFactory<LiveRoomBigClassMediatorPCMediator> ();
			RegisterMediatorFactory<LiveRoomBigClassMediatorPadMediator> ();
			RegisterMediatorFactory<LiveRoomVideoShowDragPCMediator>();
			RegisterMediatorFactory<LiveRoomVideoShowDragPadMediator>();
			RegisterMediatorFactory<LiveRoomVideoShowDragAdaptMediator>();
			RegisterMediatorFactory<LiveRoomVideoShowDragBigClassPCMediator>();
			RegisterMediatorFactory<LiveRoomVideoShowDragBigClassPadMediator>();
			// In a type-argument position, C# resolves a simple name only against types.
			// LiveRoomAdaptSmallClass here is therefore the mediator class, not the string
			// constant of the same name declared above.
			RegisterMediatorFactory<LiveRoomAdaptSmallClass>();
			RegisterMediatorFactory<PopupDeviceCheckSettingMediator>();

			RegisterMediatorFactory<LiveRoomBigClassPCFakeSpeechMediator>();
			RegisterMediatorFactory<LiveRoomBigClassPadFakeSpeechMediator>();
			RegisterMediatorFactory<LiveReplayPCFakeSpeechMediator> ();
			RegisterMediatorFactory<LiveReplayPadFakeSpeechMediator> ();

			RegisterMediatorFactory<ExtensionClassMediator>();
			RegisterMediatorFactory<CreativeSpaceMediator>();
            RegisterMediatorFactory<PopupLiveReplayMediator>();
            RegisterMediatorFactory<PopupPythonIDEMediator>();
			RegisterMediatorFactory<PopupBluetoothKeyboardTipsMediator>();
			RegisterMediatorFactory<PopupPythonIDESoftMediator>();
			RegisterMediatorFactory<PopupCppCodeIDEMediator>();
			RegisterMediatorFactory<PopupCppNewCodeIDEMediator>();
			RegisterMediatorFactory<PopupCppHardIDEMediator>();
			RegisterMediatorFactory<PopupPythonIDESoftMsgBoxMediator>();
			RegisterMediatorFactory<PopupCppIDEMsgBoxMediator>();
			RegisterMediatorFactory<PopupNewCppIDEMsgBoxMediator>();
            // PopupVirtualCarUI and PopupRunError name mediator classes here. The same-named
            // string constants above are fields, and type lookup does not consider them.
            RegisterMediatorFactory<PopupVirtualCarUI>();
            RegisterMediatorFactory<PopupRunError>();
			RegisterMediatorFactory<PopupCppNewHardwareIDEMediator> ();
			RegisterMediatorFactory<PopupAgreementMediator> ();
			RegisterMediatorFactory<PopupMainProtocolMediator> ();
			RegisterMediatorFactory<PopupmemberShipMediator> ();
			RegisterMediatorFactory<Popup3DSettingsMediator>();

			// Types without a Mediator suffix compile here only because the where clause still
			// requires them to derive from VeryMediator and have a public parameterless
			// constructor.
			RegisterMediatorFactory<PopupMortonMistake>();
			// PopupMyWorks resolves to the mediator class, not the PopupMyWorks string constant,
			// for the same type-lookup reason.
			RegisterMediatorFactory<PopupMyWorks>();		//主界面
			RegisterMediatorFactory<PopupMyWorksSelectLevelMediator>();
			RegisterMediatorFactory<PopupLeaveClassRecommendMediator>();
			RegisterMediatorFactory<PopupBuyRoleMediator>();
			RegisterMediatorFactory<PopupUnlockCharacterMediator>();
			RegisterMediatorFactory<PopupCoinDetailMediator>();
			RegisterMediatorFactory<PopupShopGuideMediator>();
			RegisterMediatorFactory<PopupHardwareActionMediator>();
			RegisterMediatorFactory<PopupNewHardwareActionMediator>();
			RegisterMediatorFactory<PopupHardwareCompileTipMediator>();
			RegisterMediatorFactory<PopupIDEExtend3Mediator>();
			RegisterMediatorFactory<PopupIDERoleImage3Mediator>();
			RegisterMediatorFactory<PopupTextViewMediator>();
			RegisterMediatorFactory<PopupTreasureBoxMediator>();
			RegisterMediatorFactory<PopupFileSystemTreeMediator>();
			RegisterMediatorFactory<PopupFileSystemImageViewMediator>();
			RegisterMediatorFactory<PopupWechatLoginMediator>();
            RegisterMediatorFactory<PopupTypewritingWebViewMediator>();
			RegisterMediatorFactory<PopupLoadingMultiMainMediator>();

			RegisterMediatorFactory<PopupSelectHardwareMediator>();
			RegisterMediatorFactory<PopupClickRunNoticeMediator>();
			RegisterMediatorFactory<PopupHardwareWifiConnectMediator>();
			RegisterMediatorFactory<PopupIDEOptionEditorMediator>();
			RegisterMediatorFactory<PopupIDEOptionWhiteEditorMediator>();
			RegisterMediatorFactory<PopupOpenGiftMediator>();
			RegisterMediatorFactory<PopupLiveCourseQuizMediator>();
			RegisterMediatorFactory<PopupAttendClassRewardMediator>();
			RegisterMediatorFactory<PopupChallengeCompleteMediator>();
			RegisterMediatorFactory<PopupFreeCreationFinishMediator>();
			RegisterMediatorFactory<PopupSimpleAudioPlayerMediator>();
			RegisterMediatorFactory<PopupFileSystemAudioPlayerMediator>();
			RegisterMediatorFactory<PopupLockScreenMediator>();
			RegisterMediatorFactory<PopupLockNodeMediator>();
			RegisterMediatorFactory<PopupDiyKeyboardMediator>();
			RegisterMediatorFactory<PopupUnitFinishPracticeMediator>();
			RegisterMediatorFactory<PopupUnitFinishHighLightMediator>();
			RegisterMediatorFactory<PopupLowAgePromptTipMediator>();
			RegisterMediatorFactory<PopupScanToExpMediator>();
			RegisterMediatorFactory<PopupFaceRollInMediator>();
			RegisterMediatorFactory<PopupFaceRollInMobileMediator>();
			RegisterMediatorFactory<PopupDogRunningMediator>();
            RegisterMediatorFactory<PopupFaceRollInWifiMediator>();
			RegisterMediatorFactory<PopupTypingUpgradeMediator>();
			RegisterMediatorFactory<LiveRoomDrawBoardPCMediator>();
			RegisterMediatorFactory<LiveRoomDrawBoardPadMediator>();
			RegisterMediatorFactory<LiveRoomDrawBoardAdaptMediator>();
			RegisterMediatorFactory<PopupCommonCodeLoadingMediator>();
			RegisterMediatorFactory<PopupWaitQuestionMediator>();
			RegisterMediatorFactory<PopupPlayerSettingMediator>();
			RegisterMediatorFactory<PopupWinWebViewMediator>();
			RegisterMediatorFactory<PopupGoldRewardMediator>();
			RegisterMediatorFactory<PopupFindErrorMediator>();
			RegisterMediatorFactory<PopupQuickQAMediator>();
			RegisterMediatorFactory<PopupLocalCCInstallIntroMediator>();
			// PopupGeneGuidePanel is likewise the class, not the string constant of that name.
			RegisterMediatorFactory<PopupGeneGuidePanel>();
		}

		/// <summary>
		/// Builds and registers the factory for one mediator type. Reflection runs once, here at
		/// registration. Each later factory call only constructs and initialises an instance. The
		/// mutex flag is handed through unchanged to VeryMediator.RegisterFactory.
		/// </summary>
		public static void RegisterMediatorFactory<T>(bool mutex = false) where T : VeryMediator, new()
		{
			Type type = typeof(T);
			// inherit is false, so a ViewAttribute placed only on a base class is not seen. Each
			// concrete mediator needs its own.
			var attributes = type.GetCustomAttributes(typeof(ViewAttribute), false);
			// Only the first attribute is used. The array is already filtered to ViewAttribute, so
			// the as-cast cannot turn a present entry into null. Null here means the type has no
			// such attribute.
			var attribute = attributes.Length != 0 ? attributes[0] as ViewAttribute : null;
			// With no attribute, the method returns without registering and without raising an
			// error.
			if (attribute != null)
			{
				// The key is the attribute's Name, not T's class name. An attribute named X.Main
				// registers under X.Main whatever the class is called. Two types whose attributes
				// share a Name would therefore register under one key.
				VeryMediator.RegisterFactory(attribute.Name, (uiObject) =>
				{
					// The new() constraint allows this construction. A fresh instance is created
					// on every factory call, so mediator instances are not reused across views.
					T mediator = new T();
					// ViewComponent is assigned before OnCreate so that OnCreate can already reach
					// the view. Swapping these two lines would run OnCreate before the component
					// from uiObject is attached.
					mediator.ViewComponent = uiObject.Component;
					mediator.OnCreate();
					return mediator;
				}, mutex);
			}
		}
	}
}
