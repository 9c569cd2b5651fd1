/*
 * Runs the homepage screen: a row of tabs drives a horizontally laid-out content list, and one tab
 * content is active at a time. OnCreate builds the view references and widens the content area on
 * screens of 4:3 or narrower. OnRegister then fetches the proxies, places either the quest or the
 * older content at slot 0, jumps to a tab and may enter a unit passed in the args. GotoTab is the
 * shared navigation path: it moves the bar animation, scrolls the content, activates that tab's
 * content, then schedules live-popup checks. The isRemoved flag stops async continuations once
 * OnRemove has run.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Hotfix;
using IDEGUI.Data;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
	[View("HomepageView.Universal")]
	public class HomepageFrameworkMediator : VeryMediator
	{
		/// <summary>
		/// PureMVC delivers only these names to HandleNotification, so a case added to the switch
		/// also needs its name here.
		/// </summary>
		private static readonly string[] notificationInterests = new[]
		{
			"EVENT_HOMEPAGE_GOTO",
			"EVENT_NETWORK_ERROR",
			"EVENT_VIEWTASK_STATUS_CHANGED",
			"EVENT_TUTORIAL_STEP_FINISHED"
		};

		public override string MediatorName => "HomepageFrameworkMediator";
		public override string[] ListNotificationInterests() => notificationInterests;

		private Vector2 _contentDesignSize;
		private GList _contentList;
		private GList _tabList;
		private HomepageProxy proxy;
		private LiveProxy liveProxy;
		private LessonProxy lessonProxy;
		private FSTimer liveTimer;

		private HomepageTabContent activeTab;
		private HomepageTabBarAnim barAnim;

		private bool isRemoved;
		private HomepageContent _oldContent;
		private HomepageContentQuest _questContent;

		/// <summary>
		/// EVENT_HOMEPAGE_GOTO expects a boxed int tab index as its body; any other body type makes
		/// the cast throw.
		/// </summary>
		public override void HandleNotification(INotification notification)
		{
			switch (notification.Name)
			{
				case "EVENT_HOMEPAGE_GOTO":
					proxy.model.backFromCourse = false;
					lessonProxy.model.ClearLessonIndex();
					GotoTab((int) notification.Body);
					break;

				case "EVENT_VIEWTASK_STATUS_CHANGED":
					// The live check reruns for any homepage live task update, but lesson level
					// tasks count only once they succeed for a live request.
					if (notification.Body is HomepageLiveTask)
					{
						CheckLive();
					}
					else if (notification.Body is NormalLessonLevelTask task)
					{
						if (task.status == RequestTask.Status.Success && task.isLiveRequest)
						{
							CheckLive();
						}
					}

					break;

				case "EVENT_NETWORK_ERROR":
					HandleNetworkError();
					break;

				case "EVENT_TUTORIAL_STEP_FINISHED":
					// CheckTutorials returns true when it entered a tutorial step, so the live
					// popup is tried only when no tutorial took over.
					if (!CheckTutorials())
					{
						CheckLive();
					}

					break;
			}
		}

		/// <summary>
		/// OnRegister reads _contentList, _oldContent and _questContent, so it needs the fields set
		/// here. The quest content is created from the package but is not attached to the list
		/// until OnRegister.
		/// </summary>
		public override void OnCreate()
		{
			var root = ViewComponent.GetChild("root").asCom;
			var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
			_contentList = root.GetChild("contentList").asList;
			// The unscaled content size is kept so ActivateContent can hand ScaleContent both this
			// design size and the current list size.
			_contentDesignSize = new Vector2(_contentList.width, _contentList.height);
			_oldContent = new HomepageContent(_contentList.GetChildAt(0).asCom);
			var contentURL = "ContentHomepageQuest";
			_questContent = new HomepageContentQuest(UIPackage.CreateObject("Universal", contentURL).asCom);
			barAnim = new HomepageTabBarAnim(root.GetChild("tabCom").asCom.GetChild("barAnim").asCom);
			_tabList = root.GetChild("tabCom").asCom.GetChild("tabList").asList;
			_tabList.onClickItem.Add(OnClickTabItem);

			// The third tab is hidden before ResizeToFit, so the list is resized after the change.
			_tabList.GetChildAt(2).visible = false;
			_tabList.ResizeToFit();

			// Each tab child gets a SpineButton; OnFillTabItem skips children whose data is
			// already set.
			for (var i = 0; i < _tabList.numItems; i++)
			{
				OnFillTabItem(i, _tabList.GetChildAt(i));
			}

			float current = GRoot.inst.width / GRoot.inst.height;
			float target = 1.33333333f;

			ViewComponent.MakeFullScreen();

			// Applies at or below a 4:3 ratio, within 0.01. diff grows by 1 for every 480 units of
			// width beyond 1440. At width 1920, diff is 1, so width = 1139 + 421 = 1560 and x =
			// 180 + 48 + 36 = 264. At width 1440 the values are 1139 and 228.
			if (current < target || Math.Abs(current - target) <= 0.01f)
			{
				float diff = (GRoot.inst.width - 1440) / 480f;

				var width = 1139 + (121 + 300) * diff;
				var x = 36 * 5 + 24 * 2 + diff * 36;

				_contentList.width = width;
				_contentList.x = x;
			}
		}

		public override void OnRegister(object[] args)
		{
			HotLog.LogTrack(this.MediatorName, "OnRegister");

			base.OnRegister(args);
			// Cleared here so continuations in GotoTab and CheckLive run again after an earlier
			// OnRemove.
			isRemoved = false;

			UIPopup.OnPopupShow += HandlePopupShow;

			var courseProx = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
			var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
			appProxy.Status = AppStatus.Lobby;

			proxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
			liveProxy = Facade.RetrieveProxy("LiveProxy") as LiveProxy;
			lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;

			// Only one of the two content views sits at index 0, so tab 0 scrolls to and activates
			// whichever one the quest feature selects.
			if (appProxy.QuestManager.IsFeatureEnabled)
			{
				_oldContent.View.RemoveFromParent();
				_contentList.AddChildAt(_questContent.View, 0);
			}
			else
			{
				_questContent.View.RemoveFromParent();
				_contentList.AddChildAt(_oldContent.View, 0);
			}

			IMHelper.Instance.Ready = false;
			proxy.model.Get<HomepageLive>()?.ClearData();

			// Needs at least two args with a UnitItemMoton first. A single-arg call leaves
			// backFromCourse false.
			proxy.model.backFromCourse = args is {Length: > 1} && args[0] is UnitItemMoton;

			// A pending locationUnit forces tab 1; otherwise the last activateIndex is restored.
			// immediate snaps the bar and skips the scroll animation.
			if (lessonProxy.model.locationUnit != null)
			{
				HotLog.LogTrack(this.MediatorName, "locationUnit:" + lessonProxy.model.locationUnit.ToString());
				GotoTab(1, true);
			}
			else
			{
				GotoTab(proxy.model.activateIndex, true);
			}

			Facade.ShowWindowAsync("PopupTooltipView.Universal");
			Facade.ShowWindowAsync("PopupTutorialView.Universal");

			HotLog.LogTrack(this.MediatorName,
				$"AutoEnterChapter is null? {appProxy.AutoEnterChapter == null}");
			// Auto entry needs both a non-null AutoEnterChapter and a UnitItemMoton first arg.
			// Non-live units with level data go through CMD_ENTER_MORTON_CHAPTERS, and the rest go
			// straight to EnterUnit.
			if (appProxy.AutoEnterChapter != null && args is {Length: > 0} && args[0] is UnitItemMoton)
			{
				HotLog.LogTrack(this.MediatorName, "enter AutoEnterChapter");
				Facade.SendNotificationImmediately("EVT_BRING_CLOUD_VIEW_TO_FRONT");
				var item = args[0] as UnitItemMoton;
				var levelUnitData = item.lessonLevelUnitData;
				if (levelUnitData != null && !levelUnitData.unitInfo.isLive)
				{
					Facade.SendNotification("CMD_ENTER_MORTON_CHAPTERS", item);
				}
				else
				{
					lessonProxy.EnterUnit(item, false);
				}
			}

			CheckCollectionReddot(appProxy.UserId.ToString());
			CheckTutorials();

			if (appProxy.AutoEnterChapter == null)
			{
				Entry.DoCheckDeviceInfo();
			}
			
			// A third arg of true enters the unit through EnterUnit, whatever the value of
			// AutoEnterChapter.
			if(args!= null && 
			   args.Length > 0 && 
			   args[0] is UnitItemMoton &&
			   args.Length > 2 && 
			   args[2] is bool isContinue)
			{
				if(isContinue)
				{
					var item = args[0] as UnitItemMoton;
					lessonProxy.EnterUnit(item, false);		
				}
			}
		}

		/// <summary>
		/// Setting isRemoved makes pending GotoTab continuations stop after their awaits.
		/// Cancelling liveTimer ends the repeating live-popup cycle.
		/// </summary>
		public override void OnRemove()
		{
			base.OnRemove();
			isRemoved = true;
			UIPopup.OnPopupShow -= HandlePopupShow;

			PopupWindow.CustomShowAnimation = null;
			PopupWindow.CustomHideAnimation = null;

			Facade.SendNotificationImmediately("EVENT_CLOSE_POPUPTOOLTIP");
			Facade.SendNotificationImmediately("EVENT_CLOSE_POPUPTUTORIAL");

			FSTimer.Cancel(ref liveTimer);

			if (activeTab != null)
			{
				activeTab.Deactivate();
				activeTab = null;
			}
		}

		/// <summary>
		/// The index picks the spine animation name: 0 and 1 have their own names, and every later
		/// index shares the default. data doubles as the built marker.
		/// </summary>
		private void OnFillTabItem(int index, GObject obj)
		{
			if (obj.data == null)
			{
				string spineSelectedAni;
				switch (index)
				{
					case 0:
						spineSelectedAni = "shouye";
						break;

					case 1:
						spineSelectedAni = "kecheng";
						break;

					default:
						spineSelectedAni = "wode";
						break;
				}

				var button = new SpineButton(obj.asButton, "prefab/eff_homepagetab.prefab");
				button.SetSelectedAnim(spineSelectedAni);
				obj.data = button;
			}
		}

		/// <summary>
		/// Runs detached after a 500 ms delay, so OnRegister does not wait for it. The dot on tab 3
		/// shows page 1 when any role can be unlocked or when the message box is shown, and page 0
		/// otherwise.
		/// </summary>
		private async void CheckCollectionReddot(string userId)
		{
			await FSTask.Delay(500);

			var cardList = IDEGUI.Data.DataManager.Instance.Materials.ProductList;
			var roleMd5List = new List<string>();
			foreach (ProductInfo productInfo in cardList) roleMd5List.Add(productInfo.md5);
			proxy.model.Set(new CollectionPageModel(roleMd5List, userId));
			
			var myTab = _tabList.GetChildAt(3);
			if (myTab != null)
			{
				Player3DProxy playerProxy = Facade.RetrieveProxy("Player3DProxy") as Player3DProxy;
				await playerProxy!.RequestPlayer3DSummary();
				await playerProxy!.RequestFirstTimeEnterUI();
				GObject msgbox = _tabList.parent.asCom.GetChild("msgbox");
				bool showMsbgbox = playerProxy!.IsInWhiteList && playerProxy!.IsFirstTimeEnterUI;
				if (msgbox != null)
				{
					msgbox.visible = showMsbgbox;
				}
				myTab.asCom.GetController("dot").selectedIndex = (proxy.model.Get<CollectionPageModel>().HasAnyRoleCanUnlock() || showMsbgbox) ? 1 : 0;
			}
		}

		private void OnClickTabItem(EventContext context)
		{
			// The tab's position in the tab list is used as the content index, so both lists must
			// keep the same order.
			var index = _tabList.GetChildIndex(context.data as GObject);
			if (-1 == index) return;

			var content = _contentList.GetChildAt(index);
			// Clicking the active tab again skips navigation, but tab 0 still requests class ids
			// on every click.
			if (content.data != activeTab)
			{
				proxy.model.backFromCourse = false;
				lessonProxy.model.ClearLessonIndex();
				lessonProxy.model.locationUnit = null;
				GotoTab(index);
				UniversalEventTrack.TrackCodingTabEntranceClick(index);
			}

			if (index == 0)
			{
				var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
				appProxy.RequestClassIds();
			}
		}

		/// <summary>
		/// fromIndex is the old activateIndex, read before it is overwritten, so the bar can
		/// animate from the previous tab's icon.
		/// </summary>
		private async void GotoTab(int index, bool immediate = false)
		{
			HotLog.LogTrack(this.MediatorName, $"GotoTab {index}");
			try
			{
				if (-1 == index) return;

				var fromIndex = proxy.model.activateIndex;
				proxy.model.activateIndex = index;

				if (immediate)
				{
					barAnim.SetTo(_tabList.GetChildAt(index).asCom.GetChild("icon"));
				}
				else
				{
					barAnim.FromTo(_tabList.GetChildAt(fromIndex).asCom.GetChild("icon"),
						_tabList.GetChildAt(index).asCom.GetChild("icon"));
				}

				if (_tabList.selectedIndex != index) _tabList.selectedIndex = index;

				_contentList.ScrollToViewEx(index, !immediate);

				if (immediate)
				{
					await new WaitForEndOfFrame().AsTask();
				}

				// Rechecked after the await so a removed mediator does not activate content.
				if (!isRemoved)
				{
					ActivateContent(index);

					var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
					// With no auto-entry pending, it waits 500 ms, checks isRemoved again, resets
					// the popup time and runs the live check.
					if (appProxy.AutoEnterChapter == null)
					{
						await FSTask.Delay(500);
						if (isRemoved) return;
						liveProxy.model.ClearLivePopupTime();
						CheckLive();
					}

					if (index == 1)
					{
						appProxy.ChckTonken();
					}
				}
				else
				{
					HotLog.Debug("[Universal]Homepage is removed, no further async op");
				}
			}
			catch (System.Exception e)
			{
				HotLog.Error("[Error]"+e);
			}
		}

		/// <summary>
		/// Exceptions from the old tab's Deactivate are logged and swallowed so the new tab still
		/// activates. Content whose data is not a HomepageTabContent leaves activeTab null.
		/// </summary>
		private void ActivateContent(int index)
		{
			try
			{
				if (activeTab != null)
				{
					activeTab.Deactivate();
					activeTab = null;
				}
			}
			catch (Exception e)
			{
				HotLog.Debug("[Universal]Deactivate exception=" + e);
			}

			var content = _contentList.GetChildAt(index);
			if (content.data is HomepageTabContent item)
			{
				activeTab = item;
				item.ScaleContent(_contentDesignSize, _contentList.size);
				item.Activate();
			}
		}

		/// <summary>
		/// While a tutorial runs it returns before touching the timer. Otherwise any pending timer
		/// is cancelled first, so at most one is scheduled. Returning early for missing live unit
		/// data leaves no timer.
		/// </summary>
		private async void CheckLive()
		{
			var tutorial = proxy.model.Get<Tutorial>();
			if (tutorial.IsTutorialRunning)
			{
				HotLog.Debug("[Universal]Tutorial is running, do not show live");
				return;
			}

			FSTimer.Cancel(ref liveTimer);

			if (liveProxy.model.CanPoupLiveList())
			{
				if (proxy.ExistOpenedLive())
				{
					var openedLives = proxy.GetOpenedLiveInfos();

					//检测直播章节的完整性
					var courseLives = liveProxy.GetCourseLiveInfos(openedLives);
					if (courseLives.Length > 0)
					{
						var lessonProx = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
						var lessonModel = lessonProx.model.Get<NormalLessonLevelsModel>();
						var missLiveUnit = false;
						foreach (var info in courseLives)
						{
							if (!lessonProx.IsLiveCoursesUnitDataExist(info.courses, true))
							{
								missLiveUnit = true;
							}
						}

						if (missLiveUnit)
						{
							return;
						}
					}

					// The lock is taken before the window is awaited, and the popup time is
					// recorded after the await returns.
					liveProxy.model.LockLivePopup();

					var hometageName = UniversalEventTrack.HomepageTabName(proxy.model.activateIndex);

					await Facade.ShowWindowAsync("PopupOpenedLiveView.Universal", new object[] {openedLives, hometageName}, true);
					liveProxy.model.RecordLivePopupTime();

					// The interval is 30 when course lives exist and 180 otherwise. It is
					// multiplied by 1000 for the timer, for example 30 becomes 30000.
					LiveProxyModel.LivePopupInterval = (courseLives.Length > 0) ? 30 : 60 * 3;
					liveTimer = FSTimer.CreateEx(LiveProxyModel.LivePopupInterval * 1000, (item) =>
					{
						// The field is cleared only if it still holds this timer. Calling
						// CheckLive again reschedules the timer, which forms the repeat loop; the
						// loop is skipped while the Personal tab is active.
						if (item == liveTimer) liveTimer = null;
						if (item.canceled) return;

						if (proxy.model.activateIndex != (int) HomepageTabs.Personal)
						{
							CheckLive();
						}
					});
				}
			}
		}

		/// <summary>
		/// The network error is shown only when an active tab exists and its handler returns false.
		/// With no active tab nothing is shown.
		/// </summary>
		private void HandleNetworkError()
		{
			if (activeTab != null && activeTab.HandleNetworkError() == false)
			{
				SendNotification("EVENT_SHOW_NETWORKERROR");
			}
		}

		/// <summary>
		/// Only hides trigger this; after the frame ends, a tutorial may start once the popup is
		/// gone.
		/// </summary>
		private async void HandlePopupShow(UIPopup popup, bool show)
		{
			if (!show)
			{
				await new WaitForEndOfFrame().AsTask();
				CheckTutorials();
			}
		}

		/// <summary>
		/// Fades in from transparent and grows from 90% to full scale over 0.3 s. CallOnShown fires
		/// when the scale tween ends, and the modal layer fades in alongside.
		/// </summary>
		private static void OnShowPopupWindow(PopupWindow window)
		{
			window.SetPivot(0.5f, 0.5f);
			window.scale = Vector2.one * 0.9f;
			window.alpha = 0f;
			window.TweenFade(1f, 0.3f).SetEase(EaseType.CubicInOut);
			window.TweenScale(Vector2.one, 0.3f).OnComplete(() => { window.CallOnShown?.Invoke(); })
				.SetEase(EaseType.CubicInOut);
			var modalLayer = GRoot.inst.GetModleLayer(GRoot.inst);
			modalLayer.alpha = 0f;
			modalLayer.TweenFade(1f, 0.3f).SetEase(EaseType.CubicInOut);
		}

		/// <summary>
		/// Reverses the show tween. After it, HideImmediately runs and alpha goes back to 1, so the
		/// window and modal layer are opaque for the next show.
		/// </summary>
		private static void OnHidePopupWindow(PopupWindow window)
		{
			window.SetPivot(0.5f, 0.5f);
			window.TweenFade(0f, 0.3f).SetEase(EaseType.CubicInOut);
			window.TweenScale(Vector2.one * 0.9f, 0.3f).OnComplete(() =>
			{
				window.HideImmediately();
				window.alpha = 1f;
			}).SetEase(EaseType.CubicInOut);
			var modalLayer = GRoot.inst.GetModleLayer(GRoot.inst);
			modalLayer.TweenFade(0f, 0.3f).SetEase(EaseType.CubicInOut).OnComplete(() => { modalLayer.alpha = 1f; });
		}

		/// <summary>
		/// Returns false under AirTest, with a modal window open, or when UserId is 0 or less. Once
		/// the coding guide is finished only the lesson tab guide is tried; before that the active
		/// tab decides.
		/// </summary>
		public bool CheckTutorials()
		{
			if (AppDefines.IsAirTest)
			{
				return false;
			}

			if (GRoot.inst.hasModalWindow(GRoot.inst))
			{
				HotLog.Debug("[Universal]CheckTutorials exist modal window!");
				return false;
			}

			var tutorial = proxy.model.Get<Tutorial>();
			var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
			if (appProxy.UserId > 0)
			{
				if (tutorial.IsTutorialFinished(appProxy.UserId, "tutorial_homepage_coding_guide"))
				{
					return CheckTutorial(appProxy, tutorial, "tutorial_homepage_lessontab_guide");
				}

				if (activeTab != null)
				{
					return activeTab.CheckTutorials();
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true only when the tutorial is unfinished and EnterTutorial yields a step.
		/// </summary>
		private bool CheckTutorial(AppProxy appProxy, Tutorial tutorial, string tutorialId)
		{
			if (!tutorial.IsTutorialFinished(appProxy.UserId, tutorialId))
			{
				var step = tutorial.EnterTutorial(appProxy.UserId, tutorialId);
				if (step != null)
				{
					var tutorialTarget = GetTutorialTarget(tutorialId, step.id);
					Facade.SendNotification("EVENT_ENTER_TUTORIAL_STEP", new object[] {tutorial, tutorialTarget.target, tutorialTarget.item});
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Only step 0 of the lesson tab guide has a target: tab 1 with its hotspot child. Every
		/// other case returns (null, null).
		/// </summary>
		private (GObject target, GObject item) GetTutorialTarget(string tutorialId, int tutorialStep)
		{
			if (tutorialId == "tutorial_homepage_lessontab_guide")
			{
				if (tutorialStep == 0)
				{
					var tabItem = _tabList.GetChildAt(1).asCom;
					return (tabItem, tabItem.GetChild("hotspot"));
				}
			}

			return (null, null);
		}
	}
}
