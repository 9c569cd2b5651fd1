/*
 * Hosts an embedded H5 page inside the stage and bridges it to the player in both directions.
 * BuildURL assembles the page address from the learning proxy and, for students, a code fetched
 * with the access token. OnPageLoaded injects the JS bridge, registers the callbacks, sends the
 * platform, the audio port and the course data. OnH5Msg then dispatches page messages by key to
 * the owner, the microphone helper, the IME position or the rule events. The prevLiveVolume field
 * lets a started voice recording mute the live stream and have its volume restored when recording
 * stops or the element leaves the stage.
 */
using FairyGUI;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Newtonsoft.Json.Linq;
using Scripts.Application;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using UnityEngine.EventSystems;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Runtime
{
    public class AIGCH5Element : H5Element
    {
        /// <summary>
        /// Message keys the page sends through window.SendMessageToU3d; OnH5Msg switches on these
        /// exact strings.
        /// </summary>
        const string answering = "answering";
        const string submit = "submit";
        private const string logTag = "[AIGCH5 Element]";

        // Voice record
        const string startRecord = "startRecord";
        const string stopRecord = "stopRecord";

        const string updateEditorCursorPos = "UpdateEditorCursorPos";
        const string editorFocus = "editorFocus";
        /// <summary>
        /// Null when the owner is not a SoAIGCH5, which is why OnH5Msg calls the owner with ?.
        /// </summary>
        private SoAIGCH5 aigcOwner => owner as SoAIGCH5;
        protected override string LogTag => logTag;
        /// <summary>
        /// Live stream volume saved while recording mutes it; null means nothing is saved and
        /// nothing needs restoring.
        /// </summary>
        private int? prevLiveVolume = null;

        public AIGCH5Element(SoAIGCH5 owner, Player.IPlayer player) : base(owner, player)
        {

        }

        public override void Retry()
        {
            Debug.Log($"{logTag} Retry element: {name}");
            base.Retry();
        }

        /// <summary>
        /// Skips the base call when the element is already on stage, so repeated calls do not add
        /// it twice.
        /// </summary>
        public override void AddToStage()
        {
            Debug.Log($"{logTag} AddToStage.");
            if (addedToStage)
            {
                Debug.Log($"{logTag} Already added to stage.");
                return;
            }

            base.AddToStage();
        }

        /// <summary>
        /// Last IME composition text sent to the page; starting empty means nothing is sent until
        /// composing begins.
        /// </summary>
        private string lastCompositionString = "";
        public override void OnUpdate()
        {
            // Polled every frame so composition changes reach the page without an input event.
            UpdateIDECompositionString();
        }

        public override void RemoveFromStage()
        {
            Debug.Log($"{logTag} Remove element: {name}");
            // Restores any muted live volume and stops a mobile recording after the base removal.
            base.RemoveFromStage();
            ResetAudioRecord();
        }

        public override void Dispose()
        {
            Debug.Log($"{logTag} Dispose element: {name}");
            base.Dispose();
            ResetAudioRecord();
        }

        /// <summary>
        /// Parameters are added only when a MortonLearningProxy is available; otherwise the value
        /// already in mH5UrlWithParameters is returned. Students also get the app version and a
        /// code query value, teachers in a live course get teacherId, and live courses add the live
        /// id, name, type and replay flag.
        /// </summary>
        protected override async FSTask<string> BuildURL()
        {
            var h5Url = owner.h5Url;
            var codeParamName = "code";
            var learningProxy = player?.GetLearningProxy() as MortonLearningProxy;
            if (learningProxy != null)
            {
                var userToken = learningProxy.AppProxyHandle.AccessToken;
                var fakeUserId = learningProxy.AppProxyHandle.UserId;
                var classID = learningProxy.ClassId;
                var subjectId = learningProxy.AppProxyHandle.GetLearningSubjectId();
                var olapSourceId = learningProxy.ChapterId;
                var unitIds = learningProxy.UnitId;
                var tagID = learningProxy.CurrentNodeId;

                var codeValue = "";
                var businessKey = "";
                var h5BusinessKey = "&businessKey=" + businessKey;

                var h5ParamString = $"classId={classID}" +
                                    $"&userId={fakeUserId}" +
                                    $"&nodeId={tagID}" +
                                    $"&chapterId={olapSourceId}" +
                                    h5BusinessKey +
                                    $"&parentSourceId={tagID}" +
                                    $"&referClient={AppProxy.AppID}";
                // Version is added only for students.
                if (learningProxy.AppProxyHandle.isStudent)
                {
                    h5ParamString = h5ParamString + $"&version={UnityEngine.Application.version}";
                }

                if (learningProxy.AppProxyHandle.isStudent)
                {
                    // A missing code or failed request shows a message box and the URL is built
                    // without the code parameter instead of failing.
                    var codeResult = await WebAPI.Instance.GetCodeByToken(userToken);
                    if (codeResult != null && codeResult.ContainsKey(codeParamName))
                    {
                        codeValue = codeResult.ReadString(codeParamName, "");
                        var interfaceParameter = $"&{codeParamName}={codeValue}";
                        h5ParamString = h5ParamString + interfaceParameter;
                    }
                    else
                    {
                        await UIModule.MsgBox("错误", "获取code失败!", MsgBoxType.Info);
                    }
                }

                if (AppModule.IsInLiveCourse)
                {
                    var liveClassInfo = learningProxy.AppProxyHandle.CurLiveClassInfo;
                    var liveId = liveClassInfo?.liveId ?? "";
                    var liveName = liveClassInfo?.liveName ?? "";
                    // Replay is true when the live status is Finish, so a finished live class
                    // opens in replay mode.
                    if (liveClassInfo != null)
                    {
                        h5ParamString += $"&liveId={liveId}&liveName={liveName}";
                        var btype = (int)liveClassInfo.btype;
                        var isReplay = liveClassInfo.status == eLiveStatus.Finish;
                        h5ParamString += $"&liveBType={btype}&isReplay={isReplay}";
                    }

                    if (!learningProxy.AppProxyHandle.isStudent)
                    {
                        h5ParamString += $"&teacherId={fakeUserId}";
                    }
                }

                // Joins with '&' when the page address already has a query string and with '?'
                // otherwise; "page?a=1" becomes "page?a=1&classId=…", "page" becomes
                // "page?classId=…".
                mH5UrlWithParameters = owner.h5Url.Contains("?")
                    ? owner.h5Url + "&" + h5ParamString
                    : owner.h5Url + "?" + h5ParamString;
            }

            Debug.Log($"[AIGCH5 Element] BuildURL={h5Url}\r\nTargetUrl={mH5UrlWithParameters}");
            return mH5UrlWithParameters;
        }

        protected override string GetScriptContext()
        {
            // The page calls these globals; each forwards to a __ function that OnPageLoaded
            // registers, so this script must run before the page uses them. SendMessageToU3d
            // URI-encodes its value before passing it on.
            return @"window.SendMessageToU3d=function(key, value) {
    var encodeValue = encodeURIComponent(value)
    var jsonData = {
        key : key,
        value : encodeValue
    };
    __OnH5Msg(jsonData);
};
window.CloseIframe=function(manual, loaded) {
    var obj = {
        isManual : manual,
        isPageLoaded : loaded
    };
    __H5ElementClose(obj);
};
window.OnIframeLoad=function() {
  __H5ElementLoaded({});
};";
        }

        protected override void OnPageLoaded(string url, bool shouldShowClose)
        {
            Debug.Log($"[AIGCH5 Element] {url} page loaded");
            // Guards against a second load event running the injection and registration again.
            if (IsPageLoaded)
            {
                Debug.Log($"[AIGCH5 Element] page already loaded. skip.");
                return;
            }

            // The script is evaluated before the callbacks are registered, and the platform and
            // port are sent even when the page shows the error state.
            mBrowser.EvaluateJavaScript(GetScriptContext());
            mBrowser.RegisterFunctionEx("__H5ElementClose", OnH5ElementClose);
            mBrowser.RegisterFunctionEx("__H5ElementLoaded", OnH5ElementLoaded);
            mBrowser.RegisterFunctionEx("__OnH5Msg", OnH5Msg);

            SetPlatform();
            SetAudioServicePort(PythonWebServer.Instance.Port);

            // An error page stops here so the success state, notification and course data are not
            // sent; the retry button handles recovery.
            if (mStateCtrl.selectedPage == "error")
            {
                Debug.Log($"{logTag} {url} page in error, click retry button");
                return;
            }
            OnH5ElementLoaded(new JsonData());
            IsPageError = false;
            mStateCtrl.SetSelectedPage("success");
            MoveOutBrowser(true);

            VeryFacade.Instance.SendNotification("EVENT_H5ELEMENT_SHOW");
            SendMortonData2AIGC();
            CodeCommonH5DevInfo.MortonH5ReportDeviceInfo(mBrowser, isIframeMode);
        }

        /// <summary>
        /// Sends the current course context to the page as base64 JSON under "setMotronData".
        /// Missing unit fields default to 0, and unitContentType defaults to "SOFT_PROJECT".
        /// </summary>
        private void SendMortonData2AIGC()
        {
            var proxy = player?.GetLearningProxy() as MortonLearningProxy ;
            var app = proxy?.AppProxyHandle;
            if (app == null)
            {
                VeryFacade.Instance.ShowHint("AIGC数据传递失败：无法获取AppProxy!");
                return;
            }

            var unit = app.GetLearningUnit();
            var mortonProxy = proxy;
            var jsonData = new JsonData
            {
                ["subjectId"] = app.GetLearningSubjectId(),
                ["courseCategoryId"] = unit?.categoryId ?? 0,
                ["classId"] = unit?.classId ?? 0,
                ["templateId"] = unit?.templateId ?? 0,
                ["unitId"] = unit?.unitId ?? 0,
                ["unitSequence"] = unit?.sequence ?? 0,
                ["nodeId"] = mortonProxy.CurrentNodeId,
                ["sceneId"] = mortonProxy.CurrentSceneId,
                ["chapterId"] = mortonProxy.ChapterId,
                ["unitContentType"] = unit?.unitContentType ?? "SOFT_PROJECT",
                ["unitShowType"] = unit?.unitShowType ?? 0,
                ["unitContentSubjectIdTag"] = unit?.unitContentSubjectIdTag ?? 0,
                ["courseId"] = unit?.levelId ?? 0,
                ["courseLevel"] = unit?.courseLevel ?? 0,
                ["questionId"] = 0,
                ["calculusKey"] = "" 
            };
            
            if(aigcOwner.codeTemplateConfigs != null)
            {
                jsonData["codeTemplateConfigs"] = aigcOwner.codeTemplateConfigs;
            }
            
            // In a live course the ids come from the app's live course fields, and the unit-based
            // fields are replaced only when live unit data exists.
            if(app.isInLiveCourse)
            {
                // 如果是直播课中，需要去取直播的数据
                unit = app.GetLiveCourseLearningUnitData().Item1;
                var detailInfo = unit?.detailInfo?.GetChapter(app.liveCourseChapterId);
                
                jsonData["subjectId"] = app.liveCourseSubjectId;
                jsonData["classId"] = app.liveCourseClassId;
                jsonData["templateId"] = app.liveCourseTemplateId;
                jsonData["courseId"] = app.liveCourseLevelId;
                jsonData["unitId"] = app.liveCourseUnitId;
                jsonData["chapterId"] = app.liveCourseChapterId;
                
                if (unit != null)
                {
                    jsonData["courseLevel"] = unit.courseLevel;
                    jsonData["unitSequence"] = unit.sequence;
                    jsonData["courseCategoryId"] = unit.categoryId;
                    jsonData["unitContentType"] = unit.unitContentType;
                    jsonData["unitShowType"] = unit.unitShowType;
                    jsonData["unitContentSubjectIdTag"] = unit.unitContentSubjectIdTag;
                }
            }
            // Base64 keeps the JSON free of quotes so it can be embedded in the JS string literal
            // built by SendMessageToJs.
            var base64Json = Base64Decoder.Base64Encode(jsonData.ToJson());
            SendMessageToJs("setMotronData", base64Json);
        }

        private void OnH5Msg(JsonData data)
        {
            var key = data.ReadString("key", "");
            // The value is passed through DecodeBase64 and then parsed as JSON, so every key
            // handled below receives a parsed object.
            var jsonString = DecodeBase64(data.ReadString("value", ""));
            Debug.Log($"[AIGCH5 Element] [js 2 u3d] key: {key}, value: {jsonString}, {data.ToJson()}");
            JsonData jsonData = JsonMapper.ToObject(jsonString);

            switch (key)
            {
                case answering:
                    aigcOwner?.OnAnsering(jsonData);
                    break;
                case submit:
                    aigcOwner?.OnSubmit(jsonData);
                    break;
                case startRecord:
                    // The live stream is muted before the microphone starts and restored after it
                    // stops, so the stream is not picked up by the recording.
                    SetLiveAudioEnable(false);
                    H5MicrophoneRecordHelper.StartRecord(mBrowser, jsonData, false);
                    break;
                case stopRecord:
                    SetLiveAudioEnable(true);
                    H5MicrophoneRecordHelper.StopRecord(mBrowser, jsonData);
                    break;
                case updateEditorCursorPos:
                    UpdateShuRuFaPos(mBrowser, jsonData);
                    break;
                case editorFocus:
                    // Focusing the page editor turns on IME composition so
                    // UpdateIDECompositionString has text to forward.
                    Input.imeCompositionMode = IMECompositionMode.On;
                    break;
                case "SetParam":
                    // The raw JSON string is always broadcast; the h5.param event fires only when
                    // the rule proxy has an activated node that produces that variable.
                    VeryFacade.Instance.SendNotification("EVT_GENE_SET_PARAM", jsonString);
                    var ruleProxy = VeryFacade.Instance.RetrieveProxy("RuleProxy") as RuleProxy;
                    if (ruleProxy != null && ruleProxy.IsNodeActivated && ruleProxy.ShouldProduceVarIncludingFired("h5.param"))
                    {
                        Debug.Log("[AIGCH5 Element] h5.param=" + jsonString);
                        EventManager.FireEvent("h5.param", jsonString);
                    }

                    break;
                default:
                    Debug.LogError($"[AIGCH5 Element] Receive invalid key: {key}, value: {jsonString}, {data.ToJson()}");
                    break;
            }
        }

        /// <summary>
        /// Builds a call to window.SendMessageToJs on the page. With a value it passes two string
        /// arguments, and without one only the key; an empty key sends nothing.
        /// </summary>
        private void SendMessageToJs(string key, string base64Value = null)
        {
            if (string.IsNullOrEmpty(key)) return;
            var code = !string.IsNullOrEmpty(base64Value)
                ? $"window.SendMessageToJs(\"{key}\", \"{base64Value}\")"
                : $"window.SendMessageToJs(\"{key}\")";

            Debug.Log($"{logTag} [u3d 2 js] execute code: {code}. browser is null: {mBrowser == null}");
            mBrowser?.EvaluateJavaScript(code);
        }
        
        // [编辑器] 更新输入法坐标
        private void UpdateShuRuFaPos(EmbeddedBrowser eb, JsonData jsonData)
        {
            // x and y are read as doubles and treated as fractions of the web view size.
            var x = (float)(double)jsonData["x"];
            var y = (float)(double)jsonData["y"];

            // Converts the fractions to coordinates centred on the view before making them global;
            // with width 800 and x 0.25 the local x is 200 - 400 = -200.
            Vector2 uiPos = mWebView.LocalToGlobal(new Vector2(
                x * mWebView.width - mWebView.width / 2, 
                y * mWebView.height - mWebView.height / 2));
            Input.compositionCursorPos = uiPos;
        }

        private void SetAudioServicePort(int port)
        {
            // The port is sent as base64 text, like every other value passed through
            // SendMessageToJs.
            var message = Base64Decoder.Base64Encode(port.ToString());
            SendMessageToJs("audioServicePort", message);
        }

        private void SetPlatform()
        {
            var platform = "unknown";
            platform = "pc";

            var code = "window.platform = \"" + platform + "\"";
            mBrowser?.EvaluateJavaScript(code);
        }

        /// <summary>
        /// Only acts for students in a live course. Disabling saves the current volume and mutes
        /// it; enabling restores the saved volume and clears it.
        /// </summary>
        private void SetLiveAudioEnable(bool enable)
        {
            var isLiveCourse = AppModule.IsInLiveCourse;
            if (!isLiveCourse) return;

            var app = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            if (app.isStudent)
            {
                if(!enable)
                {
                    // A start without a stop keeps the earlier saved volume unless it was 0; saved
                    // 60 stays 60, saved 0 is replaced by the current sound.
                    if(prevLiveVolume.HasValue)
                    {
                        Debug.LogError($"{logTag} Previous record is not finished. prevLiveVolume: {prevLiveVolume.Value}");
                        prevLiveVolume = prevLiveVolume.Value > 0 ? prevLiveVolume.Value : LivePlayerManager.Instance.CurSound;
                    }
                    else
                    {
                        prevLiveVolume = LivePlayerManager.Instance.CurSound;
                    }
                    
                    LivePlayerManager.Instance.AdjustVolume(0);
                }
                else if(prevLiveVolume.HasValue)
                {
                    LivePlayerManager.Instance.AdjustVolume(prevLiveVolume.Value);
                    prevLiveVolume = null;
                }
            }
        }

        private void ResetAudioRecord()
        {
            // Restores the volume only if a recording had muted it.
            if (prevLiveVolume.HasValue)
            {
                SetLiveAudioEnable(true);
            }

            // On Android and iPhone the recording is stopped with interrupted set, so the page is
            // told it was cut off.
            if (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                var eventData = new JsonData
                {
                    ["record"] = true,
                    ["interrupted"] = true
                };
                H5MicrophoneRecordHelper.StopRecord(mBrowser, eventData);
            }
        }

        public void SetBlur(bool isInputBlur)
        {
            // Ignored while the element is off stage, and the message is sent without a value.
            if (!IsOnStage) return;
            var method = isInputBlur ? "inputBlur" : "windowBlur";
            SendMessageToJs(method);
        }

        public void OnServicePortChanged(int port)
        {
            Debug.Log($"{logTag} On service port changed. element: {name}, port: {port}");
            SetAudioServicePort(port);
        }

        public override void OnApplicationPaused(bool paused)
        {
            // Only a pause on mobile stops recording; resuming does nothing here.
            if (paused && (UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer))
            {
                var eventData = new JsonData
                {
                    ["record"] = true,
                    ["interrupted"] = true
                };
                H5MicrophoneRecordHelper.StopRecord(mBrowser, eventData);
            }
        }

        BaseInput input
        {
            get
            {
                // Uses the current input module's BaseInput when an event system exists, and falls
                // back to UnityEngine.Input otherwise.
                if (EventSystem.current && EventSystem.current.currentInputModule)
                    return EventSystem.current.currentInputModule.input;
                return null;
            }
        }

        string compositionString
        {
            get
            {
                return input != null ? input.compositionString : Input.compositionString;
            }
        }

        private void UpdateIDECompositionString()
        {
            // Sends only on change. Clearing the composition sends an empty value, which
            // SendMessageToJs turns into a key-only call.
            if (compositionString != lastCompositionString)
            {
                string newStr = Base64Decoder.Base64Encode(compositionString);
                SendMessageToJs("InsertCompositionString", newStr);
                lastCompositionString = compositionString;
            }
        }
    }
}
