/*
 * Hosts a web-based typing game inside a mini-game page and connects it to the course and
 * analytics layers. The constructor reads the question config to pick one of two game kinds, the
 * page URL, the retry allowance and the total letter count, and builds extra key tables for the
 * ELF kind. GetScriptContext injects a window.u3dTypingGame object whose methods call native
 * functions registered in RegisterJSCallbacks. Most of those callbacks merge page-reported state
 * into one GameState, copy it into a TypingGameAnswer, and send tracking events and notifications.
 * In the other direction, OnUpdate forwards polled key presses, and PauseGame, ExitGame and the
 * microphone methods call functions on window.ccTypingGame; mGameStatus, set by the callbacks,
 * controls pause handling and the mobile background.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using LitJson;
using SensorsAnalytics;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix;
using ScratchIDE.Proxy;

namespace Dravilix.Morton3D.Player
{
    public class TypingGameTemplate : MiniGameTemplate
    {

        public override string AnswerType => "typing";

        /// <summary>
        /// Keys that OnUpdate polls every frame. The constructor fills it with A to Z, and
        /// AddElfKeyCode appends punctuation, digits and control keys for the ELF kind.
        /// </summary>
        private readonly List<KeyCode> keysToCheck;

        /// <summary>
        /// Sum of the config's word lengths with spaces removed. The tracking calls use it as the
        /// denominator beside the page's correct-letter count.
        /// </summary>
        private int mTotalLetterCount;
        /// <summary>
        /// Number of failures the config allows before OnGameFailed treats a failure as final. It
        /// is 0 when initTimesAfterFail is absent, so the first failure is then final.
        /// </summary>
        private int mTotalRetryTimes;
        /// <summary>
        /// Realtime stamp taken when the page reports a pause. PauseGame(false) subtracts it to get
        /// the pause length it tracks.
        /// </summary>
        private float mPauseTime;
        /// <summary>
        /// Set only by the page callbacks. WaitStart blocks pausing, and the failed, succeeded and
        /// timeout values select the mobile background.
        /// </summary>
        private eGameStatus mGameStatus;
        private GameType mGameType;
        /// <summary>
        /// Raw JSON text of the config's questionItem. It is passed back to the page as
        /// gameData.config, and "{}" is used when it is null.
        /// </summary>
        private string mStrQuestionItem;

        /// <summary>
        /// Folder under the persistent data path that ExtractWebResource unzips the bundled web
        /// files into.
        /// </summary>
        public const string WebLocalFolder = "TypingGameWeb";
        const string ElfBundlePath = "json/typing_game_elf.bytes";
        private Texture2D _lastCapture;
        
        /// <summary>
        /// Mutable snapshot of the page's game progress. FromJson merges callback payloads into it,
        /// and TypingGameAnswer is rebuilt from it after each change.
        /// </summary>
        public class GameState
        {
            public bool isEnd;
            public bool isSuccess;
            public int retryTimes;
            public int stars;
            public int lives;
            
            public int correctItemCount;
            public int correctLetterCount;
            public int correctRate;
            public float startDuration;
            public float roundDuration;
            public float gameDuration;
            public float roundPauseDuration;
            public float gamePauseDuration;
            public float speed;
            public int enterTimes;
            public int pauseTimes;
            public int stageId;
            public int captureState;
            /// <summary>
            /// Numbers may be stored as int, long or double, so integer-typed values are converted
            /// through their own branches. A missing key or a failed conversion returns
            /// defaultValue. For example, a stored 12 gives 12f and a stored 3.5 gives 3.5f.
            /// </summary>
            private static float ReadFloat(JsonData json, string key, float defaultValue = 0.0f)
            {
                try
                {
                    var value = json[key];
                    if (value.IsInt)
                    {
                        return (int)value;
                    }
                    if (value.IsLong)
                    {
                        return (long)value;
                    }
                    return (float)(double)value;
                }
                catch
                {
                    return defaultValue;
                }
            }

            /// <summary>
            /// Each read falls back to the field's current value, so a payload that omits a key
            /// leaves that field unchanged and partial payloads accumulate. enterTimes and
            /// pauseTimes are not read here; only the C# side counts them.
            /// </summary>
            public void FromJson(JsonData jsonData)
            {
                isEnd = jsonData.ReadBool("isEnd", isEnd);
                isSuccess = jsonData.ReadBool("isSuccess", isSuccess);
                retryTimes =jsonData.ReadInt("retryTimes", retryTimes);
                stars = jsonData.ReadInt("stars", stars);
                lives = jsonData.ReadInt("lives", lives);
                correctItemCount = jsonData.ReadInt("correctItemCount", correctItemCount);
                correctLetterCount = jsonData.ReadInt("correctLetterCount", correctLetterCount);
                correctRate = jsonData.ReadInt("correctRate", correctRate);
                startDuration = ReadFloat(jsonData, "startDuration", startDuration);
                roundDuration = ReadFloat(jsonData, "roundDuration", roundDuration);
                gameDuration = ReadFloat(jsonData, "gameDuration", gameDuration);
                speed = ReadFloat(jsonData, "speed", speed);
                
                roundPauseDuration = ReadFloat(jsonData, "roundPauseDuration", roundPauseDuration);
                gamePauseDuration = ReadFloat(jsonData, "gamePauseDuration", gamePauseDuration);
                // The error lists are replaced only when the payload contains their key, so a
                // payload without them keeps the last lists.
                ParseErrorInfo(jsonData, "letterErrors", letterErrors);
                ParseErrorInfo(jsonData, "wordErrors", wordErrors);
                stageId = jsonData.ReadInt("stageId", stageId);
                captureState = jsonData.ReadInt("captureState", captureState);
            }

            /// <summary>
            /// Unlike FromJson, missing keys reset these two counters to 0 instead of keeping their
            /// current values.
            /// </summary>
            public void FromAnswer(JsonData answer)
            {
                enterTimes = answer.ReadInt("enterTimes", 0);
                retryTimes = answer.ReadInt("retryTimes", 0);
            }

            /// <summary>
            /// Keys arrive URI-escaped, so a key such as "%3B" is stored as ";" and its count comes
            /// from the key's value. The list is cleared before it is refilled. If parsing fails
            /// partway, the error is only logged, and the list can be left partly filled.
            /// </summary>
            void ParseErrorInfo(JsonData state, string errorInfoKey, List<TypingGameAnswer.ErrorInfo> errorInfos)
            {
                try
                {
                    if (state.ContainsKey(errorInfoKey))
                    {
                        errorInfos.Clear();
                        var errorInfo = state[errorInfoKey];
                        foreach (string code in errorInfo.Keys)
                        {
                            var realCode = Uri.UnescapeDataString(code);
                            var error = new TypingGameAnswer.ErrorInfo();
                            error.code = realCode;
                            error.count = errorInfo.ReadInt(code, 0);
                            errorInfos.Add(error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.Log(string.Format("[minigame]Parse error info error, e={0}", ex));
                }
            }
            
            public List<TypingGameAnswer.ErrorInfo> letterErrors = new List<TypingGameAnswer.ErrorInfo>();
            public List<TypingGameAnswer.ErrorInfo> wordErrors = new List<TypingGameAnswer.ErrorInfo>();
        }

        private GameState mGameState = new GameState();
        private TypingGameAnswer mAnswer = new TypingGameAnswer();
        private bool _captureScreening = false;

        /// <summary>
        /// Choosing the URL depends on order: first the debug or release default, then a config
        /// gameUrl, and last the local server URL for the ELF kind, which overrides both. Each
        /// choice appends a tick count so that successive runs request a different URL.
        /// </summary>
        public TypingGameTemplate(IConfig config) : base(config)
        {
            name = "TypingGame";
            mGameType = GameType.CAT;
            mGameUrl = string.Format(
                "https://cdn.typing-course.example/u3d/typing/debug/index.html?tick={0}",
                Environment.TickCount);
            if (!WebAPI.IsTesting)
            {
                mGameUrl = string.Format(
                    "https://cdn.typing-course.example/u3d/typing/release/index.html?tick={0}",
                    Environment.TickCount);
            }
            mTotalLetterCount = 0;
            keysToCheck = new List<KeyCode>();
            // Letters are always polled. Other keys are added only for the ELF kind.
            for (KeyCode key = KeyCode.A; key <= KeyCode.Z; key++)
            {
                keysToCheck.Add(key);
            }
            if (config != null)
            {
                if (config.Has("questionItem"))
                {
                    var questionItem = config.Read("questionItem");
                    mStrQuestionItem = questionItem.ToString();
                    mTotalRetryTimes = questionItem.ReadInt("initTimesAfterFail", 0);
                    var words = questionItem.ReadStringArray("words", new string[0]);
                    string gameType = "";
                    if (questionItem.Has("gameType"))
                    {
                        gameType = questionItem.ReadString("gameType");
                    }
                    // Any gameType containing "elf", in any case, selects ELF; an empty or missing
                    // value keeps CAT.
                    if (!string.IsNullOrEmpty(gameType) && gameType.ToLower().Contains("elf"))
                    {
                        mGameType = GameType.ELF;
                    }
                    if (questionItem.Has("gameUrl"))
                    {
                        mGameUrl = questionItem.ReadString("gameUrl");
                        mGameUrl += string.Format("?tick={0}", Environment.TickCount);
                    }

                    if (mGameType == GameType.ELF)
                    {
                        mGameUrl = PythonWebServer.GetHttpUrl() + string.Format("index.html?tick={0}", Environment.TickCount);
                    }
                    Log.Info(string.Format("{0} TypingGameTemplate gameType={1} gameUrl={2}", TAG, mGameType, mGameUrl));
                    // Example: words ["ab c", "de"] become "abc" and "de", so the total is 3 + 2 =
                    // 5.
                    for(int i =0; i<words.Length;i++)
                    {
                        string rawWord = words[i];
                        rawWord = rawWord.Replace(" ", string.Empty);
                        mTotalLetterCount += rawWord.Length;        
                    }
                }

                // Dictionary.Add throws on a duplicate key, so the tables must be empty before
                // AddElfKeyCode fills them.
                noneShiftDic.Clear();
                shiftDic.Clear();
                if (mGameType == GameType.ELF)
                {
                    AddElfKeyCode();
                }
            }
            else
            {
                Debug.LogError("ScratchMiniGameTemplate config is null");
            }
        }

        /// <summary>
        /// Loads the bundled zip as a TextAsset and unpacks its bytes into
        /// persistentDataPath/TypingGameWeb. A missing asset logs an error and returns early. An
        /// exception is logged, after which the completion message is still written.
        /// </summary>
        public async FSTask ExtractWebResource()
        {
            try
            {
                var targetFolder = Path.Combine(Application.persistentDataPath, WebLocalFolder);
                var loader = AssetLoader.StartLoad(ElfBundlePath);
                var txt = await loader.WaitForCompletion() as TextAsset;
                if (txt == null)
                {
                    Log.Error("Typing bundle not exist " + CppConstDefine.CodeBundlePath);
                    return;
                }
                PythonSoftUtil.UnZipProject(txt.bytes, targetFolder);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            Log.Info($"{TAG} ExtractWebResource done");
        }

        /// <summary>
        /// Letters A to Z are already in keysToCheck; this adds the keys only the ELF page handles.
        /// The tables map each key to the name sent to the page, and with shift held to a
        /// replacement key and its shifted character.
        /// </summary>
        private void AddElfKeyCode()
        {
            keysToCheck.Add(KeyCode.BackQuote);
            keysToCheck.Add(KeyCode.Minus);
            keysToCheck.Add(KeyCode.Equals);
            keysToCheck.Add(KeyCode.LeftBracket);
            keysToCheck.Add(KeyCode.RightBracket);
            keysToCheck.Add(KeyCode.Backslash);
            keysToCheck.Add(KeyCode.Semicolon);
            keysToCheck.Add(KeyCode.Quote);
            keysToCheck.Add(KeyCode.Comma);
            keysToCheck.Add(KeyCode.Period);
            keysToCheck.Add(KeyCode.Slash);
            keysToCheck.Add(KeyCode.Space);
            keysToCheck.Add(KeyCode.Escape);
            keysToCheck.Add(KeyCode.LeftShift);
            keysToCheck.Add(KeyCode.RightShift);
            keysToCheck.Add(KeyCode.Tab);
            keysToCheck.Add(KeyCode.Return);
            keysToCheck.Add(KeyCode.KeypadEnter);
            keysToCheck.Add(KeyCode.RightArrow);
            keysToCheck.Add(KeyCode.LeftArrow);
            keysToCheck.Add(KeyCode.UpArrow);
            keysToCheck.Add(KeyCode.DownArrow);
            for (int i = (int)KeyCode.Alpha0; i <= (int)KeyCode.Alpha9; i++)
            {
                keysToCheck.Add((KeyCode)i);
            }
            noneShiftDic.Add(KeyCode.BackQuote, "`");
            noneShiftDic.Add(KeyCode.Alpha1, "1");
            noneShiftDic.Add(KeyCode.Alpha2, "2");
            noneShiftDic.Add(KeyCode.Alpha3, "3");
            noneShiftDic.Add(KeyCode.Alpha4, "4");
            noneShiftDic.Add(KeyCode.Alpha5, "5");
            noneShiftDic.Add(KeyCode.Alpha6, "6");
            noneShiftDic.Add(KeyCode.Alpha7, "7");
            noneShiftDic.Add(KeyCode.Alpha8, "8");
            noneShiftDic.Add(KeyCode.Alpha9, "9");
            noneShiftDic.Add(KeyCode.Alpha0, "0");
            noneShiftDic.Add(KeyCode.Minus, "-");
            noneShiftDic.Add(KeyCode.Equals, "=");
            noneShiftDic.Add(KeyCode.LeftBracket, "[");
            noneShiftDic.Add(KeyCode.RightBracket, "]");
            // The name is placed inside a double-quoted JavaScript string in OnUpdate, so the
            // backslash is stored already escaped; the page receives a single backslash.
            noneShiftDic.Add(KeyCode.Backslash, "\\\\");
            noneShiftDic.Add(KeyCode.Semicolon, ";");
            noneShiftDic.Add(KeyCode.Quote, "'");
            noneShiftDic.Add(KeyCode.Comma, ",");
            noneShiftDic.Add(KeyCode.Period, ".");
            noneShiftDic.Add(KeyCode.Slash, "/");
            noneShiftDic.Add(KeyCode.Space, " ");
            noneShiftDic.Add(KeyCode.Escape, "Escape");
            noneShiftDic.Add(KeyCode.LeftShift, "ShiftLeft");
            noneShiftDic.Add(KeyCode.RightShift, "ShiftRight");
            noneShiftDic.Add(KeyCode.Tab, "Tab");
            noneShiftDic.Add(KeyCode.Return, "Enter");
            noneShiftDic.Add(KeyCode.KeypadEnter, "Enter");
            noneShiftDic.Add(KeyCode.RightArrow, "ArrowRight");
            noneShiftDic.Add(KeyCode.LeftArrow, "ArrowLeft");
            noneShiftDic.Add(KeyCode.UpArrow, "ArrowUp");
            noneShiftDic.Add(KeyCode.DownArrow, "ArrowDown");
            shiftDic.Clear();
            // With shift held, GetResultKey uses the replacement key code and character from this
            // table in place of the unshifted entry.
            shiftDic.Add(KeyCode.BackQuote, new Tuple<KeyCode,string>(KeyCode.Tilde, "~"));
            shiftDic.Add(KeyCode.Alpha1, new Tuple<KeyCode,string>(KeyCode.Exclaim, "!"));
            shiftDic.Add(KeyCode.Alpha2, new Tuple<KeyCode,string>(KeyCode.At, "@"));
            shiftDic.Add(KeyCode.Alpha3, new Tuple<KeyCode,string>(KeyCode.Hash, "#"));
            shiftDic.Add(KeyCode.Alpha4, new Tuple<KeyCode,string>(KeyCode.Dollar, "$"));
            shiftDic.Add(KeyCode.Alpha5, new Tuple<KeyCode,string>(KeyCode.Percent, "%"));
            shiftDic.Add(KeyCode.Alpha6, new Tuple<KeyCode,string>(KeyCode.Caret, "^"));
            shiftDic.Add(KeyCode.Alpha7, new Tuple<KeyCode,string>(KeyCode.Ampersand, "&"));
            shiftDic.Add(KeyCode.Alpha8, new Tuple<KeyCode,string>(KeyCode.Asterisk, "*"));
            shiftDic.Add(KeyCode.Alpha9, new Tuple<KeyCode,string>(KeyCode.LeftParen, "("));
            shiftDic.Add(KeyCode.Alpha0, new Tuple<KeyCode,string>(KeyCode.RightParen, ")"));
            shiftDic.Add(KeyCode.Minus, new Tuple<KeyCode,string>(KeyCode.Underscore, "_"));
            shiftDic.Add(KeyCode.Equals, new Tuple<KeyCode,string>(KeyCode.Plus, "+"));
            shiftDic.Add(KeyCode.LeftBracket, new Tuple<KeyCode,string>(KeyCode.LeftCurlyBracket, "{"));
            shiftDic.Add(KeyCode.RightBracket, new Tuple<KeyCode,string>(KeyCode.RightCurlyBracket, "}"));
            shiftDic.Add(KeyCode.Backslash, new Tuple<KeyCode,string>(KeyCode.Pipe, "|"));
            shiftDic.Add(KeyCode.Semicolon, new Tuple<KeyCode,string>(KeyCode.Colon, ":"));
            // Stored escaped as backslash plus quote so that it does not end the JavaScript string
            // literal built in OnUpdate.
            shiftDic.Add(KeyCode.Quote, new Tuple<KeyCode,string>(KeyCode.DoubleQuote, "\\\""));
            shiftDic.Add(KeyCode.Comma, new Tuple<KeyCode,string>(KeyCode.Less, "<"));
            shiftDic.Add(KeyCode.Period, new Tuple<KeyCode,string>(KeyCode.Greater, ">"));
            shiftDic.Add(KeyCode.Slash, new Tuple<KeyCode,string>(KeyCode.Question, "?"));
        }

        /// <summary>
        /// Desktop platforms get no background. ELF uses a single image whatever the status.
        /// Otherwise the status picks the image, and low-memory devices get the "_low" variant; for
        /// example, a failed CAT game on a low-memory phone gives
        /// "texture/background/typing_failed_low.png".
        /// </summary>
        public override string GetFakeBackground()
        {
            if (!Application.isMobilePlatform)
            {
                return string.Empty;
            }
            string fileName = "texture/background/typing_bg";
            if (mGameType == GameType.ELF)
            {
                string suffix = DeviceInfo.LowMemoryDevice ? "_low.png" : ".png";
                fileName = "texture/background/typing_elf_bg" + suffix;
                return fileName;
            }
            switch (mGameStatus)
            {
                case eGameStatus.Failed:
                    {
                        fileName = "texture/background/typing_failed";
                        break;
                    }

                case eGameStatus.Succeeded:
                    {
                        fileName = "texture/background/typing_succeeded";
                        break;
                    }

                case eGameStatus.Timeout:
                    {
                        fileName = "texture/background/typing_timeout";
                        break;
                    }

                default:
                    {
                        break;
                    }
            }

            if (DeviceInfo.LowMemoryDevice)
            {
                return fileName + "_low.png";
            }
            return fileName + ".png";
        }

        /// <summary>
        /// Appends a script that defines window.u3dTypingGame for the page. getGameData returns the
        /// config and a data object serialized here. Every other method forwards to a native
        /// function of the same name registered in RegisterJSCallbacks. The doubled quotes are
        /// verbatim-string escapes, so """" becomes an empty JavaScript string.
        /// </summary>
        protected override string GetScriptContext()
        {
            string context = base.GetScriptContext();
            JsonData gameData = new JsonData();
            var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            gameData["config"] = JsonMapper.ToObject(mStrQuestionItem ?? "{}");
            JsonData data = new JsonData()
            {
                ["retryTimes"] = mGameState.retryTimes
            };
            
            // Only the ELF page receives user, token, client, environment, platform and
            // live-course fields; CAT receives retryTimes alone.
            if (mGameType == GameType.ELF)
            {
                data["userId"] = mAppProxy.UserId;
                data["token"] = mAppProxy.AccessToken;
                data["clientType"] = mAppProxy.isStudent ? "student" : "teacher";
                data["env"] = WebAPI.IsTesting ? "testing" : "release";
                data["os"] = Application.platform.ToString().ToLower();
                data["isLive"] = mAppProxy.isInLiveCourse ? 1 : 0;
            }
            
            gameData["data"] = data;
            
            return context + 
        @"local_u3dTypingGame = {};
local_u3dTypingGame.log = function(message) {
    if (typeof(message) == 'undefined') {
        message = """";
    }
    u3dlog(""[cocos]"" + message);
};
local_u3dTypingGame.getGameData = function() {
    return JSON.parse('" + JsonUStringToString(gameData.ToJson()) + @"');
};
local_u3dTypingGame.goToNextNode = function() {
    __typingGameGotoNextNode();
};
local_u3dTypingGame.onClickSelectLevelButton = function() {
    __typingGameClickSelectLevelButton();
};
local_u3dTypingGame.track = function(eventName, eventData) {
    var obj = {
        eventName: eventName,
        eventData: eventData
    }
    __typingGameTrack(obj);
};
local_u3dTypingGame.vibrate = function(style) {
    if (typeof(style) == 'undefined') {
        style = -1;
    }
    __typingGameVibrate(style);
};
local_u3dTypingGame.onEnter = function(state) {
    __typingGameOnEnter(state);
};
local_u3dTypingGame.onExit = function(state) {
    __typingGameOnExit(state);
};
local_u3dTypingGame.onPause = function(state) {
    __typingGameOnPause(state);
};
local_u3dTypingGame.onSucceeded = function(state) {
    __typingGameOnSucceeded(state);
};
local_u3dTypingGame.onFailed = function(state) {
    __typingGameOnFailed(state);
};
local_u3dTypingGame.onRetry = function(state) {
    __typingGameOnRetry(state);
};
local_u3dTypingGame.onStart = function(state) {
    __typingGameOnStart(state);
};
local_u3dTypingGame.onKeyDown = function(targetLetter, inputKey, isCorrect) {
    var obj = {
        targetLetter: targetLetter,
        inputKey: inputKey,
        isCorrect: isCorrect
    }
    __typingGameOnKeyDown(obj);
};
local_u3dTypingGame.onCapture = function(state) {
    __typingGameOnCapture(state);
};
local_u3dTypingGame.onClickBackButton = function(state) {
    __typingGameonClickBackButton(state);
};
window.u3dTypingGame = local_u3dTypingGame;
";
        }

        /// <summary>
        /// Each name must exactly match the function called in the injected script, including the
        /// lowercase "on" in __typingGameonClickBackButton; a mismatch leaves that page call
        /// without a handler.
        /// </summary>
        protected override void RegisterJSCallbacks()
        {
            base.RegisterJSCallbacks();
            mBrowser.RegisterFunctionEx("__typingGameGotoNextNode", GotoNextNode);
            mBrowser.RegisterFunctionEx("__typingGameOnEnter", OnGameEnter);
            mBrowser.RegisterFunctionEx("__typingGameOnExit", OnGameExit);
            mBrowser.RegisterFunctionEx("__typingGameOnPause", OnGamePause);
            mBrowser.RegisterFunctionEx("__typingGameOnSucceeded", OnGameSucceeded);
            mBrowser.RegisterFunctionEx("__typingGameOnFailed", OnGameFailed);
            mBrowser.RegisterFunctionEx("__typingGameOnRetry", OnGameRetry);
            mBrowser.RegisterFunctionEx("__typingGameOnKeyDown", OnGameKeyDown);
            mBrowser.RegisterFunctionEx("__typingGameOnStart", OnGameStart);
            mBrowser.RegisterFunctionEx("__typingGameClickSelectLevelButton", OnGameClickSelectLevelButton);
            mBrowser.RegisterFunctionEx("__typingGameTrack", OnGameTrack);
            mBrowser.RegisterFunctionEx("__typingGameOnCapture", OnGameCapture);
            mBrowser.RegisterFunctionEx("__typingGameonClickBackButton", OnGameBackClick);
        }

        /// <summary>
        /// Restores the enter and retry counters from a saved answer and rebuilds mAnswer, so later
        /// counts continue from those values.
        /// </summary>
        protected override void ParseAnswerInfo(JsonData json)
        {
            mGameState.FromAnswer(json);
            mAnswer.FromGameState(mGameState);
        }

        /// <summary>
        /// Pause requests are ignored while the game waits to start. On resume, the time since the
        /// page's last reported pause is tracked before the page is told to resume. Script errors
        /// are only logged.
        /// </summary>
        public override void PauseGame(bool pause)
        {
            try
            {
                Debug.Log(string.Format("{0}PauseGame, pause={1}, current state={2}", TAG, pause, mState));
                if (pause)
                {
                    if (mGameStatus == eGameStatus.WaitStart)
                    {
                       Debug.Log(TAG + "PauseGame, current is waiting, do not pause game");
                       return;
                    }
                    mBrowser.EvaluateJavaScript("window.ccTypingGame.pause();"
                    , (data) =>
                    {
                        Debug.Log(TAG + "PauseGame result, info=" + data);
                    });
                }
                else
                {
                    float pauseTime = Time.realtimeSinceStartup - mPauseTime;
                    mCourseProxy.LearningProxy.TrackLearningClassTypingPauseContinueClick(pauseTime);
                    mBrowser.EvaluateJavaScript("window.ccTypingGame.resume();"
                    , (data) =>
                    {
                        Debug.Log(TAG + "ResumeGame result, info=" + data);
                    }
                    );
                }
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0}PauseGame {1} error = {2}", TAG, pause, e));
            }
        }

        /// <summary>
        /// Asks the page to exit. If evaluating the script throws, OnGameExit runs directly with an
        /// empty payload, so the stored state is kept and the page still reaches Exited.
        /// </summary>
        protected override void ExitGame()
        {
            try
            {
               Debug.Log(TAG + "ExitGame");
               mBrowser.EvaluateJavaScript("window.ccTypingGame.exit();"
               , (data) =>
               {
                   Debug.Log(TAG + "ExitGame result, info=" + data);
               }
               );
           }
           catch (Exception e)
           {
               Debug.Log(string.Format("{0}ExitGame error = {1}", TAG, e));
               OnGameExit(new JsonData());
           }
        }

        /// <summary>
        /// Polls every configured key each frame and forwards both key-down and key-up events with
        /// the code and name from GetResultKey. Nothing is forwarded while a jump scene is open or
        /// the microphone flag is set.
        /// </summary>
        public override void OnUpdate()
        {
            base.OnUpdate();
            if (IsJumpSceneOpen || IDEProxy.IsConnectMicphone)
            {
                return;
            }
            foreach (KeyCode key in keysToCheck)
            {
                if (Input.GetKeyDown(key))
                {
                    Tuple<int, string> resultKey = GetResultKey(key);
                    int cocodeKey = resultKey.Item1;
                    string keyName = resultKey.Item2;
                    Debug.Log(string.Format("{0} {1} unity# OnKeyDown,code={2} key={3}",
                        TAG,mAppProxy.UserId, cocodeKey, keyName));
                    mBrowser.EvaluateJavaScript(
                        string.Format("window.ccTypingGame.onKeyDown({0}, \"{1}\");", cocodeKey, keyName)
                    , (data) =>
                    {
                        Debug.Log(TAG + "OnKeyDown result, info=" + data);
                    });
                }
                if (Input.GetKeyUp(key))
                {
                    Tuple<int, string> resultKey = GetResultKey(key);
                    int cocodeKey = resultKey.Item1;
                    string keyName = resultKey.Item2;
                    Debug.Log(string.Format("{0} {1} unity# OnKeyUp,code={2} key={3}",
                        TAG, mAppProxy.UserId, cocodeKey, keyName));
                    mBrowser.EvaluateJavaScript(
                        string.Format("window.ccTypingGame.onKeyUp({0}, \"{1}\");", cocodeKey, keyName)
                    , (data) =>
                    {
                        Debug.Log(TAG + "OnKeyUp result, info=" + data);
                    });
                }
            }
        }

        /// <summary>
        /// Tells the page a call has started (1); OnEndConnectMicrophone sends 0 when it ends.
        /// </summary>
        public void OnBeginConnectMicrophone()
        {
            mBrowser.EvaluateJavaScript("window.ccTypingGame.onCall(1);", (data) =>
            {
                Debug.Log(TAG + "onCall result, info=" + data);
            });
        }

        public void OnEndConnectMicrophone()
        {
            mBrowser.EvaluateJavaScript("window.ccTypingGame.onCall(0);", (data) =>
            {
                Debug.Log(TAG + "onCall result, info=" + data);
            });
        }

        private Dictionary<KeyCode, Tuple<KeyCode, string>> shiftDic = new Dictionary<KeyCode, Tuple<KeyCode, string>>();
        private Dictionary<KeyCode, string> noneShiftDic = new Dictionary<KeyCode, string>();

        /// <summary>
        /// Builds the code and name sent to the page. The name starts as the enum name or its
        /// noneShiftDic entry, and is replaced by the shiftDic entry when shift is held. Letters
        /// are lowercased without shift, so A gives "a" unshifted and "A" shifted; Alpha1 with
        /// shift gives KeyCode.Exclaim and "!". The code is the resulting enum value, except that
        /// shift, the arrows and keypad enter get the fixed codes below, so both shift keys share
        /// one code and keypad enter shares Return's code.
        /// </summary>
        private Tuple<int, string> GetResultKey(KeyCode key)
        {
            KeyCode resultKey = key;
            string keyName = key.ToString();
            if (noneShiftDic.ContainsKey(key))
            {
                keyName = noneShiftDic[key];
            }
            bool shiftPressed = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (shiftDic.ContainsKey(key) && shiftPressed)
            {
                resultKey = shiftDic[key].Item1;
                keyName = shiftDic[key].Item2;
            }
            if (resultKey >= KeyCode.A && resultKey <= KeyCode.Z && !shiftPressed)
            {
                keyName = keyName.ToLower();
            }
            
            int cocosKeyCode = (int)resultKey;

            if (resultKey == KeyCode.LeftShift || resultKey == KeyCode.RightShift)
            {
                cocosKeyCode = 16;
            }
            else if (resultKey == KeyCode.LeftArrow)
            {
                cocosKeyCode = 37;
            }
            else if (resultKey == KeyCode.RightArrow)
            {
                cocosKeyCode = 39;
            }
            else if (resultKey == KeyCode.UpArrow)
            {
                cocosKeyCode = 38;
            }
            else if (resultKey == KeyCode.DownArrow)
            {
                cocosKeyCode = 40;
            }
            else if (resultKey == KeyCode.KeypadEnter)
            {
                cocosKeyCode = 13;
            }
            return new Tuple<int, string>(cocosKeyCode, keyName);
        }

        public override void OnResume()
        {
            if (mBrowser != null)
            {
                mBrowser.OnApplicationPause(false);
            }
        }
        
        /// <summary>
        /// Page asked to move on: tracks the click with the last success flag and raises
        /// EVT_FINISHED.
        /// </summary>
        private void GotoNextNode(JsonData data)
        {
            try
            {
                Debug.Log(TAG + "GotoNextNode");
                mCourseProxy.LearningProxy.TrackLearningClassTypingNextNodeClick(mGameState.isSuccess);
                VeryFacade.Instance.SendNotification(EVT_FINISHED);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0}GotoNextNode error = {1}", TAG, e));
            }
        }
        
        /// <summary>
        /// The first page callback of a run. It marks the page running, puts the game back in
        /// WaitStart, counts the entry, commits a Begin answer and tracks whether this is the first
        /// entry. After a one-second delay it reports full loading progress and raises EVT_ENTER.
        /// The method is async void, so any error, including one after the delay, is caught and
        /// logged here.
        /// </summary>
        private async void OnGameEnter(JsonData json)
        {
            try
            {
                Debug.Log(TAG + "OnGameEnter, data=" + json.ToJson());
                mState = PageState.Running;
                mGameStatus = eGameStatus.WaitStart;
                mGameState.FromJson(json);
                mGameState.enterTimes ++;
                mAnswer.FromGameState(mGameState);
                CommitAnswer(mAnswer, EventBuilder.EventType.Begin);
                mCourseProxy.LearningProxy.TrackLearningClassTypingEnter(mGameState.enterTimes == 1, mGameState.enterTimes);
                await FSTask.Delay(1000);
                VeryFacade.Instance.SendNotificationImmediately("UI_LOADING_PROGRESS", 100);
                VeryFacade.Instance.SendNotification(EVT_ENTER);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0}OnGameEnter error = {1}", TAG, e));
            }
        }

        /// <summary>
        /// Valid time is the whole seconds of play minus pause time, in milliseconds and never
        /// negative; for example, 65.7 s with 5.2 s paused gives (int)60.5 = 60, so 60000. The
        /// finally block releases any capture texture and sets Exited even when an earlier step
        /// throws.
        /// </summary>
        private void OnGameExit(JsonData json)
        {
            try
            {
                Debug.Log(TAG + "OnGameExit, data=" + json.ToJson());
                mGameState.FromJson(json);
                mAnswer.FromGameState(mGameState);
                mCourseProxy.CurQuestion2.SetValidCostTime();
                mCourseProxy.CurQuestion2.ValidCostTime =
                    Math.Max(0, (int) (mGameState.gameDuration - mGameState.gamePauseDuration)) * 1000;
                mCourseProxy.LearningProxy.TrackLearningClassTypingExit(mGameState.gameDuration, mGameState.isEnd);
                VeryFacade.Instance.SendNotification(EVT_EXIT);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0}OnGameExit error = {1}", TAG, e));
            }
            finally
            {
                if (_lastCapture != null)
                {
                    UnityEngine.Object.Destroy(_lastCapture);
                }
                mState = PageState.Exited;
            }
        }

        /// <summary>
        /// Counts the pause and records its time so that PauseGame(false) can measure how long it
        /// lasted.
        /// </summary>
        private void OnGamePause(JsonData json)
        {
            try
            {
                Debug.Log(TAG + "OnGamePause, data=" + json.ToJson());
                mGameState.FromJson(json);
                mGameState.pauseTimes ++;
                mPauseTime = Time.realtimeSinceStartup;
                mAnswer.FromGameState(mGameState);
                mCourseProxy.LearningProxy.TrackLearningClassTypingPauseShow(mGameState.pauseTimes, mGameState.roundDuration);
                VeryFacade.Instance.SendNotification(EVT_GAMEPAUSE);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0}OnGamePause error = {1}", TAG, e));
            }
        }

        /// <summary>
        /// CAT is the default. ELF is chosen from the config's gameType and changes the URL, the
        /// keys, the background, the script data and the success path.
        /// </summary>
        private enum GameType
        {
            CAT,
            ELF
        }

        private enum eGameStatus
        {
            WaitStart,
            Started,
            Succeeded,
            Timeout,
            Failed
        }

        /// <summary>
        /// The ELF kind ignores this callback and reaches DoSucceed only through the capture
        /// callback, so its success is recorded once.
        /// </summary>
        private void OnGameSucceeded(JsonData json)
        {
            if (IsNewTypingGame) return;
            DoSucceed(json);
        }

        /// <summary>
        /// Shared success path for OnGameSucceeded and OnGameCapture. firstPass is taken before
        /// retryTimes is reset to 0, so it reflects the page's count; the answer is then built with
        /// the reset value. It commits the answer, marking ELF answers completed, and reports an
        /// End learning event.
        /// </summary>
        private async void DoSucceed(JsonData json)
        {
            try
            {
                Debug.Log(TAG + "OnGameSucceeded, data=" + json.ToJson());
                mGameState.FromJson(json);
                mGameStatus = eGameStatus.Succeeded;
                bool firstPass = mGameState.retryTimes == 0 && mGameState.enterTimes == 1;
                mCourseProxy.LearningProxy.TrackLearningClassTypingPassAcct(mGameState.gameDuration, mGameState.correctLetterCount, mTotalLetterCount,
                    mGameState.correctRate, mGameState.speed, firstPass, mGameState.isSuccess, mGameState.stars);
                mGameState.retryTimes = 0;

                mAnswer.FromGameState(mGameState);
                
                if (IsNewTypingGame)
                {
                    mAnswer.IsCompleted = true;
                }

                mCourseProxy.CurQuestion?.CommitAnswer(mAnswer, EventBuilder.EventType.None);
                var currentCalcul = mCourseProxy.LearningProxy.ActionObject;
                mCourseProxy.LearningProxy?.ReportLearningEvent(
                    EventBuilder.BuildEventJson(EventBuilder.EventType.End,
                        currentCalcul.SourceType, currentCalcul.SourceId, currentCalcul.ParentType, currentCalcul.ParentId,
                        currentCalcul.GetSnapshot(1)));
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0}OnGameSucceeded error = {1}", TAG, e));
            }
        }

        private async void OnGameFailed(JsonData json)
        {
            try
            {
                Debug.Log(TAG + "OnGameFailed, data=" + json.ToJson());
                mGameState.FromJson(json);
                // A failure is final once the page's retry count reaches the allowance. For
                // example, with an allowance of 2, retry counts 0 and 1 show a restart offer and a
                // count of 2 ends the game. A final failure uses Timeout as its status, which
                // selects the timeout background, and it commits and reports like a success.
                if (mGameState.retryTimes >= mTotalRetryTimes)
                {
                    bool firstPass = mGameState.retryTimes == 0 && mGameState.enterTimes == 1;
                    mCourseProxy.LearningProxy.TrackLearningClassTypingPassAcct(mGameState.gameDuration, mGameState.correctLetterCount, mTotalLetterCount,
                        mGameState.correctRate, mGameState.speed, firstPass, false, mGameState.stars);
                    mGameState.retryTimes = 0;
                    mGameStatus = eGameStatus.Timeout;

                    mAnswer.FromGameState(mGameState);
                    if (IsNewTypingGame)
                    {
                        mAnswer.IsCompleted = true;
                    }

                    mCourseProxy.CurQuestion?.CommitAnswer(mAnswer, EventBuilder.EventType.None);
                    var currentCalcul = mCourseProxy.LearningProxy.ActionObject;
                    mCourseProxy.LearningProxy?.ReportLearningEvent(
                        EventBuilder.BuildEventJson(EventBuilder.EventType.End,
                            currentCalcul.SourceType, currentCalcul.SourceId, currentCalcul.ParentType, currentCalcul.ParentId,
                            currentCalcul.GetSnapshot(1)));
                }
                else
                {
                    mGameStatus = eGameStatus.Failed;

                    mAnswer.FromGameState(mGameState);
                    // The restart prompt is tracked as attempt retryTimes + 1.
                    mCourseProxy.LearningProxy.TrackLearningClassTypingRestartShow(mGameState.retryTimes + 1, mGameState.roundDuration, mGameState.correctLetterCount,
                        mGameState.correctRate, mTotalLetterCount, mGameState.speed);
                }
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0}OnGameFailed error = {1}", TAG, e));
            }
            
        }
        
        /// <summary>
        /// A retry returns the status to Started, so pausing is allowed again and the status
        /// background no longer applies.
        /// </summary>
        private void OnGameRetry(JsonData json)
        {
            try
            {
                Debug.Log(TAG + "OnGameRetry, data=" + json.ToJson());
                mGameStatus = eGameStatus.Started;
                mGameState.FromJson(json);
                mAnswer.FromGameState(mGameState);
                mCourseProxy.LearningProxy.TrackLearningClassTypingRestartClick();
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0}OnGameRetry error = {1}", TAG, e));
            }
        }

        private void OnGameStart(JsonData json)
        {
            try
            {
                Debug.Log(TAG + "OnGameStart, data=" + json.ToJson());
                mGameStatus = eGameStatus.Started;
                mGameState.FromJson(json);
                mAnswer.FromGameState(mGameState);
                mCourseProxy.LearningProxy.TrackLearningClassTypingStart(mGameState.startDuration);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0}OnGameStart error = {1}", TAG, e));
            }
            
        }
        
        /// <summary>
        /// The page sends the letters URI-escaped, so they are decoded before tracking; missing
        /// fields become empty strings and false.
        /// </summary>
        private void OnGameKeyDown(JsonData json)
        {
            try
            {
                Debug.Log(TAG + "OnGameKeyDown, data=" + json.ToJson());
                var letter = json.ReadString("targetLetter", "");
                var key = json.ReadString("inputKey", "");
                bool isCorrect = json.ReadBool("isCorrect", false);
                letter = Uri.UnescapeDataString(letter);
                key = Uri.UnescapeDataString(key);
                mCourseProxy.LearningProxy.TrackLearningClassTypingKeyDown(letter, key, isCorrect);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0}OnGameKeyDown error = {1}", TAG, e));
            }
        }

        private void OnGameClickSelectLevelButton(JsonData json)
        {
            try
            {
                Debug.Log(TAG + "OnGameClickSelectLevelButton");
                VeryFacade.Instance.SendNotification(EVT_CLICK_SELECTLEVEL);
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("{0}OnGameClickSelectLevelButton error = {1}", TAG, e));
            }
        }

        /// <summary>
        /// True for the ELF kind; it decides the success path and whether answers are marked
        /// completed.
        /// </summary>
        public bool IsNewTypingGame => mGameType == GameType.ELF;

        /// <summary>
        /// Copies each eventData value into the common tracking properties with its JSON type kept,
        /// and copies values of other types raw after logging an error. If eventData or the
        /// properties are missing, an error is logged and the event is still sent with whatever
        /// properties exist. Nothing is sent when the event name is empty.
        /// </summary>
        private void OnGameTrack(JsonData json)
        {
            try
            {
                Debug.Log(TAG + " OnGameTrack");
                var props = mAppProxy.BuildCommonTrackProperties(true);
                string eventName = json.ReadString("eventName", "");
                if (json.ContainsKey("eventData") && json["eventData"] != null && props != null)
                {
                    JsonData sourceMap = json["eventData"];
                    foreach (string Key in sourceMap.Keys)
                    {
                        if (sourceMap[Key].IsString)
                        {
                            props[Key] = sourceMap.ReadString(Key, "");
                        }
                        else if (sourceMap[Key].IsInt)
                        {
                            props[Key] = sourceMap.ReadInt(Key, 0);
                        }
                        else if (sourceMap[Key].IsLong)
                        {
                            props[Key] = sourceMap.ReadLong(Key, 0L);
                        }
                        else if (sourceMap[Key].IsBoolean)
                        {
                            props[Key] = sourceMap.ReadBool(Key, false);
                        }
                        else if (sourceMap[Key].IsDouble)
                        {
                            props[Key] = sourceMap.ReadDouble(Key, 0d);
                        }
                        else
                        {
                            Debug.LogError(TAG + "track, unknown data type key=" + Key);
                            props[Key] = sourceMap[Key];
                        }
                    }
                }
                else
                {
                    Debug.LogError(TAG + " eventData error");
                }
                if(!string.IsNullOrEmpty(eventName))
                {
                    SensorsDataAPI.Track(eventName, props);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("{0}OnGameTrack error = {1}", TAG, e));
            }
        }

        /// <summary>
        /// The capture callback runs the full success path; for the ELF kind this is the only way
        /// success is recorded.
        /// </summary>
        private void OnGameCapture(JsonData json)
        {
            DoSucceed(json);
        }

        /// <summary>
        /// Forwards the page's back-button click as EVT_ON_BACK_CLICK; unlike the other callbacks,
        /// it does not read the payload.
        /// </summary>
        private void OnGameBackClick(JsonData json)
        {
            Debug.Log(TAG + "OnGameBackClick");
            VeryFacade.Instance.SendNotification(EVT_ON_BACK_CLICK);
        }
    }
}
