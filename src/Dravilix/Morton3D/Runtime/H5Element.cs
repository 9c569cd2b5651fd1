/*
 * Hosts a web page inside a FairyGUI component through an EmbeddedBrowser and bridges it with the
 * app. AddToStage builds the page URL from learner and course data, then creates or reloads the
 * browser and starts a timeout watcher while the component shows its loading page. When the page
 * reports it has loaded, OnPageLoaded injects a small JavaScript bridge and registers native
 * callbacks. OnIFrameH5Msg then dispatches page messages: close, loaded, rule parameters, the
 * level menu, and starting or stopping audio and video capture. Flags set by those messages make
 * OnUpdate stream microphone volume and camera frames back to the page. RemoveFromStage stops
 * capture and drops the browser; the public state flags let other code poll the outcome.
 */
using FairyGUI;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Runtime
{
    public class H5Element : GUIElement
    {
        /// <summary>
        /// Set true by the app close button, by a close message from the page, when no URL is
        /// configured, or when browser setup throws. Cleared at the start of each load and each
        /// retry.
        /// </summary>
        public bool IsClosed { get; protected set; }
        /// <summary>
        /// Starts true on every AddToStage and when the close button is clicked. A close message
        /// from the page overwrites it. TrackCloseEvent reads it to report "handle" or "automatic".
        /// </summary>
        public bool IsManual { get; protected set; }
        /// <summary>
        /// Becomes true only through the page's loaded callback, not when the browser's own
        /// OnPageLoaded fires. CheckTimeOut stops polling once it is true.
        /// </summary>
        public bool IsPageLoaded { get; protected set; }
        /// <summary>
        /// False whenever the FairyGUI object is gone.
        /// </summary>
        public bool IsOnStage => go != null && go.onStage;
        /// <summary>
        /// Set by the browser error callback or by the 30-second timeout. Together with
        /// IsPageLoaded it ends the CheckTimeOut loop.
        /// </summary>
        public bool IsPageError { get; protected set; }

        protected virtual string LogTag => "[H5Element]";

        /// <summary>
        /// Looks up the child components by name: state controller, webView image, close and retry
        /// buttons, and error text "n42". iframe mode is computed only here from owner.h5Url, so
        /// the mode cannot change later for this instance.
        /// </summary>
        public H5Element(Morton3D.Player.Config.SoH5 owner, Morton3D.Player.IPlayer player) : base(UIPackage.CreateObject("Morton", "H5Element"))
        {
            this.player = player;
            this.owner = owner;
            this.mStateCtrl = go.asCom.GetController("state");
            this.mWebView = go.asCom.GetChild("webView").asImage;
            this.mCloseButton = go.asCom.GetChild("btnClose");
            // onClick.Set replaces any listener already on the button instead of adding another
            // one.
            this.go.asCom.GetChild("netError").asCom.GetChild("btn_retry").onClick.Set(OnRetryButtonClicked);
            this.go.asCom.GetChild("btnClose").onClick.Set(OnCloseButtonClicked);
            this.mErrorText = go.asCom.GetChild("netError").asCom.GetChild("n42").asTextField;
            this.layer = 2;
            
            // The query key "iframe" is looked up; see IsIframMode for how its value maps to the
            // mode.
            isIframeMode = IsIframMode("iframe");
            Log.Info($"{LogTag} isIframeMode={isIframeMode}");
        }

        /// <summary>
        /// These are the "key" values the page sends through __OnIFrameH5Msg. "SetParam" is matched
        /// as a literal in the same switch.
        /// </summary>
        private const string startRecordAudio = "startRecordAudio";
        private const string stopRecordAudio = "stopRecordAudio";
        private const string startRecordVideo = "startRecordVideo";
        private const string stopRecordVideo = "stopRecordVideo";
        private const string pageLoaded = "PageLoaded";
        private const string h5Closed = "H5Closed";
        private const string openSelectLevel = "openSelectLevel";

        protected IPlayer player;
        protected SoH5 owner;
        /// <summary>
        /// This is the owner URL with the learner query appended, and it is passed to
        /// window.SetIframeUrl once the page has loaded. Without a learning proxy it keeps its
        /// previous value.
        /// </summary>
        protected string mH5UrlWithParameters;
        protected GImage mWebView;
        /// <summary>
        /// RemoveFromStage hides and nulls this field, so the first AddToStage after a removal
        /// creates a new browser. Retry reuses whatever instance is current.
        /// </summary>
        protected EmbeddedBrowser mBrowser;

        /// <summary>
        /// Switched between the "loading", "error" and "success" pages.
        /// </summary>
        protected Controller mStateCtrl;

        private GTextField mErrorText;
        private GObject mCloseButton;
        /// <summary>
        /// These two flags gate the streaming in OnUpdate. Page messages, the camera start
        /// callbacks and RemoveFromStage turn them on and off.
        /// </summary>
        private bool mRequiresVideo;
        private bool mRequiresAudio;
        /// <summary>
        /// When true, frames come from WebCamCaptureService instead of the live player's camera.
        /// The webcam must then be stopped on stopRecordVideo or removal.
        /// </summary>
        private bool mUseNativeCamera;

        protected bool isIframeMode;
        
        /// <summary>
        /// The accumulator is reset to 0 rather than reduced, so leftover time is dropped. At 50
        /// fps (0.02 s per frame) it passes the threshold on every 4th frame, giving 12.5 sends per
        /// second.
        /// </summary>
        private const float VideoCommitInterval = 0.06666667f; // ~15fps，含 JPEG base64 + JS 评估开销
        private float mAccumulatedVideoTime;

        private const float AudioCommitInterval = 0.06666667f;
        private float mAccumulatedAudioTime;

        /// <summary>
        /// Guards AddToStage and RemoveFromStage against repeated calls. The async camera code also
        /// checks it to drop work that finishes after removal.
        /// </summary>
        protected bool addedToStage { get; private set; }

        /// <summary>
        /// The browser receives input only when mLogicInputEnabled is true and the level menu is
        /// not open. AddToStage resets both values.
        /// </summary>
        private bool mIsShowingSceneMenu;
        private bool mLogicInputEnabled;
        public bool IsWaitCapture;
        /// <summary>
        /// This is async void, so callers cannot await it. addedToStage is set before the BuildURL
        /// await, so a second call made during the await returns at the guard.
        /// </summary>
        public override async void AddToStage()
        {
            if (addedToStage)
                return;

            // RemoveFromStage restores this to Auto.
            Input.imeCompositionMode = IMECompositionMode.On;

            mIsShowingSceneMenu = false;
            mLogicInputEnabled = true;

            base.AddToStage();
            // In windowed live mode the element copies the size and position of the teacher live
            // screen subwindow.
            if (owner.liveOpenInWindow)
            {
                var targetUI = UIModule.SubwindowTeacherLiveScreen;
                if (targetUI != null)
                {
                    go.SetSize(targetUI.width,targetUI.height);
                    go.position = targetUI.position;
                    VeryFacade.Instance.SendNotification("EVT_LIVE_COURSE_SET_LIVE_VIEW_VISIABLE", true);
                    if (AppDefines.IsTesting)
                    {
                        Debug.Log($"[[{nameof(SoH5)}]] set window h5. pos: {go.position}  size: {go.size}");
                    }
                }
                else
                {
                    Debug.LogError($"[{nameof(SoH5)}]AddToStage error. targetUI is null!");
                }
            }
           
            // This must run before addedToStage is set, because TrackShowEvent returns early once
            // the flag is true.
            TrackShowEvent();
            addedToStage = true;
            IsManual = true;
            
            // 只针对 iPad Air3 和 iPad Air5 webgl 不用 safari 崩溃
            if (DeviceInfo.LowMemoryDevice && Application.platform == RuntimePlatform.WebGLPlayer)
            {
                // RemoveFromStage drops the resolution back to 0.75 on the same devices.
                Utils.SetResolution(1);   
            }
            // By this point addedToStage is already true, so a later RemoveFromStage still runs
            // its teardown with no browser.
            if (string.IsNullOrEmpty(owner.h5Url))
            {
                IsClosed = true;
                Debug.LogError($"[{nameof(SoH5)}]AddToStage error. url is not configured!");
                return;
            }
            
            var proxy = player?.GetLearningProxy() as MortonLearningProxy;
            bool isLive = AppModule.IsInLiveCourse;
            var isLiveRecord = isLive && proxy?.AppProxyHandle?.CurLiveClassInfo?.IsRecord == true;
            // Outside a live class the button shows. Inside a live class it shows only for
            // recorded playback. For example, a live non-recorded class gives !true || false,
            // which is false.
            var shouldShowClose = !isLive || isLiveRecord;
            mCloseButton.visible = shouldShowClose;
            
            mErrorText.text = "加载网页失败\r\n请检查网络后重试";
            // The default error text is replaced when the current scene's subPageType matches this
            // literal.
            if (player != null && player.Course.currentScene != null && player.Course.currentScene.subPageType == "H5浏览器游戏")
            {
                mErrorText.text = "题目加载失败";
            }
            // In iframe mode this returns the wrapper page URL. Otherwise it returns the full
            // parameterised URL.
            string url = await BuildURL();
            try
            {
                IsClosed = false;
                IsPageError = false;
                IsPageLoaded = false;

                // The image stays transparent until OnH5ElementLoaded reveals it.
                mStateCtrl.SetSelectedPage("loading");
                MoveOutBrowser(true);
                // Started without awaiting. It polls every frame until the page loads or errors.
                CheckTimeOut(url);
                if (mBrowser == null)
                {
                    Debug.Log($"[{nameof(SoH5)}]{MaskToken(url)} create page");
                    // The callbacks below capture this call's url and shouldShowClose. Retry
                    // reloads through the same browser, so they keep these values.
                    mBrowser = EmbeddedBrowser.Create(url, mWebView, false,false, false);
                    mBrowser.OnPageLoaded = () =>
                    {
                        OnPageLoaded(url, shouldShowClose);
                    };
                    mBrowser.OnPageError = () =>
                    {
                        Debug.Log($"[{nameof(SoH5)}]{MaskToken(url)} page load failed!");
                        IsPageError = true;
                        mStateCtrl.SetSelectedPage("error");
                        MoveOutBrowser(true);
                    };
                }
                else
                {
                    // This path runs when a browser still exists, which is the case after a Retry
                    // or when no removal happened in between.
                    mBrowser.LoadURL(url, true);
                }
            }
            catch (Exception e)
            {
                Debug.Log($"[{nameof(SoH5)}]{MaskToken(url)} load failed, error={e}");
                IsClosed = true;
            }
        }

        /// <summary>
        /// The order matters: TrackCloseEvent needs addedToStage still true to send its event, and
        /// it clears the flag itself. The "end" event is fired even when the page never loaded.
        /// </summary>
        public override void RemoveFromStage()
        {
            if (!addedToStage)
                return;

            Input.imeCompositionMode = IMECompositionMode.Auto;

            TrackCloseEvent();
            FireH5Event("end");

            addedToStage = false;
            mRequiresAudio = false;
            mRequiresVideo = false;
            
            if (mUseNativeCamera)
            {
                WebCamCaptureService.Instance.StopWebCam();
                mUseNativeCamera = false;
            }
            
            // Called on every removal, with null options, whether or not recording was started.
            H5MicrophoneRecordHelper.StopRecordIFrame(mBrowser, null);
            
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                AudioModule.ReSetFmodAudio();
                if (DeviceInfo.LowMemoryDevice)
                {
                    Utils.SetResolution(0.75f);
                }
            }

            // Only the reference is dropped here after hiding; the next AddToStage builds a new
            // browser.
            if (mBrowser != null)
            {
                mBrowser.Hide();
                mBrowser = null;
            }

            base.RemoveFromStage();
        }

        public override void Dispose()
        {
            // This is a no-op if the element was never added or was already removed.
            RemoveFromStage();
            base.Dispose();
        }

        public override void OnUpdate()
        {
            // Both streams are sent through the bridge function chosen by mode:
            // U3dSendMessageToIframe in iframe mode, SendMessageToJs otherwise.
            if (mBrowser != null)
            {
                if (mRequiresAudio)
                {
                    mAccumulatedAudioTime += Time.deltaTime;
                    if (mAccumulatedAudioTime >= AudioCommitInterval)
                    {
                        mAccumulatedAudioTime = 0;

                        JsonData pngDataTJson = new JsonData();
                        // The cast truncates toward zero, so a volume of 37.8 becomes 37 and is
                        // sent as {"volume":37}, base64-encoded.
                        int wyValue = (int)MicrophoneRecorder.Instance.GetCurrentVolume();
                        pngDataTJson["volume"] = wyValue;
                        var pngDataTJsonStr = pngDataTJson.ToJson();
                        var bytesGKJson = Encoding.UTF8.GetBytes(pngDataTJsonStr);
                        var uStrppJson = Convert.ToBase64String(bytesGKJson);
                        var commonSendFoo = isIframeMode ? "window.U3dSendMessageToIframe" : "window.SendMessageToJs";
                        var commonSendValue = $"{commonSendFoo}(\"commitAudioData\", \"{uStrppJson}\")";
                        mBrowser?.EvaluateJavaScript(commonSendValue, null, false);
                    }
                }

                if (mRequiresVideo)
                {
                    mAccumulatedVideoTime += Time.deltaTime;
                    if (mAccumulatedVideoTime >= VideoCommitInterval)
                    {
                        mAccumulatedVideoTime = 0;

                        // Native capture returns JPEG bytes at quality 90, despite the variable
                        // name. In a live class the frames come from the live player camera
                        // instead.
                        byte[] pngData = mUseNativeCamera
                            ? WebCamCaptureService.Instance.CaptureJPGImage(90, 0, 0, false, false)
                            : LivePlayerManager.Instance.GetSelfCameraTextureData();
                        // A null frame is skipped, but the timer was already reset, so the next
                        // try waits a full interval.
                        if(pngData != null)
                        {
                            var base64 = Convert.ToBase64String(pngData);
                            var commonSendFoo = isIframeMode ? "window.U3dSendMessageToIframe" : "window.SendMessageToJs";
                            var commonSendValue = $"{commonSendFoo}(\"commitVideoData\", \"{base64}\")";
                            mBrowser?.EvaluateJavaScript(commonSendValue, null, false);
                        }        
                    }
                }
            }
        }

        public void SetIsClosed(bool isClosed)
        {
            IsClosed = isClosed;
        }

        /// <summary>
        /// Re-adding a child to its own parent moves it to the end of the child list, which draws
        /// it above its siblings.
        /// </summary>
        public void MoveToFront()
        {
            if (go == null || go.parent == null)
                return;

            go.parent.AddChild(go);
        }

        /// <summary>
        /// When the element is not on stage the request is discarded, not stored. For example,
        /// enable=true while the level menu is open stores true, but the browser stays disabled
        /// until ShowSceneMenuAsync's finally block re-applies the state.
        /// </summary>
        public void SetEnableInput(bool enable)
        {
            if (!IsOnStage)
                return;

            // 保存逻辑状态
            mLogicInputEnabled = enable;

            Debug.Log($"[{nameof(SoH5)}] SetEnableInput: {mLogicInputEnabled}, sceneMenu={mIsShowingSceneMenu}");

            mBrowser?.SetInputEnabled(mLogicInputEnabled && !mIsShowingSceneMenu);
        }

        /// <summary>
        /// Timestamps are in whole seconds and checked once per frame. Setting IsPageError ends the
        /// loop, so the timeout branch runs at most once.
        /// </summary>
        private async void CheckTimeOut(string url)
        {
            long checkTimeOut = TimeUtil.GetTimestampSecond();
            int timeout = 30;
            while (!IsPageLoaded && !IsPageError)
            {
                if (TimeUtil.GetTimestampSecond() - checkTimeOut >= timeout)
                {
                    Debug.Log($"[{nameof(SoH5)}]{MaskToken(url)} page load timeout!");
                    mStateCtrl.SetSelectedPage("error");
                    IsPageError = true;
                    MoveOutBrowser(true);
                }

                await new WaitForEndOfFrame().AsTask();
            }
        }

        public void MoveOutBrowser(bool moveOut)
        {
            // Hides the image the browser renders into by making it fully transparent, without
            // destroying anything.
            mWebView.alpha = moveOut ? 0 : 1;
        }

        /// <summary>
        /// Does nothing when no browser exists.
        /// </summary>
        public void SetWebviewAlpha(float alpha)
        {
            if (mBrowser != null)
            {
                mBrowser.SetWebViewVisibleAlpha(alpha);
            }
        }


        public static string GetIFrameURL(string url)
        {
            string hostPattern = @"^(?:[^:/?#]+://)?[^/?#]*";
            string fileName = WebAPI.IsTesting ? "iframetest.html" : "iframe.html";
            
            Match hostMatch = Regex.Match(url, hostPattern);
            if (hostMatch.Success)
            {
                // 可能没有完整的URL，只包含域名
                return $"{hostMatch.Value}/{fileName}?tick={Environment.TickCount}";
            }
            
            string last = Path.GetFileName(url);
            if (last.Contains("."))
            {
                return url.Replace(last, $"{fileName}?tick={Environment.TickCount}");
            }
            else if(url.Contains("?"))
            {
                string lastTwo = url.Substring(0, url.IndexOf("?"));
                return $"{lastTwo}/{fileName}?tick={Environment.TickCount}";
            }
            return $"{url}/{fileName}?tick={Environment.TickCount}";
        }

        /// <summary>
        /// Without an "iframe" query parameter the result is true. When the parameter is present,
        /// only the exact value "1" gives true: "?iframe=0" gives false, "&amp;iframe=1" gives
        /// true. The key must follow "?" or "&amp;".
        /// </summary>
        private bool IsIframMode(string key)
        {
            bool isIframe = true;
            Match match = Regex.Match(owner.h5Url ?? "", $@"(?:\?|&){key}=([^&]*)");
            if (match.Success)
            {
                string value = match.Groups[1].Value;
                isIframe = value.Equals("1");
            }
            return isIframe;
        }

        /// <summary>
        /// Replaces the value of every "token=" up to the next "&amp;", also when it ends a longer
        /// name. For example, "?token=abc&amp;userId=5" becomes "?token=***&amp;userId=5".
        /// </summary>
        private static string MaskToken(string url)
        {
            return string.IsNullOrEmpty(url) ? url : Regex.Replace(url, @"(token=)[^&]*", "$1***");
        }
        
        /// <summary>
        /// Both variants define CloseIframe and OnIframeLoad, plus a sender named
        /// IframeSendMessageToU3d in iframe mode and SendMessageToU3d otherwise. These call the
        /// native functions registered in OnPageLoaded. The sender URI-encodes its value, and
        /// DecodeBase64 reverses that before base64-decoding, so pages must send base64 text.
        /// Braces are doubled because this is an interpolated verbatim string.
        /// </summary>
        protected virtual string GetScriptContext()
        {
            var scriptContext = isIframeMode 
                ? $@"window.CloseIframe=function(manual, loaded) {{
    var obj = {{
        isManual : manual,
        isPageLoaded : loaded
    }};
    __H5ElementClose(obj);
}};
window.OnIframeLoad=function() {{
  __H5ElementLoaded({{}});
}};
window.IframeSendMessageToU3d = function(key, value) {{
                    if (typeof(value) == 'undefined') {{
                        value = '';
                    }}

                    var encodeValue = encodeURIComponent(value);
                    var jsonData = {{
                        key : key,
                        value : encodeValue
                    }};
                    __OnIFrameH5Msg(jsonData);
                }}"
                : $@"window.CloseIframe=function(manual, loaded) {{
    var obj = {{
        isManual : manual,
        isPageLoaded : loaded
    }};
    __H5ElementClose(obj);
}};
window.OnIframeLoad=function() {{
  __H5ElementLoaded({{}});
}};
window.SendMessageToU3d = function(key, value) {{
                    if (typeof(value) == 'undefined') {{
                        value = '';
                    }}

                    var encodeValue = encodeURIComponent(value);
                    var jsonData = {{
                        key : key,
                        value : encodeValue
                    }};
                    __OnIFrameH5Msg(jsonData);
                }}";

            return scriptContext;
        }
        
        /// <summary>
        /// Without a learning proxy, the owner URL is returned unchanged in iframe mode. In the
        /// other mode the previous mH5UrlWithParameters is returned.
        /// </summary>
        protected virtual async FSTask<string> BuildURL()
        {
            var url = owner.h5Url;
            var proxy = player?.GetLearningProxy() as MortonLearningProxy;
            if (proxy != null)
            {
                var accessToken = proxy.AppProxyHandle.AccessToken;
                var userId = proxy.AppProxyHandle.UserId;
                var classId = proxy.ClassId;
                
                // 学段。调用学生侧b端提供的api<getLearningSubject> 返回属于1：小学，2：初中，3：高中，4：大学
                // 学段。线上版小初高固定对应学段是1，2，3,通过SubjectID（28，29，30）来区分
                int subjectId = proxy.AppProxyHandle.GetLearningSubjectId();// 以前是写死的，现在修改成赋值
                
                int unitId = proxy.UnitId;
                int nodeId = proxy.CurrentNodeId;
                // In iframe mode only the loaded address becomes the wrapper page. The parameters
                // below are still appended to owner.h5Url.
                if (isIframeMode)
                {
                    url = GetIFrameURL(url);
                }
                // This produces, for example,
                // token=T&userId=U&classId=C&subjectId=S&unitId=N1&nodeId=N2, with values taken
                // from the proxy.
                var paramete = $"token={accessToken}&userId={userId}&classId={classId}" +
                               $"&subjectId={subjectId}&unitId={unitId}&nodeId={nodeId}";
                
                // 增加优先联线
                int isPriority = proxy.AppProxyHandle?.GetLinkPriority() ?? 0;
                int isInCall = proxy.AppProxyHandle?.GetIsInCall() ?? 0;
                paramete += $"&isPriority={isPriority}&isInCall={isInCall}";

                //增加昵称和真实姓名
                if (proxy.AppProxyHandle.UserInfo != null)
                {
                    string childNickname=  proxy.AppProxyHandle.UserInfo.childNickname;
                    string nickname = proxy.AppProxyHandle.UserInfo.nickname; 
                    // EscapeDataString throws on null. In that case the catch keeps whatever
                    // values were reached, and a null name then interpolates as an empty string.
                    try {
                        // 分步编码（兼容中文/Emoji）
                        childNickname = Uri.EscapeDataString(childNickname);
                        nickname = Uri.EscapeDataString(nickname);
                    } catch (Exception e) {
                        HotLog.Debug($"{LogTag}Uri.EscapeDataString error={e}");
                    }
                    paramete += $"&nickName={childNickname}&realName={nickname}";
                    childNickname = null;
                    nickname = null;
                }


                // 11.22日增加，当在直播课上课的时候，需要增加直播Id
                if (AppModule.IsInLiveCourse)
                {
                    if (proxy.AppProxyHandle.CurLiveClassInfo != null)
                    {
                        paramete += $"&liveId={proxy.AppProxyHandle.CurLiveClassInfo.liveId}";
                    }

                    // Non-students in a live class also send their own user id as teacherId.
                    if (!proxy.AppProxyHandle.isStudent)
                    {
                        paramete += $"&teacherId={userId}";
                    }
                }
                

                // The separator follows owner.h5Url, not the wrapper URL. A URL without "?" gets
                // "?token=...", and one already holding "?a=1" gets "&token=...".
                string lastCharacter = owner.h5Url.Contains("?") ?
                    "&" :
                    "?";
                mH5UrlWithParameters = owner.h5Url + lastCharacter + paramete;

                accessToken = null;
                paramete = null;
                lastCharacter = null;
            }
            Debug.Log($"[{nameof(SoH5)}]BuildURL={url}" +
                      $"TargetUrl={MaskToken(mH5UrlWithParameters)}");
            
            if (isIframeMode)
            {
                return url;
            }
            return mH5UrlWithParameters;
        }

        /// <summary>
        /// The bridge script is injected and the native functions registered before the error
        /// check, so a page that loads after a timeout still has a working bridge. It stays on the
        /// error page, though, until Retry. IsPageLoaded is not set here.
        /// </summary>
        protected virtual void OnPageLoaded(string url, bool shouldShowClose)
        {
            Debug.Log($"[{nameof(SoH5)}]{MaskToken(url)} page loaded");
            mBrowser.EvaluateJavaScript(GetScriptContext(), null, true);
            mBrowser.RegisterFunctionEx("__H5ElementClose", OnH5ElementClose);
            mBrowser.RegisterFunctionEx("__H5ElementLoaded", OnH5ElementLoaded);
            mBrowser.RegisterFunctionEx("__OnIFrameH5Msg", OnIFrameH5Msg);

            if (mStateCtrl.selectedPage == "error")
            {
                Debug.Log($"[{nameof(SoH5)}]{MaskToken(url)} page in error, click retry button");
                return;
            }

            IsPageError = false;
            
            // The full URL is placed inside a double-quoted JS string as is. The page must define
            // SetIframeUrl, ShowClose and HideClose.
            mBrowser.EvaluateJavaScript($"window.SetIframeUrl(\"{mH5UrlWithParameters}\");", result =>
            {
                Debug.Log($"[{nameof(SoH5)}]window.SetIframeUrl result, info={result}");
                if (shouldShowClose)
                {
                    mBrowser.EvaluateJavaScript($"window.ShowClose()", null, true);
                }
                else
                {
                    mBrowser.EvaluateJavaScript($"window.HideClose()", null, true);
                }
            }, true);
            VeryFacade.Instance.SendNotification("EVENT_H5ELEMENT_SHOW");
            CodeCommonH5DevInfo.MortonH5ReportDeviceInfo(mBrowser,isIframeMode);
        }
        
        /// <summary>
        /// Unlike AddToStage, this reuses the current browser and its original callbacks, including
        /// their captured shouldShowClose. A fresh timeout watcher starts for the new attempt.
        /// </summary>
        public virtual async void Retry()
        {
            IsClosed = false;
            IsPageError = false;
            IsPageLoaded = false;

            mStateCtrl.SetSelectedPage("loading");
            MoveOutBrowser(true);

            var url = await BuildURL();
            CheckTimeOut(url);
            mBrowser.LoadURL(url, true);
        }
        
        protected void OnRetryButtonClicked()
        {
            Debug.Log($"[{nameof(SoH5)}]OnRetryButtonClicked");
            Retry();
        }

        /// <summary>
        /// Only the flags change here; the element is not removed.
        /// </summary>
        protected void OnCloseButtonClicked()
        {
            Debug.Log($"[{nameof(SoH5)}]H5Element close from app");
            IsClosed = true;
            IsManual = true;
            IsPageLoaded = false;
        }

        /// <summary>
        /// This handles both the CloseIframe object and the outer PageLoaded/H5Closed message
        /// object. In both cases the flags are read from the top level of the data.
        /// </summary>
        protected void OnH5ElementClose(JsonData data)
        {
            var isManual = data.ReadBool("isManual");
            var isPageLoaded = data.ReadBool("isPageLoaded");
            Debug.Log($"[{nameof(SoH5)}]H5Element close from h5, element={name}, manual={isManual}, pageLoaded={isPageLoaded}");

            IsClosed = true;
            IsManual = isManual;
            IsPageLoaded = isPageLoaded;
        }

        /// <summary>
        /// Reveals the page unless AVGStage reports a mobile fade, in which case the image stays
        /// transparent. It also fires the rule "begin" event.
        /// </summary>
        protected async void OnH5ElementLoaded(JsonData data)
        {
            Debug.Log($"[{nameof(SoH5)}]H5Element is loaded, element={name}, pageLoaded=true, frame={Time.frameCount}");
            IsPageLoaded = true;
            IsPageError = false;
            mStateCtrl.SetSelectedPage("success");

            mAccumulatedVideoTime = 0;
            if (!AVGStage.Instance.IsMobileFading())
            {
                MoveOutBrowser(false);
            }
            FireH5Event("begin");
        }

        /// <summary>
        /// Does nothing until the RuleProxy exists and is loaded.
        /// </summary>
        private void FireH5Event(string value)
        {
            var ruleProxy = VeryFacade.Instance?.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy == null || !ruleProxy.IsLoaded)
                return;

            EventManager.FireEvent("h5.event", value);
            HotLog.Info($"{LogTag} h5.event=" + value);
        }

        /// <summary>
        /// The rule library must have an active node and must want the "h5.param" variable. One
        /// pair of surrounding quotes is stripped: "\"abc\"" becomes abc, while a lone quote
        /// character is kept as is.
        /// </summary>
        private void FireH5Param(string value)
        {
            var ruleProxy = VeryFacade.Instance?.RetrieveProxy("RuleProxy") as RuleProxy;
            if (ruleProxy == null || !ruleProxy.IsNodeActivated)
                return;

            if (!ruleProxy.ShouldProduceVarIncludingFired("h5.param"))
                return;

            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                value = value.Substring(1, value.Length - 2);

            // 调用内部规则库
            VeryFacade.Instance.SendNotification("EVT_GENE_SET_PARAM", value);

            HotLog.Info($"{LogTag} h5.param=" + value);
            EventManager.FireEvent("h5.param", value);
        }

        /// <summary>
        /// Sends only while the element is not yet marked as added.
        /// </summary>
        private void TrackShowEvent()
        {
            if (addedToStage)
                return;

            var properties = new Dictionary<string, object>();
            properties.Add("playUrl", owner.h5Url);
            properties.Add("node_object_id", owner.id);
            properties.Add("node_object_type", owner.type);

            VeryFacade.Instance.SendNotificationImmediately("coding_learning_H5_show", properties);
        }

        /// <summary>
        /// Clears addedToStage itself. Any caller that relies on the flag must therefore run first.
        /// </summary>
        private void TrackCloseEvent()
        {
            if (!addedToStage)
                return;

            addedToStage = false;

            var properties = new Dictionary<string, object>();
            properties.Add("playUrl", owner.h5Url);
            properties.Add("param_success", IsPageLoaded);
            properties.Add("close_method", IsManual ? "handle" : "automatic");
            properties.Add("node_object_id", owner.id);
            properties.Add("node_object_type", owner.type);

            VeryFacade.Instance.SendNotificationImmediately("coding_learning_H5_close", properties);
        }

        private void SetWindowSize()
        {
            if (!AppModule.IsInLiveCourse)
                return;
            
            if (!UIModule.IsSubWindowMode)
                return;
            
            SetSize(UIModule.SubwindowRoot.width, UIModule.SubwindowRoot.height);
        }

        public virtual void OnApplicationPaused(bool paused)
        {
            
        }

        /// <summary>
        /// Null or empty input returns "". Otherwise the value is URL-unescaped and padded to a
        /// multiple of 4 before decoding. A length of 10 needs (4-2)%4 = 2 '=' characters, and a
        /// length of 12 needs 0. Invalid base64 throws FormatException.
        /// </summary>
        protected string DecodeBase64(string base64)
        {
            // 检查输入是否为 null 或空字符串
            if (string.IsNullOrEmpty(base64))
            {
                return "";
            }
            // opti：根据合作方要求增加的编码。注意编码问题要与合作方确认
            Debug.Log($"{LogTag} UnEscapeURL base64: {base64}");
            base64 = UnityWebRequest.UnEscapeURL(base64);
            int paddingNeeded = (4 - base64.Length % 4) % 4;
            base64 = base64.PadRight(base64.Length + paddingNeeded, '=');
            Debug.Log($"{LogTag} Decode base64: {base64}");

            var bytes = Convert.FromBase64String(base64);
            var originalString = Encoding.UTF8.GetString(bytes);
            Debug.Log($"{LogTag} Decode original: {originalString}");
            return originalString;
        }
        
        /// <summary>
        /// The value is decoded before the switch, so a bad value drops the whole message, whatever
        /// its key, into the catch below. Page load and close messages pass the raw data object
        /// rather than the decoded value.
        /// </summary>
        private void OnIFrameH5Msg(JsonData data)
        {
            try
            {
                var key = data.ReadString("key");
                var value = DecodeBase64(data.ReadString("value"));
                Debug.Log($"{LogTag}OnIFrameH5Msg key: {key}, value: {value}, {data.ToJson()}");
                switch (key)
                {
                    case pageLoaded:
                        OnH5ElementLoaded(data);
                        break;
                    case h5Closed:
                        OnH5ElementClose(data);
                        break;
                    case "SetParam":
                        FireH5Param(value);
                        break;
                    case openSelectLevel:
                        ShowSceneMenuAsync();
                        break;
                    case startRecordAudio:
                        // The value must be JSON options. Setting the accumulator to the full
                        // interval makes the first volume send happen on the next update.
                        mRequiresAudio = H5MicrophoneRecordHelper.StartRecordIFrame(mBrowser, JsonMapper.ToObject(value));
                        mAccumulatedAudioTime = AudioCommitInterval;
                        break;
                    case stopRecordAudio:
                        mRequiresAudio = false;
                        H5MicrophoneRecordHelper.StopRecordIFrame(mBrowser, JsonMapper.ToObject(value));
                        break;
                    case startRecordVideo:
                        var proxyAudio = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                        // In a live class the frames come from the live stream's own camera. The
                        // reply code is 0 when the camera works and is not muted, 1001 when it is
                        // muted, and 1002 when it does not work. Outside a live class the native
                        // webcam path is used.
                        if (proxyAudio.isInLiveCourse)
                        {
                            JsonData jsonDataT = new JsonData();
                            bool videoMute = proxyAudio.SelfStudentData.VideoMute;
                            bool videoWork = proxyAudio.SelfStudentData.VideoWork;
                            mRequiresVideo = videoWork && !videoMute;
                            mAccumulatedVideoTime = VideoCommitInterval;
                            if (videoWork)
                            {
                                if (videoMute)
                                {
                                    jsonDataT["errCode"] = 1001;//videoMute true
                                    jsonDataT["msg"] = "摄像头关闭";
                                }
                                else
                                {
                                    jsonDataT["errCode"] = 0;//videoMute false
                                    jsonDataT["msg"] = "";
                                }
                            }
                            else
                            {
                                jsonDataT["errCode"] = 1002;//videoWork false
                                jsonDataT["msg"] = "摄像头没权限";
                            }
                            var pngDataTJson = LitJson.JsonMapper.ToJson(jsonDataT);
                            var bytesGKJson = System.Text.Encoding.UTF8.GetBytes(pngDataTJson);
                            var uStrppJson = Convert.ToBase64String(bytesGKJson);
                            var commonSendFoo = isIframeMode ? "window.U3dSendMessageToIframe" : "window.SendMessageToJs";
                            var commonSendValue = $"{commonSendFoo}(\"startRecordVideoResult\", \"{uStrppJson}\")";
                            mBrowser?.EvaluateJavaScript(commonSendValue, null, true);
                        }
                        else
                        {
                            StartNativeRecordVideoAsync();
                        }
                        break;
                    case stopRecordVideo:
                        mRequiresVideo = false;
                        // Only a webcam this element turned on through the native path is stopped.
                        if (mUseNativeCamera)
                        {
                            WebCamCaptureService.Instance.StopWebCam();
                            mUseNativeCamera = false;
                        }
                        break;
                    default:
                        Debug.LogError($"{LogTag} Receive invalid key: {key}, value: {value}, {data.ToJson()}");
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"{LogTag}OnIFrameH5Msg error, {e}");
            }
        }

        /// <summary>
        /// Uses the same base64-JSON encoding and per-mode bridge function as the streaming in
        /// OnUpdate.
        /// </summary>
        private void SendVideoResult(int errCode, string msg)
        {
            var result = new JsonData();
            result["errCode"] = errCode;
            result["msg"] = msg;
            var json = JsonMapper.ToJson(result);
            var bytes = Encoding.UTF8.GetBytes(json);
            var base64 = Convert.ToBase64String(bytes);
            var jsFunc = isIframeMode ? "window.U3dSendMessageToIframe" : "window.SendMessageToJs";
            var script = $"{jsFunc}(\"startRecordVideoResult\", \"{base64}\")";
            mBrowser?.EvaluateJavaScript(script, null, true);
        }

        /// <summary>
        /// This is async void; failures reply 1002 to the page. If the element was removed while
        /// permission was pending, it returns without replying.
        /// </summary>
        private async void StartNativeRecordVideoAsync()
        {
            try
            {
                var cameraAccess = new CameraAccessController();
                bool granted = await cameraAccess.EnsurePermissionAsync();
                if (!granted)
                {
                    mUseNativeCamera = false;
                    mRequiresVideo = false;
                    SendVideoResult(1002, "摄像头没权限");
                    return;
                }

                if (!addedToStage)
                {
                    return;
                }

                if (!WebCamCaptureService.Instance.IsRunning)
                {
                    // Requests the front camera at 640x480 and 30 fps. The callback re-checks
                    // addedToStage and stops the camera if the element is gone. A timeout counts
                    // as success.
                    WebCamCaptureService.Instance.StartWebCam(null, 640, 480, 30,
                        (err, errMsg) =>
                        {
                            if (!addedToStage)  //停止设置
                            {
                                WebCamCaptureService.Instance.StopWebCam();
                                return;
                            }
                            if (err == WebCamError.None || err == WebCamError.Timeout)
                            {
                                mUseNativeCamera = true;
                                mRequiresVideo = true;
                                mAccumulatedVideoTime = VideoCommitInterval;
                                SendVideoResult(0, "");
                            }
                            else
                            {
                                mUseNativeCamera = false;
                                mRequiresVideo = false;
                                SendVideoResult(1002, "摄像头没权限");
                            }
                        }, WebCamCaptureService.CameraRotateType.FrontCamera);
                }
                else
                {
                    // A webcam that is already running is reused at once. A later stopRecordVideo
                    // or removal will still stop it.
                    mUseNativeCamera = true;
                    mRequiresVideo = true;
                    mAccumulatedVideoTime = VideoCommitInterval;
                    SendVideoResult(0, "");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"{LogTag}StartNativeRecordVideoAsync error, {e}");
                mUseNativeCamera = false;
                mRequiresVideo = false;
                SendVideoResult(1002, "摄像头没权限");
            }
        }
        /// <summary>
        /// The menu flag blocks re-entry, and browser input is cut while the menu is open. Every
        /// exit, including the early returns and errors such as a missing CourseProxy, passes
        /// through finally, which clears the flag and re-applies the logical input state.
        /// </summary>
        private async void ShowSceneMenuAsync()
        {
            try
            {
                if (mIsShowingSceneMenu)
                    return;

                mIsShowingSceneMenu = true;
                mBrowser?.SetInputEnabled(mLogicInputEnabled && !mIsShowingSceneMenu);

                var proxy = player?.GetLearningProxy() as MortonLearningProxy;
                if (proxy == null || proxy.AppProxyHandle == null)
                    return;
                AppProxy currAppProxy = proxy.AppProxyHandle;
                
                // 直播不顺畅，先全面禁止上课中使用
                if (currAppProxy.isInLiveCourse && currAppProxy.isStudent)
                {
                    VeryFacade.Instance.ShowHint("直播课中无法选关");
                    return;
                }

                VeryFacade.Instance.SendNotification("CLOSE_IM_VIEW");
                proxy.TrackClassNodeListShowProperties();
                proxy.TrackClassNodeListClickEvent();

                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                
                // 显示选关菜单（ShowWindowAsync 返回时弹窗已关闭）
                int sceneId = await VeryFacade.Instance.ShowWindowAsync("PopupScratchJumpScene.Main");
                HotLog.LogTrack(LogTag, "ShowSceneMenuAsync click sceneId: " + sceneId);
                // Only a positive scene id jumps. If eye protection is active, its view is awaited
                // first.
                if (sceneId > 0)
                {
                    // 保护视力
                    if (EyeProtection.Instance.EyeProtectonStatus == EEyeProtectonStatus.Active)
                    {
                        await EyeProtection.Instance.ShowEyeProtectionView(true, true, proxy.ActionObject);
                    }

                    courseProxy.JumpScene(sceneId, false, true);
                }
            }
            catch (Exception e)
            {
                HotLog.LogTrack(LogTag, $"ShowSceneMenuAsync error={e} ");
            }
            finally
            {
                mIsShowingSceneMenu = false;
                mBrowser?.SetInputEnabled(mLogicInputEnabled && !mIsShowingSceneMenu);
            }
        }
    }
}
