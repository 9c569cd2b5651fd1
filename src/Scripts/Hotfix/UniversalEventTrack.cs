/*
 * Builds analytics event payloads for UI actions across the creation IDE, the homepage, the
 * learning tab, homework, the profile page and code upload, and sends each one with
 * SensorsDataAPI.Track. Most public methods first return early when GlobalDefine.UseUniversal is
 * false. Otherwise they create a fresh dictionary, pass it to FillCommonTrackProperties for the
 * shared AppProxy fields and session id, add event-specific keys, and then track it under a fixed
 * event name. Private helpers turn models into the strings the events carry, such as comma-joined
 * id lists and status labels. The learning-tab methods wrap their work in try/catch and log
 * failures through HotLog. Two static fields hold state across calls: a time used to throttle
 * run-finish events, and a list that keeps an extra-lesson show event from repeating.
 */
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using SensorsAnalytics;
using System.Linq;
using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Every member is static, so the throttle time and the tracked-unit list are shared by all
    /// callers for the whole process. Callers never create an instance; they call the Track methods
    /// straight from UI code.
    /// </summary>
    public class UniversalEventTrack
    {
        /// <summary>
        /// Ids of the tracked click events. The server's numbers are not known here: the members
        /// keep their declaration order.
        /// </summary>
        public enum Event_ID
        {
            click_CodeSubmit,
        }

        /// <summary>
        /// Holds the realtimeSinceStartup value at which the last run-finish event was sent.
        /// Because it starts at 0, a finish reported less than one second after startup is also
        /// dropped: at 0.4 s, 0.4 - 0 &lt; 1.
        /// </summary>
        private static float _lastTrackFinishTime = 0;
        /// <summary>
        /// Prefix for this class's log lines. It is joined to the message with no space in between,
        /// as in FillHomepageCreationModel's error.
        /// </summary>
        private const string TAG = "[UniversalEventTrack]";
        #region 通用(soft)
        /// <summary>
        /// Keys are filled in a fixed order: common fields, then subject_creation, then subjectId.
        /// Because dictionary assignment overwrites, a key set by a later step replaces an earlier
        /// value with the same name. The subjectId comes from FreeCreationProxy, fetched by its
        /// registered name, which maps model.type to a subject id.
        /// </summary>
        public static void TrackPythonSoftFreeCreationClickRun(HomepageCreationModel model)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            if (model == null)
                return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            properties["subjectId"] = ((FreeCreationProxy)VeryFacade.Instance.RetrieveProxy("FreeCreationProxy")).CreationTypeToSubjectId(model.type);
            SensorsDataAPI.Track("u3d_creatSys_ide_runcode_click", properties);
        }

        /// <summary>
        /// Throttle trace: if the last finish was sent at 10.0 s, a call at 10.6 s gives 0.6 &lt; 1
        /// and is dropped without moving the mark. A call at 11.2 s is sent and sets the mark to
        /// 11.2. So sent events are spaced at least one second apart. errList is forwarded
        /// unchanged.
        /// </summary>
        public static void TrackPythonSoftFreeCreationRunFinish(HomepageCreationModel model, string errList)
        {
            if (!GlobalDefine.UseUniversal || model == null || (Time.realtimeSinceStartup - _lastTrackFinishTime < 1.0f)) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            properties["subjectId"] = ((FreeCreationProxy)VeryFacade.Instance.RetrieveProxy("FreeCreationProxy")).CreationTypeToSubjectId(model.type);
            properties["errList"] = errList;
            SensorsDataAPI.Track("u3d_creatSys_ide_runcode_finish", properties);
            // The mark moves only after Track returns. Dropped calls, and a Track call that
            // throws, leave the one-second window where it was.
            _lastTrackFinishTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Same payload as the run-click event, sent under the save event name.
        /// </summary>
        public static void TrackPythonSoftFreeCreationClickSave(HomepageCreationModel model)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            if (model == null)
                return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            properties["subjectId"] = ((FreeCreationProxy)VeryFacade.Instance.RetrieveProxy("FreeCreationProxy")).CreationTypeToSubjectId(model.type);
            SensorsDataAPI.Track("u3d_creatSys_ide_save_click", properties);
        }

        /// <summary>
        /// Same payload as the run-click event, sent under the submit event name.
        /// </summary>
        public static void TrackPythonSoftFreeCreationClickSubmit(HomepageCreationModel model)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            if (model == null)
                return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            properties["subjectId"] = ((FreeCreationProxy)VeryFacade.Instance.RetrieveProxy("FreeCreationProxy")).CreationTypeToSubjectId(model.type);
            SensorsDataAPI.Track("u3d_creatSys_ide_submit_click", properties);
        }

        public static void TrackFreeCreationAddFile(HomepageCreationModel model, string fileExtension)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            if (model == null)
                return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            properties["subjectId"] = ((FreeCreationProxy)VeryFacade.Instance.RetrieveProxy("FreeCreationProxy")).CreationTypeToSubjectId(model.type);
            // TrimStart removes every leading dot, so ".py" and "..py" both give "py", and "py" is
            // unchanged. fileExtension is dereferenced with no null check, and this method has no
            // try/catch.
            properties["fileType"] = fileExtension.TrimStart('.');
            SensorsDataAPI.Track("u3d_creatSys_ide_addFiles_click", properties);
        }

        public static void TrackCreationDeletePopup(HomepageCreationModel model, bool ok, int homeworkID)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            if (model == null)
                return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            properties["subjectId"] = ((FreeCreationProxy)VeryFacade.Instance.RetrieveProxy("FreeCreationProxy")).CreationTypeToSubjectId(model.type);
            // The two-button popup reduces to two labels: ok true gives "delete", and anything
            // else gives "cancel". homeworkID is sent as a raw int.
            properties["buttonType"] = ok ? "delete" : "cancel";
            properties["homeworkID"] = homeworkID;
            SensorsDataAPI.Track("u3d_creatSys_delete_confirmPopup_click", properties);
        }

        public static void TrackCreationExitPopup(HomepageCreationModel model, int ret)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            if (model == null)
                return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            properties["subjectId"] = ((FreeCreationProxy)VeryFacade.Instance.RetrieveProxy("FreeCreationProxy")).CreationTypeToSubjectId(model.type);
            // The int result of the exit popup maps as follows: 1 gives "save", 0 gives "notSave",
            // and any other value, for example -1 or 2, gives "close".
            properties["buttonType"] = ret switch
            {
                1 => "save",
                0 => "notSave",
                _ => "close"
            };
            SensorsDataAPI.Track("u3d_creatSys_ide_exit_confirmPopup_click", properties);
        }

        /// <summary>
        /// Shared first step for most payloads. AppProxy fills its common fields (its flag argument
        /// is true here), and then two keys are set on top. Because they are assigned after
        /// AppProxy's fill, they replace any pageStatus or sessionId it wrote.
        /// </summary>
        private static void FillCommonTrackProperties(Dictionary<string, object> properties)
        {
            AppProxy appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            appProxy.FillCommonTrackProperties(properties, true);
            properties["pageStatus"] = "new";
            properties["sessionId"] = appProxy.SessionId;
            // pageStatus is written as "new" and then replaced by "normal" when the flag is off.
            // Callers that return early on a false flag always send "new". Only callers without
            // that guard can send "normal": the creation choose and video events, the exit-window,
            // complete-page and my-work events.
            if (!GlobalDefine.UseUniversal)
            {
                properties["pageStatus"] = "normal";
            }
        }

        /// <summary>
        /// Sets subject_creation from the five known creation types. It reads model.type without a
        /// null check, so callers test model for null first.
        /// </summary>
        private static void FillHomepageCreationModel(HomepageCreationModel model, Dictionary<string, object> properties)
        {
            switch (model.type)
            {
                case HomepageCreationModel.Type.Python:
                    properties["subject_creation"] = "python";
                    break;
                case HomepageCreationModel.Type.PythonHardware:
                    properties["subject_creation"] = "python_hardware";
                    break;
                case HomepageCreationModel.Type.ScratchHardware:
                    properties["subject_creation"] = "scratch_hardware";
                    break;
                case HomepageCreationModel.Type.Scratch:
                    properties["subject_creation"] = "scratch";
                    break;
                case HomepageCreationModel.Type.Cpp:
                    properties["subject_creation"] = "cpp";
                    break;
                default:
                    {
                        // An unmapped type is logged, and the payload simply lacks
                        // subject_creation. The caller still sends the event.
                        HotLog.Error($"{TAG}not handled creation item type={model.type}");
                        break;
                    }
            }
        }
        #endregion

        #region 首页(misc)
        /// <summary>
        /// Indexed by (int)btype, so the position of each entry must match the live-type number in
        /// its trailing comment. Inserting or reordering entries shifts every label after it. Valid
        /// indexes are 0 through 10, so a btype value outside that range makes the lookup throw
        /// IndexOutOfRangeException in the callers that index it.
        /// </summary>
        private static readonly string[] LIVETYPE_TRACKTYPE_MAP = new[] {
            "None",              // BTYPE_DEFAULT  = 0; //默认底座
            "BTYPE_CLASS_PRE",     // BTYPE_CLASS_PRE = 1; //正式课前直播（已弃用）
            "BTYPE_PHASED",        // BTYPE_PHASED = 2; //分阶段直播
            "BTYPE_MEETING_START", // BTYPE_MEETING_START = 3; //班会直播-课前班会
            "BTYPE_MEETING_END",   // BTYPE_MEETING_END = 4; //班会直播-课后班会
            "BTYPE_OPERATIONAL",   // BTYPE_OPERATIONAL = 5; // 运营直播
            "BTYPE_MATCH",         // BTYPE_MATCH = 6; // 赛事直播
            "BTYPE_PRE",           // BTYPE_PRE = 7; //普通课前直播
            "btype_small",       // BTYPE_MINI_CLASS = 8; // 小班课直播
            "btype_big",         // BTYPE_BIG_CLASS = 9; // 大班课直播
            "btype_meeing",      // BTYPE_MEETING = 10; // 三分钟班会
        };

        // 当前展示的tab，0主页，1学习，2我的
        public static string HomepageTabName(int tabIndex)
        {
            // Any int is cast to HomepageTabs. A value that matches none of the three named
            // members, such as 7, gives "unknown". The result is used as content_type for tab
            // clicks and as page_name for live-entrance events.
            return (HomepageTabs)tabIndex switch
            {
                HomepageTabs.Homepage => "major",
                HomepageTabs.Lesson => "learning",
                HomepageTabs.Personal => "mine",
                _ => "unknown",
            };
        }

        /// <summary>
        /// Fills content_type from the tutorial id, and only the two ids shown are recognised. An
        /// unknown id is logged, and the event goes out without content_type. The flag and null
        /// guards repeat the callers' checks, so this helper is safe to call on its own.
        /// </summary>
        private static void FillTutorialData(TutorialData tutorial, Dictionary<string, object> properties)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (tutorial == null) return;
            if (tutorial.id == "tutorial_homepage_coding_guide")
            {
                properties["content_type"] = "start_button";
            }
            else if (tutorial.id == "tutorial_homepage_lessontab_guide")
            {
                properties["content_type"] = "study_tab";
            }
            else
            {
                HotLog.Error($"[UniversalEventTrack]Unhandled tutorial id={tutorial.id}");
            }
        }
        /// <summary>
        /// Sent when a homepage tutorial guide appears. content_type identifies which guide, via
        /// FillTutorialData.
        /// </summary>
        public static void TrackCodingGuidePageShow(TutorialData tutorial)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (tutorial == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillTutorialData(tutorial, properties);
            SensorsDataAPI.Track("coding_guide_page_show", properties);
        }

        /// <summary>
        /// Sent when a guide's button is pressed, with the same content_type as the show event.
        /// </summary>
        public static void TrackCodingGuideButtonClick(TutorialData tutorial)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (tutorial == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillTutorialData(tutorial, properties);
            SensorsDataAPI.Track("coding_guide_button_click", properties);
        }

        public static void TrackCodingTabEntranceClick(int tabIndex)
        {
            if (!GlobalDefine.UseUniversal) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            // The tab index becomes a name through HomepageTabName, for example 1 gives
            // "learning".
            properties["content_type"] = HomepageTabName(tabIndex);
            SensorsDataAPI.Track("coding_tab_entrance_click", properties);
        }

        public static void TrackCodingLiveEntranceShow(int tabIndex, LiveInfo live)
        {
            if (!GlobalDefine.UseUniversal) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            properties["page_name"] = HomepageTabName(tabIndex);
            // The checks run in order: null gives "normal", IsOpen wins over WillOpen
            // ("haveliving"), then WillOpen gives "havepresets", and anything else gives "normal".
            // So a live that is both open and scheduled reports as living.
            properties["live_status"] = live == null ? "normal"
                : live.IsOpen ? "haveliving"
                : live.WillOpen ? "havepresets"
                : "normal";
            SensorsDataAPI.Track("coding_live_entrance_show", properties);
        }

        public static void TrackCodingLiveEntranceClick(int tabIndex, LiveInfo live)
        {
            if (!GlobalDefine.UseUniversal) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            properties["page_name"] = HomepageTabName(tabIndex);
            // Same live_status ladder as the show event, so the show and click events can be
            // paired.
            properties["live_status"] = live == null ? "normal"
                : live.IsOpen ? "haveliving"
                : live.WillOpen ? "havepresets"
                : "normal";
            SensorsDataAPI.Track("coding_live_entrance_click", properties);
        }

        public static void TrackCodingLiveTooltipboxShow(string pageName, LiveInfo[] lives)
        {
            if (!GlobalDefine.UseUniversal) return;
            // No event is sent for a null or empty array, so liveId and item_type are never empty
            // lists here.
            if ((lives == null) || (lives.Length == 0)) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            properties["page_name"] = pageName;
            // Builds two parallel comma lists in array order. Two lives with Ids 5 and 7 and
            // btypes 2 and 9 give liveId "5,7" and item_type "BTYPE_PHASED,btype_big". The
            // separator is added only before entries after the first, so there is no trailing
            // comma.
            string idList = "";
            string itemTypeList = "";
            for (int i = 0; i < lives.Length; ++i)
            {
                var info = lives[i];
                idList += (i == 0 ? "" : ",") + info.Id;
                itemTypeList += (i == 0 ? "" : ",") + LIVETYPE_TRACKTYPE_MAP[(int)info.btype];
            }
            properties["liveId"] = idList;
            properties["item_type"] = itemTypeList;

            // LiveProxy decides whether any of these lives is a course live. That single answer
            // sets live_type for the whole tooltip and decides whether unit ids are gathered.
            var liveProxy = (LiveProxy)VeryFacade.Instance.RetrieveProxy("LiveProxy");
            var existCourseLive = liveProxy.ExistCourseLive(lives);
            properties["live_type"] = existCourseLive ? "class" : "service";
            if (existCourseLive)
            {
                // idList is reused for unit ids. Each live's course units are appended with a
                // trailing comma, lives with null courses are skipped, and the last comma is
                // trimmed. Units 11 and 12 on one live and 13 on another give "11,12,13". If no
                // live has courses, unit_id is sent as an empty string.
                idList = "";
                for (int i = 0; i < lives.Length; ++i)
                {
                    var info = lives[i];
                    if (info.courses == null) continue;
                    foreach (var course in info.courses)
                    {
                        idList += course.unitId + ",";
                    }
                }
                properties["unit_id"] = idList.TrimEnd(',');
            }
            SensorsDataAPI.Track("coding_live_tooltipbox_show", properties);
        }

        /// <summary>
        /// Single-live version of the tooltip event. Here live_type and the unit list depend only
        /// on whether live.btype is eLiveType.DaBan, not on LiveProxy.
        /// </summary>
        public static void TrackCodingLiveTooltipboxButtonClick(string pageName, LiveInfo live)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (live == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            properties["page_name"] = pageName;
            properties["liveId"] = live.liveId;
            properties["item_type"] = LIVETYPE_TRACKTYPE_MAP[(int)live.btype];
            properties["live_type"] = live.btype == eLiveType.DaBan ? "class" : "service";
            if (live.btype == eLiveType.DaBan)
            {
                // Unit ids are joined with a trailing comma that TrimEnd removes. Null courses
                // leave unit_id as "".
                string unitId = "";
                if (live.courses != null)
                {
                    foreach (var course in live.courses)
                    {
                        unitId += course.unitId + ",";
                    }
                }
                properties["unit_id"] = unitId.TrimEnd(',');
            }
            SensorsDataAPI.Track("coding_live_tooltipbox_button_click", properties);
        }

        public static void TrackCodingMajorPageShow()
        {
            if (!GlobalDefine.UseUniversal) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            SensorsDataAPI.Track("coding_major_page_show", properties);
        }

        public static void TrackCodingMajorPortraitShow()
        {
            if (!GlobalDefine.UseUniversal) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            SensorsDataAPI.Track("coding_major_portrait_show", properties);
        }

        public static void TrackCodingMajorPortraitClick()
        {
            if (!GlobalDefine.UseUniversal) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            SensorsDataAPI.Track("coding_major_portrait_click", properties);
        }

        /// <summary>
        /// unitData and its unitInfo and unitUser are dereferenced without checks, and this method
        /// has no try/catch, so they must be non-null. extend and serviceLiveInfo are optional.
        /// </summary>
        public static void TrackCodingMajorClassCardShow(LessonLevelUnitData unitData, bool existCourses,
            bool existRecommend, LessonData extend = null, LiveClassInfo serviceLiveInfo = null)
        {
            if (!GlobalDefine.UseUniversal) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            var unitInfo = unitData.unitInfo;
            // haveClass is the string "true" only when both flags are set; one missing flag gives
            // "false".
            properties["haveClass"] = (existCourses && existRecommend) ? "true" : "false";
            // isLive is checked before isHardWare, so a live hardware unit reports "live".
            properties["contentType"] = unitInfo.isLive ? "live" : (unitInfo.isHardWare ? "hardware" : "software");
            // The checks run in order: locked, then attendTime of zero or less, then finished.
            // Note that a locked unit is labelled "unlock". A unit that was attended but is not
            // finished gives "unfinish".
            properties["courseStatus"] = unitData.unitUser.locked ? "unlock"
                : unitData.unitUser.attendTime <= 0 ? "not_attend"
                : unitData.IsFinished ? "finished" : "unfinish";

            properties["subjectId"] = unitData.unitUser.subjectId;
            properties["unitId"] = unitData.unitUser.unitId;
            properties["unit_content_subject_id"] = unitInfo.unitContentSubjectIdTag;

            var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            // The quest feature flag picks the show_area label passed to
            // FillWeeklyFinishRewardProps: "new_major" when the feature is enabled, "major"
            // otherwise.
            var questEnabled = appProxy.QuestManager.IsFeatureEnabled;
            // 周赛任务激励埋点：展示区域 / 30 分钟双倍 / 周赛任务激励到账 / 周赛任务激励剩余时间
            FillWeeklyFinishRewardProps(properties, unitData, questEnabled ? "new_major" : "major");

            // Both optional sources write guideStatus. The service live is written second, so when
            // both extend and serviceLiveInfo are given, its LiveStatus label replaces the
            // extended lesson's cardStatus.
            if (extend != null)
            {
                properties["extendedLessonId"] = extend.id;
                properties["guideStatus"] = extend.cardStatus;
            }
            if (serviceLiveInfo != null)
            {
                properties["liveId"] = serviceLiveInfo.liveId;
                properties["guideStatus"] = LiveStatus(serviceLiveInfo);
            }
            SensorsDataAPI.Track("coding_major_classCard_show", properties);
        }

        /// <summary>
        /// Same card payload as the show event, without the extended-lesson and live keys, so the
        /// show and click counts line up by unit.
        /// </summary>
        public static void TrackCodingMajorClassCardClick(LessonLevelUnitData unitData, bool existCourses, bool existRecommend)
        {
            if (!GlobalDefine.UseUniversal) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            var unitInfo = unitData.unitInfo;
            properties["haveClass"] = (existCourses && existRecommend) ? "true" : "false";
            properties["contentType"] = unitInfo.isLive ? "live" : (unitInfo.isHardWare ? "hardware" : "software");
            properties["courseStatus"] = unitData.unitUser.locked ? "unlock"
                : unitData.unitUser.attendTime <= 0 ? "not_attend"
                : unitData.IsFinished ? "finished" : "unfinish";

            properties["subjectId"] = unitData.unitUser.subjectId;
            properties["unitId"] = unitData.unitUser.unitId;
            properties["unit_content_subject_id"] = unitInfo.unitContentSubjectIdTag;

            var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            var questEnabled = appProxy.QuestManager.IsFeatureEnabled;
            FillWeeklyFinishRewardProps(properties, unitData, questEnabled ? "new_major" : "major");

            SensorsDataAPI.Track("coding_major_classCard_click", properties);
        }

        // 周赛任务激励到账埋点公共字段：双倍状态 / 周赛完成任务激励到账 / 激励剩余时间(秒)。
        // 剩余时间仅在周赛激励可领取时上报，其余情况为 0。
        public static void FillWeeklyFinishRewardProps(Dictionary<string, object> data, LessonLevelUnitData unitData, string showArea)
        {
            // A null unit adds none of the reward keys, and the caller still sends its event.
            if (unitData == null) return;
            data["show_area"] = showArea;
            data["within_30min_unlock"] = unitData.IsDoubleGoldTime() ? "true" : "false";
            var weeklyAvailable = unitData.IsWithinWeeklyFinishWindow();
            data["weekly_finish_reward_available"] = weeklyAvailable ? "true" : "false";
            // The remaining time is reported in seconds: 90500 ms divided by 1000 gives 90 when
            // WeeklyFinishRemainMs returns an integer type. The 0L branch is sent when the window
            // is closed.
            data["weekly_finish_reward_left_time"] = weeklyAvailable ? unitData.WeeklyFinishRemainMs() / 1000 : 0L;
        }

        /// <summary>
        /// Reads the same card fields through recommend.unitData, which must be non-null. Unlike
        /// the show event, it adds no unit_content_subject_id and no weekly-reward keys.
        /// </summary>
        public static void TrackCodingMajorClassCardGuideClick(HomepageRecommend recommend, LessonData extend,
            LiveClassInfo serviceLiveInfo = null)
        {
            if (!GlobalDefine.UseUniversal) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            var unitInfo = recommend.unitData.unitInfo;
            properties["haveClass"] = (recommend.existCourses && recommend.existRecommend) ? "true" : "false";
            properties["contentType"] = unitInfo.isLive ? "live" : (unitInfo.isHardWare ? "hardware" : "software");
            properties["courseStatus"] = recommend.unitData.unitUser.locked ? "unlock"
                : recommend.unitData.unitUser.attendTime <= 0 ? "not_attend"
                : recommend.unitData.IsFinished ? "finished" : "unfinish";

            properties["subjectId"] = recommend.unitData.unitUser.subjectId;
            properties["unitId"] = recommend.unitData.unitUser.unitId;
            if (extend != null)
            {
                properties["extendedLessonId"] = extend.id;
                properties["guideStatus"] = extend.cardStatus;
            }
            // As in the show event, a service live's status replaces extend.cardStatus under
            // guideStatus when both are present.
            if (serviceLiveInfo != null)
            {
                properties["liveId"] = serviceLiveInfo.liveId;
                properties["guideStatus"] = LiveStatus(serviceLiveInfo);
            }
            SensorsDataAPI.Track("coding_major_classCard_guid_click", properties);
        }

        public static void TrackCodingMajorLiveCardShow(LiveRecommend live)
        {
            if (!GlobalDefine.UseUniversal) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            // Same null, IsOpen, WillOpen ladder as the live-entrance events.
            properties["live_status"] = live == null ? "normal"
                : live.IsOpen ? "haveliving"
                : live.WillOpen ? "havepresets"
                : "normal";
            // With no live, the event carries only live_status "normal", and no liveId or
            // item_type.
            if (live != null)
            {
                properties["liveId"] = live.liveId;
                properties["item_type"] = LIVETYPE_TRACKTYPE_MAP[(int)live.btype];
            }
            SensorsDataAPI.Track("coding_major_liveCard_show", properties);
        }

        public static void TrackCodingMajorLiveCardClick(LiveRecommend live)
        {
            if (!GlobalDefine.UseUniversal) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            // Same payload shape as the live-card show event, so show and click can be compared.
            properties["live_status"] = live == null ? "normal"
                : live.IsOpen ? "haveliving"
                : live.WillOpen ? "havepresets"
                : "normal";
            if (live != null)
            {
                properties["liveId"] = live.liveId;
                properties["item_type"] = LIVETYPE_TRACKTYPE_MAP[(int)live.btype];
            }
            SensorsDataAPI.Track("coding_major_liveCard_click", properties);
        }

        public static void TrackCodingMajorContestClick()
        {
            if (!GlobalDefine.UseUniversal) return;
            var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            // A new-comment marker takes priority. The paper check runs only when there is none,
            // comparing the last-checked paper time with the newest paper's createTime. So
            // redPoint_type is one of three labels: new correction, new paper, or none.
            var hasNewComment = appProxy.NeedShowNewCommentTag();
            var hasNewPaper = false;
            if (!hasNewComment)
            {
                hasNewPaper = appProxy.GetLastCheckPaperCreateTime() < appProxy.ExamLatestPaper.createTime;
            }
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            properties["content_type"] = "试卷";
            properties["redPoint_type"] = hasNewComment ? "新批改红点" : (hasNewPaper ? "新试卷红点" : "无红点");
            SensorsDataAPI.Track("coding_major_contest_click", properties);
        }

        public static void TrackOjShow(SubjectsModel model)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (model == null) return;
            var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            // The PlayerPrefs key is built per user by appending UserId. Its presence means the OJ
            // entry was clicked before, giving redPoint_type "0". Its absence gives "1".
            var redPointClicked = PlayerPrefs.HasKey("OJ_CPP_CLICKED" + appProxy.UserId);
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            // The full subject list is flattened into one bracketed string by
            // SubjectIDStringFromLessonSubjects.
            properties["allSubjectList"] = SubjectIDStringFromLessonSubjects(model.subjects);
            properties["redPoint_type"] = redPointClicked ? "0" : "1";
            SensorsDataAPI.Track("coding_major_contest_OJ_show", properties);
        }

        public static void TrackOjClick(SubjectsModel model)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (model == null) return;
            var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
            // Same per-user PlayerPrefs check as TrackOjShow, so show and click report the same
            // red-point state.
            var redPointClicked = PlayerPrefs.HasKey("OJ_CPP_CLICKED" + appProxy.UserId);
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            properties["allSubjectList"] = SubjectIDStringFromLessonSubjects(model.subjects);
            properties["redPoint_type"] = redPointClicked ? "0" : "1";
            SensorsDataAPI.Track("coding_major_contest_OJ_click", properties);
        }

        public static void TrackCodingMajorCreationShow(HomepageCreationModel model)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            // Payload is the common fields plus subject_creation, with no subjectId lookup, unlike
            // the IDE events.
            FillHomepageCreationModel(model, properties);
            SensorsDataAPI.Track("coding_major_creation_show", properties);
        }

        public static void TrackCodingMajorCreationClick(HomepageCreationModel model)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            // Same payload as the creation show event, under the click event name.
            FillHomepageCreationModel(model, properties);
            SensorsDataAPI.Track("coding_major_creation_click", properties);
        }

        /// <summary>
        /// 通用主页-创造页面：-范例作品页面展示
        /// 通用主页-创造页面：-我的作品页面展示
        /// </summary>
        /// <param name="template">true:-范例作品,false:-我的作品</param>
        /// <param name="nums">我的作品数量</param>
        public static void TrackCodingMajorCreationPageShow(HomepageCreationModel model, bool template, int nums = 0)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            // The work count is added only for the my-works page. The example page sends no
            // creationnumber, and nums is ignored there.
            if (!template)
            {
                properties["creationnumber"] = nums;
            }
            // template selects one of two event names, so both pages share one payload builder.
            SensorsDataAPI.Track(template ? "coding_major_creation_examples_show" : "coding_major_creation_mycreation_show", properties);
        }

        /// <summary>
        /// 通用主页-创造页面：-创作创建按钮展示
        /// </summary>
        public static void TrackCodingMajorCreationCreateButtonShow(HomepageCreationModel model)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            SensorsDataAPI.Track("coding_major_creation_creatcreation_show", properties);
        }

        /// <summary>
        /// 通用主页-创造页面：-创作创建按钮点击
        /// </summary>
        public static void TrackCodingMajorCreationCreateButtonClicked(HomepageCreationModel model)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            SensorsDataAPI.Track("coding_major_creation_creatcreation_click", properties);
        }

        /// <summary>
        /// 通用主页-创造页面：-我的创作-删除按钮点击
        /// </summary>
        public static void TrackCodingMajorCreationDeleteButtonClicked(HomepageCreationModel model)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            SensorsDataAPI.Track("coding_major_creation_delete_click", properties);
        }

        /// <summary>
        /// 通用主页-创造页面：-我的创作-分享按钮点击
        /// </summary>
        public static void TrackCodingMajorCreationShareButtonClicked(HomepageCreationModel model)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            SensorsDataAPI.Track("coding_major_creation_share_click", properties);
        }

        /// <summary>
        /// 通用主页-创造页面：-范例作品-范例作品模板点击
        /// </summary>
        public static void TrackCodingMajorCreationTemplateClicked(HomepageCreationModel model, int itemId)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            // itemId is the clicked example template's id, sent as an int.
            properties["itemId"] = itemId;
            SensorsDataAPI.Track("coding_major_creation_examples_click", properties);
        }

        /// <summary>
        /// 通用主页-创造页面：-我的创作-我的作品点击
        /// </summary>
        public static void TrackCodingMajorCreationMyworkClicked(HomepageCreationModel model, int itemId)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            // itemId here identifies the pupil's own work, sent under a different event name from
            // the template click.
            properties["itemId"] = itemId;
            SensorsDataAPI.Track("coding_major_creation_mycreation_creation_click", properties);
        }

        public static void TrackCodingMajorCreationChooseShow(HomepageCreationModel model)
        {
            // This method has no UseUniversal guard, so it always sends. When the flag is off,
            // FillCommonTrackProperties sets pageStatus to "normal".
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            SensorsDataAPI.Track("coding_major_creation_choose_show", properties);
        }

        public static void TrackCodingMajorCreationChooseClick(HomepageCreationModel model, string hardware)
        {
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            // The hardware model string is forwarded unchanged.
            properties["hardware_model"] = hardware;
            SensorsDataAPI.Track("coding_major_creation_choose_click", properties);
        }

        public static void TrackCodingMajorCreationVideoShow(HomepageCreationModel model)
        {
            // No UseUniversal guard, like the choose events, so pageStatus shows which mode was
            // active.
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            SensorsDataAPI.Track("coding_major_creation_video_show", properties);
        }

        public static void TrackCodingMajorCreationVideoClick(HomepageCreationModel model)
        {
            // Pairs with the video show event and also has no UseUniversal guard.
            if (model == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            FillHomepageCreationModel(model, properties);
            SensorsDataAPI.Track("coding_major_creation_video_click", properties);
        }

        public static void TrackCodingMajorBannerShow(HomepageBanner banner)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (banner == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            // The id is sent as a string through interpolation, for example 42 becomes "42". The
            // key name keeps the string type apart from any numeric banner id field.
            properties["banner_id_string"] = $"{banner.id}";
            SensorsDataAPI.Track("coding_major_banner_show", properties);
        }

        public static void TrackCodingMajorBannerClicked(HomepageBanner banner)
        {
            if (!GlobalDefine.UseUniversal) return;
            if (banner == null) return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            properties["banner_id_string"] = $"{banner.id}";
            SensorsDataAPI.Track("coding_major_banner_click", properties);
        }
        #endregion

        #region 学习(LessonView)
        /// <summary>
        /// Joins one subject's ids with commas: ids 3 and 5 give "3,5", and no ids give "". subject
        /// must be non-null; the callers catch the exception that follows otherwise.
        /// </summary>
        private static string SubjectIDStringFromLessonSubject(LessonSubject subject)
        {
            var subjectString = string.Empty;
            for (int i = 0; i < subject.subjectIds.Length; i++)
            {
                subjectString += i == 0 ? subject.subjectIds[i] : $",{subject.subjectIds[i]}";
            }
            return subjectString;
        }
        /// <summary>
        /// Flattens every subject's ids into one bracketed list. Subjects with ids [1,2] and [3]
        /// give "[1,2,3]". An empty array gives "[]".
        /// </summary>
        private static string SubjectIDStringFromLessonSubjects(LessonSubject[] subjects)
        {
            var subjectString = "[";
            for (int subject = 0; subject < subjects.Length; subject++)
            {
                var lessonSubject = subjects[subject];
                for (int i = 0; i < lessonSubject.subjectIds.Length; i++)
                {
                    subjectString += (subject == 0 && i == 0) ? lessonSubject.subjectIds[i] : $",{lessonSubject.subjectIds[i]}";
                }
            }
            subjectString += "]";
            return subjectString;
        }
        /// <summary>
        /// Comma-joins the cc ids of one cc data entry, for example 4 and 6 give "4,6".
        /// </summary>
        private static string CCIDStringFromCCData(SubjectCCData ccData)
        {
            var subjectString = string.Empty;
            for (int i = 0; i < ccData.ccIds.Length; i++)
            {
                subjectString += i == 0 ? ccData.ccIds[i] : $",{ccData.ccIds[i]}";
            }
            return subjectString;
        }
        /// <summary>
        /// Appends every id across all cc datas with a trailing comma, then trims the final comma.
        /// [4] and [6,7] give "4,6,7", and no ids give "".
        /// </summary>
        private static string CourseTypeListFromCCDatas(SubjectCCData[] ccDatas)
        {
            var courseTypeList = string.Empty;
            for (int subject = 0; subject < ccDatas.Length; subject++)
            {
                var ccData = ccDatas[subject];
                for (int i = 0; i < ccData.ccIds.Length; i++)
                {
                    courseTypeList += $"{ccData.ccIds[i]},";
                }
            }
            return courseTypeList.TrimEnd(',');
        }
        /// <summary>
        /// By default this returns the comma-joined ccIds of the given entry.
        /// </summary>
        private static string CourseTypeFromCCData(SubjectCCData ccData)
        {
            var subjectString = string.Empty;
            for (int i = 0; i < ccData.ccIds.Length; i++)
            {
                subjectString += i == 0 ? ccData.ccIds[i] : $",{ccData.ccIds[i]}";
            }
            var lessonProxy = (LessonProxy)VeryFacade.Instance.RetrieveProxy("LessonProxy");
            // For a current subject matching IsSubject(21), the result comes from the direction
            // that ccDirectionIndex selects on the proxy's current cc data, not from the ccData
            // argument. It falls back to the joined ids when no direction is found.
            if (lessonProxy.model.CurrentSubject.IsSubject(21))
            {
                var currentCCData = lessonProxy.model.CurrentSubjectCCData.GetDirection(lessonProxy.model.ccDirectionIndex);
                if (currentCCData != null)
                {
                    return currentCCData.courseCategoryId.ToString() ?? "";
                }
            }
            return subjectString;
        }
        /// <summary>
        /// Only the exact string "HARDWARE_PROJECT" maps to "hardware". Any other value, including
        /// null, gives "software".
        /// </summary>
        private static string ContentType(string sourceContentType)
        {
            return sourceContentType == "HARDWARE_PROJECT" ? "hardware" : "software";
        }
        /// <summary>
        /// Learning-tab status label, distinct from the homepage courseStatus ladder. The lock test
        /// uses the cardStatus string, and a finished unit is split by whether its homework is
        /// correct.
        /// </summary>
        private static string CardStatus(LessonLevelUnitData unitData)
        {
            var status = "";
            // ToLower makes the match case-insensitive, so "LOCKED" and "Locked" both count. A
            // null cardStatus throws here, which the calling methods catch.
            if (unitData.unitUser.cardStatus.ToLower() == "locked")
            {
                status = "locked";
            }
            else if (unitData.IsFinished)
            {
                status = unitData.unitHomework.isCorrect ? "finish_correct" : "finish_uncorrect";
            }
            else
            {
                // An unfinished unit with any attendTime above zero counts as "unfinish"; zero or
                // less gives "not_attend".
                status = unitData.unitUser.attendTime > 0 ? "unfinish" : "not_attend";
            }

            return status;
        }
        /// <summary>
        /// Maps live status to guide labels: Waiting gives "live", Living gives "living", and
        /// Finish gives "playback" when a recordUrl exists or "lived" otherwise. Any other status
        /// gives "noGuidance".
        /// </summary>
        private static string LiveStatus(LiveClassInfo liveInfo)
        {
            var status = "";
            switch (liveInfo.status)
            {
                case eLiveStatus.Waiting: status = "live"; break;
                case eLiveStatus.Living: status = "living"; break;
                case eLiveStatus.Finish:
                    status = string.IsNullOrEmpty(liveInfo.recordUrl) ? "lived" : "playback";
                    break;
                default: status = "noGuidance"; break;
            }
            return status;
        }

        public static void TrackCodingLearningPageShow(bool haveClass)
        {
            if (!GlobalDefine.UseUniversal) return;
            // From here on, the learning-tab methods catch every exception and log it, so a bad
            // model drops the event without breaking the UI call.
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                // haveClass is a boxed bool here, not the "true"/"false" string used on the
                // homepage card events.
                properties["haveClass"] = haveClass;
                SensorsDataAPI.Track("coding_learning_page_show", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningPageShow error=" + e);
            }
        }

        public static void TrackCodingLearningSubjectShow(LessonProxyModel model)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                // subjects holds only the current subject's ids, while allSubjectList holds the
                // bracketed list of every subject.
                properties["subjects"] = SubjectIDStringFromLessonSubject(model.CurrentSubject);
                properties["allSubjectList"] = SubjectIDStringFromLessonSubjects(model.Get<SubjectsModel>().subjects);
                SensorsDataAPI.Track("coding_learning_subject_show", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningSubjectShow error=" + e);
            }
        }

        public static void TrackCodingLearningSubjectClick(LessonProxyModel model, bool existNew)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjects"] = SubjectIDStringFromLessonSubject(model.CurrentSubject);
                properties["allSubjectList"] = SubjectIDStringFromLessonSubjects(model.Get<SubjectsModel>().subjects);
                // isTips records whether the caller flagged something new on the subject picker.
                properties["isTips"] = existNew;
                SensorsDataAPI.Track("coding_learning_subject_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningSubjectClick error=" + e);
            }
        }

        public static void TrackCodingLearningSubjectSelect(LessonProxyModel model, bool existNew)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjects"] = SubjectIDStringFromLessonSubject(model.CurrentSubject);
                properties["allSubjectList"] = SubjectIDStringFromLessonSubjects(model.Get<SubjectsModel>().subjects);
                // Same payload as the subject click, under the select event name.
                properties["isTips"] = existNew;
                SensorsDataAPI.Track("coding_learning_subject_select", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningSubjectSelect error=" + e);
            }
        }

        public static void TrackCodingLearningClassTabShow(LessonProxyModel model)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjects"] = SubjectIDStringFromLessonSubject(model.CurrentSubject);
                // courseTypeList lists every cc id of the current subject. courseType is the
                // current selection, or a category id for the subject handled specially in
                // CourseTypeFromCCData.
                properties["courseTypeList"] = CourseTypeListFromCCDatas(model.CurrentSubject.ccDatas);
                properties["courseType"] = CourseTypeFromCCData(model.CurrentSubjectCCData);
                SensorsDataAPI.Track("coding_learning_classTab_show", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningClassTabShow error=" + e);
            }
        }

        public static void TrackCodingLearningClassTabClick(LessonProxyModel model)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                // The model values are read into locals once and passed to the same helpers the
                // tab-show event uses, so both events report matching ids.
                var subject = model.CurrentSubject;
                var ccDatas = subject.ccDatas;
                var currentCCData = model.CurrentSubjectCCData;
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjects"] = SubjectIDStringFromLessonSubject(subject);
                properties["courseTypeList"] = CourseTypeListFromCCDatas(ccDatas);
                properties["courseType"] = CourseTypeFromCCData(currentCCData);
                SensorsDataAPI.Track("coding_learning_classTab_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningClassTabClick error=" + e);
            }
        }

        public static void TrackCodingLearningClassCardShow(LessonProxyModel lessonModel, 
            LessonLevelUnitData unitData, LiveClassInfo liveInfo, LessonLevel level)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var currentCCData = lessonModel.CurrentSubjectCCData;
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                // These ids come straight from unitUser. class_name holds classId and level_id
                // holds courseId.
                properties["subjectId"] = unitData.unitUser.subjectId;
                properties["courseType"] = unitData.unitUser.courseCategoryId;
                properties["template_id"] = unitData.unitUser.templateId;
                properties["class_name"] = unitData.unitUser.classId;
                properties["level_id"] = unitData.unitUser.courseId;
                properties["unitId"] = unitData.unitUser.unitId;
                // A live unit is "live". Otherwise ContentType maps the unit's content type string
                // to hardware or software.
                properties["contentType"] = unitData.unitInfo.isLive ? "live" : ContentType(unitData.unitInfo.unitContentType);
                properties["courseStatus"] = CardStatus(unitData);
                properties["unit_content_subject_id"] = unitData.unitInfo.unitContentSubjectIdTag;
                // 周赛任务激励埋点：展示区域 / 30 分钟双倍 / 周赛任务激励到账 / 周赛任务激励剩余时间
                FillWeeklyFinishRewardProps(properties, unitData, "learning_page");
                // With a live attached, a live unit gets the guideStatus label from LiveStatus.
                // Any other unit gets a live_status label instead: Living gives "haveliving",
                // Waiting gives "havepresets", and anything else gives "normal".
                if (liveInfo != null)
                {
                    properties["liveId"] = liveInfo.liveId;
                    if (unitData.unitInfo.isLive)
                    {
                        properties["guideStatus"] = LiveStatus(liveInfo);
                    }
                    else 
                    {
                        properties["live_status"] = liveInfo.status == eLiveStatus.Living ? "haveliving"
                            : (liveInfo.status == eLiveStatus.Waiting ? "havepresets" : "normal");
                    }
                }
                // The teacher id is added only when a level is passed. level.teacherInfo is read
                // without a check, so a null teacherInfo ends in the catch and no event is sent.
                if (level != null)
                {
                    properties["context_console_crmId"] = level.teacherInfo.id;
                }

                SensorsDataAPI.Track("coding_learning_classCard_show", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningClassCardShow error=" + e);
            }
        }

        public static void TrackCodingLearningClassCardClick(LessonProxyModel lessonModel, 
            LessonLevelUnitData unitData, LiveClassInfo liveInfo)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var normalLessonModel = lessonModel.Get<NormalLessonLevelsModel>();
                var subjects = lessonModel.Get<SubjectsModel>().subjects;
                var currentCCData = subjects[lessonModel.subjectIndex].ccDatas[lessonModel.ccDataIndex];
                // The level is looked up by the unit's courseId. If the NormalLessonLevelsModel is
                // missing, the ?. leaves level null and context_console_crmId is omitted.
                var level = normalLessonModel?.GetLevel(unitData.unitUser.courseId);
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = unitData.unitUser.subjectId;
                properties["courseType"] = unitData.unitUser.courseCategoryId;
                properties["template_id"] = unitData.unitUser.templateId;
                properties["class_name"] = unitData.unitUser.classId;
                properties["level_id"] = unitData.unitUser.courseId;
                properties["unitId"] = unitData.unitUser.unitId;
                properties["contentType"] = unitData.unitInfo.isLive ? "live" : ContentType(unitData.unitInfo.unitContentType);
                properties["courseStatus"] = CardStatus(unitData);
                properties["unit_content_subject_id"] = unitData.unitInfo.unitContentSubjectIdTag;
                // 周赛任务激励埋点：展示区域 / 30 分钟双倍 / 周赛任务激励到账 / 周赛任务激励剩余时间
                FillWeeklyFinishRewardProps(properties, unitData, "learning_page");
                // Same live handling as the card show event: guideStatus for live units,
                // live_status for the rest.
                if (liveInfo != null)
                {
                    properties["liveId"] = liveInfo.liveId;
                    if (unitData.unitInfo.isLive)
                    {
                        properties["guideStatus"] = LiveStatus(liveInfo);
                    }
                    else
                    {
                        properties["live_status"] = liveInfo.status == eLiveStatus.Living ? "haveliving"
                            : (liveInfo.status == eLiveStatus.Waiting ? "havepresets" : "normal");
                    }
                }
                if (level != null)
                {
                    properties["context_console_crmId"] = level.teacherInfo.id;
                }

                SensorsDataAPI.Track("coding_learning_classCard_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningClassCardClick error=" + e);
            }
        }

        /// <summary>
        /// "我的班课"-"直播气泡"-直播气泡点击
        /// </summary>
        public static void TrackCodingLearningClassLiveTipsClick(LessonProxyModel lessonModel, 
            LessonLevelUnitData unitData, LessonRelatedLiveModel liveModel)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var normalLessonModel = lessonModel.Get<NormalLessonLevelsModel>();
                var subjects = lessonModel.Get<SubjectsModel>().subjects;
                var currentCCData = subjects[lessonModel.subjectIndex].ccDatas[lessonModel.ccDataIndex];
                var level = normalLessonModel?.GetLevel(unitData.unitUser.courseId);
                // The live is found by template id, level number and unit sequence. level must be
                // found, because level.level is read directly. When it is not found, the exception
                // goes to the catch and no event is sent.
                var liveInfo = liveModel.Get(unitData.unitUser.templateId, level.level, unitData.unitUser.unitSequence);
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = unitData.unitUser.subjectId;
                properties["courseType"] = unitData.unitUser.courseCategoryId;
                properties["template_id"] = unitData.unitUser.templateId;
                properties["class_name"] = unitData.unitUser.classId;
                properties["level_id"] = unitData.unitUser.courseId;
                properties["unitId"] = unitData.unitUser.unitId;
                // Unlike the card events, there is no isLive branch here, so contentType is always
                // "hardware" or "software".
                properties["contentType"] = ContentType(unitData.unitInfo.unitContentType);
                properties["courseStatus"] = CardStatus(unitData);
                if (liveInfo != null)
                {
                    properties["liveId"] = liveInfo.liveId;
                    // Uses the same Living and Waiting labels as the card events' live_status.
                    properties["live_status"] = liveInfo.status == eLiveStatus.Living ? "haveliving"
                            : (liveInfo.status == eLiveStatus.Waiting ? "havepresets" : "normal");
                }
                if (level != null)
                {
                    properties["context_console_crmId"] = level.teacherInfo.id;
                }

                SensorsDataAPI.Track("coding_learning_classCard_liveTips_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningClassLiveTipsClick error=" + e);
            }
        }

        /// <summary>
        /// "我的班课"-"课程卡片"-课程下载开始（给通用数仓用）
        /// </summary>
        public static void TrackCodingLearningClassCardDownloadBegin(UnitItemMoton unitData)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            // Only downloads started from the lesson homepage view are reported. This check is
            // outside the try, so unitData must be non-null.
            if (unitData.fromViewName != "HomepageView_Lesson")
                return;
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = unitData.subjectId;
                properties["courseCategoryId"] = unitData.categoryId;
                properties["template_id"] = unitData.templateId;
                properties["class_name"] = unitData.classId;
                properties["level_id"] = unitData.levelId;
                properties["unitId"] = unitData.unitId;
                // The two contest content types count as a paper; every other value counts as a
                // non-paper.
                properties["content_type"] = unitData.unitContentType == "CONTEST_SOFT_PROJECT" 
                    || unitData.unitContentType == "CONTEST_HARDWARE_PROJECT" ? "试卷" : "非试卷";
                SensorsDataAPI.Track("coding_learning_classCard_download_begin", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningClassCardDownloadBegin error=" + e);
            }
        }

        /// <summary>
        /// "我的班课"-"课程卡片"-课程下载结果（给通用数仓用）
        /// </summary>
        public static void TrackCodingLearningClassCardDownloadResult(UnitItemMoton unitData, bool result, float duration)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            // Same view filter as the download-begin event, so begin and result events pair up.
            if (unitData.fromViewName != "HomepageView_Lesson")
                return;
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = unitData.subjectId;
                properties["courseCategoryId"] = unitData.categoryId;
                properties["template_id"] = unitData.templateId;
                properties["class_name"] = unitData.classId;
                properties["level_id"] = unitData.levelId;
                properties["unitId"] = unitData.unitId;
                properties["context_result"] = result; // true成功，false失败
                // duration arrives in seconds and is sent as whole milliseconds, truncated by the
                // int cast: 1.2345 s becomes 1234. detail_value repeats the same number.
                properties["duration"] = (int)(duration * 1000); // 做耗时统计的，单位 ms  
                // The result also sets a log level: success gives "info" and failure gives
                // "error".
                properties["elevel"] = result ? "info" : "error";
                properties["detail_value"] = (int)(duration * 1000);
                properties["content_type"] = unitData.unitContentType == "CONTEST_SOFT_PROJECT" 
                    || unitData.unitContentType == "CONTEST_HARDWARE_PROJECT" ? "试卷" : "非试卷";
                SensorsDataAPI.Track("coding_learning_classCard_download_result", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningClassCardDownloadResult error=" + e);
            }
        }

        /// <summary>
        /// Adds after-class practice status and URL keys for OJ, typing and OJ-match chapters.
        /// Practice chapters are read with ?. from mortonInfo.detailInfo, then filtered by
        /// LessonProxy.GetValidPracticeChapters against the unit.
        /// </summary>
        public static void FillPracticeProperties(Dictionary<string, object> data, UnitItemMoton mortonInfo)
        {
            LessonProxy proxy = (LessonProxy)VeryFacade.Instance.RetrieveProxy("LessonProxy");
            var practices = mortonInfo?.detailInfo?.GetPracticeChapters();
            List<MortonUnitChapter> chapters = proxy.GetValidPracticeChapters(mortonInfo?.lessonLevelUnitData, practices);
            // With valid chapters, only the types present get keys, and absent types are left out.
            // Only the else branch writes "none" for all three.
            if (chapters != null && chapters.Count > 0)
            {
                var unitData = mortonInfo?.lessonLevelUnitData;
                // When several chapters share a type, each one overwrites the previous, so the
                // last chapter of that type decides both status and URL.
                foreach (var item in chapters)
                {
                    if (item.refBusinessType == RefBusinessType.OJ)
                    {
                        // An unfinished unit gives "unlock" for every practice type. For a
                        // finished unit, an OJ status of 1 gives "finish" and any other value
                        // gives "unfinish". The same rule is used for typing.
                        data["afterClassContent_OJ"] = unitData.IsFinished ? (unitData.ojInfo.status == 1 ? "finish" : "unfinish") : "unlock";
                        data["afterClassContent_OJ_url"] = item.refBusiness.url;
                    }
                    else if (item.refBusinessType == RefBusinessType.TYPING_GAME)
                    {
                        data["afterClassContent_typing"] = unitData.IsFinished ? (unitData.typingInfo.status == 1 ? "finish" : "unfinish") : "unlock";
                        data["afterClassContent_typing_url"] = item.refBusiness.url;
                    }
                    else if (item.refBusinessType == RefBusinessType.OJ_MATCH)
                    {
                        string status = "unlock";
                        if (unitData.IsFinished)
                        {
                            // For an OJ match on a finished unit, a started match with
                            // completionStatus at 2 or above gives "finish". An ended match gives
                            // "gameover". Any other case gives "unfinish".
                            if (unitData.ojMatchInfo.status == OJMatchStatus.STARTED && (int)unitData.ojMatchInfo.completionStatus >= 2)
                            {
                                status = "finish";
                            }
                            else if (unitData.ojMatchInfo.status == OJMatchStatus.ENDED)
                            {
                                status = "gameover";
                            }
                            else
                            {
                                status = "unfinish";
                            }
                        }
                        data["afterClassContent_OJgame"] = status;
                        data["afterClassContent_OJgame_url"] = item.refBusiness.url;
                    }
                }
            }
            else
            {
                data["afterClassContent_OJ"] = "none";
                data["afterClassContent_typing"] = "none";
                data["afterClassContent_OJgame"] = "none";
            }
        }

        public static void TrackCodingLearningClassCardChapterCardShow(UnitItemMoton mortonInfo, LiveClassInfo liveInfo)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = mortonInfo.subjectId;
                // courseType falls back to 0 when the unit data or unitUser is null. The
                // contentType and courseStatus lines below still dereference lessonLevelUnitData
                // directly, and a null there ends in the catch.
                properties["courseType"] = mortonInfo.lessonLevelUnitData?.unitUser?.courseCategoryId ?? 0;
                properties["template_id"] = mortonInfo.templateId;
                properties["class_name"] = mortonInfo.classId;
                properties["context_console_crmId"] = mortonInfo.teacherId;
                properties["level_id"] = mortonInfo.levelId;
                properties["unitId"] = mortonInfo.unitId;
                // haveClass is always true here, sent as a bool.
                properties["haveClass"] = true;
                properties["contentType"] = mortonInfo.lessonLevelUnitData.unitInfo.isLive ? "live" : ContentType(mortonInfo.unitContentType);
                properties["courseStatus"] = CardStatus(mortonInfo.lessonLevelUnitData);
                properties["unit_content_subject_id"] = mortonInfo.lessonLevelUnitData?.unitInfo?.unitContentSubjectIdTag ?? 0;
                if (liveInfo != null)
                {
                    properties["liveId"] = liveInfo.liveId;
                    properties["guideStatus"] = LiveStatus(liveInfo);
                }
                // Practice keys are added last, so they sit alongside the card fields in one
                // event.
                FillPracticeProperties(properties, mortonInfo);
                SensorsDataAPI.Track("coding_learning_classCard_chapterCard_show", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningClassCardChapterCardShow error=" + e);
            }
        }

        public static void TrackCodingClassExitWindowShow(LessonLevelUnitData unitData)
        {
            // No UseUniversal guard: exit-window events are always sent, with pageStatus set by
            // FillCommonTrackProperties.
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                FillWeeklyFinishRewardExitProps(properties, unitData);
                SensorsDataAPI.Track("coding_class_exit_window_show", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingClassExitWindowShow error=" + e);
            }
        }

        public static void TrackCodingClassExitWindowClick(LessonLevelUnitData unitData, string clickType)
        {
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                // click_type is forwarded as given by the caller.
                properties["click_type"] = clickType;
                FillWeeklyFinishRewardExitProps(properties, unitData);
                SensorsDataAPI.Track("coding_class_exit_window_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingClassExitWindowClick error=" + e);
            }
        }

        /// <summary>
        /// Same three reward keys as FillWeeklyFinishRewardProps, minus show_area, because the exit
        /// window has no display area. A null unit adds nothing.
        /// </summary>
        private static void FillWeeklyFinishRewardExitProps(Dictionary<string, object> data, LessonLevelUnitData unitData)
        {
            if (unitData == null) return;
            data["within_30min_unlock"] = unitData.IsDoubleGoldTime() ? "true" : "false";
            var weeklyAvailable = unitData.IsWithinWeeklyFinishWindow();
            data["weekly_finish_reward_available"] = weeklyAvailable ? "true" : "false";
            data["weekly_finish_reward_left_time"] = weeklyAvailable ? unitData.WeeklyFinishRemainMs() / 1000 : 0L;
        }

        public static void TrackCodingMortonCompletePageShow(bool qrCode, UnitItemMoton mortonInfo,
            bool weeklyFinishRewardAvailable = false, bool stageRewardShow = false)
        {
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                // The QR-code flag becomes "exist" or "none".
                properties["report_code"] = qrCode ? "exist" : "none";
                // The weekly flag is sent as a "true"/"false" string, while stage_reward_show is a
                // boxed bool.
                properties["weekly_finish_reward_available"] = weeklyFinishRewardAvailable ? "true" : "false";
                properties["stage_reward_show"] = stageRewardShow;
                FillPracticeProperties(properties, mortonInfo);
                SensorsDataAPI.Track("coding_morton_completePage_show", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingMortonCompletePageShow error=" + e);
            }
        }

        /// <summary>
        /// Click counterpart of the complete-page event. It adds the clicked content type and the
        /// same practice keys, and has no UseUniversal guard.
        /// </summary>
        public static void TrackCodingMortonCompletePageClick(bool qrCode, UnitItemMoton mortonInfo, string clickContentType)
        {
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["report_code"] = qrCode ? "exist" : "none";
                properties["clickContentType"] = clickContentType;
                FillPracticeProperties(properties, mortonInfo);
                SensorsDataAPI.Track("coding_morton_completePage_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingMortonCompletePageClick error=" + e);
            }
        }

        /// <summary>
        /// Builds the chapter-card fields the show event uses, plus the pressed button's name and
        /// type.
        /// </summary>
        public static void TrackCodingLearningClassCardChapterCardClick(UnitItemMoton mortonInfo, string buttonName,
            string buttonType, LiveClassInfo liveInfo)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = mortonInfo.subjectId;
                properties["courseType"] = mortonInfo.lessonLevelUnitData?.unitUser?.courseCategoryId ?? 0;
                properties["template_id"] = mortonInfo.templateId;
                properties["class_name"] = mortonInfo.classId;
                properties["context_console_crmId"] = mortonInfo.teacherId;
                properties["level_id"] = mortonInfo.levelId;
                properties["unitId"] = mortonInfo.unitId;
                properties["havaClass"] = true;
                properties["contentType"] = mortonInfo.lessonLevelUnitData.unitInfo.isLive ? "live" : ContentType(mortonInfo.unitContentType);
                properties["courseStatus"] = CardStatus(mortonInfo.lessonLevelUnitData);
                properties["buttonName"] = buttonName;
                properties["unit_content_subject_id"] = mortonInfo.lessonLevelUnitData?.unitInfo?.unitContentSubjectIdTag ?? 0;
                properties["clickContentType"] = buttonType;
                if (liveInfo != null)
                {
                    properties["liveId"] = liveInfo.liveId;
                    properties["guideStatus"] = LiveStatus(liveInfo);
                }
                // Practice status and URLs are appended after the button fields, as in the show
                // event.
                FillPracticeProperties(properties, mortonInfo);
                SensorsDataAPI.Track("coding_learning_classCard_chapterCard_button_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningClassCardChapterCardClick error=" + e);
            }
        }
        #endregion

        #region 学习

        /// <summary>
        /// Empties the dedupe list, so later calls can send the extra-lesson show event again for
        /// units already reported.
        /// </summary>
        public static void ClearGuideExtraTrackedList()
        {
            extendTrackedList.Clear();
        }

        /// <summary>
        /// Units whose extra-lesson show event has been sent. Contains is a linear scan, and the
        /// list only grows until ClearGuideExtraTrackedList is called.
        /// </summary>
        static List<LessonLevelUnitData> extendTrackedList = new List<LessonLevelUnitData>();

        // 埋点：学习-我的班课tab-课程卡片-产引导展示/点击
        #region 埋点：学习-我的班课tab-课程卡片-产引导展示/点击
        /// <summary>
        /// 埋点：课程卡片- 产引导展示
        /// </summary>
        public static void TrackU3DMajorGuideExtraLessonShow(LessonLevelUnitData unitData, LessonData extend)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            // The show event goes out once per unit until the list is cleared. Matching uses
            // LessonLevelUnitData equality.
            if (extendTrackedList.Contains(unitData))
                return;
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = unitData.unitUser.subjectId;
                properties["templateId"] = unitData.unitUser.templateId;
                properties["levelSequence"] = unitData.unitUser.courseLevel;
                properties["unitId"] = unitData.unitUser.unitId;
                properties["cardStatus"] = CardStatus(unitData);
                properties["extendedLessonId"] = extend.id;
                properties["guideStatus"] = extend.cardStatus;

                SensorsDataAPI.Track("u3d_major_guide_extraLesson_show", properties);
                // The unit is recorded only after Track returns. If building or tracking throws,
                // the unit stays unrecorded and a later call can try again.
                extendTrackedList.Add(unitData);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackU3DMajorGuideExtraLessonShow error=" + e);
            }
        }

        /// <summary>
        /// 埋点：课程卡片遮罩（右侧背景）-点击
        /// </summary>
        public static void TrackU3DMajorGuideExtraLessonClick(LessonLevelUnitData unitData, LessonData extend)
        {
            // The click event has no dedupe, so every click is sent, and it does not touch
            // extendTrackedList.
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = unitData.unitUser.subjectId;
                properties["templateId"] = unitData.unitUser.templateId;
                properties["levelSequence"] = unitData.unitUser.courseLevel;
                properties["unitId"] = unitData.unitUser.unitId;
                properties["cardStatus"] = CardStatus(unitData);
                properties["extendedLessonId"] = extend.id;
                properties["guideStatus"] = extend.cardStatus;

                SensorsDataAPI.Track("u3d_major_guide_extraLesson_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackU3DMajorGuideExtraLessonClick error=" + e);
            }
        }
        #endregion

        /// <summary>
        /// "我的班课"-"错题本图标"-点击
        /// </summary>
        public static void TrackCodingLearningErrorBookClick(LessonProxyModel model)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var subject = model.CurrentSubject;
                var currentCCData = model.CurrentSubjectCCData;
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                // subjectId here holds the comma-joined ids string, not a single number. ccid is
                // the comma-joined ids of the current cc data.
                properties["subjectId"] = SubjectIDStringFromLessonSubject(subject);
                properties["ccid"] = CCIDStringFromCCData(currentCCData);
                properties["questionCnt"] = subject.statistics.mistakeCount;
                SensorsDataAPI.Track("coding_learning_errBook_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningErrorBookClick error=" + e);
            }
        }

        /// <summary>
        /// "我的班课"-"作业图标"-点击
        /// </summary>
        public static void TrackCodingLearningHomeworkClick(LessonProxyModel model, bool redstatus)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var subject = model.CurrentSubject;
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = SubjectIDStringFromLessonSubject(subject);
                // homeworkCnt comes from the subject statistics, and the red-dot flag becomes
                // "dot" or "none".
                properties["homeworkCnt"] = subject.statistics.homeworkCount;
                properties["redPointType"] = redstatus ? "dot" : "none";
                SensorsDataAPI.Track("coding_learning_hwSys_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCodingLearningHomeworkClick error=" + e);
            }
        }

        public static void TrackCheckingInShow()
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                // Uses AppProxy.BuildCommonTrackProperties directly instead of the local helper,
                // so the pageStatus and sessionId overrides from FillCommonTrackProperties are not
                // applied.
                var properties = appProxy.BuildCommonTrackProperties(true);
                SensorsDataAPI.Track("Checking_in_show", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCheckingInShow error=" + e);
            }
        }

        public static void TrackCheckingInClick(int goldCnt)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                var properties = appProxy.BuildCommonTrackProperties(true);
                // The gold coin count is sent as the raw int.
                properties["Gold_coin_value"] = goldCnt;
                SensorsDataAPI.Track("Checking_in_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackCheckingInClick error=" + e);
            }
        }
        #endregion

        #region 学习-默奇

        /// <summary>
        /// 战略学习-战略指路
        /// </summary>
        /// <param name="source">1:点击默奇按钮 2:点击有问题的题目</param>
        /// <param name="statusCode">状态 0:获取失败 1:成功</param>
        public static void TrackRecommendationEnter(int source, int statusCode)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            try
            {
                var appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
                // Same builder as the check-in events. source and state are forwarded as raw ints.
                var properties = appProxy.BuildCommonTrackProperties(true);
                properties["source"] = source;
                properties["state"] = statusCode;
                SensorsDataAPI.Track("coding_morton_RECOMMENDATION_enter", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackRecommendationEnter error=" + e);
            }
        }
        #endregion

        #region 我的作品

        public static void TrackMyWorkLevelSelectSubjectClick(LessonSubject subject)
        {
            // No UseUniversal guard for the my-work events, so they always send.
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjects"] = SubjectIDStringFromLessonSubject(subject);
                // The first subject id is used, and an empty id array gives -1.
                properties["subjectId"] = subject.subjectIds.Length > 0 ? subject.subjectIds[0] : -1;
                SensorsDataAPI.Track("u3d_hwSys_selectSubject_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackMyWorkLevelSelectSubjectClick error=" + e);
            }
        }

        public static void TrackMyWorkLevelCCIDListClick(LessonSubject subject, SubjectCCData ccData)
        {
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjects"] = SubjectIDStringFromLessonSubject(subject);
                properties["subjectId"] = subject.subjectIds.Length > 0 ? subject.subjectIds[0] : -1;
                // The first cc id is used, or -1 when there are none.
                properties["ccid"] = ccData.ccIds.Length > 0 ? ccData.ccIds[0] : -1;
                SensorsDataAPI.Track("u3d_hwSys_ccidList_click", properties);
            }
            catch (Exception e)
            {
                // This log line carries the SelectSubjectClick label, so a failure here appears
                // under that name.
                HotLog.Error("[Universal]TrackMyWorkLevelSelectSubjectClick error=" + e);
            }
        }
        public static void TrackMyWorkLevelSelectLevelClick(int subjectId, int ccId, int templateId, int levelSeq)
        {
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                // subjects is the single id as a string, matching the string form the other
                // my-work events send, while subjectId stays an int.
                properties["subjects"] = $"{subjectId}";
                properties["subjectId"] = subjectId;
                properties["ccid"] = ccId;
                properties["templateId"] = templateId;
                properties["levelSequence"] = levelSeq;
                SensorsDataAPI.Track("u3d_hwSys_selectLevel_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackMyWorkLevelSelectSubjectClick error=" + e);
            }
        }

        public static void TrackMyWorkEditButtonClicked(bool popup, MyWorkShowData workData)
        {
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = workData.subjectId;
                properties["unitId"] = workData.unitId;
                properties["templateId"] = workData.templateId;
                properties["homeworkId"] = workData.id;
                // The popup flag picks between the view-homework popup label and the my-homework
                // page label.
                properties["page"] = popup ? "查看作业弹窗" : "我的作业";
                SensorsDataAPI.Track("u3d_hwSys_editButton_click", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackMyWorkEditButtonClicked error=" + e);
            }
        }

        /// <summary>
        /// Same four homework ids as the edit-button event, sent after a successful submit.
        /// </summary>
        public static void TrackMyWorkSubmitHomeworkSuccess(MyWorkShowData workData)
        {
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = workData.subjectId;
                properties["unitId"] = workData.unitId;
                properties["templateId"] = workData.templateId;
                properties["homeworkId"] = workData.id;
                SensorsDataAPI.Track("u3d_hwSys_edit_submitHomework", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackMyWorkSubmitHomeworkSuccess error=" + e);
            }
        }

        /// <summary>
        /// Same payload, sent when the unchanged-work popup shows instead of a submit.
        /// </summary>
        public static void TrackMyWorkSubmitHomeworkNoChange(MyWorkShowData workData)
        {
            try
            {
                var properties = new Dictionary<string, object>();
                FillCommonTrackProperties(properties);
                properties["subjectId"] = workData.subjectId;
                properties["unitId"] = workData.unitId;
                properties["templateId"] = workData.templateId;
                properties["homeworkId"] = workData.id;
                SensorsDataAPI.Track("u3d_hwSys_edit_notChangedPopup_show", properties);
            }
            catch (Exception e)
            {
                HotLog.Error("[Universal]TrackMyWorkSubmitHomeworkNoChange error=" + e);
            }
        }
        #endregion

        #region 个人中心
        /// <summary>
        /// Bare event with only the common fields, sent when the profile page shows.
        /// </summary>
        public static void TrackCodingMineShow()
        {
            if (!GlobalDefine.UseUniversal)
                return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            SensorsDataAPI.Track("coding_mine_show", properties);
        }

        public static void TrackCodingMineElementClick(string elementName)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            // The clicked element's name is forwarded unchanged.
            properties["elementName"] = elementName;
            SensorsDataAPI.Track("coding_mine_element_click", properties);
        }

        public static void TrackAvatarClick(int source)
        {
            if (!GlobalDefine.UseUniversal)
                return;
            var properties = new Dictionary<string, object>();
            FillCommonTrackProperties(properties);
            // subject_id is fixed at -1. The entry source is the raw int the caller passes.
            properties["subject_id"] = -1;
            properties["mall_entry_source"] = source;
            SensorsDataAPI.Track("avatar_click", properties);
        }
        #endregion

        /// <summary>Tracks an upload of the pupil's code (its length) from the given scene.</summary>
        public static void TrackCodeUpload(string code, MortonLess4SportNetwork.TrackIOTSceneType sceneType)
        {
            // No UseUniversal guard and no common fields: the payload holds only these two keys.
            var prop = new Dictionary<string, object>();
            // A null code counts as length 0. The code text itself is not sent.
            prop["code_length"] = code != null ? code.Length : 0;
            // The scene is sent as the enum member's name.
            prop["scene_type"] = sceneType.ToString();
            SensorsDataAPI.Track("code_upload", prop);
        }
    }
}
