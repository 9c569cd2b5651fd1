/*
 * Runs the user's C++ code on a simulated mecanum-wheel car inside a full-screen popup layered
 * over the hardware IDE. OnCreate wires buttons, keypad and fade transitions, and it must run
 * before OnRegister, which takes the code, finds the IDE mediator and its controller, hides and
 * disables the IDE browsers, and starts a black fade-in. When the fade-in completes, the class
 * view panel is moved above the game layer, the car scene loads additively and plugin callbacks
 * are hooked so that errors, boundary exits and script messages reach the UI. Run, stop and keypad
 * presses go to MecanumPluginManager. Closing stops the run, puts the class view back at its
 * recorded parent and index, unloads the scene and sends a tracking event built from runNum,
 * enterTime and the plugin's run info.
 */
using System.Collections.Generic;
using DG.Tweening;
using FairyGUI;
using MecanumWheelCar;
using Newtonsoft.Json;
using PureMVC.Interfaces;
using Scripts.Application;
using ScratchIDE.Proxy;
using SensorsAnalytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using Ease = DG.Tweening.Ease;

namespace Scripts.Hotfix
{
    [View("PopupVirtualCarUI.CppNewIDE")]
    public class PopupVirtualCarUI : VeryMediator
    {
        private GLoader mClose;

        private Transition blackFadeIn;
        private Transition blackFadeOut;

        private GButton btnRun;
        private GButton btnStop;
        private GButton btnGuide1;
        private GButton btnGuide2;
        private GComponent gamePad;
        /// <summary>
        /// While the car runs, the pad slides to this graph's position, and on stop it slides back
        /// to padOutPos.
        /// </summary>
        private GGraph padInPos; //拉到对应的目标位置
        
        private Controller guideState;
        private Controller playState;
        private GGroup groupUI;
        private Tweener tweener;
        private GComponent toast;
        private GTextField toastTxt;
        
        /// <summary>
        /// Capture key given to both BeginCaptureWebView and EndCaptureWebView, so the two calls
        /// refer to the same capture.
        /// </summary>
        private const string VIRTUAL_CAR = "VIRTUAL_CAR";
        private const string miniCarSceneName = "cppMecanumCar";
        private SceneLoader _miniCarSceneLoader;
        
        
        private GComponent hardwareComp;
        
        private GComponent classViewParent;
        private GComponent classViewCom;
        /// <summary>
        /// Depth of the class view inside its original parent, recorded in OnRegister before the
        /// view is moved, so UnloadCarScene can reinsert it at the same place.
        /// </summary>
        private int classViewIndex;

        private PopupCppNewHardwareIDEMediator cppNewHardwareIDEMediator;
        private CppNewHardwareViewController cppController;
        private NewClassViewController classView;
        private GameObject camera45;
        
        /// <summary>
        /// Resting position of the pad, taken in OnCreate before any tween moves it, and used as
        /// the slide-out target.
        /// </summary>
        private Vector2 padOutPos;

        /// <summary>
        /// Per-user preference key, so the guide appears once for each user id.
        /// </summary>
        private string guideKey;

        private AppProxy appProxy;
            
        private string userCode;

        private Vector2 imBtnOriginalPivot;
            
        public override string MediatorName => nameof(PopupVirtualCarUI);
        private PopupWindow window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            window.onShowAnimation = (pop) =>
            {

            };

            guideState = window.contentPane.GetController("guide_state");
            playState = window.contentPane.GetController("play_state");

            padInPos = window.contentPane.GetChild("pad_in_position").asGraph;
            mClose = window.contentPane.GetChild("back").asLoader;
            btnRun = window.contentPane.GetChild("btn_run").asButton;
            btnStop = window.contentPane.GetChild("btn_stop").asButton;
            btnGuide1 = window.contentPane.GetChild("n3").asButton;
            btnGuide2 = window.contentPane.GetChild("n8").asButton;
            gamePad = window.contentPane.GetChild("control_pad").asCom;
            blackFadeIn = window.contentPane.GetTransition("black_fade_in");
            blackFadeOut = window.contentPane.GetTransition("black_fade_out");

            groupUI = window.contentPane.GetChild("group_ui").asGroup;

            toast = window.contentPane.GetChild("toast").asCom;
            toastTxt = toast.GetChild("n20").asTextField;
            
            // The fade-in hook starts the scene load; the fade-out is played from the scene load
            // callback.
            blackFadeIn.SetHook("complete", OnFadeInComplete);
            blackFadeOut.SetHook("complete", OnFadeOutComplete);
            
            padOutPos = gamePad.xy;
            mClose.onClick.Set(OnClose);
            btnRun.onClick.Set(OnBtnRunClick);
            btnStop.onClick.Set(OnBtnStopClick);
            btnGuide1.onClick.Set(OnBtnGuide1Click);
            btnGuide2.onClick.Set(OnBtnGuide2Click);

            var padList = gamePad.GetChild("list").asList;
            padList.itemRenderer = OnRenderPad;
            // Twelve items form a phone-style keypad; OnRenderPad assigns each one its key code.
            padList.numItems = 12;
            // Direct button children of the pad get the same press and release handlers as the
            // list items, which read the key code from the button's data.
            foreach(GObject c in gamePad.GetChildren())
            {
                if (!(c is GButton)) 
                    continue;
                ((GButton) c).onTouchEnd.Set(OnPadBtnTouchEnd);
                ((GButton) c).onTouchBegin.Set(OnPadBtnTouchBegin);
            }
            appProxy = Facade.RetrieveProxy(nameof(AppProxy)) as AppProxy;
            guideKey = $"virtual_car_{appProxy.UserId}";

            ViewComponent.MakeFullScreen();
            window.bringToFontOnClick = false;
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // This code text is sent to StartRun on every run during this opening.
            userCode = args[0].ToString();
            
            // Statistics are reset on each opening, so the tracking event sent in OnClose covers
            // only this session.
            runNum = 0;
            enterTime = Time.realtimeSinceStartup;
            runErr = "";

            // The IDE mediator must already be registered; its view component and controller are
            // reused and changed while the car view is shown.
            cppNewHardwareIDEMediator = Facade.RetrieveMediator(nameof(PopupCppNewHardwareIDEMediator)) as PopupCppNewHardwareIDEMediator;
            hardwareComp = cppNewHardwareIDEMediator.ViewComponent;
            
            cppController = cppNewHardwareIDEMediator.ViewController as CppNewHardwareViewController;
            classViewCom = cppController.ClassView;
            
            classViewParent = classViewCom.parent;
            classViewIndex = classViewParent.GetChildIndex(classViewCom);
            
            toast.visible = false;
            // Set here and cleared in OnRemove, so the controller can tell that the car view is
            // open.
            cppController._isVirtualCarUIShow = true;
            OnEnterUI();
        }

        /// <summary>
        /// The IDE input is turned off and the UI group hidden before the web view capture is
        /// awaited; the class view is hidden only after the capture finishes, and then the fade-in
        /// plays.
        /// </summary>
        private async void OnEnterUI()
        {
            TriggerInput(false);
            groupUI.visible = false;
            await UIUtil.BeginCaptureWebView(VIRTUAL_CAR);
            TriggerCalssViewVisible(false);
            
            classView = cppController._classViewController as NewClassViewController;
            blackFadeIn.Play();
        }

        public override string[] ListNotificationInterests()
        {
            List<string> notifications = new List<string>();
            // The run error popup's modify button sends this notification, which closes the car
            // view as well.
            notifications.Add(MVCConst.EVT_MODIFY_CPP_CODE_CLICK);
            return notifications.ToArray();
        }

        public override void HandleNotification(INotification notification)
        {
            base.HandleNotification(notification);
            switch (notification.Name)
            {
                case MVCConst.EVT_MODIFY_CPP_CODE_CLICK:
                    OnClose();
                    break;
                case MVCConst.IDE_QUIT:
                    OnClose();
                    break;
            }
        }

        /// <summary>
        /// Reference resolution for SetIMScreenPosition, which scales positions given in these
        /// units to the real screen size.
        /// </summary>
        private Vector2 designScreen = new Vector2(1920, 1080);
        private void OnFadeInComplete()
        {
            groupUI.visible = true;
            //移动组件到游戏上层
            hardwareComp.parent.AddChild(classViewCom);
            SetIMScreenPosition(designScreen.x - 130, designScreen.y - 110);
            
            LoadVirtualCar();
            TriggerCalssViewVisible(true);
            
            // HasKey fails only before the first time; storing 1 marks the guide as seen for this
            // user.
            if (!UtilityHelper.HasKey(guideKey))
            {
                ShowGuide();
                UtilityHelper.SetInt(guideKey, 1);
            }
        }

        private void OnFadeOutComplete()
        {
            
        }
        
        private void LoadVirtualCar()
        {
            // Camera45, if present, is turned off while the car scene is loaded and turned back on
            // in OnRemove.
            camera45 = GameObject.Find("Camera45");
            camera45?.SetActive(false);
            // Additive mode keeps the IDE scene loaded. The fade-out plays whether or not the load
            // succeeded.
            _miniCarSceneLoader = SceneLoader.StartLoad(miniCarSceneName, (succ) =>
            {
                blackFadeOut.Play();
                if (succ)
                {
                    Log.Info($"[MiniCar] is loaded, success={succ}");
                    OnLoadSceneSuccess();
                }
                else
                {
                    Log.Error($"[MiniCar] error to load miniCar, success={succ}");
                }
            }, (progress) =>
            {
            },  LoadSceneMode.Additive);
        }

        private void OnLoadSceneSuccess()
        {
            MecanumPluginManager.Instance.OnPluginReady += OnPluginReady;
            MecanumPluginManager.Instance.SetNotifycation(OnErrorNotify);
            MecanumPluginManager.Instance.SetNotifyWhenLeaveBoundary(OnNotifyWhenLeaveBoundary);
            // Plugin messages are run as JavaScript in the IDE browser when one exists; the result
            // is only logged.
            MecanumPluginManager.Instance.SetMsgCallbbackAction((msg) =>
            {
                Debug.LogFormat("devlog--- virtual SetMsgCallbbackAction found {0}", msg);
                cppController._ideBrowser?.EvaluateJavaScript(msg, (data) =>
                {
                    Debug.LogFormat("devlog--- virtual SetMsgCallbbackAction return {0}", data);
                });
            });
        }

        private void OnPluginReady()
        {
            //如果在虚拟小车页面直接运行，则运行相应代码
            if (guideState.selectedIndex == 0)
            {
                btnRun.onClick.Call();
            }
        }

        private void PlayPadTween(bool transitIn)
        {
            // Killing the running tween keeps a slide-in and a slide-out from moving the pad at
            // the same time.
            tweener?.Kill();
            var duration = 0.5f;
            if (transitIn)
            {
                // The pad's xy is read and written through the getter and setter on each tween
                // step, easing over 0.5 seconds.
                tweener = DOTween.To(() => { return gamePad.xy; }, v => { gamePad.xy = v; }, padInPos.xy, duration).SetEase(Ease.OutQuad);
            }
            else
            {
                tweener = DOTween.To(() => { return gamePad.xy; }, v => { gamePad.xy = v; }, padOutPos, duration).SetEase(Ease.OutQuad);
            }
        }

        /// <summary>
        /// Runs as async void: it restores the class view and IDE input, moves the IM button back
        /// to the top right area (1790, 80 in design units), then waits one frame at a time until
        /// the scene unload is done.
        /// </summary>
        private async void UnloadCarScene()
        {
            //移回原来的位置
            classViewParent.AddChildAt(classViewCom, classViewIndex);
            classViewParent.SetChildIndexBefore(classViewCom, classViewIndex);
            TriggerInput(true);
            SetIMScreenPosition(designScreen.x - 130, 80);
            AsyncOperation unloadSceneOp = SceneManager.UnloadSceneAsync(miniCarSceneName);
            while (!unloadSceneOp.isDone)
            {
                await new WaitForEndOfFrame().AsTask();
            }
        }

        private void OnErrorNotify(bool isToast, string error)
        {
            // The last error is kept in runErr. isToast chooses between an in-place toast and the
            // PopupRunError window, which gets the error text as args[0].
            runErr = error;
            if (isToast)
            {
                TriggerToast(true, error);
            }
            else
            {
                Facade.ShowWindowAsync("PopupRunError.CppNewIDE", new object[] { error });
            }
        }

        private void OnNotifyWhenLeaveBoundary()
        {
            // Leaving the boundary hides the toast and clears its text.
            TriggerToast(false);
        }
        
        private void ShowGuide()
        {
            TriggerCalssViewVisible(false);
            // Guide pages run 1 then 2 (btnGuide1), and btnGuide2 returns to 0; the class view
            // stays hidden while a page is shown.
            guideState.SetSelectedIndex(1);
        }

        private void TriggerToast(bool trigger, string msg = "")
        {
            toast.visible = trigger;
            toastTxt.text = msg;
        }
        
        private void TriggerCalssViewVisible(bool trigger)
        {
            NativeViewController.Instance.SetChatViewVisible(trigger);
            // The chat view follows trigger directly, but the class view is shown only on
            // non-mobile platforms, even when trigger is true.
            classViewCom.visible = trigger && !UnityEngine.Application.isMobilePlatform;
        }

        private void TriggerInput(bool trigger)
        {
            // With trigger false, the virtual browser is turned on, the hardware view becomes
            // fully transparent and both IDE browsers are made invisible and stop taking input;
            // true reverses all of this.
            cppController.TriggerVirtualBrowser(!trigger);
            hardwareComp.alpha = trigger ? 1 : 0;
            cppController.IdeBrowser.SetVisibleAlpha(trigger ? 1 : 0);
            cppController.CodeCommonMission.missionContentWebBrowser.SetVisibleAlpha(trigger ? 1 : 0);
            cppController.IdeBrowser.EnableBrowserInput(trigger);
            cppController.CodeCommonMission.missionContentWebBrowser.EnableBrowserInput(trigger);
        }

        public void TriggerWebVisible(bool trigger)
        {
            cppController.IdeBrowser.SetVisible(trigger);
            cppController.CodeCommonMission.missionContentWebBrowser.SetVisible(trigger);
        }

        private void SetIMScreenPosition(float x, float y)
        {
            // Design units become screen pixels and then class view local coordinates: on a
            // 1280x720 screen, (1790, 970) becomes (1280*1790/1920, 720*970/1080) = (1193.3,
            // 646.7).
            x = Screen.width * x / designScreen.x;
            y = Screen.height * y / designScreen.y;
            Vector2 pos = new Vector2(x, y);
            var localPos = classViewCom.GlobalToLocal(pos);
            cppController.ClassViewController.SetIMBtnPosition(localPos);
        }
        
        private void OnRenderPad(int index, GObject item)
        {
            var btn = item.asButton;
            switch (index)
            {
                // Indices 0–8 take the default branch and become keys "1"–"9"; 9, 10 and 11 become
                // "*", "0" and "#". The data field carries the key code that the touch handlers
                // send.
                case 9:
                    btn.data = "*";
                    btn.icon = "ui://ntf22cy0sb5xfr";
                    break;
                case 10:
                    btn.data = "0";
                    btn.title = "0";
                    break;
                case 11:
                    btn.data = "#";
                    btn.icon = "ui://ntf22cy0sb5xfs";
                    break;
                default:
                    string keyCode = (index + 1).ToString();
                    btn.data = keyCode;
                    btn.title = keyCode;
                    break;
            }
            // Set replaces the earlier handlers, so rendering an item again does not add a second
            // handler.
            btn.onTouchEnd.Set(OnPadBtnTouchEnd);
            btn.onTouchBegin.Set(OnPadBtnTouchBegin);
        }


        private void OnPadBtnTouchBegin(EventContext context)
        {
            var btn = context.sender as GButton;
            string keyCode = btn.data.ToString();
            // True on press and false on release, so the plugin sees how long a key is held.
            MecanumPluginManager.Instance.ClickKeyCode(keyCode,true);

        }
            
        private void OnPadBtnTouchEnd(EventContext context)
        {
            var btn = context.sender as GButton;
            string keyCode = btn.data.ToString();
            MecanumPluginManager.Instance.ClickKeyCode(keyCode, false);
        }
        
        private void OnBtnRunClick()
        {
            // Counts runs for the tracking event sent on close.
            runNum++;
            PlayPadTween(true);
            playState.SetSelectedIndex(1);
            MecanumPluginManager.Instance.StartRun(userCode);
        }

        private void OnBtnStopClick()
        {
            PlayPadTween(false);
            playState.SetSelectedIndex(0);
            MecanumPluginManager.Instance.StopRun();
        }
        
        private void OnBtnGuide1Click()
        {
            guideState.SetSelectedIndex(2);
        }

        private void OnBtnGuide2Click()
        {
            // Invoking the run button's handler runs the code just as a real click would, then the
            // guide is closed and the class view shown.
            btnRun.onClick.Call();
            guideState.SetSelectedIndex(0);
            TriggerCalssViewVisible(true);
        }

        int runNum = 0;
        float enterTime = 0F;
        string runErr;
        /// <summary>
        /// Stopping through the stop button's handler slides the pad out and resets the play state
        /// before the scene unloads.
        /// </summary>
        private void OnClose()
        {
            btnStop.onClick.Call();
            UnloadCarScene();
            window.Hide();
            
            /*打点 */
            var taskInfo = MecanumPluginManager.Instance.GetRunInfo();
            
            string error_type = "";
            string error_info = "";
            // error_info is read only when a non-null error_type is present; otherwise both stay
            // empty strings.
            if (taskInfo!=null){
                if (taskInfo.ContainsKey("error_type") && taskInfo["error_type"]!=null ){
                    error_type= taskInfo["error_type"].ToString();
                    if (taskInfo.ContainsKey("error_info") && taskInfo["error_info"]!=null ){
                        error_info = taskInfo["error_info"].ToString();
                    }
                }
            }

            var hardwareType = cppController.HardwareCommonInfo.controlBoardType;
            var version = cppController.HardwareCommonInfo.version;
            
            // Shared tracking properties come first, then the fields for this simulation run are
            // added or overwritten.
            var data = appProxy.BuildCommonTrackProperties(false);
            data["project_version"]  = "new";			                   //项目版本，new表示新IDE，old表示旧IDE
            data["mode"]  = "cppDownload";				                   //类型，js，js-robot,python2,python3,typescript,simulation,AR,cpp,cppDownload
            data["hardware_name"]  = HardwareManager.Instance.GetTestOkName(hardwareType);    //硬件名称，
            data["hardware_version"]  = string.IsNullOrEmpty(version) ? "" : version;						   //硬件版本
            data["hardware_connection_status"]  = HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.JsConnectedState ? "connect" : "disconnect";	      //连接状态，connect或disconnect
            data["connect_type"]  = HardwareManager.Instance.ConnectType;  //连接方式，usb或蓝牙
            data["running_number"]  = runNum;							            //触发次数
            // Whole seconds since OnRegister: entering at 100.2 and closing at 145.9 gives 45.7,
            // which rounds to 46.
            data["running_duration"]  = Mathf.RoundToInt(Time.realtimeSinceStartup - enterTime);			//运行时长，modify_code需要打该时长，精确到秒
            data["error_type"]  = error_type;							            //报错的string类型
            data["error_info"]  = error_info;							            //报错的文本信息
            
            SensorsDataAPI.Track("coding_morton_ide_simulationRun_result", data);
        }

        /// <summary>
        /// Undoes what OnRegister and LoadVirtualCar changed: turns Camera45 back on, resets the
        /// guide page, clears the controller flag and ends the capture under the same key.
        /// </summary>
        public override void OnRemove()
        {
            base.OnRemove();
            camera45?.SetActive(true);
            guideState.SetSelectedIndex(0);
            cppController._isVirtualCarUIShow = false;
            UIUtil.EndCaptureWebView(VIRTUAL_CAR);
            StageCamera.CheckMainCamera();
        }
    }
}
