/*
 * Adapts the Scratch editor controller to normal course chapters. Quitting with a finishing action
 * fetches the project bytes, then sends a submit-homework or chapter-complete notification. Manual
 * saves upload the project as a draft, and the shared _saving and _closing flags keep saves and
 * menu actions from overlapping. Choosing a chapter from the scene menu quits the IDE first and
 * then starts that chapter.
 */
using System;
using FairyGUI;
using LitJson;
using Newtonsoft.Json;
using PureMVC.Interfaces;
using Scripts.Application;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix {
	public class ScratchNormalViewController : ScratchViewController {
		/// <summary>
		/// The list is empty, so this controller adds no notification names of its own.
		/// </summary>
		private static readonly string[] notificationInterests = new string[] {
		};

		public ScratchNormalViewController(GComponent view, VeryMediator mediator) : base(view, mediator) { }

		public override void OnCreate() {
			base.OnCreate();
		}

		public override void OnRegister(object[] args) {
			base.OnRegister(args);
		}

		public override void OnRemove() {
			base.OnRemove();
		}

		public override string[] ListNotificationInterests() {
			return notificationInterests;
		}

		public override void HandleNotification(INotification notification) {
			base.HandleNotification(notification);
		}

		protected override async FSTask ExitCourseAsync() {
			await base.ExitCourseAsync();
			VeryFacade.Instance.NavigateBack();
		}
		
		public override async FSTask QuitIDE(ScratchExitAction backAction, bool isSkip = false, bool retry = false) {
			await base.QuitIDE(backAction, isSkip, false);
			// None and BackFromViewHomework leave without fetching or submitting anything.
			if (backAction != ScratchExitAction.None && backAction != ScratchExitAction.BackFromViewHomework) {
				ShowWait("正在提交\n请稍候...");
				try {
					byte[] sb3Data = await ScratchIDEProxy.GetSb3Data();
					// A null result keeps whatever _lastHomework already held.
					if (sb3Data != null) {
						_lastHomework = sb3Data;
					}
				}
				catch (Exception e) {
					// Both flags are reset so that a later quit or save can run, and no
					// notification is sent after the failure.
					_closing = false;
					_saving = false;
					ShowNetFail();
					return;
				}

				// Any other action here, such as BackFromQuestion, reports the chapter complete
				// with true.
				if (backAction == ScratchExitAction.FinishHomework) {
					Facade.SendNotification("CMD_SUBMIT_HOMEWORK");
				}
				else {
					Facade.SendNotification("CMD_CHAPTER_COMPLETE", true);
				}
			}
		}
		/// <summary>
		/// Returns true only when the project bytes are non-empty, the upload yields a URL and the
		/// post leaves errorCode at 0. The empty-data and upload failures are tracked as 20001, and
		/// a post failure as 20030.
		/// </summary>
		private async FSTask<bool> SaveDraftAsync()
		{
			var scratch2DProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
			var appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
			var webApi = WebAPI.Instance;
			var sb3Byte = await ScratchIDEProxy.GetSb3Data();
			if (sb3Byte == null || sb3Byte.Length == 0)
			{
				scratch2DProxy.TrackTechKeyPointChapterError(20001,
					"SaveDraft sb3Data invalid", "");
				HotLog.Error("SaveDraft sb3Data invalid");
				return false;
			}
			var uploadUrl = await webApi.UploadToOss(appProxy.UserId, sb3Byte, ".sb3", "sb2", MultiCdnUpload.SceneId.Project, null, null, "");
			if (!string.IsNullOrEmpty(uploadUrl))
			{
				HotLog.Debug("SaveDraft sb3 success, url is " + uploadUrl);
				var requestBody = scratch2DProxy.FillSaveFileDataBody(uploadUrl, "DRAFT",appProxy.UserId);
				await webApi.PostHomework(requestBody);
				// The post's result is read back from the shared WebAPI instance, not from a
				// return value.
				if (webApi.errorCode != 0)
				{
					HotLog.Error("SaveDraft Failed with errCode " + webApi.errorCode);
					scratch2DProxy.TrackTechKeyPointChapterError(20030,
						"PostHomework errorCode " + webApi.errorCode, "");
					return false;
				}
				return true;
			}
			scratch2DProxy.TrackTechKeyPointChapterError(20001,
				"SaveDraft upload sb3Data failed", "");
			HotLog.Error("SaveDraft sb3 failed, uploadurl is null");
			return false;
		}

		protected override async FSTask SaveAsync(bool showWait = true, string eventTypeStr = null, bool showSaveSuccess = true, string fileName = "")
		{
			if (eventTypeStr == "AutoSave")
			{
				return;
			}
			// Only a silent save is dropped while another save is running; a save that shows the
			// wait message still proceeds.
			if (_saving && !showWait)
			{
				return;
			}
			_saving = true;
			if(showWait)ShowWait("正在保存\n请稍候...");
			bool saveSuccessed;
			// Exceptions count as a failed save, so _saving is always cleared below.
			try {
				saveSuccessed = await SaveDraftAsync();
			}
			catch (Exception e) {
				HotLog.Error("SaveDraft exception " + e);
				saveSuccessed = false;
			}
			if (showWait)
			{
				if (saveSuccessed)ShowNotify("保存成功");
				else ShowNotify("保存失败");
			}
			_saving = false;
		}
		
		protected override async void ShowSceneMenuAsync() {
			if (_appProxy.isInLiveCourse && _appProxy.isStudent) {
				Facade.ShowHint("直播课中无法选关");
				return;
			}

			if (_closing) {
				return;
			}
			
			if (parentGuide.visible) {
				return;
			}

			Facade.SendNotification("CLOSE_IM_VIEW");
			int chapterId = await Facade.ShowWindowAsync("PopupScratchJumpScene.Main");
			var scratch2DProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
			var chaptersData = scratch2DProxy.ChaptersData;
			// If the chosen id matches no chapter, nothing further happens.
			foreach (var chapter in chaptersData.chapters) {
				if (chapterId == chapter.id) {
					// BackFromQuestion fetches the project and sends CMD_CHAPTER_COMPLETE before
					// the new chapter is started.
					await QuitIDE(ScratchExitAction.BackFromQuestion);
					Facade.SendNotification("CMD_START_CHAPTER", chapter);
					break;
				}
			}
		}
		
	}
}
