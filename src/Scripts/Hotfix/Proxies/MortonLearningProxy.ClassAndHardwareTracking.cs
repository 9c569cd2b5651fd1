/*
 * Builds analytics events for the in-class learning flow, the question bank screens and the
 * hardware connect, download, compile and Wi-Fi steps, and sends them through
 * SensorsDataAPI.Track. Most methods start from the dictionary returned by
 * AppProxyHandle.BuildCommonTrackProperties, add keys for one event and track it under a fixed
 * name. Others take a dictionary from the caller, pass it to FillCommonTrackProperties and then
 * track that same dictionary. Performance sampling is throttled through _lastSendPerformanceTime,
 * so it is sent only after more than three seconds of game time have passed. The hardware connect
 * start and result events store their IDE mode in lastIdeMode, and TrackHardwareErrorEvent later
 * reads it back.
 */
using Dravilix.Morton3D.Player;
using Newtonsoft.Json;
using Scripts.Application;
using static Scripts.Hotfix.Hardware.DravilixAI;
using Spine;
using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;

namespace Scripts.Hotfix.Proxies {
    public partial class MortonLearningProxy : ILearningProxy
    {
        /// <summary>
        /// Maps the current action object to a scene label for performance events. A null action
        /// object gives "unknown", Dialog gives "dialog" and Video gives "video". CalculusBoard
        /// gives "project" or "exame", depending on the current question. Any other source type
        /// also falls through to "dialog".
        /// </summary>
        private string GetCurActiveComType()
        {
            if (_actionObject == null)
            {
                return "unknown";
            }
            if (_actionObject?.SourceType == EventBuilder.MortonObjectType.Dialog)
            {
                return "dialog";
            }
            if (_actionObject?.SourceType == EventBuilder.MortonObjectType.Video)
            {
                return "video";
            }
            if (_actionObject?.SourceType == EventBuilder.MortonObjectType.CalculusBoard)
            {
                // A null CurQuestion counts as a non-IDE question, so a calculus board with no
                // current question is labelled "exame".
                var curActiveQuestion = CourseProxy.CurQuestion;
                if (curActiveQuestion != null && curActiveQuestion.IsIDE)
                {
                    return "project";
                }

                return "exame";
            }
            else
            {
                // Source types not matched above get the same label as a real dialog, so this
                // label alone cannot tell them apart.
                return "dialog";
            }
        }

        /// <summary>
        /// Sends three performance events: fps, cpu and memory. The same dictionary is passed to
        /// all three Track calls. Only detail_value is rewritten between them, so traceId and
        /// context_sceneType are identical across the three.
        /// </summary>
        public void TrackClassCommonDataEventPerformance()
        {
            // This method is public, so the upload flag is checked here as well as in the
            // throttled caller below. With the flag off, nothing is built or sent.
            if (!HTAPMUtil.isNeedUploadPerformanceData)
            {
                return;
            }

            var prop = AppProxyHandle.BuildCommonPerformanceTrackProperties();
            // traceId carries the course id, which ties the three samples to one course.
            prop["traceId"] = CourseId;
            prop["context_sceneType"] = GetCurActiveComType();

            prop["detail_value"] = FpsAverage; 
            SensorsAnalytics.SensorsDataAPI.Track("apm_performance_inside_class_fps",prop);

            // The int cast drops any fractional part of the reading, so 37.8 percent would be sent
            // as 37.
            prop["detail_value"] = (int)HTAPMUtil.GetCpuUsagePercent(); 
            SensorsAnalytics.SensorsDataAPI.Track("apm_performance_inside_class_cpu",prop);

            prop["detail_value"] = (int)HTAPMUtil.GetAppMemoryUsage(); 
            SensorsAnalytics.SensorsDataAPI.Track("apm_performance_inside_class_memory",prop);
        }

        /// <summary>
        /// Decides whether a performance sample is due. If it is, it delegates to
        /// TrackClassCommonDataEventPerformance. The upload flag and course state are checked
        /// first, and only then the time gap.
        /// </summary>
        private void SendPerformanceDataPerScecond()
        {
            if (!HTAPMUtil.isNeedUploadPerformanceData)
            {
                return;
            }

            // Sampling goes ahead when the user is in a live course or CurrentNodeId is positive.
            // It is skipped outside a live course while CurrentNodeId is zero or negative.
            if (AppProxyHandle != null && !AppProxyHandle.isInLiveCourse && CurrentNodeId <= 0)
            {
                return;
            }

            // Time.time is in seconds. Example: with the last send at 10.0, a check at 13.0 gives
            // 3.0, which is not greater than 3, so nothing is sent. A check at 13.02 sends a
            // sample and moves the mark to 13.02.
            var needUpdatePerformance = UnityEngine.Time.time - _lastSendPerformanceTime;
            if (needUpdatePerformance > 3)
            {
                // The mark is set to the time of this check before tracking, so the next
                // three-second window counts from here.
                _lastSendPerformanceTime = UnityEngine.Time.time;
                TrackClassCommonDataEventPerformance();
            }
        }

        /// <summary>
        /// Writes three keys into the caller's dictionary and overwrites any existing values.
        /// isPass is stored as the strings "true" or "false", while TrackClassRunCodeFinish stores
        /// it as a bool.
        /// </summary>
        public void FillClassPyRunCode(Dictionary<string, object> properties, bool isHomeWork, bool isPass, string block_name)
        {
            properties["ideType"] = isHomeWork ? "homework" : "challenge";
            properties["isPass"] = isPass ? "true" : "false";
            properties["block_name"] = block_name;
        }

        /// <summary>
        /// Uses the same ideType and isPass encoding as FillClassPyRunCode, but records triggerType
        /// in place of block_name.
        /// </summary>
        public void FillMortonPyState(Dictionary<string, object> properties, string triggerType, bool isHomeWork, bool isPass)
        {
            properties["ideType"] = isHomeWork ? "homework" : "challenge";
            properties["isPass"] = isPass ? "true" : "false";
            properties["triggerType"] = triggerType;
        }

        /// <summary>
        /// isCorrect is stored as a bool, not as a string like isPass in the fill methods above.
        /// </summary>
        public void FillMortonQuestionAnswerSubmitProperties(Dictionary<string, object> properties, string content, bool isCorrect)
        {
            properties["content"] = content;
            properties["isCorrect"] = isCorrect;
        }

        public void FillMortonQuestionAnswerCheckProperties(Dictionary<string, object> properties)
        {

        }

        public void FillMortonTestSwitchQuestionProperties(Dictionary<string, object> properties)
        {

        }
        /// <summary>
        /// contentId holds the question being switched to, while question_id and question_type
        /// describe the question being left. The method field is "automatic" when isAuto is set and
        /// "manual" otherwise.
        /// </summary>
        public void TrackMortonTestSwitchQuestionEvent(int oldQuestionId, string oldQuestionType, int newQuestionId, bool isAuto)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["contentId"] = newQuestionId;
            prop["question_id"] = oldQuestionId;
            prop["question_type"] = oldQuestionType;
            prop["method"] = isAuto ? "automatic" : "manual";
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_test_switch_question", prop);
        }

        /// <summary>
        /// The result string is passed through unchanged, so the caller decides its values.
        /// </summary>
        public void TrackMortonTestFinishEvent(string result)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["result"] = result;
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_test_finish", prop);
        }

        /// <summary>
        /// Sends only the common properties, as the next two methods also do.
        /// </summary>
        public void TrackMortonTestAnswerClickEvent()
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_test_answer_click", prop);
        }

        public void TrackMortonQuestionAnswerCheckEvent()
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_question_answer_check", prop);
        }

        public void TrackMortonTestRedoClickEvent()
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_test_redo_click", prop);
        }

        /// <summary>
        /// Delegates key naming to FillMortonQuestionAnswerSubmitProperties, so the submit event's
        /// property names are defined in one place.
        /// </summary>
        public void TrackMortonQuestionAnswerSubmitEvent(string content, bool isCorrect)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            FillMortonQuestionAnswerSubmitProperties(prop, content, isCorrect);
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_question_answer_submit", prop);
        }

        /// <summary>
        /// The caller supplies the event name, so the same property shape can be sent under
        /// different events. errList and currentCode are added after the shared Python state keys.
        /// </summary>
        public void TrackMortonCodeStateEvent(string triggerType, bool isHomeWork, bool isPass, string errList, string currentCode, string eventName)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            FillMortonPyState(prop, triggerType, isHomeWork, isPass);
            prop["errList"] = errList;
            prop["currentCode"] = currentCode;
            SensorsAnalytics.SensorsDataAPI.Track(eventName, prop);
        }

        /// <summary>
        /// Like TrackMortonCodeStateEvent, the event name comes from the caller. Only the run-code
        /// keys from FillClassPyRunCode are added.
        /// </summary>
        public void TrackClassCodeRunCodeEvent(bool isHomeWork, bool isPass, string block_name, string eventName)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            FillClassPyRunCode(prop, isHomeWork, isPass, block_name);
            SensorsAnalytics.SensorsDataAPI.Track(eventName, prop);
        }

        /// <summary>
        /// Extends the run-code event with hardware details. The name goes through GetTestOkName,
        /// and connect_type is read from HardwareManager at call time rather than passed in.
        /// connect_mode comes from isAuto.
        /// </summary>
        public void TrackClassHardwareCodeRunCodeEvent(bool isHomeWork, bool isPass, string block_name, string eventName, string hardwareName, string version, bool isAuto)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            FillClassPyRunCode(prop, isHomeWork, isPass, block_name);
            prop["hardware_name"] = HardwareManager.Instance.GetTestOkName(hardwareName);
            prop["hardware_version"] = version;
            prop["connect_type"] = HardwareManager.Instance.ConnectType;
            prop["connect_mode"] = isAuto ? "automatic" : "manual";
            SensorsAnalytics.SensorsDataAPI.Track(eventName, prop);
        }

        /// <summary>
        /// Has the same shape as TrackClassCppRunCode. Only the event name separates Python runs
        /// from C++ runs.
        /// </summary>
        public void TrackClassPyRunCode(bool isHomeWork)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["ideType"] = isHomeWork ? "homework" : "challenge";
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_py_runCode", prop);
        }

        public void TrackClassCppRunCode(bool isHomeWork)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["ideType"] = isHomeWork ? "homework" : "challenge";
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_cpp_runCode", prop);
        }

        /// <summary>
        /// Records the end of a run. Here isPass is a bool, running_duration is costSec unchanged,
        /// and connection status comes from the isConnected argument rather than from
        /// HardwareManager.
        /// </summary>
        public void TrackClassRunCodeFinish(bool isHomeWork, string errList, bool isPass, string currentCode, int costSec, string hardwareName, bool isConnected)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["ideType"] = isHomeWork ? "homework" : "challenge";
            prop["errList"] = errList;
            prop["currentCode"] = currentCode;
            prop["isPass"] = isPass;
            prop["hardware_name"] = HardwareManager.Instance.GetTestOkName(hardwareName);
            prop["hardware_connection_status"] = isConnected ? "connected" : "disconnected";
            prop["running_duration"] = costSec;
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_runcode_finish", prop);
        }

        public void TrackClassMortonNodeEnterEvent(string newId, string newNodeType, bool isAuto = false)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_morton_node_enter", prop);
        }

        /// <summary>
        /// contentId holds the clicked node id, and the video URL is sent as given.
        /// </summary>
        public void TrackClassVideoNodeShow(int clickNodeId, string videoUrl)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["contentId"] = clickNodeId;
            prop["videoUrl"] = videoUrl;
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_videoNode_show", prop);
        }

        public void TrackClassNodeListShowProperties()
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_nodeList_show", prop);
        }

     
        /// <summary>
        /// Adds microphone and camera state through DeviceStateHelper before tracking the unit
        /// enter. The leave event below does not add them.
        /// </summary>
        public void TrackMortonUnitEnterEvent()
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            DeviceStateHelper.FillMicAndCamState(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_unit_enter", prop);
        }

        /// <summary>
        /// Leave-specific keys, including whether the leave was automatic, are filled by
        /// FillMortonUnitLeaveProperties before tracking.
        /// </summary>
        public void TrackMortonUnitLeaveEvent(bool isAuto = false)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            FillMortonUnitLeaveProperties(prop,isAuto);
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_unit_leave", prop);
        }

        /// <summary>
        /// Mirrors TrackMortonUnitEnterEvent at chapter level, including the microphone and camera
        /// state.
        /// </summary>
        public void TrackMortonChapterEnterEvent()
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            DeviceStateHelper.FillMicAndCamState(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_chapter_enter", prop);
        }

        /// <summary>
        /// Forwards the caller's dictionary and event name as they are. Unlike the question bank
        /// methods below, it adds no common properties.
        /// </summary>
        public void TrackIdeQuestionAnswerClickEvent(string eventName, Dictionary<string, object> prop)
        {
            SensorsAnalytics.SensorsDataAPI.Track(eventName, prop);
        }

        /// <summary>
        /// Mirrors TrackMortonUnitLeaveEvent, with FillMortonChapterLeaveProperties supplying the
        /// chapter-leave keys.
        /// </summary>
        public void TrackMortonChapterLeaveEvent(bool isAuto = false)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            FillMortonChapterLeaveProperties(prop, isAuto);
            SensorsAnalytics.SensorsDataAPI.Track("coding_morton_chapter_leave", prop);
        }

        /// <summary>
        /// Reports a file upload result in the caller's dictionary, which is changed in place. It
        /// adds common and learning properties, then sets error and fail by default. Codes 5051,
        /// 5061 and 4010 are downgraded to info and success. Any code of 5001 or more is also sent
        /// to TrackCommonError. So 5051 is tracked as a success and still reported as a common
        /// error, 4010 gives success with no common error, and 5002 gives fail plus a common error.
        /// </summary>
        public void TrackUploadFile(int errorCode, string errorInfo, Dictionary<string, object> prop)
        {
            _appProxy.FillCommonTrackProperties(prop);
            var unitDetail = _appProxy.GetLearningUnitDetailItem();
            // If no unit detail is available, the null-conditional yields a null chapter, and that
            // null is what FillCommonLearningTrackProperties receives.
            var chapter = unitDetail?.GetChapter(_chapterId);
            CourseProxy.FillCommonLearningTrackProperties(prop, chapter);
            prop["elevel"] = "error";
            prop["result"] = "fail";
            prop["context_unit_id"] = UnitId;
            // The switch only lifts these three codes. Every other code keeps the error and fail
            // defaults set just above.
            switch (errorCode)
            {
                case 5051:
                case 5061:
                case 4010:
                    prop["elevel"] = "info";
                    prop["result"] = "success";
                    break;
            }
            // Element id and type are added only while an action object is active. Otherwise those
            // keys stay out of the event.
            if (_actionObject != null)
            {
                prop["element_id"] = _actionObject.SourceIdRaw;
                prop["element_type"] = _actionObject.SourceType.ToString();
            }
            // Reading through the Dictionary indexer throws KeyNotFoundException when the key is
            // missing, so callers must put totalDurationTime into prop before calling.
            prop["detail_value"] = prop["totalDurationTime"];
            // Remove returns false when startTime is absent and does not throw, so that key is
            // optional.
            prop.Remove("startTime");
            prop["errorInfo"] = errorInfo;
            SensorsAnalytics.SensorsDataAPI.Track("u3d_file_upload_result", prop);

            // This check runs after the upload event has been sent, so a common error is always
            // preceded by its upload result event.
            if (errorCode >= 5001)
            {
                TrackCommonError(errorCode, errorInfo);
            }
        }

        /// <summary>
        /// matchTag is sent under the examPaperType key, and subjectId is sent as given.
        /// </summary>
        public void TrackQuestionBankErrbookClickEvent(int subjectId, string matchTag)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["subjectId"] = subjectId;
            prop["examPaperType"] = matchTag;
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_errBook_click", prop);
        }

        /// <summary>
        /// Uses the same two keys as the error book click, under a different event name.
        /// </summary>
        public void TrackQuestionBankInformationClickEvent(int subjectId, string matchTag)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["subjectId"] = subjectId;
            prop["examPaperType"] = matchTag;
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_information_click", prop);
        }

        /// <summary>
        /// The caller builds the event-specific keys. This method passes that dictionary to
        /// FillCommonTrackProperties and then tracks the same instance. The methods that follow, up
        /// to TrackCCDebugEvent, use the same pattern.
        /// </summary>
        public void TrackQuestionBankUnitAnswerSheetSubmitPopupClickEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_answerSheet_submitPopup_click", prop);
        }

        public void TrackQuestionBankUnitAnswerSheetReAnswerPopupClickEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_answerSheet_reAnswerPopup_click", prop);
        }

        public void TrackQuestionBankOJButtonClickEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_OJButton_click", prop);
        }

        public void TrackQuestionBankOJButtonShowEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_OJButton_show", prop);
        }

        public void TrackAnswerRecordButtonClickEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track( "coding_questionBank_answerRecord_button_click", prop);
        }

        /// <summary>
        /// The event name sent is coding_questionBank_unit_completedPopup_show, which is the same
        /// prefix as the completed-popup button events below.
        /// </summary>
        public void TrackAnswerRecordPopupShowResultEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_completedPopup_show", prop);
        }

        public void TrackProgrammingQuestionAnalyzeVideoButtonClickEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_programmingQuestion_analyzeVideoButton_click", prop);
        }

        public void TrackProgrammingQuestionAnalyzeVideoPopupShowEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_programmingQuestion_analyzeVideoPopup_show", prop);
        }

        public void TrackProgrammingQuestionAnalyzeVideoPopupCloseEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_programmingQuestion_analyzeVideoPopup_close", prop);
        }

        public void TrackProgrammingQuestionAnalyzeVideoGuideShowEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_programmingQuestion_analyzeVideoGuide_show", prop);
        }

        public void TrackProgrammingQuestionAnalyzeVideoGuideClickEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_programmingQuestion_analyzeVideoGuide_click", prop);
        }

        public void TrackAnswerRecordPopupShowEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_answerRecord_popup_show", prop);
        }

        public void TrackQuestionBankUnitCompletedPopupNumberButtonClickEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_completedPopup_numberButton_click", prop);
        }

        public void TrackQuestionBankUnitCompletedPopupAnalysisButtonClickEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_completedPopup_analysisButton_click", prop);
        }

        public void TrackQuestionBankUnitCompletedPopupExitButtonClickEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_completedPopup_exitButton_click", prop);
        }

        public void TrackQuestionBankUnitCompletedPopupReAnswerButtonClickEvent(Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track("coding_questionBank_unit_completedPopup_reAnswerButton_click", prop);
        }

        /// <summary>
        /// Like the question bank methods it fills common properties, but the event name comes from
        /// the caller.
        /// </summary>
        public void TrackCCDebugEvent(string eventName, Dictionary<string, object> prop)
        {
            AppProxyHandle.FillCommonTrackProperties(prop);
            SensorsAnalytics.SensorsDataAPI.Track(eventName, prop);
        }

        /// <summary>
        /// Sends only the common properties, as does the start-click event that follows.
        /// </summary>
        public void TrackLearningTestingQuestionsShowEvent()
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            SensorsAnalytics.SensorsDataAPI.Track("coding_learning_testing_questions_show", prop);
        }

        public void TrackLearningTestingQuestionsStartClickEvent()
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            SensorsAnalytics.SensorsDataAPI.Track("coding_learning_testing_questions_start_click", prop);
        }

        /// <summary>
        /// Tracks a connect button click. In free-creation mode it adds homework_id, looking up
        /// FreeCreationProxy by name with an as cast. The user's own creation wins over another
        /// user's. If neither is set, homework_id is left out.
        /// </summary>
        public void TrackHardwareConnectButtonClickEvent(string hardWareName, string version)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["hardware_name"] = HardwareManager.Instance.GetTestOkName(hardWareName);
            prop["hardware_version"] = version;
            if (AppProxyHandle.IsFreeCreation)
            {
                FreeCreationProxy proxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                if (proxy.CurEnterMineFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterMineFreeCreation.Id;
                }
                else if(proxy.CurEnterOtherFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterOtherFreeCreation.Id;
                }
            }

            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_connect_button_click", prop);
        }

        /// <summary>
        /// Like the click event, but it also records connect_type, the connect mode and the IDE
        /// mode. The mode is saved in lastIdeMode so TrackHardwareErrorEvent can report it later
        /// without taking it as a parameter.
        /// </summary>
        public void TrackHardwareConnectStartEvent(string hardWareName, string version, bool isAuto, string mode)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["hardware_name"] = HardwareManager.Instance.GetTestOkName(hardWareName);
            prop["hardware_version"] = version;
            prop["connect_type"] = HardwareManager.Instance.ConnectType;
            prop["connect_mode"] = isAuto ? "automatic" : "manual";
            prop["hardware_ide_mode"] = mode;
            lastIdeMode = mode;
            if (AppProxyHandle.IsFreeCreation)
            {
                FreeCreationProxy proxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                if (proxy.CurEnterMineFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterMineFreeCreation.Id;
                }
                else if (proxy.CurEnterOtherFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterOtherFreeCreation.Id;
                }
            }
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_connect_start", prop);
        }

        /// <summary>
        /// Here connect_type comes from the argument, while the start event reads it from
        /// HardwareManager. The mode is again stored in lastIdeMode, so the most recent start or
        /// result call determines what error events report.
        /// </summary>
        public void TrackHardwareConnectResultEvent(string hardWareName, bool success, string connectType, int errorCode, int costTime, bool isAuto, string mode)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["hardware_name"] = HardwareManager.Instance.GetTestOkName(hardWareName);
            prop["result"] = success ? "success" : "fail";
            prop["connect_type"] = connectType;
            prop["error_code"] = errorCode;
            prop["cost_time"] = costTime;
            prop["connect_mode"] = isAuto ? "automatic" : "manual";
            prop["hardware_ide_mode"] = mode;
            lastIdeMode = mode;
            // Electricity 1 maps to "power", 2 to "warning" and 3 to "low". Any other value, such
            // as 0 or 4, maps to "Unknow".
            switch (HardwareManager.Instance.Electricity)
            {
                case 1:
                    prop["electricity_level"] = "power";
                    break;
                case 2:
                    prop["electricity_level"] = "warning";
                    break;
                case 3:
                    prop["electricity_level"] = "low";
                    break;
                default:
                    prop["electricity_level"] = "Unknow";
                    break;
            }
            if (AppProxyHandle.IsFreeCreation)
            {
                FreeCreationProxy proxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                if (proxy.CurEnterMineFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterMineFreeCreation.Id;
                }
                else if (proxy.CurEnterOtherFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterOtherFreeCreation.Id;
                }
            }
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_connect_result", prop);
        }

        /// <summary>
        /// hardware_type comes from the argument and defaults to "connect_client". The result event
        /// below works it out from the board name instead.
        /// </summary>
        public void TrackHardwareDownloadClickEvent(string hardWareName, string version, string compileType = "local", string hardwareType = "connect_client")
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["hardware_name"] = HardwareManager.Instance.GetTestOkName(hardWareName);
            prop["hardware_version"] = version;
            prop["compilation_type"] = compileType;
            prop["hardware_type"] = hardwareType;
            // A null or empty version is replaced with the board version that HardwareManager
            // reports now. This overwrites the value set above.
            if (string.IsNullOrEmpty(version))
            {
                prop["hardware_version"] = HardwareManager.Instance.GetCurrentBoardVersion(); ;
            }

            if (AppProxyHandle.IsFreeCreation)
            {
                FreeCreationProxy proxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                if (proxy.CurEnterMineFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterMineFreeCreation.Id;
                }
                else if (proxy.CurEnterOtherFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterOtherFreeCreation.Id;
                }
            }

            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_download_button_click", prop);
        }

        public void TrackHardwareDownloadResultEvent(string hardWareName, string version, bool success, int costTime, string compileType = "local")
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["hardware_name"] = HardwareManager.Instance.GetTestOkName(hardWareName);
            prop["result"] = success ? "success" : "fail";
            prop["hardware_version"] = version;
            prop["compilation_type"] = compileType;
            // The type is "wifi" only when the board name for this hardware equals
            // BOARD_INFO.BoardName. Every other board is reported as "connect_client".
            prop["hardware_type"] = HardwareManager.Instance.GetBoardName(hardWareName) == BOARD_INFO.BoardName ? "wifi" : "connect_client";
            // Connection status is read from HardwareManager at the moment of tracking, not passed
            // in by the caller.
            prop["hardware_connection_status"] = HardwareManager.Instance.HardwareStatus == ScratchIDE.Proxy.HardwareStatusEnum.Connected ? "connected":"disconnected";
            // Uses the same version fallback as the download click event.
            if (string.IsNullOrEmpty(version))
            {
                prop["hardware_version"] = HardwareManager.Instance.GetCurrentBoardVersion(); ;
            }
            prop["cost_time"] = costTime;
            if (AppProxyHandle.IsFreeCreation)
            {
                FreeCreationProxy proxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                if (proxy.CurEnterMineFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterMineFreeCreation.Id;
                }
                else if (proxy.CurEnterOtherFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterOtherFreeCreation.Id;
                }
            }
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_download_result", prop);
        }

        /// <summary>
        /// Reports a server compile result with cost, error code and error text. No hardware name
        /// or homework_id is added.
        /// </summary>
        public void TrackHardwareOnlineCompileResultEvent(bool succ, int costTime, int errCode, string errInfo)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["result"] = succ ? "success" : "fail";
            prop["cost_time"] = costTime;
            prop["error_code"] = errCode;
            prop["error_info"] = errInfo;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_severCompilation_result", prop);
        }

        /// <summary>
        /// Only the elapsed cost is sent with the cancel event. TrackHardwareDownloadCancelEvent
        /// has the same shape.
        /// </summary>
        public void TrackSeverCompilationCancelEvent(int costTime)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["cost_time"] = costTime;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_severCompilation_cancel", prop);
        }

        public void TrackHardwareDownloadCancelEvent(int costTime)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["cost_time"] = costTime;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_download_cancel", prop);
        }

        /// <summary>
        /// The two flags become "online" or "offline" and "bound" or "unbound".
        /// </summary>
        public void TrackHardwareCheckOnlineResultEvent(bool isOnline, bool isBound)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["online_status"] = isOnline ? "online" : "offline";
            prop["bind_status"] = isBound ? "bound" : "unbound";
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_check_online_result", prop);
        }

        public void TrackHardwareSetUpWifiStartEvent(string wifiInfo)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["wifi_info"] = wifiInfo;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_set_up_wifi_start", prop);
        }

        /// <summary>
        /// Success is derived only from errorCode. Zero gives "success", and any other value,
        /// negative included, gives "fail".
        /// </summary>
        public void TrackHardwareSetUpWifiResultEvent(string wifiInfo, int errorCode,string errorInfo)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["result"] = errorCode == 0 ? "success":"fail";
            prop["wifi_info"] = wifiInfo;
            prop["error_code"] = errorCode;
            prop["error_info"] = errorInfo;
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_set_up_wifi_result", prop);
        }

        /// <summary>
        /// Unlike the connect events, connect_mode comes from
        /// HardwareManager.LastConnectParam.autoConnect. hardware_ide_mode is whatever
        /// TrackHardwareConnectStartEvent or TrackHardwareConnectResultEvent stored most recently.
        /// </summary>
        public void TrackHardwareErrorEvent(string errorStep, int errorCode, string errorInfo, string hardwareName, string version)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["error_step"] = errorStep;
            prop["error_code"] = errorCode;
            prop["error_info"] = errorInfo;
            prop["connect_type"] = HardwareManager.Instance.ConnectType;
            prop["connect_mode"] = HardwareManager.Instance.LastConnectParam.autoConnect ? "automatic" : "manual";
            prop["hardware_name"] = HardwareManager.Instance.GetTestOkName(hardwareName);
            prop["hardware_version"] = version;
            prop["hardware_ide_mode"] = lastIdeMode;

            if (AppProxyHandle.IsFreeCreation)
            {
                FreeCreationProxy proxy = VeryFacade.Instance.RetrieveProxy("FreeCreationProxy") as FreeCreationProxy;
                if (proxy.CurEnterMineFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterMineFreeCreation.Id;
                }
                else if (proxy.CurEnterOtherFreeCreation != null)
                {
                    prop["homework_id"] = proxy.CurEnterOtherFreeCreation.Id;
                }
            }
            SensorsAnalytics.SensorsDataAPI.Track("coding_hardware_error", prop);
        }
    }
}
