/*
 * Runs a login web page inside an embedded browser drawn into a FairyGUI image. Show builds the
 * page URL, opens or reuses the browser, and starts a timeout timer. If the page does not load in
 * time, the waiting indicator is hidden and a retry/cancel dialog is shown, and the choice is
 * broadcast as a notification. Once the page loads, script functions are registered so the page
 * can hand back an authorization code, which is parsed and passed to the proxy's login call. Close
 * is the counterpart to Show: it hides the browser, restores the resolution, unhooks the update
 * and cancels the timer.
 */
using System;
using FairyGUI;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using ZenFulcrum.EmbeddedBrowser;


public class WeChatLoginController
{
    private EmbeddedBrowser mBrowser;
    private GImage webviewCom;

    private AppProxy mproxy;

    /// <summary>
    /// Seconds added up by the per-frame update, reset to zero each time it passes one second.
    /// </summary>
    private float timer;
    private GObject waitflag;

    /// <summary>
    /// Set when the browser is created, and BeginCapture requires it.
    /// </summary>
    private bool isInited = false;
    /// <summary>
    /// Static, so it applies to every instance; when true, the URL carries a stylesheet address
    /// under the same domain.
    /// </summary>
    public static bool useCss = false;
    /// <summary>
    /// 超时时间
    /// </summary>
    private int timeOut = 20000;
    /// <summary>
    /// 超时计时器
    /// </summary>
    private FSTimer thefsTimer;


    public WeChatLoginController(GImage webviewCom, AppProxy mproxy, GObject waitflag)
    {
        this.webviewCom = webviewCom;
        this.mproxy = mproxy;
        this.waitflag = waitflag;
    }

    private void DestoryTimer()
    {
        if (thefsTimer != null)
        {
            FSTimer.Cancel(ref thefsTimer);
            thefsTimer = null;
        }
    }

    public void Show()
    {
        ShowWaiting(true);
        // Any earlier timer is cancelled first, so calling Show again never leaves two timeouts
        // running.
        DestoryTimer();
        thefsTimer = FSTimer.Create(timeOut,
            async (bool cancel) =>
            {
                ShowWaiting(false);
                // When invoked with cancel set, only the waiting indicator is hidden; the dialog
                // is meant for a real timeout.
                if (cancel) return;
                var ret =await UIModule.MsgBox("网络错误", "网络出小差了\n请检查网络正常后重试", MsgBoxType.OK_Cancel, "networkError");
                // A result of 0 counts as cancel; any other answer closes the browser before
                // sending the retry notification.
                if (ret == 0)
                {
                    //取消
                    VeryFacade.Instance.SendNotificationImmediately("neterrorcancel");
                    return;
                }
                else {
                    Close();
                    //重试
                    VeryFacade.Instance.SendNotificationImmediately("neterrorretry");
                }

            });
        var stateKey = "state";
       
        #region 真身测试域名
        var appId = WebAPI.IsTesting ? "YOUR_WECHAT_TEST_APP_ID" : "YOUR_WECHAT_APP_ID";
        //静态页面
        var domain = WebAPI.IsTesting ? "https://wxlogin.testing.example/wechatv2" : "https://wxlogin.example/wechatv2";
        #endregion
        var cssUrlPath = "";
        if (WeChatLoginController.useCss)
        {
             cssUrlPath = domain + "/style.css";
        }
        // When useCss is false, cssUrlPath stays empty, so the query still ends with "&css=".
        var queryString = "?appid=" + appId + "&state=" + stateKey + "&style=black&css=" + cssUrlPath;
        var url = domain + "/index.html" + queryString;
        ShowWeb(url);
       
        // Removing the handler before adding it keeps exactly one subscription when Show is called
        // repeatedly; Close unsubscribes it.
        if (Application.isMobilePlatform)
        {
            AppModule.onUpdate -= AppModule_onUpdate;
            AppModule.onUpdate += AppModule_onUpdate;
        }
    }

    private void ShowWeb(string url)
    {
        if (mBrowser == null)
        {
            Debug.Log($"InitBrower url = {url}");

            // On low-memory iPhones, the resolution is lowered and browser creation waits for a
            // short timer; Close raises it back to 0.75.
            if (DeviceInfo.LowMemoryDevice && Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Utils.SetResolution(1);
                FSTimer.Create(500, (_b) =>
                {
                    if (string.IsNullOrEmpty(url) == false)
                    {
                        // Checked again because a browser may have been created during the delay.
                        if (mBrowser == null)
                        {
                            InitBrower(url);
                        }
                        else
                        {
                            mBrowser.LoadURL(url);
                        }
                    }
                });
            }
            else
            {
                InitBrower(url);
            }
        }
        else
        {

            mBrowser.LoadURL(url);            
        }
        // Null-conditional, because on the delayed path the browser does not exist yet, so the
        // call is skipped.
        mBrowser?.CallFunction("hideClose");
    }

    private void InitBrower(string url)
    {
        
        mBrowser = EmbeddedBrowser.Create(url, webviewCom);
        if (Application.isMobilePlatform)
        {
            UIUtil.MobileBrowsers.Add(mBrowser);
        }
        // Page load is what ends the waiting state and cancels the timeout.
        mBrowser.OnPageLoaded = () =>
        {
            Debug.Log("page loaded ");
            RegisterFunction();
            ShowWaiting(false);
            DestoryTimer();
        };
        isInited = true;

        // A page message on "window.close" closes the view the same way as the registered Close
        // function.
        mBrowser.OnMessageReceived += (path, args) =>
        {
            if (path == "window.close")
            {
                Close();
            }
        };
    }

    private void AppModule_onUpdate()
    {
        timer += Time.deltaTime;
        // Strictly greater than one second, so Ask4ode runs about once per second while
        // subscribed.
        if (timer > 1)
        {
            timer = 0;
            Ask4ode();
        }
    }
    private void RegisterFunction()
    {
        mBrowser.RegisterFunction("window.NotifyCode", (args) =>
        {
            // The page passes a JSON value, so the JSON branch of ParseArgs is used.
            ParseArgs(args?.AsJSON,false);
        });
        mBrowser.RegisterFunction("window.Close", (args) =>
        {
            Close();
        });
    }


    private void ParseArgs(string args,bool isCodestr = false)
    {
        Debug.Log("ParseArgs " + args);
        string code = string.Empty;//js传过来的验证码
        if (string.IsNullOrWhiteSpace(args))
        {
            return;
        }

        if (isCodestr)
        {
            code = args;
        }
        else
        {
            try
            {
                var jsonObject1 = LitJson.JsonMapper.ToObject(args);
                if (jsonObject1 != null && jsonObject1.Count > 0)
                {

                    // Takes the first element, so ["abc"] gives abc; a parse failure is logged and
                    // leaves code empty, which then stops the login.
                    code = jsonObject1[0].ToString();
                }
            }
            catch (Exception ex)
            {
                Debug.Log("ParseArgs error " + ex.Message);
            }
        }
        if (string.IsNullOrWhiteSpace(code))
        {
            Debug.Log("code is invalid");
            return;
        }
        mproxy.WechatLogin(code, "86");
    }

    private void Ask4ode()
    {
    }

    public void HandleNotification(string notifyName)
    {
    }


    public void Close()
    {
        if (mBrowser != null)
        {
            if (Application.isMobilePlatform)
            {
                UIUtil.MobileBrowsers.Remove(mBrowser);
            }
            mBrowser.Hide();
        }

        if (DeviceInfo.LowMemoryDevice && Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Utils.SetResolution(0.75f);
        }

        // Cleared so that the next Show creates a new browser through InitBrower instead of
        // reusing the hidden one.
        mBrowser = null;
        AppModule.onUpdate -= AppModule_onUpdate;
        ShowWaiting(false);
        DestoryTimer();
    }

    public async FSTask BeginCapture()
    {
        // Captures only after the page has loaded; otherwise it returns at once.
        if (mBrowser != null && isInited && mBrowser.IsLoaded)
        {
            await UIUtil.BeginCaptureWebView(this,true);

        }
    }

    public void EndCapture()
    {
        UIUtil.EndCaptureWebView(this);

    }

    

    /// <summary>
    /// 展示缓冲
    /// </summary>
    /// <param name="show"></param>
    private void ShowWaiting(bool show = true)
    {
        // Returns without change when there is no indicator or it is already in the requested
        // state.
        if (waitflag == null || waitflag.visible == show)
        {
            return;
        }
        waitflag.visible = show;
    }
}
