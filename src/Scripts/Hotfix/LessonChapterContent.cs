/*
 * Fills a FairyGUI popup panel for one lesson unit with a title, an avatar, an optional homework
 * card and a list whose rows are a live bar, section headings and chapter rows. SetContent reads
 * the LessonProxy model and builds _itemsData in display order: the live row, then class chapters
 * under one heading, then practice chapters under another. Setting numItems then makes the list
 * call GetListItemResource to pick each row's template and OnFillItem to fill it. SetStatus shows
 * placeholder rows while the request is pending or has failed. The owner must call OnUpdate every
 * frame; once a second it rebuilds the panel when a live class appears, or pushes new data into
 * the existing live bar. Clicks on chapter rows and on the homework card hand off to the proxies
 * and hide the window.
 */
using System.Collections.Generic;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
	class LessonChapterContent : StatusItem
	{
		const string TAG = "LessonChapterContent";
		
		private FairyGUI.GTextField titleText;
		private FairyGUI.GList chapterList;
		private FairyGUI.GButton iconLoader;
		private FairyGUI.Window window;
		private LessonChapters model;
		private LessonProxy proxy;
		private FairyGUI.Controller liveUnitCtrl;
		/// <summary>
		/// Frame time in seconds accumulated by UpdateOneSecond; it keeps the remainder past each
		/// second so the ticks don't drift.
		/// </summary>
		private float _oneSecondTimer = 0;

		/// <summary>
		/// Set by OnFillItem when it renders the live row and reset to null by SetContent;
		/// UpdateOneSecond treats null as "no live row yet" and rebuilds the whole panel.
		/// </summary>
		private ServiceLiveBar _serviceLiveBar;

		// 大板作品item
		private FairyGUI.GComponent _homeworkCom;

		// 是否正在动画播放
		private bool _isAnimating;

		/// <summary>
		/// Row model for the list, index-aligned with list positions; GetListItemResource and
		/// OnFillItem both index it directly, so it must be rebuilt before numItems changes.
		/// </summary>
		private List<ItemData> _itemsData = new List<ItemData>();

		public LessonChapterContent(FairyGUI.Window window, FairyGUI.GComponent root) : base(root)
		{
			this.window = window;
			this.titleText = root.GetChild("name").asTextField;
			this.chapterList = root.GetChild("listCom").asCom.GetChild("list").asList;
			this.iconLoader = root.GetChild("icon").asButton;
			this.chapterList.foldInvisibleItems = true;
			this.chapterList.itemRenderer = OnFillItem;
			this.chapterList.itemProvider = this.GetListItemResource;

			this.liveUnitCtrl = root.GetController("live");
			this._homeworkCom = root.GetChild("homework").asCom;
		}

		/// <summary>
		/// Picks the template URL for a row from its type. Indexes past the end of _itemsData, such
		/// as the two placeholder rows set by SetStatus before any data exists, fall back to the
		/// plain chapter item, and so do unknown types.
		/// </summary>
		private string GetListItemResource(int index)
		{
			if (index >= _itemsData.Count)
				return "ui://Universal/LessonChapterItem";
			var itemData = _itemsData[index];
			if (itemData.itemType == ItemType.LIVE)
				return "ui://Universal/HomepageLiveBar";
			else if (itemData.itemType == ItemType.NORMAL)
				return "ui://Universal/LessonChapterItem";
			else if (itemData.itemType == ItemType.TITLE)
				return "ui://Universal/LessonChapterItemTitle";
			else
				return "ui://Universal/LessonChapterItem";
		}

		public override void SetStatus(PureMVC.Interfaces.IProxy proxy, RequestTask.Status status)
		{
			base.SetStatus(proxy, status);
			// Only the pending (Activated) and Failed states reset the view; any other state
			// leaves the current rows untouched.
			if (status == RequestTask.Status.Activated || status == RequestTask.Status.Failed)
			{
				this._homeworkCom.visible = false;
				// Two placeholder rows while loading or after failure; OnFillItem only fills real
				// data on Success, and rows beyond _itemsData use the default chapter template.
				this.chapterList.numItems = 2;
			}
		}

		protected override void SetContent(PureMVC.Interfaces.IProxy proxy)
		{
			base.SetContent(proxy);

			// The data is read from the LessonProxy registered in the facade rather than from the
			// proxy argument, so SetContent(null) from UpdateOneSecond still works.
			this.proxy = this.Facade.RetrieveProxy("LessonProxy") as LessonProxy;
			this.model = this.proxy.model.Get<LessonChapters>();
			UnitItemMoton cfg = this.model.unitCfg;
			string className = cfg.ClassCenterName;
			this.titleText.text = Scripts.Hotfix.UniversalUtils.GetConstrainedString(className, 60);

			// Resets per-build state: OnFillItem recreates the live bar, and clearing _isAnimating
			// lets one practice row start its animation again.
			_serviceLiveBar = null;
			this._isAnimating = false;
			this._itemsData.Clear();
			
			// The live row goes first, and only when the model returns service-live info for this
			// unit's template, level and sequence.
			var liveClassInfo = this.proxy.model.GetServiceLive(cfg.templateId, cfg.courseLevel, cfg.sequence);
			if (liveClassInfo != null) {
				_itemsData.Add(new ItemData(ItemType.LIVE, liveClassInfo));
			}

			List<ItemData> classContents = new List<ItemData>();
			List<ItemData> practiceContents = new List<ItemData>();

			foreach (var item in model.chapters)
			{
				classContents.Add(new ItemData(ItemType.NORMAL, item));
			}

			List<MortonUnitChapter> chapters = cfg?.detailInfo?.GetPracticeChapters();
			// Practice chapters come from the unit detail, filtered by the proxy; the
			// null-conditionals pass null through when the detail is missing, and a null result
			// adds no practice rows.
			List<MortonUnitChapter> practiceChapters = this.proxy.GetValidPracticeChapters(cfg?.lessonLevelUnitData, chapters);

			if (practiceChapters != null)
			{
				foreach (var item in practiceChapters)
				{
					practiceContents.Add(new ItemData(ItemType.NORMAL, item));
				}
			}

			// Each group gets a TITLE row only when it has entries, and the row's data string
			// later selects the page of the title item's type controller. Example: a live class, 4
			// class chapters and no practice chapters give 1 live + 1 title + 4 rows = 6 items.
			if (classContents.Count > 0)
			{
				_itemsData.Add(new ItemData(ItemType.TITLE, "kcnr"));
				_itemsData.AddRange(classContents);
			}

			if (practiceContents.Count > 0)
			{
				_itemsData.Add(new ItemData(ItemType.TITLE, "khlx"));
				_itemsData.AddRange(practiceContents);
			}

			// Dropping to 0 first removes every existing row, so each row is recreated from the
			// template GetListItemResource now picks. Otherwise rows kept from the previous build,
			// such as the two placeholders, could keep a template that doesn't match their type.
			this.chapterList.numItems = 0;
			this.chapterList.numItems = _itemsData.Count;
			if (!string.IsNullOrEmpty(cfg.avatar))
            {
				var loadUrl = cfg.avatar;
				// A remote avatar is resized to 360x264 and given a "_mistake" suffix; without
				// one, a bundled default is chosen by whether the unit is live.
				this.iconLoader.icon = WebAPI.AddHttpPrefixWithResize(loadUrl, 360, 264) + "_mistake";
			} else
            {
				this.iconLoader.icon = cfg.lessonLevelUnitData.unitInfo.isLive ? "ui://Universal/defaultLiveAvatar" 
					                                                        : "ui://Universal/default avatar";
            }
			// Dragging is enabled only above 3 rows, and title and live rows count toward that.
			this.chapterList.scrollPane.touchEffect = (this.chapterList.numItems > 3);
			var unitInfo = cfg.lessonLevelUnitData.unitInfo;
			// The live page is selected only for live units whose live chapter is not ignored.
			this.liveUnitCtrl.SetSelectedPage((unitInfo.isLive && !unitInfo.liveStreamChapterIgnore) ? "true" : "false");
			// This has to run before the height calculation below, which reads the homework card's
			// visibility.
			this.RenderHomeworkItem();
			this.chapterList.ResizeToFit();
			if (!this._homeworkCom.visible)
            {
				// The panel is the content height plus 100, clamped to [538, 740] without the
				// homework card or [647, 740] with it. For example, content of 500 without the
				// card gives max(600, 538) = 600, then min(600, 740) = 600.
				float maxHeight = System.Math.Max(this.chapterList.scrollPane.contentHeight + 100, 538);
				this.root.height = System.Math.Min(maxHeight, 740);
			} else
            {
				float maxHeight = System.Math.Max(this.chapterList.scrollPane.contentHeight + 100, 647);
				this.root.height = System.Math.Min(maxHeight, 740);
			}
			// The viewport is the panel minus the same 100, so it is at most 640 and taller
			// content scrolls.
			this.chapterList.viewHeight = this.root.height - 100;
		}

		/// <summary>
		/// 添加&渲染大板相关作品item
		/// </summary>
		private void RenderHomeworkItem()
        {
			var unitData = this.model.unitCfg.lessonLevelUnitData;
			// The card shows only for finished units that have homework and whose custom labels
			// don't include the 3D-programming tag.
			this._homeworkCom.visible = (
				unitData.unitProgress.IsFinished() && 
				unitData.unitInfo.hasHomework && 
				!model.unitCfg.detailInfo.customLabels.Contains("3D编程"));
			if (this._homeworkCom.visible)
            {
				var typeCtrl = this._homeworkCom.GetController("type");
				typeCtrl.SetSelectedPage("HOMEWORK");
				this._homeworkCom.onClick.Set(OnClickHomeworkItem);
				var stateCtrl = this._homeworkCom.GetController("state");
				// States are applied in order of precedence: locked by default, normal once work
				// is committed or the detail's commit count is positive, and finish once the work
				// is corrected or commented, which overrides normal.
				stateCtrl.SetSelectedPage("locked");
				if (unitData.unitHomework.isCommitted || this.model.unitCfg.detailInfo.commitHomeworkCount > 0)
				{
					stateCtrl.SetSelectedPage("normal");
				}
				if (unitData.unitHomework.isCorrect || this.model.unitCfg.detailInfo.commentFlag > 0)
				{
					stateCtrl.SetSelectedPage("finish");
				}
			}
		}

		/// <summary>
		/// Rows are reused, so the animation and rotation are reset first and each branch rewrites
		/// the controllers it uses. Before Success only the status controller is set, which is how
		/// the placeholder rows render.
		/// </summary>
		void OnFillItem(int index, FairyGUI.GObject item)
		{
			item.asCom.GetTransition("ani")?.Stop();
			item.rotation = 0;
			var statusCtrl = item.asCom.GetController("status");
			SetStatus(statusCtrl, this.proxy, this.status);
			if (this.status == RequestTask.Status.Success)
			{
				var stateCtrl = item.asCom.GetController("state");
				var typeCtrl = item.asCom.GetController("type");
				var itemData = _itemsData[index];
				if (itemData.itemType == ItemType.TITLE)
                {
					// A title row stores its page name as data, so the type controller selects the
					// heading by that string.
					item.asCom.GetController("type").SetSelectedPage((string)itemData.data);
				}
				else if (itemData.itemType == ItemType.LIVE)
                {
					var live = itemData.data as LiveClassInfo;
					// A new ServiceLiveBar replaces _serviceLiveBar each time the live row is
					// filled, and the live's course info is stamped with this unit's class and
					// unit ids.
					this._serviceLiveBar = new ServiceLiveBar(live, item);
					this._serviceLiveBar.unitInfo = this.model.unitCfg;
					live.courseInfo.classId = model.unitCfg.classId;
					live.courseInfo.unitId = model.unitCfg.unitId;
				}
				else if (itemData.itemType == ItemType.NORMAL)
                {
					var data = itemData.data as MortonUnitChapter;
					// item.data keeps the chapter so OnClickChapterItem can read it back from the
					// event sender.
					item.data = data;
					item.asCom.GetChild("name").asTextField.text = data.name;
					typeCtrl.SetSelectedPage(data.itemType.ToString());
					// Hidden chapters fold out of the layout because foldInvisibleItems is set in
					// the constructor; they get no state and no click handler.
					item.visible = (data.hide == false);
					if (item.visible)
                    {
						if (!data.unlocked)
						{
							stateCtrl.SetSelectedPage("locked");
						}
						else
						{
							var lessonLevelUnitData = this.model.unitCfg.lessonLevelUnitData;
							// For non-live chapters, "ended" takes priority over "finished". A
							// normal chapter's label is then refined below by the live-ignore rule
							// and the practice rules.
							if (data.itemType != ChapterLearningType.LIVE_STREAMING)
							{
								if (data.ended)
								{
									stateCtrl.SetSelectedPage("finish");
									item.asCom.GetChild("stateTxt").asTextField.text = "已结束";
								}
								else
								{
									stateCtrl.SetSelectedPage(data.finished ? "finish" : "normal");
									if (stateCtrl.selectedPage == "finish")
									{
										item.asCom.GetChild("stateTxt").asTextField.text = "已完成";
									}
									if (stateCtrl.selectedPage == "normal")
									{
										item.asCom.GetChild("stateTxt").asTextField.text = "继续";
										// When the live chapter is ignored, a chapter with no
										// progress record or a zero begin time shows the start
										// label instead of "continue".
										if (lessonLevelUnitData.unitInfo.liveStreamChapterIgnore)
                                        {
											//无直播 显示开始学习
											var tabHours = (this.Facade.RetrieveProxy("LessonProxy") as LessonProxy)
																						.model.GetUnitChapterProgress(lessonLevelUnitData.unitUser.unitId)
																						?.GetChapterEndTime(data.id);
											if (tabHours == null || tabHours.chapterBeginTime == 0)
                                            {
												item.asCom.GetChild("stateTxt").asTextField.text = "开始学习";
											}
										}
									}
									// Practice rows override the label, using the match wording
									// for OJ_MATCH. On mobile, chapters set to open in the system
									// browser instead get a label pointing to the desktop.
									if (stateCtrl.selectedPage == "normal" && data.itemType == ChapterLearningType.PRACTICE_AFTER_CLASS)
                                    {
										item.asCom.GetChild("stateTxt").asTextField.text = "去练习";
										if (data.refBusinessType == RefBusinessType.OJ_MATCH)
										{
											item.asCom.GetChild("stateTxt").asTextField.text = "去比赛";
										}
										if (UnityEngine.Application.isMobilePlatform && data.refBusiness.refOpenType == RefBusinessOpenType.SYSTEM_BROWSER)
                                        {
											var toast = "去电脑端练习";
											if (data.refBusinessType == RefBusinessType.OJ_MATCH)
                                            {
												toast = "去电脑端完成";
											}
											item.asCom.GetChild("stateTxt").asTextField.text = toast;
										}
									}
								}

							}
							else
							{
								// A live-streaming chapter resolves in order: finished, then
								// liveFinish when live is ignored, then liveUploading while there
								// is no record URL, otherwise normal.
								if (data.finished)
								{
									stateCtrl.SetSelectedPage("finish");
								}
								else if (lessonLevelUnitData.unitInfo.liveStreamChapterIgnore)
								{
									// 客户不上直播课
									stateCtrl.SetSelectedPage("liveFinish");
								}
								else if (string.IsNullOrEmpty(lessonLevelUnitData.unitLive.liveInfo.recordUrl))
								{
									stateCtrl.SetSelectedPage("liveUploading");
								}
								else
								{
									stateCtrl.SetSelectedPage("normal");
								}
							}
						}

						// liveUploading and liveFinish count as non-playable; the looping
						// animation runs only for unlocked, unfinished, non-practice chapters in
						// any other state.
						bool isLiveMode = stateCtrl.selectedPage != "liveUploading" && stateCtrl.selectedPage != "liveFinish";
						if (data.itemType != ChapterLearningType.PRACTICE_AFTER_CLASS && data.unlocked && !data.finished && isLiveMode)
						{
							item.asCom.GetTransition("ani").Play(-1, 0, null);
						}
						else
						{
							item.asCom.GetTransition("ani").Stop();
						}
						// Practice rows animate only when unlocked, unfinished and not ended, and
						// _isAnimating limits this to the first such row filled per SetContent.
						if (data.itemType == ChapterLearningType.PRACTICE_AFTER_CLASS && data.unlocked && !data.finished && !data.ended)
                        {
							if (!this._isAnimating)
							{
								this._isAnimating = true;
								item.asCom.GetTransition("ani").Play(-1, 0, null);
							}
						}
						// Set replaces any earlier handler, so reused rows don't stack clicks.
						item.onClick.Set(OnClickChapterItem);
					}
				}
			}
		}
		
		/// <summary>
		/// With no committed homework this only shows a hint. Otherwise it hides this window, opens
		/// the unit's homework through AppProxy and tracks the click with the chapter popup
		/// mediator's live info.
		/// </summary>
		void OnClickHomeworkItem()
        {
			HotLog.LogTrack(TAG, "OnClickHomeworkItem");
			var unitData = this.model.unitCfg.lessonLevelUnitData;

			if (this.model.unitCfg.detailInfo.commitHomeworkCount == 0 && !unitData.unitHomework.isCommitted)
			{
				Facade.ShowHint("无作品", false);
			}
			else
            {
				window.Hide();
				AppProxy appProxy = this.Facade.RetrieveProxy("AppProxy") as AppProxy;
				appProxy.ShowHomework(
					this.model.unitCfg.unitId, 
					this.model.unitCfg.classId, 
					this.model.unitCfg.categoryId,
					this.model.unitCfg.subjectId,
					this.model.unitCfg,
					-1);
				PopupLessonChapterMediator mediator = (this.Facade.RetrieveMediator("PopupLessonChapterMediator") as PopupLessonChapterMediator);
				Scripts.Hotfix.UniversalEventTrack.TrackCodingLearningClassCardChapterCardClick(this.model.unitCfg, "homework", "homework", mediator.GetLiveClassInfo());
			}
		}

		async void OnClickChapterItem(FairyGUI.EventContext context)
		{
			MortonUnitChapter chapterData = (context.sender as FairyGUI.GObject).data as MortonUnitChapter;
			HotLog.LogTrack(TAG, "OnClickChapterItem, " + chapterData.name);
			// Locked chapters only show a hint, worded differently for practice chapters; a
			// live-streaming chapter whose replay is still being generated is blocked the same
			// way.
			if (!chapterData.unlocked)
			{
				var toast = chapterData.itemType == ChapterLearningType.PRACTICE_AFTER_CLASS ? "完成正课环节后解锁" : "请先完成前面的项目";
				Facade.ShowHint(toast, false);
				return;
			}
			LessonLevelUnitData lessonUnitData = model.unitCfg.lessonLevelUnitData;
			if (chapterData.itemType == ChapterLearningType.LIVE_STREAMING && lessonUnitData.unitLive.liveInfo.IsUploading())
			{
				Facade.ShowHint("回放生成中，请耐心等待", false);
				return;
			}

			// Practice chapters are entered without hiding the window. The tracking type comes
			// from refBusinessType: OJ maps to afterClassContent_OJ, OJ_MATCH to
			// afterClassContent_OJgame and anything else to the typing type.
			if (chapterData.itemType == ChapterLearningType.PRACTICE_AFTER_CLASS)
			{
				proxy.EnterPracticeChapter(model.unitCfg.subjectId, chapterData);
				PopupLessonChapterMediator mediator = (this.Facade.RetrieveMediator("PopupLessonChapterMediator") as PopupLessonChapterMediator);
				var itemType = "afterClassContent_typing";
				switch (chapterData.refBusinessType)
				{
					case RefBusinessType.OJ: itemType = "afterClassContent_OJ"; break;
					case RefBusinessType.OJ_MATCH: itemType = "afterClassContent_OJgame"; break;
					default: itemType = "afterClassContent_typing"; break;
				}
				Scripts.Hotfix.UniversalEventTrack.TrackCodingLearningClassCardChapterCardClick(this.model.unitCfg, chapterData.name, itemType, mediator.GetLiveClassInfo());
			}
			else
			{
				// Alpha 0 marks an entry already in progress, so repeated clicks during the 50 ms
				// delay are ignored.
				if (this.window.contentPane.alpha == 0) return;
				
				proxy.EnterChapter(model.unitCfg, chapterData, model.chapters, false);
				this.window.contentPane.alpha = 0;
				FairyGUI.GRoot.inst.touchable = false;
				// Because the method is async void, control returns to the event loop here; after
				// 50 ms it resumes to hide the window and track the click.
				await FSTask.Delay(50);
				this.window.Hide();
				PopupLessonChapterMediator mediator = (this.Facade.RetrieveMediator("PopupLessonChapterMediator") as PopupLessonChapterMediator);
				Scripts.Hotfix.UniversalEventTrack.TrackCodingLearningClassCardChapterCardClick(this.model.unitCfg, chapterData.name, "course", mediator.GetLiveClassInfo());
			}
		}

		/// <summary>
		/// The owner must call this every frame for the one-second live check to run.
		/// </summary>
		public void OnUpdate()
		{
			this.UpdateOneSecond();
		}

		private void UpdateOneSecond()
		{
			this._oneSecondTimer += UnityEngine.Time.deltaTime;
			if (this._oneSecondTimer > 1)
			{
				// Subtracting 1 keeps the overshoot: 1.02 s leaves 0.02 toward the next tick.
				this._oneSecondTimer -= 1;
				var liveClassInfo = this.proxy.model.GetServiceLive(this.model.unitCfg.templateId, this.model.unitCfg.courseLevel, this.model.unitCfg.sequence);
				if (liveClassInfo != null)
                {
					// No bar means the live class appeared after the last build, so SetContent
					// rebuilds the list to insert the live row. An existing bar is only refreshed
					// when the new info differs.
					if (this._serviceLiveBar == null)
						this.SetContent(null);
					else if (!this._serviceLiveBar.liveClassInfo.Equals(liveClassInfo))
						this._serviceLiveBar.UpdateData(liveClassInfo);
				}
			}
		}
	}
}
