/*
 * Drives the full-screen settings popup: video player choice, video speedup, full-screen mode, log
 * upload, agreement links, account switch and account cancellation. OnCreate looks up controls,
 * proxies and handlers. OnRegister loads saved values from PlayerPrefs into them each time the
 * popup is registered, and it hides the avatar camera. OnRemove restores the camera's visibility.
 * Account cancellation opens a web view and then polls the token once a second. It stops when the
 * check no longer succeeds, which triggers the same logout path as switching accounts, or when a
 * CLOSEWEBVIEW notification sets the cancel field. CLOSESETTINGS hides the popup, and
 * ESCAPEKEYDOWN is handled by the base class.
 */
namespace Scripts.Hotfix
{
    using Cysharp.Threading.Tasks;
    using VeryFS.Utilities;
    using Scripts.Application.Models;
    using FairyGUI;
    using LitJson;
    using PureMVC.Interfaces;
    using UnityEngine;
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Framework.App;
    using VeryFS.Framework.Utility;
    using VeryFS.Utilities.Async;
    using Scripts.Hotfix;
    using Scripts.Hotfix.Proxies;

    [View("PopupSettings.Main")]
    public class PopupSettingsMediator : PopupBaseSettingsMediator
    {
        public static string VideoPlayerKey = "VideoPlayer1";
        /// <summary>
        /// Holds the same text, "UseNTK", that the speedup handlers read by literal, so the stored
        /// and the tracked old value only agree while both stay equal.
        /// </summary>
        public static string VideoSpeedupKey = "UseNTK";

        /// <summary>
        /// ESCAPEKEYDOWN is listed so that base.HandleNotification gets it; this class has no case
        /// of its own for it.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
        {
            "CLOSESETTINGS",
            "CLOSEWEBVIEW",
            "ESCAPEKEYDOWN"
        };

        public override string MediatorName
        {
            get { return "PopupSettingsMediator"; }
        }

        protected CourseProxy _courseProxy;
        private GComponent _mainView;
        /// <summary>
        /// Page 0 means speedup on and page 1 means off, as OnRegister maps it.
        /// </summary>
        private Controller _videoSpeedupController;
        private Controller _isWindows;
        /// <summary>
        /// Index 1 is full screen and 0 is windowed, matching the FullScreenGame int the buttons
        /// save.
        /// </summary>
        private Controller _isFullScreen;
        private GList _listvp;
        private AppProxy mProxy;
        private const string playerLog = "Player.log";
        private const string prePlayerLog = "Player-prev.log";

        /// <summary>
        /// Set by CLOSEWEBVIEW to end the account-cancellation poll; it is reset at the start of
        /// each new attempt.
        /// </summary>
        private bool cancel = false;
        /// <summary>
        /// Camera visibility captured in OnRegister, so OnRemove can put it back as it was.
        /// </summary>
        private bool isPlayerCameraVisible = false;
        public override void OnCreate()
        {
            // The base class wires the shared buttons in the same first child before the controls
            // below are looked up.
            base.OnCreate();

            HotLog.LogTrack(MediatorName, "OnCreate");
            this.ViewComponent.MakeFullScreen();

            _courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;

            _mainView = this.ViewComponent.GetChildAt(0).asCom;
            _videoSpeedupController = _mainView.GetController("videoSpeedup");

            _listvp = _mainView.GetChild("listvp").asList;
            // The renderer maps a row index to VideoPlayerType.Names; the row count is set in
            // OnRegister.
            _listvp.itemRenderer = (idx, obj) =>
            {
                obj.text = VideoPlayerType.Names[idx];
            };

            _listvp.onClickItem.Add(ctx =>
            {
                // The selected row is cast straight to the enum, so the order of Names must match
                // the VideoPlayers values.
                VideoPlayerType.VideoPlayer = (VideoPlayers)_listvp.selectedIndex;
            });

            _mainView.GetChild("btnSpeedupOn").onClick.Add(() =>
            {
                // The old value is read before the new one is written, so the tracked string
                // records the change, e.g. "False_to_True".
                var oldstr = false;
                if (UtilityHelper.HasKey("UseNTK"))
                {
                    oldstr = UtilityHelper.GetInt("UseNTK") == 1;
                }
                var datastr = $"{oldstr}_to_{true}";
                // mProxy is assigned further down in OnCreate; this line only runs on a click,
                // after OnCreate has finished.
                WebAPI.Instance.TrackU3D(mProxy.BuildTrackU3DData("u3d_video_enablentk", datastr));
                PlayerPrefs.SetInt(VideoSpeedupKey, 1);
                PlayerPrefs.Save();
            });

            _mainView.GetChild("btnSpeedupOff").onClick.Add(() =>
            {
                var oldstr = false;
                if (UtilityHelper.HasKey("UseNTK"))
                {
                    oldstr = UtilityHelper.GetInt("UseNTK") == 1;
                }
                var datastr = $"{oldstr}_to_{false}";
                WebAPI.Instance.TrackU3D(mProxy.BuildTrackU3DData("u3d_video_enablentk", datastr));
                PlayerPrefs.SetInt(VideoSpeedupKey, 0);
                PlayerPrefs.Save();
            });

            _mainView.GetChild("btn_exitApp").onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, "click exit app");
                UnityEngine.Application.Quit();
            });
            _mainView.GetChildByPath("frame.btn_close").onClick.Add(() => {
                Hide();
            });
            _mainView.GetChild("btn_switchAccount").asButton.onClick.Add(DoLoginout_Immediately);
            _mainView.GetChild("btn_cancelAccount").asButton.onClick.Add(OpenLogOffBoxAsync);

            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _mainView.GetChild("btn_3dsettings")?.asButton.onClick.Add(() => Facade.ShowWindowAsync("Popup3DSettingsView.Main"));
            // 设备检测
            _mainView.GetChild("btn_deviceCheck")?.asButton.onClick.Add(()
                => Facade.ShowWindowAsync("PopupDeviceCheckSetting.Main"));
            _mainView.GetChild("btn_agreementview").asButton.onClick.Add(()
                => Facade.ShowWindowAsync("PopupMainProtocol.Main", new JsonData()
                {
                    ["title"] = "TitleAgreementProtocol".Str().Value
                }));

            GButton btn_upLog = _mainView.GetChild("btn_upLog").asButton;
            // Set replaces any handler already on the button instead of adding another.
            btn_upLog.onClick.Set(async () => {
                await mProxy.DoUploadLog(true);
            });

            GTextField textServiceEmail = _mainView.GetChild("serviceEmail").asTextField;
            // Appends the localized text to whatever text the field already has.
            textServiceEmail.text += "serviceEmail".Str().Value;

            //设置协议文本
            GRichTextField txtAgreement = _mainView.GetChild("txtAgreement").asRichTextField;
            txtAgreement.text = ConstructTextAgreement();
            //能点击
            txtAgreement.onClickLink.Add(OnClickLink);
            //去下划线
            var htmlParseOptions = txtAgreement.richTextField.htmlParseOptions;
            htmlParseOptions.linkUnderline = false;


            _isWindows = _mainView.GetController("isWindows");
            _isFullScreen = _mainView.GetController("isFullScreen");
            // The isWindows controller is always forced to its first page.
            _isWindows.selectedIndex = 0;
            _mainView.GetChild("btnOn").onClick.Add(() =>
            {
                // The controller, the actual screen mode and the saved int are changed together,
                // so the next OnRegister shows the same state.
                _isFullScreen.selectedIndex = 1;
                Utils.SetFullScreen(true);
                PlayerPrefs.SetInt("FullScreenGame", 1);
            });
            _mainView.GetChild("btnOff").onClick.Add(() =>
            {
                _isFullScreen.selectedIndex = 0;
                Utils.SetFullScreen(false);
                PlayerPrefs.SetInt("FullScreenGame", 0);
            });
        }

        /// <summary>
        /// Reads the controllers and list fetched in OnCreate, so OnCreate must already have run.
        /// </summary>
        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);

            var videoSpeedup = PlayerPrefs.GetInt(VideoSpeedupKey, 0);
            // A saved 1 selects page 0 (on); 0 or a missing key selects page 1 (off).
            _videoSpeedupController.selectedIndex = videoSpeedup == 1 ? 0 : 1;
            // Defaults to 1, full screen, when nothing has been saved.
            _isFullScreen.selectedIndex = PlayerPrefs.GetInt("FullScreenGame", 1);
            _listvp.numItems = VideoPlayerType.Names.Length;
            _listvp.selectedIndex = (int)VideoPlayerType.VideoPlayer;
            // The avatar camera is hidden while the popup is shown, and only when a camera exists.
            if (AvatarMgr.Instance.Camera != null)
            {
                isPlayerCameraVisible = AvatarMgr.Instance.Camera.Visible;
                AvatarMgr.Instance.Camera.Visible = false;
            }
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");

            if (AvatarMgr.Instance.Camera != null)
            {
                // Restores the visibility captured at registration, under the same null check.
                AvatarMgr.Instance.Camera.Visible = isPlayerCameraVisible;
            }

            base.OnRemove();
        }

        /// <summary>
        /// Assumes the view component is a PopupWindow; otherwise the cast yields null and Hide
        /// throws.
        /// </summary>
        async FSTask Hide()
        {
            (this.ViewComponent as PopupWindow).Hide();
        }

        async void SwitchAccount()
        {
            // Logout runs only when the message box returns OK.
            var ret = await UIModule.MsgBox("Logout".Str(), "LogoutMsg".Str(), MsgBoxType.OkCancel, "logout");
            if(ret == (int)(MsgBoxRes.OK))
            {
                DoLoginout_Immediately();
            }
        }

        /// <summary>
        /// The flag is set and the popup hidden before the proxy logout, the login navigation and
        /// the avatar teardown run, in that order.
        /// </summary>
        void DoLoginout_Immediately()
        {
            PlayerPrefs.SetInt(ISNEEDDESTROYIDE, 1);
            HotLog.LogTrack(MediatorName, "log out");
            Hide();
            mProxy.Logout();
            UIUtil.NavigateLogin();
            AvatarMgr.Instance.Destroy();
        }

        async void OpenLogOffBoxAsync()
        {
            // Query string is built by concatenation, e.g. host +
            // "/fe-login/logout/step_1?HT_PLATFORM=" + platform + "&userId=" + id + "&token=" +
            // token.
            string baseUrl = WebAPI.Instance.strHost + "/fe-login/logout/step_1?";
            string platformUrl = "HT_PLATFORM=" + GlobalDefine.HTPlatform;
            string uidUrl = "&userId=" + mProxy.UserInfo.id.ToString();
            string token = "&token=" + mProxy.AccessToken;
            string url = baseUrl + platformUrl + uidUrl + token;
        
            // Reset here so a CLOSEWEBVIEW from an earlier attempt cannot stop this new poll.
            cancel = false;

            JsonData param = new JsonData();
            param["title"] = "Logoff".Str().ToString();
            Debug.Log("url " + baseUrl + platformUrl + uidUrl);
            param["url"] = url;

            Debug.Log("ShowWindowAsync");
            // IME composition is switched on while the web view opens and back to Auto after the
            // 2-second delay.
            Input.imeCompositionMode = IMECompositionMode.On;
            Debug.Log("Input.imeCompositionMode=" + Input.imeCompositionMode);
            await Facade.ShowWindowAsync("PopupWinWebView.Main", param);
            await FSTask.Delay(2000);
            Input.imeCompositionMode = IMECompositionMode.Auto;
            Debug.Log("Input.imeCompositionMode=" + Input.imeCompositionMode);
            var api = WebAPI.Instance;
            AppProxy proxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            bool LogOff = false;
            bool existUser = false;

            string userId = proxy.UserId.ToString();
            // If the first check fails, the loop never runs, LogOff stays false and nothing
            // happens.
            existUser = await CheckTokenvalid(userId);
            // Checks once a second; it ends when cancel is set or when a check stops succeeding,
            // which counts as the account being logged off.
            while (existUser && !cancel)
            {
                await FSTask.Delay(1000);
                LogOff=!await CheckTokenvalid(userId);
                if (LogOff) {
                    break;
                }
            }
            if(LogOff)
            {
                Debug.Log(userId+" LogOff success"); 
                DoLoginout_Immediately();
            }
        }

        /// <summary>
        /// Returns true only when CheckToken leaves errorCode at 0 and the response has an "errmsg"
        /// entry whose text is contained in "success". An error code, a missing key or an exception
        /// all return false.
        /// </summary>
        async FSTask<bool> CheckTokenvalid(string userId)
        {
            var api = WebAPI.Instance;
            await api.CheckToken(userId, api.Token);
            if (api.errorCode != 0)
            {
                Debug.LogFormat("errorCode: {0}  errormsg: {1}", api.errorCode, api.errorMsg);
                return false;
            }
            else
            {
                try
                {
                    string key = "errmsg";
                    if (api.requestedData.ContainsKey(key))
                    {
                        bool LogOff = false;
                        JsonData errmsg = api.requestedData[key];
                        // For example, errmsg "success" gives true, while "token invalid" gives
                        // false.
                        LogOff = "success".Contains(errmsg?.ToString());
                        return LogOff;
                    }
                }
                catch (System.Exception ex)
                {
                    HotLog.Error(ex.Message);
                    return false;
                }
            }

            return false;
        }

        private void OpenWebView(string title, string url)
        {
            var data = new JsonData();
            data["title"] = title;
            data["url"] = url;
            // When AppModule.ISEEBBK is set, the URL goes to the system browser; otherwise it
            // opens in the in-app web view popup.
            if (AppModule.ISEEBBK)
            {
                UnityEngine.Application.OpenURL(url);
            }
            else
            {
                Facade.ShowWindowAsync("PopupWebView.Common", data);
            }
        }

        string ConstructTextAgreement()
        {
            return string.Empty;
        }

        private void OnClickLink(EventContext context)
        {
            // context.data holds the clicked link's href string.
            HotLog.Info("OnClickLink: " + (string) context.data);
            var url = (string) context.data;
            var data = new JsonData();
            // 隐私政策
            data["title"] = "PrivacyProtect".Str().ToString();

            if (url == UIUtil.UserProtocolUrl)
            {
                data["title"] = "UserProtocol".Str().ToString();
            }
            else if (url == UIUtil.PrivacyUrl)
            {
                data["title"] = "PrivacyProtocol".Str().ToString();
            }
            else if (url == UIUtil.ChildrenPrivacyUrl)
            {
                data["title"] = "ChildPrivacyProtocol".Str().ToString();
            }
            else if (url == GlobalSettings.PurchasePrivacyUrl)
            {
                data["title"] = "PurchaseProtocol".Str().ToString();
            }
            data["url"] = (string) context.data;
            // Same branch as OpenWebView: the system browser when ISEEBBK is set, otherwise the
            // web view popup with the chosen title.
            if (AppModule.ISEEBBK)
            {
                UnityEngine.Application.OpenURL(data["url"].ToString());
            }
            else
            {
                Facade.ShowWindowAsync("PopupWebView.Common", data);
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
            HotLog.Trace("{0}.HandleNotification({1})", this.MediatorName, notification.Name);
            string name = notification.Name;
            switch (name)
            {
                case "CLOSESETTINGS":
                    Hide();
                    break;
                case "CLOSEWEBVIEW":
                    // Only raises the flag; the polling loop sees it after its current delay and
                    // check, so within about a second.
                    cancel = true;
                    break;
                default:
                    // ESCAPEKEYDOWN also ends up here after the base class has handled it, so it
                    // is logged as unhandled.
                    HotLog.LogTrack("{0}:unhandle event {1}", this.MediatorName, notification.Name);
                    break;
            }
        }


    }
}
