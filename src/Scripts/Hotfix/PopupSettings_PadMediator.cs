/*
 * A PureMVC mediator for a full-screen FairyGUI settings popup. OnCreate looks up the proxies and
 * wires the buttons, the player list and the rich-text links once. OnRegister refreshes the
 * speedup controller, the list and the agreement text each time the window is registered. Choices
 * are kept in PlayerPrefs or a static player setting, and links open either the system browser or
 * an in-app web view. Account cancellation opens a web page and polls the token once per second
 * until it fails, and a shared cancel flag set by OnRemove or CLOSEWEBVIEW stops the polling.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using FairyGUI;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Scripts.Application.Models;


namespace Scripts.Hotfix
{
    [View("PopupSettings_pad.Main")]
    public class PopupSettings_PadMediator : PopupBaseSettingsMediator
    {
        public override string MediatorName => "PopupSettings_PadMediator";


        protected Proxies.CourseProxy _courseProxy;


        private GComponent _mainView;
        private Controller _videoSpeedupController;
        private GList _listvp;
        /// <summary>
        /// Looked up in OnCreate before SetText first runs; SetText, the logout path and the
        /// cancellation URL all read user state from it.
        /// </summary>
        AppProxy mProxy;
        const string playerLog = "Player.log";
        const string prePlayerLog = "Player-prev.log";
        public static string VideoPlayerKey = "VideoPlayer";
        public static string VideoSpeedupKey = "UseNTK";

        private GRichTextField txtAgreement;
        private GRichTextField txtProvider;

        public override void OnCreate()
        {
            base.OnCreate();
            HotLog.LogTrack(MediatorName, "OnCreate");
            ViewComponent.MakeFullScreen();
            _courseProxy = Facade.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;

            _mainView = ViewComponent.GetChildAt(0).asCom;

            _videoSpeedupController = _mainView.GetController("videoSpeedup");

            _listvp = _mainView.GetChild("listvp").asList;
            // Each row shows the name at its index; the rows are created when OnRegister sets
            // numItems.
            _listvp.itemRenderer = (int idx, GObject obj) =>
            {
                obj.text = VideoPlayerType.Names[idx];
            };
            // Writes the clicked row index back as a VideoPlayers value, so Names must stay in the
            // same order as that enum.
            _listvp.onClickItem.Add((EventContext ctx) =>
            {
                VideoPlayerType.VideoPlayer = (VideoPlayers)_listvp.selectedIndex;
            });

            // These buttons store 0 or 1 under VideoPlayerKey, separately from the list selection
            // above; nothing in this class reads that key back.
            _mainView.GetChild("btnAVPro").onClick.Add(() =>
            {
                PlayerPrefs.SetInt(VideoPlayerKey, 0);
                PlayerPrefs.Save();
            });
            _mainView.GetChild("btnUnity").onClick.Add(() =>
            {
                PlayerPrefs.SetInt(VideoPlayerKey, 1);
                PlayerPrefs.Save();
            });

            // The speedup buttons store 1 for on and 0 for off, and OnRegister maps that value to
            // a controller page.
            _mainView.GetChild("btnSpeedupOn").onClick.Add(() =>
            {
                PlayerPrefs.SetInt(VideoSpeedupKey, 1);
                PlayerPrefs.Save();
            });
            _mainView.GetChild("btnSpeedupOff").onClick.Add(() =>
            {
                PlayerPrefs.SetInt(VideoSpeedupKey, 0);
                PlayerPrefs.Save();
            });

            _mainView.GetChild("btn_exitApp").onClick.Add(() =>
            {
                UnityEngine.Application.Quit();
            });

            _mainView.GetChildByPath("frame.btn_close").onClick.Add(() =>
            {
                Hide();
            });

            // The version field is optional in the layout, so it is null-checked; the 3D settings
            // and device check buttons below are likewise reached through ?.
            var version_t = _mainView.GetChild("version");
            if (version_t != null)
                version_t.asTextField.text = AppModule.GetVersionString();

            _mainView.GetChild("btn_switchAccount").asButton.onClick.Add(DoLoginout_Immediately);
            _mainView.GetChild("btn_cancelAccount").asButton.onClick.Add(OpenLogOffBoxAsync);
            _mainView.GetChild("btn_userProtocol").asButton.onClick.Add(() =>
            OpenWebView(I18NEx.Str("UserProtocol"), UIUtil.UserProtocolUrl));
            _mainView.GetChild("btn_privacyProtocol").asButton.onClick.Add(() =>
            OpenWebView(I18NEx.Str("PrivacyProtocol"), UIUtil.PrivacyUrl));
            _mainView.GetChild("btn_childProtocol").asButton.onClick.Add(() =>
            OpenWebView(I18NEx.Str("ChildPrivacyProtocol"), UIUtil.ChildrenPrivacyUrl));
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _mainView.GetChild("btn_checkPrivacy").asButton.onClick.Add(() => Facade.ShowWindowAsync("PopupPrivacy.Main"));
            _mainView.GetChild("btn_3dsettings")?.asButton.onClick.Add(() => Facade.ShowWindowAsync("Popup3DSettingsView.Main"));
            _mainView.GetChild("btn_deviceCheck")?.asButton.onClick.Add(() => Facade.ShowWindowAsync("PopupDeviceCheckSetting.Main"));

            //ios审核隐藏权限页面
            _mainView.GetChild("btn_checkPrivacy").visible = !UIUtil.IosAudit;

            GButton btnUpLog = _mainView.GetChild("btn_upLog").asButton;
            // Set replaces any handler already on the button instead of adding another one.
            btnUpLog.onClick.Set(async () => await mProxy.DoUploadLog(true));
            btnUpLog.visible = !AppModule.IsAudit;

            _mainView.GetChild("n34").visible = !AppModule.IsAudit;

            Debug.Log("ipad settings");
            GTextField btnserviceEmail = _mainView.GetChild("serviceEmail").asTextField;
            // Appends to the text already in the layout, so the field's existing text acts as a
            // prefix.
            btnserviceEmail.text += I18NEx.Str("serviceEmail").Value;
            btnserviceEmail.visible = !UIUtil.IosAudit;

            txtAgreement = _mainView.GetChild("txtAgreement").asRichTextField;
            txtProvider = _mainView.GetChild("txtProvider").asRichTextField;
            // Link underlines are turned off on both rich-text fields before their text is set.
            var options = txtAgreement.richTextField.htmlParseOptions;
            options.linkUnderline = false;
            txtProvider.richTextField.htmlParseOptions.linkUnderline = false;
            txtProvider.onClickLink.Set(OnClickProvider);
            SetText();
            txtAgreement.onClickLink.Add(OnClickLink);
        }

        /// <summary>
        /// Href of the membership anchor built in SetText; OnClickLink compares against it to open
        /// the membership window instead of a web page.
        /// </summary>
        private string url = "membership";

        /// <summary>
        /// Builds the agreement line from a localized prefix and UIUtil's agreement markup, and
        /// appends the membership anchor only when the user has a membership. Runs in OnCreate and
        /// again in OnRegister, so the link follows the current membership state.
        /// </summary>
        private void SetText()
        {
            bool hasMembership = mProxy.HaveMembership();
            Debug.Log("membership" + hasMembership);
            txtAgreement.text = I18NEx.Str("Look").Value + UIUtil.ConstructTextAgreement2() + (hasMembership ? "<a href=\"" + url + "\">、"  + I18NEx.Str("MemberProtocol").Value + "</a>" : "");
            txtProvider.text = I18NEx.Str("StrProvider").Value;
            Debug.Log(txtAgreement.text);
        }


        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");

            // A missing key defaults to 1, meaning speedup on. A stored 1 selects controller page
            // 0, and any other value, such as 0, selects page 1.
            int videoSpeedup = PlayerPrefs.GetInt(VideoSpeedupKey, 1);
            _videoSpeedupController.selectedIndex = videoSpeedup == 1 ? 0 : 1;

            // Setting numItems renders each row through itemRenderer; the selection then comes
            // from the current static player setting.
            _listvp.numItems = VideoPlayerType.Names.Length;
            _listvp.selectedIndex = (int)VideoPlayerType.VideoPlayer;
            SetText();
        }
        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            // Stops a running cancellation poll, because the loop checks this flag at its top
            // after each delay and check.
            cancel = true;
        }
        async FSTask Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }

        async void SwitchAccount()
        {
            int ret = await UIModule.MsgBox(I18NEx.Str("Logout"), I18NEx.Str("LogoutMsg"), MsgBoxType.OK_Cancel, "logout");
            if (ret == 1)
            {
                DoLoginout_Immediately();
            }
        }

        /// <summary>
        /// Sets the flag under ISNEEDDESTROYIDE, hides the window, logs the proxy out and navigates
        /// to login, in that order. Used by the switch-account button and by a confirmed account
        /// cancellation.
        /// </summary>
        void DoLoginout_Immediately()
        {
            PlayerPrefs.SetInt(ISNEEDDESTROYIDE,1);
            Debug.LogError("ISNEEDDESTROYIDE    " + PlayerPrefs.GetInt(ISNEEDDESTROYIDE));
            HotLog.LogTrack(MediatorName, "log out");
            Hide();
            mProxy.Logout();
            UIUtil.NavigateLogin();
        }

        bool cancel = false;
        async void OpenLogOffBoxAsync()
        {
            // The URL carries the platform, the user id and the access token as query parameters;
            // the log line below leaves out the token part.
            var baseUrl = WebAPI.Instance.strHost + "/fe-login/logout/step_1?";
            var platformUrl = "HT_PLATFORM=" + GlobalDefine.HTPlatform;
            var uidUrl = "&userId=" + mProxy.UserInfo.id.ToString();
            var token = "&token=" + mProxy.AccessToken;
            var url = baseUrl + platformUrl + uidUrl + token;
            // Resets the flag so that a CLOSEWEBVIEW from an earlier attempt does not end this
            // poll at once.
            cancel = false;
            JsonData param = new JsonData();
            param["title"] = I18NEx.Str("Logoff").ToString();
            Debug.Log("url " + baseUrl + platformUrl + uidUrl);
            param["url"] = url;
            // The web view opens only on iOS and Android, but the polling below runs on every
            // platform.
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer || UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                Facade.ShowWindowAsync("PopupWinWebView.Main", new object[] { param });
            }
            Debug.Log("start");
            WebAPI api = WebAPI.Instance;
            AppProxy proxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            bool LogOff = false;
            bool existUser = false;
            string userId = proxy.UserId.ToString();
            // If the token is already invalid before the loop, existUser is false, the loop exits
            // at once and no logout happens.
            existUser = await CheckTokenvalid(userId);
            // Polls once per second while the user exists and the flag is clear. For example, if
            // the token is valid at the start and invalid on the third poll, about three seconds
            // later LogOff becomes true, the web view is hidden and the account is logged out
            // locally. Setting cancel instead ends the loop with LogOff false, so nothing else
            // follows.
            while (true)
            {
                if (!existUser || cancel)
                {
                    break;
                }
                await FSTask.Delay(1000); //无限循环然后增加延时
                LogOff = !await CheckTokenvalid(userId);
                if (LogOff)
                {
                    break;
                }
            }
            if (LogOff)
            {
                Debug.Log(userId + " LogOff success");
                var mBrowser = (Facade.RetrieveMediator(PopupWebViewMediator.Mname) as PopupWebViewMediator)?.Browser;
                mBrowser?.Hide();
                DoLoginout_Immediately();
                return;
            }
        }

        /// <summary>
        /// Returns true only when the request reports errorCode 0 and the response has an errmsg
        /// whose text occurs inside "success". Any non-zero errorCode returns false, which the
        /// polling loop treats as a completed logoff.
        /// </summary>
        async FSTask<bool> CheckTokenvalid(string userId)
        {
            WebAPI api = WebAPI.Instance;
            await api.CheckToken(userId, api.Token);
            Debug.Log(api.errorMsg);
            if (api.errorCode != 0)
            {
                Debug.LogFormat("errorCode: {0}  errormsg: {1}", api.errorCode, api.errorMsg);
                return false;
            }

            try
            {
                string key = "errmsg";

                if (api.requestedData.ContainsKey(key))
                {
                    var value = api.requestedData[key];
                    // A null value passes null to Contains, which throws; the exception is caught
                    // below and the method returns false.
                    return "success".Contains(value?.ToString());
                }
            }
            catch (System.Exception ex)
            {
                HotLog.Error(ex.Message);
            }
            return false;
        }



        /// <summary>
        /// When AppModule.ISEEBBK is set, the URL goes to the system browser and the title is
        /// unused. Otherwise both go to the common web view window as one JsonData argument.
        /// </summary>
        void OpenWebView(String title, String url)
        {
            JsonData param = new JsonData();
            param["title"] = title;
            param["url"] = url;
            if (AppModule.ISEEBBK)
            {
                UnityEngine.Application.OpenURL(url);
                return;
            }
            Facade.ShowWindowAsync("PopupWebView.Common", new object[] { param });
        }

        /// <summary>
        /// Ignores the clicked link data and always opens one fixed address with an empty title,
        /// using the same browser or web view choice as OpenWebView.
        /// </summary>
        void OnClickProvider(EventContext context)
        {
            HotLog.Info("OnClickProvider: " + (string)context.data);
            string url = (string)context.data;

            JsonData param = new JsonData();
            param["title"] = "";
            param["url"] = "https://beian.miit.gov.cn";
            if (AppModule.ISEEBBK)
            {
                UnityEngine.Application.OpenURL(param["url"].ToString());
                return;
            }
            Facade.ShowWindowAsync("PopupWebView.Common", new object[] { param });
        }

        /// <summary>
        /// Picks a localized title by matching the clicked href against the known agreement URLs,
        /// and an unmatched href keeps the PrivacyProtect title. The membership href opens the
        /// membership window with empty parameters and skips the web view.
        /// </summary>
        void OnClickLink(EventContext context)
        {
            HotLog.Info("OnClickLink: " + (string)context.data);
            string url = (string)context.data;
            JsonData param = new JsonData();
            param["title"] = I18NEx.Str("PrivacyProtect").ToString();
            if (url == UIUtil.UserProtocolUrl)
            {
                param["title"] = I18NEx.Str("UserProtocol").ToString();
            }
            else if (url == UIUtil.PrivacyUrl)
            {
                param["title"] = I18NEx.Str("PrivacyProtocol").ToString();
            }
            else if (url == UIUtil.ChildrenPrivacyUrl)
            {
                param["title"] = I18NEx.Str("ChildPrivacyProtocol").ToString();
            }
            else if (url == GlobalSettings.PurchasePrivacyUrl)
            {
                param["title"] = I18NEx.Str("PurchaseProtocol").ToString();
            }
            else if (url == GlobalSettings.QualificationUrl)
            {
                param["title"] = I18NEx.Str("QualificationCertificate").ToString();
            }
            else if(url == this.url)
            {
                JsonData mparam = new JsonData();
                Facade.ShowWindowAsync("PopupmemberShipView.Main", new object[] { mparam });
                return;
            }
            param["url"] = (string)context.data;
            if (AppModule.ISEEBBK)
            {
                UnityEngine.Application.OpenURL(param["url"].ToString());
                return;
            }
            Facade.ShowWindowAsync("PopupWebView.Common", new object[] { param });
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        static readonly string[] notificationInterests = new string[]
        {
            "CLOSESETTINGS",
            "CLOSEWEBVIEW",
            "ESCAPEKEYDOWN",
        };

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification({1})", MediatorName, notification.Name);
            base.HandleNotification(notification);
            // ESCAPEKEYDOWN has no case here, so after base.HandleNotification it reaches the
            // default log line.
            switch (notification.Name)
            {
                case "CLOSESETTINGS":
                    Hide();
                    break;
                case "CLOSEWEBVIEW":
                    // Stops the cancellation poll when the web view closes, so closing the page
                    // before the logoff completes leaves the account logged in.
                    cancel = true;
                    break;
                default:
                    HotLog.LogTrack("{0}:unhandle event {1}", MediatorName, notification.Name);
                    break;
            }
        }



    }

}
