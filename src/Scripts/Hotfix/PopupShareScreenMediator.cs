/*
 * Shows a teacher's shared screen during a live class. OnRegister binds an Agora VideoSurface to a
 * FairyGUI loader for the user id and token passed in args, and sizes the background and loader to
 * the screen's aspect ratio. It then hides the microphone mediator and subscribes OnUpdate to the
 * per-frame update. OnUpdate sends the pointer position to the teacher about every 0.2 s and shows
 * a network-error box when the connection drops or bad network persists. OnRemove unsubscribes,
 * restores the mediators, tells the teacher the share closed and destroys the surface.
 */
using System;
using UnityEngine;
using FairyGUI;

using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;
using Agora.Rtc;

namespace Scripts.Hotfix
{
    [ViewAttribute("PopupShareScreen.Morton", 0)]
    public class PopupShareScreenMediator : VeryMediator
    {
        private static readonly string[] notificationInterests = new string[]
        {
            "EVENT_END_CONNECTMICROPHONE",
            "EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE"
        };
        public override string MediatorName
        {
            get { return "PopupShareScreenMediator"; }
        }
        PopupWindow Window { get { return ViewComponent as PopupWindow; } }

        GLoader videoLoader;
        VideoSurface Video = null;
        GTextField descText;

        AppProxy _appProxy;
        GGraph bg;

        /// <summary>
        /// curTimer accumulates frame time between sends. sendMousePosEvent stays true while a send
        /// is awaited, so later frames do not start an overlapping one.
        /// </summary>
        float curTimer = 0f;
        bool sendMousePosEvent = false;

        /// <summary>
        /// Shared by both network checks in OnUpdate, so only one error box is open at a time.
        /// </summary>
        private bool isShowPopup = false;

        

        public override void OnCreate()
        {
            ViewComponent.MakeFullScreen();
            videoLoader = Window.contentPane.GetChild("video").asLoader;
            bg = Window.contentPane.GetChild("bg").asGraph;
            descText = Window.contentPane.GetChild("desc").asTextField;
        }

        /// <summary>
        /// A value of 0 means no bad-network period is running; vbadDuration is the allowed length
        /// of one in seconds.
        /// </summary>
        private float vbadStartTime = 0f;
        private float vbadDuration = 15f;

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            switch(notification.Name)
            {
                // hide屏幕共享界面
                case "EVENT_END_CONNECTMICROPHONE":
                    // With screenshots enabled the hide is delayed by DelayHide; otherwise it is
                    // immediate.
                    if(_appProxy.GetLearningUnitDetailItem() != null && _appProxy.GetLearningUnitDetailItem().screenshotEnabled)  
                    {
                        DelayHide();
                    }
                    else
                    {
                        Window.Hide();
                    }                    
                    break;
                case "EVENT_LIVE_ROOM_UPDATE_MINE_NET_STATE":
                    // The body must be a boxed int. Values below 5 clear any running timer; 5 or
                    // more start the timer only if none is running, keeping the first start time.
                    int mynet = (int)notification.Body;
                    if(mynet < 5)
                    {
                        if (vbadStartTime > 0)
                        {
                            //网络回复后直接恢复
                            vbadStartTime = 0f;
                        }
                    }
                    else
                    {
                        if (vbadStartTime == 0)
                        {
                            vbadStartTime = Time.realtimeSinceStartup;
                        }
                    }
                    break;
            }
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            HotLog.Info("PopupShareScreenMediator.OnRegister");
            Video = videoLoader.displayObject.gameObject.GetComponent<VideoSurface>();
            if (Video == null)
                Video = videoLoader.displayObject.gameObject.AddComponent<VideoSurface>();

            Video.SetFGUILoader(videoLoader);

            // The background is 94% of the root width with the root's aspect ratio, centred. At
            // 1920x1080 it is 1804.8 x 1015.2 at x 57.6, y 32.4.
            bg.width = GRoot.inst.width * 0.94f;
            bg.height = GRoot.inst.height * bg.width / GRoot.inst.width;
            bg.x = ((GRoot.inst.width - bg.width) / 2);
            bg.y = ((GRoot.inst.height - bg.height) / 2);

            // The loader is 16 units narrower than the background, at the same aspect. At
            // 1920x1080 that gives 1788.8 x 1006.2 at x 65.6.
            videoLoader.width = bg.width - 16f;
            videoLoader.height = GRoot.inst.height * videoLoader.width / GRoot.inst.width;
            videoLoader.x = ((GRoot.inst.width - videoLoader.width) / 2);
            videoLoader.y = videoLoader.height + (GRoot.inst.height - videoLoader.height) / 2;

            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            _appProxy.SendNotification("EVENT_LIVE_ROOM_HIDE_MIC_MEDIATOR");

            // args[0] must be a boxed uint and args[1] a string, or these casts throw.
            uint UID = (uint)args[0];
            string token = (string)args[1];
            if (Video != null)
            {
                Video.SetForUser(UID, token, Agora.Rtc.VIDEO_SOURCE_TYPE.VIDEO_SOURCE_REMOTE);
                Video.SetEnable(true);
            }
            
            string teacherName = _appProxy._classInfo.teacherNickName;
            descText.text = teacherName + "投屏演示中";

            AppModule.onUpdate += OnUpdate;
        }

        private async void OnUpdate()
        {
            curTimer += Time.deltaTime;

            // Coordinates are sent as fractions of the loader size: a local x of 894 in a
            // 1788-wide loader is sent as 0.5, alongside the pixel size.
            if (curTimer > 0.2f && !sendMousePosEvent)
            {
                int dx = (int)videoLoader.width;
                int dy = (int)videoLoader.height;

                Vector2 screenPos = Input.mousePosition;
                var compPos = videoLoader.GlobalToLocal(screenPos);
                Debug.LogFormat("PopupShareScreenMediator send mouse pos event: {0}, {1}", compPos.x / dx, compPos.y / dy);

                sendMousePosEvent = true;
                await _appProxy.SendIMScreenShareMouseCmdMessage(_appProxy._classInfo.teacherId, dx, dy, compPos.x / dx, compPos.y / dy);
                sendMousePosEvent = false;

                curTimer = 0f;
            }

            // Checked every frame, but isShowPopup blocks repeats. A result of 1 from the box
            // closes the window.
            if(UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
            {
                if (!isShowPopup)
                {
                    isShowPopup = true;

                    var result = await UIUtil.MsgBox("MsgBoxStyle7.Common", "网络错误", "网络连接失败", "确定");

                    if (result == 1)
                    {
                        Window.Hide();
                    }
                    
                    isShowPopup = false;
                }
                
            }

            if (vbadStartTime > 0f)
            {
                if (!isShowPopup)
                {
                    // If bad network began at t = 100 s, the box appears on the first frame after
                    // t = 115 s. Clearing vbadStartTime means only a new bad-state notification
                    // re-arms it.
                    if (Time.realtimeSinceStartup - vbadStartTime > vbadDuration)
                    {
                        isShowPopup = true;
                        vbadStartTime = 0f;

                        var result = await UIUtil.MsgBox("MsgBoxStyle7.Common", "网络错误", "网络连接失败", "确定");

                        if (result == 1)
                        {
                            Window.Hide();
                        }

                        isShowPopup = false;
                    }
                }
            }
        }

        /// <summary>
        /// Waits 1500 ms on mobile platforms and 200 ms elsewhere before hiding.
        /// </summary>
        private async FSTask DelayHide()
        {
            int delayInt = 200;
            if (UnityEngine.Application.isMobilePlatform)
            {
                delayInt = 1500;
            }
            await FSTask.Delay(delayInt);
            VeryFS.Framework.App.Log.Info("#### DelayHide");
            Window.Hide();
        }

        public override void OnRemove()
        {
            base.OnRemove();
            // Unsubscribing first stops OnUpdate from sending pointer events or opening boxes
            // after teardown begins.
            AppModule.onUpdate -= OnUpdate;

            _appProxy.SendNotification("EVENT_LIVE_ROOM_SHOW_MIC_MEDIATOR");
            _appProxy.SendNotification("EVENT_IM_SHOW_POPUPVIEW");
            _appProxy.SendIMScreenShareCloseCmdMessage(_appProxy._classInfo.teacherId);

            if (Video != null)
            {
                Video.SetEnable(false);
                // Destroying the surface means the next OnRegister finds none and adds a fresh
                // VideoSurface.
                UnityEngine.Object.Destroy(Video);
                Video = null;
            }
        }
    }
}
