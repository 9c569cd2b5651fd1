/*
 * Drives a full-screen player settings popup. OnCreate wires the back and close buttons, which
 * hide it, and three controllers: the video player type, the live encode preference kept in
 * PlayerPrefs, and the brand voice toggle. OnRegister then loads the stored values into those
 * controllers each time the popup is registered, and a CLOSESETTINGS notification hides it.
 */
using VeryFS.Creation.Common;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using static Scripts.Hotfix.VideoPlayers;
using Newtonsoft.Json;
using LitJson;
using VeryFS.Utilities.Async;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
	[View("PopupPlayerSetting.Main")]
	public class PopupPlayerSettingMediator : VeryMediator
    {
		/// <summary>
		/// Only CLOSESETTINGS reaches HandleNotification; the close button below also sends it.
		/// </summary>
		private static readonly string[] notificationInterests = new[]
		{
			"CLOSESETTINGS",
		};

		public override string MediatorName => "PopupPlayerSettingMediator";

		GComponent mainView;
		private Controller VideoPlayerCtrl;
		private Controller videEnocode;
		private Controller brandSoundPlayCtrl;//开启使用品牌声音播报
		private GObject videoGoup;//视频引擎
		private const string BRANDVOICETOGGLE = "BRANDVOICETOGGLE";

		/// <summary>
		/// Mirrors the brand voice controller; OnToggleChanged flips it, so it must match the
		/// controller's page before the first change.
		/// </summary>
		bool playBrandSound = false;//播放品牌声音使用
		Window window => ViewComponent as PopupWindow;
		public override void OnCreate()
        {
			var popupWin = ViewComponent as PopupWindow;
			if (popupWin != null)
			{
				popupWin.onShowAnimation = (win) =>
				{
			};

			}
			ViewComponent.MakeFullScreen();
			mainView = ViewComponent.GetChildAt(0).asCom;
			var backBtn = mainView.GetChild("btn_back").asButton;
			backBtn.onClick.Set(() =>
			{
				window.Hide();
			});
			// Unlike the back button, the close button also sends CLOSESETTINGS to other
			// listeners.
			mainView.GetChildByPath("frame.btn_close").onClick.Add(() =>
			{
				window.Hide();
				Facade.SendNotificationImmediately(UINotificationPanelMediator.CLOSESETTINGS);
			});
			VideoPlayerCtrl = mainView.GetController("videoPlayer");
			videEnocode = mainView.GetController("videEnocode");
			VideoPlayerCtrl.onChanged.Add(OnVideoPlayerChanged);
			videEnocode.onChanged.Add(VideEnocodeChange);
			brandSoundPlayCtrl = mainView.GetController("brandsound");
			brandSoundPlayCtrl.onChanged.Set(OnToggleChanged);
			mainView.GetChild("btn_3dsettings")?.asButton.onClick.Add(() => Facade.ShowWindowAsync("Popup3DSettingsView.Main", null, true));
			mainView.GetController("moblie").selectedIndex = UnityEngine.Application.isMobilePlatform ? 1 : 0;
			videoGoup=mainView.GetChild("n63");
		}


		/// <summary>
		/// 品牌声音播报开关
		/// </summary>
		/// <param name="context"></param>
		private void OnToggleChanged(EventContext context)
        {
			// Flips the cached flag rather than reading the controller, which assumes a two-page
			// toggle where each change swaps pages; the new state is saved through CommHelper and
			// tracked as on or off.
			playBrandSound = !playBrandSound;
			CommHelper.SetBrandToggle(playBrandSound);
			var appProxy = (VeryFacade.Instance.RetrieveProxy(AppProxy.NAME)) as AppProxy;
			var trackData = appProxy.BuildCommonTrackProperties(false);
			trackData["status"] = playBrandSound ? "on" : "off";
			SensorsAnalytics.SensorsDataAPI.Track("coding_app_setPopup_brandVoice_click", trackData);
		}

		/// <summary>
		/// 设置直播视频编码
		/// </summary>
		private void VideEnocodeChange()
        {
			// Page 0 stores 1 and page 1 stores 0 under LiveHardwareEncode.
			PlayerPrefs.SetInt("LiveHardwareEncode", videEnocode.selectedIndex == 0?1:0);
			Debug.Log("videEnocode.selectedIndex "+videEnocode.selectedIndex);
        }

		public override void OnRegister(object[] args)
		{
			base.OnRegister(args);
			// The video engine group shows only in the Windows player or editor.
			videoGoup.visible = UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer || UnityEngine.Application.platform == RuntimePlatform.WindowsEditor;
			// Assigning selectedIndex raises onChanged when the page changes, so
			// OnVideoPlayerChanged runs with the same value.
			VideoPlayerCtrl.selectedIndex = (int)VideoPlayerType.VideoPlayer;
			// Inverse of VideEnocodeChange: a missing key defaults to 1, giving page 0; a stored 0
			// gives page 1.
			videEnocode.selectedIndex = PlayerPrefs.GetInt("LiveHardwareEncode", 1) == 1 ? 0 : 1;
			setctrl();
		}


		public override void OnRemove()
		{
			base.OnRemove();
		}

		private void OnVideoPlayerChanged()
		{
			// The page index is cast straight to VideoPlayers, so the controller's pages must
			// follow that enum's order.
			VideoPlayerType.VideoPlayer = (VideoPlayers)VideoPlayerCtrl.selectedIndex;

			Debug.Log(string.Format("VideoPlayerType.VideoPlayer: {0}", VideoPlayerType.VideoPlayer));
		}

		public override string[] ListNotificationInterests()
		{
			return notificationInterests;
		}

		public override void HandleNotification(PureMVC.Interfaces.INotification notification)
		{
			base.HandleNotification(notification);

			HotLog.Trace("{0}.HandleNotification({1})", MediatorName, notification.Name);

			switch (notification.Name)
			{
				case "CLOSESETTINGS":
					Hide();
					break;
				default:
					HotLog.LogTrack("{0}:unhandle event {1}", MediatorName, notification.Name);
					break;
			}
		}
		private async FSTask Hide()
		{
			if (ViewComponent is PopupWindow js) 
			{
				(ViewComponent as PopupWindow)?.Hide();
			}
		}



		/// <summary>
		/// 初始化UI
		/// </summary>
		void setctrl()
		{
			 // SetSelectedIndex changes the page without raising onChanged, so loading the saved
			 // state does not run OnToggleChanged and flip the flag.
			 playBrandSound = CommHelper.GetBrandToggle();
			brandSoundPlayCtrl.SetSelectedIndex(playBrandSound?1:0);
		}
	}
}
