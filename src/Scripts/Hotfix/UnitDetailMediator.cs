/*
 * Mediator for a unit detail page that hands most view work to a UnitDetailViewBase, built by the
 * static UnitDetailViewCreater factory when one is set. OnRegister takes the unit from args[0],
 * records it as the learning subject and unit in AppProxy, wires the back button and tracks a page
 * view. It also hooks Update into AppModule.onUpdate to track time away. An app pause, or
 * noInputDuration seconds without touches, opens a period that is reported to the learning proxy
 * when the app resumes or a touch arrives.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix {
    [View("UnitDetail.Main")]
    public class UnitDetailMediator : BaseViewMediator {
        public override string MediatorName {
            get { return "UnitDetailMediator"; }
        }
        /// <summary>
        /// Lets other code supply a subclass of UnitDetailViewBase; it is read once in OnCreate.
        /// </summary>
        public static Func<UnitDetailMediator, UnitDetailViewBase> UnitDetailViewCreater { get; set; }

        UnitDetailViewBase _unitDetaiView;
        public UnitItemMoton UnitCfg { get; set; }
        GButton btnBack;
        CourseProxy mCourseProxy;

        static readonly string[] notificationInterests = {
            "EVENT_MORTON_PATH_END",
            "APP_PAUSE",
            "APP_RESUME",
        };

        public override void OnCreate() {
            HotLog.LogTrack(MediatorName, "OnCreate");
            base.OnCreate();

            GComponent root = ViewComponent.GetChild("base").asCom;
            btnBack = root.GetChild("btnNavBack").asCom.asButton;

            if (UnitDetailViewCreater != null) {
                _unitDetaiView = UnitDetailViewCreater(this);
            }
            else {
                _unitDetaiView = new UnitDetailViewBase(this);
            }
            _unitDetaiView.OnCreate();
        }

        public override void OnRegister(object[] args) {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            // args[0] must be the UnitItemMoton to show, since the steps below read its fields.
            UnitCfg = args[0] as UnitItemMoton;

            AppProxy appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            appProxy.SetLearningSubjectId(UnitCfg.subjectId);
            appProxy.SetLearningUnitId(UnitCfg.unitId);
            appProxy.SetLearningUnit(UnitCfg);

            // Set replaces any handler from an earlier registration, so repeated registrations do
            // not stack. The handler tracks the unit leave, then navigates to the unit's
            // fromViewName, or ClassCenter2.Main when that is empty.
            btnBack.onClick.Set(() => {
                var fromViewName = string.IsNullOrEmpty(UnitCfg.fromViewName) ? "ClassCenter2.Main" : UnitCfg.fromViewName;

                // 退出课程中心
                CourseProxy courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
                courseProxy.LearningProxy.TrackMortonUnitLeaveEvent(true);

                VeryFacade.Instance.NavigateView(fromViewName);

                EyeProtection.Instance.EyeProtectonStatus = EEyeProtectonStatus.InTiming;
            });

            mCourseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            appProxy.Status = AppStatus.ClassCenter_Chapter;
            appProxy.UploadDeviceInfo(UnitCfg.unitId);

            _unitDetaiView.OnRegister(args);

            // 预加载Room资源
            if (this.UnitCfg != null && SubjectsDefine.IsFormalCourse(this.UnitCfg.subjectId, this.UnitCfg.categoryId))
                IMHelper.Instance.Ready = true;

            var properties = new Dictionary<string, object>();
            properties["page_name"] = "章节选择页面";
            properties["refer_name"] = "课程中心";
            this.mProxy.FillCommonTrackProperties(properties, false);
            SensorsAnalytics.SensorsDataAPI.Track("page_show", properties);

            // The idle timer starts at registration, and Update runs every frame until OnRemove
            // unhooks it.
            lastInputTime = Time.realtimeSinceStartup;
            VeryFS.Framework.App.AppModule.onUpdate += Update;

            EnableLiveCourseSetting(true);
        }
        public override void OnRemove() {
            HotLog.LogTrack(MediatorName, "OnRemove");
            // Unhooked first so the idle check stops running once removal begins.
            VeryFS.Framework.App.AppModule.onUpdate -= Update;
            base.OnRemove();
            _unitDetaiView.OnRemove();

            CourseProxy courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            courseProxy?.LearningProxy.ChangeActionObject(null, false);

            EnableLiveCourseSetting(false);
        }

        public override string[] ListNotificationInterests() {
            // Interests come from the view object, so APP_PAUSE and APP_RESUME reach
            // HandleNotification only when the view lists them.
            return _unitDetaiView.ListNotificationInterests();
        }

        public override void HandleNotification(INotification notification) {
            _unitDetaiView.HandleNotification(notification);
            if (notification.Name == "APP_PAUSE") {
                OnApplicationPaused(true);
            }
            else if (notification.Name == "APP_RESUME") {
                OnApplicationPaused(false);
            }
        }

        private bool isInBackground = false;
        private bool isForegroundNoInput = false;
        /// <summary>
        /// Seconds without a touch after which the foreground counts as idle.
        /// </summary>
        private float noInputDuration = 300;
        public void OnApplicationPaused(bool paused) {
            if (paused) {
                EnterBackground(false);
            }
            else {
                LeaveBackground();
            }
        }

        /// <summary>
        /// Opens an away period. A second call of the same kind is ignored. A call of the other
        /// kind, such as an app pause during an idle period, first closes and reports the open
        /// period and then starts the new one.
        /// </summary>
        void EnterBackground(bool isForegroundNoInput) {
            if (isInBackground) {
                if (this.isForegroundNoInput != isForegroundNoInput) {
                    LeaveBackground();
                }
                else {
                    return;
                }
            }

            this.isInBackground = true;
            this.isForegroundNoInput = isForegroundNoInput;
            backgroundStartTime = Time.realtimeSinceStartup;
            backgroundStartTimestamp = TimeUtil.GetTimestampMillisecond();
            HotLog.Info("Enter Background");
        }

        /// <summary>
        /// Closes an open away period and reports its length in milliseconds with its start
        /// timestamp, tagged foreground or background. An idle period is only detected
        /// noInputDuration after the last touch, so that time is added back. Idle detected at 1000
        /// s and a touch at 1060 s give 60000 + 300000 = 360000 ms, with the timestamp moved back
        /// 300000 ms. lastInputTime is reset so the idle count restarts.
        /// </summary>
        void LeaveBackground() {
            if (isInBackground) {
                isInBackground = false;
                lastInputTime = Time.realtimeSinceStartup;
                int delta = Mathf.RoundToInt((Time.realtimeSinceStartup - backgroundStartTime) * 1000);
                long timestamp = backgroundStartTimestamp;
                if (this.isForegroundNoInput) {
                    delta += (int)noInputDuration * 1000;
                    timestamp -= (long)noInputDuration * 1000;
                }
                HotLog.Info("Leave Background");
                mCourseProxy.LearningProxy?.SendLeaveLearning(isForegroundNoInput ? "foreground" : "background", delta, timestamp);
            }
        }

        /// <summary>
        /// During an idle period any touch ends it, while a background period is ended only by
        /// APP_RESUME. Otherwise touches refresh lastInputTime, and once noInputDuration seconds
        /// pass without one, an idle period starts.
        /// </summary>
        void UpdateBackgroundCheck() {
            var curTouches = Stage.inst.touchCount;
            if (isInBackground) {
                if (isForegroundNoInput) {
                    if (curTouches > 0) {
                        lastInputTime = Time.realtimeSinceStartup;
                        LeaveBackground();
                    }
                }
            }
            else {
                if (curTouches > 0) {
                    lastInputTime = Time.realtimeSinceStartup;
                }

                var input = Time.realtimeSinceStartup - lastInputTime;
                if (input >= noInputDuration) {
                    EnterBackground(true);
                }
            }
        }


        float lastInputTime;
        float backgroundStartTime;
        long backgroundStartTimestamp;
        void Update() {
            UpdateBackgroundCheck();
        }

        /// <summary>
        /// Has effect only during a live course: the back button is hidden while the page is
        /// registered and shown again on removal.
        /// </summary>
        void EnableLiveCourseSetting(bool enable) {
            if (!AppModule.IsInLiveCourse) return;

            if (btnBack != null) btnBack.visible = !enable;
        }
    }
}
