/*
 * Drives the task-target panel of a code IDE window. It reads the question's content JSON and
 * shows it in one of two ways: as a FairyGUI image-and-text list, or inside an embedded web page
 * served by the local Python web server. It also plays the task's audio and video. OnCreate binds
 * the view, OnRegister receives the CodeCommonInfo and builds the content,
 * RegisterMissionWebContent creates or reuses the browser and pushes data through CallJsCode, and
 * OnRemove tears everything down. The page code is kept as a zip under persistent data and
 * refreshed by timestamp in CheckJsCodeUpdate, while HandleNotification routes framework events
 * into audio control, autoplay, theme changes and JavaScript messages.
 */
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;
using VeryFS.Framework.Runtime;
using LitJson;
using VeryFS.Framework.App;
using Object = UnityEngine.Object;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix.Proxies;
using PureMVC.Interfaces;
using Cysharp.Threading.Tasks;
using VeryFS.Framework.Utility;
using ZenFulcrum.EmbeddedBrowser;
using VeryFS.Utilities.Async;
using System.Text.RegularExpressions;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Subclasses supply the view controller and override the virtual hooks. The base keeps one
    /// mission browser, one task audio track and one web-triggered audio track at a time, and
    /// resets all of them in OnRemove.
    /// </summary>
    public abstract class CodeCommonMission
    {
        /// <summary>The question the mission shows, with the code its editor starts from.</summary>
        public MissionQuestionInfo questionURL;

        /// <summary>Logs an error of the mission through the IDE log, with its tag.</summary>
        protected static void LogError(string message, string tag = null)
        {
            IL2Log.LogError(message, tag);
        }

        #region 任务目标音频播放
        /// <summary>
        /// Both the image-preview path and the video path in WebMissionReceived check this gap
        /// against the same lastClickPreviewImgTime, so a video click within 1.5 s of an image
        /// click is ignored too.
        /// </summary>
        protected const float CLICK_PREVIEW_TIME_INTERNAL = 1.5f;// 防止多次点击预览图片，导致game view貌似闪退卡死
        /// <summary>
        /// Time.time of the last accepted preview or video click. Starting at 0, the first click is
        /// only accepted once the game has run for 1.5 s.
        /// </summary>
        protected float lastClickPreviewImgTime = 0;
        #region Mission Content Element
        /*
          * 图文列表转移到ImgTxtMixViewControl进行管理
          */
        private ImgTxtMixViewControl _missionContentCtl;
        #endregion

        #region Mission UI
        /// <summary>
        /// The 'mission' child of the root content pane, found in OnCreate; every later view lookup
        /// starts from it.
        /// </summary>
        protected GComponent _missionView;
        /// <summary>
        /// Hidden until initAudio finds a task audio. Its 'state' controller drives the play/stop
        /// logic and its 'theme' controller follows dark mode.
        /// </summary>
        protected GButton _btnMusic;

        #endregion


        #region Music
        /// <summary>
        /// Set from the autoPlay flag of the audio entry. HandleNotification reads it, and so does
        /// initAudio when the clip finishes loading.
        /// </summary>
        protected bool isAudioAutoPlay = false;

        /// <summary>
        /// Makes the autoplay in HandleNotification run once, so later readiness events do not
        /// replay the audio or video.
        /// </summary>
        protected bool hasAutoPlayed = false;

        /// <summary>
        /// Set from the video entry's autoPlay flag. When no autoPlayVideoUrl is stored,
        /// HandleNotification uses it to play every task video control instead.
        /// </summary>
        protected bool isVideoAutoPlay = false;

        /// <summary>
        /// Becomes true only after the clip download returns a non-null AudioClip; until then
        /// PlayAudio defers through needLoadOverPlay.
        /// </summary>
        protected bool _audioReady = false;

        /// <summary>
        /// Set whenever playback is stopped by another audio, a video, a pause or a native view
        /// event.
        /// </summary>
        protected bool isAutoPLayBreak = false;

        protected float _timePlaying = 0f;

        /// <summary>
        /// True between PlayAudio and StopAudio; Update only polls the player while this is set.
        /// </summary>
        protected bool _isAudioPlaying = false;

        /// <summary>
        /// Shared player taken from the online class instance. Both the task audio and the
        /// web-triggered audio play through it, each keyed by its URL.
        /// </summary>
        protected AudioPlayer _audioPlayer;

        /// <summary>
        /// Downloaded task audio; OnRemove destroys it with Object.Destroy before clearing the
        /// field.
        /// </summary>
        protected AudioClip _audioClip;

        /// <summary>
        /// Page 0 means ready to play, 1 means loading and 2 means playing. initAudio, PlayAudio
        /// and StopAudio set these pages, and OnClickPlayMusic branches on them.
        /// </summary>
        private Controller _audioStateCtl;

        /// <summary>
        /// URL of the single task audio. While it is non-empty, initAudio ignores any further audio
        /// entries. Update compares it by file name with what the player is playing.
        /// </summary>
        protected string _audioUrl;

        /// <summary>
        /// 3D loader inside the music button that hosts the spine effect shown while audio plays.
        /// </summary>
        protected GLoader3D audioLoader;
        /// <summary>
        /// Loaded once by LoadAudioEffect on the first play and disposed in SafeDestroySpine during
        /// OnRemove.
        /// </summary>
        protected UISpineLoader audioSpine;
        #endregion
        #endregion

        #region Webview
        /// <summary>
        /// Placeholder image marking where the embedded browser sits. Its global position and size
        /// give MissionViewRect, the default width and the content scale.
        /// </summary>
        public GImage missionContentWebImg;

        /// <summary>
        ///  填充代码区
        ///  非转场状态下显示左边文件夹 0 ,隐藏左边文件夹 1
        /// </summary>
        public Controller hasFileTree;

        public string strbackGrounColor = "";
        /// <summary>
        /// Content pane of the PopupWindow passed to the constructor.
        /// </summary>
        protected GComponent _rootView;
        /// <summary>
        /// tutorialIndex, RestartBoxShow, HasCachePopUpOnlySelf and GetQuickInput are read from
        /// this controller to gate autoplay and to resize the web view.
        /// </summary>
        protected ICodeIdeViewController _codeCommonViewController;
        /// <summary>
        /// Set from args[0] in OnRegister. Almost every method reads it, so OnRegister must run
        /// before them.
        /// </summary>
        public CodeCommonInfo _codeComminInfo;
        /// <summary>
        /// Set by CMD_IDE_READY and cleared in OnRemove. While it is false, video clicks are stored
        /// in autoPlayVideoUrl instead of played.
        /// </summary>
        protected bool isIdeReady = false; // 防止参考code在ide Ready前执行 导致ide界面显示的不是参考代码
        /// <summary>
        /// Created lazily by RegisterMissionWebContent and kept across sessions. It is replaced
        /// only when reuse throws, and released only by DestroyBroswer on low-memory devices.
        /// </summary>
        public EmbeddedBrowser missionContentWebBrowser;
        /// <summary>
        /// Video URL whose playback was deferred, either from an autoplay entry or from a click
        /// before the IDE was ready. It is played at tutorial end or by the autoplay notification,
        /// and cleared in OnRemove.
        /// </summary>
        protected string autoPlayVideoUrl = string.Empty;
        protected string autoPlayAudioUrl = string.Empty;
        /// <summary>
        /// Image URLs collected by GetMissionData in content order. The page's preview calls pick
        /// an entry by index from this list, and OnRemove clears it.
        /// </summary>
        public List<string> imgElementUrls = new List<string>();
        public bool fileTreeVisiableState = false;//左边文件夹当前显示状态

        #region 任务目标类型

        /// <summary>
        /// Browser image height captured in OnRegister; used to restore the web view when the quick
        /// input closes.
        /// </summary>
        public float missionContentWebDefaultHeight = 0;
        /// <summary>
        /// Browser image width captured in OnCreate_Web; every ReSize call keeps this width.
        /// </summary>
        public float missionContentWebDefaultWidth = 0;

        /// <summary>
        /// Selects the native image-and-text rendering instead of the web page. When it is true,
        /// RegisterMissionWebContent returns false at once, ShowMissionWeb does nothing and
        /// GetMissionData builds real elements.
        /// </summary>
        protected bool isOldTaskTarget = false;

        //老任务目标标记信息：
        public static string textTitleType => "class=\"taskTarget_title\"";
        /// <summary>
        /// CheckTextType looks for this class attribute to choose the bold style, then removes it
        /// from the displayed text.
        /// </summary>
        public static string textBoldType => "class=\"taskTarget_bold\"";
        public static string textHighLightType => "class=\"taskTarget_highLight\"";
        public static string textFontColorType => "class=\"taskTarget_fontColor\"";
        /// <summary>
        /// Base of the per-colour background classes. CheckTextType builds names such as
        /// taskTarget_fontBackgroundColorRed by inserting a dictionary key after Color.
        /// </summary>
        public static string textFontBgColorType => "class=\"taskTarget_fontBackgroundColor\"";
        #endregion

        /// <summary>
        /// Preset font colours, keyed by the suffix of taskTarget_fontColor classes. CheckTextType
        /// also uses them as the text colour for a preset background, so Red text sits on the Red
        /// background.
        /// </summary>
        protected static Dictionary<string, string> strToColorStr = new Dictionary<string, string>
    {
        { "Red", "#FA5000"},
        { "Green", "#08AF24"},
        { "Blue", "#1E7DFF"},
        { "Gray", "#888888"},
        { "Orange", "#FF8A00"}
    };

        /// <summary>
        /// Preset background colours with the same keys. Lookups are case-sensitive, so a class
        /// suffix of red matches nothing.
        /// </summary>
        protected static Dictionary<string, string> strBgToColorStr = new Dictionary<string, string>
{
   { "Red","#FFE4D7"},
   { "Green","#CCF9D4"},
   { "Blue","#DFECFF"},
   { "Gray","#E7E7E7"},
   { "Orange","#FFEEDA"}
};
        /// <summary>
        /// Turns each inline rgb colour span into a UBB colour tag, writing each channel as two
        /// upper-case hex digits. Example: &lt;span style="color:rgb(255,0,16)"&gt;Hi&lt;/span&gt;
        /// becomes [color=#FF0010]Hi[/color]. The pattern allows no spaces after the commas and
        /// matches case-insensitively. Its lazy body stops at the first closing span.
        /// </summary>
        public static string RGBConvert(string input)
        {
            Regex backGroundColorRegex = new Regex(@"<span style=""color:rgb\((\d+),(\d+),(\d+)\)"">(.*?)<\/span>", RegexOptions.IgnoreCase);
            var sourceStr = backGroundColorRegex.Replace(input, match =>
            {
                // 获取数值
                int value1 = int.Parse(match.Groups[1].Value);
                int value2 = int.Parse(match.Groups[2].Value);
                int value3 = int.Parse(match.Groups[3].Value);
                var number = $"[color=#{value1:X2}{value2:X2}{value3:X2}]";
                var content = match.Groups[4].Value;
                return number + content + "[/color]";
            });
            return sourceStr;
        }

        /// <summary>
        /// Replaces each taskTarget_bold span with [b]...[/b]. As in RGBConvert, the lazy match
        /// ends at the first closing span.
        /// </summary>
        public static string TextBoldConvert(string input)
        {
            Regex backGroundColorRegex = new Regex(@"<span class=""taskTarget_bold"">(.*?)<\/span>", RegexOptions.IgnoreCase);
            var sourceStr = backGroundColorRegex.Replace(input, match =>
            {
                // 处理<span>转化为[b]内的文本
                var content = match.Groups[1].Value;
                return "[b]" + content + "[/b]";
            });

            return sourceStr;
        }

        /// <summary>
        /// Maps the five fontColor class openings to the same hex values as strToColorStr. Every
        /// remaining &lt;/span&gt; then becomes [/color], whichever span it closed, and the result
        /// is trimmed. Example: &lt;span class="taskTarget_fontColorRed"&gt;x&lt;/span&gt; gives
        /// [color=#FA5000]x[/color].
        /// </summary>
        protected virtual string ReplaceHtmlToUbb(string sourceStr)
        {
            string resultStr = sourceStr;
            // 替换 <span> 标签为 [color] 标签
            resultStr = resultStr.Replace(@"<span class=""taskTarget_fontColorRed"">", "[color=#FA5000]");
            resultStr = resultStr.Replace(@"<span class=""taskTarget_fontColorBlue"">", "[color=#1E7DFF]");
            resultStr = resultStr.Replace(@"<span class=""taskTarget_fontColorOrange"">", "[color=#FF8A00]");
            resultStr = resultStr.Replace(@"<span class=""taskTarget_fontColorGreen"">", "[color=#08AF24]");
            resultStr = resultStr.Replace(@"<span class=""taskTarget_fontColorGray"">", "[color=#888888]");

            resultStr = resultStr.Replace("</span>", "[/color]");

            return resultStr.Trim();
        }

        /// <summary>
        /// Splits the text on highlight marks; because the pattern is a capturing group,
        /// Regex.Split keeps each mark in the result. Example: a&lt;mark
        /// class="taskTarget_highLight"&gt;b&lt;/mark&gt;c yields a, the whole mark element, and c.
        /// Text with no mark yields a single element.
        /// </summary>
        public static string[] HightLightMarkConvert(string sourceSt)
        {
            string pattern = "(<mark class=\"taskTarget_highLight\">.*?</mark>)";
            string[] parts = Regex.Split(sourceSt, pattern);
            return parts;
        }

        /// <summary>
        /// Acts only on spans that set a background colour and then a text colour, in that order.
        /// Groups 4 to 6 become the hex text colour and the background is dropped. Example:
        /// background-color:rgb(1,2,3); color:rgb(250,80,0) around x gives
        /// [color=#FA5000]x[/color].
        /// </summary>
        public static string ReplaceBackGroundColorToHightLight(string sourceStr)
        {
            string regexPattern = @"<span style=""background-color:\s*rgb\((\d{1,3}),\s*(\d{1,3}),\s*(\d{1,3})\);\s*color:\s*rgb\((\d{1,3}),\s*(\d{1,3}),\s*(\d{1,3})\);"">(.*?)<\/span>";
            Regex regex = new Regex(regexPattern, RegexOptions.IgnoreCase);

            string result = regex.Replace(sourceStr, match =>
            {
                var value4 = int.Parse(match.Groups[4].Value);
                var value5 = int.Parse(match.Groups[5].Value);
                var value6 = int.Parse(match.Groups[6].Value);
                string colorValue = string.Format("#{0:X2}{1:X2}{2:X2}", value4, value5, value6);
                string text = match.Groups[7].Value;

                string replacement = $"[color={colorValue}]{text}[/color]";

                return replacement;
            });
            return result;
        }

        /// <summary>
        /// Collects six-digit hex codes written as [#RRGGBB], in order of appearance and without
        /// the # sign. Example: [#FFE4D7] followed by [#FA5000] gives FFE4D7 and FA5000.
        /// </summary>
        public static List<string> GetCustomRGBValue(string sourceStr)
        {
            List<string> colorValues = new List<string>();
            string regexPattern = @"\[#([A-Fa-f0-9]{6})\]";
            MatchCollection matches = Regex.Matches(sourceStr, regexPattern);

            foreach (Match match in matches)
            {
                colorValues.Add(match.Groups[1].Value);
            }
            return colorValues;
        }

        /// <summary>
        /// Replaces each taskTarget_fontColor&lt;Name&gt; span with a colour tag looked up in
        /// strToColorStr. A name not in the table makes the whole match vanish, content included.
        /// </summary>
        public static string ReplaceTaskTarget_FrontColor(string sourStr)
        {
            string pattern = @"<span class=""taskTarget_fontColor([A-Za-z]+)"">(.*?)<\/span>";

            string result = Regex.Replace(sourStr, pattern, match =>
            {
                var _colorStr = match.Groups[1].Value;
                var content = match.Groups[2].Value;

                if (strToColorStr.TryGetValue(_colorStr, out string colorValue))
                {
                    return $"[color={colorValue}]{content}[/color]";
                }

                return "";
            });
            return result;
        }
        /// <summary>
        /// Strips background-colour spans down to their content and reports the colour through the
        /// out value. isExist becomes true whenever the class prefix appears, even if no name
        /// matched. colorStr keeps the last matched preset, or stays empty. A span with an unknown
        /// name is dropped together with its content.
        /// </summary>
        public static string ReplaceTaskTarget_FrontBackgroundColor(string sourceStr, out FrontBGConfig ContaineFrontColor)
        {
            string pattern = @"<span class=""taskTarget_fontBackgroundColor([A-Za-z]+)"">(.*?)<\/span>";
            // Always assigned, so callers can read the out value even when the input has no
            // background span.
            ContaineFrontColor = new FrontBGConfig();
            var _colorValue = "";
            if (sourceStr.Contains("<span class=\"taskTarget_fontBackgroundColor"))
            {
                sourceStr = Regex.Replace(sourceStr, pattern, match =>
                {
                    var _colorStr = match.Groups[1].Value;
                    var content = match.Groups[2].Value;

                    if (strBgToColorStr.TryGetValue(_colorStr, out string colorValue))
                    {
                        _colorValue = colorValue;
                        return content;
                    }
                    return "";
                });
                ContaineFrontColor.isExist = true;
                ContaineFrontColor.colorStr = _colorValue;
            }

            return sourceStr;
        }

        /// <summary>
        /// Wraps the content of each taskTarget_title span in [b] tags; matching is
        /// case-insensitive and stops at the first closing span.
        /// </summary>
        public static string ReplaceTaskTargetTitle(string sourceStr)
        {
            Regex regex = new Regex(@"<span class=""taskTarget_title"">(.*?)<\/span>", RegexOptions.IgnoreCase);
            var sourceUr = regex.Replace(sourceStr, match =>
            {
                // 处理<span>转化为[b]内的文本
                string content = match.Groups[1].Value;
                return $"[b]{content}[/b]";
            });
            return sourceUr;
        }

        /// <summary>
        /// 检测颜色值是否存在存在颜色标记
        /// 文本需使用颜色标签，没有需要按颜色标签的默认字体色
        /// </summary>
        /// <param name="sourceStr"></param>
        /// <param name="isDark"></param>
        /// <returns></returns>
        protected virtual string CheckThemeColor(string sourceStr, bool isDark)
        {
            string resultStr = sourceStr;
            // Only the literal token [color] counts as already coloured. Any other text is wrapped
            // whole, in white for dark or black for light. Example: "abc" with isDark false
            // becomes [color=#000000]abc[/color].
            if (!sourceStr.Contains("[color]"))
            {
                if (isDark)
                {
                    resultStr = $"[color=#FFFFFF]{sourceStr}[/color]";
                }
                else
                {
                    resultStr = $"[color=#000000]{sourceStr}[/color]";
                }
            }
            return resultStr;
        }
        #endregion

        /// <summary>
        /// viewCom must be a PopupWindow. For any other type the as-cast yields null, and reading
        /// contentPane then throws.
        /// </summary>
        public CodeCommonMission(ICodeIdeViewController ideViewController, GComponent viewCom)
        {
            _rootView = (viewCom as PopupWindow).contentPane;
            _codeCommonViewController = ideViewController;
        }

        /// <summary>
        /// Subclass hook; the base does nothing.
        /// </summary>
        public virtual void OnClickImitation()
        {

        }

        //正在截图
        protected bool isWebCaptureIng = false;

        protected bool hasInputView = false;

        public virtual string TAG => "[CodeCommonMission]-";

        /// <summary>
        /// Folder under the local web server root that holds the unzipped page. MissionWebUrl,
        /// GetNewPortHttpURL, ForceDownloadJsCode and DownloadJsCode all build paths from it.
        /// </summary>
        public virtual string WebFolder => "TaskTargetWeb";

        /// <summary>
        /// Asset paths used when AppDefines.IsUseBundleWeb is set. The zipped page and its version
        /// text are then read through AssetLoader instead of downloaded.
        /// </summary>
        public virtual string CodeBundlePath => "json/tasktargetweb.bytes";
        public virtual string CodeBundleVersionpath => "json/tasktargetwebversion.txt";

        /// <summary>
        /// The current tick count is appended, so every generated URL differs from the last.
        /// </summary>
        protected virtual string jsCodeZipUrl => $"https://assets.example/u3d/test/target/dist.zip?t={DateTime.Now.Ticks}";

        protected virtual string jsCodeTimestampTxt => $"https://assets.example/u3d/test/target/config.txt?t={DateTime.Now.Ticks}";

        /// <summary>
        /// Name of the timestamp file written next to the unzipped page and compared in
        /// CheckJsCodeUpdate.
        /// </summary>
        protected virtual string localTimeFileName => "config.txt";

        /// <summary>
        /// Screen rectangle of the browser image. The global position is divided by
        /// GRoot.contentScaleFactor, while width and height stay in local units. Example: global
        /// (200,100) at scale 2 gives x 100 and y 50.
        /// </summary>
        public Rect MissionViewRect
        {
            get
            {
                Vector2 vec = missionContentWebImg.LocalToGlobal(Vector2.zero);
                Rect ret = new Rect(vec.x / GRoot.contentScaleFactor, vec.y / GRoot.contentScaleFactor, missionContentWebImg.width, missionContentWebImg.height);
                return ret;
            }
        }

        /// <summary>
        /// Built from the server URL plus WebFolder and index.html, and recomputed on every read.
        /// </summary>
        public virtual string MissionWebUrl
        {
            get { return PythonWebServer.GetHttpUrl() + WebFolder + "/index.html"; }
        }

        /// <summary>
        /// Set to Mission only while CreateWebIdeCom runs for the mission page. This lets
        /// NotifyJsWebPort reload the mission URL if the port changes during creation.
        /// </summary>
        public CreateWebBroswrState createWebBroswrState = CreateWebBroswrState.None;

        /// <summary>
        /// Needs _missionView, so OnCreate calls it last.
        /// </summary>
        protected virtual void OnCreate_Web()
        {
            missionContentWebImg = _missionView.GetChild("missionContentWeb").asImage;
            hasFileTree = _missionView.GetController("hasFileTree");
            missionContentWebDefaultWidth = missionContentWebImg.width;
        }

        /// <summary>
        /// 注册任务目标web页面
        /// not ui call shuodl Async
        /// </summary>
        /// <returns>the web view registed is ready or not</returns>
        public virtual async FSTask<bool> RegisterMissionWebContent(string webCodeType)
        {
            bool ret = false;

            #region 变量定义和获取

            #endregion

            #region 逻辑部分
            // The old task target renders natively, so no browser is made and the caller gets
            // false.
            if (isOldTaskTarget)
                return false;

            // Every IDE type except Skulpt selects page 0 of the file-tree controller before the
            // page loads.
            if (_codeComminInfo.ideType != PythonSoftIdeType.Skulpt)
            {
                if (hasFileTree != null)
                    hasFileTree.selectedIndex = 0;
            }
            // Same string as MissionWebUrl unless a subclass overrides one of them.
            var url = PythonWebServer.GetHttpUrl() + WebFolder + "/index.html";
            if (missionContentWebBrowser == null)
            {
                // First use: creation is marked as Mission so that a port change during loading
                // reloads the right page. The marker is reset once creation returns.
                createWebBroswrState = CreateWebBroswrState.Mission;
                missionContentWebBrowser = await CreateWebIdeCom(missionContentWebImg, url, createWebBroswrState);
                createWebBroswrState = CreateWebBroswrState.None;
                if (missionContentWebBrowser == null) return false;
                missionContentWebBrowser.name = "任务目标";
                missionContentWebBrowser.IsClose = false;
            }
            else
            {
                // Reuse path: the page is reloaded only when the PC browser shows another URL, and
                // IsLoaded is then polled every 10 ms. With time 600 and 0.2 per step, that is up
                // to 3000 polls, at least 30 s.
                try
                {
                    missionContentWebBrowser.IsClose = false;
                    var pcBrowser = missionContentWebBrowser as PCEmbeddedBrowser;
                    if (pcBrowser != null && pcBrowser.NativeBrowser.Url != url)
                    {
                        //重置加载页面
                        missionContentWebBrowser.LoadURL(url);
                        //检查是否加载完成                  
                        await TimeOutCheck(() => missionContentWebBrowser.IsLoaded, 600, 10);
                    }
                }
                catch (Exception e)
                {
                    // Any exception while reusing falls back to creating a fresh browser, the same
                    // way as on first use, and the error is logged afterwards.
                    createWebBroswrState = CreateWebBroswrState.Mission;
                    missionContentWebBrowser = await CreateWebIdeCom(missionContentWebImg, url, createWebBroswrState);
                    createWebBroswrState = CreateWebBroswrState.None;
                    if (missionContentWebBrowser == null) return false;
                    missionContentWebBrowser.name = "任务目标";
                    missionContentWebBrowser.IsClose = false;

                    IL2Log.LogError(e.Message, TAG);
                }
            }
            if (missionContentWebBrowser != null)
            {
                // The browser stays transparent until ShowMissionWeb. The JS bridges are
                // registered first, then theme, port and content are pushed, and only then is
                // CMD_MISSION_READY sent.
                missionContentWebBrowser.SetVisibleAlpha(0);
                //注册web和unity的交互
                InitBrowserEx(missionContentWebBrowser);

                //加载页面
                
                await U3DToWeb(UnityEngine.PlayerPrefs.GetInt("PythonTheme", 0) == 1);
                SetWebContentScale();
                VeryFacade.Instance.SendNotification("CMD_MISSION_READY");
                if(AppDefines.IsAirTest)
                {
                    // Under AppDefines.IsAirTest the browser window is titled task.
                    UIUtil.SetBrowserTitle(missionContentWebBrowser, "task");
                }
                ret = true;
            }
            #endregion

            return ret;

        }
        /// <summary>
        /// 强制清除缓存
        /// 临时补丁
        /// </summary>
        /// <returns></returns>
        protected virtual async FSTask ForceDownloadJsCode()
        {
            #region 变量定义和获取
            // First deletes the whole unzipped page under persistent data, so it is rebuilt from
            // the zip. A failure while deleting is logged and the install still runs.
            var _destPath = Path.Combine(UnityEngine.Application.persistentDataPath, PythonWebServer.ServerPath, WebFolder);
            try
            {
                if (Directory.Exists(_destPath))
                    Directory.Delete(_destPath, true);
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, TAG);
            }
            #endregion

            #region 逻辑部分
            try
            {
                byte[] jsBytes = null;

                //StartLoad返回的impl有可能为null Wait外面报空 由调用方添加上的try catch
                if (AppDefines.IsUseBundleWeb) //for bundle
                {
                    // Bundle builds read the zip as a TextAsset. If the asset is missing, the path
                    // is logged and the folder stays deleted.
                    var resloader = AssetLoader.StartLoad(CodeBundlePath);
                    var textAsset = await resloader.WaitForCompletion() as TextAsset;
                    if (textAsset == null)
                    {
                        Debug.LogError(CodeBundlePath ?? "");
                        return;
                    }
                    jsBytes = textAsset.bytes;
                    resloader = null;
                    textAsset = null;
                }
                else
                {
                    // Server builds append a time query and fetch through GetDataFromServer, which
                    // keeps offering a retry until bytes arrive or the user quits.
                    var url = $"{jsCodeZipUrl}?time={DateTime.Now}";
                    jsBytes = await GetDataFromServer(url);
                }

                // Unzips into the folder deleted above; any exception from loading or unzipping is
                // caught and logged below.
                global::IL2CppUtility.UnZipProject(jsBytes, _destPath);
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, TAG);
            }
            #endregion
        }

        /// <summary>
        /// Polls condition until it holds or the budget runs out. It returns false on success and
        /// true on timeout, after logging a stack trace. time is counted in steps of 0.2 per poll,
        /// not in seconds. Example: time 1 with internalTime 20 gives 5 polls, about 100 ms.
        /// </summary>
        protected async FSTask<bool> TimeOutCheck(Func<bool> condition, float time = 1f, int internalTime = 20)
        {
            if (condition())
            {
                return false;
            }
            float timer = 0f;
            float step = 0.2f;
            while (timer < time)
            {
                if (condition())
                {
                    return false;
                }
                else
                {
                    await FSTask.Delay(internalTime);
                    timer += step;
                }
            }

            var stackTrace = new System.Diagnostics.StackTrace(true);
            IL2Log.LogError("方法执行超时->" + stackTrace, TAG);
            return true;
        }

        /// <summary>
        /// Polls the same way as the first overload. On timeout it runs callBack and logs the
        /// condition's method name instead of a stack trace.
        /// </summary>
        protected async FSTask<bool> TimeOutCheck(Func<bool> condition, float time = 1f, int internalTime = 20, Action callBack = null)
        {
            if (condition())
            {
                return false;
            }
            float timer = 0f;
            float step = 0.2f;
            while (timer < time)
            {
                if (condition())
                {
                    return false;
                }
                else
                {
                    await FSTask.Delay(internalTime);
                    timer += step;
                }
            }
            callBack?.Invoke();
            IL2Log.LogError("方法执行超时->" + condition.Method.Name, TAG);
            return true;
        }
        #region 做题界面题目替身的ide 预览页面等

        /// <summary>
        /// 注册任务目标web页面--做题界面
        /// </summary>
        /// <returns></returns>
        public virtual async FSTask<bool> RegisterImitationWebContent(string webCodeType)
        {
            // The base has no imitation page and always returns false.
            return false;
        }
        //做题界面 隐藏替身任务目标和预览页面
        public virtual void Hide_ImitationWebContent(bool isRemove = false)
        {

        }
        #endregion
        /// <summary>
        /// 获取最新的端口号
        /// </summary>
        /// <param name="createWebComType">区分Ide页 任务目标页面 预览页面</param>
        /// <param name="defaultUrl"></param>
        /// <returns></returns>
        public string GetNewPortHttpURL(CreateWebBroswrState createWebComType, string defaultUrl)
        {
            // Mission and Imitation get a freshly built URL, so a reload uses the server's current
            // address. Any other state keeps the given URL.
            switch (createWebComType)
            {
                case CreateWebBroswrState.Mission:
                    return MissionWebUrl;
                case CreateWebBroswrState.Imitation:
                    return PythonWebServer.GetHttpUrl() + WebFolder + "/imitation.html";
            }
            return defaultUrl;
        }

        /// <summary>
        /// 创建webView
        /// </summary>
        /// <param name="webViewCom">父节点gimage 为了获取位置关系</param>
        /// <param name="webUrl">webView页面的url</param>
        /// <param name="createWebBroswrState">创建什么界面</param>
        /// <returns></returns>
        public virtual async FSTask<EmbeddedBrowser> CreateWebIdeCom(GImage webViewCom, string webUrl, CreateWebBroswrState createWebBroswrState)
        {
            #region 变量定义和获取
            bool loaded_web = false;
            var _eb = (webViewCom as GObject).x;
            EmbeddedBrowser _returnBrowser = null;
            (webViewCom as GObject).visible = false;
            (webViewCom as GObject).displayObject.gameObject.SetActive(false);
            // The browser is created while the placeholder's GameObject is inactive and the image
            // hidden. The image becomes visible again only after both loading phases end.
            _returnBrowser = EmbeddedBrowser.Create(webUrl, webViewCom, false, false, false);
            (webViewCom as GObject).displayObject.gameObject.SetActive(true);
            _returnBrowser.SetUnDestroyOnLoad();
            #endregion

            #region 逻辑部分
            //添加循环无限期等待，5万损失转减少报错周期划算
            int step = 0;
            // Phase one waits for IsLoaded, pausing at least 100 ms per step. At steps 150, 250
            // and 350 (about 15, 25 and 35 s) it reloads the current URL. At 250 and 350 it first
            // reinstalls the page code and restarts the Python server if that server is not
            // running.
            while (_returnBrowser != null && !_returnBrowser.IsLoaded)
            {
                step++;
                if (step == 150 || step == 250 || step == 350)
                {
                    //强制清除WebView缓存
                    if (step == 250 || step == 350)
                    {
                        await ForceDownloadJsCode();
                        await FSTask.Delay(200);
                        // 250 350尝试重启服务器，防止被端口号影响
                        if (!PythonWebServer.Instance.IsRunning)
                        {
                            PythonWebServer.RestartPythonServer();
                            await FSTask.Delay(200);
                        }
                        IL2Log.LogError("强制清除IDE缓存->Wait Webview Load", TAG);
                        //强制重新加载js
                    }
                    await FSTask.Delay(100);
                    _returnBrowser?.LoadURL(GetNewPortHttpURL(createWebBroswrState, webUrl));
                    await FSTask.Delay(200);
                }
                // After 500 steps a message box appears. Button 0 hides the browser, sends
                // IDE_QUIT_FROM_ERR and returns null. Any other choice reloads the original URL,
                // hides the browser and starts counting again.
                if (step > 500)
                {
                    var branch = await UIModule.MsgBox("加载任务目标失败", webUrl, default(MsgBoxType), "ideLoadErr");
                    if (branch == 0)
                    {
                        _returnBrowser.Hide();
                        _returnBrowser = null;
                        VeryFacade.Instance.SendNotification("IDE_QUIT_FROM_ERR");
                        return null;
                    }
                    else
                    {
                        //再来一次
                        _returnBrowser?.LoadURL(webUrl);
                        _returnBrowser?.SetVisible(false);
                        step = 0;
                    }
                }
                await FSTask.Delay(100);
            }

            #region 监测加载是否完成
            // Phase two asks the page for window.PageStatus. The answer comes back through a
            // callback, so loaded_web may only flip on a later pass. Any value containing loaded
            // counts.
            loaded_web = false;
            int count = 0;
            int timeOut = 400;
            while (!loaded_web)
            {
                if (_returnBrowser == null)
                {
                    return null;
                }
                _returnBrowser?.EvaluateJavaScript("window.PageStatus",
                    (string ret) =>
                    {
                        if (ret == "loaded" || (ret != null && ret.Contains("loaded")))
                            loaded_web = true;
                        UnityEngine.Debug.Log("ret-----------" + ret + "------------------------");
                    }, true);
                UnityEngine.Debug.Log("EmbeddedBrowser loaded " + loaded_web + " with loop " + count);
                if (loaded_web) break;
                await FSTask.Delay(100);
                count++;
                // Repeats phase one's reload pattern at passes 120, 250 and 350. After 400 passes
                // the loop gives up, and the browser is returned whether the page reported loaded
                // or not.
                switch (count)
                {
                    case 120:
                    case 250:
                    case 350:
                        if (count == 250 || count == 350)
                        {
                            //强制重新加载js
                            await ForceDownloadJsCode();
                            await FSTask.Delay(200);
                            if (!PythonWebServer.Instance.IsRunning)
                            {
                                PythonWebServer.RestartPythonServer();
                                await FSTask.Delay(200);
                            }
                            IL2Log.LogError("强制清除任务目标缓存->EmbeddedBrowser loaded", TAG);
                        }
                        await FSTask.Delay(100);
                        _returnBrowser?.LoadURL(GetNewPortHttpURL(createWebBroswrState, webUrl));
                        await FSTask.Delay(200);
                        break;
                }
                if (count > timeOut) break;
            }
            #endregion

            (webViewCom as GObject).visible = true;
            return _returnBrowser;
            #endregion
        }

        /// <summary>
        /// Decides whether to reinstall the page code. It downloads when the local folder or
        /// timestamp file is missing, or when the source version is larger than the local one. The
        /// version text comes from the bundle or the server; both sides go through long.TryParse,
        /// so unparsable text counts as 0. Example: source 1200 with local 1100 downloads; source
        /// 1100 with local 1200 keeps the local copy.
        /// </summary>
        public async FSTask CheckJsCodeUpdate(string webCodeType)
        {
            #region 变量定义和获取
            // Local copy lives under persistent data at webCodeType/TaskTargetWeb, the same place
            // DownloadJsCode writes while WebFolder keeps its base value.
            var _destPath = $"{webCodeType}/TaskTargetWeb";

            var LocalServerPath = Path.Combine(UnityEngine.Application.persistentDataPath, _destPath);
            var timestampPath = Path.Combine(LocalServerPath, localTimeFileName);
            string timeStr = string.Empty;
            byte[] _codewebBytes = null;
            #endregion

            #region 逻辑部分
            try
            {
                if (AppDefines.IsUseBundleWeb)
                {
                    var resloader = AssetLoader.StartLoad(CodeBundleVersionpath);
                    var textAsset = await resloader.WaitForCompletion() as TextAsset;
                    if (textAsset == null)
                    {
                        Debug.LogError(CodeBundleVersionpath ?? "");
                        return;
                    }
                    // GetEncodingBOMStr turns the raw version bytes into the text that is parsed
                    // below.
                    timeStr = global::IL2CppUtility.GetEncodingBOMStr(textAsset.bytes);
                    resloader = null;
                    textAsset = null;
                }
                else
                {

                    // Adding realtimeSinceStartup makes each version request differ.
                    var n = await GetDataFromServer($"{jsCodeTimestampTxt}?timestamp={Time.realtimeSinceStartup}");
                    _codewebBytes = n;
                    timeStr = global::IL2CppUtility.GetEncodingBOMStr(_codewebBytes);
                }
                try
                {
                    long timeStamp = 0;
                    long.TryParse(timeStr, out timeStamp);
                    Debug.LogFormat(TAG + " try to parse the data {0}{1}", timeStr, timeStamp);
                    if (!Directory.Exists(LocalServerPath))
                    {
                        Debug.Log(TAG + "本地没有任务目标web代码，所以下载");
                        await DownloadJsCode(webCodeType, timeStr);
                        // After a download, the version bytes are also written to BundleResources
                        // under the version path.
                        global::IL2CppUtility.WriteFileToUnity(_codewebBytes, Path.Combine("BundleResources", CodeBundleVersionpath));
                        Debug.Log(TAG + "下载任务目标web完成");
                    } 
                    else if (!File.Exists(timestampPath))
                    {
                        Debug.Log(TAG + "本地没有任务目标web的时间对比文件，所以下载" + LocalServerPath);
                        await DownloadJsCode(webCodeType, timeStr);
                        global::IL2CppUtility.WriteFileToUnity(_codewebBytes, Path.Combine("BundleResources", CodeBundleVersionpath));
                        Debug.Log(TAG + "下载任务目标web完成");
                    }
                    else
                    {
                        string readtime = File.ReadAllText(timestampPath);
                        long readTimeInt = 0;
                        long.TryParse(readtime, out readTimeInt);
                        Debug.LogFormat(TAG + " try to read local time from the file {0}^{1}", readtime, readTimeInt);
                        // Strictly greater: equal timestamps keep the local copy.
                        if (timeStamp > readTimeInt)
                        {
                            Debug.Log(TAG + "任务目标：本地的时间对比文件没有服务器新，所以下载");
                            await DownloadJsCode(webCodeType, timeStr);
                            global::IL2CppUtility.WriteFileToUnity(_codewebBytes, Path.Combine("BundleResources", CodeBundleVersionpath));
                            Debug.Log(TAG + "任务目标：下载web完成");
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat(" 任务目标 CheckJsCodeUpdate exception {0}", e.ToString());
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, TAG);
            }
            #endregion

        }

        private async FSTask<byte[]> GetDataFromServer(string ur)
        {

            // Repeats DownloadProject until it returns bytes. On null a Retry/Quit box appears:
            // button 0 sends IDE_QUIT_FROM_ERR and returns null, and any other choice tries again.
            // An empty URL or an exception also returns null.
            byte[] _bytes = null;
            try
            {
                if (string.IsNullOrEmpty(ur))
                {
                    Debug.Log(TAG + " GetDataFromServer url is null");
                    return null;
                }
                while (true)
                {
                    _bytes = await PythonSoftUtil.DownloadProject(ur);
                    if (_bytes == null)
                    {
                        Debug.Log(" GetDataFromServer IDE退出 " + ur);
                        //不退出会导致IDE卡死
                        var branch = await UIModule.MsgBox("网络异常...", "请检查网络正常后重试", MsgBoxType.RetryQuit, "ideLoadErr");
                        if (branch == 0)
                        {
                            VeryFacade.Instance.SendNotification("IDE_QUIT_FROM_ERR");
                            Debug.Log(TAG + " 下载工程包失败 IDE退出");
                            return null;
                        }
                        else
                        {
                            //再来一次
                            continue;
                        }
                    }
                    else
                    {
                        return _bytes;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("GetDataFromServer Exception{0}", e.Message);
            }
            return null;
        }

        public async FSTask InitMissionJsCodeUpdate(string webCodeType)
        {
            try
            {
                // Wraps CheckJsCodeUpdate so that any exception ends as a log line instead of
                // reaching the awaiting caller.
                await CheckJsCodeUpdate(webCodeType);

            }
            catch (Exception e)
            {
                Debug.LogError("CheckJsCodeUpdate---" + e.Message);
            }
        }

        /// <summary>
        /// Installs the page zip into webCodeType/WebFolder and records timeStr in the timestamp
        /// file. The timestamp is written only after UnZipProject reports success, so a failed
        /// unzip leaves the old version mark and a later check still sees the source as newer.
        /// </summary>
        private async FSTask DownloadJsCode(string webCodeType, string timeStr)
        {
            #region 变量定义和获取
            string _destPath = $"{webCodeType}/{WebFolder}";
            #endregion
            #region 逻辑部分
            var destPath = Path.Combine(UnityEngine.Application.persistentDataPath, _destPath);
            var timeStampPath = Path.Combine(destPath, localTimeFileName);
            try
            {
                byte[] jsBytes = null;

                //StartLoad返回的impl有可能为null Wait外面报空 由调用方添加上的try catch
                if (AppDefines.IsUseBundleWeb) //for bundle
                {
                    var resloader = AssetLoader.StartLoad(CodeBundlePath);
                    var textAsset = await resloader.WaitForCompletion() as TextAsset;
                    if (textAsset == null)
                    {
                        Debug.LogError(CodeBundlePath ?? "");
                        return;
                    }
                    jsBytes = textAsset.bytes;
                    resloader = null;
                    textAsset = null;
                }
                else
                {
                    var url = jsCodeZipUrl + "?time=" + timeStr;
                    jsBytes = await GetDataFromServer(url);
                    // The downloaded zip is also written to BundleResources under CodeBundlePath
                    // before it is unzipped.
                    global::IL2CppUtility.WriteFileToUnity(jsBytes, Path.Combine("BundleResources", CodeBundlePath));
                }

                if (!global::IL2CppUtility.UnZipProject(jsBytes, destPath))
                {
                    Debug.LogError("DownloadJsCode unzip failed");
                    return;
                }

                try
                {
                    // A failed write is only logged. The page stays installed without a timestamp
                    // file, so the next check downloads it again.
                    File.WriteAllText(timeStampPath, timeStr);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat(" write text to local file exception {0}", e.ToString());
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, TAG);
            }
            #endregion
        }
        #region 老任务目标的webView核心代码： EX代表扩宽页面内容为了对接老任务目标webView内容，
        /// <summary>
        /// 任务目标到web
        /// </summary>
        public virtual async FSTask U3DToWeb(bool isDark)
        {
            #region 变量定义和获取
            // Pushes state to the page in a fixed order: port, platform and theme first, then the
            // content, then the theme again, the font choice and finally the scale.
            var _webPortNum = PythonWebServer.Instance;
            #endregion
            #region 逻辑部分
            CallJsCode(missionContentWebBrowser, "SetWebPort", _webPortNum.Port.ToString());
            CallJsCode(missionContentWebBrowser, "SetPlatform", UnityEngine.Application.isMobilePlatform ? "mobile" : "pc");
            CallJsCode(missionContentWebBrowser, "SetTheme", isDark ? "dark" : "light");

            /* 更改了Web 加载新的网页会自动调用更新主题*/
            var _bodyBg = isDark ? _missionView.GetChild("body_bg_dark") : _missionView.GetChild("body_bg");
            // The dark or light background child becomes the browser's GUI reference, and local
            // input is switched on with that child's name.
            missionContentWebBrowser?.InitGUIPointObject(_bodyBg);
            missionContentWebBrowser?.SwitchLocalInput(true, isDark ? "body_bg_dark" : "body_bg");

            // OJ questions send problem data; all other types send the task-target JSON.
            if (_codeComminInfo.ideType == PythonSoftIdeType.OJ)
            {
                if (_codeComminInfo.IsNewOJJudge)
                {
                    // New OJ judge: an escaped empty object is sent first. Only in that call's
                    // callback is the real config sent, defaulting to { } when empty and encoded
                    // by EncodeLongString.
                    var newOjData = System.Uri.EscapeDataString("{ }");
                    CallJsCode(missionContentWebBrowser, "SetNewOJData", newOjData, d =>
                     {
                         _codeComminInfo.selfProblemConfig = string.IsNullOrEmpty(_codeComminInfo.selfProblemConfig) ? "{ }" : _codeComminInfo.selfProblemConfig;
                         var b64Str = global::IL2CppUtility.EncodeLongString(_codeComminInfo.selfProblemConfig, 30000);
                         CallJsCode(missionContentWebBrowser, "SetNewOJData", b64Str);

                     });
                }
                else
                {
                    // Old OJ: description, input, output, samples, limits and tips are sent as one
                    // base64-encoded JSON object.
                    var ojDescripData = new OjDescriptData() { description = _codeComminInfo.description, input = _codeComminInfo.inputTextSource, output = _codeComminInfo.outputTextSource, samples = _codeComminInfo.samplesSources, timeAndMemory = _codeComminInfo.userTmeAndMemorySource, tips = _codeComminInfo.tips };
                    var ojDataStr = ojDescripData.ToJson();
                    var outstr = Base64Decoder.Base64Encode(ojDataStr);
                    CallJsCode(missionContentWebBrowser, "SetOjData", outstr);
                }
              
            }
            else
            {
                // Empty content becomes two spaces and is stored back, so the page always receives
                // a non-empty base64 string.
                _codeComminInfo.taskTargetContentJson = string.IsNullOrEmpty(_codeComminInfo.taskTargetContentJson) ? "  " : _codeComminInfo.taskTargetContentJson;
                var base64Str = Base64Decoder.Base64Encode(_codeComminInfo.taskTargetContentJson);
                CallJsCode(missionContentWebBrowser, "SetContentData", base64Str);
            }

            if (_btnMusic != null)
                if (_btnMusic.visible)
                {
                    (_btnMusic as GComponent).GetController("theme").SetSelectedPage(isDark ? "dark" : "light");
                }
            CallJsCode(missionContentWebBrowser, "SetTheme", isDark ? "dark" : "light");
            // Questions that pass FilterQuestionByID get UseNewFont(1) and others get 0. Without a
            // current question no font call is made.
            var _proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (_proxy != null && _proxy.CurQuestion != null)
            {
                var questionId = _proxy.CurQuestion.id;
                if (global::IL2CppUtility.FilterQuestionByID(questionId))
                {
                    missionContentWebBrowser?.EvaluateJavaScript("window.UseNewFont(1);", null, true);
                }
                else
                {
                    missionContentWebBrowser?.EvaluateJavaScript("window.UseNewFont(0);", null, true);
                }
            }
            SetWebContentScale();
            #endregion
        }

        /// <summary>
        /// 更新左上角的任务目标
        /// </summary>
        /// <param name="taskTargetContentJson"></param>
        public virtual async FSTask RefreshWebTaskTarget(string taskTargetContentJson)
        {
            // Stores the new content and chooses what to send by IsNewOJJudge, then shows the
            // browser. Under the new judge, the stored selfProblemConfig is sent instead of the
            // given JSON.
            _codeComminInfo.taskTargetContentJson = string.IsNullOrEmpty(taskTargetContentJson) ? "  " : taskTargetContentJson;
            var base64StrTaskTarget = string.Empty;
            if (_codeComminInfo.IsNewOJJudge)
            {
                base64StrTaskTarget = global::IL2CppUtility.EncodeLongString(_codeComminInfo.selfProblemConfig, 30000);
            }
            else
            {
                base64StrTaskTarget = Base64Decoder.Base64Encode(_codeComminInfo.taskTargetContentJson);
            }
            CallJsCode(missionContentWebBrowser, _codeComminInfo.IsNewOJJudge ? "SetNewOJData" : "SetContentData", base64StrTaskTarget);
            await ShowMissionWeb();
        }

        /// <summary>
        /// OJ overload: the description object is sent through SetOjData, or the stored config
        /// through SetNewOJData under the new judge.
        /// </summary>
        public virtual async FSTask RefreshWebTaskTarget(OjDescriptData ojDescriptData)
        {
            var ojDataStr = ojDescriptData.ToJson();
            var base64StrTaskTarget = string.Empty;
            if (_codeComminInfo.IsNewOJJudge)
            {
                base64StrTaskTarget = global::IL2CppUtility.EncodeLongString(_codeComminInfo.selfProblemConfig, 30000);
            } 
            else
            {
                base64StrTaskTarget = Base64Decoder.Base64Encode(ojDataStr);
            }
            CallJsCode(missionContentWebBrowser, _codeComminInfo.IsNewOJJudge ? "SetNewOJData" : "SetOjData", base64StrTaskTarget);
            await ShowMissionWeb();
        }

        public async FSTask ShowMissionWeb()
        {
            // Does nothing for the old task target, which has no web page.
            if (!isOldTaskTarget)
            {
                missionContentWebBrowser?.SetVisibleAlpha(1);
                missionContentWebBrowser?.SetVisible(true);
            }
        }


        /// <summary>
        /// Hides the browser without destroying it, whatever the task-target type.
        /// </summary>
        public async FSTask HideMissionWeb()
        {
            missionContentWebBrowser?.SetVisibleAlpha(0);
            missionContentWebBrowser?.SetVisible(false);
        }

        public virtual void SetWebContentScale()
        {

            // The standalone formula is used for every platform here, chosen between its OJ and
            // normal variants.
            SetStandloneWebScale(_codeComminInfo.ideType == PythonSoftIdeType.OJ);
        }

        /// <summary>
        /// Scale is the image height divided by 900, plus 0.3 for OJ or 0.2 otherwise. It is sent
        /// with a dot as the decimal separator. Example: height 720 gives 0.8 + 0.2 = 1 for a
        /// normal task and 1.1 for OJ.
        /// </summary>
        protected virtual void SetStandloneWebScale(bool isOj)
        {
            float addScale = 1f;
            addScale = isOj ? 0.3f : 0.2f;
            var funcName = "SetWebContentScale";
            var normalScale = missionContentWebImg.height / 900;
            CallJsCode(missionContentWebBrowser, funcName, (normalScale + addScale).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Steps by screen width: 1024 or more gives 1, 900 to 1023 gives 0.85, and anything
        /// narrower gives 0.68. Example: width 960 sends 0.85.
        /// </summary>
        protected virtual void SetMobileWebScale()
        {
            var funcName = "SetMobileWebContentScale";
            float scale = 1;
            var width = Screen.width;
            if (width >= 1024)
            {
                scale = 1f;
            }
            else if (width >= 900)
            {
                scale = 0.85f;
            }
            else
            {
                scale = 0.68f;
            }
            CallJsCode(missionContentWebBrowser, funcName, scale.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Runs on EVT_WEB_SERVER_CHANGE_PORT. It tells the page the new port, and if the mission
        /// browser is still being created it reloads MissionWebUrl so loading continues on the new
        /// address.
        /// </summary>
        protected virtual void NotifyJsWebPort()
        {
            PythonWebServer portInstance = PythonWebServer.Instance;
            if (portInstance != null)
            {
                CallJsCode(missionContentWebBrowser, "SetWebPort", portInstance.Port.ToString());
                if (createWebBroswrState != CreateWebBroswrState.None)
                {
                    if (missionContentWebBrowser != null)
                    {
                        if (createWebBroswrState == CreateWebBroswrState.Mission)
                        {
                            missionContentWebBrowser.LoadURL(MissionWebUrl);
                        }
                    }
                }
            }
            else
            {
                Debug.LogError("NotifyJsWebPort PythonWebServer.Instance is null");
            }
        }

        public virtual void SwitchTargetWebTheme(string theme)
        {
            // Sends only the theme name, leaving the background reference and the music button as
            // they are.
            CallJsCode(missionContentWebBrowser, "SetTheme", theme);
        }
        public virtual void SwitchWebTheme(bool isDark)
        {
            // Repeats the theme steps of U3DToWeb without sending the content again.
            CallJsCode(missionContentWebBrowser, "SetTheme", isDark ? "dark" : "light");
            var _bodyBg = isDark ? _missionView.GetChild("body_bg_dark") : _missionView.GetChild("body_bg");
            missionContentWebBrowser?.InitGUIPointObject(_bodyBg);
            missionContentWebBrowser?.SwitchLocalInput(true, isDark ? "body_bg_dark" : "body_bg");
            if (_btnMusic != null)
                if (_btnMusic.visible)
                {
                    (_btnMusic as GComponent).GetController("theme").SetSelectedPage(isDark ? "dark" : "light");
                }
        }
        #endregion
        #region webview Part
        public void StopWebPlayAudio()
        {
            // Clearing the loading flag also cancels a clip download still in progress. If a web
            // track exists, it is stopped and the page is told its state is 0 for that URL.
            _webPlayAudioLoading = false;
            if (_webPlayAudioUrl != null)
            {
                var url = _webPlayAudioUrl;
                _audioPlayer?.StopSound(url);
                _webPlayAudioUrl = null;
                missionContentWebBrowser?.EvaluateJavaScript($"window.SetAudioPlayingState(\"{url}\", \"0\")", null, true);
            }
        }

        /// <summary>
        /// URL of the audio the page asked to play, or null; only one web track exists at a time.
        /// </summary>
        private string _webPlayAudioUrl;
        /// <summary>
        /// True while PlayWebAudioFromUrl awaits its clip; a stop clears it so the late clip is
        /// discarded.
        /// </summary>
        private bool _webPlayAudioLoading;


        /// <summary>
        /// async void, so callers do not wait for it. Example: play A, then B before A has loaded;
        /// when A's await returns, _webPlayAudioUrl already equals B, so A is dropped.
        /// </summary>
        private async void PlayWebAudioFromUrl(string url)
        {
            StopWebPlayAudio();
            _webPlayAudioUrl = url;
            _webPlayAudioLoading = true;
            var clip = await WebRequestUtil.GetAudioClip(url, AudioType.MPEG);
            if (!_webPlayAudioLoading || _webPlayAudioUrl != url)
                return;
            if (clip != null)
            {
                if (_audioPlayer == null)
                    _audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;
                _audioPlayer.Play(url, clip);
            }
        }

        protected virtual void InitBrowserEx(EmbeddedBrowser browser)
        {
            // Each function registered here receives its arguments from the page as a JSON array.
            browser.RegisterFunction("window.PreviewImage", img =>
            {
                var _proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                // Image preview is blocked while any guide is running.
                if (_proxy.curGuideType != GeneGuideType.None)
                {
                    return;
                }


                string str = img.AsJSON;
                JsonData jArray = JsonMapper.ToObject(str);

                // Index clamp: values below 1 become 0, values at or above the count become count
                // - 1, and others pass unchanged. Example: with three URLs, 0 gives 0, 5 gives 2
                // and 2 gives 2. With no URLs the index becomes -1, and the check below returns
                // before it is used.
                int imgIndex;
                int.TryParse(jArray[0].ToString(), out imgIndex);
                imgIndex = imgIndex - 1 < 0 ? 0 : imgIndex;
                imgIndex = imgIndex >= imgElementUrls.Count ? imgElementUrls.Count - 1 : imgIndex;
                if (imgElementUrls.Count == 0)
                {
                    IL2Log.LogError("预览图片数量为null");
                    return;
                }
                var imgUrl = imgElementUrls[imgIndex];
                ImgTxtMixViewControl.CommonTrackData("learning_class_picture_click", imgUrl);
                VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[2]{
                    imgElementUrls.ToArray(), imgUrl
                });
            });

            browser.RegisterFunction("window.PlayVideo", video =>
            {
                var str = video.AsJSON;
                JsonData jArray = JsonMapper.ToObject(str);
                if (jArray.Count == 0)
                    return;

                string videoUrl = jArray[0].ToString();
                if (string.IsNullOrEmpty(videoUrl)) return;
                // Clicks before CMD_IDE_READY or during the tutorial only store the URL;
                // EVT_PYTHON_SOFT_TUTORIAL_END plays it later.
                if (!isIdeReady || _codeCommonViewController.tutorialIndex != 0)//题目界面第一页手指新手教程播放
                {
                    autoPlayVideoUrl = videoUrl;
                    return;
                }

                ImgTxtMixViewControl.OnTaskVedioClick(videoUrl, true);
            });

            browser.RegisterFunction("window.ExpandClick", video =>
            {
                VeryFacade.Instance.SendNotification("EVT_MISSION_WEB_EXPAND_CLICK");
            });

            //点击了播放音频相关
            browser.RegisterFunction("window.PlayAudio", args =>
            {
                // Arguments are [url, state]. State 1 starts the web track; any other value stops
                // it.
                var str = args.AsJSON;
                JsonData jArray = JsonMapper.ToObject(str);
                string audioUrl = jArray[0].ToString();
                int state = (int)jArray[1];
                if (state == 1)
                    PlayWebAudioFromUrl(audioUrl);
                else
                    StopWebPlayAudio();
            });
        }

        /// <summary>
        /// 任务目标web js--》Native
        /// </summary>
        /// <param name="path"></param>
        /// <param name="args"></param>
        protected virtual void WebMissionReceived(string path, Dictionary<string, string> args)
        {
            //点击图片预览图   
            if (path == "window.PreviewImage")
            {
                // Same dispatch as the registered functions, for messages that arrive as a
                // dictionary with param1 and param2. Here the preview and the video also share the
                // 1.5 s click gap.
                if (args.TryGetValue("param1", out var param1))
                {
                    if (Time.time - lastClickPreviewImgTime >= CLICK_PREVIEW_TIME_INTERNAL)
                    {
                        lastClickPreviewImgTime = Time.time;
                        int imgIndex;
                        int.TryParse(param1, out imgIndex);
                        imgIndex = imgIndex - 1 < 0 ? 0 : imgIndex;
                        imgIndex = imgIndex >= imgElementUrls.Count ? imgElementUrls.Count - 1 : imgIndex;
                        if (imgElementUrls.Count == 0)
                            return;
                        var imgUrl = imgElementUrls[imgIndex];
                        // A set capture flag blocks the preview. Opening a preview sets the flag,
                        // and only EVT_WEB_CAPTURE_FINISH or OnRemove clear it.
                        if (isWebCaptureIng)
                            return;
                        ImgTxtMixViewControl.CommonTrackData("learning_class_picture_click", imgUrl);
                        VeryFacade.Instance.ShowWindowAsync("PopupViewImageView.Common", new object[2]{
                    imgElementUrls.ToArray(), imgUrl
                });
                        isWebCaptureIng = true;

                    }
                }
            }
            //点击task中的视频预览图，播放视频
            else if (path == "window.PlayVideo")
            {
                if (args.TryGetValue("param1", out var param1))
                {
                    if (Time.time - lastClickPreviewImgTime >= CLICK_PREVIEW_TIME_INTERNAL)
                    {
                        lastClickPreviewImgTime = Time.time;
                        var videoUrl = param1;
                        if (string.IsNullOrEmpty(videoUrl)) return;
                        if (!isIdeReady || _codeCommonViewController.tutorialIndex != 0)//题目界面第一页手指新手教程播放
                        {
                            autoPlayVideoUrl = videoUrl;
                            return;
                        }

                        ImgTxtMixViewControl.OnTaskVedioClick(videoUrl, true);
                        return;
                    }
                }
                return;
            }

            //点击物体识别框右侧的 ^图标 弹出界面
            else if (path == "window.ExpandClick")
            {
                VeryFacade.Instance.SendNotification("EVT_MISSION_WEB_EXPAND_CLICK");
            }         
         
            else if (path == "window.PlayAudio")
            {
                //点击了播放音频相关
                var audioUrl = ((object)args["param1"]).ToString();
                // state stays -1 when param2 is not a number, and then nothing happens. 1 plays,
                // and any other number stops.
                var state = -1;
                if (int.TryParse(args["param2"], out var t))
                {
                    state = t;
                }
                if (state == 1)//开始播放
                {
                    PlayWebAudioFromUrl(audioUrl);
                }
                else if (state != -1)//stop
                {
                    StopWebPlayAudio();
                }
            }

        }

        /// <summary>
        /// js调用u3d的回调通知
        /// </summary>
        /// <param name="postParms"></param>
        private void HandleJsPostUnityFunc(string postParms)
        {
            if (string.IsNullOrEmpty(postParms)) return;
            // Parses a query-like string into a dictionary. Pairs are split on &, the key ends at
            // the first =, and any further = stays in the value. Example:
            // func=window.PlayAudio&param1=a=b gives func and param1 with value a=b. Pieces
            // without = are skipped.
            var postArgs = new Dictionary<string, string>();
            var lists = postParms.Split('&');
            foreach (var str in lists)
            {
                var arr = str.Split('=');
                if (arr.Length < 2) continue;
                var msg = string.Empty;
                if (arr.Length > 2)
                {
                    for (var i = 1; i < arr.Length; i++)
                    {
                        msg += (i > 1 ? "=" : "") + arr[i];
                    }
                    postArgs[arr[0]] = msg;
                }
                else
                    postArgs[arr[0]] = arr[1];
            }

            // Only messages with a func key are forwarded to the browser's OnMessageReceived.
            // Exceptions from the handler are logged, so one bad message does not break
            // notification handling.
            if (!string.IsNullOrEmpty(postParms) && postArgs.ContainsKey("func"))
            {
                var path = (object)postArgs["func"];
                if (missionContentWebBrowser != null)
                {
                    if (missionContentWebBrowser.OnMessageReceived != null)
                        try
                        {
                            missionContentWebBrowser.OnMessageReceived((string)path, postArgs);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e);
                        }
                }
            }
        }

        /// <summary>
        /// Calls funcName with value as one double-quoted string argument, inserted as is. Example:
        /// CallJsCode(b, "SetTheme", "dark") evaluates SetTheme("dark"). The call is logged only
        /// when the browser and its image exist. The callback gets the page's result, which is also
        /// logged unless ignoreLog is set.
        /// </summary>
        public void CallJsCode(EmbeddedBrowser browser, string funcName, string value = "", Action<string> callback = null, bool ignoreLog = false)
        {
            if (browser == null || browser.Img == null)
            {
            }
            else
            {
                global::IL2Log.LogOnline(string.Format("CallJsCode--{0}--{1}-{2}--{3}", funcName, value, (browser != null ? browser.Img : null) == null, browser?.Img?.visible), TAG);
            }
            if (browser == null)
            {
                return;
            }
            browser.EvaluateJavaScript(funcName + "(\"" + value + "\")", (data =>
            {
                callback?.Invoke(data);
                if (!ignoreLog)
                    global::IL2Log.LogOnline(funcName + "---" + data);
            }), ignoreLog);
        }
        #endregion

        #region TestCode
        public virtual void ResizeWebSize(float height)
        {
            // Keeps the default width and changes only the height.
            missionContentWebBrowser?.ReSize((int)missionContentWebDefaultWidth, (int)height);
        }

        public virtual void OnCreate()
        {
            // Must run before OnRegister, which reads _missionView, _btnMusic and the browser
            // image bound here.
            _missionView = _rootView.GetChild("mission").asCom;
            _missionView.GetChild("content_cpp").asCom.clipSoftness = Vector2.zero;
            _btnMusic = _missionView.GetChild("btnMusic").asButton;
            audioLoader = (_btnMusic as GComponent).GetChild("eff_audio").asLoader3D;
            _btnMusic.onClick.Add(this.OnClickPlayMusic);
            _audioStateCtl = _btnMusic.GetController("state");
            _btnMusic.visible = false;
            OnCreate_Web();
        }
        private void LoadAudioEffect()
        {

            // The spine effect is created once; later calls return early.
            if (audioSpine != null)
                return;
            audioSpine = UISpineLoader.LoadSpine(audioLoader, "prefab/eff_task_audio.prefab",
                1, null);
        }
        private void SafeDestroySpine()
        {
            // Disposal errors are only logged, so OnRemove can finish its cleanup.
            try
            {
                if (audioSpine != null)
                {
                    audioSpine.Dispose();
                    audioSpine = null;
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("SafeDestroySpine {0}", ex.Message);
            }
        }
        private void OnClickPlayMusic()
        {
            // Page 0 plays and records an audio click event, page 1 (still loading) ignores the
            // click, and page 2 stops.
            if (_audioStateCtl.selectedIndex == 0)
            {
                AddPythonTaskSensor("learning_class_audio_click", _audioUrl);
                PlayAudio();
            }
            else if (_audioStateCtl.selectedIndex == 1)
            {
                return;
            }
            else if (_audioStateCtl.selectedIndex == 2)
            {
                StopAudio();
            }
        }
        public virtual void OnRegister(object[] args)
        {
            // Teacher mode skips all setup. Otherwise this sets the hardware page, hides the audio
            // button until audio is found, records the default height and builds the content. Old
            // targets render natively through SwitchTheme. New ones get an empty hidden list, and
            // the JSON is parsed only for images, audio and video.
            _codeComminInfo = (CodeCommonInfo)args[0];
            createWebBroswrState = CreateWebBroswrState.None;
            if (_codeComminInfo.isTeacherMode)
            {

            }
            else
            {
                _missionView.GetController("hardware").SetSelectedIndex(_codeComminInfo.hardwareMode > 0 ? 1 : 0);
                _btnMusic.visible = false;
                var dark = PlayerPrefs.GetInt("PythonTheme") == 1;
                missionContentWebDefaultHeight = missionContentWebImg.height;
                hasInputView = false;
                if (isOldTaskTarget)
                {
                    SwitchTheme(dark);
                }
                else
                {
                    InitImgTxt();
                    GetMissionData(dark);
                }

                _audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;
                if (_codeComminInfo.isFreeCreation)
                {
                    // Free creation starts with the panel slid fully off to the left;
                    // EVT_PYTHON_FOLDER_STATE_CHANGE moves it back.
                    _missionView.x = -_missionView.width;
                }
            }
        }


        /// <summary>
        /// 获取新的第一次小测验音频的配置数据 
        /// </summary>
        protected void GetNewOjAudioData()
        {
            // Looks up problemConfigAudio.url in the config JSON and loads that audio without
            // autoplay. If any key is missing, the audio is left untouched.
            if (!string.IsNullOrEmpty(_codeComminInfo.selfProblemConfig))
            {
                var root = JsonMapper.ToObject(_codeComminInfo.selfProblemConfig);
                if (root.ContainsKey("problemConfigAudio"))
                {
                    var audioJd = root["problemConfigAudio"];
                    if (audioJd.ContainsKey("url"))
                    {
                        var audioUrl = audioJd.ReadString("url");
                        initAudio(audioUrl, false);
                    }

                }
            }

        }
        /// <summary>
        /// Walks the content JSON array by key and returns null on empty content. Picture URLs
        /// starting with //cdn get https: in front and are always collected. Picture, text and
        /// video elements are built only for the old target, while the audio and video autoplay
        /// settings apply to both.
        /// </summary>
        protected virtual List<MixElement> GetMissionData(bool dark = false)
        {
            if (string.IsNullOrEmpty(_codeComminInfo.taskTargetContentJson))
            {
                Debug.Log(TAG + "GetMissionData()-taskTargetContentJson IsNullOrEmpty");
                return null;
            }

            var jd = JsonMapper.ToObject(_codeComminInfo.taskTargetContentJson);


            var elements = new List<MixElement>();
            // Numbers the built elements in order; video elements are all given 0.
            int index = 0;


            for (int i = 0; i < jd.Count; i++)
            {
                var key = jd[i].ReadString("key");
                var name = jd[i].ReadString("name");
                var val = jd[i].ReadString("value");
                var autoPlay = false;
                if (jd[i].ContainsKey("autoPlay"))
                {
                    autoPlay = jd[i].ReadBool("autoPlay");
                }
                if (key == "picture")
                {
                    if (val.StartsWith("//cdn"))
                    {
                        val = "https:" + val;
                    }
                    imgElementUrls.Add(val);
                    if (!isOldTaskTarget)
                        continue;

                    MixElement elementData = new MixElement(EImgTxtElementType.Img, index++, val, false);
                    elements.Add(elementData);
                }
                else if (key == "pictureWithAudio")
                {
                    var imageUrl = jd[i].ReadString("imageUrl");
                    if (imageUrl.StartsWith("//cdn"))
                    {
                        imageUrl = "https:" + imageUrl;
                    }
                    imgElementUrls.Add(imageUrl);
                    if (!isOldTaskTarget)
                        continue;
                    MixElement elementData = new MixElement(EImgTxtElementType.Img, index++, imageUrl, false);
                    elements.Add(elementData);
                }
                else if (key == "text")
                {
                    if (!isOldTaskTarget)
                        continue;
                    // Rich html text yields its own elements and advances index by their count.
                    // Plain text falls back to a single element themed by CheckThemeColor, built
                    // with the values 26 and 5.
                    List<MixElement> txttypeElements = CheckTextType(jd[i], index, dark);
                    if (txttypeElements.Count != 0)
                    {
                        index += txttypeElements.Count;
                        elements.AddRange(txttypeElements);
                        continue;
                    }
                    var elementData = new MixElementTxt(EImgTxtElementType.Txt, index++, CheckThemeColor(val, dark), 26, 5);
                    elements.Add(elementData);
                }
                else if (key == "audio")
                {
                    // Only the first audio entry takes effect, because initAudio returns early
                    // while _audioUrl is set.
                    initAudio(val, autoPlay);
                }
                else if (key == "video")
                {
                    isVideoAutoPlay = autoPlay;
                    if (isVideoAutoPlay)
                    {
                        if (!string.IsNullOrEmpty(val))
                        {
                            autoPlayVideoUrl = val;
                        }

                    }
                    if (!isOldTaskTarget)
                        continue;
                    elements.Add(new MixElement(EImgTxtElementType.Video, 0, val, false));
                }
            }
            return elements;

        }


        /// <summary>
        /// Shows the button in its loading state, hooks Update into the app loop and downloads the
        /// clip. If PlayAudio was requested during the download and autoplay is on, playback starts
        /// as soon as the clip arrives. A failed download leaves the button on the loading page.
        /// </summary>
        protected virtual async void initAudio(string audioUrl, bool isAutoPlay)
        {
            if (!string.IsNullOrEmpty(_audioUrl))
                return;
            isAudioAutoPlay = isAutoPlay;
            _btnMusic.visible = true;
            _audioUrl = audioUrl;
            _audioReady = false;
            _isAudioPlaying = false;
            // Unhooked in OnRemove; the hook stays in place even if the clip fails to load.
            VeryFS.Framework.App.AppModule.onUpdate += this.Update;
            _audioStateCtl.SetSelectedIndex(1);
            needLoadOverPlay = false;
            _audioClip = await WebRequestUtil.GetAudioClip(_audioUrl, AudioType.MPEG);
            if (_audioClip != null)
            {
                _audioReady = true;
                _audioStateCtl.SetSelectedIndex(0);
                if (isAudioAutoPlay && needLoadOverPlay)
                {
                    needLoadOverPlay = false;
                    PlayAudio();
                }
            }
        }

        /// <summary>
        /// Polls each frame while playing. When the player's current voice no longer has the same
        /// file name as _audioUrl, the track counts as finished. Example: the player now on b.mp3
        /// while _audioUrl ends in a.mp3 stops the task audio.
        /// </summary>
        protected virtual void Update()
        {
            if (!_isAudioPlaying || _audioClip == null) return;
            if (_audioPlayer == null) return;
            var isPlaying = !string.IsNullOrEmpty(_audioPlayer.PlayingVoiceName) && !string.IsNullOrEmpty(_audioUrl) && Path.GetFileName(_audioPlayer.PlayingVoiceName) == Path.GetFileName(_audioUrl);
            if (!isPlaying)
            {
                StopAudio();
                StopAudioState();
            }
        }

        /// <summary>
        /// Subclass hook called after the task audio stops.
        /// </summary>
        public virtual void StopAudioState()
        {

        }

        protected virtual void StopAudio(bool dispose = false)
        {
            // Resets the playing state and returns the button to page 0; the player is stopped by
            // the _audioUrl key.
            _isAudioPlaying = false;
            _timePlaying = 0;
            _audioPlayer?.StopSound(_audioUrl);
            _audioStateCtl?.SetSelectedIndex(0);
        }

        /// <summary>
        /// Set when play is requested before the clip is ready; initAudio reads it after the
        /// download.
        /// </summary>
        private bool needLoadOverPlay = false;
        protected virtual void PlayAudio()
        {
            // Ignored while already playing. Otherwise it starts the spine effect and the sound,
            // then moves the button to page 2.
            if (_isAudioPlaying) return;

            if (!_audioReady)
            {
                needLoadOverPlay = true;
                return;
            }
            _isAudioPlaying = true;
            LoadAudioEffect();

            if (_audioPlayer == null)
                _audioPlayer = IMHelper.Instance.OnlineClassInstance.AudioPlayer;
            _audioPlayer?.Play(_audioUrl, _audioClip);

            _audioStateCtl.SetSelectedIndex(2);
        }

        protected virtual List<MixElement> CheckTextType(JsonData jd, int index, bool isDark = false)
        {
            // Builds one element per line in data.html, or one per highlight part when a line has
            // marks. Each line loses </p> and goes through the title, rgb, bold,
            // background-highlight and font-colour conversions. A style is then chosen from
            // whatever class text is left. Numbering starts at index and continues through
            // tempIndex.
            int tempIndex = index;
            var elements = new List<MixElement>();
            if (jd.ContainsKey("data"))
            {
                if (jd["data"].ContainsKey("html"))
                {
                    JsonData __jd = jd["data"]["html"];
                    if (__jd != null)
                    {

                        for (int i = 0; i < __jd.Count; i++)
                        {
                            string typeStr = __jd[i].ToString().Replace("</p>", "");

                            // This local function reads and rewrites typeStr and i from the loop,
                            // so the caller sets typeStr before each call.
                            void AddElement()
                            {
                                typeStr = ReplaceTaskTargetTitle(typeStr);
                                typeStr = RGBConvert(typeStr);
                                typeStr = TextBoldConvert(typeStr);
                                typeStr = ReplaceBackGroundColorToHightLight(typeStr);
                                typeStr = ReplaceTaskTarget_FrontColor(typeStr);
                                // Line breaks are removed from every line except the last.
                                if (i != __jd.Count - 1)
                                    typeStr = typeStr.Replace("\n", "");
                                // Stays null, so the font-colour branch leaves the element's
                                // colour unset and keeps the tags inserted by ReplaceHtmlToUbb.
                                string frontColor = null;
                                // Branches are checked in order and the first class found wins.
                                // Titles are bold at 28, bold text at 24, highlights at 28, and
                                // everything else at 24.
                                if (typeStr.Contains(textTitleType))
                                {
                                    //    带标题的正文
                                    var elementData = new MixElementMultiTypeText(EImgTxtElementType.Txt, tempIndex++, "[b]" + CheckThemeColor(typeStr.Replace(textTitleType, ""), isDark) + "[/b]", EMultiTxtElementType.ColorText);
                                    elementData.fontSize = 28;
                                    elements.Add(elementData);
                                }
                                else if (typeStr.Contains(textBoldType))
                                {
                                    //    正文(加粗)  
                                    var elementData = new MixElementMultiTypeText(EImgTxtElementType.Txt, tempIndex++, "[b]" + CheckThemeColor(typeStr.Replace(textBoldType, ""), isDark) + "[/b]", EMultiTxtElementType.ColorText);
                                    elementData.fontSize = 24;
                                    elements.Add(elementData);
                                }
                                //标记为正文（含有这个标记则认为是文字高亮）
                                else if (typeStr.Contains(textHighLightType))
                                {
                                    // Highlight lines take their background from
                                    // ReplaceTaskTarget_FrontBackgroundColor, and showBg follows
                                    // its isExist flag.
                                    typeStr = ReplaceTaskTarget_FrontBackgroundColor(typeStr, out FrontBGConfig frontBGConfig);
                                    var elementData = new MixElementMultiTypeText(EImgTxtElementType.Txt, tempIndex++, typeStr.Replace(textHighLightType, "").Replace("</p>", ""), EMultiTxtElementType.HightLight);
                                    elementData.fontSize = 28;

                                    elementData.showBg = frontBGConfig.isExist;
                                    ColorUtility.TryParseHtmlString(frontBGConfig.colorStr, out elementData.txtBgColor);
                                    elements.Add(elementData);
                                }
                                else if (typeStr.Contains(@"taskTarget_fontColor"))
                                {
                                    typeStr = ReplaceHtmlToUbb(typeStr);
                                    var elementData = new MixElementMultiTypeText(EImgTxtElementType.Txt, tempIndex++, typeStr, EMultiTxtElementType.ColorText);
                                    elementData.fontColor = frontColor;
                                    elementData.fontSize = 24;
                                    elements.Add(elementData);
                                }

                                //<span class="taskTarget_fontBackgroundColorRed">带背景的正文</span>
                                else if (typeStr.Contains("taskTarget_fontBackgroundColor"))
                                {

                                    string colorValue = null;
                                    string fColor = null;
                                    string colorStr = string.Empty;
                                    // Preset classes pick the first dictionary key whose full
                                    // class text appears. The _Custom class instead takes the
                                    // first two [#RRGGBB] codes as background and text colour.
                                    // With fewer than two codes, both stay null.
                                    if (!typeStr.Contains("taskTarget_fontBackgroundColor_Custom"))
                                    {
                                        foreach (var kvp in strBgToColorStr)
                                        {
                                            var _colorStr = textFontBgColorType.Replace("Color", "Color" + kvp.Key);
                                            if (typeStr.Contains(_colorStr))
                                            {
                                                colorStr = kvp.Key;
                                                colorValue = kvp.Value;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var _colorValues = GetCustomRGBValue(typeStr);
                                        if (_colorValues.Count >= 2)
                                        {
                                            colorValue = _colorValues[0];
                                            fColor = _colorValues[1];
                                        }
                                    }

                                    // <br> and &nbsp; become a newline and a space before all tags
                                    // are stripped. Each resulting line then becomes its own
                                    // element with the same colours. Example: a<br>b gives two
                                    // elements, a and b.
                                    typeStr = typeStr.Replace("<br>", "\n");
                                    typeStr = typeStr.Replace("&nbsp;", " ");
                                    typeStr = Regex.Replace(typeStr, @"<.*?>", string.Empty);
                                    string[] contantStrs = typeStr.Split("\n");
                                    for (int k = 0; k < contantStrs.Length; k++)
                                    {
                                        var elementData = new MixElementMultiTypeText(EImgTxtElementType.Txt, tempIndex++, contantStrs[k], EMultiTxtElementType.BackgroundColorText);
                                        ColorUtility.TryParseHtmlString(colorValue ?? colorStr, out elementData.txtBgColor);
                                        elementData.fontSize = 24;
                                        // A custom text colour wins. Otherwise the preset key
                                        // picks the matching strToColorStr text colour, so Red
                                        // gives #FA5000 text on #FFE4D7.
                                        elementData.fontColor = fColor ?? (strToColorStr.TryGetValue(colorStr, out var presetFColor) ? presetFColor : null);
                                        elements.Add(elementData);
                                    }
                                }
                                else
                                {
                                    var elementData = new MixElementMultiTypeText(EImgTxtElementType.Txt, tempIndex++, CheckThemeColor(typeStr, isDark), EMultiTxtElementType.ColorText);
                                    elementData.fontSize = 24;
                                    elements.Add(elementData);
                                }
                            }

                            // Parts whose UBB-parsed text is empty are skipped, such as the blank
                            // strings Regex.Split leaves when a mark sits at the start or end.
                            string[] hightLightParts = HightLightMarkConvert(typeStr);
                            if (hightLightParts.Length > 1)
                            {
                                foreach (var part in hightLightParts)
                                {
                                    typeStr = part;
                                    if (string.IsNullOrEmpty(FairyGUI.Utils.UBBParser.inst.Parse(typeStr)))
                                        continue;
                                    AddElement();
                                }
                            }
                            else
                            {
                                AddElement();
                            }
                        }
                    }
                }
            }
            return elements;
        }

        /// <summary>
        /// 主题切换
        /// </summary>
        /// <param name="isDark"></param>
        protected void SwitchTheme(bool isDark)
        {

            // Rebuilds the native content for the old target: OJ questions use the description
            // layout, and other types use the content JSON when it is present.
            if (_codeComminInfo.ideType == PythonSoftIdeType.OJ)
            {
                InitOJDescription(isDark);
            }
            else
            {
                if (!string.IsNullOrEmpty(_codeComminInfo.taskTargetContentJson))
                {
                    InitMissionView(isDark);
                }
            }

            if (_btnMusic.visible)
            {
                (_btnMusic as GComponent).GetController("theme").SetSelectedPage(isDark ? "dark" : "light");
            }
        }
        /// <summary>
        /// 初始化图文列表
        /// </summary>
        protected void InitImgTxt()
        {
            // Disposes any earlier list and creates an empty hidden one in its place.
            _missionContentCtl?.Dispose();
            GComponent contentCom = null;
            contentCom = _missionView.GetChild("content_cpp").asCom;

            contentCom.visible = false;

            _missionContentCtl = new ImgTxtMixViewControl(contentCom, (int)contentCom.height / 2, (int)contentCom.height, new List<MixElement>(), _audioPlayer, true, false);
        }
        private void InitMissionView(bool isDark = false)
        {
            // Null content leaves the current list untouched.
            List<MixElement> elements = GetMissionData(isDark);
            if (elements == null)
                return;
            _missionContentCtl?.Dispose();
            GComponent contentCom = null;
            contentCom = _missionView.GetChild("content_cpp").asCom;
            contentCom.visible = true;
            _missionContentCtl = new ImgTxtMixViewControl(contentCom, (int)contentCom.height / 2, (int)contentCom.height, elements, _audioPlayer, true, false);
            _missionContentCtl.IsImgShowMax = () => { return true; };
            _missionContentCtl?.Init();
            updateImgTxtScrollBarColor(contentCom, isDark);
            _missionView.GetController("theme").SetSelectedPage(isDark ? "dark" : "light");
            // Every element with both an icon and a viewBig child records a picture event with the
            // icon URL when clicked. Every element with a theme controller follows isDark.
            var imgCompList = _missionContentCtl?.Elements;
            foreach (var go in imgCompList)
            {
                var imgIcon = go.GetChild("icon");
                if (imgIcon != null)
                {
                    var viewBig = go.GetChild("viewBig");
                    if (viewBig != null)
                    {
                        go.onClick.Add(() =>
                        {
                            AddPythonTaskSensor("learning_class_picture_click", imgIcon.asLoader.url);
                        });
                    }
                }
                var theCtl = go.GetController("theme");
                if (theCtl != null)
                {
                    theCtl.SetSelectedPage(isDark ? "dark" : "light");
                }
            }
        }

        private void AddPythonTaskSensor(string eventName, string url = "")
        {
            // Adds the url to AppProxy's common tracking properties and sends the event.
            var _proxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            var dataDict = _proxy.BuildCommonTrackProperties();
            dataDict["url"] = url;
            SensorsAnalytics.SensorsDataAPI.Track(eventName, dataDict);
        }

        private string SetTextTheme(string text, bool isDark)
        {
            // Same wrapping as CheckThemeColor, but always applied.
            var resultText = text;
            if (isDark)
            {
                resultText = "[color=#FFFFFF]" + resultText + "[/color]";
            }
            else
            {
                resultText = "[color=#000000]" + resultText + "[/color]";
            }
            return resultText;
        }


        private void InitOJDescription(bool isDark)
        {
            // Builds the OJ layout: an optional description, the input and output text, one
            // input/output pair per sample, then the limits text. Samples are read by the same
            // index from inputSampleText and outputSampleText, so the two lists must have equal
            // length.
            List<MixElement> elements = new List<MixElement>();
            var index = 0;
            MixElementMultiTypeText elementData1;
            if (!string.IsNullOrEmpty(_codeComminInfo.description))
            {
                elementData1 = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++, SetTextTheme(_codeComminInfo.description, isDark), EMultiTxtElementType.ColorText);
                elementData1.fontSize = 24;
                elements.Add(elementData1);
            }
            elementData1 = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++, SetTextTheme(_codeComminInfo.inputText, isDark), EMultiTxtElementType.ColorText);
            elementData1.fontSize = 0;
            elements.Add(elementData1);
            elementData1 = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++, SetTextTheme(_codeComminInfo.outputText, isDark), EMultiTxtElementType.ColorText);
            elementData1.fontSize = 0;
            elements.Add(elementData1);

            for (int i = 0; i < _codeComminInfo.inputSampleText.Count; i++)
            {
                elementData1 = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++, SetTextTheme(_codeComminInfo.inputSampleText[i], isDark), EMultiTxtElementType.ColorText);
                elementData1.fontSize = 0;
                elements.Add(elementData1);
                elementData1 = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++, SetTextTheme(_codeComminInfo.outputSampleText[i], isDark), EMultiTxtElementType.ColorText);
                elementData1.fontSize = 0;
                elements.Add(elementData1);
            }
            elementData1 = new MixElementMultiTypeText(EImgTxtElementType.PythonMultiText, index++,SetTextTheme(_codeComminInfo.userTmeAndMemory,isDark), EMultiTxtElementType.ColorText);
            elementData1.fontSize = 0;
            elements.Add(elementData1);
            _missionContentCtl?.Dispose();
            GComponent contentCom = null;
            contentCom = _missionView.GetChild("content_cpp").asCom;
            contentCom.visible = true;
            // This list gets no audio player, unlike the one InitMissionView builds.
            _missionContentCtl = new ImgTxtMixViewControl(contentCom, (int)contentCom.height / 2, (int)contentCom.height, elements, null, true, false);
            _missionContentCtl.IsImgShowMax = () => { return true; };
            _missionContentCtl?.Init();
            var imgCompList = _missionContentCtl?.Elements;
            updateImgTxtScrollBarColor(contentCom, isDark);
        }

        //修改任务目标暗黑主题下面，不可达区域会出现浅色滚动条 
        void updateImgTxtScrollBarColor(GComponent View, bool isDark = false, bool isVt = true)
        {
            // Grip colour for the dark or light theme, applied to the vertical bar by default.
            string colorBg = isDark ? "#3C4254" : "#C4D3FF";
            Color _scrollColor;

            if (ColorUtility.TryParseHtmlString(colorBg, out _scrollColor))
            {
                if (isVt)
                {
                    View.scrollPane.vtScrollBar.GetChild("grip").asGraph.color = _scrollColor;
                }
                else
                {
                    View.scrollPane.hzScrollBar.GetChild("grip").asGraph.color = _scrollColor;
                }
            }
        }

        public virtual void OnRemove()
        {
            // Resets the panel position and the web audio in every mode. Outside teacher mode it
            // also hides the content, unhooks Update, destroys the clip, releases or hides the
            // browser and clears all per-question state, so the next OnRegister starts fresh.
            _missionView.x = 0;
            isWebCaptureIng = false;
            StopWebPlayAudio();
            if (_codeComminInfo.isTeacherMode)
            {

            }
            else
            {
                createWebBroswrState = CreateWebBroswrState.None;
                var content = _missionView.GetChild("content_cpp");
                if (content != null)
                {
                    content.visible = false;
                }
                _missionContentCtl?.Dispose();
                #region 音频播放
                VeryFS.Framework.App.AppModule.onUpdate -= this.Update;
                _audioPlayer?.StopSound(_audioUrl);

                // Destroy runs after the player has stopped the sound and before the field is
                // cleared below.
                if (_audioClip != null) Object.Destroy(_audioClip);
                #endregion
                isIdeReady = false;
                autoPlayVideoUrl = string.Empty;
                DestroyBroswer();
                imgElementUrls?.Clear();
                #region 音频播放
                _audioClip = null;
                _timePlaying = 0;
                _audioUrl = null;
                isAudioAutoPlay = false;
                isVideoAutoPlay = false;
                _audioReady = false;
                _isAudioPlaying = false;
                hasAutoPlayed = false;
                #endregion
                SafeDestroySpine();
            }
        }

        protected virtual void DestroyBroswer()
        {

            // Clears the page's data by calling its setters with an empty value, then makes the
            // browser transparent. The browser is released only on low-memory devices and kept for
            // reuse elsewhere. Any error drops the reference, so a new browser is created next
            // time.
            try
            {
                if (missionContentWebBrowser != null)
                {
                    CallJsCode(missionContentWebBrowser, _codeComminInfo.IsNewOJJudge ? "SetNewOJData" : "SetOjData");
                    CallJsCode(missionContentWebBrowser, _codeComminInfo.IsNewOJJudge ? "SetNewOJData" : "SetContentData");
                    missionContentWebBrowser?.SetVisibleAlpha(0);
                }
                if (DeviceInfo.LowMemoryDevice)
                {
                    ReallyDestroyBroswer(missionContentWebBrowser);
                    missionContentWebBrowser = null;
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                missionContentWebBrowser = null;
            }
        }

        /// <summary>
        /// 释放webView
        /// </summary>
        /// <param name="browser"></param>
        public virtual void ReallyDestroyBroswer(EmbeddedBrowser browser)
        {
            try
            {
            }
            catch (Exception e)
            {
                Debug.LogError("CodeMission-1" + e);
            }
            finally
            {
                // Hides the browser held in missionContentWebBrowser and clears that field, even
                // when hiding throws.
                try
                {
                    if (missionContentWebBrowser != null)
                    {

                        missionContentWebBrowser?.SetVisible(false);
                        missionContentWebBrowser?.Hide();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("CodeMission-2" + e);
                    missionContentWebBrowser = null;
                }
                missionContentWebBrowser = null;

            }
        }

        public virtual void HandleNotification(INotification notification)
        {
            string name = notification.Name;
            switch (name)
            {
                case "EVT_UPDATE_SOFT_THEME":
                    // A theme change disposes the native list and restyles the web page.
                    _missionContentCtl?.Dispose();
                    SwitchWebTheme((bool)notification.Body);
                    break;
                case "EVT_HIDE_POPUP_LOADING":
                case "EVT_PYTHON_SOFT_CLOSE_RESTART_MSG":
                case "EVT_UPDATE_KEYBOARD_STATE":
                    // Readiness events trigger the one-time autoplay, and exam papers play
                    // autoplay audio straight away. Otherwise autoplay is skipped when the next
                    // scene is unlocked outside a live course, for a non-student in a live course,
                    // while the keyboard tip, restart box or tutorial shows, or once it has run.
                    // Audio comes before a stored video URL, which comes before playing all task
                    // videos; a locked screen blocks all three.
                    var _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    var isExamPaper = UIUtil.IsExamPaper(_appProxy.GetLearningUnit());
                    var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                    if (isExamPaper)
                    {
                        //已经播放一次，不需要再次播放了
                        hasAutoPlayed = true;
                        if (isAudioAutoPlay)
                        {
                            PlayAudio();
                            return;
                        }
                    }
                    if (courseProxy == null || courseProxy.Player == null) return;
                    //power加载比较慢，有时在这里后面执行了
                    if (courseProxy.Player.Course.IsNextSceneUnlocked() && !AppModule.IsInLiveCourse)
                    {
                        return;
                    }

                    if (AppModule.IsInLiveCourse && !_appProxy.isStudent)//正课老师不执行
                    {
                        return;
                    }


                    //外接硬件键盘提示不弹出
                    if (PopupBluetoothKeyboardTipsMediator.IsVisible || hasAutoPlayed)
                    {
                        return;
                    }
                    if (_codeCommonViewController.RestartBoxShow || _codeCommonViewController.tutorialIndex > 0)
                    {
                        return;
                    }

                    hasAutoPlayed = true;
                    if (isAudioAutoPlay && !courseProxy.lockScreenData.LockScreen)//启用音频自动播放
                    {
                        PlayAudio();
                    }
                    else if (!string.IsNullOrEmpty(autoPlayVideoUrl) && !courseProxy.lockScreenData.LockScreen)
                    {
                        ImgTxtMixViewControl.OnTaskVedioClick(autoPlayVideoUrl, true);
                    }
                    else if (isVideoAutoPlay && !courseProxy.lockScreenData.LockScreen)
                    {
                        if (_missionContentCtl != null)
                            for (int i = 0; i < _missionContentCtl.TaskVideoControls.Count; i++)
                            {
                                ImgTxtMixViewControl.OnTaskVedioClick((string)_missionContentCtl.TaskVideoControls[i].data, true);
                            }
                    }
                    break;
                case "EVT_AUDIO_STOPPED":
                    // Another source reports a stop. The task track resets if it was playing, and
                    // the page is told the web track has ended.
                    var proxyId = notification.Body as string;
                    if (_audioUrl != null && proxyId == _audioUrl && _isAudioPlaying)
                    {
                        isAutoPLayBreak = true;
                        StopAudio();
                        StopAudioState();
                    }
                    if (_webPlayAudioUrl != null && proxyId == _webPlayAudioUrl)
                    {
                        var url = _webPlayAudioUrl;
                        _webPlayAudioUrl = null;
                        missionContentWebBrowser?.EvaluateJavaScript($"window.SetAudioPlayingState(\"{url}\", \"0\")", null, true);
                    }
                    break;
                case "EVT_AUDIO_PLAYED":
                    // Any other clip starting stops the task track. The web track is stopped
                    // unless it is the one that started.
                    var id = notification.Body as string;

                    if (_audioUrl != null && id != _audioUrl && _isAudioPlaying)
                    {
                        isAutoPLayBreak = true;
                        StopAudio();
                        StopAudioState();
                    }
                    if (id != _webPlayAudioUrl)
                        StopWebPlayAudio();
                    _missionContentCtl?.HandleNotification(notification);
                    break;
                case "APP_PAUSE":
                case "EVT_VIDEO_PLAYED":
                case "EVT_BROADCAST_AUDIO":
                case "EVT_ON_IM_AUDIO_PLAY":
                case "EVENT_BEGIN_CONNECTMICROPHONE":
                    // Pause, video, broadcast, IM audio and microphone events stop both tracks and
                    // are passed on to the content list.
                    isAutoPLayBreak = true;
                    StopAudio();
                    StopAudioState();
                    StopWebPlayAudio();
                    _missionContentCtl?.HandleNotification(notification);
                    break;
                case "EVT_JS_POST_UNITY_FUNC":
                case "EVT_JS_CPP_POST_UNITY_FUNC":
                    // JavaScript posts arrive as query-like strings and are parsed by
                    // HandleJsPostUnityFunc.
                    var args = notification.Body as string;
                    HandleJsPostUnityFunc(args);
                    break;
                //md_task加载js完成
                case "CMD_IDE_READY":
                    isIdeReady = true;
                    break;
                case "CMD_SHOW_MISSION_WEB":
                    ShowMissionWeb();
                    break;
                //接收新的端口号
                case "EVT_WEB_SERVER_CHANGE_PORT":
                    NotifyJsWebPort();
                    break;
                case "EVT_PYTHON_SOFT_TUTORIAL_END":
                    if (!string.IsNullOrEmpty(autoPlayVideoUrl))
                    {
                        ImgTxtMixViewControl.OnTaskVedioClick(autoPlayVideoUrl, true);
                    }
                    break;
                case "EVT_PYTHON_QUICK_INPUT_VIEW_SHOW":
                    break;
                //左边文件夹手动显隐
                case "EVT_PYTHON_FOLDER_STATE_CHANGE":
                    // A non-bool body counts as hidden. In free creation the panel slides;
                    // otherwise showing the folder starts a web view capture.
                    var folderStateShow = notification.Body is bool ? (bool)notification.Body : false;
                    if (_codeComminInfo.isFreeCreation)
                    {
                        _missionView.x = folderStateShow ? 0 : -_missionView.width;
                    }
                    else
                    {
                        if (folderStateShow)
                        {
                            UIUtil.BeginCaptureWebView(missionContentWebBrowser);
                        }
                        else
                        {
                            if (_codeCommonViewController.HasCachePopUpOnlySelf)
                            {
                            }
                        }
                    }
                    break;
                //替身界面
                case "EVT_IDE_TASK_TARETWEB_SIZE":
                    break;
                case "CMD_LOCK_SCREEN":
                    HandleLockScreen();
                    break;
                case "EVT_NATIVE_VIEW_PLAY_AUDIO":
                    isAutoPLayBreak = true;
                    StopAudio();
                    break;
                case "EVT_WEB_CAPTURE_FINISH":
                    isWebCaptureIng = false;
                    break;
            }
        }

        private void HandleLockScreen()
        {
            // Audio stops only when the screen becomes locked; unlocking does not resume it.
            var proxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (proxy.lockScreenData.LockScreen)
            {
                StopAudio();
            }
        }

        public virtual void HandleQuickInputViewShow(QuickInputOpenType show)
        {
            // A Normal opening shrinks the browser so it ends where the quick input starts,
            // converting the global distance by the content scale. Any other type restores the
            // default height. Example: browser at y 100 and quick input at y 700 with scale 2
            // gives height 300.
            Vector2 _pos =
                           missionContentWebImg.LocalToGlobal(
                           Vector2.zero);
            Vector2 _quickInputPos = _codeCommonViewController.GetQuickInput().QuickInputView.LocalToGlobal(
                            Vector2.zero);
            if (show == QuickInputOpenType.Normal)
            {
                float height = _quickInputPos.y - _pos.y;
                height /= GRoot.contentScaleFactor;
                missionContentWebBrowser?.ReSize((int)missionContentWebDefaultWidth, (int)height);
            }
            else
            {
                missionContentWebBrowser?.ReSize((int)missionContentWebDefaultWidth, (int)missionContentWebDefaultHeight);
            }
        }
        #endregion

        /// <summary>
        /// Result of ReplaceTaskTarget_FrontBackgroundColor: whether a background class was found,
        /// and the preset colour hex, which may be empty.
        /// </summary>
        public class FrontBGConfig
        {
            public bool isExist;
            public string colorStr;
        }
    }
}
