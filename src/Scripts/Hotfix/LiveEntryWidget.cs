/*
 * Drives a live-class entry button: it picks one of five controller states from the app proxy's
 * active and upcoming live classes, hides the button in audit mode on iPhone, and reports clicks
 * to Sensors Analytics. The owner must call Update every frame. Update adds real time to a
 * 10-second tick, which re-runs CheckState and CheckLive, and to a 180-second gate for the live
 * reminder popup. CheckState also runs on either notification in notificationInterests, and once
 * 500 ms after construction.
 */
using FairyGUI;
using Newtonsoft.Json;
using PureMVC.Interfaces;
using SensorsAnalytics;
using System;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Utility;



namespace Scripts.Hotfix
{
    public class LiveEntryWidget{

        private const string TAG = "LiveEntryWidget";
        private GComponent _viewComponent;
        private Controller _stateCtl;
        private GTextField _labLiveCnt;
        private AppProxy _appProxy;
        /// <summary>
        /// Seconds counted while no live popup is open; CheckState shows the reminder only above
        /// 180 and then resets this to 0, so starting at 180 lets the first reminder appear after
        /// any positive elapsed time.
        /// </summary>
        private float _timer180s = 180f;
        private float _timer10s = 0;
        /// <summary>
        /// Real-time stamp of the previous Update, or of construction, used to get the time between
        /// frames.
        /// </summary>
        private float _lastFrameTime;
        /// <summary>
        /// Set by the 10-second tick and cleared by CheckState when it switches to the bubble
        /// state.
        /// </summary>
        private bool _moreThan10s = false;

        private string _pageName;

        private const string State_Normal = "normal";
        private const string State_LivingIcon = "livingIcon";
        private const string State_LivingBubble = "livingBubble";
        private const string State_OnlyNum = "onlyNum";
        private const string State_NumBubble = "numBubble";

        public LiveEntryWidget(GButton view, string pageName){
            
            _viewComponent = view;
            _pageName = pageName;
            view.onClick.Set(OnLiveClick);
            _stateCtl = _viewComponent.GetController("state");
            _labLiveCnt = _viewComponent.GetChild("count").asTextField;
            _appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            CheckLive();
            _lastFrameTime = Time.realtimeSinceStartup;
            _moreThan10s = false;
            // Not awaited and delayed by 500 ms, so the constructor returns before the first state
            // is applied.
            CheckState(500);
        }

        private void OnLiveClick(){
            HotLog.LogTrack(TAG,"btnLive clicked!");
            VeryFacade.Instance.NavigateView("LiveClassList.Main");
            //埋点
            var trackProperties = _appProxy.BuildCommonTrackProperties(true);
            // Any page other than "Main.Main" is reported as "majorpage".
            trackProperties["page_name_u3d"] = "Main.Main" == _pageName?"Homepage":"majorpage";
            bool isLiving = _stateCtl.selectedPage == State_LivingIcon || _stateCtl.selectedPage == State_LivingBubble;
            bool isOnlyNum = _stateCtl.selectedPage == State_OnlyNum || _stateCtl.selectedPage == State_NumBubble;
            // Either living state reports "haveliving", either number state reports "havepresets",
            // and the normal state reports "normal".
            trackProperties["button_status_u3d"] = isLiving ? "haveliving" : (
                isOnlyNum?"havepresets":State_Normal
            );
            SensorsDataAPI.Track("u3d_live_entrance_click",trackProperties);
        }

        public void Dispose(){
        }
        public void HandleNotification(INotification notification)
        {            
            switch (notification.Name)
            {
                case "EVT_POPUP_LIVE_CLASS_CLOSED":
                    HandlePopupLiveClosed();
                    break;                
                case "EVENT_LIVE_CLASSES_UPDATED":
                    CheckState();
                    break;
            }
        }
        public static readonly string[] notificationInterests = new string[]
        {
            "EVT_POPUP_LIVE_CLASS_CLOSED",
            "EVENT_LIVE_CLASSES_UPDATED"
        };        

        /// <summary>
        /// Only hides the view; it never makes it visible again, so outside audit-on-iPhone
        /// visibility is left as it was.
        /// </summary>
        private void CheckLive(){
            if (AppModule.IsAudit && UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) {
                if (_viewComponent != null && _viewComponent.visible) {
                    _viewComponent.visible = false;
                }
                return;
            }
        }

        public void Update(){
            // Elapsed time comes from realtimeSinceStartup, so Time.timeScale does not affect
            // either timer.
            _timer10s += Time.realtimeSinceStartup - _lastFrameTime;
            if(_timer10s > 10) {
                _timer10s = 0;
                _moreThan10s = true;
                CheckState();
                //切换tab时容易隐藏的问题给暂时绕过了
                CheckLive();
            }
            // The reminder gate advances only while none of the three live popups is showing, so
            // time spent in them does not count toward 180 seconds.
            if (PopupLiveReminderMediator.Visible == false && PopupLiveClassMediator.Visible == false && PopupLiveReplayMediator.Visible == false) {
                _timer180s += Time.realtimeSinceStartup - _lastFrameTime;
            }
            _lastFrameTime = Time.realtimeSinceStartup;
        }

        private void SetState(string stateName) {
            _stateCtl.SetSelectedPage(stateName);
        }

        /// <summary>
        /// async void, so callers cannot await it. It sets Normal first, so the button stays normal
        /// when nothing is live and no future classes are counted.
        /// </summary>
        public async void CheckState(int delay = 0){
            if (delay > 0)
                await FSTask.Delay(delay);
            SetState(State_Normal);
            var liveTypes = new int[] { 
                (int)eLiveType.KeQian,
                (int)eLiveType.SaiShi, 
                (int)eLiveType.YueDuKeZhong, 
                (int)eLiveType.BiSai, 
                (int)eLiveType.WenDaKeZhong, 
                (int)eLiveType.ZuiZhongKaoCeShi 
            };
            var livingInfos = _appProxy.ActiveLiveClasses;
           
            // The reminder uses the unfiltered list, so KeQian classes can trigger it even though
            // they are excluded from the button state below.
            if (livingInfos.Count > 0 && !PopupLiveClassMediator.Visible && !PopupLiveReplayMediator.Visible && !PopupLiveReminderMediator.Visible && !PopupDownloadMediator.Visible && _timer180s > 180)
            {
                VeryFacade.Instance.ShowWindowAsync("PopupLiveReminder.Main", new object[]{livingInfos, _pageName});
                _timer180s = 0;
            }
            //排除课前小班
            livingInfos = livingInfos.Where((it) => {
                return it.btype != eLiveType.KeQian;
            }).ToList();
            if ( livingInfos.Count > 0)
            {
                // someone liveing
                if (_moreThan10s || _stateCtl.selectedPage == State_LivingBubble)
                {
                    _moreThan10s = false;
                    // 显示气泡 && 提示框
                    SetState(State_LivingBubble);
                } else   
                    SetState(State_LivingIcon);
            }
            else
            {
                int todayCount = _appProxy.FutureLiveCount;
                if (todayCount > 0)
                {
                        // 显示气泡 || 数量
                    _labLiveCnt.text = todayCount<=99? todayCount.ToString(): "99+";
                    // The proxy's count of future classes for today chooses the bubble variant
                    // over the plain number.
                    if (_appProxy.TodayFutureLiveCount > 0)
                    {
                    // 显示气泡 && 数量
                        SetState(State_NumBubble);
                    }
                    else
                    {
                    // 显示数量
                        SetState(State_OnlyNum);
                    }
                }
            }
        }
        /// <summary>
        /// Clears real-time live data and refreshes the button at once, then waits 1 s before
        /// asking the proxy to fetch live class info again.
        /// </summary>
        private async void HandlePopupLiveClosed()
        {
            HotLog.LogTrack(TAG,"HandlePopupLiveClosed()");
            _appProxy.ClearRealTimeLiveData();
            CheckState();
            await FSTask.Delay(1000);
            await _appProxy.GetLiveClassInfo();
        }
    }
}
