/*
 * Runs the post-login startup sequence that takes the app from the boot screen into the main
 * lobby. ExecuteAsync reads a skip-login flag from the notification, then awaits these steps in
 * order: class ids, AB-test groups, an update check, user info, paid-character data, CDN setup,
 * home-page mode, upload SDK checks and reward rules. It raises the boot progress bar from 0.66 to
 * 1 along the way, then switches to the "main" scene. Static fields carry state between these
 * steps and the helpers: the AppProxy cached in proxy, the waiting-popup and update-popup flags,
 * and the server version that the package download reports. The update helpers may quit the
 * application after handing off to an updater, launcher or installer, while a finally block always
 * restores the HTTP wait timeout and closes the waiting popup.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using IDEGUI.Data;
using LitJson;
using ScratchIDE.Proxy;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;
using Scripts.Application;

#endregion

namespace Scripts.Hotfix
{
    public partial class EnterLobbyCommand : VeryCommand
    {
        /// <summary>
        /// True while the shared waiting popup has been requested and not yet hidden; it stops
        /// ShowModalWait from opening a second copy and makes CloseModalWait do nothing when none
        /// is open.
        /// </summary>
        private static bool isModalShow;
        /// <summary>
        /// Copied from the notification on every run; when true the waiting popup is never shown
        /// and the brand sound is tried.
        /// </summary>
        private static bool isSkipLogin;
        private const string TAG = "[EnterLobbyCommand]";

        /// <summary>
        /// Set only while CheckUserUpdate awaits the update popup; being static, it makes any run
        /// of ExecuteAsync that reaches its check while a popup is open stop before loading user
        /// data.
        /// </summary>
        private static bool _updatePopupVisible;

        // 显示加载中
        private static void ShowModalWait()
        {
            // With skip-login on, the popup is not shown and isModalShow stays false, so a later
            // CloseModalWait also does nothing.
            if (isSkipLogin)
            {
                return;
            }

            if (!isModalShow)
            {
                isModalShow = true;
                // The window is requested without awaiting, and the flag is set before that call,
                // so repeated calls before it appears still open only one.
                VeryFacade.Instance.ShowWindowAsync("PopupModalWaiting.Common", null, false);
            }
        }

        // 关闭加载中
        private static async void CloseModalWait()
        {
            // The method is async void, so callers continue at once; the flag is cleared only once
            // the popup view and its component are found and hidden, so if either is missing the
            // flag stays true and a later call tries again.
            if (isModalShow)
            {
                var view = await VeryFacade.Instance.RetrieveViewAsync("PopupModalWaiting.Common");
                if (view != null)
                {
                    var popup = (PopupWindow) view.Object.Component;
                    if (popup != null)
                    {
                        popup.Hide();
                        isModalShow = false;
                    }
                }
            }
        }

        private static AppProxy proxy;

        /// <summary>
        /// Builds a per-user PlayerPrefs key from the property name and the current user id, so
        /// each account on the device keeps its own ignored-update entry; it looks up AppProxy on
        /// every read.
        /// </summary>
        private static string IgnoreUpdateVersionKey
        {
            get
            {
                var user = (AppProxy) VeryFacade.Instance.RetrieveProxy("AppProxy");
                return $"{nameof(IgnoreUpdateVersion)}_{user.UserId}";
            }
        }

        /// <summary>
        /// Holds the ignore key last stored by the update checks, read as an empty string when
        /// nothing has been stored for this user.
        /// </summary>
        private static string IgnoreUpdateVersion
        {
            get
            {
                if (PlayerPrefs.HasKey(IgnoreUpdateVersionKey))
                {
                    return PlayerPrefs.GetString(IgnoreUpdateVersionKey, "");
                }

                return "";
            }
            set => PlayerPrefs.SetString(IgnoreUpdateVersionKey, value);
        }

        /// <summary>
        /// Written by CheckUserUpdate before any popup is shown and read by DownloadPackage for its
        /// tracking events; that method is reached only from CheckUserUpdate after the assignment.
        /// </summary>
        private static System.Version _serverVersion;

        #region Execute

        public override void Execute(INotification notification)
        {
            // ExecuteAsync is async void, so Execute returns before the startup steps finish and
            // all exceptions stay inside ExecuteAsync's own handlers.
            ExecuteAsync(notification);
        }

        public static bool IsLauncherStarup()
        {
            // Each argument is logged, and the scan stops at the first one that contains the
            // marker as a substring, so an argument that merely includes it also counts.
            var commandLine = Environment.GetCommandLineArgs();
            for (int i = 0; i < commandLine.Length; i++)
            {
                Debug.LogFormat("GetCommandLineArgs {0}", commandLine[i]);
                if (!string.IsNullOrEmpty(commandLine[i]) && commandLine[i].Contains("launch-normal"))
                {
                    Debug.Log("launcher启动");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 检查是否由更新进程启动
        /// </summary>
        /// <returns></returns>
        public static bool IsUpdateLauncherStartup()
        {
            // Same scan as IsLauncherStarup with a different marker substring; it returns false
            // when no argument matches.
            var commandLine = Environment.GetCommandLineArgs();
            for (int i = 0; i < commandLine.Length; i++)
            {
                Debug.LogFormat("GetCommandLineArgs {0}", commandLine[i]);
                if (!string.IsNullOrEmpty(commandLine[i]) && commandLine[i].Contains("launch_update_program"))
                {
                    Debug.Log("更新进程启动");
                    return true;
                }
            }

            return false;
        }

        private static Player3DProxy player3dProxy;
		/// <summary>
		/// Set by PlayBrandSound only when the sound actually plays; WaitForBrandSoundFinish treats
		/// null as nothing to wait for.
		/// </summary>
		private VeryFS.Framework.Runtime.ISoundInstance brandSoundInstance;
        /// <summary>
        /// PlayerPrefs key that stores the day of the month on which the brand sound last played.
        /// </summary>
        private const string BRAND_SOUND_KEY = "brand_played_day";

        /// <summary>
        /// 处理系统登录命令
        /// </summary>
        /// <param name="notification"></param>
        private async void ExecuteAsync(INotification notification)
        {
            VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]ExecuteAsync");

            // The notification body must be an object array whose first element is a bool; any
            // other shape throws here, before the try block, so the finally clean-up does not run.
            object[] args = (object[]) notification.Body;
            isSkipLogin = (bool) args[0];
            var oldWaitTimeMs = HttpRequest.Instance.showModalWaitTimeMs;
            // The HTTP layer's waiting-popup delay is raised to 60,000 ms for the whole sequence
            // and restored from oldWaitTimeMs in finally, on early return and on exception alike.
            HttpRequest.Instance.showModalWaitTimeMs = 60_000;
            try
            {
                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]Start");
                // Cached in the static field so the static helpers and later instance methods can
                // use it; every step below assumes this assignment has run.
                proxy = (AppProxy) Facade.RetrieveProxy("AppProxy");
                player3dProxy = Facade.RetrieveProxy("Player3DProxy") as Player3DProxy;
                proxy.InitCheckUploadLog();
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]Start");

                if (isSkipLogin)
                {
                    // Started without awaiting, so the sound loads and plays while the requests
                    // below run; the wait for it to end comes just before the boot screen is
                    // hidden.
                    PlayBrandSound();
                }

                var api = WebAPI.Instance;
                ShowModalWait();
                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]RequestClassIds");
                //获取所有班级
                await proxy.RequestClassIds();
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]RequestClassIds");

                string progressText = "启动中...";
                float proress = 0.66f;
                // Boot progress starts at 0.66 here and rises in fixed steps (0.68, 0.70, 0.75,
                // 0.8, 0.9, 1) as each stage completes.
                AppModule.SetBootProgress(progressText, proress);

                // The AB-test results fetched in this step decide every IsAbTestHit call below, so
                // this await has to come before any of the feature flags are set.
                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]Request_ABTest_BatchGroup");
                //检查是否命中AB测试
                await proxy.CheckAbTestBatchGroup();
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]Request_ABTest_BatchGroup");

                //遥测数据上报
                proxy.StartDeviceReport();

                // Performance data upload is forced on in air-test builds and otherwise follows
                // the AB test.
                HTAPMUtil.isNeedUploadPerformanceData =
                    AppDefines.IsAirTest || proxy.IsAbTestHit(AppProxy.EABTestBatchType.EnablePerformanceDataCollection);

                var graphicsDeviceName = SystemInfo.graphicsDeviceName;
                // The graphics device name is matched against software-rendering adapter names;
                // such devices get neither video streaming nor the removed-loading mode.
                bool noValidGraphics = graphicsDeviceName.Contains("Microsoft Basic Render Driver") || graphicsDeviceName.Contains("Software Adapter");
                // Video streaming needs all three conditions: an AB-test hit, a device not flagged
                // as low-memory, and a hardware graphics adapter.
                Dravilix.Morton3D.Player.MortonPlayer.UseVideoStreaming = proxy.IsAbTestHit(AppProxy.EABTestBatchType.EnableVideoStreaming) && !DeviceInfo.LowMemoryDevice && !noValidGraphics;
                GlobalDefine.isRemoveLoading = proxy.IsAbTestHit(AppProxy.EABTestBatchType.EnableRemoveLoading) && !noValidGraphics;
                GlobalDefine.isUseNewJsLogic = proxy.IsAbTestHit(AppProxy.EABTestBatchType.EnableNewJsLogic);
                // Multi-touch is enabled only on Android devices whose model string contains the
                // listed maker name and that hit the AB test; the result is copied to the project
                // runner and to Unity's input setting.
                DeviceInfo.IsMultiTouchEnable = UnityEngine.Application.platform == RuntimePlatform.Android &&
                                                SystemInfo.deviceModel.Contains("HUAWEI") &&
                                                proxy.IsAbTestHit(AppProxy.EABTestBatchType.EnableMultiTouch);
                Hetu.IDE.ProjectRunner.IsMultiTouchEnable = DeviceInfo.IsMultiTouchEnable;
                if (DeviceInfo.IsMultiTouchEnable)
                {
                    Input.multiTouchEnabled = true;
                }
                GoldProxy goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
                // Only when the stored value is -1 is the gold switch taken from the AB test; any
                // other stored value is left as it is.
                if (goldProxy.model.IsGoldOpenInt == -1)
                {
                    goldProxy.model.IsGoldOpen = proxy.IsAbTestHit(AppProxy.EABTestBatchType.Gold);
                }

                goldProxy.model.IsWeeklyFinishRewardOpen = proxy.IsAbTestHit(AppProxy.EABTestBatchType.WeeklyFinishReward);
                proxy.QuestManager.SetQuestFeatureEnabled(proxy.IsAbTestHit(AppProxy.EABTestBatchType.EnableQuestHomepage));
                // This runs after the removed-loading flag was set from the AB test, so on
                // low-memory devices it overrides that result and also turns off the new loading
                // screen.
                if (DeviceInfo.LowMemoryDevice)
                {
                    GlobalDefine.isRemoveLoading = false;
                    GlobalDefine.IsUseNewLoading = false;
                }
                // Needs proxy and the AB-test results, so it has to follow the checks above.
                SetSentryUserContext();
                
                proress = 0.68f;
                AppModule.SetBootProgress(progressText, proress);

                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]UpGrade");
                Dictionary<string, object> startUptype = proxy.BuildCommonTrackProperties();
                // The start-up type is overwritten in order: launcher or client from the command
                // line, then update_program if the updater started the app, then launcher whenever
                // the new-launcher AB test hits, so the last matching rule wins.
                startUptype["start_up_type"] = IsLauncherStarup() ? "launcher" : "client";
                if (IsUpdateLauncherStartup())
                {
                    startUptype["start_up_type"] = "update_program";
                }
                //检查更新
                bool useNewLauncher = proxy.IsAbTestHit(AppProxy.EABTestBatchType.UseNewLauncher);
                if (useNewLauncher)
                {
                    startUptype["start_up_type"] = "launcher";
                    // Both update paths may quit the application; when they return normally, the
                    // sequence continues.
                    await StartLauncherUpdate(Facade, proxy);
                }
                else
                {
                    await CheckUserUpdate(Facade, proxy);
                }

                // BaseLauncher.HasSendStartUp limits the start-up event to one send per process,
                // even if this command runs again.
                if (!BaseLauncher.HasSendStartUp)
                {
                    BaseLauncher.HasSendStartUp = true;
                    Track("u3d_app_start_up",startUptype);
                }

                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]UpGrade");

                // Returning here skips the rest of the sequence, but the finally block still
                // restores the timeout, closes the waiting popup and raises the loading-end event.
                if (_updatePopupVisible) return;
                
                proress = 0.70f;
                AppModule.SetBootProgress(progressText, proress);

                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]GetUserInfo");
                //获取用户信息
                await api.GetUserInfoAsync(proxy.UserId.ToString(), proxy.AccessToken);
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]GetUserInfo");
                // A non-zero error code throws, which lands in the general catch below and sends
                // the user back to the login view; a response that fails to parse is ignored and
                // the previous user stays in place.
                if (api.errorCode == 0)
                {
                    JsonData data_body = api.requestedData["data"];
                    User user = new User();
                    if (user.TryParse(data_body))
                    {
                        proxy.LoginInfo.user = user;

                        // The last login phone is replaced only when the account is non-empty, so
                        // an empty account keeps whatever was stored before.
                        if(!string.IsNullOrEmpty(user.account))
                        {
                            proxy.LastLoginPhone = user.account;
                        }
                    }
                }
                else
                {
                    throw new Exception($"GetUserInfoAsync errorCode: {api.errorCode}, {api.errorMsg}");
                }

                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]Paid");
                // 初始化付费角色
                player3dProxy.GetWhiteList();
                // Awaited, unlike the white-list request just above, so the paid-character data is
                // in place before CDN setup starts.
                await RequestPaidCharacterData();
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]Paid");

                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]MultiCDN");
                //CDN负载均衡
                MultiCdnMgr.Instance.strHost = WebAPI.Instance.strHost;
                await MultiCdnMgr.Instance.InitCdnConfig();
                if (MultiCdnMgr.Instance.Enable)
                {
                    CustomGLoader.MultiDownloadMgrReq = MultiCdnMgr.Instance.RequestExternal;
                    CustomGLoader.OnMultiReqRelease = MultiCdnMgr.Instance.Release;
                }

                // Multi-CDN upload follows its own white-list AB test, and its cache is cleared on
                // every startup.
                MultiCdnUpload.Instance.Enable = proxy.IsAbTestHit(AppProxy.EABTestBatchType.IsInMultiUploadWhiteList);
                MultiCdnUpload.Instance.ClearCache();
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]MultiCDN");

                proress = 0.75f;
                AppModule.SetBootProgress(progressText, proress);

                // This step sets GlobalDefine.UseUniversal, which later decides live-class
                // loading, the profile view and where air-test location data goes, so it must come
                // before those steps.
                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]CheckUseUniversal");
                //检查 Universal
                await CheckUseUniversal();
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]CheckUseUniversal");

                proress = 0.8f;
                AppModule.SetBootProgress(progressText, proress);

                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]CheckUseOldOssSdk");
                //检查是否使用旧版OSS上传SDK
                await proxy.CheckUseOldOssSdk();
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]CheckUseOldOssSdk");
                // Not awaited, so the upload check runs on macOS while startup continues to the
                // reward rules.
                CheckOssSdkUpload();

                proress = 0.9f;
                AppModule.SetBootProgress(progressText, proress);

                //奖励规则
                await RequestGoldRuleCfg();

                proxy.FetchAllWifiBoardDropdownOptions(); // 预加载所有“无线板连接方式”选项, 进入IDE前一定要请求
                proxy.CheckEnableVideoAdapter(); //检查是否开启视频适配（如果开启，视频练习下自动旋转横竖屏）

                proress = 1f;
                AppModule.SetBootProgress(progressText, proress);

                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]ChangeSceneAsync");
                // 切换场景
                await AppModule.ChangeSceneAsync("main");
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]ChangeSceneAsync");
                // Closed only after the main scene has loaded, so the popup stays up through the
                // scene switch.
                CloseModalWait();

                // 初始化日志
                proxy.InitLog();
                proxy.SetAchievementDirty();

                // Live classes are initialised only for the old home page.
                if (!GlobalDefine.UseUniversal)
                {
                    proxy.InitLiveClasses();
                }

                CourseProxy courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
                courseProxy?.Reset();

                // 播放完开机声音
                await WaitForBrandSoundFinish();

                // Hidden only after the brand sound wait above, so the boot screen does not vanish
                // mid-sound; that wait returns at once when no sound was started.
                AppModule.HideBootstrap();

                // The emoji table is built once per process and reused on later runs.
                if (IMMainView.emojiDic == null) IMMainView.InitEmojiDic();

                // Runs after CheckUseUniversal, because it stores location data on LessonProxy or
                // AppProxy according to UseUniversal.
                CheckAirTest();

                //渲染进入大厅画面          
                UIUtil.NavigateMain();
                
                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]NavigateMain");
                // KeyOfShow is stored with itself as the value once the profile view has been
                // shown, so any non-empty value means it was shown before.
                bool showed = !string.IsNullOrEmpty(PlayerPrefs.GetString(proxy.KeyOfShow, ""));
                // The branches are tried in order. Air-test builds, a filled-in profile (both
                // nicknames, plus a Girl or Boy gender unless on mobile), and a mobile user who
                // has already seen the view all leave the lobby as it is; only the last branch
                // opens the profile editor.
                if (AppDefines.IsAirTest)
                {

                }
                else if (!string.IsNullOrEmpty(proxy.UserInfo.childNickname) && !string.IsNullOrEmpty(proxy.UserInfo.nickname) &&
                         (proxy.UserInfo.childGender.ToString() == "Girl" || proxy.UserInfo.childGender.ToString() == "Boy" || UnityEngine.Application.isMobilePlatform))
                {

                }
                else if (showed && UnityEngine.Application.isMobilePlatform)
                {
                    //skip
                }
                else
                {
                    // force is true on desktop and false on mobile, and skip is always its
                    // opposite; for example, a desktop user with an incomplete profile gets force
                    // true and skip false.
                    bool force = !UnityEngine.Application.isMobilePlatform;
                    bool skip = !force;  // 编辑完成后无返回按钮

                    string targetView = GlobalDefine.UseUniversal
                        ? "UserProfile.Universal"
                        : "UserProfile.Main";
                    
                    UniversalInitialization.navigateImmediate = true;
                    Facade.NavigateView(targetView, force, skip);
                    // The shown mark matters only on mobile, where the third branch reads it;
                    // desktop users with an incomplete profile reach this branch on every start.
                    PlayerPrefs.SetString(proxy.KeyOfShow, proxy.KeyOfShow);
                    PlayerPrefs.Save();
                }
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]NavigateMain");

                VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]CheckJsCodeUpdate");
                // Runs after the lobby is shown, so the user already sees the main view while the
                // code update check is awaited.
                await PythonSoftUtil.CheckJsCodeUpdate();
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]CheckJsCodeUpdate");

                // 预加载 codeIDE
                if (!DeviceInfo.LowMemoryDevice)
                {
                    // The code IDE is pre-created only on devices not flagged as low-memory that
                    // have removed-loading on; its URL is set first and the pre-create follows a
                    // 30 ms delay.
                    if (GlobalDefine.isRemoveLoading)
                    {
                        CommonWebIdeUtil.Instance.webUrl = CppNewCodeViewController.CodeIDEServer;
                        await FSTask.Delay(30);
                        CommonWebIdeUtil.Instance.PreCreateWebIde();
                    }
                }

                // Channel processing needs a positive user id; zero or negative ids skip it.
                if (proxy.UserId > 0)
                {
                    VeryFS.Framework.Utility.UtilityHelper.DoLogStart("[EnterLobby]ProcessChannel");
                    await proxy.ProcessChannel();
                    VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]ProcessChannel");
                }

                // 发现页需要以下内容，故放在登录/自动登陆里进行
                if (!AppDefines.IsAirTest)
                {
                    EyeProtection.Instance.Init();
                }
                
                // Assigned on every run, so the latest run's handler replaces any earlier one.
                IDEProxy.OnBtnMoreModuleClick = () =>
                {
                    Facade.ShowWindowAsync("PopupExtend.Morton", null, true);
                };
            }
            catch (ResourceLoaderException e)
            {
                // Resource loader failures release their loader and are only logged; unlike other
                // errors, they do not send the user to the login view.
                HotLog.Error(e.Message);
                e.loader.Release();
            }
            catch (Exception e)
            {
                HotLog.Error(e.Message);

                // Navigation to login and the hint happen only when the login view is not already
                // current, so a failure while on login does not navigate again.
                if (!UIUtil.CurrentIsLogin())
                {
                    UIUtil.NavigateLogin();
                    Facade.ShowHint("登陆出错，请重新登陆");
                }
            }
            finally
            {
                HttpRequest.Instance.showModalWaitTimeMs = oldWaitTimeMs;
                CloseModalWait();
                // Runs on every exit path, so listeners of the loading-end event are notified
                // whether the sequence finished, returned early or failed.
                RaiseUnityActionEvent(LoadingEnd);
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby]ExecuteAsync");
            }
        }
        
        
        /// <summary>
        /// Only on a macOS player with the old SDK not yet selected does it upload a check text; a
        /// verify result of 1 switches AppDefines.isOldSDKUpload on and tracks the mismatch, and
        /// any other result leaves the setting unchanged. It uses the static proxy, so ExecuteAsync
        /// must have set that first.
        /// </summary>
        private static async FSTask CheckOssSdkUpload()
        {
            if (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer && !AppDefines.isOldSDKUpload)
            {
                int result = await OssTextUtil.UploadAndVerifyText("oss_sdk_check", proxy.UserId, $"{proxy.UserId}_oss_sdk_check");
                if (result == 1)
                {
                    AppDefines.isOldSDKUpload = true;
                    HotLog.Debug($"[EnterLobby] OssTextUtil content mismatch on Mac, switch to old SDK upload");
                    WebAPI.Instance.TrackU3D(proxy.BuildTrackU3DData("oss_sdk_check", UnityEngine.Application.platform.ToString() + "_misMatch", 0));
                }
            }
        }

        /// <summary>
        /// Loads the sound before checking the toggle, and plays it only when the user toggle is on
        /// and the stored day of the month differs from today's. For example, a stored 14 with
        /// today being the 15th plays the sound and stores 15, while a second launch on the 15th
        /// stays silent.
        /// </summary>
        private async void PlayBrandSound()
        {
            string brandAudioRes = "audio/launcher_brand1.mp3";
            await AudioModule.LoadSound(brandAudioRes);
            bool playBrandSound = CommHelper.GetBrandToggle();
            var lastPlayDay = VeryFS.Framework.Utility.UtilityHelper.GetInt(BRAND_SOUND_KEY);
            bool shouldPlay = lastPlayDay != DateTime.Now.Day;
            if (shouldPlay && playBrandSound)
            {
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby] play brand sound start");
                SensorsAnalytics.SensorsDataAPI.Track("coding_app_startup_brandVoice_play", proxy.BuildCommonTrackProperties());
				brandSoundInstance =  AudioModule.PlaySound(brandAudioRes);
                VeryFS.Framework.Utility.UtilityHelper.SetInt(BRAND_SOUND_KEY, DateTime.Now.Day);
                VeryFS.Framework.Utility.UtilityHelper.DoLogEnd("[EnterLobby] play brand sound end");
            }
        }
        /// <summary>
        /// Polls every 100 ms while a started sound is still playing; with no instance it returns
        /// immediately.
        /// </summary>
        private async FSTask WaitForBrandSoundFinish()
        {
			while(brandSoundInstance != null && brandSoundInstance.IsPlaying)
			{
				await FSTask.Delay(100);
			}
        }

        /// <summary>
        /// On air-test builds only, reads lesson location data from the deep link, or from the
        /// clipboard when there is no deep link, and stores valid data with autoEnter set. Any
        /// exception is logged and leaves the location unset.
        /// </summary>
        private void CheckAirTest()
        {
            if(!AppDefines.IsAirTest)
            {
                return;
            }
            
            try
            {
                LocationUnitData data = null;
                string url = global::ProcessDeepLinkMngr.Instance.deeplinkURL;
                Debug.LogFormat("[EnterLobbyCommand] deeplinkURL : {0}", url);
                if(!string.IsNullOrEmpty(url))
                {
                    var deepLinkUri = new Uri(url);
                    // Uri.Query includes the leading question mark, so the first character is
                    // removed before parsing; a link with no query gives an empty string, Remove
                    // then throws, and the catch below logs it.
                    var dict = global::ProcessDeepLinkMngr.ParseUrlParameters(deepLinkUri.Query.Remove(0, 1));
                    data = LocationUnitData.Parse(dict);
                }
                else
                {
                    string text = GUIUtility.systemCopyBuffer;
                    Debug.LogFormat("[EnterLobbyCommand] systemCopyBuffer : {0}", text);
                    // Clipboard text that is not JSON throws here and is logged by the catch; no
                    // location is set.
                    JsonData jsonData = JsonMapper.ToObject(text);
                    data = LocationUnitData.Parse(jsonData);
                    if(data != null && data.isValid())
                    {
                        // The clipboard is cleared only after valid data is found, so unrelated
                        // clipboard content is left alone and a later launch does not read the
                        // same data again.
                        GUIUtility.systemCopyBuffer = string.Empty;
                    }
                }

                if(data != null && data.isValid())
                {
                    data.autoEnter = true;
                    // Where the data goes depends on UseUniversal: LessonProxy's model for the
                    // universal home page, AppProxy otherwise.
                    if(GlobalDefine.UseUniversal)
                    {
                        LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                        lessonProxy.model.locationUnit = data;
                    }
                    else
                    {
                        proxy.LocationUnit = data;
                    }
                    
                }
            }
            catch(Exception e)
            {
                Debug.LogErrorFormat("[EnterLobbyCommand] OnLoginResult exception : {0}", e.ToString());
            }
        }

        #endregion

        /// <summary>
        /// 读取gray key 如果有使用新launcher
        /// </summary>
        /// <returns></returns>
        private bool UseNewLauncher()
        {
            // Reads WebAPI.Instance's last response rather than making a request, so the result
            // depends on whichever call ran just before.
            if (WebAPI.Instance.errorCode == 0)
            {
                JsonData data = WebAPI.Instance.requestedData["data"];
                if (data != null)
                {
                    if (data.Count > 0)
                    {
                        if (data.ContainsKey("experimentId") && data.ContainsKey("group") && data["group"] != null)
                        {
                            List<string> grayIds = new List<string>();
                            string idOfEnable;
                            string idOfDisable;
                            // Each group entry is turned into a string through interpolation, so
                            // entries can be compared against the fixed string ids.
                            for (int i = 0; i < data["group"].Count; i++)
                            {
                                grayIds.Add($"{data["group"][i]}");
                            }
                            //灰度ID,TestCN0:2325 ReleaseCN:1701
                            idOfEnable = "1701";
                            //该灰度ID是为了让旧launcher打开，这样新launcher找不到灰度ID就不会强制更新
                            idOfDisable = "1700";
                            if (WebAPI.IsTesting)
                            {
                                idOfEnable = "2325";
                                idOfDisable = "2324";
                            }
                            // True only when the enable id is in the group list and the disable id
                            // is not. For example, groups [1701] give true and [1701, 1700] give
                            // false; when WebAPI.IsTesting is set, the testing pair is used
                            // instead.
                            if(grayIds.Contains(idOfEnable) && !grayIds.Contains(idOfDisable))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // Any error code, missing or empty data, or missing experimentId or group keys ends
            // here with false.
            return false;
        }

        /// <summary>
        /// 请求付费角色数据
        /// </summary>
        public async FSTask RequestPaidCharacterData()
        {
            // isTesting代表预发，0是预发，1是正式
            if (WebAPI.IsTesting)
            {
                //“IdeM3Plus”的测试环境
                if (WebAPI.UseT0)
                {
                    // The IDE environment is "testing0" or "testing1" when testing, depending on
                    // WebAPI.UseT0, and "product" otherwise; the asset host is copied from WebAPI
                    // after that.
                    IDEGUI.Data.DataIDE.appEnv = "testing0";
                }
                else
                {
                    IDEGUI.Data.DataIDE.appEnv = "testing1";
                }
            }
            else
            {
                //“IdeM3Plus”的线上环境
                IDEGUI.Data.DataIDE.appEnv = "product";
            }
            IDEGUI.Data.DataIDE.defaultAssetHost = WebAPI.Instance.AssetHost;

            // The white-list flag is first cleared and then set true on both proxies just below,
            // so the fetch branch runs on every call.
            proxy.IsInWhiteList = false;
            var api = WebAPI.Instance;
            try
            {
                long userId = proxy.UserId;

                // 方便单机调测
                global::ScratchIDE.Proxy.IDEProxy.IsInWhiteList = proxy.IsInWhiteList = true;
                // 方便单机调测

                IDEGUI.Data.DataUser.GlobalTotalCoin = 0;
                // Coin total and materials are reset before any fetch, so a failed fetch leaves
                // them empty rather than holding earlier values.
                IDEGUI.Data.DataManager.Instance.Materials.Reset();

                if (proxy.IsInWhiteList)
                {
                    //获取引导数据
                    api.PollRequestStudyRatingWeek(userId);
                    //从服务器获取物料版本号
                    await proxy.CheckMaterialUpdateAsync(userId);
                    // Runs after the material version check has been awaited; the study-rating
                    // poll above is started without awaiting.
                    await api.InitShelfInfo(userId);// 拉取付费角色信息
                    Log.Debug("[PaidCharacter] get data finish");
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed so the lobby sequence continues without
                // paid-character data.
                HotLog.Error($"InitClassesData Error: {e.Message}");
            }
        }

        /// <summary>
        /// Downloads the installer at url with resume support and boot-screen progress, then tells
        /// the user to quit, quits and opens the file. It returns true only on that path; it
        /// returns false when the user quits after a failure or when any step throws.
        /// </summary>
        private static async FSTask<bool> DownloadPackage(string url)
        {
            try
            {
                var bootstrap = await AppModule.ShowBootstrap();
                UIBootstrap uiBootstrap = bootstrap;
                uiBootstrap.SetText($"正在下载安装包...");

                UnityEngine.Debug.LogFormat("开始下载安装包{0}", url);
                string filename = Path.GetFileName(url);
                string docPath = "";
                // The target folder depends on the platform. On Windows it is the parent of the
                // data folder, e.g. "D:/Tool/app_Data" becomes "D:/Tool"; on macOS it is the
                // persistent data path minus its last character; on Android it is the persistent
                // data path; elsewhere only the bare file name is used.
                if (UnityEngine.Application.platform == RuntimePlatform.WindowsPlayer ||
                    UnityEngine.Application.platform == RuntimePlatform.WindowsEditor)
                {
                    docPath = UnityEngine.Application.dataPath;
                    docPath = docPath.Substring(0, docPath.LastIndexOf('/'));
                }
                else if (UnityEngine.Application.platform == RuntimePlatform.OSXPlayer ||
                         UnityEngine.Application.platform == RuntimePlatform.OSXEditor)
                {
                    docPath = ResourceModule.PersistentDataPath;
                    docPath = docPath.Remove(docPath.Length - 1);
                }
                else if (UnityEngine.Application.platform == RuntimePlatform.Android)
                {
                    docPath = ResourceModule.PersistentDataPath;
                }
                var downloadPackagePath = string.IsNullOrEmpty(docPath) ? filename : $"{docPath}/{filename}";
                UnityEngine.Debug.LogFormat("安装包下载到{0}", downloadPackagePath);
                var directoryName = Path.GetDirectoryName(downloadPackagePath);
                if (!string.IsNullOrEmpty(directoryName))
                {
                    if (!Directory.Exists(directoryName))
                        Directory.CreateDirectory(directoryName);
                }

                long fileSize = 0;
                // A HEAD request reads Content-Length before downloading; a missing or unparsable
                // length leaves fileSize at 0, which throws and ends in the error message box.
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "HEAD";
                request.AllowWriteStreamBuffering = true;
                using (var res = request.GetResponse())
                {
                    if (Int64.TryParse(res.Headers.Get("Content-Length"), out var length))
                    {
                        fileSize = length;
                    };
                }

                if (fileSize == 0)
                {
                    throw new Exception("can't find download file");
                }

                //埋点: 端内弹窗，点击开始下载包体
                var openTrackData = proxy.BuildCommonTrackProperties();
                openTrackData["client_update_version"] = _serverVersion.ToString();
                Track("coding_clientUpdatePage_download_start", openTrackData);

                bool isComplete = false;
                long breakPoint = 0;
                // An existing file at the target path counts as a partial download: its length
                // becomes the resume point, and a file already at or beyond the reported size
                // skips the transfer.
                if (File.Exists(downloadPackagePath))
                {
                    var file = new FileStream(downloadPackagePath, FileMode.Open, FileAccess.Read);
                    breakPoint = file.Length;
                    file.Close();
                }

                VeryFS.Framework.App.DownloadHandler downloadHandler = null;
                while (!isComplete)
                {
                    var progress = 0f;
                    if (breakPoint < fileSize)
                    {
                        var uwr = UnityWebRequest.Get(url);

                        // UnityWebRequest.timeout is in seconds, so each attempt may run up to 900
                        // seconds before Unity aborts it.
                        uwr.timeout = 900;
                        //alloc细节，资源大时，加载的内存peak会很多，这个设置可以吃掉多余内存。
                        uwr.disposeDownloadHandlerOnDispose = true;
                        downloadHandler =
                            new VeryFS.Framework.App.DownloadHandler(downloadPackagePath);
                        // The range header starts at the handler's current length, so each retry
                        // continues from the bytes already on disk instead of starting over.
                        uwr.SetRequestHeader("range", $"bytes={downloadHandler.CurrLength}-");
                        uwr.downloadHandler = downloadHandler;
                        uwr.SendWebRequest();

                        try
                        {
                            // Polls once per frame until the request finishes or reports an error.
                            while (!uwr.isDone && uwr.error == null)
                            {
                                await UnityAsyncExtensions.AsTask(new WaitForEndOfFrame());
                                // Progress is bytes on disk over the reported size; for example,
                                // 30,000,000 of 120,000,000 bytes shows 0.25.
                                progress = (float)downloadHandler.CurrLength / fileSize;
                                uiBootstrap.SetProgress(progress);
                            }
                            if (uwr.error == null)
                            {
                                isComplete = true;
                                progress = 1;
                                uiBootstrap.SetProgress(progress);
                            }
                            else
                            {
                                isComplete = false;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Info("ForeUpdate wrong " + e.Message);
                        }
                        // The handler is closed and the request aborted and disposed on every
                        // pass, success or not, and the next attempt creates fresh ones.
                        downloadHandler.Close();
                        uwr.Abort();
                        uwr.Dispose();
                        uwr = null;
                    }
                    else
                    {
                        isComplete = true;
                        progress = 1;
                        uiBootstrap.SetProgress(progress);
                    }

                    // After a failed pass the user chooses: a result of 0 quits and returns false,
                    // and any other answer loops to try again.
                    if (!isComplete)
                    {
                        int result = await UIModule.MsgBox("网络错误", $"下载失败,请检查网络后重试.", MsgBoxType.YesNo);
                        if (result == 0)
                        {
                            UnityEngine.Application.Quit();
                            return false;
                        }
                    }
                }

                //埋点: 端内弹窗，包体下载完成
                var closeTrackData = proxy.BuildCommonTrackProperties();
                closeTrackData["client_update_version"] = _serverVersion.ToString();
                Track("coding_clientUpdatePage_download_complete", closeTrackData);
                await UIModule.MsgBox("下载完成", $"最新安装包下载完成！请退出安装", MsgBoxType.OkOnly);
                // The app quits before the installer is opened through a file URL.
                UnityEngine.Application.Quit();
                UnityEngine.Application.OpenURL($"file://{downloadPackagePath}");
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including the missing-size case, is logged and shown in a message
                // box, and the method returns false so the caller falls back to opening the URL.
                UnityEngine.Debug.LogErrorFormat("下载安装包错误 {0} {1}", e.Message, e.StackTrace);
                await UIModule.MsgBox("下载安装包错误", $"下载安装包错误: {e.Message}", MsgBoxType.OkOnly);
            }

            return false;
        }
        
        /// <summary>
        /// New-launcher path: asks the server for an update and shows the popup when the server
        /// version is newer and the update is either mandatory or not ignored today. Accepting
        /// writes the new version and a startup batch file into the tool folder next to the data
        /// folder, opens the updater, waits five seconds and quits. Declining a skippable update
        /// stores today's ignore key, and exceptions are logged so the lobby continues.
        /// </summary>
        public static async FSTask StartLauncherUpdate(VeryFacade facade, AppProxy proxy)
        {
            try
            {
               WebAPI api = WebAPI.Instance;
               if (api.NeedCheckUpdate)
               {
                   await api.CheckUpdate(proxy.UserId);
            
                   if (api.errorCode == 0)
                   {
                       JsonData data_body = api.requestedData["data"];
                       if (data_body != null)
                       {
                           string updateType = (string)data_body["updateType"];
                           bool skip = (bool)data_body["skip"];
                           string newVersion = (string)data_body["newVersion"];
                           string url = (string)data_body["url"];
                           Debug.LogFormat("NewLauncher: sever {0} app {1}", newVersion, AppDefines.AppVersion.ToString());
                           System.Version newServerVersion = new System.Version(newVersion);
                           // The ignore key joins user id, server version and today's date, so
                           // declining hides the popup only for that version and only for the rest
                           // of that day; a new day or a new version changes the key and the popup
                           // returns.
                           string ignoreUpdateKey = $"{proxy.UserId}_{newVersion}_{DateTime.Today}";
                           // A skip value of false shows the popup even when the stored ignore key
                           // matches, so only skippable updates can be ignored.
                           if (newServerVersion > AppDefines.AppVersion && (!skip || IgnoreUpdateVersion != ignoreUpdateKey))
                           {
                               //打点：app启动后弹窗弹窗曝光事件
                               var trackData = proxy.BuildCommonTrackProperties();
                               trackData["update_type"] = "update_program";
                               trackData["client_update_version"] = newVersion;
                               Track("coding_updataPopup_show", trackData);
                               
                               var ret = await facade.ShowWindowAsync("PopupUpdate.Common", new object[] { skip, newVersion }, true);
                               HotLog.Info("PopupUpdate ret = " + ret);
                               
                               //打点：app启动后弹窗弹窗点击事件
                               var trackClickData = proxy.BuildCommonTrackProperties();
                               trackClickData["update_type"] = "update_program";
                               trackClickData["client_update_version"] = newVersion;
                               trackClickData["button_name"] = ret == 1 ? "updateNow" : "cancel";
                               Track("coding_updataPopup_click", trackClickData);
                               if (ret == 1)
                               {
                                   var appPath = UnityEngine.Application.dataPath + "/../ide-tool-win32-x64";
                                   var batPath = appPath + "/startup.bat";
                                   var updaterPath = appPath + "/ht-updater.exe";
                                   var versionPath = appPath + "/version.txt";
                                   if (!File.Exists(versionPath))
                                   {
                                       File.Create(versionPath).Dispose();
                                   }

                                   File.WriteAllText(versionPath, newVersion);
                                   // The batch file runs ide-tool.exe with /nexit from the batch
                                   // file's own drive and folder, taken from %~d0%~p0.
                                   var newCommands = "@echo off\n set currentPath=%~d0%~p0\n %currentPath%ide-tool.exe /nexit";
                                   File.WriteAllText(batPath, newCommands);
                                   UnityEngine.Application.OpenURL($"file://{updaterPath}");
                                   // The five-second wait gives the updater time to start before
                                   // this process quits.
                                   await FSTask.Delay(5000);
                                   UnityEngine.Application.Quit();
                               }
                               else
                               {
                                   if (skip)//忽略这次更新
                                   {
                                       IgnoreUpdateVersion = ignoreUpdateKey;
                                   }
                               }
                           }
                       }
                   }
               }
            }
            catch (Exception e)
            {
                Debug.LogFormat("{0}    {1}", e.ToString(), e.StackTrace);
            }
        }
        
        /// <summary>
        /// Old-launcher path with the same server check as StartLauncherUpdate. It also records the
        /// server version and guards the popup with _updatePopupVisible. On acceptance it restarts
        /// through the launcher, downloads an .exe or .dmg installer, or opens the url, and then
        /// quits. Failures are logged and the lobby continues.
        /// </summary>
        public static async FSTask CheckUserUpdate(VeryFacade facade, AppProxy proxy)
        {
            try
            {
               WebAPI api = WebAPI.Instance;
               if (api.NeedCheckUpdate)
               {
                   await api.CheckUpdate(proxy.UserId);
            
                   if (api.errorCode == 0)
                   {
                       JsonData data_body = api.requestedData["data"];
                       if (data_body != null)
                       {
                           string updateType = (string)data_body["updateType"];
                           bool skip = (bool)data_body["skip"];
                           string newVersion = (string)data_body["newVersion"];
                           string url = (string)data_body["url"];
                           Debug.LogFormat("OldLauncher: sever {0} app {1}", newVersion, AppDefines.AppVersion.ToString());
                           System.Version newServerVersion = new System.Version(newVersion);
                           // Stored before the newer-version test so DownloadPackage can report it
                           // in its tracking events.
                           _serverVersion = newServerVersion;
                           string ignoreUpdateKey = $"{proxy.UserId}_{newVersion}_{DateTime.Today}";
                           if (newServerVersion > AppDefines.AppVersion && (!skip || IgnoreUpdateVersion != ignoreUpdateKey))
                           {
                               // 未弹窗则以防万一再检测一次，避免多次弹窗
                               if (!_updatePopupVisible)
                               {
                                   var trackData = proxy.BuildCommonTrackProperties();
                                   // The update type is reported as the app-store flow or the
                                   // old-update flow, depending on CommHelper.IsAppStore.
                                   trackData["update_type"] = CommHelper.IsAppStore? "app_store" : "old_update";
                                   trackData["client_update_version"] = newVersion;
                                   Track("coding_updataPopup_show", trackData);

                                   // The flag is true only while the popup is awaited, which is
                                   // the window in which the check in ExecuteAsync can see it set.
                                   _updatePopupVisible = true;
                                   var ret = await facade.ShowWindowAsync("PopupUpdate.Common", new object[] { skip, newVersion }, true);
                                   _updatePopupVisible = false;
                                   HotLog.Info("PopupUpdate ret = " + ret);

                                   var trackClickData = proxy.BuildCommonTrackProperties();
                                   trackClickData["update_type"] = CommHelper.IsAppStore ? "app_store" : "old_update";
                                   trackClickData["client_update_version"] = newVersion;
                                   trackClickData["button_name"] = ret == 1 ? "updateNow" : "cancel";
                                   Track("coding_updataPopup_click", trackClickData);
                                   var isLauncherStartup = IsLauncherStarup();
                                   if (ret == 1)
                                   {
                                       HotLog.Info($"进入灰度下载流程url={url}");
                                       Debug.LogFormat("launcher启动 {0}", isLauncherStartup);
                                       // When started from the launcher, the current user's data
                                       // is saved and ht-launcher.exe in the parent folder of the
                                       // data path is opened before quitting.
                                       if (isLauncherStartup)
                                       {
                                           proxy._saveCurUserData();
                                           var docPath = $"file://{UnityEngine.Application.dataPath}";
                                           UnityEngine.Debug.LogFormat(docPath);
                                           docPath = docPath.Substring(0, docPath.LastIndexOf('/'));
                                           var filePath = $"{docPath}/ht-launcher.exe";
                                           UnityEngine.Debug.LogFormat("启动程序{0}", filePath);
                                           UnityEngine.Application.OpenURL(filePath);
                                           UnityEngine.Application.Quit();
                                       }
                                       else
                                       {
                                           // Only .exe and .dmg urls are downloaded in-app, and a
                                           // false download result opens the url and quits; any
                                           // other url is opened directly.
                                           if (url.EndsWith(".exe") || url.EndsWith(".dmg"))
                                           {
                                               var downloadResult = await DownloadPackage(url);
                                               if (!downloadResult)
                                               {
                                                   UnityEngine.Application.OpenURL(url);
                                                   UnityEngine.Application.Quit();
                                               }
                                           }
                                           else
                                           {
                                               UnityEngine.Application.OpenURL(url);
                                               UnityEngine.Application.Quit();
                                           }
                                       }
                                   }
                                   else
                                   {
                                       if (skip)//忽略这次更新
                                       {
                                           IgnoreUpdateVersion = ignoreUpdateKey;
                                       }
                                   }
                               }
                           }
                       }
                   }
               }
            }
            catch (Exception e)
            {
                Debug.LogFormat("{0}    {1}", e.ToString(), e.StackTrace);
            }
        }

        /// <summary>
        /// UseUniversal is the inverse of the old-home-page AB test; it is saved per user as 1 or
        /// 0, under a key of user id and flag name, before the universal initialisation is awaited.
        /// </summary>
        private static async FSTask CheckUseUniversal()
        {
            WebAPI api = WebAPI.Instance;
            AppProxy proxy = (AppProxy) VeryFacade.Instance.RetrieveProxy("AppProxy");
            GlobalDefine.UseUniversal = !proxy.IsAbTestHit(AppProxy.EABTestBatchType.UseOldHomePage);
            PlayerPrefs.SetInt($"{proxy.UserId}_{nameof(GlobalDefine.UseUniversal)}",GlobalDefine.UseUniversal ? 1 : 0);
            await UniversalInitialization.Initialize();
        }

        /// <summary>
        /// Passes the disable-Sentry AB result, the user id as a string, and a line with app
        /// version and identification to the Sentry setup; it relies on proxy and the AB results
        /// already being loaded.
        /// </summary>
        private void SetSentryUserContext()
        {
            string userId = $"{proxy.UserId}";
            string reportVersion = $"APP_Version={AppDefines.AppVersion}, APP_Identification={AppDefines.Identification}";
            SentryBootstrap.SetSentryState(proxy.IsAbTestHit(AppProxy.EABTestBatchType.DisableSentry), userId, reportVersion);
        }

        /// <summary>
        /// Every tracking event in this class goes through this one call to the analytics SDK.
        /// </summary>
        private static void Track(string eventName, Dictionary<string, object> property)
        {
            SensorsAnalytics.SensorsDataAPI.Track(eventName, property);
        }

        /// <summary>
        /// Fetches the reward rules and stores them on the gold model when the response has no
        /// error and a non-empty data object that parses; otherwise the existing rules stay.
        /// Exceptions are logged and swallowed so startup carries on.
        /// </summary>
        private async FSTask RequestGoldRuleCfg()
        {
            try
            {
                var api = WebAPI.Instance;

                await api.RequestGoldRuleCfg();

                if (api.errorCode == 0)
                {
                    var data = api.requestedData["data"];
                    if (data != null && data.Count > 0)
                    {
                        LessonProxy lessonProxy = Facade.RetrieveProxy("LessonProxy") as LessonProxy;
                        // A null parse result stores nothing and leaves the gold model's rules
                        // unchanged.
                        var ruleConfig = RuleConfigRoot.FromJson(data);
                        if (ruleConfig != null)
                        {
                            var goldProxy = Facade.RetrieveProxy("GoldProxy") as GoldProxy;
                            goldProxy.model.goldRuleConfig = ruleConfig;
                            goldProxy = null;
                        }
                        lessonProxy = null;
                        ruleConfig = null;
                    }
                    data = null;
                }
                api = null;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("[EnterLobbyCommand] RequestGoldRuleCfg exception:" + e.ToString());
            }
        }
    }
}
