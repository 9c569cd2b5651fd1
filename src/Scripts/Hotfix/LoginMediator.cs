/*
 * Runs the login screen. OnCreate binds the widgets of the login view by name and wires their
 * handlers. OnRegister then resets the inputs, runs first-launch protocol consent, sends analytics
 * events and starts the Spine background. Phone input is reformatted by OnChangeInputPhone and
 * gated by RefreshButtonState before VerifyPhone passes the digits, code or password and
 * CountryCode to AppProxy. AppProxy answers through PureMVC notifications, which
 * HandleNotification turns into the SMS countdown, login success or failure, lobby entry, or
 * switches between QR and phone modes. Shared state includes mSeconds, the area-code selection
 * (isMainLandPhone, countryCode) and the id of the focused input.
 */
using System;
using Scripts.Application.Models;
using DG.Tweening;
using FairyGUI;
using FairyGUI.Utils;
using LitJson;
using PureMVC.Interfaces;
using SensorsAnalytics;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    using Application = UnityEngine.Application;

    /// <summary>
    /// Every widget field below stays null until OnCreate assigns it, so OnRegister, the
    /// notification handlers and the helpers all depend on OnCreate having bound the view.
    /// </summary>
    [View("Login.Common")]
    public class LoginMediator : VeryMediator
    {
        #region 常量

        /// <summary>
        /// Indices of the "state" controller on loginInputCom: 0 is phone input with SMS code, 1 is
        /// password entry and 2 is the WeChat QR page. ResetMode compares against the literal 2.
        /// </summary>
        private const int StateInputPhone = 0;
        private const int StateInputPassword = 1;
        private const int StateQRCode = 2;
        /// <summary>
        /// Indices of the SMS button's "stateVerfyCode" controller. The state is set only by
        /// RefreshButtonState (send or disabled), OnVerfyCodeSent (countdown) and CoundDownAsync
        /// (resend).
        /// </summary>
        private const int VerfyCodeSendSMS = 0;
        private const int VerfyCodeCoundDown = 1;
        private const int VerfyCodeResendSMS = 2;
        private const int VerfyCodeDisable = 3;
        /// <summary>
        /// Digit count, with spaces stripped, that a mainland number must reach before the SMS and
        /// login buttons become touchable.
        /// </summary>
        private const int MaxLength = 11;

        /// <summary>
        /// Upper digit bound that VerifyPhone accepts for a non-mainland number; the lower bound is
        /// foreignPhoneLenght.
        /// </summary>
        private const int MaxForeignLen = 15;
        /// <summary>
        /// Field limits count the display spaces too. OnChangeInputPhone puts two spaces between
        /// groups, so 11 mainland digits become 3+2+4+2+4 = 15 characters, and 15 foreign digits
        /// become 3+2+4+2+4+2+4 = 21.
        /// </summary>
        private const int CNINPUTMAXLENGTH = 15;
        private const int FOREIGNINPUTMAXLEN = 21;

        #endregion

        #region 视图元素

        /// <summary>
        /// Parent of all login inputs and buttons; Adapt scales this one component as a unit.
        /// </summary>
        protected GComponent loginInputCom;

        protected GTextInput mInputPassword;

        protected GTextInput mInputPhone;
        protected GTextInput mInputVeryfyCode;

        private GButton mBtnCheckAgree;
        private GTextField mBtnSMSText;
        private GTextField mTxtCodeInfo;
        private GTextField mTxtloginMode;
        private Controller mCtrlState;
        private Controller mCtrlVerfyCode;
        private Controller mCtrlDown;
        private GButton mToggleTesting;
        private GButton mToggleT0;

        private GObject prompt_phone;
        private GObject prompt_code;
        private GObject prompt_pwd;
        private GButton btnClearPhone;
        private GButton btnClearPwd;
        private GButton btnClearVeryfy;
        private GButton btnSMS;

        private GButton btnLoginWithPwd;
        private GButton btnLoginWithCode;
        private GLoader codeImg;

        #endregion

        /// <summary>
        /// Fetched from the facade in OnCreate. It sends the SMS, login, QR and area-code requests
        /// whose results come back as notifications.
        /// </summary>
        protected AppProxy mProxy;
        private GObject btnWechat;
        private GObject btnPhone;
        private GComboBox areacomb;
        /// <summary>
        /// Empty until OnComb applies an area code; CountryCode reports "86" while it is empty.
        /// </summary>
        private string countryCode = string.Empty;
        /// <summary>
        /// Minimum digit count for a non-mainland number, used both for button gating and for
        /// VerifyPhone.
        /// </summary>
        private int foreignPhoneLenght = 7;

        /// <summary>
        /// Serves twice: as the template variable name that OnCreate writes into mTxtCodeInfo as
        /// "{sendTips}", and as the I18N key whose text OnVerfyCodeSent substitutes into it.
        /// </summary>
        private const string sendTips = "sendTips";

        public override string MediatorName => "LoginMediator";
        private GLoader bgLoader;

        private GButton btnCheckPwd;
        private Controller Switchctrl;
        /// <summary>
        /// Mirror of the PlayerPrefs "ShowedFree" flag, reloaded on each CheckFressCourse call.
        /// </summary>
        private bool isShowedFree = false;
        /// <summary>
        /// Login method last chosen, set by VerifyPhone(bool) or WetLogin. It is attached to the
        /// success and failure events in OnLoginResult.
        /// </summary>
        private string _loginType;
        /// <summary>
        /// Set for Android new users in OnRegister and by ShowProtocol; when true, CheckFressCourse
        /// receives "1".
        /// </summary>
        private bool isNewInstall = false;

        /// <summary>
        /// Id of the input that currently has focus. RefreshButtonState shows a clear button only
        /// for the focused, non-empty field.
        /// </summary>
        private string onFouseInputObjID = string.Empty;
        UISpineLoader spine;

        /// <summary>
        /// Debounce for SendVerfyCode, set on every attempt and cleared by a one-second timer.
        /// </summary>
        private bool send = false;
        private GLoader3D spineLoader;
        /// <summary>
        /// Remaining countdown seconds. While above zero, clicks on the SMS button are ignored and
        /// RefreshButtonState leaves the countdown controller state alone.
        /// </summary>
        private int mSeconds = 0;
        /// <summary>
        /// Set once area codes are loaded, so InitAreaCode never fills the combo list twice.
        /// </summary>
        private bool isInited = false;
        private GObject refreshTips;
        private GButton btn_refresh;
        /// <summary>
        /// Comes from the selected area code and decides between the 11-digit mainland rules and
        /// the foreign length range.
        /// </summary>
        private bool isMainLandPhone = false;
        private GImage web;
        private GRichTextField tips;
        /// <summary>
        /// Controller name on each dropdown item; index 1 marks the selected item and 0 the others.
        /// </summary>
        private string ctrlName = "selected";
        private GList gList;
        private int flagIndex = 2;
        public override void OnCreate()
        {
            // Widgets are found by child name and wired once here. prompt_phone, prompt_code and
            // prompt_pwd are assigned further down, so the clear and mode lambdas that use them
            // can only work after this method has finished.
            HotLog.LogTrack(MediatorName, "OnCreate()");

            bgLoader = ViewComponent.GetChild("bgLoader").asLoader;
            // The background URL comes from AppModule and depends on GlobalDefine.UseUniversal.
            bgLoader.url = AppModule.GetLoginBackgroundUrl(GlobalDefine.UseUniversal);

            var thisWindow = ViewComponent;
            mProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            loginInputCom = thisWindow.GetChild("loginInput").asCom;
            mCtrlState = loginInputCom.GetController("state");
            // The SMS button has its own controller that selects its send, countdown, resend or
            // disabled look.
            mCtrlVerfyCode =
                (loginInputCom.GetChild("btnSMS").asButton as GComponent).GetController("stateVerfyCode");
            mInputPassword = loginInputCom.GetChildByPath("inputPassword").asTextInput;
            mInputPhone = loginInputCom.GetChildByPath("inputPhone").asTextInput;

            btnClearPhone = loginInputCom.GetChild("btnClearPhone").asButton;
            btnClearPwd = loginInputCom.GetChild("btnClearPwd").asButton;
            btnClearVeryfy = loginInputCom.GetChild("btnClearVeryfy").asButton;

            mInputVeryfyCode = loginInputCom.GetChild("inputVeryfyCode").asTextInput;
            mTxtCodeInfo = loginInputCom.GetChild("txtCodeInfo").asTextField;

            mBtnCheckAgree = loginInputCom.GetChild("checkAgree").asButton;
            // The QR loader may be absent from the layout; ShowWeChatLogin skips the QR work when
            // it is null.
            codeImg = loginInputCom.GetChild("codeImg")?.asLoader;

            spineLoader = ViewComponent.GetChild("LoginAnim").asLoader3D;
            // Each clear button empties its field, shows the prompt again and re-runs button
            // gating, because an empty field drops below the length the login buttons require.
            btnClearPhone.onClick.Add(() =>
            {
                mInputPhone.text = "";
                btnClearPhone.visible = false;
                prompt_phone.visible = true;
                RefreshButtonState();
            });
            btnClearPwd.onClick.Add(() =>
            {
                mInputPassword.text = "";
                btnClearPwd.visible = false;
                prompt_pwd.visible = true;
                RefreshButtonState();
            });
            btnClearVeryfy.onClick.Add(() =>
            {
                mInputVeryfyCode.text = "";
                btnClearVeryfy.visible = false;
                prompt_code.visible = true;
                RefreshButtonState();
            });
            // The agreement checkbox is mirrored into the proxy, and the WeChat SDK is initialised
            // only when the box becomes checked.
            mBtnCheckAgree.onChanged.Add(() =>
            {
                mProxy.AgreeProtocol = mBtnCheckAgree.selected;
                if (mBtnCheckAgree.selected)
                {
                    mProxy.InitWechatSDK();
                }
            });
            // The testing toggles exist only in some layouts. Switching the environment also
            // re-initialises SensorsData against the matching server and, if it has not been sent
            // yet, sends the start-up event once.
            var testObj = thisWindow.GetChild("toggleTesting");
            if (testObj != null)
            {
                mToggleTesting = testObj.asButton;
                mToggleTesting.onChanged.Add(() =>
                {
                    WebAPI.IsTesting = mToggleTesting.selected;
                    SensorsAnalytics.SensorsDataAPI.Init(WebAPI.IsTesting
                        ? TrackSettings.TestServerUrl
                        : TrackSettings.ServerUrl);
                    if (!BaseLauncher.HasSendStartUp)
                    {
                        BaseLauncher.HasSendStartUp = true;
                        SensorsDataAPI.Track("u3d_app_start_up",
                            mProxy.BuildCommonTrackProperties(false));
                    }
                });
            }

            var t0Obj = thisWindow.GetChild("toggleT0");
            if (t0Obj != null)
            {
                mToggleT0 = t0Obj.asButton;
                mToggleT0.onChanged.Add(() => { WebAPI.UseT0 = mToggleT0.selected; });
            }

            // The phone field accepts spaces because OnChangeInputPhone inserts them itself. The
            // code field takes exactly the 6 digits that RefreshButtonState and VerifyPhone
            // expect.
            mInputPhone.inputTextField.maxLength = CNINPUTMAXLENGTH;
            mInputPhone.inputTextField.restrict = @"[0-9\s]";
            mInputVeryfyCode.inputTextField.maxLength = 6;
            mInputVeryfyCode.inputTextField.restrict = @"[0-9]";
            mInputPassword.inputTextField.displayAsPassword = true;
            mInputPassword.inputTextField.maxLength = 16;
            mInputPhone.promptText = string.Empty;
            mInputPassword.promptText = string.Empty;
            mInputVeryfyCode.promptText = string.Empty;

            // Only phone edits go through reformatting; password and code edits just re-run button
            // gating.
            mInputPhone.onChanged.Add(OnChangeInputPhone);
            mInputPassword.onChanged.Add(RefreshButtonState);
            mInputVeryfyCode.onChanged.Add(RefreshButtonState);

            var txt_version = thisWindow.GetChild("version").asTextField;
            txt_version.text = AppModule.GetVersionString();

            GButton btnPasswordMode = loginInputCom.GetChild("btnPasswordMode").asButton;
            // Entering password mode clears the password and switches to state 1. The code-mode
            // button below clears the code and returns to state 0.
            btnPasswordMode.onClick.Add(() =>
            {
                mInputPassword.text = "";
                prompt_pwd.visible = true;
                mCtrlState.selectedIndex = StateInputPassword;
                RefreshButtonState();
            });
            GButton btnVeryfyMode = loginInputCom.GetChild("btnVeryfyMode").asButton;
            btnVeryfyMode.onClick.Add(() =>
            {
                mInputVeryfyCode.text = "";
                prompt_code.visible = true;
                mCtrlState.selectedIndex = StateInputPhone;
                RefreshButtonState();
            });

            btnSMS = loginInputCom.GetChild("btnSMS").asButton;
            // A click goes through ClickVerfyCodeHandle, which calls SendVerfyCode only once the
            // countdown has ended.
            btnSMS.onClick.Add(ClickVerfyCodeHandle);
            mBtnSMSText = (btnSMS as GComponent).GetChild("title").asTextField;

            btnLoginWithPwd = loginInputCom.GetChild("btnLoginWithPwd").asButton;
            btnLoginWithPwd.onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, "Click LoginWithPwd");
                // Both login buttons share VerifyPhone(bool): false sends the password and true
                // sends the 6-digit SMS code.
                VerifyPhone(false);
            });
            btnLoginWithCode = loginInputCom.GetChild("btnLoginWithCode").asButton;
            btnLoginWithCode.onClick.Add(() =>
            {
                HotLog.LogTrack(MediatorName, "Click btnLoginWithCode");
                VerifyPhone(true);
            });

            GRichTextField dclc = loginInputCom.GetChild("txtAgreement").asRichTextField;
            // The agreement line is the "Agree1" text followed by the link markup from
            // ConstructTextAgreement; clicks on its links go to OnClickLink.
            dclc.text = I18NEx.Str("Agree1").Value + UIUtil.ConstructTextAgreement(true);
            dclc.onClickLink.Add(OnClickLink);
            HtmlParseOptions ops = dclc.richTextField.htmlParseOptions;
            ops.linkUnderline = false;
            var btnQuit = ViewComponent.GetChild("btnQuit").asButton;
            btnQuit.visible = true;
            // Set replaces any handler already attached, so only OnClickExitApp responds.
            btnQuit.onClick.Set(OnClickExitApp);

            var btnVisitor = thisWindow.GetChild("btnVisitor")?.asButton;
            if (btnVisitor != null)
            {
                // The guest button is shown, and its handler attached, only when
                // GlobalSettings.EnableGuestLogin is on.
                btnVisitor.visible = GlobalSettings.EnableGuestLogin;
                if (btnVisitor.visible)
                {
                    btnVisitor.onClick.Add(() => { VisitorPhone(); });
                }
            }

            btnWechat = loginInputCom.GetChild("btnWechat");

            // btnWechat
            btnWechat?.onClick.Add(async () =>
            {
                // If the agreement is unchecked, PopupAgreePanel asks for it. A result of 1 checks
                // the box and continues, 0 aborts, and any other value continues to WetLogin
                // without checking the box.
                if (!mBtnCheckAgree.selected)
                {
                    var res = await PopupAgreePanel();
                    Debug.Log($"res = {res}");
                    if (res == 1)
                    {
                        mBtnCheckAgree.selected = true;
                    }
                    else if (res == 0)
                    {
                        return;
                    }
                }

                WetLogin();
            });
            btnPhone = loginInputCom.GetChild("btnPhone");
            btnPhone.onClick.Add(ToPhoneMode);
            tips = loginInputCom.GetChild("tips").asRichTextField;
            tips.text = I18NEx.Str("CodeExpire").Value;
            ShowTips(false);

            // Plain template text; OnVerfyCodeSent fills the sendTips variable with SetVar and
            // FlushVars.
            mTxtCodeInfo.text = "{" + sendTips + "}";

            prompt_phone = loginInputCom.GetChild("prompt_phone");
            prompt_code = loginInputCom.GetChild("prompt_code");
            prompt_pwd = loginInputCom.GetChild("prompt_pwd");
            prompt_phone.asTextField.text = (string)I18NEx.Str("InputPhoneNumber");
            prompt_code.asTextField.text = (string)I18NEx.Str("InputVerifyCode");

            // The focus handlers hide the prompt while a field is being edited and show it again
            // on focus-out if the field is empty.
            RegisterFocus(mInputPhone, prompt_phone);
            RegisterFocus(mInputVeryfyCode, prompt_code);
            RegisterFocus(mInputPassword, prompt_pwd);

            var cmpt_CheckPwd = loginInputCom.GetChild("cmpt_CheckPwd").asCom;
            btnCheckPwd = cmpt_CheckPwd.GetChild("btnCheck").asButton;
            Switchctrl = cmpt_CheckPwd.GetController("switch");
            // Flipping showAsPwd toggles masking and moves the switch controller in the same step.
            btnCheckPwd.onClick.Set(() => { showAsPwd = !showAsPwd; });
            refreshTips = loginInputCom.GetChild("tips_Refresh");
            btn_refresh = loginInputCom.GetChild("btn_refresh").asButton;
            btn_refresh?.onClick.Set(() => { RefreshQRCode(); });

            // The refresh tip starts hidden; ShowWeChatLogin shows it when a QR fetch returns an
            // empty session or image.
            EnableRefresh(false);

            // Area codes load asynchronously. Until they arrive, isMainLandPhone is false and
            // CountryCode reports "86".
            InitAreaCode();
            web = loginInputCom.GetChild("web").asImage;
            // Adapt runs last because it scales loginInputCom, which must already be bound.
            Adapt();
        }

        private async FSTask CheckFressCourse(string state = "0")
        {
            // The free-course page is shown at most once per device: "ShowedFree" is written only
            // after ExhibitFreeCourse reports success. Only state "1" (a new install) triggers the
            // check; "0" does nothing.
            isShowedFree = PlayerPrefs.GetInt("ShowedFree", 0) > 0;
            if (isShowedFree)
            {
                Debug.Log("showed yet return");
                return;
            }

            if (state == "1")
            {
                //新用户首次登陆
                var k = await mProxy.CheckFreeCourse();
                HotLog.Trace($"CheckFreeCourse result{k}");
                if (k != null)
                {

                    bool exhibited = await mProxy.ExhibitFreeCourse(k);
                    HotLog.Trace($"ExhibitFreeCourse result{exhibited}");

                    if (exhibited)
                    {
                        mProxy.TrackChanel("coding_major_getCoursePage_show", "loginPage", k);
                        PlayerPrefs.SetInt("ShowedFree", 1);
                    }
                }

            }
        }

        protected virtual void Adapt()
        {
            // Only exact mobile resolutions are matched. 2560x1600 and 1920x1200 scale to 1.2;
            // 2048x1536 and 2360x1640 return without changing the scale; 1536x1152 and any other
            // resolution apply a scale of 1.
            if (!Application.isMobilePlatform)
            {
                return;
            }

            Resolution resolution = Screen.currentResolution;
            float scale = 1f;
            if (resolution.width == 2560 && resolution.height == 1600)
            {
                WeChatLoginController.useCss = true;
                scale = 1.2f;
            }
            else if (resolution.width == 1920 && resolution.height == 1200)
            {
                WeChatLoginController.useCss = true;
                scale = 1.2f;
            }
            else if (resolution.width == 2048 && resolution.height == 1536)
            {
                WeChatLoginController.useCss = true;
                return;
            }
            else if (resolution.width == 2360 && resolution.height == 1640)
            {
                WeChatLoginController.useCss = true;
                return;
            }
            else if (resolution.width == 1536 && resolution.height == 1152)
            {
                WeChatLoginController.useCss = true;
            }

            // Keeps the scale between 0.5 and 1.5; the values chosen above already fall inside
            // this range.
            scale = Mathf.Clamp(scale, 0.5f, 1.5f);
            Debug.Log("scale = " + scale);

            loginInputCom.scale = scale * Vector2.one;
        }

        private void ClickVerfyCodeHandle(EventContext context)
        {
            // Clicks while mSeconds is above zero do nothing, so the SMS request cannot be resent
            // during the countdown.
            if (mSeconds > 0)
            {
            }
            else SendVerfyCode();
        }

        private bool showAsPwd
        {
            // Reads the masking state straight from the input field. The setter keeps the switch
            // controller in step: index 0 when masked, 1 when shown.
            get
            {
                return mInputPassword.inputTextField.displayAsPassword;
            }
            set
            {
                mInputPassword.inputTextField.displayAsPassword = value;
                Switchctrl.selectedIndex = value ? 0 : 1;
            }
        }

        private void RegisterFocus(GTextInput input, GObject prompt)
        {
            // Each input gets a focus-in and a focus-out handler bound to its own prompt.
            input.onFocusIn.Add((context) => { HandleFouse(prompt, input, true); });
            input.onFocusOut.Add((context) => { HandleFouse(prompt, input, false); });
        }

        protected virtual void HandleFouse(GObject prompt, GTextInput input, bool fouse)
        {
            // On focus-in, the input id is recorded and the prompt hidden. On focus-out, the
            // prompt returns only if the field is empty and the id is cleared, so
            // RefreshButtonState hides that field's clear button.
            if (prompt != null && input != null)
            {
                if (fouse)
                {
                    onFouseInputObjID = input.id;
                    prompt.visible = false;
                }
                else
                {
                    prompt.visible = string.IsNullOrEmpty(input.text);
                    onFouseInputObjID = string.Empty;
                }

                RefreshButtonState();
            }
        }

        private void ShowTips(bool show)
        {
            // Shows the expiry tip and dims the QR image to alpha 0.3; hiding the tip restores
            // full opacity.
            if (tips == null)
                return;
            tips.visible = show;
            codeImg.alpha = show ? 0.3f : 1;
        }

        private void EnableRefresh(bool enable)
        {
            if (refreshTips != null)
            {
                refreshTips.visible = enable;
            }
        }

        private void OnCodeExpire()
        {
            // Makes the QR image touchable again and marks it as expired.
            codeImg.touchable = true;
            ShowTips(true);
        }

        private async void OnClickExitApp()
        {
            // Each step is awaited here, so EndCapture runs only after the exit dialog returns.
            // The ESCAPE path in HandleNotification calls the same three steps without awaiting
            // them.
            await WeChatLoginController.BeginCapture();
            await VeryFS.Framework.Runtime.Utils.ShowExitApp();
            WeChatLoginController.EndCapture();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove()");

            // Disposes the Spine animation created by LoadSpine.
            DestroySpine();
        }

        public override async void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister()");
            // Each registration puts the screen back into a clean phone-entry state before the
            // consent and tracking steps run.
            mProxy.Status = AppStatus.Login;

            // On an invalid launch, the method shows an installation error, quits the application
            // and skips everything below.
            if (!SystemUtil.IsValidLaunch())
            {
                await FSTask.Delay(100);
                await UIUtil.MsgBox("MsgBoxStyle1.Common", "安装错误", "MAC用户请拖入应用程序安装后使用", "关闭", "");
                Application.Quit();
                return;
            }

            mCtrlState.selectedIndex = StateInputPhone;
            mInputPassword.text = "";
            mInputPhone.text = "";
            mInputVeryfyCode.text = "";
            RefreshButtonState();
            // The testing toggles reflect the current WebAPI flags and are visible only in testing
            // builds.
            if (mToggleTesting != null)
            {
                mToggleTesting.selected = WebAPI.IsTesting;
                mToggleTesting.visible = AppDefines.IsTesting;
            }

            if (mToggleT0 != null)
            {
                mToggleT0.selected = WebAPI.UseT0;
                mToggleT0.visible = AppDefines.IsTesting;
            }

            var isNewUser = mProxy.IsNewUser;
            // An Android new user is treated as having already agreed. The new-user flag is
            // cleared, AgreeProtocol is set, the protocol popup is skipped, and isNewInstall makes
            // install tracking and CheckFressCourse("1") run.
            if (isNewUser && Application.platform == RuntimePlatform.Android)
            {
                isNewUser = false;
                mProxy.IsNewUser = false;
                mProxy.AgreeProtocol = true;
                isNewInstall = true;
            }

            // The checkbox always starts unchecked, so login and WeChat actions still go through
            // PopupAgreePanel.
            mBtnCheckAgree.selected = false;
            HotLog.Info($"isNewUser {isNewInstall} isNewInstall = {isNewUser}");
            if (isNewUser || isNewInstall)
            {
                mProxy.TrackInstall();
            }

            // On desktop, IsNewUser is cleared after the protocol step. On mobile, it is cleared
            // only by the accepted iOS branch of ShowProtocol.
            if (isNewUser)
            {
                mProxy.AgreeProtocol = mBtnCheckAgree.selected;

                if (!AppDefines.IsAirTest)
                    await ShowProtocol();
                if (!Application.isMobilePlatform)
                    mProxy.IsNewUser = false;
            }
            else
            {
                if (mBtnCheckAgree.selected)
                {
                    mProxy.InitWechatSDK();
                }

                // Returning users start with the password masked.
                showAsPwd = true;
            }

            Reset_prompt();

            var prop = SensorsDataAPI.GetSuperProperties();
            if (prop != null)
            {
                Debug.Log(prop);
            }

            var commonProps = mProxy.BuildCommonTrackProperties(false);
            SensorsDataAPI.Track("u3d_login_page_show", commonProps);
            WebAPI.Instance.TrackU3D(mProxy.BuildTrackU3DData("u3d_login_page_show"));

            LoadSpine();
            RequestFocus();
            ResetCombDrop();
            // The free-course check is awaited before the start-up result is reported.
            await CheckFressCourse(isNewInstall ? "1" : "0");

            // 启动结果
            if (!BaseLauncher.HasSendStartupResult && GlobalDefine.SendStartupResult)
            {
                // The start-up result is reported once, with the elapsed launch time in
                // milliseconds: for example, 2.345 s since LaunchStartRealtime becomes 2345. The
                // start-up flag file is deleted afterwards.
                var startTime = Time.realtimeSinceStartupAsDouble -
                                BaseLauncher.LaunchStartRealtime;
                commonProps["exit_type"] =
                    BaseLauncher.LastStartSuccess ? "0" : "1"; // 0:退出时尝试启动中 1:应用运行中未退出
                commonProps["detail_value"] = (int)(startTime * 1000);
                commonProps["elevel"] = "info"; // 日志等级（info/warn/error）
                commonProps["firstEnter"] = BaseLauncher.FirstEnter;
                if (BaseLauncher.HasHotUpdate)
                    SensorsDataAPI.Track("u3d_app_start_up_result_with_updating", commonProps);
                else
                    SensorsDataAPI.Track("u3d_app_start_up_result", commonProps);
                BaseLauncher.DeleteStartUpFlagFile();
            }

            // Clears HomepageLocalCCTask.isSuccess each time the login page registers.
            HomepageLocalCCTask.isSuccess = false;
        }

        private void ResetCombDrop()
        {
            // Setting IsDown to false moves the combo's "isDown" controller to its closed index.
            IsDown = false;
        }

        private void RequestFocus()
        {
            // The phone field takes focus only when it is empty.
            if (string.IsNullOrEmpty(mInputPhone.text))
            {
                mInputPhone.RequestFocus();
            }
        }

        private void Reset_prompt()
        {
            prompt_code.visible = true;
            prompt_phone.visible = true;
            prompt_pwd.visible = true;
        }

        private async FSTask ShowProtocol()
        {
            // Marks the session as a new install, so CheckFressCourse receives "1" afterwards.
            isNewInstall = true;
            await FSTask.Delay(100);

            string protocolText = I18NEx.Str("PrivacyProtocolText").Format(
                GlobalSettings.AppName,
                UIUtil.ConstructTextAgreement(true));
            var res = await Facade.ShowWindowAsync("PopupProtocol.Common",
                new object[] { protocolText }, true);

            // On iOS, declining the protocol quits. Accepting opens the child-protection popup; if
            // that returns 0, the parent-agreement popup follows, and a 0 there quits. Any other
            // path clears IsNewUser.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (res == 1)
                {
                    var childRes = await Facade.ShowWindowAsync("PopupChildProtect.Common", null,
                        true);
                    if (childRes == 0)
                    {
                        var parentRes = await Facade.ShowWindowAsync("PopupParentAgree.Common",
                            null, true);
                        if (parentRes == 0)
                        {
                            Application.Quit();
                            return;
                        }
                    }

                    mProxy.IsNewUser = false;
                    mProxy.AgreeProtocol = mBtnCheckAgree.selected;
                    if (mBtnCheckAgree.selected)
                    {
                        mProxy.InitWechatSDK();
                    }
                }
                else
                {
                    Application.Quit();
                }
            }
            else
            {
                // On other platforms, the checkbox state is only mirrored. Because OnRegister has
                // just unchecked it, the SDK initialises here only if the user checked it during
                // the popup.
                mProxy.AgreeProtocol = mBtnCheckAgree.selected;
                if (mBtnCheckAgree.selected)
                {
                    mProxy.InitWechatSDK();
                }
            }
        }


        private void RefreshButtonState()
        {
            // This is the central gate for all buttons. Example: "138  0013  8000" strips to 11
            // digits, so the SMS button unlocks on mainland rules; with a 6-digit code also
            // entered, code login becomes touchable.
            bool interestInputPhone = isMainLandPhone ? phoneNumber.Length >= MaxLength : phoneNumber.Length >= foreignPhoneLenght;

            bool interestVerifyCodeInput = mInputVeryfyCode.text.Length == 6;
            bool interestPasswordInput = mInputPassword.text.Length > 0;
            btnClearPhone.visible = mInputPhone.text.Length > 0 && onFouseInputObjID == mInputPhone.id;
            btnClearVeryfy.visible = mInputVeryfyCode.text.Length > 0 && onFouseInputObjID == mInputVeryfyCode.id;
            btnClearPwd.visible = interestPasswordInput && onFouseInputObjID == mInputPassword.id;

            btnSMS.touchable = interestInputPhone;


            // During a countdown the controller stays on the countdown state; afterwards it shows
            // send or disabled depending on the phone length.
            if (mSeconds <= 0)
            {
                mCtrlVerfyCode.SetSelectedIndex(interestInputPhone ? VerfyCodeSendSMS : VerfyCodeDisable);
            }

            btnSMS.grayed = !btnSMS.touchable;

            btnLoginWithCode.touchable = interestInputPhone && interestVerifyCodeInput;
            btnLoginWithPwd.touchable = interestPasswordInput && interestInputPhone;

            SetButtonGray(btnLoginWithCode, !btnLoginWithCode.touchable);
            SetButtonGray(btnLoginWithPwd, !btnLoginWithPwd.touchable);
        }

        private void SetButtonGray(GButton btn, bool grayed = false)
        {
            if (btn == null) return;
            // The button's "button" controller shows index 4 for the grayed look and 0 for the
            // normal look.
            Controller ctrlButtonState = btn.GetController("button");
            ctrlButtonState.SetSelectedIndex(grayed ? 4 : 0);
        }

        private async void SendVerfyCode()
        {
            // The guard is set before validation, so even an invalid phone blocks another attempt
            // for one second. The timer clears it unless the timer was cancelled.
            if (send)
                return;
            send = true;
            FSTimer.Create(1000, (cancel) =>
            {
                if (!cancel)
                {
                    send = false;
                }
            });
            if (!VerifyPhone())
            {
                return;
            }

            if (mSeconds > 0)
            {
                Facade.ShowHint((string)I18NEx.Str("PleaseWait"), false);
                return;
            }

            // The info text stays hidden until the SEND_VRCODE_RESULT or
            // EVENT_LOGIN_SENT_VERFYCODE notification brings OnVerfyCodeSent.
            mTxtCodeInfo.visible = false;
            string phone = phoneNumber;
            await mProxy.SendVerfyCode(phone, CountryCode);
        }

        private async void VerifyPhone(bool isVerfyCode)
        {
            // The click is tracked before the agreement check, so aborted attempts are counted as
            // well.
            var prop = mProxy.BuildCommonTrackProperties(false);
            _loginType = isVerfyCode ? "phoneAuthcode" : "phonePassword";
            prop["loginType"] = _loginType;
            SensorsDataAPI.Track("u3d_login_button_click", prop);

            if (!mBtnCheckAgree.selected)
            {
                var res = await PopupAgreePanel();
                Debug.Log($"res = {res}");
                if (res == 1)
                {
                    mBtnCheckAgree.selected = true;
                }
                else if (res == 0)
                {
                    return;
                }
            }

            // The phone number is validated before the password or code, and each failed check
            // shows its own hint.
            if (!VerifyPhone())
            {
                return;
            }

            string authCode;
            if (!isVerfyCode)
            {
                authCode = mInputPassword.text;
                if (authCode.Length == 0)
                {
                    Facade.ShowHint((string)I18NEx.Str("InputPasswordHint"), false);
                    RefreshButtonState();
                    return;
                }
            }
            else
            {
                authCode = mInputVeryfyCode.text;
                if (authCode.Length != 6)
                {
                    Facade.ShowHint((string)I18NEx.Str("InputVerifyCodeHint"), false);
                    RefreshButtonState();
                    return;
                }
            }

            // Spaces added by the formatting are stripped before sending; the outcome arrives as
            // EVENT_LOGIN_RESULT.
            string phone = mInputPhone.text.Replace(" ", string.Empty);
            mProxy.VerifyPhone(phone, authCode, isVerfyCode, CountryCode);
        }

        private void VisitorPhone()
        {
            // A guest login needs the agreement box checked, then sends the fixed number and
            // password strings with area code "86".
            if (!mBtnCheckAgree.selected)
            {
                Facade.ShowHint((string)I18NEx.Str("AgreeProtocol"));
            }
            else
                mProxy.VerifyPhone("10000000000", "<GUEST_PASSWORD>", false, "86");
        }

        public override string[] ListNotificationInterests()
        {
            // Returns the shared static array, listing the names that HandleNotification switches
            // on.
            return notificationInterests;
        }

        private static readonly string[] notificationInterests =
        {
            "EVENT_LOGIN_SENT_VERFYCODE",
            AppCmd.SEND_VRCODE_RESULT,
            "EVENT_LOGIN_RESULT",
            "event_login_QrCodeExpire",
            "EVENT_TIP_BIND",
            "EVENT_FRESHQRCODE",
            "ESCAPEKEYDOWN",
            "neterrorcancel",
            "neterrorretry",
            "EVENT_LINKCLICK",
        };

        public override void HandleNotification(INotification notification)
        {
            // Dispatches by notification name. Each Body is cast to the type its sender is
            // expected to use: an int for seconds, a bool for results, a Tuple for QR expiry and
            // an EventContext for links.
            HotLog.Trace("{0}.HandleNotification({1})", MediatorName, notification.Name);
            switch (notification.Name)
            {
                case "EVENT_LOGIN_SENT_VERFYCODE":
                    OnVerfyCodeSent((int)notification.Body);
                    break;
                case AppCmd.SEND_VRCODE_RESULT:
                    // The code request of SendVerfyCode: sent starts the same 60-second countdown, a failure shows its hint.
                    if ((bool)notification.Body)
                        OnVerfyCodeSent(60);
                    else
                        Facade.ShowHint(notification.Type, false);
                    break;
                case "EVENT_LOGIN_RESULT":
                    // The notification Type carries the failure message. ResetMode then moves
                    // mobile users off the QR page.
                    OnLoginResult((bool)notification.Body, notification.Type);
                    ResetMode();
                    break;
                case "event_login_QrCodeExpire":
                    // Only an expiry with Item1 true and the Login check type marks the QR image
                    // as expired; Bind and other types are only logged.
                    var VerifyBody = (Tuple<bool, AppProxy.CheckType>)notification.Body;
                    if (VerifyBody.Item1)
                    {
                        switch (VerifyBody.Item2)
                        {
                            case AppProxy.CheckType.Login:
                                OnCodeExpire();
                                break;
                            case AppProxy.CheckType.Bind:
                            default:
                                break;
                        }

                        HotLog.Info($"二维码过期，刷新  type: {VerifyBody.Item2}");
                    }

                    break;
                case "EVENT_TIP_BIND":
                    HideLoginQRCode();
                    mProxy.ShowBindQRCode(false);
                    break;
                case "EVENT_FRESHQRCODE":
                    RefreshQRCode();
                    break;
                case "ESCAPEKEYDOWN":
                    // The exit dialog opens only when the login window is current and events are
                    // not being ignored.
                    if (UIUtil.CurrentIsLogin() && !UIUtil.IgionEvent())
                    {
                        WeChatLoginController.BeginCapture();
                        VeryFS.Framework.Runtime.Utils.ShowExitApp();
                        WeChatLoginController.EndCapture();
                    }

                    break;
                case "EVENT_LINKCLICK":
                    var prop = mProxy.BuildCommonTrackProperties(false);
                    prop["elementName"] = "agreementTerms";
                    SensorsDataAPI.Track("u3d_login_unselectedClause_popup_click", prop);
                    OnClickLink((EventContext)notification.Body);
                    break;
                case "neterrorcancel":
                    // Cancelling a network error returns to phone entry; retrying shows the WeChat
                    // view again.
                    ToPhoneMode(null);
                    break;
                case "neterrorretry":
                    WeChatLoginController.Show();
                    break;
                default:
                    // Any name not handled above is logged as an error.
                    HotLog.Error("{0}:unhandle event {1}", MediatorName, notification.Name);
                    break;
            }
        }

        private void HideLoginQRCode()
        {
            // Going back to phone mode also cancels QR polling before the image is hidden.
            ToPhoneMode(null);
            if (codeImg != null)
            {
                codeImg.visible = false;
            }
        }



        private async void OnLoginResult(bool success, string msg)
        {
            // Re-gates the buttons on both outcomes before reporting.
            RefreshButtonState();
            if (!success)
            {
                // A failure shows the message, tracks the same event name with elevel "error", and
                // sends the U3D event with the message and -1.
                Facade.ShowHint(msg);

                var prop = mProxy.BuildCommonTrackProperties(true);
                prop["loginType"] = _loginType;
                prop["elevel"] = "error";
                SensorsDataAPI.Track("u3d_login_success", prop);
                WebAPI.Instance.TrackU3D(mProxy.BuildTrackU3DData("u3d_login_success", msg, -1));

                RefreshButtonState();
            }
            else
            {
                var prop = mProxy.BuildCommonTrackProperties(true);
                prop["loginType"] = _loginType;
                SensorsDataAPI.Track("u3d_login_success", prop);
                var trackJson = mProxy.BuildTrackU3DData("u3d_login_success", _loginType);

                var phone = UtilityHelper.GetString("LOGINPHONE");
                JsonData json = new JsonData
                {
                    ["LOGINPHONE"] = phone
                };
                trackJson.Add(json);
                WebAPI.Instance.TrackU3D(trackJson);
                // Setting mSeconds to 0 makes a running CoundDownAsync see --mSeconds become -1 at
                // its next check, so the loop exits and shows resend.
                mSeconds = 0;
                HotLog.LogTrack(MediatorName, "login succeed", $"userId:{mProxy.UserId}");

                bool isSkipLogin = false;

                // Asks the lobby command to take over, with isSkipLogin false.
                this.SendNotification("CMD_ENTER_LOBBY", new object[] { isSkipLogin });

                if (AppDefines.IsTesting)
                {
                    if (mToggleTesting != null && mToggleT0 != null)
                    {
                        // Testing builds remember the environment choice: IsT0 is 1 only when both
                        // toggles are on.
                        PlayerPrefs.SetInt("IsT0", mToggleTesting.selected && mToggleT0.selected ? 1 : 0);
                        PlayerPrefs.SetInt("IsTestingEnv", mToggleTesting.selected ? 1 : 0);
                    }
                }
            }
        }

        private void OnVerfyCodeSent(int seconds)
        {
            // Clears any old code and fills the info template with the country code and the phone
            // text as it is displayed.
            mInputVeryfyCode.text = "";
            mTxtCodeInfo.visible = true;
            mTxtCodeInfo.SetVar(sendTips, string.Format((string)I18NEx.Str(sendTips), countryCode, mInputPhone.text))
                .FlushVars();
            mCtrlVerfyCode.selectedIndex = VerfyCodeCoundDown;
            btnSMS.enabled = false;
            // The countdown length comes from the notification: 60 for a SEND_VRCODE_RESULT
            // success, or the int body of EVENT_LOGIN_SENT_VERFYCODE.
            mSeconds = seconds;
            RefreshButtonState();
            CoundDownAsync();
        }

        private async void CoundDownAsync()
        {
            do
            {
                // Each pass shows mSeconds, waits one second and then decrements it. Starting from
                // 60, the button shows 60 down to 1. The info text hides in the pass showing 56,
                // about five seconds in, and the loop then ends with the resend state.
                mBtnSMSText.SetVar("sec", mSeconds.ToString());
                mBtnSMSText.FlushVars();
                await FSTask.Delay(1000);
                if (mSeconds < 57)
                    mTxtCodeInfo.visible = false;
            } while (--mSeconds > 0);

            mCtrlVerfyCode.selectedIndex = VerfyCodeResendSMS;
            btnSMS.enabled = true;
            mTxtCodeInfo.visible = false;
        }

        /// <summary>
        /// Phone digits with display spaces removed, used for every length check.
        /// </summary>
        private string phoneNumber => mInputPhone.text.Replace(" ", string.Empty);

        private bool VerifyPhone()
        {
            string phoneNum = phoneNumber;

            // A foreign number passes with 7 to 15 digits. A mainland number must have exactly 11
            // digits and pass CheckChinaPhone. Each failure shows its own hint and returns false.
            if (!isMainLandPhone)
            {
                if (phoneNumber.Length >= foreignPhoneLenght && phoneNumber.Length <= MaxForeignLen)
                {
                    return true;
                }
                else
                {
                    Facade.ShowHint((string)I18NEx.Str("invalidphone"), false);
                    return false;
                }
            }
            else
            {
                if (phoneNumber.Length != 11)
                {
                    Facade.ShowHint((string)I18NEx.Str("InputPhoneNumber"), false);
                    return false;
                }

                if (!mProxy.CheckChinaPhone(phoneNum))
                {
                    Facade.ShowHint((string)I18NEx.Str("InputCorrectPhoneNumber"), false);
                    HotLog.Info($"phone{phoneNum}");
                    return false;
                }

                return true;
            }
        }

        private void OnClickLink(EventContext context)
        {
            // The link string from the rich text is used as the URL.
            HotLog.Info("OnClickLink: " + context.data);
            string link = (string)context.data;

            // The title defaults to "PrivacyProtect" and is replaced when the URL matches one of
            // the known agreement pages.
            JsonData data = new JsonData();
            data["title"] = I18NEx.Str("PrivacyProtect").ToString();
            if (link == UIUtil.UserProtocolUrl)
            {
                data["title"] = I18NEx.Str("UserProtocol").ToString();
            }
            else if (link == UIUtil.PrivacyUrl)
            {
                data["title"] = I18NEx.Str("PrivacyProtocol").ToString();
            }
            else if (link == UIUtil.ChildrenPrivacyUrl)
            {
                data["title"] = I18NEx.Str("ChildPrivacyProtocol").ToString();
            }
            else if (link == GlobalSettings.PurchasePrivacyUrl)
            {
                data["title"] = I18NEx.Str("PurchaseProtocol").ToString();
            }
            else if (link == GlobalSettings.QualificationUrl)
            {
                data["title"] = I18NEx.Str("QualificationCertificate").Value;
            }

            data["url"] = (string)context.data;

            // On the ISEEBBK platform flag the URL opens externally; otherwise it opens in the
            // in-app web view with ModifyModel set.
            if (AppModule.ISEEBBK)
            {
                Application.OpenURL(data["url"].ToString());
            }
            else
            {
                data["ModifyModel"] = true;
                Facade.ShowWindowAsync("PopupWebView.Common", new object[] { data });
            }
        }


        private async FSTask<Tuple<string, Texture2D>> ShowWeChatLogin()
        {
            // Returns the session id and QR texture, or null. A null result from GetQRCodeAsync
            // marks the QR as expired and makes it tappable. An empty id or texture shows the
            // refresh tip. Exceptions are logged and yield null. With no codeImg, res stays null.
            try
            {
                Tuple<string, Texture2D> res = null;
                if (codeImg != null)
                {
                    res = await WebAPI.Instance.GetQRCodeAsync();
                    if (res == null)
                    {
                        ShowTips(true);
                        codeImg.touchable = true;
                        return null;
                    }

                    if (string.IsNullOrEmpty(res.Item1) || res.Item2 == null)
                    {
                        EnableRefresh(true);
                        return null;
                    }

                    EnableRefresh(false);
                    // On success, the texture is wrapped for FairyGUI, the expiry tip is cleared
                    // and the image stops taking touches until it expires.
                    codeImg.texture = new NTexture(res.Item2);
                    ShowTips(false);
                    codeImg.touchable = false;

                    if (!codeImg.visible)
                    {
                        codeImg.visible = true;
                    }
                }

                return res;
            }
            catch (Exception e)
            {
                Exception exception = e;
                Debug.LogError(exception?.Message);
            }

            return null;
        }

        private async FSTask InitAreaCode()
        {
            // The combo is optional. Items are added once: a non-empty list wires the focus, touch
            // and change handlers, while an empty list leaves the combo untouchable.
            areacomb = ViewComponent.GetChildByPath("loginInput.AreaCode")?.asComboBox;

            if (!isInited && areacomb != null)
            {
                mCtrlDown = (areacomb as GComponent).GetController("isDown");
                gList = areacomb.dropdown.GetChild("list") as GList;
                var areaCodes = await mProxy.InitAreaCodeAsync();

                if (areaCodes != null && areaCodes.Count > 0)
                {
                    areacomb.displayObject.onFocusIn.Add(onFocusIn);
                    areacomb.displayObject.onTouchBegin.Add(Areacomb_touchBegin);
                    areacomb.onChanged.Add(OnComb);

                    areaCodes.ForEach(p => { areacomb.itemList.Add(p.name); });
                    isInited = true;
                    // Selecting the default index and calling OnComb directly applies its country
                    // code, mainland flag and length limits at once.
                    areacomb.selectedIndex = GetDefIndex();
                    OnComb(null);
                }
                else
                {
                    areacomb.touchable = false;
                }
            }
        }

        private void onFocusIn(object obj)
        {
            ResetCombDrop();
        }

        private int GetDefIndex()
        {
            // The last saved area-code key is used first; if the proxy cannot find it, the default
            // falls back to the "China" entry.
            var defAreacode = PlayerPrefs.GetString("LOGINEDARECODEKEY");
            var index = mProxy.GetIndex(defAreacode);
            if (index >= 0)
            {
                return index;
            }
            else
            {
                return mProxy.GetIndex("China");
            }
        }

        private void OnComb(EventContext context)
        {
            // Copies the chosen entry into the combo title as "+code", into countryCode, into the
            // mainland flag and into the proxy's CountryName, then re-gates the buttons under the
            // new rules.
            AppProxy.AreaCode areaCode = mProxy.GetCodebyIndex(areacomb.selectedIndex);
            if (areaCode != null)
            {
                areacomb.title = $"+{areaCode.code}";
                countryCode = areaCode.code.ToString();
                isMainLandPhone = AppProxy.AreaCode.MainLand(areaCode);
                mProxy.CountryName = areaCode.country;
            }

            RefreshButtonState();
            int index = areacomb.selectedIndex;
            // Marks the chosen dropdown item as selected when its index is inside the list.
            if (index >= 0 && index < gList.numChildren)
            {
                GComponent com = (gList.GetChildAt(areacomb.selectedIndex) as GComponent);
                Controller itemCtrl = com.GetController(ctrlName);
                itemCtrl.selectedIndex = 1;
            }

            // The field limit must follow the new region: 15 characters for mainland, 21 for
            // foreign.
            SetPhonenIputMax();

            var prop = mProxy.BuildCommonTrackProperties(false);
            prop["areaCode"] = areaCode.code;
            SensorsDataAPI.Track("u3d_loginPage_areaCodeList_click", prop);
        }

        private void SetPhonenIputMax()
        {
            var ooo = mInputPhone.text;
            var orgLen = ooo.Length;
            if (isMainLandPhone)
            {
                if (orgLen > 15)
                {
                    var textt = mInputPhone.text;
                    mInputPhone.text = textt.Substring(0, textt.Length - 6);
                }

                mInputPhone.inputTextField.maxLength = CNINPUTMAXLENGTH;
            }
            else
            {
                mInputPhone.inputTextField.maxLength = FOREIGNINPUTMAXLEN;
            }
        }

        private WeChatLoginController _loginctrl;

        /// <summary>
        /// Created on first use with the web image, the proxy and the "waitflag" child. web is
        /// assigned only at the end of OnCreate, so any earlier use would receive a null image.
        /// </summary>
        private WeChatLoginController WeChatLoginController
        {
            get
            {
                if (_loginctrl == null)
                {
                    _loginctrl = new WeChatLoginController(web, mProxy, loginInputCom.GetChild("waitflag"));
                }

                return _loginctrl;
            }
        }

        private async FSTask WetLogin()
        {
            // Tracks the WeChat click, then branches on network reachability.
            var prop = mProxy.BuildCommonTrackProperties(false);
            _loginType = "wechat";
            prop["loginType"] = _loginType;
            SensorsDataAPI.Track("u3d_login_button_click", prop);

            // 微信登录，先弹网络错误提示，点击确定，等待显示网络 取消，重试
            // 没有网络
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                // With no network, only the error message box is shown and the login state is not
                // changed.
                var tag = await UIModule.MsgBox(I18NEx.Str("NetworkError").Value,
                    I18NEx.Str("NetworkErrorMsg").Value, MsgBoxType.OK, "networkError");
            }
            else
            {
                WeChatLoginController.Show();
                //使页面不空白
                await new WaitForEndOfFrame().AsTask();
                // Only after the view has rendered a frame does the state switch to the QR page.
                mCtrlState.SetSelectedIndex(StateQRCode);
            }
        }

        private async FSTask ShowWechat()
        {
            // Builds the web-login URL from an app id chosen by the testing flag, a style of black
            // on mobile and white on desktop, and the current ticks, so each URL is different. The
            // popup result is only logged.
            var data = new JsonData();
            var appid = AppDefines.IsTesting ? "<WECHAT_TEST_APP_ID>" : "<WECHAT_APP_ID>";
            var state = "state";
            var style = Application.isMobilePlatform ? "black" : "white";
            var rediret = "?appid=" + appid + "&state=" + state + "&style=" + style;

            data["url"] = string.Format(
                "https://cdn.login-host.example/u3d/testing/wechat/index.html{0}&t={1}",
                rediret, DateTime.Now.Ticks);
            Debug.Log("url = " + data["url"]);
            var resCode = await Facade.ShowWindowAsync("PopupWechatLoginView.Common", new object[] { data }, true);
            Debug.Log($"resCode = {resCode}");
        }

        /// <summary>
        /// Hides the current QR, fetches a new one and, if it has both a session id and a texture,
        /// starts the proxy's polling of QRCodeCheckLoginAsync for a Login check.
        /// </summary>
        [Obsolete("use WetLogin() instead")]
        private async FSTask RefreshQRCode()
        {
            HideLoginQRCode();
            var url = await ShowWeChatLogin();

            if (url == null || url == null)
            {
                UnityEngine.Debug.LogFormat("{0} RefreshQRCode content is null", MediatorName);
                UnityEngine.Debug.LogFormat("sessionID = {0}  texture2d = {1}", url?.Item1, url?.Item2);
                return;
            }

            // The session id is the key that the polling loop checks.
            string sessionID = url.Item1;
            if (string.IsNullOrEmpty(sessionID))
            {
                UnityEngine.Debug.LogErrorFormat("{0} RefreshQRCode sessionID is null", MediatorName);
                return;
            }

            if (url.Item2 == null)
            {
                UnityEngine.Debug.LogErrorFormat("{0} 二维码 图形数据 获取失败", MediatorName);
                return;
            }

            //刷新
            mProxy.LoopChecher(sessionID, AppProxy.CheckType.Login, WebAPI.Instance.QRCodeCheckLoginAsync);
        }

        private void ToPhoneMode(EventContext context)
        {
            // Polling is cancelled first, then the state returns to phone entry and the WeChat
            // view closes.
            mProxy.CancelLoop();
            //手机登陆
            mCtrlState.SetSelectedIndex(StateInputPhone);
            WeChatLoginController.Close();
        }

        private void OnEnterLogin()
        {
            // Returns the state controller to phone entry without touching polling or the WeChat
            // view.
            mCtrlState.SetSelectedIndex(StateInputPhone);
        }

        public string CountryCode
        {
            get
            {
                // With no area code applied yet, requests use "86".
                if (string.IsNullOrEmpty(countryCode))
                {
                    return "86";
                }

                return countryCode;
            }
        }

        private bool isDown = false;

        /// <summary>
        /// Tracks whether the area dropdown is open and mirrors it on the "isDown" controller: 0
        /// when down, 1 when up.
        /// </summary>
        private bool IsDown
        {
            get
            {
                return isDown;
            }
            set
            {
                isDown = value;
                int currentIndex = isDown ? 0 : 1;
                mCtrlDown?.SetSelectedIndex(currentIndex);
            }
        }

        private void Areacomb_touchBegin(EventContext context)
        {
            // Each touch flips the open state and is tracked. The list then scrolls to the current
            // item and rewrites every item's selected mark and "+code" text from the proxy's entry
            // at the same index.
            IsDown = !IsDown;
            var prop = mProxy.BuildCommonTrackProperties(false);
            SensorsDataAPI.Track("u3d_loginPage_areaCode_click", prop);
            if (gList == null) return;

            int curIndex = areacomb.selectedIndex;
            gList.ScrollToView(curIndex);

            for (int i = 0; i < gList.numChildren; i++)
            {
                GComponent child = (gList.GetChildAt(i) as GComponent);
                Controller childController = child.GetController(ctrlName);
                childController.SetSelectedIndex(i == curIndex ? 1 : 0);
                GTextField _code = child.GetChild("code").asTextField;
                AppProxy.AreaCode areaCode = mProxy.GetCodebyIndex(i);
                _code.text = $"+{areaCode.code}";
            }
        }

        private void OnChangeInputPhone()
        {
            // Button gating uses phoneNumber, so running it before reformatting still counts the
            // same digits.
            RefreshButtonState();
            string orgs = mInputPhone.text;
            orgs = orgs.Replace(" ", "");
            string group1 = "";
            string group2 = "";
            string group3 = "";
            string group4 = "";
            // Groups the digits 3-4-4 with two spaces between them. For example, "13800138000"
            // becomes "138  0013  8000" and "123456789" becomes "123  4567  89". Above 11 digits,
            // a foreign number gets a fourth group of up to 4 digits, while a mainland number
            // keeps only its first 11.
            if (orgs.Length > 11)
            {
                group1 = orgs.Substring(0, 3);
                group2 = orgs.Substring(3, 4);
                group3 = orgs.Substring(7, 4);
                if (!isMainLandPhone)
                {
                    group4 = "  " + orgs.Substring(11, Math.Min(4, orgs.Length - 11));
                }

                mInputPhone.text = group1 + "  " + group2 + "  " + group3 + group4;
            }
            else if (orgs.Length > 7)
            {
                group1 = orgs.Substring(0, 3);
                group2 = orgs.Substring(3, 4);
                group3 = orgs.Substring(7, orgs.Length - 7);
                mInputPhone.text = group1 + "  " + group2 + "  " + group3;
            }
            else if (orgs.Length > 3)
            {
                group1 = orgs.Substring(0, 3);
                group2 = orgs.Substring(3, orgs.Length - 3);
                mInputPhone.text = group1 + "  " + group2;
            }
            else
            {
                group1 = orgs;
                mInputPhone.text = group1;
            }

            // Rewriting the text would leave the caret elsewhere, so it is moved back to the end.
            mInputPhone.caretPosition = mInputPhone.text.Length;
        }

        protected virtual void LoadSpine()
        {
            // Any earlier animation is disposed first, so repeated registrations never stack
            // loaders. The loaded skeleton loops "animation" on track 0 at full alpha.
            DestroySpine();
            spine = UISpineLoader.LoadSpine(spineLoader, "prefab/LoginAnim.prefab", 1,
                spineObj =>
                {
                    var anim = spineObj?.GetComponent<SkeletonAnimation>();
                    anim.AnimationState.ClearTrack(0);
                    anim.AnimationState.SetAnimation(0, "animation", true);
                    anim.Skeleton.A = 1;
                });
        }

        private void DestroySpine()
        {
            if (spine != null)
            {
                spine.Dispose();
                spine = null;
            }
        }

        // 返回
        // 2 nothing happend
        // 1 agree
        // 0 disagree
        private async FSTask<int> PopupAgreePanel()
        {
            // Tracks the popup being shown and the click. Any result other than 1 is recorded as
            // "cancelButton", even though callers treat only 0 as a refusal.
            var prop = mProxy.BuildCommonTrackProperties(false);
            SensorsDataAPI.Track("u3d_login_unselectedClause_popup_show", prop);
            var res = await UIModule.MsgBox("", UIUtil.ConstructTextAgreement(false), MsgBoxType.OK_Cancel,
                "agreeTips");
            prop["elementName"] = res == 1 ? "agreeButton" : "cancelButton";
            SensorsDataAPI.Track("u3d_login_unselectedClause_popup_click", prop);
            return res;
        }

        private void ResetMode()
        {
            // Runs after every login result. On mobile, a user still on the QR page is returned to
            // phone mode; desktop keeps its current state.
            if (!Application.isMobilePlatform)
            {
                return;
            }

            //登录回对应界面
            if (mCtrlState.selectedIndex == 2)
            {
                ToPhoneMode(null);
            }
        }
    }
}
