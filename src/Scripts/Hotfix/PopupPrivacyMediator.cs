/*
 * Shows a full-screen privacy popup: the frame close button hides it and sends CLOSESETTINGS, the
 * other close button only hides it, and the check button opens a message box built from localized
 * strings. OpenWebView opens a titled URL either in the system browser or in the web view popup.
 */
using FairyGUI;
using VeryFS.Creation.Common;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;
namespace Scripts.Hotfix
{
	[View("PopupPrivacy.Main")]
	public class PopupPrivacyMediator : VeryMediator
	{
		protected CourseProxy _courseProxy = null;
		public override string MediatorName => "PopupPrivacyMediator";

		GComponent _mainView;
		AppProxy mProxy;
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
			_courseProxy = (Facade.RetrieveProxy(CourseProxy.NAME)) as CourseProxy;
			_mainView = ViewComponent.GetChildAt(0).asCom;
			_mainView.GetChildByPath("frame.btn_close").onClick.Add(() =>
			{
				Hide();
				Facade.SendNotification(UINotificationPanelMediator.CLOSESETTINGS);
			});
			_mainView.GetChild("btn_close").onClick.Add(() => Hide());
			var ReceiveBtn = _mainView.GetChild("btn_checkPrivacy").asButton;
			// The message text joins the information and serviceEmail strings with no separator.
			ReceiveBtn.onClick.Add(() => UIModule.MsgBox(VeryFS.Utilities.I18NEx.Str("check"), VeryFS.Utilities.I18NEx.Str("information") + VeryFS.Utilities.I18NEx.Str("serviceEmail")));
		}

		public override async void OnRegister(object[] args)
		{
			base.OnRegister(args);
		
		}
		
		public override void OnRemove()
		{
			base.OnRemove();
		}
		private async FSTask Hide()
		{
			(ViewComponent as PopupWindow).Hide();

		}
		private void OpenWebView(string title, string url)
		{
			LitJson.JsonData data = new LitJson.JsonData();
			data["title"] = title;
			data["url"] = url;

			// When ISEEBBK is set the URL goes to the system browser and the title is not used;
			// otherwise both go to PopupWebView.Common.
			if(VeryFS.Framework.App.AppModule.ISEEBBK)
            {
				UnityEngine.Application.OpenURL(url);
			}
			else
            {
				Facade.ShowWindowAsync("PopupWebView.Common", data, true);
			}

		}
	}
	


}
