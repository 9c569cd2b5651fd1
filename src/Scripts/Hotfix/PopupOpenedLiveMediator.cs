/*
 * Shows a popup announcing live broadcasts that have started. OnRegister takes the LiveInfo array
 * and page name from its args and narrows the array to course lives when LiveProxy finds any. It
 * then lays the window out as a single card, or as a list filled by OnFillLiveItem. For a single
 * DaBan live it hooks Update into AppModule.onUpdate to refresh a running duration every second;
 * OnRemove unhooks it and clears LiveProxy.ShowingLiveView. Enter buttons hide the window and call
 * EnterLive, which for DaBan lives tries to open the cached unit and otherwise hands the live to
 * LiveProxy. Notifications re-run the layout when lesson detail arrives and close the popup once
 * no opened live remains.
 */
using System;
using Newtonsoft.Json;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupOpenedLiveView.Universal")]
	public class PopupOpenedLiveMediator : VeryMediator
	{
		public override string MediatorName => "PopupOpenedLiveMediator";
		private PopupWindow Window => this.ViewComponent as PopupWindow;

		private FairyGUI.GTextField titleText;
		private FairyGUI.Controller typeCtrl;
		private FairyGUI.GList liveList;
		private LiveInfo[] liveInfos;

		// single
		private FairyGUI.GTextField singleNameText;
		private FairyGUI.GTextField singleTeacherText;
		private FairyGUI.Controller singleLiveTypeCtrl;
		private FairyGUI.Controller liveUnitCtrl;

		private LiveProxy mProxy;
		private HomepageProxy mHomepageProxy;
		private LessonProxy lessonProxy;
		private FairyGUI.GComponent singleRoot;
		private float oneSecondTimer = 0;
		private string pageName;
		/// <summary>
		/// Only these two notification names reach HandleNotification.
		/// </summary>
		private static readonly string[] notificationInterests = new[] {
			"EVT_LESSON_LEVEL_DETAIL_DATA_ACK",
			"EVENT_VIEWTASK_STATUS_CHANGED"
		};

		public override string[] ListNotificationInterests()
		{
			return notificationInterests;
		}

		public override void HandleNotification(INotification notification)
		{
			switch (notification.Name)
			{
				case "EVT_LESSON_LEVEL_DETAIL_DATA_ACK":
					this.HandleLessonDetailAck(notification.Body as LessonLevel);
					break;
				case "EVENT_VIEWTASK_STATUS_CHANGED":
					ViewRequestTask task = notification.Body as ViewRequestTask;
					// Only a homepage live task triggers the check, and the window closes when the
					// homepage proxy no longer reports an opened live.
					if (task is HomepageLiveTask)
					{
						HomepageProxy hpProxy = this.Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
						if (!hpProxy.ExistOpenedLive())
						{
							this.Window.Hide();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Wires child references and buttons once. liveInfos is only set later in OnRegister, so
		/// the single-card enter button reads liveInfos[0] at click time.
		/// </summary>
		public override void OnCreate()
		{
			HotLog.LogTrack(this.MediatorName, "OnCreate");
			FairyGUI.GComponent root = this.Window.contentPane;
			root.GetChild("btnClose").RegisterClick(() =>
			{
				this.Window.Hide();
			});
			typeCtrl = root.GetController("type");
			titleText = root.GetChild("title").asTextField;
			liveUnitCtrl = root.GetController("liveUnit");
			liveList = root.GetChild("list").asCom.GetChild("list").asList;
			liveList.itemRenderer = OnFillLiveItem;

			FairyGUI.GComponent singleCom = root.GetChild("single").asCom;
			singleNameText = singleCom.GetChild("name").asTextField;
			singleTeacherText = singleCom.GetChild("teacher").asTextField;
			singleLiveTypeCtrl = singleCom.GetChild("live").asCom.GetController("type");
			singleCom.GetChild("btnEnter").onClick.Add(() =>
			{
				HotLog.LogTrack(this.MediatorName, "Click 进入直播");
				UniversalEventTrack.TrackCodingLiveTooltipboxButtonClick(pageName, liveInfos[0]);
				this.Window.Hide();
				EnterLive(liveInfos[0]);
			});

			singleRoot = singleCom;
		}


		public override void OnRegister(params object[] args)
		{
			HotLog.LogTrack(this.MediatorName, "OnRegister");
			base.OnRegister(args);
			this.lessonProxy = this.Facade.RetrieveProxy("LessonProxy") as LessonProxy;
			this.mProxy = this.Facade.RetrieveProxy("LiveProxy") as LiveProxy;
			// args[0] must be the LiveInfo array and args[1] the page name.
			this.liveInfos = args[0] as LiveInfo[];
			LiveInfo[] courseLiveInfos = this.mProxy.GetCourseLiveInfos(this.liveInfos);
			// Course lives replace the passed list only when at least one is found; otherwise
			// every passed live is shown.
			if(courseLiveInfos.Length > 0)
            {
				this.liveInfos = courseLiveInfos;
			}
			UpdateContent();
			this.pageName = args[1] as string;
			this.mHomepageProxy = this.Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
			UniversalEventTrack.TrackCodingLiveTooltipboxShow(this.pageName, this.liveInfos);

			// The timer is needed only for the single DaBan card, whose liveDuration field Update
			// writes.
			if (this.liveInfos != null && this.liveInfos.Length == 1 && this.liveInfos[0].btype == eLiveType.DaBan)
			{
				AppModule.onUpdate += Update;
			}

			// Static flag that stays true until OnRemove clears it.
			LiveProxy.ShowingLiveView = true;

			VeryFacade.Instance.SendNotificationImmediately("EVT_LIVE_PopupLiveView");
		}

		public override void OnRemove()
		{
			HotLog.LogTrack(this.MediatorName, "OnRemove");
			base.OnRemove();
			// Removing a delegate that was never added does nothing, so this is correct for every
			// layout.
			AppModule.onUpdate -= Update;
			LiveProxy.ShowingLiveView = false;
		}

		/// <summary>
		/// One live gives a fixed 504x630 single card. Several lives give a list whose height is
		/// the list's top plus its height plus 53 minus one line gap, capped at maxHeight; in that
		/// case the list shrinks and dragging is enabled. Example: top 120, list 400 and gap 10
		/// give 563 when maxHeight is at least 563.
		/// </summary>
		void UpdateContent()
		{
			if (this.liveInfos.Length == 1)
			{
				this.Window.contentPane.size = new Vector2(504f, 630);
				typeCtrl.SetSelectedPage("single");
				LiveInfo liveInfo = this.liveInfos[0];
				singleNameText.text = liveInfo.liveName!;
				singleTeacherText.text = liveInfo.nickName!;
				liveUnitCtrl.SetSelectedPage(liveInfo.btype == eLiveType.DaBan ? "true" : "false");
				FairyGUI.Controller singleNameCtrl = this.singleRoot.GetController("liveUnit");
				singleNameCtrl.SetSelectedPage(liveInfo.btype == eLiveType.DaBan ? "true" : "false");
				FairyGUI.Controller liveCtrl = this.singleRoot.GetChild("live").asCom.GetController("live");
				liveCtrl.SetSelectedPage(liveInfo.btype == eLiveType.DaBan ? "true" : "false");
				// A non-DaBan live picks its type page from the lower-cased enum name and uses a
				// fixed icon; a DaBan live loads the unit name and avatar from its first course,
				// if any.
				if (liveInfo.btype != eLiveType.DaBan)
				{
					singleLiveTypeCtrl.SetSelectedPage(liveInfo.btype.ToString().ToLower()!);
					titleText.text = "你有直播开播啦~";
					this.singleRoot.GetChildByPath("live.icon").asLoader.url = "ui://Universal/Group 26088266";
				}
				else
				{
					titleText.text = "直播课程开始啦～";
					LiveCourse liveCourse = liveInfo.courses != null && liveInfo.courses.Length > 0 ? liveInfo.courses[0] : null;
					this.FillUnitNameAndAvatar(liveCourse, this.singleNameText, this.singleRoot.GetChildByPath("live.icon").asLoader);
				}
			}
			else
			{
				typeCtrl.SetSelectedPage("list");
				liveList.numItems = liveInfos.Length;
				liveList.ResizeToFit();
				titleText.text = $"你有{liveInfos.Length}个直播开播啦~";
				this.Window.contentPane.width = 614;
				float height = this.liveList.parent.y + this.liveList.height + 53 - this.liveList.lineGap;
				this.liveList.scrollPane.touchEffect = (height > this.Window.contentPane.maxHeight);
				if (height > this.Window.contentPane.maxHeight)
				{
					this.liveList.height = this.Window.contentPane.maxHeight - this.liveList.parent.y;
				}
				this.Window.contentPane.height = height > this.Window.contentPane.maxHeight ? this.Window.contentPane.maxHeight : height;
			}
			this.Window.contentPane.Center();
		}

		/// <summary>
		/// Rows are rendered from liveInfos by index, and the isLast controller marks the final
		/// row. onClick.Set replaces the previous handler on reused rows, and each lambda captures
		/// its own liveInfo.
		/// </summary>
		void OnFillLiveItem(int index, FairyGUI.GObject obj)
		{
			LiveInfo liveInfo = liveInfos[index];
			FairyGUI.GComponent item = obj.asCom;
			FairyGUI.GComponent liveCom = item.GetChild("live").asCom;
			liveCom.GetController("type").SetSelectedPage(liveInfo.btype.ToString().ToLower());
			item.GetController("isLast").SetSelectedPage(index == liveInfos.Length - 1 ? "yes" : "no");
			item.GetChild("name").text = liveInfo.liveName ?? "";
			item.GetChild("teacher").text = liveInfo.nickName ?? "";
			item.GetChild("btnEnter").onClick.Set(() =>
			{
				HotLog.LogTrack(this.MediatorName, "Click 进入直播");
				UniversalEventTrack.TrackCodingLiveTooltipboxButtonClick(pageName, liveInfo);
				this.Window.Hide();
				EnterLive(liveInfo);
			});
			// Only DaBan lives that have courses override the name and icon; others keep liveName
			// and the template's icon.
			if (liveInfo.btype == eLiveType.DaBan && liveInfo.courses != null && liveInfo.courses.Length > 0)
			{
				this.FillUnitNameAndAvatar(liveInfo.courses[0], item.GetChild("name").asTextField, liveCom.GetChild("icon").asLoader);
			}
			liveCom.GetController("live").SetSelectedPage(liveInfo.btype == eLiveType.DaBan ? "true" : "false");
		}

		/// <summary>
		/// Once a second this formats GetLiveDuration seconds as hh:mm:ss after the host's
		/// nickname: 3725 becomes 01:02:05. The hh field shows only the hours past whole days.
		/// </summary>
		public void Update()
		{
			this.oneSecondTimer += Time.deltaTime;
			if (this.oneSecondTimer > 1)
			{
				this.oneSecondTimer -= 1;
				if (liveInfos != null && liveInfos.Length == 1 && liveInfos[0].btype == eLiveType.DaBan)
				{
					var timerText = singleRoot.GetChild("liveDuration").asTextField;
					var second = liveInfos[0].GetLiveDuration();
					TimeSpan ts = TimeSpan.FromSeconds(second);
					string str = ts.ToString(@"hh\:mm\:ss");
					timerText.text = $"{liveInfos[0].nickName}直播中 {str}";
				}
			}
		}

		/// <summary>
		/// Lesson detail may arrive after FillUnitNameAndAvatar queued a NormalLessonLevelTask, so
		/// the layout is rebuilt to read names and avatars from the now-filled cache.
		/// </summary>
		private void HandleLessonDetailAck(LessonLevel detailLevel)
		{
			this.UpdateContent();
		}

		/// <summary>
		/// Starts from the default live avatar. On a cache miss for the course's level it queues a
		/// NormalLessonLevelTask and keeps the defaults. On a hit it uses the unit's avatar with a
		/// suffix and its show name, falling back to the unit name when the show name is empty.
		/// </summary>
		private void FillUnitNameAndAvatar(LiveCourse liveCourse, FairyGUI.GTextField nameText, FairyGUI.GLoader avatarLoader)
		{
			avatarLoader.url = "ui://Universal/defaultLiveAvatar";
			if (liveCourse != null)
			{
				LessonProxy lessonProxy = this.Facade.RetrieveProxy("LessonProxy") as LessonProxy;
				NormalLessonLevelsModel normalLevels = lessonProxy.model.lessonDataCache.GetDetail(liveCourse.subject, liveCourse.courseCategoryId);
				LessonLevel levelData = normalLevels?.GetLevelByCourseLevel(liveCourse.templateId, liveCourse.courseLevel);
				if (levelData == null)
				{
					ViewTaskQueue.Instance.Add(new NormalLessonLevelTask(this, liveCourse.subject, liveCourse.courseCategoryId, liveCourse.templateId, liveCourse.courseId), true);
				}
				else
				{
					var unitData = levelData.GetUnit(liveCourse.unitId);
					if (unitData != null)
					{
						if (!string.IsNullOrEmpty(unitData.unitInfo.avatar))
						{
							avatarLoader.icon = WebAPI.AddHttpPrefix(unitData.unitInfo.avatar) + "_mistake";
						}
						string unitName = unitData.unitInfo.unitShowName?.levelUnitList;
						if (string.IsNullOrEmpty(unitName))
						{
							unitName = unitData.unitInfo.name;
						}
						nameText.text = unitName;
					}
				}

			}
		}

		/// <summary>
		/// EnterLiveMode is reset to 0 first. A DaBan live whose first course resolves to a cached
		/// unit opens that unit via CMD_ENTER_MORTON_UNITV2. If the course or unit is missing, it
		/// logs an error, sets a fresh UnitLearningInfo and enters through LiveProxy, as it does
		/// for every other live type.
		/// </summary>
		private void EnterLive(LiveInfo liveInfo)
		{
			var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
			appProxy.EnterLiveMode = 0;
			if (liveInfo.btype == eLiveType.DaBan)
			{
				LessonProxy lessonProxy = this.Facade.RetrieveProxy("LessonProxy") as LessonProxy;
				LiveCourse liveCourse = liveInfo.courses != null && liveInfo.courses.Length > 0 ? liveInfo.courses[0] : null;
				var needHomepage = false;
				if (liveCourse != null)
				{
					NormalLessonLevelsModel normalLevels = lessonProxy.model.lessonDataCache.GetDetail(liveCourse.subject, liveCourse.courseCategoryId);
					LessonLevel levelData = normalLevels?.GetLevelByCourseLevel(liveCourse.templateId, liveCourse.courseLevel);

					var unitData = levelData?.GetUnit(liveCourse.unitId);
					if (unitData != null)
					{
						SendNotification("CMD_ENTER_MORTON_UNITV2", this.mHomepageProxy.BuildItemMorton(unitData));
					}
					else
					{
						Debug.LogError(this.MediatorName + $" EnterLive, unitData is null, levelData is null?{levelData == null}");
						needHomepage = true;
					}
				}
				else
				{
					Debug.LogError(this.MediatorName + " EnterLive, liveCourse is null");
					needHomepage = true;
				}

				if (needHomepage)
				{
					CourseProxy courseProxy = (this.Facade.RetrieveProxy("CourseProxy") as CourseProxy);
					courseProxy.LearningProxy.SetUnitLearningInfo(new UnitLearningInfo());
					this.mProxy.EnterLive(liveInfo);
				}
			}
			else
			{
				this.mProxy.EnterLive(liveInfo);
			}
		}
	}
}
