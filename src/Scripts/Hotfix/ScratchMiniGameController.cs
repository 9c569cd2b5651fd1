/*
 * Runs a mini game page on top of ScratchMortonViewController. It takes the current question's
 * MiniGameTemplate and loads it into a web view image, directly or after resource extraction for
 * the new typing game. It forwards per-frame updates and app or microphone events to the template.
 * Whenever something covers the page (a popup, the pause box, microphone connection), the live
 * browser is disabled and a static fake background is shown. mContexts counts these reasons, so
 * the browser returns only when the last one ends. Finishing goes through QuitIDE and
 * FinishQuestion, each guarded by a flag so the exit steps run once. OnRegister subscribes to
 * popup and update events, and OnRemove unsubscribes.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using FairyGUI;
using Dravilix.Morton3D.Player;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using ScratchIDE.Proxy;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using Time = UnityEngine.Time;

using PureMVC.Interfaces;

using VeryFS.Framework.Runtime.MVC;

using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 积木小游戏页面
    /// </summary>
    public class ScratchMiniGameController : ScratchMortonViewController
    {
        private const string TAG = "[ScratchMiniGameController]";
        public ScratchMiniGameController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
        }
        private GImage mWebView;
        private GLoader mFakeLoader;
        private GLoader mFakeLoaderCache;
        /// <summary>
        /// Each entry is one active reason to cover the browser. Remove drops a single matching
        /// entry, so each Begin needs a matching End with the same object.
        /// </summary>
        private List<object> mContexts = new List<object>();
        /// <summary>
        /// EnableInput sets index 1 when input is enabled and 0 when it is disabled.
        /// </summary>
        private Controller mShowMaskCtrl;
        private MiniGameTemplate mTemplate;
        private TypingGameTemplate typingTemplate;

        public override void OnCreate ()
        {
            PopupWindow popupWindow = ViewComponent as PopupWindow;
            InitMsgBox(popupWindow.contentPane);
            mWebView = popupWindow.contentPane.GetChild("webView").asImage;
            mShowMaskCtrl = popupWindow.contentPane.GetController("showMask");
            mFakeLoader = popupWindow.contentPane.GetChild("fakeWeb").asLoader;
            mFakeLoaderCache = popupWindow.contentPane.GetChild("fakeWebCache").asLoader;
            _btnBack = popupWindow.contentPane.GetChild("btnBack").asButton;
            if (UnityEngine.Application.isMobilePlatform)
            {
                mWebView.alpha = 0f;
            }
            // Runs after the fake loader is found, because the fill choice uses its size.
            UpdateFillType();
        }
        
        public override void OnRegister (object[] args)
        {

            try
            {
                // Every other popup shown while this page is registered pauses the game and covers
                // the browser.
                UIPopup.OnPopupShow += HandlePopupShow;
                _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                
                // Input starts disabled while a microphone connection is active.
                EnableInput(!IDEProxy.IsConnectMicphone);
                
                base.OnRegister(args);
                if (DeviceInfo.LowMemoryDevice && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                    Utils.SetResolution(1f);

                // Clears per-question state: no pending scene jump, no message box, and no cover
                // contexts.
                _nextSceneId = -1;
                _hasMsgBoxShown = false;
                _classViewCom.visible = false;
                mContexts.Clear();

                // Yields null if the proxy, question or template is missing, or if the template is
                // not a MiniGameTemplate.
                mTemplate = _courseProxy?.CurQuestion?.template as MiniGameTemplate;
                mTemplate.IsJumpSceneOpen = false;
                mFakeLoader.visible = false;
                mFakeLoaderCache.visible = false;

                if (mTemplate != null)
                {

                    typingTemplate = mTemplate as TypingGameTemplate;
                    if (typingTemplate != null && typingTemplate.IsNewTypingGame) //新游戏，目标区偶发黑屏，这部分先按顺序执行
                    {
                        if (UnityEngine.Application.isMobilePlatform)
                            _btnBack.visible = false;
                        
                        // Not awaited. OnRegister goes on to set the fake background while
                        // extraction and loading continue.
                        LoadWebAsync ();
                    }
                    else
                        mTemplate.Load(mWebView);
       
                    // 使用加载loader使用pageBoxs替换
                    mFakeLoader.url = mTemplate.GetFakeBackground();
                    // The cache loader mirrors the fake background. EndFakeCaptureWebView copies
                    // the url across again when the cover is lifted.
                    mFakeLoaderCache.url = mFakeLoader.url;
                }

                // HandleUpdate forwards every frame to the template until OnRemove unhooks it.
                AppModule.onUpdate += HandleUpdate;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so any steps after the failing one in this
                // block do not run.
                HotLog.Error($"{TAG}OnRegister error={ex}");
            }
        }

        private async void LoadWebAsync ()
        {
            Log.Info ($"{TAG} LoadWebAsync {Time.realtimeSinceStartup}");
            var typingTemplate = mTemplate as TypingGameTemplate;
            // Web resources are extracted first. On devices that are not low-memory, and when
            // isRemoveLoading is set, loading also waits until the shared web IDE preload reports
            // complete.
            await typingTemplate.ExtractWebResource ();

            if (!DeviceInfo.LowMemoryDevice && GlobalDefine.isRemoveLoading)
                await FSTask.When (() => CommonWebIdeUtil.Instance.IsPreloadCompete);

            Log.Info ($"{TAG} LoadWebAsync start webview {Time.realtimeSinceStartup}");
            // The static server path is set just before Load.
            PythonWebServer.ServerPath = "TypingGameWeb";
            // The template is re-read with ?. because it may have been cleared by OnRemove during
            // the awaits.
            mTemplate?.Load (mWebView);
        }

        protected override async void OnLeave ()
        {
            // Leaving while the pause box is open closes the box through its callback. With
            // mCancelPause cleared, the game is not unpaused.
            if (mTemplate != null&& _hasMsgBoxShown) {
                mCancelPause = false;
                MiddleBtnCallback?.Invoke ();
            }
            base.OnLeave ();
        }
        
        public override void OnRemove ()
        {
            try
            {
                // The unsubscription uses the same platform check as the subscription in
                // InitLockViewClickAreas.
                if (UnityEngine.Application.platform == RuntimePlatform.Android ||
                    UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    PopupLockNodeMediator.clickMenuAction -= ShowSceneMenuAsync;
                    PopupLockNodeMediator.clickExitAction -= OnClickBack;
                }

                UIPopup.OnPopupShow -= HandlePopupShow;
                mFakeLoader.url = string.Empty;
                mFakeLoaderCache.url = string.Empty;
                mTemplate?.Unload();
                mTemplate = null;
                base.OnRemove();
            }
            finally
            {
                // In finally, so the update hook is removed even if unloading or the base removal
                // throws.
                AppModule.onUpdate -= HandleUpdate;
            }
        }

        public override void HandleNotification(INotification notification)
        {
            Debug.LogFormat("{0} HandleNotification {1}", TAG, notification.Name);

            if (notification.Name == "IDE_CLASS_VIEW_STATUS")
            {
                _classViewCom.visible = false;
            }
            else if (notification.Name == "ESCAPEKEYDOWNANYWAY")
            {
                // Pauses unless UIUtil.IgionEvent() returns true.
                if (!UIUtil.IgionEvent())
                {
                    Debug.Log("[ScratchMiniGameController]android retrun in strach2dMorton");
                    SetPaused(true);
                }
            }

            else if (notification.Name == "MiniGameTemplate.EventEnter")
            {
                HandleEventEnter();
            }
            else if(notification.Name == "APP_RESUME")
            {
                mTemplate?.OnResume();
            }
            else if (notification.Name == "EVENT_BEGIN_CONNECTMICROPHONE" || notification.Name == "APP_PAUSE")
            {
                if (notification.Name == "APP_PAUSE")
                {
                    // In the editor, APP_PAUSE returns before SetPaused, so it has no effect.
                    if (UnityEngine.Application.isEditor)
                        return;
                }
                else if (notification.Name == "EVENT_BEGIN_CONNECTMICROPHONE")
                {
                    // Beginning a microphone connection disables input, covers the browser and
                    // tells a typing template. It then falls through to SetPaused(true) like
                    // APP_PAUSE.
                    EnableInput(false);
                    BeginFakeCaptureWebView("EVENT_BEGIN_CONNECTMICROPHONE");
                    if (typingTemplate != null)
                    {
                        typingTemplate.OnBeginConnectMicrophone();
                    }
                }

                SetPaused(true);
            }
            else if (notification.Name == "EVENT_END_CONNECTMICROPHONE")
            {
                // Ends with the same string used when beginning, so Remove finds the matching
                // context.
                EndFakeCaptureWebView("EVENT_BEGIN_CONNECTMICROPHONE");
                EnableInput(!IDEProxy.IsConnectMicphone);
                if (typingTemplate != null)
                {
                    typingTemplate.OnEndConnectMicrophone();
                }
            }
            else if (notification.Name == "MiniGameTemplate.EventFinished")
            {
                FinishQuestion(FinishType.FinishType_Pass);
            }
            else if (notification.Name == "MiniGameTemplate.OnBackClick")
            {
                OnClickBack();
            }
            else if (notification.Name == "MiniGameTemplate.EventClickSelectLevel")
            {
                ShowSceneMenuAsync();
            }
            else if (notification.Name == "MiniGameTemplate.EventGamePause")
            {
                ShowPauseWindow ();
            }
            else if (notification.Name == "EVT_IDE_EXITCOURSE_STATE")
            {
                // The body is the exit state as an int. CANCEL closes the pause box without
                // unpausing. ERR unpauses, then pauses again if the screen lock is active.
                int state = (int)notification.Body;
                if (state == (int)YT_IDE_ExitCourseState.CANCEL)
                {
                    mCancelPause = false;
                    MiddleBtnCallback?.Invoke ();
                } else if (state == (int)YT_IDE_ExitCourseState.ERR)
                {
                    SetPaused(false);
                    HandleLockScreen();
                }
            }
            else if (notification.Name == "CMD_LOCK_SCREEN")
            {
                HandleLockScreen();
            }
            else if (notification.Name == "EVT_SKIP_QUESTION")
            {
                // Passes isSkip = true, which gives FinishType_Skip unless the course is being
                // left or a scene switch is pending.
                QuitIDE(ScratchExitAction.FinishQuestion, true);
            }
            else if (notification.Name == "EVT_ON_JUMP_SCENE_OPEN")
            {
                mTemplate.IsJumpSceneOpen = true;
            }
            else if (notification.Name == "EVT_ON_JUMP_SCENE_CLOSE")
            {
                mTemplate.IsJumpSceneOpen = false;
            }
            else
            {
                base.HandleNotification(notification);
            }
        }

        private  void HandleLockScreen()
        {

            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            // Pauses only when the course's lock screen flag is set. Otherwise nothing changes.
            if (courseProxy.lockScreenData.LockScreen)
            {
                SetPaused(true);
            }
        }

        private async void HandleEventEnter()
        {
            Debug.Log("[ScratchMiniGameController]HandleEventEnter");
            VeryFacade.Instance.SendNotification("TECH_KEY_ENTER");
            VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");

            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            courseProxy?.CurQuestion?.template?.OnQuestionViewAppear();
            // When a jump is requested, the current examination is marked finished and end events
            // are reported for it and the current scene before Jump2Scene runs.
            courseProxy.LearningProxy.offlineClassData.JumpToSceneAction = (int sId) =>
            {
                _courseProxy.CurQuestion.examination.IsFinish = true;
                _courseProxy.Player.ForceReportEndEvent(_courseProxy.CurQuestion.examination);
                var scene = courseProxy.Player.Course.GetScene(courseProxy.Player.CurrentSceneId);
                courseProxy.Player.ForceReportEndEvent(scene);
                Jump2Scene(sId);
            };

            // 跳过特定节点的题目
            var argument = AppModule.LaunchArgument;
            // For a PrepareCourseArgument launch whose skipNodes contains the current node, the
            // question passes automatically after a 1000 ms delay.
            if (argument is PrepareCourseArgument arg)
            {
                if (arg.data.skipNodes.Contains(courseProxy.LearningProxy.CurrentNodeId))
                {
                    await FSTask.Delay(1000);
                    FinishQuestion(FinishType.FinishType_Pass);
                    return;
                }
            }
        }

        protected override async FSTask FinishQuestion(FinishType finishType)
        {

            _courseProxy.CurQuestion?.template?.OnQuestionWillFinish();
            // The end-of-frame wait and the screenshot check run on every call. Only the steps
            // inside the _hasFinishedQuestion guard are limited to one run.
            await new WaitForEndOfFrame();
            var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            await courseProxy.CheckCaptureScreenShot();
            
            if (!_hasFinishedQuestion)
            {
                _hasFinishedQuestion = true;
                await mTemplate.ExitGameAsync ();
                Facade.SendNotification ("CLOSE_JUMP_WINDOW"); //关闭转场小场景窗口
                Facade.SendNotification ("CLOSE_IM_VIEW"); //关闭IM界面
                // Pass and Switch report true. Skip, Fail and Exception report false.
                _courseProxy.FinishQuestion (finishType == FinishType.FinishType_Pass || finishType == FinishType.FinishType_Switch);
            }
        }
        
        /// <summary>
        /// The class view is looked up by the "classView" child name. InitTitle, InitIde and
        /// InitTaskTargetPopup below are empty overrides, so the base versions of those steps do
        /// not run here.
        /// </summary>
        protected override void InitClassView()
        {
            _classViewCom = (Window.contentPane.GetChild("classView")).asCom;
        }

        protected override void InitTitle()
        {

        }

        protected override void InitIde(object[] args)
        {

        }

        protected override void InitUIStyle()
        {
            base.InitUIStyle();

            // Always selects the "pc" style page, whatever the base chose.
            _uiStyleController.SetSelectedPage("pc");
        }

        protected override void InitTaskTargetPopup()
        {

        }

        /// <summary>
        /// An empty override, so saving does nothing on this page.
        /// </summary>
        protected override async FSTask SaveAsync(bool showWait = true, string eventTypeStr = null, bool showSaveSuccess = true, string fileName = "")
        {
        }

        /// <summary>
        /// Compares the loader's aspect ratio with the screen's. For example, an 800x600 loader
        /// (1.33) on a 1920x1080 screen (1.78) uses ScaleMatchWidth, and a wider loader uses
        /// ScaleMatchHeight.
        /// </summary>
        private void UpdateFillType()
        {
            var ratio1 = mFakeLoader.width / (float)mFakeLoader.height;
            var ratio2 = GRoot.inst.width / GRoot.inst.height;
            if (ratio1 < ratio2)
            {
                mFakeLoader.fill = FillType.ScaleMatchWidth;
            }
            else
            {
                mFakeLoader.fill = FillType.ScaleMatchHeight;
            }

            mFakeLoaderCache.fill = mFakeLoader.fill;
        }

        private void EnableInput(bool enable)
        {
            mShowMaskCtrl.selectedIndex = enable ? 1 : 0;
        }
        /// <summary>
        /// _closing lets only the first QuitIDE call reach FinishQuestion.
        /// </summary>
        public async override FSTask QuitIDE (ScratchExitAction backAction, bool isSkip = false, bool retry = false)
        {
            if (!_closing)
            {
                _closing = true;
                // Priority order: leaving the course gives Exception, then a positive _nextSceneId
                // gives Switch, then isSkip gives Skip, and otherwise Fail. With _nextSceneId
                // still -1 from OnRegister and no skip, the result is Fail.
                FinishType ft = _leaveCourse ? FinishType.FinishType_Exception : (_nextSceneId > 0 ? FinishType.FinishType_Switch : (isSkip ? FinishType.FinishType_Skip : FinishType.FinishType_Fail));
               await FinishQuestion(ft);
            }
        }
        private void BeginFakeCaptureWebView(object context)
        {
            Debug.Log($"{TAG}BeginFakeCaptureWebView, mobile={UnityEngine.Application.isMobilePlatform}, contexts={mContexts.Count}");
            mContexts.Add (context);
            // The fake background url is refreshed on every Begin. Visibility and the browser
            // switch change only on the first context, when the count goes from 0 to 1, and the
            // loaders are shown only on mobile.
            mFakeLoader.url = mTemplate.GetFakeBackground ();
            if (mContexts.Count == 1) {
                if (UnityEngine.Application.isMobilePlatform) {
                    mFakeLoader.visible = true;
                    mFakeLoaderCache.visible = true;
                }
                mTemplate.EnableBrowser (false);
            }

        }

        private void EndFakeCaptureWebView(object context)
        {
            Debug.Log($"{TAG}EndFakeCaptureWebView, mobile={UnityEngine.Application.isMobilePlatform}, contexts={mContexts.Count}");
            mContexts.Remove (context);
            // When the last context is removed, both loaders hide, the cache keeps the current
            // url, and the browser is enabled again.
            if (mContexts.Count == 0) {
                mFakeLoader.visible = false;
                mFakeLoaderCache.visible = false;
                mFakeLoaderCache.url = mFakeLoader.url;
                mTemplate.EnableBrowser (true);
            }
        }

        /// <summary>
        /// True while the open pause box should unpause the game on continue. OnLeave and an exit
        /// CANCEL clear it, so the box then closes without unpausing.
        /// </summary>
        private bool mCancelPause;

        private void ShowPauseWindow()
        {

            // A second call while the box is shown does nothing, so msgbox is never added to
            // mContexts twice.
            if (_hasMsgBoxShown)
            {
                return;
            };
            _hasMsgBoxShown = true;
            BeginFakeCaptureWebView(msgbox);
            msgbox.visible = true;
            btnHasClicked = false;
            mCancelPause = true;
            msgboxMode.SetSelectedIndex(4);
            // The prompt reads that the game is paused, and the middle button offers to continue.
            msgbox.GetChild("prompt").asTextField.text = "游戏已暂停";
            btnMiddle.title = "继续游戏";
            // The callback clears itself, so later MiddleBtnCallback?.Invoke() calls do nothing
            // until the box is shown again.
            MiddleBtnCallback = () => {
                msgbox.visible = false;
                _hasMsgBoxShown = false;
                MiddleBtnCallback = null;
                EndFakeCaptureWebView(msgbox);
                if (mCancelPause) {
                    mCancelPause = false;
                    SetPaused(false);
                }
            };
            LeftBtnCallback = null;
            RightBtnCallback = null;
        }

        private void SetPaused(bool paused)
        {
            HotLog.Debug($"{TAG}SetPaused {paused}");
            mTemplate.PauseGame(paused);

        }

        private void HandleUpdate()
        {
            mTemplate?.OnUpdate();
        }

        private async void HandlePopupShow (UIPopup popup, bool show)
        {
            // Popups whose component is this page's own view are ignored.
            if (popup.Component == ViewComponent)
                return;
            
            if (show)
            {
                HotLog.Debug($"[ScratchMiniGameController]SetPause state from popup show, name={popup.Component?.gameObjectName}");
                SetPaused(true);
                // Showing a popup pauses the game and adds the popup as a context. Hiding it only
                // lifts the cover; the game stays paused.
                BeginFakeCaptureWebView(popup);
            }
            else
            {
                EndFakeCaptureWebView(popup);
            }
        }

        //初始化界面点击事件对应区域
        public void InitLockViewClickAreas()
        {
            var menu = Window.contentPane.GetChild("menuRectHolder");
            Rect menuRect = new Rect(menu.x, menu.y, menu.actualWidth, menu.actualHeight);
            // The placeholder's local rectangle is converted to global coordinates, so clicks in
            // that area can be routed to ShowSceneMenuAsync.
            menuRect = Window.contentPane.LocalToGlobal(menuRect);

            List<ClickAction> actions = new List<ClickAction>();
            actions.Add(new ClickAction(menuRect, ShowSceneMenuAsync));

            // The actions are registered under this mediator's name.
            PopupLockNodeMediator.AddViewClickActions(this.Mediator.MediatorName, actions);

            if (UnityEngine.Application.platform == RuntimePlatform.Android ||
                UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Only on Android and iPhone. OnRemove removes both handlers under the same check.
                PopupLockNodeMediator.clickMenuAction += ShowSceneMenuAsync;
                PopupLockNodeMediator.clickExitAction += OnClickBack;
            }
        }
    }
}
