/*
 * Drives the task-target web page and an optional code-imitation page that sit beside a C++ IDE,
 * and bridges both pages to Unity audio, layout and analytics. OnCreate caches the placeholder
 * images. OnRegister takes the level's CPPNewCommonInfo from args[0], resets per-level state and
 * hooks Update into AppModule.onUpdate. RegisterMissionWebContent and RegisterImitationWebContent
 * create or reuse an EmbeddedBrowser through CreateWebIdeCom, then push port, platform, theme and
 * problem data with CallJsCode. Page calls arrive either as functions registered in
 * InitBrowserEx/InitBrowserEx_Imitation or as WebMissionReceived messages with param1..param3, and
 * both routes handle the same names. Audio state (_isAudioPlaying, isAutoPLayBreak,
 * missionAudioData) is shared by those handlers, Update and HandleNotification, and OnRemove
 * undoes all of it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using DG.Tweening;
using FairyGUI;
using LitJson;
using Newtonsoft.Json;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using AudioType = UnityEngine.AudioType;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Mission controller for the C++ IDE popup. It keeps the base CodeCommonMission browser
    /// plumbing and overrides its hooks for audio, scaling, theme, layout and the imitation page.
    /// </summary>
    public class CppNewCodeCommonMission : CodeCommonMission
    {
        /// <summary>
        /// Same object as _codeCommonViewController, cast once in the constructor. It is null when
        /// the controller passed in is not a CppNewCodeViewController, and most members below
        /// dereference it without a check.
        /// </summary>
        protected CppNewCodeViewController cppNewCodeViewController;
        /// <summary>
        /// Typed view of _codeComminInfo. It yields null for any other info subtype. OnRegister
        /// stores args[0] with a hard cast, so after a successful OnRegister it is non-null
        /// whenever args[0] was.
        /// </summary>
        public CPPNewCommonInfo cppNewCommonInfo => _codeComminInfo as CPPNewCommonInfo;
        public override string TAG => "[CodeCommonMission]-NewCpp";

        /// <summary>
        /// Relative paths of the bundled target page code and its version file, overriding the base
        /// locations.
        /// </summary>
        public override string CodeBundlePath => "json/tasktargetweb_new.bytes";
        public override string CodeBundleVersionpath => "json/tasktargetwebversion_new.txt";
        /// <summary>
        /// The Ticks query parameter differs on every read, so each download request gets a fresh
        /// URL and is not served from an HTTP cache; both properties are evaluated again each time
        /// they are read.
        /// </summary>
        protected override string jsCodeZipUrl => $"https://assets.example/u3d/test/cpp/target/dist.zip?t={DateTime.Now.Ticks}";
        protected override string jsCodeTimestampTxt => $"https://assets.example/u3d/test/cpp/target/config.txt?t={DateTime.Now.Ticks}";

        /// <summary>
        /// 任务目标内嵌web界面的基础设计高度
        /// </summary>
        public float MissionContentWeb_DesignHeight
        {
            get
            {
                // Fallback returned when the view lookup throws, for example while
                // cppNewCodeViewController or its areas are still null.
                var heightByDefault = 1024f;
                try
                {
                    // Height available to the page below the title bar. For example, taskArea 900
                    // minus taskTitleBar 60 gives 840. SetWebContentScrollHeight uses this value
                    // as the denominator of its percentage.
                    heightByDefault = cppNewCodeViewController.taskArea.size.y - cppNewCodeViewController.taskTitleBar.size.y;
                }
                catch (Exception e)
                {
                    LogError(e.Message, TAG);
                }

                return heightByDefault;
            }
        }

        // 音乐播放时,播放视频,音乐要停止,视频关闭,音乐播放按钮得恢复
        public bool isVideoShow = false;

        // 音乐自动播放（音乐URL未动态更新，需要播放）
        private MissionAudioData missionAudioData;
        /// <summary>
        /// Once true, initAudio returns at once. This means only the first auto-play request of a
        /// level downloads a clip through initAudio. OnRemove resets it.
        /// </summary>
        public bool isAudioInit = false;

        // C++思维训练课 - 要加的高度
        private float                                           missionChangeHeight               = 0;
        /// <summary>
        /// Index of the sample the page last imported, kept as the page sent it. ScrollToSample
        /// sends it back. It is "0" by default and after OnRemove.
        /// </summary>
        public  string                                          importSampleIndex                 = "0";
        private float                                           missionContentWebImgCreateWebScaleWidth;
        /// <summary>
        /// When true, the callback of the next window.SetWindowHeight call scrolls the page to the
        /// imported sample and then clears this flag.
        /// </summary>
        public  bool                                            isNeedScrollInputSample           = false;

        // 代码临摹
        public Controller imitationController = null;
        /// <summary>
        /// Editor font size pushed to the imitation page with SetEditorFontSize.
        /// EVT_CHANGE_IDE_FRONT_SIZE replaces it, and Show_ImitationWebContent sends it again each
        /// time the page is shown.
        /// </summary>
        private int imitationFrontSize = 20;
        private float lastWindowHeight = 0;
        private float missionCreateWebScaleWidth = 0;
        private GImage imitationContentWebImg;
        public EmbeddedBrowser imitationContentWebBrowser = null;
        /// <summary>
        /// Assigned on every OnRegister_Imitation call. While imitation is visible it collapses the
        /// taskArea child "gold" to scaleY 0, and it restores scaleY 1 when imitation is hidden.
        /// </summary>
        public Action<bool> OnImitationVisibleChange = null;
        /// <summary>
        /// Page name appended directly to the local server URL to form ImitationWeburl.
        /// </summary>
        public const string ImitationWebFolder = "imitation.html";

        /// <summary>
        /// Set on the first PlayAudio call of a level and cleared in OnRemove.
        /// </summary>
        private bool    isExistAudio                      = false;
        private CourseProxy _courseProxy;

        /// <summary>
        /// Cleared both when page data is pushed in U3DToWeb and in OnRemove.
        /// </summary>
        private bool    quickInputIsVisiable       = false;
        // 临摹
        public bool isShowImitationIng = false;
        /// <summary>
        /// Imitation source after GetEncodingBOMStr and EncodeLongString(…, 30000). It is cached so
        /// it can be pushed to pages that are created or shown later than the download arrives.
        /// </summary>
        private string imitationCodeContent = string.Empty;
        /// <summary>
        /// True from OnRegister_Imitation until OnRemove_Imitation. Server callbacks and forced
        /// sets that finish after the level is removed check it and do nothing.
        /// </summary>
        private bool isCurrentLevel = false;
        /// <summary>
        /// Becomes true once the imitation page has answered a window.SetImitationValue call. Until
        /// then, the register, show and init paths keep pushing the cached content.
        /// </summary>
        private bool isSetImitationValued = false;

        /// <summary>
        /// 任务目标 - C++代码专用
        /// </summary>
        /// <param name="ideViewCon"></param>
        /// <param name="viewCom"></param>
        public CppNewCodeCommonMission(ICodeIdeViewController ideViewCon, GComponent viewCom)
            : base(ideViewCon, viewCom)
        {
            // viewCom must be a PopupWindow. For any other type the as-cast yields null and
            // reading contentPane throws.
            _rootView = (viewCom as PopupWindow).contentPane;

            _codeCommonViewController = ideViewCon;
            cppNewCodeViewController = _codeCommonViewController as CppNewCodeViewController;

            // Created once and reused for every level. OnRegister and OnRemove call Reset instead
            // of replacing it.
            missionAudioData = new MissionAudioData();
        }

        public override void OnCreate()
        {
            _missionView = cppNewCodeViewController.taskMissionWebView;
            // Looked up by name. If no CourseProxy is registered this is null, and every tracking
            // call below uses ?. so tracking is skipped.
            _courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;

            OnCreate_Web();
            // Width in unscaled units, scaled down by 0.85. For example, an image 1000 wide with
            // contentScaleFactor 2 gives 1000 / 2 × 0.85 = 425.
            missionContentWebImgCreateWebScaleWidth =
                (float)missionContentWebImg.width / GRoot.contentScaleFactor * 0.85f;

            // Caches the imitation placeholder image and its controller, which
            // OnRegister_Imitation needs later.
            OnCreate_Imitation();
        }

        public override void OnRegister(object[] args)
        {
            // args[0] must be a CPPNewCommonInfo. Any other type throws InvalidCastException
            // before any state is reset.
            _codeComminInfo = (CPPNewCommonInfo)args[0];
            imgElementUrls?.Clear();
            PopupViewImageMediator.IsNewUIStyle = true;
            createWebBroswrState = CreateWebBroswrState.None;
            // Records the placeholder's height at registration as the default height of the
            // mission page.
            missionContentWebDefaultHeight = missionContentWebImg.height;
            // The theme preference is stored under "CppNewTheme", where 1 means dark and a missing
            // key reads as 0 (light).
            bool isDark = PlayerPrefs.GetInt("CppNewTheme", 0) == 1;
            _audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;
            missionAudioData.Reset();
            OnRegister_Imitation();
            // Paired with the -= at the end of OnRemove. Update then runs every frame while the
            // level is registered.
            AppModule.onUpdate += Update;
            // Tracks the voice button as shown only when the raw config text contains the exact
            // substring "type":"audio" with no spaces. A config written with a space after the
            // colon does not match.
            if (cppNewCommonInfo != null && cppNewCommonInfo.selfProblemConfig != null &&
                cppNewCommonInfo.selfProblemConfig.Contains(
                    @"""type"":""audio"""))
            {
                _courseProxy?.LearningProxy?.TrackCodingMortonVoiceButtonShow();
            }
        }

        /// <summary>
        /// On first use it builds the mission browser. Later calls reuse it and reload only on PC
        /// builds whose current URL differs. It returns false only when creation returns null, that
        /// is when the user chose to quit in CreateWebIdeCom's failure box. On success it pushes
        /// data and scale and broadcasts CMD_MISSION_READY.
        /// </summary>
        public override async FSTask<bool> RegisterMissionWebContent(string webCodeType)
        {
            _codeComminInfo = cppNewCodeViewController.CodeCommonInfo;
            if (_codeComminInfo.ideType == PythonSoftIdeType.Skulpt)
            {
            }
            else
            {
                // For every IDE type other than Skulpt, the file-tree controller is reset to its
                // first page.
                if (hasFileTree != null) hasFileTree.selectedIndex = 0;
            }

            // The page is index.html inside WebFolder on the local HTTP server.
            var indexUrl = $"{PythonWebServer.GetHttpUrl()}{WebFolder}/index.html";
            if (missionContentWebBrowser == null)
            {
                // The state is Mission only while creation is pending. NotifyJsWebPort reads it to
                // decide which browser to reload when the port changes, and it is set back to None
                // once CreateWebIdeCom returns.
                createWebBroswrState = CreateWebBroswrState.Mission;
                missionContentWebBrowser = await CreateWebIdeCom(missionContentWebImg, indexUrl, createWebBroswrState);
                createWebBroswrState = CreateWebBroswrState.None;
                if (missionContentWebBrowser == null) return false;
                missionContentWebBrowser.name = "任务目标";
                missionContentWebBrowser.IsClose = false;
                InitBrowserEx(missionContentWebBrowser);
            }
            else
            {
                try
                {
                    missionContentWebBrowser.IsClose = false;

                    bool loaded_web = false;
                    // Only PCEmbeddedBrowser exposes the native URL. On other builds the existing
                    // page is kept without a reload.
                    var pcBrowser = missionContentWebBrowser as PCEmbeddedBrowser;

                    if (pcBrowser != null)
                    {
                        if (pcBrowser.NativeBrowser != null)
                        {
                            if (pcBrowser.NativeBrowser.Url != indexUrl)
                            {
                                missionContentWebBrowser.LoadURL(indexUrl);
                                // The load wait is awaited before continuing, so data is not
                                // pushed into a page that is still loading.
                                loaded_web = await TimeOutCheck(() => missionContentWebBrowser.IsLoaded, 600, 10);
                            }
                        }
                    }

                    pcBrowser = null;
                }
                catch (Exception e)
                {
                    // Any exception in the reuse path replaces the browser with a freshly created
                    // one, runs the same initialisation as first creation, and logs the error only
                    // after recovery.
                    createWebBroswrState = CreateWebBroswrState.Mission;
                    missionContentWebBrowser = await CreateWebIdeCom(missionContentWebImg, indexUrl, createWebBroswrState);
                    createWebBroswrState = CreateWebBroswrState.None;
                    if (missionContentWebBrowser == null) return false;
                    missionContentWebBrowser.name = "任务目标";
                    missionContentWebBrowser.IsClose = false;
                    InitBrowserEx(missionContentWebBrowser);
                    LogError(e.Message, TAG);
                }
            }

            // The page stays transparent while data is pushed. The RefreshWebTaskTarget overloads
            // call ShowMissionWeb later.
            missionContentWebBrowser?.SetVisibleAlpha(0);
            // The same "CppNewTheme" preference picks the dark or light background for input
            // mapping.
            await U3DToWeb(PlayerPrefs.GetInt("CppNewTheme", 0) == 1);
            SetWebContentScale();

            if (AppDefines.IsAirTest)
            {
                UIUtil.SetBrowserTitle(missionContentWebBrowser, "task");
            }

            // Broadcast only on the success path, after content, theme and scale have been sent.
            VeryFacade.Instance.SendNotification(NotifyConst.CMD_MISSION_READY);

            return true;
        }


        protected override void InitBrowserEx(EmbeddedBrowser browser)
        {
            // Base functions are registered first. Each callback below receives an argument list
            // whose AsJSON is a JSON array. WebMissionReceived handles the same names for pages
            // that send URL messages instead.
            base.InitBrowserEx(browser);

            browser.RegisterFunction("window.ChangeTab",
                (images) =>
                {
                    if (cppNewCodeViewController != null)
                    {
                        if (cppNewCodeViewController.codeCommonController != null)
                        {
                            var p_ideController = cppNewCodeViewController.codeCommonController as CppNewCommonController;
                            string jsonSimple = images.AsJSON;
                            var jsonData = JsonMapper.ToObject(jsonSimple);
                            // Only the first element is read. If it does not parse as an int,
                            // TryParse leaves ind at 0, so tab 0 is selected. For example, ["2"]
                            // switches to tab 2.
                            if (jsonData.IsArray)
                            {
                                var str = jsonData[0].ToString();
                                int.TryParse(str, out var ind);
                                p_ideController?.WebChangeTab(ind);
                            }
                        }
                    }
                });
            browser.RegisterFunction("window.SetImages",
                (images) =>
                {
                    // The list is cleared before the payload is checked, so even a non-array call
                    // empties it. The first element is split on commas and empty pieces are
                    // dropped. For example, "a.png,,b.png" yields two entries.
                    imgElementUrls?.Clear();
                    string jsonSimple = images.AsJSON;
                    var jsonData = JsonMapper.ToObject(jsonSimple);
                    if (jsonData.IsArray)
                    {
                        var str = jsonData[0].ToString();
                        var strs = str.Split(",");
                        for (int i = 0; i < strs.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(strs[i]))
                            {
                                imgElementUrls?.Add(strs[i]);
                            }
                        }
                    }
                });

            browser.RegisterFunction("window.ImportSimple",
                async (strs) =>
                {
                    string jsonSimple = strs.AsJSON;
                    LogOnline(jsonSimple, TAG + "window.ImportSimple");
                    var jsonData = JsonMapper.ToObject(jsonSimple);
                    if (jsonData != null && jsonData.IsArray)
                    {
                        try
                        {
                            // Element 0 is URL-escaped code and element 1 is the sample index. If
                            // element 1 is missing, reading it throws; the exception is logged and
                            // nothing is imported.
                            var str = jsonData[0].ToString();
                            str = Uri.UnescapeDataString(str);
                            var simpleSimple = jsonData[1].ToString();
                            importSampleIndex = simpleSimple;
                            cppNewCodeViewController?.GetQuickInput()?.CodeTerminal.ImportSample(str, true);
                        }
                        catch (Exception e)
                        {
                            LogError(e.Message, TAG);
                        }
                    }
                });

            browser.RegisterFunction("window.PlayAudio",
                (strs) =>
                {
                    string jsonSimple = strs.AsJSON;
                    var jsonData      = JsonMapper.ToObject(jsonSimple);

                    LogOnline("window.PlayAudio");
                    if (jsonData != null && jsonData.IsArray)
                    {
                        // At least a type and a URL are required. The third element is an optional
                        // play flag.
                        if (jsonData.Count >= 2)
                        {
                            var audioType = jsonData[0].ToString();
                            var audioUrl = jsonData[1].ToString();
                            // A missing flag becomes an empty string. Only "0" means stop, so an
                            // empty flag counts as play.
                            var isPlaying = jsonData.Count > 2 ? jsonData[2].ToString() : string.Empty;

                            if (!string.IsNullOrEmpty(audioUrl))
                            {
                                // Before the IDE is ready, or during a tutorial step, the request
                                // is treated as auto-play and the clip is loaded through
                                // initAudio. Otherwise it is a user click. For example, with
                                // isIdeReady true and tutorialIndex 0, a flag of "0" stops the
                                // audio.
                                if (isIdeReady == false || _codeCommonViewController.tutorialIndex != 0) 
                                {
                                    missionAudioData.Init(audioType, audioUrl, isPlaying != "0");
                                    _audioUrl = audioUrl;
                                    initAudio(audioUrl, true);
                                    // Set after initAudio returns. initAudio runs synchronously up
                                    // to its first await, so its own isAudioInit check still sees
                                    // false on this first call.
                                    isAudioInit = true;
                                }
                                else {
                                    if(isPlaying == "0")
                                    {
                                        StopAudio();
                                        _courseProxy?.LearningProxy?.TrackCodingMortonVoiceButtonClick("stop");
                                    }
                                    else
                                    {
                                        missionAudioData.Init(audioType, audioUrl, isPlaying != "0");
                                        _audioUrl = audioUrl;
                                        PlayAudio();
                                        _courseProxy?.LearningProxy?.TrackCodingMortonVoiceButtonClick("start");
                                    }
                                    // Counts clicks, both start and stop, and never the auto-play
                                    // path.
                                    cppNewCommonInfo.analyzeAudioClickCount++;
                                }
                            }
                        }
                    }
                });
            

            browser.RegisterFunction("window.CopyCode",
                (strs) =>
                {
                    // Only a confirmation hint is shown. The copy itself happens in the page.
                    VeryFacade.Instance.ShowHint("复制成功");
                });
        }


        protected override async void initAudio(string audioUrl, bool isAutoPlay)
        {
            // An empty URL, or a clip already initialised this level, ends the call with no state
            // change.
            if (string.IsNullOrEmpty(audioUrl)) return;
            if (isAudioInit) {
                return;
            }
            isAudioAutoPlay = isAutoPlay;
            _audioUrl = audioUrl;
            _audioReady = false;
            _isAudioPlaying = false;
            // If the download fails the clip is null, _audioReady stays false and nothing plays.
            _audioClip = await WebRequestUtil.GetAudioClip(audioUrl, UnityEngine.AudioType.MPEG);
            if (_audioClip != null)
            {
                _audioReady = true;
                if (isAudioAutoPlay)
                {
                    // PlayAudio downloads the clip again from missionAudioData.audioPath whenever
                    // that path is set, instead of reusing the clip loaded here.
                    PlayAudio();
                }
            }
        }
        /// <summary>
        /// 代码模式msg.js中会回调url,可以收到音频的播放结束和停止播放状态
        /// </summary>
        public override void StopAudioState()
        {
            // Tells the page that its audio of this type stopped, by joining the type and 0 with a
            // quote-comma-quote separator. Clearing audioType afterwards makes repeated calls do
            // nothing.
            if (missionAudioData != null && !string.IsNullOrEmpty(missionAudioData.audioType))
            {
                CallJsCode(
                    missionContentWebBrowser,
                    "window.SetAudioState",
                    $"{missionAudioData.audioType}\",\"{0}");
                missionAudioData.audioType = "";
            }
        }

        private void StopBreakAutoAudioState()
        {
            // Same as StopAudioState but with a third 0 value. Update uses this form when playback
            // was interrupted by an external event instead of finishing.
            if (missionAudioData != null && !string.IsNullOrEmpty(missionAudioData.audioType))
            {
                CallJsCode(
                    missionContentWebBrowser,
                    "window.SetAudioState",
                    $"{missionAudioData.audioType}\",\"{0}\",\"{0}");
                missionAudioData.audioType = "";
            }
        }

        protected override void Update()
        {
            // Runs every frame through AppModule.onUpdate. It does nothing unless this mission
            // believes its clip is playing.
            if (!_isAudioPlaying || _audioClip == null) return;

            // The break flag is set by interrupting notifications. The audio stops on the next
            // frame, the page gets the interrupted form of the state, and the flag is cleared so
            // this runs once.
            if (isAutoPLayBreak)
            {
                _isAudioPlaying = false;
                _timePlaying = 0;

                StopAudio();
                StopBreakAutoAudioState();
                isAutoPLayBreak = false;
            }
            else
            {
                if (_audioPlayer == null) return;

                // Only file names are compared, not full paths. For example, ".../a/voice1.mp3"
                // matches a player reporting "voice1.mp3". An empty PlayingVoiceName, as when the
                // shared player is idle, counts as not current.
                bool isCurrent = !string.IsNullOrEmpty(_audioPlayer.PlayingVoiceName)
                    && !string.IsNullOrEmpty(_audioUrl)
                    && System.IO.Path.GetFileName(_audioPlayer.PlayingVoiceName) == System.IO.Path.GetFileName(_audioUrl);

                if (!isCurrent)
                {
                    // The shared player has moved to another sound or finished. Local state is
                    // stopped and the page's button is reset.
                    StopAudio();
                    StopAudioState();
                }
            }
        }

        /// <summary>
        /// async void, so callers do not wait. Each call downloads the clip again from
        /// missionAudioData.audioPath. A failed download resets the page's button through
        /// StopAudioState. Exceptions are logged, not rethrown.
        /// </summary>
        protected override async void PlayAudio()
        {
            try
            {
                if (!isExistAudio)
                {
                    isExistAudio = true;
                }
                if (missionAudioData != null)
                {
                    if (!string.IsNullOrEmpty(missionAudioData.audioPath))
                        _audioClip = await WebRequestUtil.GetAudioClip(missionAudioData.audioPath, UnityEngine.AudioType.MPEG);

                    if (_audioClip == null)
                    {
                        StopAudioState();
                        return;
                    }
                }

                if (_audioClip != null)
                {
                    _audioReady = true;
                }

                if (!string.IsNullOrEmpty(missionAudioData.audioPath))
                {
                    // _isAudioPlaying is set before Play so Update starts watching on the next
                    // frame. _audioUrl is set to the played path so Update's file-name check
                    // matches.
                    _isAudioPlaying = true;
                    _timePlaying = 0;
                    _audioPlayer?.Play(missionAudioData.audioPath, _audioClip);
                    _audioUrl = missionAudioData.audioPath;
                    
                    // Clears any earlier interruption so it cannot stop the sound that just
                    // started.
                    isAutoPLayBreak = false;
                }
                
               
            }
            catch (Exception e)
            {
                LogError(e.Message, TAG);
            }
        }

        protected override void StopAudio(bool dispose = false)
        {
            // Stops the sound by URL on the shared player. The page is not told; callers pair this
            // with StopAudioState where the button must reset.
            _isAudioPlaying = false;
            _timePlaying = 0;
            _audioPlayer?.StopSound(_audioUrl);
        }

        public void ScrollToSample()
        {
            // Sends the index stored by the last ImportSimple, "0" if none.
            CallJsCode(missionContentWebBrowser, "window.ScrollToSample", $"{importSampleIndex}");
        }

        protected override void WebMissionReceived(string path, Dictionary<string, string> args)
        {
            // URL-message route for page calls: the base class handles its paths first, and
            // arguments come as param1..param3.
            base.WebMissionReceived(path, args);

            if (path == "window.SetImages")
            {
                if (args.TryGetValue("param1", out var imgArg))
                {
                    if (!string.IsNullOrEmpty(imgArg))
                    {
                        // Unlike the registered SetImages function, the list is cleared only when
                        // param1 is non-empty, so an empty message keeps the previous images.
                        imgElementUrls?.Clear();
                        var strs = imgArg.Split(",");
                        if (strs != null)
                        {
                            for (int i = 0; i < strs.Length; i++)
                            {
                                if (!string.IsNullOrEmpty(strs[i]))
                                {
                                    imgElementUrls?.Add(strs[i]);
                                }
                            }
                        }
                    }
                }
            }
            else if (path == "window.ImportSimple")
            {
                if (args.TryGetValue("param1", out var codeArg))
                {
                    LogOnline("window.ImportSimple->" + codeArg, TAG);
                    if (!string.IsNullOrEmpty(codeArg))
                    {
                        try
                        {
                            // If unescaping throws, the catch imports the raw, still-escaped text
                            // instead of skipping the import.
                            codeArg = Uri.UnescapeDataString(codeArg);
                            cppNewCodeViewController?.GetQuickInput()?.CodeTerminal.ImportSample(codeArg, true);
                        }
                        catch (Exception e)
                        {
                            cppNewCodeViewController?.GetQuickInput()?.CodeTerminal.ImportSample(codeArg, true);
                            LogError(e.Message, TAG);
                        }

                    }
                }

                // The index is updated separately from the import and only when non-empty, so a
                // missing param2 keeps the previous index.
                if (args.TryGetValue("param2", out var indArg))
                {
                    if (!string.IsNullOrEmpty(indArg))
                    {
                        importSampleIndex = indArg;
                    }
                }
            }
            else if (path == "window.PlayAudio")
            {
                // Missing parameters stay empty. An empty isPlaying is not "0", so it counts as
                // play, as in the registered handler.
                var audioType = string.Empty;
                var audioUrl = string.Empty;
                var isPlaying = string.Empty;

                if (args.TryGetValue("param1", out var param1))
                {
                    audioType = param1;
                }

                if (args.TryGetValue("param2", out var param2))
                {
                    audioUrl = param2;
                }

                if (args.TryGetValue("param3", out var param3))
                {
                    isPlaying = param3;
                }

                if (!string.IsNullOrEmpty(audioUrl))
                {
                    if (isIdeReady == false || _codeCommonViewController.tutorialIndex != 0)
                    {
                        missionAudioData.Init(audioType, audioUrl, isPlaying != "0");
                        _audioUrl = audioUrl;
                        initAudio(audioUrl, true);
                        isAudioInit = true;
                    }
                    else
                    {
                        if (isPlaying == "0")
                        {
                            StopAudio();
                            _courseProxy?.LearningProxy?.TrackCodingMortonVoiceButtonClick("stop");
                        }
                        else
                        {
                            missionAudioData.Init(audioType, audioUrl, isPlaying != "0");
                            _audioUrl = audioUrl;
                            PlayAudio();
                            _courseProxy?.LearningProxy?.TrackCodingMortonVoiceButtonClick("start");
                        }
                        
                        cppNewCommonInfo.analyzeAudioClickCount++;
                    }

                    Log($"window.PlayAudio->{audioType}-{audioUrl}-{isPlaying}", TAG);
                }
            }
            else if (path == "window.CopyCode")
            {
                // This route shows a native toast, while the registered function shows an in-app
                // hint.
                NativeViewController.ShowNativeViewToast("复制成功");
            }
            else if (path == "window.ChangeTab")
            {
                if (cppNewCodeViewController != null)
                {
                    if (cppNewCodeViewController.codeCommonController != null)
                    {
                        var p_ide_controll = cppNewCodeViewController.codeCommonController as CppNewCommonController;
                        if (args.TryGetValue("param1", out var param1))
                        {
                            // Same default as the registered handler: an unparsable param1 selects
                            // tab 0.
                            int.TryParse(param1, out var ind);
                            p_ide_controll?.WebChangeTab(ind);
                        }
                    }
                }
            }
            // Called for every path, including those handled above. It returns at once when the
            // level has no imitation.
            WebMissionReceived_Imitation( path,  args);
        }

        /// <summary>
        /// Pushes everything the mission page needs after load: server port, platform, the
        /// background object used to map input, the OJ import-icon flag, and the problem content.
        /// Failures are logged and not rethrown.
        /// </summary>
        public override async FSTask U3DToWeb(bool isDark)
        {
            try
            {
                var browserServer = PythonWebServer.Instance;
                CallJsCode(missionContentWebBrowser, "SetWebPort", $"{browserServer.Port}");
                CallJsCode(missionContentWebBrowser, "SetPlatform", UnityEngine.Application.isMobilePlatform ? "mobile" : "pc");
                string selfAssessmentConfig = string.Empty;
                CallJsCode(missionContentWebBrowser, "SetPlatform", UnityEngine.Application.isMobilePlatform ? "mobile" : "pc");
                // isDark picks "body_bg_dark" or "body_bg" as the object the browser maps pointer
                // input onto, and the same name goes to SwitchLocalInput.
                GObject bg                  = isDark ? _missionView.GetChild("body_bg_dark") : _missionView.GetChild("body_bg");
                missionContentWebBrowser?.InitGUIPointObject(bg);
                missionContentWebBrowser?.SwitchLocalInput(true, isDark ? "body_bg_dark" : "body_bg");
                // The import icon is shown ("1") only for OJ-type IDEs.
                int isOj = cppNewCommonInfo.ideType == PythonSoftIdeType.OJ ? 1 : 0;
                CallJsCode(missionContentWebBrowser, "SetImportIconVisible", isOj.ToString());
                // The content is sent in two steps. First an empty object, escaped to "%7B%20%7D",
                // clears the page. The callback then sends the real config.
                string js_data = Uri.EscapeDataString("{ }");
                CallJsCode(missionContentWebBrowser, _codeComminInfo.IsNewOJJudge? "SetNewOJData" : "SetContentData", js_data, (api) =>
                {
                    // A null or empty config becomes "{ }". It is then encoded with
                    // EncodeLongString at length 30000 and sent to SetNewOJData for new OJ
                    // judging, otherwise to SetContentData.
                    cppNewCommonInfo.selfProblemConfig = string.IsNullOrEmpty(cppNewCommonInfo.selfProblemConfig) ? "{ }" : cppNewCommonInfo.selfProblemConfig;
                    string js_data_new = IL2CppUtility.EncodeLongString(cppNewCommonInfo.selfProblemConfig, 30000);
                    CallJsCode(missionContentWebBrowser, _codeComminInfo.IsNewOJJudge ? "SetNewOJData" : "SetContentData", js_data_new);
                });
                quickInputIsVisiable = false;
            }
            catch (Exception e)
            {
                LogError(e.ToString());
            }
        }


        /// <summary>
        /// Returns every per-level field to its initial value so the next OnRegister starts clean.
        /// Imitation teardown runs before the mission browser is released. The frame hook is
        /// removed last.
        /// </summary>
        public override void OnRemove()
        {
            autoPlayVideoUrl = string.Empty;
            isExistAudio = false;
            isNeedScrollInputSample = false;
            missionChangeHeight = 0;
            importSampleIndex = "0";
            isAutoPLayBreak = false;
            imgElementUrls?.Clear();
            // The next level's first PlayAudio request is treated as auto-play again until
            // CMD_IDE_READY arrives.
            isIdeReady = false;
            isVideoShow = false;

            isAudioInit = false;
            createWebBroswrState = CreateWebBroswrState.None;
            PopupViewImageMediator.IsNewUIStyle = false;
            OnRemove_Imitation();
            StopAudio();
            // StopAudioState reads missionAudioData.audioType, so it must run before Reset to
            // still tell the page which audio stopped.
            StopAudioState();
            missionAudioData.Reset();
            isAutoPLayBreak = false;
            // Mission and imitation browsers are kept for reuse unless the device is low-memory,
            // in which case DestroyBroswer really destroys them.
            DestroyBroswer();
            quickInputIsVisiable = false;
            _audioUrl = null;
            _audioClip = null;
            _audioClip = null;
            _timePlaying = 0;
            _audioUrl = null;
            isAudioAutoPlay = false;
            isVideoAutoPlay = false;
            _audioReady = false;
            _isAudioPlaying = false;
            hasAutoPlayed = false;
            AppModule.onUpdate -= Update;
        }

        /// <summary>
        /// Creates a browser over the placeholder image and waits in two phases. First it polls
        /// IsLoaded, then window.PageStatus, and at set counts it reloads the page or recovers the
        /// local server. It returns null only when the user chooses quit, or when the browser
        /// reference is lost, and the image becomes visible only after both phases.
        /// </summary>
        public override async FSTask<EmbeddedBrowser> CreateWebIdeCom(GImage webViewCom, string webUrl, CreateWebBroswrState createWebBroswrState)
        {
            EmbeddedBrowser embeddedBrowser = null;
            var posX = webViewCom.x;
            // The placeholder stays invisible until loading ends. Its game object is inactive only
            // while EmbeddedBrowser.Create runs.
            webViewCom.visible = false;
            webViewCom.displayObject.gameObject.SetActive(false);
            embeddedBrowser = EmbeddedBrowser.Create(webUrl, webViewCom);
            webViewCom.displayObject.gameObject.SetActive(true);
            embeddedBrowser.SetUnDestroyOnLoad();
            int loopCount = 0;
            while (embeddedBrowser != null && !embeddedBrowser.IsLoaded)
            {
                loopCount++;

                // At about 100 ms per poll, the first reload comes after roughly 15 s (poll 150).
                // Polls 250 and 350 also restart the local server if it stopped, and poll 250
                // first forces a new download of the page code.
                if (loopCount == 150 || loopCount == 250 || loopCount == 350)
                {
                    if (loopCount == 250 || loopCount == 350)
                    {
                        if (loopCount == 250)
                        {
                            await ForceDownloadJsCode();
                            await FSTask.Delay(800);
                        }

                        await FSTask.Delay(200);

                        if (!PythonWebServer.Instance.IsRunning)
                        {
                            PythonWebServer.RestartPythonServer();
                            await FSTask.Delay(200);
                        }

                        LogError("强制清除IDE缓存->Wait Webview Load", TAG);
                    }

                    await FSTask.Delay(100);

                    // Reloads through GetNewPortHttpURL rather than webUrl, so the retry targets
                    // the server's current address for this browser kind.
                    embeddedBrowser?.LoadURL(GetNewPortHttpURL(createWebBroswrState, webUrl));

                    await FSTask.Delay(200);
                }

                // After 500 polls the user gets a message box. Button 0 hides the browser, sends
                // IDE_QUIT_FROM_ERR and returns null, so callers must check the result. Any other
                // button reloads the original URL and restarts the count from zero, so this loop
                // can run indefinitely.
                if (loopCount > 500)
                {
                    int ret = await UIModule.MsgBox("加载任务目标失败", webUrl, default(MsgBoxType), "ideLoadErr");
                    if (ret == 0)
                    {
                        embeddedBrowser.Hide();
                        embeddedBrowser = null;
                        VeryFacade.Instance.SendNotification(NotifyConst.IDE_QUIT_FROM_ERR);
                        return null;
                    }
                    else
                    {
                        embeddedBrowser?.LoadURL(webUrl);
                        embeddedBrowser?.SetVisible(false);
                    }

                    loopCount = 0;
                }

                await FSTask.Delay(100);
            }

            bool loaded_web = false;
            int loop = 0;
            var target_loop = 400;

            // Second phase: IsLoaded alone is not enough, so it also waits for the page to report
            // itself through window.PageStatus.
            while (!loaded_web)
            {
                if (embeddedBrowser == null)
                {
                    return null;
                }

                // The result arrives in a callback, so loaded_web is usually seen true on a later
                // pass than the call that set it. Any result containing "loaded", such as
                // "loaded", counts.
                embeddedBrowser?.EvaluateJavaScript($"window.PageStatus", (ret) =>
                {
                    if (ret == "loaded" || (ret != null && ret.Contains("loaded"))) loaded_web = true;
                    Log($"ret-----------{ret}------------------------");
                });
                Log($"EmbeddedBrowser loaded {loaded_web} with loop {loop}");

                if (loaded_web)
                    break;
                await FSTask.Delay(100);
                loop++;

                // Same recovery plan as the first phase, but the first reload comes earlier, at
                // poll 120.
                if (loop == 120 || loop == 250 || loop == 350)
                {
                    if (loop == 250 || loop == 350)
                    {
                        if (loop == 250)
                        {
                            await ForceDownloadJsCode();
                            await FSTask.Delay(800);
                        }

                        await FSTask.Delay(200);
                        if (!PythonWebServer.Instance.IsRunning)
                        {
                            PythonWebServer.RestartPythonServer();
                            await FSTask.Delay(200);
                        }

                        LogError("强制清除IDE缓存->EmbeddedBrowser loaded", TAG);
                    }

                    await FSTask.Delay(100);
                    embeddedBrowser?.LoadURL(GetNewPortHttpURL(createWebBroswrState, webUrl));
                    await FSTask.Delay(200);
                }

                // After more than 400 checks (about 40 s plus recovery delays) it stops waiting
                // and returns the browser, even if the page never reported loaded.
                if (loop > target_loop)
                    break;
            }
            webViewCom.visible = true;
            return embeddedBrowser;
        }




        /// <summary>
        /// Clears the page's content data and makes it transparent so the browser can be reused. On
        /// low-memory devices the browser is truly destroyed and the field nulled, so the next
        /// RegisterMissionWebContent builds a new one.
        /// </summary>
        protected override void DestroyBroswer()
        {
            try
            {
                if (missionContentWebBrowser != null)
                {
                    // 释放时,先解引用楼层数据
                    string js_data = Uri.EscapeDataString("{ }");
                    CallJsCode(missionContentWebBrowser, _codeComminInfo.IsNewOJJudge ? "SetNewOJData" : "SetContentData", js_data);
                    missionContentWebBrowser?.SetVisibleAlpha(0);
                }
                if (DeviceInfo.LowMemoryDevice)
                {
                    // 解决低端机切换屏幕时内存不够页面卡死问题
                    ReallyDestroyBroswer(missionContentWebBrowser);
                    // ReallyDestroyBroswer here also tears down the imitation browser when
                    // imitation is on. DestroyBroswer_Imitation below then finds that field
                    // already null.
                    missionContentWebBrowser = null;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                missionContentWebBrowser = null;
            }
            // Checked outside the try, so it runs after a failure in the mission teardown too.
            if (cppNewCommonInfo.IsCodeImitation)  DestroyBroswer_Imitation();
        }

        // 销毁Web,本地低端机也走到这里了,说明webgl是在这里真正的销毁了
        public override void ReallyDestroyBroswer(EmbeddedBrowser browser)
        {
            // The base call releases the given browser. When imitation is on, the imitation
            // browser is also hidden and its field is always nulled.
            base.ReallyDestroyBroswer(browser);
            if (cppNewCommonInfo.IsCodeImitation)  ReallyDestroyBroswer_Imitation();
        }

        protected override void SetStandloneWebScale(bool isOj)
        {
            // Desktop scale is always 1.0, whatever isOj is.
            var func = "SetWebContentScale";
            var arg = 1.0f;
            CallJsCode(missionContentWebBrowser, func, arg.ToString(CultureInfo.InvariantCulture));
        }

        protected override void SetMobileWebScale()
        {
            var func = "SetMobileWebContentScale";
            // The invariant culture keeps a dot decimal point, so a factor of 1.5 is sent as "1.5"
            // even on comma-decimal locales.
            CallJsCode(missionContentWebBrowser, func, GRoot.contentScaleFactor.ToString(CultureInfo.InvariantCulture));
        }

        public override async FSTask RefreshWebTaskTarget(OjDescriptData ojDescriptData)
        {
            // Sends the stored config rather than anything taken from the argument. An empty
            // config becomes "{}", which is URL-encoded with WebUtility.UrlEncode before the
            // mission web is shown.
            cppNewCommonInfo.selfProblemConfig = string.IsNullOrEmpty(cppNewCommonInfo.selfProblemConfig) ? "{}" : cppNewCommonInfo.selfProblemConfig;
            string html = WebUtility.UrlEncode(cppNewCommonInfo.selfProblemConfig);
            CallJsCode(missionContentWebBrowser, _codeComminInfo.IsNewOJJudge ? "SetNewOJData" : "SetContentData", html);
            ShowMissionWeb();
        }
        public override async FSTask RefreshWebTaskTarget(string selfProblemConfig)
        {
            // Same flow as the other overload, but the stored config is Base64-encoded before it
            // is sent.
            cppNewCommonInfo.selfProblemConfig = string.IsNullOrEmpty(cppNewCommonInfo.selfProblemConfig) ? "{}" : cppNewCommonInfo.selfProblemConfig;
            string html = global::Base64Decoder.Base64Encode(cppNewCommonInfo.selfProblemConfig);
            CallJsCode(missionContentWebBrowser, _codeComminInfo.IsNewOJJudge ? "SetNewOJData" : "SetContentData", html);
            ShowMissionWeb();
        }

        /// <summary>
        /// Works out how much of the task area the mission page may use, given the scratch panel's
        /// state, and sends it as a percentage. Its callback may then scroll to the imported
        /// sample.
        /// </summary>
        public void SetWebContentScrollHeight()
        {
            float taskScratchHeight   = cppNewCodeViewController.taskScratch.size.y;
            float taskScratchBottom     = 0;
            // Without the C++ terminal there is no scratch state to read, so nothing is sent.
            if (cppNewCodeViewController.CppNewCodeCommonTerminal == null) return;
            if (cppNewCodeViewController.CppNewCodeCommonTerminal.currentScratchViewState == ScratchViewState.Min)
            {
                taskScratchHeight = CppNewCodeCommonTerminal.taskScratchUnFoldMinViewHeight;
                taskScratchBottom = CppNewCodeCommonTerminal.taskScratchBottomOffset;
            }
            else if (cppNewCodeViewController.CppNewCodeCommonTerminal.currentScratchViewState == ScratchViewState.Max)
            {
                // In the maximised state the height follows the scratch width divided by the
                // terminal's scale factor.
                taskScratchHeight = cppNewCodeViewController.taskScratch.size.x / CppNewCodeCommonTerminal.taskAndScratchScaleFactory;
                taskScratchBottom = CppNewCodeCommonTerminal.taskScratchBottomOffset;
            }
            else if (cppNewCodeViewController.CppNewCodeCommonTerminal.currentScratchViewState == ScratchViewState.None)
            {
                taskScratchHeight = CppNewCodeCommonTerminal.taskScratchMinViewHeight;
                // When the scratch area has zero height, the bottom term is the negative offset,
                // which adds that offset back to the page height.
                taskScratchBottom = cppNewCodeViewController.taskScratch.size.y == 0 ? -CppNewCodeCommonTerminal.taskScratchBottomOffset : 0;
            }

            float missionWebHeight = cppNewCodeViewController.taskArea.size.y - cppNewCodeViewController.taskTitleBar.size.y - taskScratchHeight - taskScratchBottom - cppNewCodeViewController.GoldTaskMissionHeightOffset;
            // For example, with taskArea 900, title bar 60, scratch 200, bottom 0 and gold offset
            // 40, the page gets 600. With a design height of 840, the result is 600 / (840 − 40) ×
            // 100 = 75, sent as "75%".
            float percent          = missionWebHeight / (MissionContentWeb_DesignHeight - cppNewCodeViewController.GoldTaskMissionHeightOffset) * 100;
            // The clamp keeps the value between 0% and 100% when the panel grows past the design
            // height or the page space goes negative.
            percent        = Mathf.Clamp(percent, 0f, 100f); 
            var scrollHeightByPercent = $"{percent}%";
            CallJsCode(missionContentWebBrowser, "window.SetWindowHeight", scrollHeightByPercent,
                (api) =>
                {
                    if (isNeedScrollInputSample)
                    {
                        ScrollToSample();
                        isNeedScrollInputSample = false;
                    }
                });
        }

        /// <summary>
        /// 发送消息给前端项目，告知当前的python服务器  http://127.0.0.1:10086/ 端口
        /// </summary>
        protected override void NotifyJsWebPort()
        {
            var pythonWebserver = PythonWebServer.Instance;
            if (pythonWebserver != null)
            {
                // 任务目标作为内容模式时,可能会传递的内容模式的web页面
                CallJsCode(missionContentWebBrowser, "SetWebPort", $"{pythonWebserver.Port}");
                // While a browser is being created, the matching browser reloads its page URL so
                // the new port takes effect.
                if (createWebBroswrState != CreateWebBroswrState.None)
                {
                    if (createWebBroswrState == CreateWebBroswrState.Mission)
                    {
                        if (missionContentWebBrowser != null)
                        {
                            missionContentWebBrowser.LoadURL(MissionWebUrl);
                        }
                    }
                }
                // The imitation page gets the port only if its browser already exists.
                if(imitationContentWebBrowser != null)
                {
                    CallJsCode(imitationContentWebBrowser, "SetWebPort", $"{pythonWebserver.Port}");
                    if (createWebBroswrState != CreateWebBroswrState.None)
                    {
                        if (createWebBroswrState == CreateWebBroswrState.Imitation)
                        {
                            if (imitationContentWebBrowser != null)
                            {
                                imitationContentWebBrowser.LoadURL(ImitationWeburl);
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("NotifyJsWebPort PythonWebServer.Instance is null");
            }
        }

        public override void HandleQuickInputViewShow(QuickInputOpenType show)
        {
            // 这里添加C++IDE的交互输入区域、程序运行区域的显示隐藏,逻辑操作
            if (cppNewCodeViewController != null)
            {
                var p_quickInput = cppNewCodeViewController.GetQuickInput();
                if (p_quickInput != null)
                {
                    // Only the C++ terminal gets these adjustments; other terminal types are left
                    // alone.
                    var cpp_terminal = p_quickInput.CodeTerminal as CppNewCodeCommonTerminal;
                    if (cpp_terminal != null)
                    {
                        //终端切换到固定模块时，当前输入框为同屏，则任务目标与代码编辑器采用缩小区域
                        cpp_terminal.AdjustTaskArea(p_quickInput.QuickInputHeight, show == QuickInputOpenType.Normal);
                        cpp_terminal.AdjustCodeArea(p_quickInput.QuickInputHeight,
                            show != QuickInputOpenType.InputScreen  );
                    }
                }
            }
        }

        public override void ResizeWebSize(float height)
        {
            // Height left for the page is the popup height minus the title bar, the given height
            // and the gold offset. For example, 1000 − 60 − 300 − 40 = 600.
            var wight = PopupCppNewCodeIDEMediator.StaticViewComponnet.size.y - cppNewCodeViewController.taskTitleBar.size.y - height- cppNewCodeViewController.GoldTaskMissionHeightOffset;
            cppNewCodeViewController.taskMissionWebView.size = new Vector2(cppNewCodeViewController.taskMissionWebView.size.x, wight);

            // Sizes are floored to whole pixels before the native web view is resized.
            PythonSoftUtil.ResizeWeb(cppNewCodeViewController.CodeCommonMission.missionContentWebBrowser, Mathf.FloorToInt(cppNewCodeViewController.taskMissionWebView.size.x), Mathf.FloorToInt(cppNewCodeViewController.taskMissionWebView.size.y), WebViewType.TaskTarget, "ResizeWebSize");
        }

        /// <summary>
        /// 通信通知
        /// </summary>
        /// <param name="notification"></param>
        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case NotifyConst.EVT_HIDE_POPUP_LOADING://视讯隐藏用于处理音频播放
                    {
                        // Audio resumes when the loading popup hides, but only if the page already
                        // gave an audio path and no video or other interruption is active.
                        if (!string.IsNullOrEmpty(missionAudioData.audioPath))
                        {
                            if (isVideoShow) return;
                            _isAudioPlaying = true;
                            missionAudioData.Init(missionAudioData.audioType, missionAudioData.audioPath, missionAudioData.isPlaying);
                            PlayAudio();
                        }
                    }
                    break;
                case NotifyConst.EVT_AUDIO_STOPPED:
                case NotifyConst.EVT_BROADCAST_AUDIO:
                    //视讯课公告音频播放，任务目标音频的状态叠加又消失
                case NotifyConst.EVT_ON_IM_AUDIO_PLAY:
                //隐藏任务目标音频
                case NotifyConst.EVT_POPUP_VIDEO_VIEW_OPEN:
                case NotifyConst.APP_PAUSE:
                case NotifyConst.EVT_VIDEO_PLAYED:
                case NotifyConst.EVENT_BEGIN_CONNECTMICROPHONE:
                    {
                        // Every interruption in this group marks video as showing and sets the
                        // break flag, so the next Update stops the mission audio and tells the
                        // page. isVideoShow stays true until EVT_POPUP_VIDEO_VIEW_CLOSED.
                        isVideoShow = true;
                        isAutoPLayBreak = true;
                    }
                    break;
                case NotifyConst.EVT_POPUP_VIDEO_VIEW_CLOSED:
                    {
                        isVideoShow = false;
                    }
                    break;
                case NotifyConst.CMD_IDE_READY:
                    {
                        // From now on, PlayAudio requests with tutorialIndex 0 are treated as user
                        // clicks. The page is resized and the imitation first-open flags are sent.
                        isIdeReady = true;
                        SetWebContentScrollHeight();
                        AutoOpenCodeImitationAndFirstCheck();
                    }
                    break;
                case NotifyConst.EVENT_LIVE_ROOM_TEACHER_JOIN:
                    {
                        //连麦或停止连麦返回
                        WebViewType webType = (WebViewType)notification.Body;
                        // The body must be a boxed WebViewType. A null or differently typed body
                        // throws when cast.
                        if (webType == WebViewType.TaskTarget)
                        {
                            SetWebContentScale();
                        }
                    }
                    break;
                case NotifyConst.EVT_CHANGE_IDE_FRONT_SIZE:
                    {
                        // The body must be a boxed int. The new size is stored so later shows
                        // reuse it.
                        var size = (int)notification.Body;
                        imitationFrontSize = size;
                        imitationContentWebBrowser?.EvaluateJavaScript($"SetEditorFontSize({imitationFrontSize})");
                    }
                    break;
                case NotifyConst.EVT_WEB_SIZE_CHANGE_TWEEN_END:
                    {
                        // A null body is ignored here, unlike the teacher-join case above.
                        if (notification.Body != null)
                        {
                            WebViewType webType = (WebViewType)notification.Body;
                            if (webType == WebViewType.TaskTarget)
                            {
                                SetWebContentScrollHeight();
                            }
                        }
                    }
                    break;
                case NotifyConst.EVT_WEB_SIZE_CHANGE:
                    {
                        SetWebContentScrollHeight();
                    }
                    break;
            }
        }

        public override void SwitchTargetWebTheme(string theme)
        {
        }

        public override void SwitchWebTheme(bool isDark)
        {
            // Rebinds the browser's input background to the dark or light object, and sets the
            // music button's "theme" page when the button is visible.
            GObject bg = isDark ? _missionView.GetChild("body_bg_dark") : _missionView.GetChild("body_bg");
            missionContentWebBrowser?.InitGUIPointObject(bg);
            missionContentWebBrowser?.SwitchLocalInput(true, isDark ? "body_bg_dark" : "body_bg");
            if (_btnMusic.visible)
            {
                _btnMusic.GetController("theme").SetSelectedPage(isDark ? "dark" : "light");
            }
        }

        #region 代码临摹相关

        public string ImitationWeburl
        {
            get
            {
                // Local HTTP server URL followed directly by "imitation.html".
                return PythonWebServer.GetHttpUrl() + ImitationWebFolder;
            }
        }
        #region 初始化
        public void OnCreate_Imitation()
        {
            // The child name "IMitationContentWeb" must exist in taskImitationWebView, or asImage
            // is read on null.
            imitationContentWebImg = cppNewCodeViewController.taskImitationWebView.GetChild("IMitationContentWeb").asImage;
            imitationController = cppNewCodeViewController.taskImitationWebView.GetController("imitationState");
            // Unlike the mission width, this one is multiplied by the scale factor. For example,
            // 500 × 2 gives 1000.
            missionCreateWebScaleWidth = (float)imitationContentWebImg.width * GRoot.contentScaleFactor;
        }

        private void OnRegister_Imitation()
        {
            // Marks the level as current before the download starts, so the callback below can
            // tell whether its level has already been removed.
            isCurrentLevel = true;
            isSetImitationValued = false;
            if (cppNewCommonInfo.IsCodeImitation)
            {
                // Visible but not touchable, on controller page 0, until the user opens the
                // imitation view.
                cppNewCodeViewController.taskImitationWebView.visible = true;
                cppNewCodeViewController.taskImitationWebView.touchable = false;
                imitationController.selectedIndex = 0;
                if (!string.IsNullOrEmpty(cppNewCommonInfo.codeImitationFileUrl))
                {
                    LogOnline("代码临摹->" + cppNewCommonInfo.codeImitationFileUrl);
                    cppNewCodeViewController.GetContentFromServer(cppNewCommonInfo.codeImitationFileUrl, (data) =>
                    {
                        // A response arriving after OnRemove_Imitation is dropped.
                        if (!isCurrentLevel) return;
                        CallJsCode(cppNewCodeViewController.IdeBrowser, "window.ToggleCodeImitation", "true");
                        imitationCodeContent = IL2CppUtility.EncodeLongString(IL2CppUtility.GetEncodingBOMStr(data), 30000);
                        // Content is pushed to the IDE page and the imitation page only until the
                        // imitation page acknowledges it. If the imitation browser does not exist
                        // yet, InitImitationValue and Show_ImitationWebContent push the cached
                        // content later.
                        if (!isSetImitationValued)
                        {
                            CallJsCode(cppNewCodeViewController.IdeBrowser, "window.SetImitationValue", imitationCodeContent);
                            CallJsCode(imitationContentWebBrowser, "window.SetImitationValue", imitationCodeContent, (ret) =>
                            {
                                isSetImitationValued = true;
                                if(!isShowImitationIng)
                                {
                                    imitationContentWebBrowser?.SetVisible(false);
                                }
                            });
                        }

                    }, true, false);
                    // The analytics event is recorded when the request is made, not when content
                    // arrives.
                    CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_copymode_show");
                }
                else
                {
                    // Imitation is enabled but has no file, so the IDE page's imitation toggle is
                    // turned off.
                    CallJsCode(cppNewCodeViewController.IdeBrowser, "window.ToggleCodeImitation", "false");
                    imitationContentWebBrowser?.SetVisible(false);
                }
            }
            else
            {
                cppNewCodeViewController.taskImitationWebView.visible = false;
                cppNewCodeViewController.taskImitationWebView.touchable = false;
                // Levels without imitation hide the view and select controller page 3.
                imitationController.selectedIndex = 3;
                CallJsCode(cppNewCodeViewController.IdeBrowser, "window.ToggleCodeImitation", "false");
                imitationContentWebBrowser?.SetVisible(false);
            }
            OnImitationVisibleChange = (visible) =>
            {
                GObject p_gold = cppNewCodeViewController.taskArea.GetChild("gold");
                if (p_gold != null)
                {
                    p_gold.scaleY = visible ? 0 : 1;
                }
            };
        }

        private void OnRemove_Imitation()
        {
            // Cleared first so in-flight downloads and forced sets ignore this level.
            isCurrentLevel = false;
            isWebCaptureIng = false;
            if (!cppNewCommonInfo.IsCodeImitation) return;
            imitationCodeContent = string.Empty;
            // Gives the mission page its full height back before the imitation view closes.
            CallJsCode(missionContentWebBrowser, "window.SetWindowHeight", "100%");
            if (cppNewCommonInfo.IsCodeImitation)
            {
                CallJsCode(imitationContentWebBrowser, "ResetIDE", "");
                // isRemove true prevents Hide_ImitationWebContent from showing the mission web
                // during teardown.
                if (isShowImitationIng) Hide_ImitationWebContent(true);
                cppNewCodeViewController.taskImitationWebView.visible = false;
                if(cppNewCommonInfo.IsCodeImitation)
                {
                    imitationController.selectedIndex = 2;
                }
                CallJsCode(cppNewCodeViewController.IdeBrowser, "window.ToggleCodeImitation", "false");
                CallJsCode(cppNewCodeViewController.IdeBrowser, "window.EnableCodeImitationLock", "false");
                CallJsCode(imitationContentWebBrowser, "window.EnableCodeImitationLock", "false");
            }
        }
#endregion
        /// <summary>
        /// Returns false when the level has no imitation or when browser creation returns null.
        /// Otherwise it mirrors RegisterMissionWebContent: create once, reuse, rebuild after an
        /// exception, then push settings and content.
        /// </summary>
        public override async FSTask<bool> RegisterImitationWebContent(string webCodeType)
        {
            _codeComminInfo = cppNewCodeViewController.CodeCommonInfo;

            if (cppNewCommonInfo.IsCodeImitation)
            {
                var indexUrl = $"{PythonWebServer.GetHttpUrl()}{ImitationWebFolder}";
                if (imitationContentWebBrowser == null)
                {
                    createWebBroswrState = CreateWebBroswrState.Imitation;
                    imitationContentWebBrowser = await CreateWebIdeCom(
                        imitationContentWebImg,
                        indexUrl,
                        createWebBroswrState);
                    createWebBroswrState = CreateWebBroswrState.None;
                    if (imitationContentWebBrowser == null) return false;
                    imitationContentWebBrowser.name = "CodeImitation";
                    imitationContentWebBrowser.IsClose = false;
                    InitBrowserEx_Imitation(imitationContentWebBrowser);
                }
                else
                {
                    try
                    {
                        imitationContentWebBrowser.IsClose = false;

                        bool loaded_web = false;
                        var pcBrowser = imitationContentWebBrowser as PCEmbeddedBrowser;

                        // On PC builds the page reloads only when its native URL differs from the
                        // imitation page URL.
                        if (pcBrowser != null && pcBrowser.NativeBrowser.Url != indexUrl)
                        {
                            imitationContentWebBrowser.LoadURL(indexUrl);
                            loaded_web = await TimeOutCheck(() => imitationContentWebBrowser.IsLoaded, 600, 10);
                        }

                        pcBrowser = null;
                    }
                    catch (Exception e)
                    {
                        createWebBroswrState = CreateWebBroswrState.Imitation;
                        imitationContentWebBrowser = await CreateWebIdeCom(imitationContentWebImg, indexUrl, createWebBroswrState);
                        createWebBroswrState = CreateWebBroswrState.None;
                        if (imitationContentWebBrowser == null) return false;
                        imitationContentWebBrowser.name = "CodeImitation";
                        imitationContentWebBrowser.IsClose = false;
                        InitBrowserEx_Imitation(imitationContentWebBrowser);
                        LogError(e.Message, "CodeImitation"+ TAG);
                    }
                }
                imitationContentWebBrowser?.SetVisibleAlpha(0);
                await U3DToWeb_Imitation(PlayerPrefs.GetInt("CppNewTheme", 0) == 1);
                CallJsCode(cppNewCodeViewController.IdeBrowser, "window.ToggleCodeImitation", "true");
                // ResetIDE runs first, and its callback then sends the cached content to the IDE
                // page. If the content has not downloaded yet, OnRegister_Imitation's callback
                // sends it later.
                CallJsCode(imitationContentWebBrowser, "ResetIDE", "", (api) =>
                {
                    if (!string.IsNullOrEmpty(imitationCodeContent))
                    {
                        CallJsCode(cppNewCodeViewController.IdeBrowser, "window.SetImitationValue", imitationCodeContent, (ret) =>
                        {
                            isSetImitationValued = true;
                        });
                    }
                });
                // Pushes the cached content into the imitation page too, unless that page has
                // already acknowledged it.
                await InitImitationValue();
                if (VeryFS.Framework.App.AppDefines.IsAirTest)
                {
                    UIUtil.SetBrowserTitle(imitationContentWebBrowser, "imitation");
                }
                return true;
            }
            return false;
        }

        private async FSTask InitImitationValue()
        {
            // Pushes only when content is cached and the imitation page has not acknowledged it
            // yet. The imitation page's callback sets the flag, and the IDE page gets the same
            // content without waiting.
            if (!string.IsNullOrEmpty(imitationCodeContent))
            {
                if (!isSetImitationValued)
                {
                    CallJsCode(imitationContentWebBrowser, "window.SetImitationValue", imitationCodeContent, (ret) =>
                    {
                        isSetImitationValued = true;
                        if (!isShowImitationIng)
                        {
                            imitationContentWebBrowser?.SetVisible(false);
                        }
                    });
                    CallJsCode(cppNewCodeViewController.IdeBrowser, "window.SetImitationValue", imitationCodeContent);
                }
            }
        }

        private async FSTask ForceSetImitationValue(string content)
        {
            // Ignores the acknowledgement flag and overwrites both pages, but only while the level
            // is still current.
            if(isCurrentLevel)
            {
                CallJsCode(cppNewCodeViewController.IdeBrowser, "window.SetImitationValue", content);
                CallJsCode(imitationContentWebBrowser, "window.SetImitationValue", content, (ret) =>
                {
                    if (!isShowImitationIng)
                    {
                        imitationContentWebBrowser?.SetVisible(false);
                    }
                });
            }

        }

        private void InitBrowserEx_Imitation(EmbeddedBrowser browser)
        {
            // Levels without imitation register neither function.
            if (!cppNewCommonInfo.IsCodeImitation) return;
            browser.RegisterFunction("window.NotifyCode",
                (args) =>
                {
                    string jsonSimple = args.AsJSON;
                    var jData = JsonMapper.ToObject(jsonSimple);
                    var valueData = jData[0].ToString();
                    // Element 0 of the page's argument array is forwarded unchanged to the IDE
                    // page.
                    CallJsCode(cppNewCodeViewController.IdeBrowser, "window.ReceiveFromImitation", valueData, null, true);
                });
            browser.RegisterFunction("window.ToggleShowImitationArea",
                (args) =>
                {
                    if (imitationContentWebBrowser != null)
                    {
                        if (isShowImitationIng)
                        {
                            Hide_ImitationWebContent();
                        }
                        else
                        {
                            Show_ImitationWebContent();
                        }
                        // The close event is recorded for both opening and closing through this
                        // route.
                        CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_copymode_close");
                    }
                });
        }

        private void WebMissionReceived_Imitation(string path, Dictionary<string, string> args)
        {
            // Same guard as registration: URL messages about imitation are ignored when the level
            // has no imitation.
            if (!cppNewCommonInfo.IsCodeImitation) return;
            if (path == "window.NotifyCode")
            {
                if (args.TryGetValue("param1", out var param1))
                {
                    CallJsCode(cppNewCodeViewController.IdeBrowser, "window.ReceiveFromImitation", param1, null, true);
                }
            }
            else if (path == "window.ToggleShowImitationArea")
            {
                if(!isShowImitationIng)
                {
                    Show_ImitationWebContent();
                    CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_copymode_click", "buttonType", "open");
                }
                else
                {
                    Hide_ImitationWebContent();
                    CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_copymode_click", "buttonType", "close");
                }
                if (args.TryGetValue("param1", out var param1))
                {
                    // Each toggle records two events. The first is the open/close click. The
                    // second is a close event when param1 is "1", a click event tagged close for
                    // any other param1, and a close event when param1 is absent.
                    string showSensor = !string.IsNullOrEmpty(param1) && param1 == "1" ? "learning_class_cpp_copymode_close" : "learning_class_cpp_copymode_click";
                    if (!string.IsNullOrEmpty(param1) && param1 == "1")
                    {
                        CodeCommonQuickInput.AddPythonQuickInputSensor(showSensor);
                    }
                    else
                    {
                        CodeCommonQuickInput.AddPythonQuickInputSensor(showSensor, "buttonType", "close");
                    }
                }
                else {
                    CodeCommonQuickInput.AddPythonQuickInputSensor("learning_class_cpp_copymode_close");
                }
            }
            else if (path == "window.SetUserInputOpenImitation")
            {
                if (cppNewCommonInfo.IsCodeImitation)
                {
                    // The page asks for the view to open on user input. It opens only when the
                    // level allows auto-open and the view is not already shown.
                    if (cppNewCommonInfo.autoOpenImitation)
                    {
                        if (!isShowImitationIng)
                        {
                            Show_ImitationWebContent();
                        }
                    }
                }
            }
        }

        public async FSTask U3DToWeb_Imitation(bool isDark)
        {
            // Sends the port, client OS, low-memory flag, imitation toggle and lock state. The
            // lock state goes to both the IDE page and the imitation page.
            if(cppNewCommonInfo.IsCodeImitation)
            {
                var browserServer = PythonWebServer.Instance;
                CallJsCode(imitationContentWebBrowser, "SetWebPort", $"{browserServer.Port}");
                SetClientOS();
                // 将底层web设备类型传递到项目中
                CallJsCode(cppNewCodeViewController.IdeBrowser, "window.SetLowMemoryDevice", DeviceInfo.LowMemoryDevice ? "true" : "false");
                CallJsCode(cppNewCodeViewController.IdeBrowser, "window.ToggleCodeImitation", cppNewCommonInfo.IsCodeImitation ? "true" : "false");
                CallJsCode(cppNewCodeViewController.IdeBrowser, "window.EnableCodeImitationLock", cppNewCommonInfo.enableCodeImitationLock ? "true" : "false");
                CallJsCode(imitationContentWebBrowser, "window.EnableCodeImitationLock", cppNewCommonInfo.enableCodeImitationLock ? "true" : "false");
            }
        }

        private void SetClientOS()
        {
            // This always reports "windows", whatever the platform.
            CallJsCode(imitationContentWebBrowser, "SetClientOS", "windows");
        }

        /// <summary>
        /// Downloads the imitation file again and force-sets it. If the download has not arrived
        /// when TimeOutCheck returns, the cached content is force-set instead.
        /// </summary>
        public async void ResetImitation()
        {
            if(cppNewCommonInfo.IsCodeImitation)
            {
                if (imitationContentWebBrowser != null)
                {
                    bool isReset = false;
                    if (!string.IsNullOrEmpty(cppNewCommonInfo.codeImitationFileUrl))
                    {
                        cppNewCodeViewController.GetContentFromServer(cppNewCommonInfo.codeImitationFileUrl, async (data) =>
                        {
                            // isReset makes the callback and the fallback mutually exclusive: a
                            // callback arriving after the fallback ran does nothing.
                            if (!isReset)
                            {
                                var codeStr = IL2CppUtility.EncodeLongString(IL2CppUtility.GetEncodingBOMStr(data), 30000);
                                imitationCodeContent = codeStr;
                                await ForceSetImitationValue(codeStr);
                                isReset = true;
                            }
                        },false,true);
                        await TimeOutCheck(() => { return isReset; }, 8, 60);
                        if(!isReset)
                        {
                            await ForceSetImitationValue(imitationCodeContent);
                            isReset = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the imitation view in place of the mission web and scratch panel. It makes the
        /// imitation browser visible and keeps pushing the cached content until the page
        /// acknowledges it.
        /// </summary>
        public async FSTask Show_ImitationWebContent()
        {
            if (!cppNewCommonInfo.IsCodeImitation) return;
            cppNewCodeViewController.taskImitationWebView.visible = true;
            OnImitationVisibleChange?.Invoke(true);
            // The font size is sent first. Its callback pushes the content if the page has not
            // acknowledged it yet.
            imitationContentWebBrowser?.EvaluateJavaScript($"SetEditorFontSize({imitationFrontSize})", (ret) =>
            {
                if (!isSetImitationValued && !string.IsNullOrEmpty(imitationCodeContent))
                {
                    CallJsCode(imitationContentWebBrowser, "window.SetImitationValue", imitationCodeContent, (result) =>
                    {
                        isSetImitationValued = true;
                    });
                }
            });
            isShowImitationIng = true;

            cppNewCodeViewController.taskScratch.visible = false;
            cppNewCodeViewController.CppNewCodeCommonTerminal.taskIdeDragArea.visible = false;
            // The scratch panel and drag area are hidden, and the layout is reset for column
            // dragging while imitation is shown.
            cppNewCodeViewController.CppNewCodeCommonTerminal.ResetMissionViewAndCodeSize(DragType.column, true);

            HideMissionWeb();
            imitationController.selectedIndex = 1;
            imitationContentWebBrowser?.SetVisibleAlpha(1);
            imitationContentWebBrowser?.SetVisible(true);
            // The second push after 30 ms covers the case where the first one has not been
            // acknowledged yet.
            await InitImitationValue();
            await FSTask.Delay(30);
            await InitImitationValue();
            if (cppNewCommonInfo.autoOpenImitation)
            {
                // The first-open flag uses the "FirstTimeImitation" key and is sent only for
                // auto-open levels. After the first time, the key makes later shows send "false".
                string js_data = PlayerPrefs.HasKey("FirstTimeImitation") ? "false" : "true";
                CallJsCode(imitationContentWebBrowser, "window.SetCodeImitationFirstOpen", js_data);
                if (js_data == "true")
                {
                    PlayerPrefs.SetInt("FirstTimeImitation", 1);
                }
            }
        }

        private void AutoOpenCodeImitationAndFirstCheck()
        {
            if (cppNewCommonInfo.IsCodeImitation)
            {
                // Uses a separate key, "FirstTimeCodeImitation". It is marked seen only when
                // auto-open is off, so auto-open levels keep sending "true" to the IDE page.
                string js_data = PlayerPrefs.HasKey("FirstTimeCodeImitation") ? "false" : "true";
                string js_data_2 = cppNewCommonInfo.autoOpenImitation ? "true" : "false";
                CallJsCode(cppNewCodeViewController.IdeBrowser, "window.SetCodeImitationFirstOpen", js_data, null, false);
                CallJsCode(imitationContentWebBrowser, "window.SetAutoOpenImitation", js_data_2, null, false);
                CallJsCode(cppNewCodeViewController.IdeBrowser, "window.SetAutoOpenImitation", js_data_2, null, false);
                if (js_data == "true" && !cppNewCommonInfo.autoOpenImitation)
                {
                    PlayerPrefs.SetInt("FirstTimeCodeImitation", 1);
                }
            }
        }

        public override void Hide_ImitationWebContent(bool isRemove = false)
        {
            if (!cppNewCommonInfo.IsCodeImitation) return;
            // The guard above means IsCodeImitation is true here, so the IDE page's toggle is
            // always sent "true".
            CallJsCode(cppNewCodeViewController.IdeBrowser, "window.ToggleCodeImitation", cppNewCommonInfo.IsCodeImitation ? "true" : "false");
            isShowImitationIng = false;

            cppNewCodeViewController.taskScratch.visible = true; 
            cppNewCodeViewController.CppNewCodeCommonTerminal.taskIdeDragArea.visible = true;
            // Restores the scratch panel, the drag area and the default layout, then selects
            // controller page 3 and hides the imitation browser.
            cppNewCodeViewController.CppNewCodeCommonTerminal.ResetMissionViewAndCodeSize(DragType.None);
            imitationController.selectedIndex = 3;
            imitationContentWebBrowser?.SetVisibleAlpha(0);
            imitationContentWebBrowser?.SetVisible(false);
            cppNewCodeViewController.taskImitationWebView.visible = false;
            OnImitationVisibleChange?.Invoke(false);
            cppNewCodeViewController.taskImitationWebView.touchable = false;
            // The mission web is shown again unless the caller is tearing the level down.
            if (!isRemove)
                ShowMissionWeb();
        }

        #region 销毁操作
        private void DestroyBroswer_Imitation()
        {
            try
            {
                if (imitationContentWebBrowser != null)
                {
                    // Clears the page's content with an empty value and makes it transparent so
                    // the browser can be reused.
                    CallJsCode(imitationContentWebBrowser, "window.SetImitationValue", "");
                    imitationContentWebBrowser?.SetVisibleAlpha(0);
                }
                if (DeviceInfo.LowMemoryDevice)
                {
                    // 解决低端机切换屏幕时内存不够页面卡死问题
                    ReallyDestroyBroswer(imitationContentWebBrowser);
                    imitationContentWebBrowser = null;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                imitationContentWebBrowser = null;
            }
        }

        private void ReallyDestroyBroswer_Imitation()
        {
            try
            {
                if (imitationContentWebBrowser != null)
                {
                    imitationContentWebBrowser?.SetVisible(false);
                    imitationContentWebBrowser?.Hide();
                }
            }
            catch (Exception e)
            {
                Debug.LogError("CodeMission-2" + e);
                imitationContentWebBrowser = null;
            }
            // The field is nulled whether or not hiding threw, so the next
            // RegisterImitationWebContent creates a new browser.
            imitationContentWebBrowser = null;

        }
        #endregion

        #endregion

        // The mission's log lines, written through IL2Log under the caller's tag.
        private static void Log(string message, string tag = null)
        {
            IL2Log.Log(message, tag);
        }

        /// <summary>
        /// Error-level counterpart of Log. It is used for caught exceptions and load recovery.
        /// </summary>
        private static void LogError(string message, string tag = null)
        {
            IL2Log.LogError(message, tag);
        }

        /// <summary>
        /// Tagged log line sent through IL2Log.LogOnline. Page payloads and download URLs are
        /// recorded through it.
        /// </summary>
        private static void LogOnline(string message, string tag = null)
        {
            IL2Log.LogOnline(message, tag);
        }
    }
}
