/*
 * Lists live classes in a reminder popup and sends the user into the chosen live room. OnRegister
 * takes the list of LiveClassInfo and the name of the page that opened the popup, sizes the list,
 * and records a display event. RenderItem fills each row and wires its enter button, and the close
 * button records its own event. All three events share the same page-name labels and LiveTypeMap
 * labels. The static Visible flag is true between OnRegister and OnRemove, and while on stage the
 * eye-care popup, if registered, is kept above this one.
 */
using FairyGUI;
using PureMVC.Interfaces;
using ScratchIDE;
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupLiveReminder.Main")]
    public class PopupLiveReminderMediator : VeryMediator
    {
        #region ========== Override ==========
        public override string MediatorName => "PopupLiveReminderMediator";

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate()");

            Window = this.ViewComponent as PopupWindow;
            _liveList = Window.contentPane.GetChild("list").asList;
            _liveList.itemRenderer = RenderItem;
            // Removing before adding keeps a single close handler if OnCreate runs more than once
            // on the same window.
            Window.closeButton.onClick.Remove(OnClickBtnClose);
            Window.closeButton.onClick.Add(OnClickBtnClose);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            HotLog.LogTrack(MediatorName, "OnRegister()");
            _liveInfos = null;
            if (args != null)
            {
                // args[0] must be the list and args[1] a string page name. _liveInfos is set
                // before numItems because setting numItems renders rows through RenderItem, which
                // indexes into it.
                _liveInfos = args[0] as List<LiveClassInfo>;
                _liveList.numItems = _liveInfos.Count;
                _pageName = (string)args[1];
                Window.contentPane.GetChildByPath("frame.title").asTextField.SetVar("count", _liveList.numItems.ToString()).FlushVars();

                // Height is reset, then fitted to at most two rows, with 30 added when there are
                // more than two items. For example, 1 item fits 1 row, while 5 items fit 2 rows
                // plus 30.
                _liveList.height = 0;
                int maxDisplayNum = Mathf.Min(2, _liveList.numItems);
                _liveList.ResizeToFit(maxDisplayNum);
                if (_liveList.numItems > 2)
                {
                    _liveList.height += 30;
                }
            }
            // Added on each registration and removed in OnRemove, keeping one handler per show.
            ViewComponent.onAddedToStage.Add(OnAddedToStage);
            Visible = true;

            if (_liveInfos != null)
            {
                AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
 
                Dictionary<string, object> eventProps = appProxy.BuildCommonTrackProperties(true);
                // Page labels: 'Main.Main' gives Homepage, 'ClassCenter2.Main' gives majorpage,
                // and any other name gives livepage.
                eventProps["page_name_u3d"] = "Main.Main" == _pageName ? "Homepage" : "ClassCenter2.Main" == _pageName ? "majorpage" : "livepage";
                string liveIds = "";
                string liveTypes = "";
                // Ids are joined for every item but types only for btypes in LiveTypeMap, so the
                // two lists can differ in length. For example, ids A and B where only A's type is
                // mapped give 'A,B' and a single type.
                foreach (LiveClassInfo info in _liveInfos)
                {
                    liveIds += info.liveId + ",";

                    if (LiveTypeMap.ContainsKey(info.btype))
                    {
                        liveTypes += LiveTypeMap[info.btype] + ",";
                    }
                }
                // TrimEnd drops the trailing comma; an empty list leaves both strings empty.
                liveIds = liveIds.TrimEnd(',');
                liveTypes = liveTypes.TrimEnd(',');
                eventProps["liveid_u3d"] = liveIds;
                eventProps["live_type"] = liveTypes;

                SensorsAnalytics.SensorsDataAPI.Track("u3d_live_tooltipbox_show", eventProps);
            }
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Debug("{0}.HandleNotification()", MediatorName);
        }
        #endregion

        public static bool Visible = false;
        static readonly string[] notificationInterests = {  };
        /// <summary>
        /// Analytics labels per live type; types not in the map are left out of the live_type
        /// property.
        /// </summary>
        public static Dictionary<eLiveType, string> LiveTypeMap = new Dictionary<eLiveType, string>()
        {
            {eLiveType.XiangMu, "project_live" },
            {eLiveType.JieDuan, "stage_live" },
            {eLiveType.KaiYing, "start_class_live" },
            {eLiveType.JieYing, "end_class_live" },
            {eLiveType.SaiShi, "compete_live" },
            {eLiveType.KeQian, "before_class_live" },
            {eLiveType.XiaoZao, "stove_class_live" },
        };

        PopupWindow Window;
        GList _liveList;
        List<LiveClassInfo> _liveInfos;
        private string _pageName;

        private void RenderItem(int index, GObject item)
        {
            LiveClassInfo info = _liveInfos[index];
            item.asCom.GetChild("name").text = info.liveName;
            item.asCom.GetChild("teacher").text = string.Concat("指导师:", info.nickName);
            // The type controller is selected by the enum's numeric value, so its page order must
            // match eLiveType.
            item.asCom.GetController("type").SetSelectedIndex((int)info.btype);
            // Set replaces any earlier handler, so a reused row does not fire for an old item;
            // info is captured per row.
            item.asCom.GetChild("btnEnter").onClick.Set(()=>
            {
                HotLog.LogTrack(MediatorName, "click btnEnter");
                // Morton and pre-small-class lives go through the prepare view with EnterLiveMode
                // reset to 0; other lives open the live room directly.
                if (info.isMortonLive || info.isPreSmallClassLive)
                {
                    AppProxy app = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    app.EnterLiveMode = 0;
                    base.Facade.NavigateView("LiveRoomPrepare.Main", new object[]{info});
                }
                else
                {
                    base.Facade.NavigateView("LiveRoom.Main", new object[]{info});
                }
                // The popup hides before the click event is tracked; _pageName is read at click
                // time.
                Hide();

                //神策埋点
                {
                    const string evtName = "u3d_live_tooltipbox_click";
                    AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                    Dictionary<string, object> evtProps = appProxy.BuildCommonTrackProperties(true);

                    evtProps["page_name_u3d"] = "Main.Main" == _pageName ? "Homepage" : "ClassCenter2.Main" == _pageName ? "majorpage" : "livepage";
                    // A null liveId is sent as an empty string.
                    evtProps["liveid_u3d"] = info.liveId ?? "";
                    if (LiveTypeMap.ContainsKey(info.btype))
                    {
                        evtProps["live_type"] = LiveTypeMap[info.btype];
                    }
                    
                    SensorsAnalytics.SensorsDataAPI.Track(evtName, evtProps);
                }
            });
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove()");
            base.OnRemove();
            Visible = false;
            ViewComponent.onAddedToStage.Remove(OnAddedToStage);
        }

        void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }

        /// <summary>
        /// Once this popup is on stage, the eye-care popup's view is brought back on top, provided
        /// that mediator is registered.
        /// </summary>
        void OnAddedToStage()
        {
            var evtGuideProcessMediator = Facade.RetrieveMediator("PopupEyecareMediator");
            if (evtGuideProcessMediator != null)
            {
                var comp = evtGuideProcessMediator.ViewComponent as GObject;
                if (comp != null)
                {
                    UIUtil.BringViewToFront(comp);
                }
            }
        }

        /// <summary>
        /// Tracks the close with the same page, id and type properties that the display event uses.
        /// </summary>
        void OnClickBtnClose(){
            Debug.Log(MediatorName + " OnClickBtnClose");

            {
                const string evtName = "u3d_live_tooltipbox_close_click";
                AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                Dictionary<string, object> evtProps = appProxy.BuildCommonTrackProperties(true);

                evtProps["page_name_u3d"] = "Main.Main" == _pageName ? "Homepage" : "ClassCenter2.Main" == _pageName ? "majorpage" : "livepage";

                string liveIds = "";
                string liveTypes = "";
                foreach (LiveClassInfo info in _liveInfos)
                {
                    liveIds += info.liveId + ",";

                    if (LiveTypeMap.ContainsKey(info.btype))
                    {
                        liveTypes += LiveTypeMap[info.btype] + ",";
                    }
                }
                liveIds = liveIds.TrimEnd(',');
                liveTypes = liveTypes.TrimEnd(',');
                evtProps["liveid_u3d"] = liveIds;
                evtProps["live_type"] = liveTypes;
                
                SensorsAnalytics.SensorsDataAPI.Track(evtName, evtProps);
            }
        }
    }
}
