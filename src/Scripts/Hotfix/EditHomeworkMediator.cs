/*
 * Mediates the edit-homework view. On registration it fetches the course and app proxies, turns on
 * the IM heartbeat for formal courses and installs itself as the learning proxy's action object.
 * On removal it undoes that setup and closes all windows. In between, it turns IDE and app
 * notifications into course-proxy calls: pause and resume, error tracking for failed project data
 * or loads, and finishing the question after an IDE error quit. It also answers action-object
 * queries with fixed ids and empty JSON payloads.
 */
using System;
using Dravilix.Morton3D.Player;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [ViewAttribute("EditHomework.Morton", 0)]
    public class EditHomeworkMediator : VeryMediator, IActionObject
    {
        /// <summary>
        /// Only these five names reach HandleNotification, so a new case there has no effect unless
        /// its name is also listed here.
        /// </summary>
        static readonly string[] notificationInterests = {"IDE_QUIT_FROM_ERR", "IDE_PROJECT_DATA_GET_FAIL", "IDE_PROJECT_LOAD_FAIL", "APP_PAUSE", "APP_RESUME" };
        private CourseProxy _courseProxy;
        private AppProxy _appProxy;

        public override string MediatorName => "EditHomeworkMediator";
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        /// <summary>
        /// Uses the proxies cached in OnRegister without null checks, so these notifications depend
        /// on registration having run first.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification({1})", MediatorName, notification.Name);
            switch (notification.Name)
            {
                case "IDE_QUIT_FROM_ERR":
                    QuitIDEFromError();
                    break;
                case "APP_PAUSE":
                    _courseProxy.OnApplicationPaused(true);
                    break;
                case "APP_RESUME":
                    _courseProxy.OnApplicationPaused(false);
                    break;
                case "IDE_PROJECT_DATA_GET_FAIL":
                    // Data-fetch failures are tracked with code 2002 and load failures below with
                    // 2001. The body is passed on as a string, or as null when it is not one.
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name, 2002, notification.Body as string, true);
                    break;
                case "IDE_PROJECT_LOAD_FAIL":
                    _courseProxy.LearningProxy.TrackError(_courseProxy.CurQuestion.id, _courseProxy.CurQuestion.template.name, 2001, notification.Body as string, true);
                    break;
            }
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            _courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var unit = _appProxy.GetLearningUnit();
            // The heartbeat and class id are set only for a formal course. Any other unit, or no
            // unit, leaves the IM helper untouched.
            if (unit != null && SubjectsDefine.IsFormalCourse(unit.subjectId, unit.categoryId))
            {
                IMHelper.Instance.SendHeartBeat = true;
                IMHelper.Instance.ClassId = unit.classId;
            }
            else
            {
                Debug.LogWarningFormat("devlog--- no im when into morton because current unit is null");
            }
            _courseProxy?.LearningProxy?.ChangeActionObject(this, false);

        }

        /// <summary>
        /// Undoes OnRegister: it clears learning data, announces the shutdown, stops the heartbeat
        /// started there and closes every UI window.
        /// </summary>
        public override void OnRemove()
        {
            _courseProxy?.LearningProxy?.ResetData();
            Facade.SendNotification("EVENT_MORTONG_SHUT_DOWN");

            IMHelper.Instance.SendHeartBeat = false;

            HotLog.LogTrack(MediatorName, "OnRemove");

            UIModule.CloseAllWindows();
        }

        private void QuitIDEFromError()
        {
            Scripts.Application.ScratchIDEProxy.IsIDELoadFinish = true;
            VeryFacade.Instance.SendNotificationImmediately("EVT_HIDE_SCRATCH_MORTON_POPUP");

            // In a live course the question is left open; otherwise it is finished with true.
            if (!_appProxy.isInLiveCourse)
            {
                _courseProxy.FinishQuestion(true);
            }
        }

        /// <summary>
        /// Fixed identity for tracking: there is no source id (-1), and the parent is the current
        /// learning unit, or -1 when the app proxy is missing.
        /// </summary>
        public int SourceId => -1;
        public int SourceIdRaw => SourceId;
        public int ParentId => _appProxy?.GetLearningUnitId() ?? -1;
        public Dravilix.Morton3D.Player.EventBuilder.MortonObjectType SourceType => Dravilix.Morton3D.Player.EventBuilder.MortonObjectType.EditHomework;
        public Dravilix.Morton3D.Player.EventBuilder.MortonObjectType ParentType => Dravilix.Morton3D.Player.EventBuilder.MortonObjectType.Unit;
        public string BusinessKey => "";

        public float StartTimeActivity { get; set; }
        public long StartTimestamp { get; set; }

        public JsonData GetEventData()
        {
            // Typed as an object so the result is an empty JSON object rather than an untyped
            // value. GetSnapshot ignores its state argument and returns the same.
            var data = new JsonData();
            data.SetJsonType(JsonType.Object);
            return data;
        }
        public JsonData GetSnapshot(int state = 0)
        {
            var data = new JsonData();
            data.SetJsonType(JsonType.Object);
            return data;
        }
    }
}
