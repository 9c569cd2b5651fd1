/*
 * Runs one popup that shows progress, error, warning, success and tip states as eight styles. It
 * switches a FairyGUI "style" controller page and forwards text, title, tip and progress to one
 * helper object per page. OnCreate must run first to resolve the children and build the helpers.
 * OnRegister then applies the initial style and its positional arguments, and while the window is
 * open two notifications can change the style or update the values. Each button stores a code in
 * Window.result and hides the window, whose hide animation disposes the spine effects; a per-frame
 * timer switches the no-button loading style to the cancellable one after ten seconds.
 */
namespace Scripts.Hotfix
{
    using VeryFS.Framework.Runtime;
    using VeryFS.Utilities.Async;
    using FairyGUI;
    using LitJson;
    using PureMVC.Interfaces;
    using System;
    using UnityEngine;
    using VeryFS.Framework.App;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Framework.Utility;

    [View("PopupHardwareCompileTip.Hardware", 0)]
    public class PopupHardwareCompileTipMediator : VeryMediator
    {

        /// <summary>
        /// Each value is used directly as the selectedIndex of the "style" controller, so the
        /// numbers must match the page order in the package. ENUM_STYLE_NONE only seeds
        /// curStyleType, so the first real style passed to SetStyle is never skipped by its early
        /// return.
        /// </summary>
        public enum PopStyleType
        {
            ENUM_STYLE_NONE = -1,
            ENUM_STYLE_NO_BUTTON_LOADING = 0,//没有按钮的loading
            ENUM_STYLE_NET_ERROR = 1,
            ENUM_STYLE_WARNING = 2,
            ENUM_STYLE_SAMPLE_ERROR = 3,
            ENUM_STYLE_ERROR = 4,
            ENUM_STYLE_DOWNLOADSUCCESS = 5,
            ENUM_STYLE_LOADING = 6,
            ENUM_STYLE_TIP = 7,
        };
        public override string MediatorName { get => "PopupHardwareCompileTipMediator"; }
        protected PopupWindow Window { get => ViewComponent as PopupWindow; }

        //主界面 Com
        private GComponent mLoadingCom;
        private GComponent mNetErrorCom;
        private GComponent mWarningCom;
        private GComponent mErrorCom;
        private GComponent mSampleErrorCom;
        private GComponent mDownloadSuccessCom;
        private GComponent mLoadingNoButtonCom;
        private GComponent mTipCom;
        /// <summary>
        /// Selects which page component is visible; only SetStyle changes it.
        /// </summary>
        private Controller mStyleControler;
        //各个子界面
        private LoadingPanel mLoadingPanel;
        private LoadingNoButtonPanel mLoadingNoButtonPanel;
        private NetErrorPanel mNetErrorPanel;
        private WarningPanel mWarningPanel;
        private SampleErrorPanel mSampleErrorPanel;
        private ErrorPanel mErrorPanel;
        private DownloadSuccellPanel mDownloadSuccellPanel;
        private TipPanel mTipPanel;
        /// <summary>
        /// The package's "out" transition, played by the hide animation before the window is
        /// actually hidden.
        /// </summary>
        private Transition hideTrans;

        #region 方法

        public override void OnCreate()
        {
            // The names must match the package exactly; GetChild returns null for a missing child,
            // so the asCom access that follows would throw.
            hideTrans = Window.contentPane.GetTransition("out");
            mStyleControler = Window.contentPane.GetController("style");
            mLoadingCom = Window.contentPane.GetChild("LoadingCom").asCom;
            mNetErrorCom = Window.contentPane.GetChild("NetErrorCom").asCom;
            mWarningCom = Window.contentPane.GetChild("WarningCom").asCom;
            mErrorCom = Window.contentPane.GetChild("ErrorCom").asCom;
            mSampleErrorCom = Window.contentPane.GetChild("SampleErrorCom").asCom;
            mDownloadSuccessCom = Window.contentPane.GetChild("DownloadSuccessCom").asCom;
            mLoadingNoButtonCom = Window.contentPane.GetChild("LoadingNoButtonCom").asCom;
            mTipCom = Window.contentPane.GetChild("TipCom").asCom;
            // Each helper receives the callbacks for its buttons. The loading, no-button loading
            // and tip pages share the cancel handler (result 3), and the net-error close button
            // reuses the warning close handler (result 0). Error, sample error and download
            // success share the OK handler (result 0).
            mLoadingPanel = new LoadingPanel(mLoadingCom, OnClickLoadingCancel);
            mNetErrorPanel = new NetErrorPanel(mNetErrorCom, OnClickNetErrorTryAgain, OnClickWarningClose);
            mWarningPanel = new WarningPanel(mWarningCom, OnClickWarningTryAgain, OnClickWarningClose);
            mSampleErrorPanel = new SampleErrorPanel(mSampleErrorCom, OnSampleErrorPanelOk);
            mErrorPanel = new ErrorPanel(mErrorCom, OnSampleErrorPanelOk);
            mDownloadSuccellPanel = new DownloadSuccellPanel(mDownloadSuccessCom, OnSampleErrorPanelOk);
            mLoadingNoButtonPanel = new LoadingNoButtonPanel(mLoadingNoButtonCom, OnClickLoadingCancel);
            mTipPanel = new TipPanel(mTipCom, OnClickLoadingCancel);
            // An empty show animation makes the window appear with no tween.
            Window.onShowAnimation = (pop) => { };
            // The "out" transition plays first, and only when it completes are the spine effects
            // disposed and the window hidden immediately, so the effects stay visible during the
            // transition.
            Window.onHideAnimation = (pop) => { hideTrans.Play(() => { DestroySpine(); Window.HideImmediately(); }); };

        }

        private void OnClickLoadingCancel()
        {
            // Code 3 is shared by the loading cancel button and the tip page's OK button.
            Window.result = 3;
            Window.Hide();
        }

        private void OnClickNetErrorTryAgain()
        {
            // Only the net-error retry button sets 1; warning retry uses 2, so the caller can tell
            // the two retries apart.
            Window.result = 1;
            Window.Hide();
        }

        private void OnClickWarningTryAgain()
        {
            Window.result = 2;
            Window.Hide();
        }
        private void OnClickWarningClose()
        {
            // The net-error close button also sets code 0 through this handler.
            Window.result = 0;
            Window.Hide();
        }

        /// <summary>
        /// Also reached by the 2-second auto-close after the download success style.
        /// </summary>
        private void OnSampleErrorPanelOk()
        {
            Window.result = 0;
            Window.Hide();
        }
        // 注册关心的消息列表
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }
        /// <summary>
        /// Only these two events reach HandleNotification, and both are read as a JsonData body.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "EVT_ONLINE_COMPILE_PROGRESS",
            "EVT_ONLINE_COMPILE_STYLE"
        };
        // 处理窗口对消息的响应
        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                // Updates values without touching the style, so the current page and its effect
                // keep running. The strings are passed on as read, with no null substitution.
                case "EVT_ONLINE_COMPILE_PROGRESS":
                    JsonData b = notification.Body as JsonData;
                    int progress = b.ReadInt("progress");
                    string desc = b.ReadString("desc");
                    string tip = b.ReadString("tip");
                    SetProgress(progress);
                    SetDesc(desc);
                    SetTip(tip);
                    break;
                // The style is applied first, so the page and its effect are in place before the
                // texts land. If the style is unchanged, SetStyle returns early and only the texts
                // and progress are refreshed. Null strings become empty, so those fields are
                // cleared rather than left as they were.
                case "EVT_ONLINE_COMPILE_STYLE":
                    JsonData bb = notification.Body as JsonData;
                    int style = bb.ReadInt("style");
                    SetStyle((PopStyleType)style);
                    string des = bb.ReadString("desc") ?? "";
                    string title = bb.ReadString("title") ?? "";
                    string _tip = bb.ReadString("tip") ?? "";
                    int _progress = bb.ReadInt("progress");
                    SetDesc(des);
                    SetTitle(title);
                    SetTip(_tip);
                    SetProgress(_progress);
                    break;
            }
        }

        /// <summary>
        /// args[0] must be a boxed int style, and the other positional arguments depend on the
        /// style. For example, [6, 40, desc, tip] shows loading with progress 40 and then sets desc
        /// and tip, while [3, desc, title] shows sample error. The (int) casts unbox, so style and
        /// progress must be passed as int, not float.
        /// </summary>
        public override void OnRegister(params object[] args)
        {
            // Announces the popup by its view name; OnRemove sends the matching hide event with
            // the same name.
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_SHOW", "PopupHardwareCompileTip.Hardware");
            int style = (int)args[0];
            SetStyle((PopStyleType)style);
            // A style with no case here, such as ENUM_STYLE_NONE, gets only the controller switch
            // from SetStyle.
            switch ((PopStyleType)style)
            {
                case PopStyleType.ENUM_STYLE_LOADING:
                    SetProgress((int)args[1]);
                    SetDesc((string)args[2]);
                    SetTip((string)args[3]);
                    break;
                case PopStyleType.ENUM_STYLE_NET_ERROR:
                    SetDesc((string)args[1]);
                    break;
                case PopStyleType.ENUM_STYLE_WARNING:
                    SetDesc((string)args[1]);
                    break;
                case PopStyleType.ENUM_STYLE_SAMPLE_ERROR:
                    SetDesc((string)args[1]);
                    SetTitle((string)args[2]);
                    break;
                case PopStyleType.ENUM_STYLE_ERROR:
                    SetDesc((string)args[1]);
                    SetTitle((string)args[2]);
                    SetTip((string)args[3]);
                    break;
                case PopStyleType.ENUM_STYLE_DOWNLOADSUCCESS:
                    SetDesc((string)args[1]);
                    SetTitle((string)args[2]);
                    break;
                case PopStyleType.ENUM_STYLE_NO_BUTTON_LOADING:
                    SetProgress((int)args[1]);
                    SetDesc((string)args[2]);
                    SetTip((string)args[3]);
                    break;
                case PopStyleType.ENUM_STYLE_TIP:
                    SetDesc((string)args[1]);
                    SetTitle((string)args[2]);
                    break;
            }
            // The timer restarts on every registration. OnRemove undoes this subscription; without
            // it, OnUpdate would keep being called after removal.
            curTime = 0;
            AppModule.onUpdate += OnUpdate;
        }

        /// <summary>
        /// Called every frame while registered. Example: register with no-button loading; once the
        /// frame times add up to just over 10 seconds, curTime passes 10 and the popup moves to the
        /// cancellable loading page. From then on the style check is false, so nothing more
        /// happens. curTime keeps growing in other styles, but only matters once no-button loading
        /// is entered again, which resets it.
        /// </summary>
        private void OnUpdate()
        {
            curTime += Time.deltaTime;
            if (curTime > 10)
            {
                if (curStyleType == PopStyleType.ENUM_STYLE_NO_BUTTON_LOADING)
                {
                    SetStyle(PopStyleType.ENUM_STYLE_LOADING);
                }
            }
        }

        /// <summary>
        /// Mirrors OnRegister: drops the update handler and sends the hide event with the same view
        /// name.
        /// </summary>
        public override void OnRemove()
        {
            AppModule.onUpdate -= OnUpdate;
            Facade.SendNotificationImmediately("EVT_POPUP_WINDOW_HIDE", "PopupHardwareCompileTip.Hardware");
        }
        #endregion

        #region 界面数据设计

        /// <summary>
        /// Seconds accumulated from Time.deltaTime; reset on registration and whenever the
        /// no-button loading style is entered.
        /// </summary>
        private float curTime = 0;

        private PopStyleType curStyleType = PopStyleType.ENUM_STYLE_NONE;

        /// <summary>
        /// A style change runs in a fixed order: switch the page, dispose every running effect,
        /// cancel any pending auto-close, then start the new style's effect. Because of the early
        /// return, repeating the current style restarts neither its effect nor the ten-second
        /// timer, and showing download success twice does not push back its 2-second close.
        /// </summary>
        public void SetStyle(PopStyleType t)
        {
            if (curStyleType == t) return;
            curStyleType = t;
            if (curStyleType == PopStyleType.ENUM_STYLE_NO_BUTTON_LOADING)
            {
                curTime = 0;
            }
            mStyleControler.selectedIndex = (int)t;
            DestroySpine();
            StopDelayClose();
            if (curStyleType == PopStyleType.ENUM_STYLE_LOADING)
            {
                mLoadingPanel.ShowEffect();
            }
            else if (curStyleType == PopStyleType.ENUM_STYLE_NO_BUTTON_LOADING)
            {
                mLoadingNoButtonPanel.ShowEffect();
            }
            else if (curStyleType == PopStyleType.ENUM_STYLE_DOWNLOADSUCCESS)
            {
                mDownloadSuccellPanel.ShowEffect();
                // Download success closes itself after 2 seconds with result 0, unless another
                // style is set first, since SetStyle cancels the pending call.
                DelayClose(2);
            }
        }

        /// <summary>
        /// The pending auto-close call, or null when none is scheduled.
        /// </summary>
        private GTweener delayCloseTween;
        private void DelayClose(float t)
        {
            // Cancelling first keeps at most one close pending.
            StopDelayClose();
            delayCloseTween = GTween.DelayedCall(t);
            delayCloseTween.OnComplete(() =>
            {
                // Goes through the OK handler, so the auto-close reports result 0 and follows the
                // normal hide path.
                OnSampleErrorPanelOk();
                delayCloseTween = null;
            });
        }

        private void StopDelayClose()
        {
            if (delayCloseTween != null)
            {
                delayCloseTween.Kill();
                delayCloseTween = null;
            }
        }

        /// <summary>
        /// Each CloseEffect does nothing when its panel has no effect loaded, so this runs on every
        /// style change and again when the hide transition ends.
        /// </summary>
        private void DestroySpine()
        {
            mLoadingPanel.CloseEffect();
            mLoadingNoButtonPanel.CloseEffect();
            mDownloadSuccellPanel.CloseEffect();
        }


        /// <summary>
        /// The description goes to every page, not only the visible one, so a later style switch
        /// shows the last text without it being sent again.
        /// </summary>
        public void SetDesc(string desc)
        {
            mLoadingPanel.SetDesc(desc);
            mNetErrorPanel.SetDesc(desc);
            mWarningPanel.SetDesc(desc);
            mSampleErrorPanel.SetDesc(desc);
            mErrorPanel.SetDesc(desc);
            mDownloadSuccellPanel.SetDesc(desc);
            mLoadingNoButtonPanel.SetDesc(desc);
            mTipPanel.SetDesc(desc);
        }
        /// <summary>
        /// Only the four pages that have a title field receive it.
        /// </summary>
        public void SetTitle(string t)
        {
            mErrorPanel.SetTitle(t);
            mSampleErrorPanel.SetTitle(t);
            mDownloadSuccellPanel.SetTitle(t);
            mTipPanel.SetTitle(t);
        }
        /// <summary>
        /// Only the error page and the two loading pages have a tip field.
        /// </summary>
        public void SetTip(string tip)
        {
            mErrorPanel.SetTip(tip);
            mLoadingNoButtonPanel.SetTip(tip);
            mLoadingPanel.SetTip(tip);
        }
        /// <summary>
        /// Int progress values from callers convert implicitly to float; only the two loading pages
        /// have a progress bar.
        /// </summary>
        public void SetProgress(float progress)
        {
            mLoadingPanel.SetProgress(progress);
            mLoadingNoButtonPanel.SetProgress(progress);
        }


        #endregion
        #region 界面子模块
        /// <summary>
        /// Wraps the cancellable loading page: progress bar, description, tip, cancel button and a
        /// 3D loader that hosts a spine effect.
        /// </summary>
        private class LoadingPanel
        {
            public GComponent mCom;
            private GProgressBar mProgress;
            private GTextField mDesc;
            private GButton mCancleBtn;
            private GTextField mTip;
            private GLoader3D mLoader3D;
            Action OnClickCancel;
            public LoadingPanel(GComponent com, Action onClickCancel)
            {
                mCom = com;
                OnClickCancel = onClickCancel;
                Init();
            }
            void Init()
            {
                mProgress = mCom.GetChild("Progress").asProgress;
                mDesc = mCom.GetChild("Desc").asTextField;
                mCancleBtn = mCom.GetChild("CancleBtn").asButton;
                mTip = mCom.GetChild("Tip").asTextField;
                mLoader3D = mCom.GetChild("Loader3D").asLoader3D;
                // Set replaces any earlier click listener, and the null-conditional invoke
                // tolerates a null callback.
                mCancleBtn.onClick.Set(() => { OnClickCancel?.Invoke(); });
            }
            /// <summary>
            /// Handle of the loaded effect, or null when none is shown; CloseEffect disposes it and
            /// clears it.
            /// </summary>
            UISpineLoader spine;
            public void ShowEffect()
            {
                // SetStyle always calls DestroySpine before ShowEffect, so any earlier handle is
                // disposed before this assignment replaces it.
                spine = UISpineLoader.LoadSpine(mLoader3D, "prefab/eff_shuanshu.prefab", 0.6f);
            }
            public void CloseEffect()
            {
                if (spine != null)
                {
                    spine.Dispose();
                    spine = null;
                }
            }
            public void SetProgress(float progress)
            {
                mProgress.value = progress;
            }
            public void SetDesc(string desc)
            {
                mDesc.text = desc;
            }

            public void SetTip(string tip)
            {
                mTip.text = tip;
            }
        }
        /// <summary>
        /// Same fields as the loading page but without a cancel button.
        /// </summary>
        private class LoadingNoButtonPanel
        {
            public GComponent mCom;
            private GProgressBar mProgress;
            private GTextField mDesc;
            private GTextField mTip;
            private GLoader3D mLoader3D;
            Action OnClickCancel;
            public LoadingNoButtonPanel(GComponent com, Action onClickCancel)
            {
                mCom = com;
                OnClickCancel = onClickCancel;
                Init();
            }
            void Init()
            {
                mProgress = mCom.GetChild("Progress").asProgress;
                mDesc = mCom.GetChild("Desc").asTextField;
                mTip = mCom.GetChild("Tip").asTextField;
                mLoader3D = mCom.GetChild("Loader3D").asLoader3D;
            }
            UISpineLoader spine;
            /// <summary>
            /// Being async void, this returns to SetStyle at once; the effect is loaded only after
            /// FSTask.Delay(30) completes.
            /// </summary>
            public async void ShowEffect()
            {
                await FSTask.Delay(30);
                spine = UISpineLoader.LoadSpine(mLoader3D, "prefab/eff_shuanshu.prefab", 0.6f);
            }
            public void CloseEffect()
            {
                if (spine != null)
                {
                    spine.Dispose();
                    spine = null;
                }
            }
            public void SetProgress(float progress)
            {
                mProgress.value = progress;
            }
            public void SetDesc(string desc)
            {
                mDesc.text = desc;
            }

            public void SetTip(string tip)
            {
                mTip.text = tip;
            }
        }

        /// <summary>
        /// Description with retry and close buttons; the buttons only forward to their callbacks,
        /// and the mediator decides the result codes.
        /// </summary>
        private class NetErrorPanel
        {
            public GComponent mCom;
            GTextField mDesc;
            GButton mTryBtn;
            GButton mCloseBtn;
            Action OnTryAgainCallback;
            Action OnCloseCallback;
            public NetErrorPanel(GComponent com, Action callback, Action closeCallback)
            {
                mCom = com;
                OnTryAgainCallback = callback;
                OnCloseCallback = closeCallback;
                Init();
            }
            void Init()
            {
                mDesc = mCom.GetChild("Desc").asTextField;
                mTryBtn = mCom.GetChild("TryBtn").asButton;
                mCloseBtn = mCom.GetChild("CloseBtn").asButton;
                mTryBtn.onClick.Set(() => { OnTryAgainCallback?.Invoke(); });
                mCloseBtn.onClick.Set(() => { OnCloseCallback?.Invoke(); });
            }
            public void SetDesc(string desc)
            {
                mDesc.text = desc;
            }
        }

        /// <summary>
        /// Same layout as the net-error page; separate callbacks let the mediator report a
        /// different retry code.
        /// </summary>
        private class WarningPanel
        {
            public GComponent mCom;
            Action OnTryAgainCallback;
            Action OnCloseCallback;
            GTextField mDesc;
            GButton mTryBtn;
            GButton mCloseBtn;
            public WarningPanel(GComponent com, Action trycallback, Action closeCallback)
            {
                mCom = com;
                OnTryAgainCallback = trycallback;
                OnCloseCallback = closeCallback;
                Init();
            }
            void Init()
            {
                mDesc = mCom.GetChild("Desc").asTextField;
                mTryBtn = mCom.GetChild("TryBtn").asButton;
                mCloseBtn = mCom.GetChild("CloseBtn").asButton;
                mTryBtn.onClick.Set(() => { OnTryAgainCallback?.Invoke(); });
                mCloseBtn.onClick.Set(() => { OnCloseCallback?.Invoke(); });
            }
            public void SetDesc(string desc)
            {
                mDesc.text = desc;
            }
        }

        /// <summary>
        /// Title, description and a single OK button.
        /// </summary>
        private class SampleErrorPanel
        {
            public GComponent mCom;
            Action OnOkCallback;
            GTextField mTitle;
            GTextField mDesc;
            GButton mOkBtn;
            public SampleErrorPanel(GComponent com, Action okCallback)
            {
                mCom = com;
                OnOkCallback = okCallback;
                Init();
            }
            void Init()
            {
                mTitle = mCom.GetChild("Title").asTextField;
                mDesc = mCom.GetChild("Desc").asTextField;
                mOkBtn = mCom.GetChild("OkBtn").asButton;
                mOkBtn.onClick.Set(() => { OnOkCallback?.Invoke(); });
            }
            public void SetDesc(string desc)
            {
                mDesc.text = desc;
            }
            public void SetTitle(string title)
            {
                mTitle.text = title;
            }
        }

        /// <summary>
        /// Like the sample-error page, plus a tip field.
        /// </summary>
        private class ErrorPanel
        {
            public GComponent mCom;
            Action OnOkCallback;
            GTextField mTitle;
            GTextField mDesc;
            GTextField mTip;
            GButton mOkBtn;
            public ErrorPanel(GComponent com, Action okCallback)
            {
                mCom = com;
                OnOkCallback = okCallback;
                Init();
            }
            void Init()
            {
                mTitle = mCom.GetChild("Title").asTextField;
                mDesc = mCom.GetChild("Desc").asTextField;
                mTip = mCom.GetChild("Tip").asTextField;
                mOkBtn = mCom.GetChild("OkBtn").asButton;
                mOkBtn.onClick.Set(() => { OnOkCallback?.Invoke(); });
            }
            public void SetDesc(string desc)
            {
                mDesc.text = desc;
            }
            public void SetTitle(string title)
            {
                mTitle.text = title;
            }
            public void SetTip(string tip)
            {
                mTip.text = tip;
            }
        }

        /// <summary>
        /// Its children are named BtnOk and Loader, unlike the OkBtn and Loader3D used by the other
        /// pages, so the package must use these exact names.
        /// </summary>
        private class DownloadSuccellPanel
        {
            public GComponent mCom;
            Action OnOkCallback;
            GTextField mTitle;
            GButton mBtnOk;

            GTextField mDesc;
            public DownloadSuccellPanel(GComponent com, Action okCallback)
            {
                mCom = com;
                OnOkCallback = okCallback;
                Init();
            }
            void Init()
            {
                mTitle = mCom.GetChild("Title").asTextField;
                mBtnOk = mCom.GetChild("BtnOk").asButton;
                mDesc = mCom.GetChild("Desc").asTextField;
                mLoader = mCom.GetChild("Loader").asLoader3D;
                mBtnOk.onClick.Set(() => { OnOkCallback?.Invoke(); });
            }
            UISpineLoader spine;
            GLoader3D mLoader;
            public void ShowEffect()
            {
                // Unlike the loading pages, no third argument is passed to LoadSpine.
                spine = UISpineLoader.LoadSpine(mLoader, "prefab/eff_lianjiechenggong.prefab");
            }
            public void CloseEffect()
            {
                if (spine != null)
                {
                    spine.Dispose();
                    spine = null;
                }
            }
            public void SetDesc(string desc)
            {
                mDesc.text = desc;
            }
            public void SetTitle(string title)
            {
                mTitle.text = title;
            }

        }

        /// <summary>
        /// Title, description and OK button; the mediator gives it the cancel handler, so its OK
        /// button reports result 3.
        /// </summary>
        private class TipPanel
        {
            public GComponent mCom;
            Action OnOkCallback;
            GTextField mTitle;
            GTextField mDesc;
            GButton mOkBtn;
            public TipPanel(GComponent com, Action okCallback)
            {
                mCom = com;
                OnOkCallback = okCallback;
                Init();
            }
            void Init()
            {
                mTitle = mCom.GetChild("Title").asTextField;
                mDesc = mCom.GetChild("Desc").asTextField;
                mOkBtn = mCom.GetChild("OkBtn").asButton;
                mOkBtn.onClick.Set(() => { OnOkCallback?.Invoke(); });
            }
            public void SetDesc(string desc)
            {
                mDesc.text = desc;
            }
            public void SetTitle(string title)
            {
                mTitle.text = title;
            }
        }
        #endregion
    }
}
