/*
 * Holds live-class state and routes the app into live rooms. The model is created on register and
 * replaced with a fresh one on removal or by ClearModel. EnterLive and ReplayLiveClass pick a view
 * from flags on the class info and navigate to it. RequestLiveClasses fetches the class list for
 * the subjects in SubjectsDefine, keeps the class ids here and hands the raw list to the lesson
 * proxy's class data. The three helpers at the end split or test a LiveInfo array by whether an
 * item's btype is DaBan.
 */
#region

using System.Collections.Generic;
using LitJson;
using VeryFS;
using VeryFS.Framework;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Scripts.Hotfix.Proxies;

#endregion

namespace Scripts.Hotfix
{
    public class LiveProxy : VeryProxy
    {
        public const string Name = "LiveProxy";
        public new const string NAME = Name;

        public static bool ShowingLiveView { get; set; }

        public LiveProxyModel model { get; private set; }
        public override string ProxyName { get; } = Name;

        public override void OnRegister()
        {
            base.OnRegister();
            model = new LiveProxyModel();
        }

        public override void OnRemove()
        {
            base.OnRemove();
            ClearModel();
        }

        public void ClearModel()
        {
            model = new LiveProxyModel();
        }

        /// <summary>
        /// Converts the LiveInfo to a LiveClassInfo and routes it the same way as the other
        /// overload. Unlike that overload, it neither logs nor clears the course proxy's
        /// OnStartMorton callback.
        /// </summary>
        public void EnterLive(LiveInfo live)
        {
            if (live == null)
            {
                return;
            }

            var liveInfo = live.ToLiveClassInfo();

            // Morton and pre-small-class lives go through the prepare view first, and all others
            // open the room directly. The enter notification is sent in both cases.
            if (liveInfo.isMortonLive || liveInfo.isPreSmallClassLive)
            {
                Facade.NavigateView("LiveRoomPrepare.Main", liveInfo);
            }
            else
            {
                Facade.NavigateView("LiveRoom.Main", liveInfo);
            }

            Facade.SendNotification("EVT_ENTER_LIVE_ROOM_VIEW");
        }

        public void EnterLive(LiveClassInfo liveInfo)
        {
            HotLog.LogTrack(Name, "EnterLive " + liveInfo?.ToJson());

            CourseProxy courseProxy = this.Facade.RetrieveProxy(Scripts.Hotfix.Proxies.CourseProxy.NAME) as Scripts.Hotfix.Proxies.CourseProxy;

            // The callback is cleared before the null check, so even a call with a null info
            // resets it.
            courseProxy.OnStartMorton = null;

            if (liveInfo == null)
            {
                return;
            }

            if (liveInfo.isMortonLive || liveInfo.isPreSmallClassLive)
            {
                Facade.NavigateView("LiveRoomPrepare.Main", liveInfo);
            }
            else
            {
                Facade.NavigateView("LiveRoom.Main", liveInfo);
            }

            Facade.SendNotification("EVT_ENTER_LIVE_ROOM_VIEW");
        }

        /// <summary>
        ///     请求直播课表
        /// </summary>
        public async FSTask RequestLiveClasses()
        {
            try
            {
                // Cleared first so that a non-zero error code, an empty list or an exception
                // leaves classIds null rather than holding an earlier result.
                model.classIds = null;
                AppProxy proxy = this.Facade.RetrieveProxy(AppProxy.NAME) as AppProxy;

                string str = "";

                // Builds a comma-separated id list. For example, ids 1, 2 and 5 give "1,2,5", and
                // an empty subject list gives an empty string.
                foreach (var item in SubjectsDefine.Subjects)
                {
                    if (str.Length == 0)
                        str += item.id.ToString();
                    else
                        str += "," + item.id.ToString();
                }

                // The value is the user id whatever the local name says. The t parameter carries
                // the current Unix time in milliseconds.
                long curTime = proxy.UserId;

                ViewRequestResponse response = await ViewTaskQueue.Instance.RequestAsync(string.Format("/einstein-logic/v2/classes?userId={0}&subjectIds={1}&t={2}", curTime, str, TimeSource.UnixTimeMilliseconds()), "");
                if (response.errorCode == 0)
                {
                    var info = response.data;

                    if (info != null && info.Count > 0)
                    {
                        // Each element must carry a classId that can be cast to int. Otherwise the
                        // cast throws, the catch runs, and classIds is reset to null.
                        model.classIds = new int[info.Count];

                        for (int i = 0; i < info.Count; i++)
                        {
                            JsonData item = info[i];
                            int classId = (int)item["classId"];
                            model.classIds[i] = classId;
                        }

                        LessonProxy lessonProxy =
                            this.Facade.RetrieveProxy(LessonProxy.NAME) as LessonProxy;

                        lessonProxy.model.classData.TryParse(info);
                    }
                }
            }
            catch (System.Exception e)
            {
                model.classIds = null;
                // 获取课程列表失败
                HotLog.Error("[LiveProxy]RequestLiveClasses error=>" + e);
            }
        }

        public void ReplayLiveClass(LiveClassInfo info)
        {
            HotLog.LogTrack(Name, "ReplayLiveClass");
            // IsRecord is set on the caller's object before navigating, so the change is visible
            // to anything else holding that info.
            info.IsRecord = true;

            // 摩登保留跳转教室逻辑
            if (info.isMortonLive)
            {
                Facade.NavigateView("LiveRoomPrepare.Main", info);
            }
            else
            {
                // 直接播放
                Facade.NavigateView("PopupLiveReplay.Morton", info);
            }
        }

        /// <summary>
        /// Returns the entries whose btype is not DaBan, and GetCourseLiveInfos returns the rest.
        /// Together they split the input while keeping its order. A null array throws in either
        /// method.
        /// </summary>
        public LiveInfo[] GetServeLiveInfos(LiveInfo[] infos)
        {
            var res = new List<LiveInfo>();
            foreach (var item in infos)
            {
                if (item.btype != eLiveType.DaBan)
                {
                    res.Add(item);
                }
            }

            return res.ToArray();
        }

        public LiveInfo[] GetCourseLiveInfos(LiveInfo[] infos)
        {
            var res = new List<LiveInfo>();
            foreach (var item in infos)
            {
                if (item.btype == eLiveType.DaBan)
                {
                    res.Add(item);
                }
            }

            return res.ToArray();
        }

        /// <summary>
        /// Stops at the first DaBan entry. An empty array gives false.
        /// </summary>
        public bool ExistCourseLive(LiveInfo[] infos)
        {
            foreach (var item in infos)
            {
                if (item.btype == eLiveType.DaBan)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
