/*
 * Runs the client's two-stage boot as public static entry points. Initialize registers the first
 * mediators, commands and proxies, with AppProxy among them. It then calls OnInitialize for the
 * second wave of registrations and for global flags that depend on the device. Initialize has to
 * run before Startup, because the boot path retrieves AppProxy and dereferences it. Startup starts
 * the video plugin and fires StartupAsync without awaiting it. StartupAsync loads config tables,
 * UI packages, sounds and strings, sets up analytics, and then routes by launch argument to a
 * special mode, to an automatic login or to the login view.
 */
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Framework = VeryFS.Framework;
using Utilities = VeryFS.Utilities;

namespace Scripts.Hotfix
{
    using Utilities;
    using Framework.Runtime;
    using Framework.Runtime.MVC;
    using FairyGUI;
    using Framework.App;
    using Application;
    using Framework.Utility;
    using Application.Models;
    using Utilities.Async;
    using global::Commands;
    using Hetu.IDE;
    using SensorsAnalytics;
    using Hardware;
    using ScratchIDE;

    /// <summary>
    /// Holds only static members and no fields. All shared state lives in the facade, in the
    /// singletons and in static settings on other types.
    /// </summary>
    public static class Entry
    {
        /// <summary>
        /// Reports the asset version from the resource module, cast to int.
        /// </summary>
        public static int GetVersion()
        {
            return (int)ResourceModule.AssetVersion;
        }

        /// <summary>
        /// Called only from Initialize, after AppProxy and CourseProxy are registered, which the
        /// retrieval further down depends on. Uses += for two event subscriptions, so calling it
        /// twice would run each of those handlers twice.
        /// </summary>
        private static void OnInitialize()
        {
            HardwareDebugFlags.LogEnabledFlagsIfAny();

            Scratch2DViewName.RegisterMediators();
            Scratch2DEvents.RegisterCommands();
            HotViewName.RegisterMediatorFactory<PopupScratch2DMorton>(false);
            VeryFacade.Instance.RegisterProxy(new Scratch2DProxy());
            CreationConsts.RegisterMediators();
            VeryFacade.Instance.RegisterProxy(new Player3DProxy());
            VeryFacade.Instance.RegisterProxy(new Player3DProxyInClass());
            VeryFacade.Instance.RegisterProxy(new HomepageProxy());
            VeryFacade.Instance.RegisterProxy(new LessonProxy());
            VeryFacade.Instance.RegisterProxy(new LiveProxy());
            VeryFacade.Instance.RegisterProxy(new FreeCreationProxy());
            VeryFacade.Instance.RegisterProxy(new GoldProxy());
            // The IDE, homework and review screens retrieve these proxies by name; nothing else
            // registers them.
            VeryFacade.Instance.RegisterProxy(new CodeQuestionProxy());
            VeryFacade.Instance.RegisterProxy(new Proxies.HomeWorkProxy());
            VeryFacade.Instance.RegisterProxy(new Proxies.QuestionExcellentFinish());
            VeryFacade.Instance.RegisterProxy(new Proxies.StageProxy());
            VeryFacade.Instance.RegisterProxy(new ScratchIDESettingProxy());
            VeryFacade.Instance.RegisterProxy(new ReviewProxy());
            VeryFacade.Instance.RegisterProxy(new PythonSoftProxy());
            VeryFacade.Instance.RegisterProxy(new OfficialProxy());
            VeryFacade.Instance.RegisterProxy(new PythonEditeProxy());

            // Removing first drops whatever mapping already exists under this notification name,
            // so only the new factory below handles it.
            VeryFacade.Instance.RemoveCommand(CommandName.CMD_ENTER_FREE_CREATION);
            VeryFacade.Instance.RegisterCommand(CommandName.CMD_ENTER_FREE_CREATION, () => new EnterFreeCreationCommand());
            // A few notifications are registered by literal string instead of a CommandName
            // constant, so senders must use exactly the same text.
            VeryFacade.Instance.RegisterCommand("Hetu.IDE.CMD_OPEN_CREATIVEPRODUCT", () => new OpenCreativeStudentCommand());
            VeryFacade.Instance.RegisterCommand(CommandName.CMD_RUN_SCRACTCH3D_HOMEWORK_CORRECTION, () => new Scratch3DHomeworkCorrectionCommand());
            VeryFacade.Instance.RegisterCommand("Hetu.IDE.CMD_OPEN_CREATIVESTAGE", () => new OpenCreativeStageCommand());
            VeryFacade.Instance.RegisterCommand(CommandName.Command_AfterInitializeScene, () => new AfterInitializeSceneCommand());
            VeryFacade.Instance.RegisterCommand("CMD_ENTER_SOFT_CODE_TEACHER_MODE", () => new EnterSoftCodeCommand());
            VeryFacade.Instance.RegisterCommand(QRCode.CommandName.CMD_QR_ROUTE, () => new RouteQRCodeCommand());

            ModalWaitListener.Listen();
            // TimeUtil.OnUpdate now runs on every app update tick, which keeps the time utility
            // advancing before the later server-time syncs.
            AppModule.onUpdate += TimeUtil.OnUpdate;
            UIToolkitPatcher.DoPatch();
            // The as-cast would give null if the proxy were missing or of another type, and the
            // next line dereferences it. AppProxy must therefore already be registered, which
            // Initialize does before calling this method.
            AppProxy mProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // Records the local wall-clock time at initialization as the app's start date.
            mProxy.StartDate = System.DateTime.Now;
            mProxy.QuestManager.Init();
            HttpRequest.RequestData.SendSensorEvent += WebAPI.WebApiSendSensorData;
            HttpRequest.EnableJsonConverter = true;
            // Turns on the JSON converter globally and registers one API path prefix with it,
            // ending in an open query parameter.
            HttpRequest.RegisterJsonConverterAPI("/einstein-logic/v1/quality/submit?subjectId=");
            CreationQualitySettings.Instance.QualityDetector = CreationQualityDetector.DetectQualityLevel;
            // Low-resource mode follows the low-memory flag on every platform, while the
            // colour-touch compression on the next line needs both an iPhone and low memory.
            HetuUtils.UseLowResource = DeviceInfo.LowMemoryDevice;
            IDEGUI.IDE.CompressWhenNoColorTouching = UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer && DeviceInfo.LowMemoryDevice;
            //低端机字体映射
            if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer
                && DeviceInfo.LowMemoryDevice)
            {
                // On low-memory iPhones, four font names are all mapped to one medium-weight font
                // loaded from the same resource path. Each ContainsKey guard keeps a mapping that
                // already exists and avoids adding a key twice.
                if (!FontManager.sFontFactory.ContainsKey("FZCuYuan-M03S"))
                {
                    FontManager.sFontFactory.Add("FZCuYuan-M03S", FontManager.GetFont("Fonts/SourceHanSansCN-Medium"));
                }
                if (!FontManager.sFontFactory.ContainsKey("FZCY-Simple"))
                {
                    FontManager.sFontFactory.Add("FZCY-Simple", FontManager.GetFont("Fonts/SourceHanSansCN-Medium"));
                }
                if (!FontManager.sFontFactory.ContainsKey("SourceHanSansCN-Bold"))
                {
                    FontManager.sFontFactory.Add("SourceHanSansCN-Bold", FontManager.GetFont("Fonts/SourceHanSansCN-Medium"));
                }
                if (!FontManager.sFontFactory.ContainsKey("HYYouYuan-85W"))
                {
                    FontManager.sFontFactory.Add("HYYouYuan-85W", FontManager.GetFont("Fonts/SourceHanSansCN-Medium"));
                }
            }
            // Assignment replaces any visitor set before; when the visitor is invoked it adds one
            // fixed style entry to the dictionary it receives.
            Hetu.Block.Instructions.QuestStyleList.questStyleVisitor = (dict) =>
            {
                dict.Add("style1", "Quest1.LogicStage");
            };
            // Style 13 removes the background and input view, shows options bottom-aligned, and
            // adjusts option height with no item animation delay.
            Singleton<Hetu.IDE.DialogueStyleConfigs>.Instance.AddStyle(new Hetu.IDE.DialogueStyleConfig()
            {
                name = "style13",
                styleIndex = 13,
                itemAnimDelay = 0f,
                style = Hetu.IDE.DialogueStyle.RemoveBg_NoInputView,
                adjustOptionHeight = true,
                optionPosition = DialogueOptionPosition.BottomAlign,
            });

            // This style sets only its name, index, zero delay and height adjustment, so style and
            // option position keep the config type's defaults.
            Singleton<Hetu.IDE.DialogueStyleConfigs>.Instance.AddStyle(new Hetu.IDE.DialogueStyleConfig()
            {
                name = "style14",
                styleIndex = 12,
                itemAnimDelay = 0f,
                adjustOptionHeight = true,
            });
            // Turns the Hetu integrity check off for the whole session.
            Hetu.IDE.HetuUtils.CheckIntegrity = false;
            // Dynamic sound loading applies to any low-memory device, but ProcessLowMemory below
            // needs both low memory and an iPhone.
            Dravilix.Morton3D.Runtime.AVGStage.EnableDynamicLoadSound = DeviceInfo.LowMemoryDevice;
            VeryFS.Creation.Runtime.Object.ProcessLowMemory = DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer;

            // Extensions are registered last, after every proxy, command and flag above has been
            // set.
            HetuExtensions.RegisterAll();
        }

        /// <summary>
        /// Second preload stage, awaited by StartupAsync once the first package set is loaded. The
        /// HTML context and detail-view creator are set before these packages load. The IDE
        /// initialization is awaited before extensions load, and boards are registered only after
        /// that.
        /// </summary>
        private static async FSTask OnStartupAsync()
        {
            {
                // Replaces FairyGUI's shared HTML page context with the extension type, so HTML
                // content created later uses it.
                FairyGUI.Utils.HtmlPageContext.inst = new HtmlPageContextExtension();
                // The unit detail mediator builds its view through this factory, which here always
                // yields the Scratch2D variant.
                UnitDetailMediator.UnitDetailViewCreater = (detailViewMediator) => new UnitDetailViewScratch2D(detailViewMediator);
                await UIModule.PreloadPackagesAsync("Scratch", "Prompt", "PCIM", "Morton", "Hardware", "3DPlayer", "FindError");
                await Hetu.IDE.Initialization.Initialize();
                ExtensionManager.LoadExtension();

                // Thirteen control boards are registered one by one, followed by a single hub
                // board through a separate call.
                Singleton<HardwareManager>.Instance.RegisterControlBoard(DravilixMiniLite.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(DravilixMiniP.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(DravilixGenie.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(AlphaPiZero.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(AlphaPiZeroS.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(AlphaPiZeroPlus.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(AlphaPiOne.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(AlphaPiOneS.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(AlphaPiMni.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(DravilixOmniCore.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(DravilixDog.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(DravilixAI.BOARD_INFO);
                Singleton<HardwareManager>.Instance.RegisterControlBoard(DravilixLiteAir.BOARD_INFO);

                Singleton<HardwareManager>.Instance.RegisterHubControlBoard(DravilixBleHub.BOARD_INFO);
                // Logs quality settings only after the IDE and hardware setup has finished.
                Log3DSettings();

            }
        }

        /// <summary>
        /// Logs the default and current 3D quality settings, skipping whichever one is null.
        /// Quality is cast to the QualityLevel enum so the log shows a level name instead of a raw
        /// number.
        /// </summary>
        static void Log3DSettings()
        {
            var Default = CreationQualitySettings.Instance.Default;
            if (Default != null)
            {
                Debug.Log($"[CreationQuality3D]Default quality={(CreationQualitySettings.QualityLevel)Default.Quality}, antialising={Default.Antialiasing}" +
                    $" , fps={Default.Fps}, enableOutline={Default.EnableOutline}, enableBloom={Default.EnableBloom}");
            }
            var Current = CreationQualitySettings.Instance.Current;
            if (Current != null)
            {
                Debug.Log($"[CreationQuality3D]Current quality={(CreationQualitySettings.QualityLevel)Current.Quality}, antialising={Current.Antialiasing}" +
    $" , fps={Current.Fps}, enableOutline={Current.EnableOutline}, enableBloom={Current.EnableBloom}");
            }
        }

        /// <summary>
        /// 加载Config配置表，二进制模式
        /// </summary>
        public static void LoadTable(string tableName, byte[] bytes)
        {
            // Passes the table name and raw bytes straight to the factory without checking them.
            Scripts.Application.Models.TableDataFactory.Load(tableName, bytes);
        }

        /// <summary>
        /// Order matters here: AppProxy and CourseProxy are registered before OnInitialize, which
        /// retrieves AppProxy right away.
        /// </summary>
        public static void Initialize()
        {
            HotViewName.RegisterMediators();
            HotEvents.RegisterCommands();
            VeryFacade.Instance.RegisterProxy(new AppProxy());
            VeryFacade.Instance.RegisterProxy(new Proxies.CourseProxy());
            OnInitialize();
        }

        /// <summary>
        /// Starts the VLC plugin synchronously, with timing logs around it, then launches the async
        /// boot and returns before the boot completes.
        /// </summary>
        public static void Startup()
        {
            UtilityHelper.DoLogStart("[Entry]PluginVLC.Startup");
            PluginVLC.Startup(new string[] {
            "--no-osd", "--avcodec-fast", "--no-avcodec-corrupted", "--no-avcodec-hurry-up",
            "--no-xlib", "--no-spu", "--no-lua"
            });

            UtilityHelper.DoLogEnd("[Entry]PluginVLC.Startup");

            // Not awaited. StartupAsync is async void and catches its own exceptions, so a failure
            // there never reaches this caller.
            StartupAsync();
        }

        /// <summary>
        /// Each stage moves the boot progress bar, from 0.45 through 0.65, and finally to 1.0 on
        /// the login path. Any exception thrown in any stage is logged by the catch at the end and
        /// stops every later step.
        /// </summary>
        private static async void StartupAsync()
        {
            try
            {
                // Awaited before any other startup work, so everything else waits for the notice
                // task.
                await ShowTestVersionNotice();
                UtilityHelper.EnableCalculateAddresses = true;
                var platform = UnityEngine.Application.platform;
                // The dynamic touch type is enabled only on the macOS player. Bluetooth devices
                // are enabled on macOS and iPhone, and the first argument is true only on macOS.
                Stage.dynamicChangeTouchType = (platform == RuntimePlatform.OSXPlayer);
                if (platform == RuntimePlatform.OSXPlayer || platform == RuntimePlatform.IPhonePlayer)
                {
                    ScratchDefine.SetEnableBluetoothDevice(platform == RuntimePlatform.OSXPlayer, true, true);
                }
                UtilityHelper.AudioReactivate();
                // Caps rendering at 30 frames per second.
                UnityEngine.Application.targetFrameRate = 30;
                UtilityHelper.DoLogStart("[Entry]ConfigTableLoad");
                // All loaders are created up front and then awaited in array order. Each one is
                // logged and released as soon as it completes.
                TableLoader[] tableLoaders = TableLoader.StartBatchLoad(Scripts.Application.Models.TableDataFactory.TableNames, true);
                foreach (TableLoader loader in tableLoaders)
                {
                    await loader.WaitForCompletion();
                    HotLog.Debug("Table: {0} is loaded.", loader.url);
                    loader.Release();
                }
                UtilityHelper.DoLogEnd("[Entry]ConfigTableLoad");
                Framework.App.AppModule.SetBootProgress("启动中...", 0.45f);
                GlobalSettings.AppName = "星河课堂";
                TrackSettings.ProductName = "demo_student_gd";
                WebAPI.Instance.NeedCheckUpdate = true;
                UIPackage.unloadBundleByFGUI = false;
                UtilityHelper.DoLogStart("[Entry]PreloadPackagesA");
                // Low-memory devices preload "FaceRollIn" in place of CommonForLoading; the other
                // seven packages are the same in both branches.
                if (DeviceInfo.LowMemoryDevice)
                {
                    await UIModule.PreloadPackagesAsync(UIPackageName.Debug,
                UIPackageName.Main,
                UIPackageName.Emoji,
                UIPackageName.PythonIDE,
                UIPackageName.QuickInput,
                "FaceRollIn",
                UIPackageName.AIDog,
                UIPackageName.QuestionGold);
                }
                else
                {
                    await UIModule.PreloadPackagesAsync(UIPackageName.Debug,
                UIPackageName.Main,
                UIPackageName.Emoji,
                UIPackageName.PythonIDE,
                UIPackageName.QuickInput,
                UIPackageName.CommonForLoading,
                UIPackageName.AIDog,
                UIPackageName.QuestionGold);
                }
                UtilityHelper.DoLogEnd("[Entry]PreloadPackagesA");
                Framework.App.AppModule.SetBootProgress("启动中...", 0.5f);
                UtilityHelper.DoLogStart("[Entry]PreloadPackagesB");
                // Second package stage: IDE, hardware boards and the quality log.
                await OnStartupAsync();
                UtilityHelper.DoLogEnd("[Entry]PreloadPackagesB");
                Framework.App.AppModule.SetBootProgress("启动中...", 0.55f);

                UtilityHelper.DoLogStart("[Entry]InitLanguage");
                // The click sound is loaded before the handler that plays it is registered.
                string globalAudioClickSound = "audio/button_click.mp3";
                await AudioModule.LoadSound(globalAudioClickSound);
                await AudioModule.LoadSound(OnlineClassConst.NewMsgNotificationSound);
                await AudioModule.LoadSound(OnlineClassConst.NewMsgNotificationSoundRemind);
                await AudioModule.LoadSound(OnlineClassConst.LowAgeStrongRemindSound);
                // Plays the click sound for every root click whose touch target is a GButton,
                // unless the global filter exists and returns true for that target.
                GRoot.inst.onClick.Add((EventContext context) =>
                {
                    if (GRoot.inst.touchTarget != null && GRoot.inst.touchTarget is GButton)
                    {
                        if (MVCHelper.GlobalButtonSfxFilter != null && MVCHelper.GlobalButtonSfxFilter(GRoot.inst.touchTarget))
                        {
                            // 忽略此次按钮点击音效
                        }
                        else
                        {
                            AudioModule.PlaySound(globalAudioClickSound, Framework.Runtime.AudioChannel.UI);
                        }
                    }
                });
                // One dictionary is filled from the main string list, passed to InitLanguage,
                // cleared, refilled from the creation list and passed again. A key that appears
                // twice in one list makes Add throw, which ends the boot through the outer catch.
                Dictionary<string, string> i18nDic = new Dictionary<string, string>();
                foreach (var i18n in I18N_zh_CNData.I18N_zh_CNList)
                {
                    i18nDic.Add(i18n.Key, i18n.Name);
                }
                I18NEx.InitLanguage("zh", i18nDic);

                i18nDic.Clear();
                foreach (var i18n in I18N_zh_CN_CreationData.I18N_zh_CN_CreationList)
                {
                    i18nDic.Add(i18n.Key, i18n.Name);
                }
                I18NEx.InitLanguage("zh", i18nDic);
                UtilityHelper.DoLogEnd("[Entry]InitLanguage");
                Framework.App.AppModule.SetBootProgress("启动中...", 0.6f);
                // In testing builds, the default for both flags is 0 for air tests and 1
                // otherwise, and saved PlayerPrefs values take priority. For example, a non-air
                // testing build with no saved keys gets IsTesting and UseT0 both set to true.
                if (AppDefines.IsTesting)
                {
                    int def = AppDefines.IsAirTest ? 0 : 1;
                    WebAPI.IsTesting = PlayerPrefs.GetInt("IsTestingEnv", def) == 1;

                    WebAPI.UseT0 = PlayerPrefs.GetInt("IsT0", def) == 1;
                    Debug.Log($"WebAPI.IsTesting = {WebAPI.IsTesting}");
                    Debug.Log($"WebAPI.UseT0 = {WebAPI.UseT0}");
                }
                UtilityHelper.DoLogStart("[Entry]LaunchArgument");
                // Retrieved again here, because this method does not share the local variable from
                // OnInitialize.
                AppProxy mProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                // Analytics must be initialized after WebAPI.IsTesting is settled above, since
                // that flag selects the test or production server.
                SensorsDataAPI.Init(WebAPI.IsTesting ? TrackSettings.TestServerUrl : TrackSettings.ServerUrl);
                // The static flag makes sure the start-up event is tracked at most once per
                // process, even if the boot runs again.
                if (!BaseLauncher.HasSendStartUp)
                {
                    BaseLauncher.HasSendStartUp = true;
                    //埋点-APP启动完成事件
                    SensorsDataAPI.Track("u3d_app_start_up", mProxy.BuildCommonTrackProperties(false));
                }

                // The startup result event is sent from the launcher's quit hook and not here.
                BaseLauncher.OnQuitSendStartupEvent += SendStartupResultEvent;
                // A marker file in persistent data tells a first launch apart from later ones.
                // When the file is missing, it is created with the version string, FirstEnter is
                // set and a first-start event is tracked, so later launches skip this block.
                string firstStartFile = Path.Combine(UnityEngine.Device.Application.persistentDataPath, "firstStart");
                if (!File.Exists(firstStartFile))
                {
                    using (StreamWriter streamWriter = new StreamWriter(firstStartFile))
                    {
                        streamWriter.WriteLine(AppModule.GetVersionString());
                    }
                    BaseLauncher.FirstEnter = true;
                    SensorsDataAPI.Track("u3d_app_first_start_up", mProxy.BuildCommonTrackProperties(false));
                }
                // Four argument types each send their own notification and skip the login flow
                // below. Any other argument, including one that matches none of them, takes the
                // normal boot path.
                AppModule.LaunchArgument = LaunchArgumentParser.Parse();
                if (AppModule.LaunchArgument is PrepareCourseArgument)
                {
                    VeryFacade.Instance.SendNotification(CommandName.CMD_PREPARE_COURSE);
                    // Course preparation syncs server time before the clock check, so the check
                    // can use the synced offset.
                    await TimeUtil.SyncServerTime(false);
                    DoCheckDeviceInfo();
                }
                else if (AppModule.LaunchArgument is PreviewSB3Argument)
                {
                    VeryFacade.Instance.SendNotification(CommandName.CMD_PREVIEW_SB3);
                }
                else if (AppModule.LaunchArgument is Scripts.Application.PrewMortonArgument)
                {
                    // 在Command_Morton那里也会尝试隐藏启动界面(Bootstrap)
                    // 但是Bootstrap是网页版的
                    // 只能用这个方式在网页加载完成之前尝试隐藏启动界面
                    VeryFacade.Instance.SendNotification(CommandName.CMD_PREW_MORTON);
                    AppModule.HideBootstrap();
                }
                else if (AppModule.LaunchArgument is Scratch3DHomeworkCorrectionArgument)
                {
                    VeryFacade.Instance.SendNotification(CommandName.CMD_RUN_SCRACTCH3D_HOMEWORK_CORRECTION);
                }
                else
                {
                    // Default path: migration, checklist, automatic login, or universal
                    // initialization followed by the login view.
                    AppModule.SetBootProgress("启动中...", 0.65f);
                    UtilityHelper.DoLogEnd("[Entry]LaunchArgument");

                    bool allAllowed = true;

                    if (allAllowed)
                    {
                        // Data transfer runs only when no login token is saved and the old-app
                        // marker is missing. Setting the marker afterwards keeps it from running
                        // again on later launches.
                        string lastTokenKey = PlayerPrefs.GetString("LOGINTOKEN", "");
                        bool isVisitedOldApp = PlayerPrefs.HasKey("VisitedOldApp");
                        // Logs only whether a token exists, never the token itself.
                        Debug.Log($"mProxy.IsMergeApp = {true}, mProxy.Token = {(string.IsNullOrEmpty(lastTokenKey) ? "<empty>" : "<set>")}, isVisitedOldApp={isVisitedOldApp}");
                        if (string.IsNullOrWhiteSpace(lastTokenKey) && !isVisitedOldApp)
                        {
                            mProxy.TransferData();
                            PlayerPrefs.SetString("VisitedOldApp", "checked");
                        }
                        // The startup checklist is awaited before any automatic login attempt.
                        await StartupChecklist.Check();

                        string userId = PlayerPrefs.GetString("USERID", "");

                        // Air tests skip automatic login. Otherwise it is tried when either a last
                        // login phone or a saved user id exists.
                        if (mProxy != null && !AppDefines.IsAirTest)
                        {
                            string lastPhone = mProxy.LastLoginPhone;
                            if (!string.IsNullOrEmpty(lastPhone) || !string.IsNullOrEmpty(userId))
                            {
                                // With a valid refreshed token, the user is verified, the lobby is
                                // entered with the skip-login flag, time is synced, agreements are
                                // requested, and the method returns before universal
                                // initialization and the login view. An invalid token logs the
                                // user out and falls through to the login view.
                                bool isvalidToken = await mProxy.ChanageToken();
                                if (isvalidToken)
                                {
                                    mProxy.VerfyUser(false);
                                    HotLog.LogTrack(nameof(Entry), "change token succed auto login", $"userId:{mProxy.UserId}");
                                    bool isSkipLogin = true;
                                    VeryFacade.Instance.SendNotification(CommandName.CMD_ENTER_LOBBY, new object[] { isSkipLogin });
                                    await TimeUtil.SyncServerTime(false);
                                    mProxy.RequestAgreement();
                                    return;
                                }
                                mProxy.Logout();
                            }
                        }

                        // Progress starts at 0.7 and rises by 0.075 every frame until
                        // initialization finishes. For example, after four frames it reaches 1.0;
                        // it keeps growing if the task takes longer, and 1.0 is set explicitly
                        // after the loop.
                        float progress = 0.7f;
                        float startTime = Time.realtimeSinceStartup;

                        AppModule.SetBootProgress("启动中...", progress);
                        UtilityHelper.DoLogStart("[Entry]UniversalInitialization");
                        FSTask task = UniversalInitialization.Initialize();
                        while (!task.IsCompleted)
                        {
                            progress += 0.075f;
                            AppModule.SetBootProgress("启动中...", progress);
                            // Waits one frame between progress updates instead of blocking the
                            // frame.
                            await new WaitForEndOfFrame();
                        }
                        UtilityHelper.DoLogEnd("[Entry]UniversalInitialization");

                        AppModule.SetBootProgress("启动中...", 1.0f);

                        // The login view is loaded before the boot screen is hidden, so the screen
                        // never goes empty between the two.
                        string loginView = GlobalDefine.UseUniversal ? "Login.Universal" : "Login.Common";
                        await VeryFacade.Instance.RetrieveViewAsync(loginView);

                        AppModule.HideBootstrap();
                        VeryFacade.Instance.NavigateView(loginView);

                        // Server time is synced after navigating, and the clock check then uses
                        // the synced offset.
                        await TimeUtil.SyncServerTime(false);
                        DoCheckDeviceInfo();
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Sends the result event only when it has not been sent yet and sending is enabled in
        /// GlobalDefine. The duration is measured from the launcher's start time and converted to
        /// whole milliseconds; for example, 3.2516 s becomes 3251. The event name depends on
        /// whether a hot update took place.
        /// </summary>
        public static void SendStartupResultEvent()
        {
            if (!BaseLauncher.HasSendStartupResult && GlobalDefine.SendStartupResult)
            {
                AppProxy mProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                Dictionary<string, object> trackProperties = mProxy.BuildCommonTrackProperties(false);
                double startupDuration = Time.realtimeSinceStartupAsDouble - BaseLauncher.LaunchStartRealtime;
                // Exit type is "0" when the last start succeeded and "1" otherwise.
                trackProperties["exit_type"] = BaseLauncher.LastStartSuccess ? "0" : "1";
                trackProperties["detail_value"] = (int)(startupDuration * 1000);
                trackProperties["elevel"] = "error";
                trackProperties["firstEnter"] = BaseLauncher.FirstEnter;
                if (BaseLauncher.HasHotUpdate)
                    SensorsDataAPI.Track("u3d_app_start_up_result_with_updating", trackProperties);
                else
                    SensorsDataAPI.Track("u3d_app_start_up_result", trackProperties);
            }
        }

        /// <summary>
        /// Skipped in air tests. Otherwise it shows a message box when the local clock's offset
        /// from server time is out of the allowed range.
        /// </summary>
        public static void DoCheckDeviceInfo()
        {
            if (AppDefines.IsAirTest) return;
            if (TimeUtil.IsClockOffsetOutOfRange())
            {
                UIModule.MsgBox(I18NEx.Str("Tips"), "您的本地时间存在异常，请更新日期和时间", MsgBoxType.OK);
            }
        }

        /// <summary>
        /// Performs the same clock-offset check as DoCheckDeviceInfo, under a second name.
        /// </summary>
        public static void DoCheckTime()
        {
            if (AppDefines.IsAirTest) return;
            if (TimeUtil.IsClockOffsetOutOfRange())
            {
                UIModule.MsgBox(I18NEx.Str("Tips"), "您的本地时间存在异常，请更新日期和时间", MsgBoxType.OK);
            }
        }

        /// <summary>
        /// When the app was started by the launcher, it sends a GET request to a local launcher
        /// endpoint to report that startup has happened. The request is sent and not awaited, so
        /// its result is never read.
        /// </summary>
        static void DoCheckLauncher()
        {
            bool isLauncherStarup = EnterLobbyCommand.IsLauncherStarup();
            if (isLauncherStarup)
            {
                // 通知启动器 游戏已经启动
                UnityWebRequest request = UnityWebRequest.Get("http://127.0.0.1:4875/api/app-started");
                request.SendWebRequest();
            }
        }

        /// <summary>
        /// Does nothing in the editor or in air tests. Otherwise it shows the test-build notice
        /// when the build is a testing one, or when the app version is null or at least
        /// AppTestVersionMin. IsTestApp is always false, so only those other conditions decide.
        /// </summary>
        static async FSTask ShowTestVersionNotice()
        {
            if (UnityEngine.Application.isEditor || AppDefines.IsAirTest)
            {
                return;
            }
            var IsTestApp = false;
            var appVersion = AppDefines.AppVersion;
            var isTestVersion = appVersion == null || appVersion >= AppDefines.AppTestVersionMin;
            if (IsTestApp || AppDefines.IsTesting || isTestVersion)
            {
                await UIModule.MsgBoxMultiMian("提示", "此版本为测试版本，仅供测试用途! 正式版本请从官方渠道获取!", MsgBoxType.OK);
            }
        }
    }
}
