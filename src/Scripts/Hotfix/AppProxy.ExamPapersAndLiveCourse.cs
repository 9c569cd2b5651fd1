/*
 * Handles two areas of the app proxy: question-bank exam papers and the Morton live course. For
 * exam papers, it sends analytics events built from a paper's unit info, fetches paper lists,
 * answers and unit details as LitJson data, and keeps "last seen" markers in PlayerPrefs that
 * decide the red-dot labels. For the live course, InitMortonLiveCourse loads or downloads the unit
 * package and stores learningData last. EnterLiveCourseMortonQuiz, PrepareLiveCourse, SetCurScene
 * and the liveCourse* getters then read learningData. DisposeMortonLiveCourse resets it and the
 * node collections. The shared flags are isStudent, isInMortonCourse and isInLiveCourse (kept in
 * AppModule), with currentQuizNode marking whether a quiz is active.
 */
using DG.Tweening;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using ScratchIDE;
using SensorsAnalytics;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Scripts.Hotfix.LiveCourseMorton;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UniTask = Cysharp.Threading.Tasks.UniTask;
using UniTaskStatus = Cysharp.Threading.Tasks.UniTaskStatus;
using VeryFS.Utilities.Async;
using VeryFS.Utilities.Log;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using FairyGUI;
using UnityEngine.Video;
using VeryFS.Creation;
using VeryFS.Framework.App;
using Cysharp.Threading.Tasks;
using Dravilix.Morton3D;
using Scripts.Hotfix.Proxies;
using static Scripts.Hotfix.Quest;
using Agora;
using SensorsAnalytics;
using UnityEngine.EventSystems;
using ICSharpCode.SharpZipLib.Zip;
using static Scripts.Hotfix.LiveCourse;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        #region MortonLearning
        /// <summary>
        /// Puts the button name into a fresh map, then adds the common paper fields. The keys do
        /// not overlap, so the call order does not change the payload.
        /// </summary>
        public void SendQuestionBankUnitAnswerSheetReAnswerPopupClickEvent(ExamPaperData paperData, string btnName)
        {
            Dictionary<string, object> prop = new Dictionary<string, object>();
            prop["buttonName"] = btnName;
            FillExamPaperCommonProperty(paperData, prop);
            ExamLearningProxy.TrackQuestionBankUnitAnswerSheetReAnswerPopupClickEvent(prop);
        }

        /// <summary>
        /// The common fields go in first and popupType and accuracyRate after. No key is shared, so
        /// each value survives. The finished map goes to the answer-record result tracker.
        /// </summary>
        public void SendQuestionBankUnitCompletedPopupShow(ExamPaperData paperData, string popupType, int accuracyRate)
        {
            Dictionary<string, object> prop = new Dictionary<string, object>();
            FillExamPaperCommonProperty(paperData, prop);
            prop["popupType"] = popupType;
            prop["accuracyRate"] = accuracyRate;
            ExamLearningProxy.TrackAnswerRecordPopupShowResultEvent(prop);
        }

        /// <summary>
        /// Adds question type and status to the popup fields before the common paper fields.
        /// FillExamPaperCommonProperty writes none of these keys, so nothing is overwritten.
        /// </summary>
        public void SendQuestionBankUnitCompletedPopupNumberButtonClickEvent(ExamPaperData paperData, string questionType, string questionStatus, string popupType, int accuracyRate)
        {
            Dictionary<string, object> prop = new Dictionary<string, object>();
            prop["question_type"] = questionType;
            prop["question_status"] = questionStatus;
            prop["popupType"] = popupType;
            prop["accuracyRate"] = accuracyRate;
            FillExamPaperCommonProperty(paperData, prop);
            ExamLearningProxy.TrackQuestionBankUnitCompletedPopupNumberButtonClickEvent(prop);
        }

        /// <summary>
        /// Same payload shape as the other completed-popup events. Only the ExamLearningProxy
        /// tracker that receives it differs.
        /// </summary>
        public void SendQuestionBankUnitCompletedPopupAnalysisButtonClickEvent(ExamPaperData paperData, string popupType, int accuracyRate)
        {
            Dictionary<string, object> prop = new Dictionary<string, object>();
            FillExamPaperCommonProperty(paperData, prop);
            prop["popupType"] = popupType;
            prop["accuracyRate"] = accuracyRate;
            ExamLearningProxy.TrackQuestionBankUnitCompletedPopupAnalysisButtonClickEvent(prop);
        }

        /// <summary>
        /// Exit-button variant of the completed-popup event, with the same three inputs and payload
        /// keys.
        /// </summary>
        public void SendQuestionBankUnitCompletedPopupExitButtonClickEvent(ExamPaperData paperData, string popupType, int accuracyRate)
        {
            Dictionary<string, object> prop = new Dictionary<string, object>();
            FillExamPaperCommonProperty(paperData, prop);
            prop["popupType"] = popupType;
            prop["accuracyRate"] = accuracyRate;
            ExamLearningProxy.TrackQuestionBankUnitCompletedPopupExitButtonClickEvent(prop);
        }

        /// <summary>
        /// Re-answer-button variant of the completed-popup event, with the same payload keys as the
        /// exit and analysis variants.
        /// </summary>
        public void SendQuestionBankUnitCompletedPopupReAnswerButtonClickEvent(ExamPaperData paperData, string popupType, int accuracyRate)
        {
            Dictionary<string, object> prop = new Dictionary<string, object>();
            FillExamPaperCommonProperty(paperData, prop);
            prop["popupType"] = popupType;
            prop["accuracyRate"] = accuracyRate;
            ExamLearningProxy.TrackQuestionBankUnitCompletedPopupReAnswerButtonClickEvent(prop);
        }

        /// <summary>
        /// Writes eight keys into the caller's map and overwrites any existing value under those
        /// names. statusText depends on the proxy-wide isExamAnalyzeMode flag at call time. The
        /// other seven come from paperData.unitInfo, which must be non-null.
        /// </summary>
        public void FillExamPaperCommonProperty(ExamPaperData paperData, Dictionary<string, object> prop)
        {
            prop["statusText"] = isExamAnalyzeMode ? "回归结果状态" : "答题状态";
            prop["subjectId"] = paperData.unitInfo.subjectId;
            prop["examPaperType"] = paperData.unitInfo.examPaperType;
            prop["unitId"] = paperData.unitInfo.unitId;
            prop["unit_type"] = paperData.unitInfo.unitType;
            prop["unit_content_type"] = paperData.unitInfo.unitContentType;
            prop["examPaperTypeTag"] = paperData.unitInfo.examPaperTypeTag;
            prop["difficultyStar"] = paperData.unitInfo.difficulty;
        }

        /// <summary>
        /// Writes the same seven unitInfo fields as FillExamPaperCommonProperty but without
        /// statusText, and adds questionId. btnType is recorded only for the programming-question
        /// start-button event name. For any other event it is dropped, even if a value is passed.
        /// </summary>
        public void SendIDEQuestionAnswerClickEvent(string eventName, ExamPaperData paperData, int questionId, string btnType = "")
        {
            Dictionary<string, object> prop = new Dictionary<string, object>();
            prop["subjectId"] = paperData.unitInfo.subjectId;
            prop["examPaperType"] = paperData.unitInfo.examPaperType;
            prop["unitId"] = paperData.unitInfo.unitId;
            prop["unit_type"] = paperData.unitInfo.unitType;
            prop["unit_content_type"] = paperData.unitInfo.unitContentType;
            prop["examPaperTypeTag"] = paperData.unitInfo.examPaperTypeTag;
            prop["difficultyStar"] = paperData.unitInfo.difficulty;
            prop["questionId"] = questionId;
            if (eventName == "coding_questionBank_unit_programmingQuestion_startButton_click")
            {
                prop["buttonName"] = btnType;
            }
            ExamLearningProxy.TrackIdeQuestionAnswerClickEvent(eventName, prop);
        }

        public void SendAnswerRecordPopupShowEvent(Dictionary<string, object> prop)
        {
            ExamLearningProxy.TrackAnswerRecordPopupShowEvent(prop);
        }

        public void SendAnswerRecordPopupClickEvent(Dictionary<string, object> prop)
        {
            ExamLearningProxy.TrackAnswerRecordPopupClickEvent(prop);
        }

        public Dictionary<string, object> FillPaperCommonTrackInfo(ExamPaperData paperData)
        {
            // The initial value and the final else both give the not-answered label. The if chain
            // picks submitted first, then in-progress through IsBtnContinue, then not answered.
            string answeringStatus = "未作答";
            if (paperData.examPaperProgress.hasSubmitted)
            {
                answeringStatus = "已作答";
            }
            else if (IsBtnContinue(paperData))
            {
                answeringStatus = "作答中";
            }
            else
            {
                answeringStatus = "未作答";
            }

            // The && chain short-circuits. ExamNewCommentData is read only after
            // NeedShowNewCommentTag returns true, and that method returns true only when
            // ExamNewCommentData is non-null. The paper must also match the stored subject and
            // unit to count as newly commented.
            bool bIsNewComment = paperData.examPaperProgress.hasSubmitted
                                 && NeedShowNewCommentTag()
                                 && paperData.unitInfo.subjectId == ExamNewCommentData.subjectId
                                 && paperData.unitInfo.unitId == ExamNewCommentData.unitId;
            // When no marker is stored, LoadLocalData gives "0", so the last-check time parses to
            // 0 and any positive createTime counts as a new paper.
            bool bIsNewPaper = GetLastCheckPaperCreateTime() < paperData.unitUser.createTime;

            // BuildCommonTrackProperties supplies the base map, and the paper fields below are
            // written over it. For the red dot, a new comment outranks a new paper. A submitted,
            // matching paper shows the comment label even when it is also newer than the last
            // check.
            Dictionary<string, object> prop = BuildCommonTrackProperties(false);
            prop["subjectId"] = paperData.unitInfo.subjectId;
            prop["examPaperType"] = paperData.unitInfo.examPaperType;
            prop["unitId"] = paperData.unitInfo.unitId;
            prop["unit_type"] = paperData.unitInfo.unitType;
            prop["unit_content_type"] = paperData.unitInfo.unitContentType;
            prop["examPaperTypeTag"] = paperData.unitInfo.examPaperTypeTag;
            prop["difficultyStar"] = paperData.unitInfo.difficulty;
            prop["redPoint_type"] = bIsNewComment ? "新批改红点" : (bIsNewPaper ? "新试卷红点" : "无红点");
            prop["answeringStatus"] = answeringStatus;
            return prop;
        }

        /// <summary>
        /// "继续"按钮显示判断
        /// </summary>
        /// <param name="paperData"></param>
        /// <returns></returns>
        public bool IsBtnContinue(ExamPaperData paperData)
        {
            // && binds tighter than ||, so this reads: not submitted AND ((hasAnswer AND
            // answeredCount == 0) OR answeredCount > 0). Traced: submitted gives false;
            // answeredCount 3 gives true; count 0 with hasAnswer gives true; count 0 without it
            // gives false.
            return !paperData.examPaperProgress.hasSubmitted &&
                   (paperData.examPaperAnswerList.hasAnswer &&
                    paperData.examPaperProgress.answeredCount == 0 ||
                    paperData.examPaperProgress.answeredCount > 0);
        }

        //获取最近批改的试卷列表
        public async FSTask GetExamNewCommentData()
        {
            // Only waits for MortonProxy's homework request to complete. Nothing is read or stored
            // here.
            await MortonProxy.Instance.GetHomeworkMethod().WaitCompletedAsync();
        }

        /// <summary>
        /// Returns true as soon as one record's createTime is newer than the stored last-check
        /// value. A null response, a code other than 200, or missing data or records gives false.
        /// Records with no createTime, or with text DateTime.TryParse rejects, are skipped.
        /// </summary>
        public async FSTask<bool> GetPaperList(int subjectId, string paperType)
        {
            bool bIsHaveNewPaper = false;
            LitJson.JsonData jd = await this.GetExamPaperList(subjectId, paperType);
            if(jd != null)
            {
                if (jd.ContainsKey("code") && (int)jd["code"] == 200)
                {
                    LitJson.JsonData data = jd["data"];
                    if (data != null)
                    {
                        LitJson.JsonData records = data["records"];
                        if (records != null)
                        {
                            for (int i = 0; i < records.Count; ++i)
                            {
                                if (records[i].ContainsKey("createTime"))
                                {
                                    string createTime = (string)records[i]["createTime"];
                                    DateTime timeInst;
                                    if(DateTime.TryParse(createTime, out timeInst))
                                    {
                                        // ToFileTimeUtc gives 100-nanosecond ticks since 1601 UTC.
                                        // The stored marker must use that same scale for this
                                        // comparison to mean anything.
                                        if (timeInst.ToFileTimeUtc() > GetLastCheckPaperCreateTime())
                                        {
                                            bIsHaveNewPaper = true;
                                            // Only whether any newer paper exists matters, so the
                                            // scan stops at the first hit.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return bIsHaveNewPaper;
        }

        public async FSTask GetLatestExamPaper()
        {
            // The paper lists' results are discarded: only the requests are made, for subject 1
            // homework and then rigorous exams, in that order. ExamLatestPaper comes from the
            // latest papers' request.
            await this.GetPaperList(1, "HOMEWORK");
            await this.GetPaperList(1, "RIGOROUS_EXAM");
            // Runs only after both list requests have finished, because each call is awaited in
            // turn.
            await this.GetRecentlyFinishedHomeworkInfo();
        }


        /// <summary>
        /// Returns null when the response is null. Otherwise id must be present, costTime falls
        /// back to 0, and ExamAnswerInfo.Parse fills the rest from answerInfo.
        /// </summary>
        public async FSTask<ExamAnswerInfo> GetExamPaperAnswerInfo(int paperId)
        {
            ExamAnswerInfo examAnswerInfo = null;
            LitJson.JsonData jd = await this.GetExamPaperAnswerInfo1(paperId);
            if (jd != null)
            {
                examAnswerInfo = new ExamAnswerInfo();
                examAnswerInfo.id = (int)jd["id"];
                // LitJson converts the int 0 fallback to JsonData, so both branches go through the
                // same JsonData-to-int cast.
                examAnswerInfo.costTime = (int)(jd.ContainsKey("costTime") ? jd["costTime"] : 0);
                examAnswerInfo.Parse(jd["answerInfo"]);
            }
            return examAnswerInfo;
        }

        /// <summary>
        /// Builds answer info from the in-memory ExamMortonData rather than a request, with id 0
        /// and costTime 3000. Returns null when no ExamMortonData is held.
        /// </summary>
        public ExamAnswerInfo GetCurrentExamPaperAnswerInfo()
        {
            ExamAnswerInfo examAnswerInfo = null;
            if(this.ExamMortonData != null)
            {
                examAnswerInfo = new ExamAnswerInfo();
                examAnswerInfo.id = 0;
                examAnswerInfo.costTime = 3000;
                examAnswerInfo.Parse(this.ExamMortonData);
            }
            return examAnswerInfo;
        }

        /// <summary>
        /// Requests the list for subjectId with an empty paper type. On code 200 it returns
        /// data.records as raw JsonData; otherwise it returns null.
        /// </summary>
        public async FSTask<LitJson.JsonData> GetExamPaperRecordList(long userId, int subjectId, int unitId, int current, int pageSize)
        {
            LitJson.JsonData problems = null;

            LitJson.JsonData jd = await this.GetExamPaperList(subjectId, "");
            if(jd != null)
            {
                if (jd.ContainsKey("code") && (int)jd["code"] == 200)
                {
                    LitJson.JsonData data = jd["data"];
                    LitJson.JsonData records = data["records"];
                    problems= records;
                }
            }
            return problems;
        }

        /// <summary>
        /// Gives an empty string when there is no response or no data key. Otherwise the data value
        /// is cast to string.
        /// </summary>
        public async FSTask<string> GetOJCode()
        {
            string mortonCode = "";
            LitJson.JsonData jd = await this.GetExamOJCode();
            if(jd != null && jd.ContainsKey("data"))
            {
                mortonCode = (string)jd["data"];
            }
            return mortonCode;
        }

        /// <summary>
        /// Log.Info writes both the key and the value. PlayerPrefs.Save writes to disk at once
        /// instead of waiting for the application to quit.
        /// </summary>
        public void SaveLocalData(string key, string value)
        {
            Log.Info($"SaveLoaclData:key={key} value={value}");
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// An absent key yields the text "0" instead of null. GetLastCheckPaperCreateTime then
        /// parses it to 0, and NeedShowNewCommentTag compares it as a string.
        /// </summary>
        private string LoadLocalData(string key)
        {
            string outputString = "0";
            if (PlayerPrefs.HasKey(key))
            {
                outputString = PlayerPrefs.GetString(key);
            }
            return outputString;
        }

        /// <summary>
        /// True only when a comment record exists and its finishTime text differs from the string
        /// saved under NewCommentKey. For example, with nothing saved ("0") and finishTime 12345,
        /// the tag shows. After "12345" is saved under that key, it stays hidden until finishTime
        /// changes.
        /// </summary>
        public bool NeedShowNewCommentTag()
        {
            bool bIsNewComment = false;
            string lastSaveTime = LoadLocalData(NewCommentKey);
            // This is an exact string match. Whatever is saved under NewCommentKey must be written
            // in the same form finishTime.ToString() produces.
            if (ExamNewCommentData != null && ExamNewCommentData.finishTime.ToString() != lastSaveTime)
            {
                bIsNewComment = true;
            }

            if (ExamNewCommentData != null)
            {
                Log.Info($"NeedShowNewCommentTag:lastSaveTime={lastSaveTime} finishTime={ExamNewCommentData.finishTime}");
            }
            else
            {
                Log.Info($"NeedShowNewCommentTag:lastSaveTime={lastSaveTime} finishTime=null");
            }
            
            return bIsNewComment;
        }

        /// <summary>
        /// long.TryParse sets the out value to 0 on failure. So a missing or malformed marker gives
        /// 0, and every dated paper looks newer than it.
        /// </summary>
        public long GetLastCheckPaperCreateTime()
        {
            long lastCheckPaperTime = 0;
            string lastCheckPaperTime_str = LoadLocalData(NewPaperKey);
            long.TryParse(lastCheckPaperTime_str, out lastCheckPaperTime);
            Log.Info($"GetLastCheckPaperCreateTime:lastCheckPaperTime={lastCheckPaperTime}");
            return lastCheckPaperTime;
        }

        /// <summary>
        /// Returns null on a null response or a code other than 200. Otherwise it hands data to
        /// UnitItemDetailInfo.ParseJson.
        /// </summary>
        public async FSTask<UnitItemDetailInfo> GetExamUnitItemDetail(int subjectId, int unitId, int categoryId)
        {
            UnitItemDetailInfo examUnitItemDetailInfo = null;
            LitJson.JsonData jd = await this.GetExamUnitItemDetail1(subjectId, unitId, categoryId);
            if (jd != null)
            {
                if (jd.ContainsKey("code") && (int)jd["code"] == 200)
                {
                    LitJson.JsonData data = jd["data"];
                    examUnitItemDetailInfo =UnitItemDetailInfo.ParseJson(data);
                }
            }

            return examUnitItemDetailInfo;
        }

        #endregion

        #region LiveCourseMorton
        
        /// <summary>
        /// InitMortonLiveCourse assigns this and DisposeMortonLiveCourse clears it. While it is
        /// null, the liveCourse* getters below return -1, "" or false, but methods that read
        /// learningData directly need it set.
        /// </summary>
        private learningData learningData { get; set; }

        /// <summary>
        /// 直播课最大刷新提问阶段次数
        /// <para>当阶段一致出现时，出现第 MaxLiveCourseQuestionStage + 1 次时将不再刷新提问</para>
        /// </summary>
        private int MaxLiveCourseQuestionStage => 10;
        /// <summary>
        /// 课包数据版本
        /// </summary>
        public string liveCourseDataVersion { get; private set; }
        /// <summary>
        /// 所有课包知识节点字典
        /// </summary>
        public Dictionary<int, LiveCourseNode> liveCourseAllNodesDic { get; private set; } = new Dictionary<int, LiveCourseNode>();
        /// <summary>
        /// 课包主线知识节点列表
        /// </summary>
        public List<LiveCourseNode> liveCourseKeyPathNodes { get; private set; } = new List<LiveCourseNode>();
        /// <summary>
        /// 课包题目节点列表
        /// </summary>
        public List<LiveCourseNode> liveCourseAllQuizNodes { get; private set; } = new List<LiveCourseNode>();
        /// <summary>
        /// 课包重要词节点列表
        /// </summary>
        public List<LiveCourseNode> liveCourseAllKeyNodes { get; private set; } = new List<LiveCourseNode>();

        /// <summary>
        /// 是否是直播内回归课上课过程中
        /// </summary>
        public bool isLiveCourseRepChapterLearningEvt => isInLiveCourse && CurLiveClassInfo != null && !CurLiveClassInfo.isRegularClassLive;
        /// <summary>
        /// 当前是否在直播课中（包括不在上课状态）
        /// </summary>
        public bool isInLiveCourse
        {
            // The flag lives in AppModule, so other modules see the same value. This proxy can
            // change it only through the private setter.
            get => AppModule.IsInLiveCourse;
            private set => AppModule.IsInLiveCourse = value;
        }
        /// <summary>
        /// 当前是否正在直播课上课过程中
        /// </summary>
        public bool isInMortonCourse { get; private set; }

        /// <summary>
        /// 下载完成直播课包后，是否应该进入课包学习
        /// <para>直播中的学生、非直播课包，不应该进入学习</para>
        /// </summary>
        public bool enterMortonAfterDownlad => !isInLiveCourse || (!isStudent && isInMortonCourse);
        /// <summary>
        /// 是否是学生
        /// </summary>
        public bool isStudent { get; private set; }
        /// <summary>
        /// 是否需要重新初始化课程资源
        /// </summary>
        public bool needRePrepareLiveCourse => isInLiveCourse;
        /// <summary>
        /// 课程是否已经初始化过
        /// </summary>
        public bool isMortonInitialed { get; private set; }
        /// <summary>
        /// 课程是否已经下载过
        /// </summary>
        public bool isMortonDownloaded { get; set; }
        /// <summary>
        /// 课包数据当前班级id
        /// </summary>
        public int liveCourseClassId => learningData?.classId ?? -1;
        /// <summary>
        /// 课包数据当前课程id
        /// </summary>
        public int liveCourseSubjectId => learningData?.subjectId ?? -1;
        /// <summary>
        /// 课包数据当前课程等级id
        /// </summary>
        public int liveCourseLevelId => learningData?.levelId ?? -1;
        /// <summary>
        /// 课包数据当前模板id
        /// </summary>
        public int liveCourseTemplateId => learningData?.templateId ?? -1;
        /// <summary>
        /// 课包数据当前课时Unitid
        /// </summary>
        public int liveCourseUnitId => learningData?.unitId ?? -1;
        /// <summary>
        /// 当前课包章节ChapterId
        /// </summary>
        public int liveCourseChapterId => learningData?.chapterId ?? -1;
        /// <summary>
        /// 课包数据当前节点NodeId
        /// </summary>
        public int liveCourseNodeId => learningData?.nodeId ?? -1;
        /// <summary>
        /// 课包数据当前场景Id SceneId
        /// </summary>
        public int liveCourseSceneId => learningData?.sceneId ?? -1;
        /// <summary>
        /// 课包数据当前场景检查点Key
        /// </summary>
        public string liveCourseCheckpointKey => learningData?.checkpointKey ?? "";
        /// <summary>
        /// 课包数据当前课时数据是否有效
        /// </summary>
        public bool isLiveCourseNodeReady => learningData?.nodeValid ?? false;

        /// <summary>
        /// 当前题目节点信息
        /// </summary>
        public QuizNodeInfo currentQuizNode { get; private set; }
        /// <summary>
        /// 是否处于答题状态
        /// </summary>
        public bool isInQuizStatus => currentQuizNode != null;
        /// <summary>
        /// 当前课包题目节点ID
        /// </summary>
        public int currentQuizNodeId => currentQuizNode != null ? currentQuizNode.nodeId : -1;
        /// <summary>
        /// 当前课包题目，提示阶段编号
        /// </summary>
        public int currentQuizQuestionStage => currentQuizNode != null ? currentQuizNode.questionStage : 0;
        /// <summary>
        /// 当前课包题目节点是否为逻辑节点
        /// </summary>
        public bool currentQuizIsBranch => currentQuizNode != null && currentQuizNode.isBranch;
        /// <summary>
        /// 当前课包题目节点是否为特殊逻辑节点
        /// </summary>
        public bool currentQuizIsSpBranch => currentQuizNode != null && currentQuizNode.isSpBranch;

        /// <summary>
        /// 剩余答题数为 0 时，最后一道题的信息
        /// </summary>
        public QuizNodeInfo cachedLastQuizNode { get; private set; }

        /// <summary>
        /// 给学生们的逻辑节点答题进度数据（由主机端管理）
        /// </summary>
        public StudentBranchAnswerProgress branchAnswerProgress { get; private set; }
        #endregion

        #region 直播课内api
        /// <summary>
        /// With download false, only isStudent and learningData are set. A student loads the first
        /// MortonPack file through LoadUnitResource. A teacher reuses the local unit folder when
        /// the manifest integrity check passes, and otherwise runs a full download behind a
        /// progress popup. Each student failure logs and returns before learningData is stored.
        /// </summary>
        public async FSTask InitMortonLiveCourse(learningData curData, bool isStudent, bool download = true)
        {
            // This is set before any early return, so a failed load still changes isStudent.
            this.isStudent = isStudent;
            string unitRootFolder = null;
            var realUnitRootFolder = UnitPathUtils.GetRootPath(curData.subjectId, curData.unitId);
            if (download)
            {
                if (isStudent)
                {
                    // A null or empty file list ends the call, and learningData keeps its previous
                    // value.
                    if (curData.unitFile == null || curData.unitFile.Count == 0)
                    {
                        LogManager.LogError($"[LiveRoom] InitMortonLiveCourse: Student load morton failed! file list is empty! {curData}");
                        return;
                    }

                    string mortonPackPath = null;
                    // The first entry typed MortonPack is used, and any later ones are ignored.
                    foreach (var file in curData.unitFile)
                    {
                        if (file.fileType == (int) ResourceType.MortonPack)
                        {
                            mortonPackPath = file.path;
                            break;
                        }
                    }

                    if (mortonPackPath == null)
                    {
                        LogManager.LogError($"[LiveRoom] InitMortonLiveCourse: Student load morton failed! mortonPackPath is null! {curData}");
                        return;
                    }

                    unitRootFolder =
                        await MortonCentralManage.Instance.LoadUnitResource(curData.subjectId, curData.unitId, mortonPackPath);
                    // A null root folder from LoadUnitResource is treated as a failed load.
                    if (unitRootFolder == null)
                    {
                        LogManager.LogError($"[LiveRoom] InitMortonLiveCourse: Student load morton failed! {realUnitRootFolder}");
                        return;
                    }
                }
                else
                {
                    // When the integrity check passes against the given manifest, the existing
                    // local folder is used and decompressed without downloading.
                    if (DownloadCheckResourceIntegrity(curData.subjectId, curData.templateId, curData.levelId, curData.unitId,
                            curData.fileManifestJson))
                    {
                        unitRootFolder = realUnitRootFolder;
                        DecompressLocalResource(unitRootFolder);
                    }
                    else
                    {
                        // The popup is requested before the download starts so the progress
                        // callback has a target. Each callback passes the download and extract
                        // figures to OnDownloadCourseProgress.
                        var progressPopup = UIModule.Disk.NewUIAbilityAsync<DownloadProgWindowMorton>();
                        await MortonCentralManage.Instance.FullDownloadUnit(curData.subjectId, curData.templateId,
                            curData.levelId, curData.unitId,
                            null,
                            true,
                            curData.fileManifestJson,
                            progressCB: (downloadProgress, fileCount, totalFileCount, extractRate,
                                    isExtracting) =>
                                OnDownloadCourseProgress(progressPopup, downloadProgress, fileCount, totalFileCount,
                                    extractRate, isExtracting));
                        // Hidden only once FullDownloadUnit's awaited task completes.
                        progressPopup.HidePopup();

                    }
                }
            }

            // Assigned last, so the getters and the enter and prepare calls see the new unit only
            // after a successful load, or at once when download is false.
            this.learningData = curData;
        }
        
        /// <summary>
        /// Inside a live course, a teacher first strips the LiveClass conditions and actions. Both
        /// roles then stop the duration flag, unregister and dispose the player. Outside a live
        /// course, only MortonProxy's chapter id and item type are reset. The node collections,
        /// flags, learningData, current quiz and node answers are then reset in both cases.
        /// </summary>
        public async FSTask DisposeMortonLiveCourse()
        {
            var mortonProxy = MortonProxy.Instance;
            if (isInLiveCourse)
            {
                if (!isStudent)
                {
                    // Only the teacher side removes the LiveClass entries, which matches the
                    // non-student checks elsewhere in this file.
                    mortonProxy.ConditionList.Remove("LiveClass");
                    mortonProxy.SceneConditionList.Remove("LiveClass");
                    mortonProxy.ActionConfig.StopByKeyword("LiveClass");
                }
                mortonProxy.isDuration = false;
                mortonProxy.UnRegist(FirstPartyID, FirstPartyGroup);
                await mortonProxy.PlayerDispose();
            }
            else
            {
                mortonProxy.CurChapterId = 0;
                mortonProxy.itemType = ItemType.None;
            }

            this.liveCourseDataVersion = "";
            // New instances replace the old ones instead of clearing them. Any caller still
            // holding an old dictionary or list keeps its contents.
            this.liveCourseAllNodesDic = new Dictionary<int, LiveCourseNode>();
            this.liveCourseKeyPathNodes = new List<LiveCourseNode>();
            this.liveCourseAllQuizNodes = new List<LiveCourseNode>();
            this.liveCourseAllKeyNodes = new List<LiveCourseNode>();

            countDown = false;
            _hasEntered = false;
            isInMortonCourse = false;
            this.learningData = null;

            // Only the events are removed. branchAnswerProgress itself stays assigned.
            branchAnswerProgress?.RemoveEvents();
            currentQuizNode = null;
            liveCourseAllNodeAnswersDic.Clear();
        }
        
        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions. It requires
        /// isInLiveCourse and a learningData set by InitMortonLiveCourse. With an active quiz node,
        /// it starts that node's chapter. Otherwise a teacher enters the preview chapter or leaves
        /// the scene, and a student with no quiz only reaches the final cleanup.
        /// </summary>
        public async void EnterLiveCourseMortonQuiz(bool isStudent)
        {
            if (!this.isInLiveCourse)
            {
                Debug.LogError("[Live Course] Abort enter morton: isInLiveCourse status error!");
                return;
            }
            // Both flags are set before the unit lookup, so an early return below leaves
            // isInMortonCourse true.
            this.isInMortonCourse = true;
            this.isStudent = isStudent;

            // Only the unit is used. It is null when the subject or level cannot be found.
            var unitData = GetLiveCourseLearningUnitData().Item1;
            if (unitData == null)
            {
                Facade.ShowHint(I18NEx.Str("课程数据异常！"), false);
                return;
            }
            // This reads learningData directly, so the call needs InitMortonLiveCourse to have run
            // first.
            SetLiveCourseLearningData(learningData.subjectId, learningData.templateId, learningData.levelId, learningData.unitId, unitData);

            Debug.Log($"[Live Course] [EnterLiveCourse] Enter unit. class: {learningData.classId}, subject: {learningData.subjectId}, unit: {learningData.unitId}");

            var subject = _courseData.GetSubject(learningData.subjectId);

            // Selecting the unit on the subject and copying the class id into the unit and
            // IMHelper happen before any chapter starts, whichever branch follows.
            subject.SelectedUnitId = learningData.unitId;
            unitData.classId = learningData.classId;
            IMHelper.Instance.ClassId = learningData.classId;

            if (this.isInQuizStatus) // 是当前题目
            {
                // In quiz mode the chapter comes from the current quiz node, not from
                // learningData.
                var chapterId = currentQuizNode.chapterId;
                var chapterData = unitData.detailInfo.GetChapter(chapterId);
                if (chapterData == null)
                {
                    // Testing builds show the raw chapter and unit ids. Other builds show a
                    // student or teacher message chosen by isStudent.
                    var notifyMsg = AppDefines.IsTesting
                        ? $"chapterId: {chapterId} 不在unit {unitData.unitId}中，请检查课程设置或当前学习中Unit是否正确!"
                        : isStudent ? "获取章节数据失败，请重新进入直播间！" : "获取章节数据失败，请检查课包配置重开莫顿课！";
                    await UIModule.MsgBoxMultiMian("错误", notifyMsg, MsgBoxType.JustOk, "default");
                    Debug.LogError($"[Live Course] Enter chapter failed! No chapter {chapterId} in unit {unitData.unitId}");
                    return;
                }

                // learningData.chapterId changes only once the chapter is confirmed to be in the
                // unit.
                learningData.chapterId = chapterId;
                Debug.Log($"[Live Course] [EnterLiveCourse] Enter chaper: {chapterId}. subjectId: {unitData.subjectId}. templateId: {unitData.templateId}. levelId: {unitData.levelId}. unitId: {unitData.unitId}. node: {currentQuizNode.nodeId}. scene: {currentQuizNode.sceneId}");

                // The quiz path starts the chapter with unitFinished false, while the teacher
                // preview path below passes true.
                Facade.SendNotification("CMD_START_MORTON", new StartMortonCommand.CommandParam()
                {
                    unitCfg = unitData,
                    mortonId = chapterData.arrangementId,
                    parentId = chapterData.id,
                    unlocked = true,
                    unitFinished = false,
                    isDebug = false,
                    parentType = chapterData.itemType.ToString()
                });
                // 直播内回归课章节上课
                if (isLiveCourseRepChapterLearningEvt)
                {
                    // Device model and OS form the event detail for the chapter Begin event, which
                    // is keyed to this chapter inside the unit.
                    var eventDetail = new JsonData()
                    {
                        ["deviceName"] = SystemInfo.deviceModel,
                        ["osName"] = SystemInfo.operatingSystem
                    };
                    var eventDetailStr =
                        Dravilix.Morton3D.Player.EventBuilder.BuildEventJson(Dravilix.Morton3D.Player.EventBuilder.EventType.Begin,
                            Dravilix.Morton3D.Player.EventBuilder.MortonObjectType.Chapter, chapterId,
                            Dravilix.Morton3D.Player.EventBuilder.MortonObjectType.Unit, learningData.unitId, eventDetail);
                    // The chapter id, data and type are stored on LearningProxy first. The
                    // learning event is then reported and the chapter-enter event tracked.
                    var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                    courseProxy.LearningProxy.ChapterId = chapterData.id;
                    courseProxy.LearningProxy.ChapterData = chapterData;
                    courseProxy.LearningProxy.ChapterType = chapterData.itemType.ToString();
                    courseProxy.LearningProxy.ReportLearningEvent(eventDetailStr, false, null);
                    courseProxy.LearningProxy.TrackMortonChapterEnterEvent();
                }
            }
            // 老师端预习跳转页面
            else if (!isStudent)
            {
                // 预习联动
                if(learningData.chapterValid)
                {
                    // Preview only runs when learningData marks its chapter as valid and the unit
                    // actually contains that chapter. Otherwise the teacher leaves the scene.
                    var chapterData = unitData.detailInfo.GetChapter(learningData.chapterId);
                    if (chapterData != null) // 直接进入目标章节
                    {
                        Debug.Log(
                $"[Live Course] [EnterLiveCourse] Re enter chaper: {learningData.chapterId}. subjectId: {unitData.subjectId}. templateId: {unitData.templateId}. levelId: {unitData.levelId}. unitId: {unitData.unitId}. node: {learningData.nodeId} scene: {learningData.sceneId}");
                        Facade.SendNotification("CMD_START_MORTON",
                            new StartMortonCommand.CommandParam()
                            {
                                unitCfg = unitData,
                                mortonId = chapterData.arrangementId,
                                parentId = chapterData.id,
                                unlocked = true,
                                unitFinished = true,
                                isDebug = false,
                                parentType = chapterData.itemType.ToString()
                            });
                    }
                    else
                    {
                        // SetCurScene(-1) clears the current node. The return skips the
                        // extended-lesson cleanup at the end.
                        SetCurScene(-1); // 退出
                        return;
                    }
                }
                else
                {
                    // Same exit as above, used when learningData holds no valid chapter.
                    SetCurScene(-1); // 退出
                    return;
                }
            }
            // Reached after a quiz start, after a successful teacher preview start, and by a
            // student with no active quiz.
            GetLearningLevel()?.RemoveFinishedRelatedExtendedLesson();
            Debug.Log("[Live Course] Enter course end.");
        }

        /// <summary>
        /// The flag is cleared before the player is disposed. Unlike DisposeMortonLiveCourse,
        /// learningData and the node collections are left in place.
        /// </summary>
        public async FSTask LeaveLiveCourseMortonQuiz()
        {
            this.isInMortonCourse = false;
            await MortonProxy.Instance.PlayerDispose();
        }


        public async FSTask<UnitItemDetailInfo> GetLiveRoomUnitItemDetailInfo(int subjectId, int templateId, int levelId,
            int unitId, int categoryId)
        {
            UnitItemDetailInfo result = null;
            var jsonData = await GetUnitItemDetail1(subjectId, templateId, levelId, unitId, categoryId);
            // An empty JSON object counts as no result. The code must be 200 before data is
            // parsed.
            if (jsonData.Count != 0)
            {
                if (jsonData.ContainsKey("code") && (int)jsonData["code"] == 200)
                {
                    LitJson.JsonData data = jsonData["data"];
                    result = UnitItemDetailInfo.ParseJson(data);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies CourseProxy's current chapter into learningData. It then rebuilds and unlocks all
        /// nodes, resets unit learning info and the teacher video progress, and announces that
        /// preparation ended. The quiz-node check only warns. The student branch reads
        /// currentQuizNode to pick the window size.
        /// </summary>
        public void PrepareLiveCourse()
        {
            Debug.Log("[Live Course] Start prepare course.");

            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            // The chapter id is taken from CourseProxy so learningData matches the chapter the
            // player actually opened.
            learningData.chapterId = courseProxy.CurChapterId;

            ParseAndRebuildCourse(courseProxy);
            LiveCourseUnlockAllNodes(courseProxy);
            courseProxy.LearningProxy.SetUnitLearningInfo(new UnitLearningInfo());
            SetClassTeacherVideoProgress(false);
            Facade.SendNotification("EVT_LIVE_COURSE_PREPARED_END");
            
            if (this.isInQuizStatus)
            {
                // A missing quiz node logs an error and shows a hint, but preparation carries on.
                if (this.liveCourseAllNodesDic == null || !this.liveCourseAllNodesDic.ContainsKey(currentQuizNode.nodeId))
                {
                    Debug.LogError($"[Live Course Quiz] Node {currentQuizNode.nodeId} not exist.");
                    Facade.ShowHint(I18NEx.Str("课包题目数据异常！请联系指导老师"), false);
                }
            }
            
            if (this.isStudent)
            {
                var node = courseProxy.Player.Course.GetNodeById(currentQuizNode.nodeId);
                if (node != null && node.scene.isLiveWindow && UIModule.SubwindowTeacherLiveScreen != null)
                {
                    // 改变多窗体大小，使其与直播画面位置大小一致
                    var pos = UIModule.SubwindowTeacherLiveScreen.LocalToRoot(Vector2.zero, GRoot.inst);
                    // Subtracts pivot times size from the root position. For example, a root point
                    // of (500,300), pivot (0.5,0.5) and size 400×200 give (300,200).
                    pos -= new Vector2(UIModule.SubwindowTeacherLiveScreen.pivotX * UIModule.SubwindowTeacherLiveScreen.width,
                        UIModule.SubwindowTeacherLiveScreen.pivotY * UIModule.SubwindowTeacherLiveScreen.height);
                    MortonMultiWindowUtils.ResizeSubWindow(UIModule.SubwindowTeacherLiveScreen.size, pos, learningData.subjectId);
                    // The live view is shown only when the subwindow is matched to the teacher's
                    // live screen.
                    VeryFacade.Instance.SendNotification("EVT_LIVE_COURSE_SET_LIVE_VIEW_VISIABLE", true);
                }
                else
                {
                    // Without a live-window scene or a live-screen subwindow, the window covers
                    // the whole root area.
                    MortonMultiWindowUtils.ResizeSubWindow(GRoot.inst.size, GRoot.inst.xy, learningData.subjectId);
                }
            }
        }

        /// <summary>
        /// A negative id clears the node to -1 ids, empty checkpoint strings and unlock state 0. A
        /// non-negative id is ignored outside a Morton lesson, when the scene is missing, or when
        /// the scene has SourceId 0. Otherwise the scene's source node and its checkpoint info are
        /// recorded with the current chapter.
        /// </summary>
        public void SetCurScene(int sceneId)
        {
            if (sceneId < 0) SetCurLiveCourseNode(-1, -1, -1, "", "", 0);
            else
            {
                if (!isInMortonCourse) return; // 不在上课过程中
                var proxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
                var course = proxy?.Player?.Course;
                var curScene = course?.GetScene(sceneId);
                // SourceId 0 is treated as a scene with no source node.
                if (curScene == null || curScene.SourceId == 0) return;
                var node = course.GetNodeById(curScene.SourceId);
                var (chkpoint, chkpointName, unlockState) = LiveCourseGetNodeCheckPointInfo(node.id);
                SetCurLiveCourseNode(proxy.CurChapterId, node.id, sceneId, chkpoint, chkpointName, unlockState);
            }
        }

        public void ExitLiveCourseScene(int sceneId, int nextSceneId)
        {
            // Both ids travel as one tuple in the notification body, so listeners must unpack
            // (sceneId, nextSceneId).
            Facade.SendNotificationImmediately("EVT_LIVE_COURSE_MORTON_SCENE_END", (sceneId, nextSceneId));
        }

        public void TrackLoadQuizDuration(bool success, float duration, bool isLive = true)
        {
            // Nothing is tracked outside quiz status or when the quiz node has no underlying node.
            if (!isInQuizStatus) return;
            var liveCourseNode = GetLiveCourseNode(currentQuizNodeId);
            var node = liveCourseNode?.node;
            if (node == null) return;
            var prop = BuildLiveTrackProperties();
            ExamLearningProxy.FillCommonProperties(prop);
            prop["load_time"] = duration;
            prop["end_type"] = success ? "success" : "failed";
            prop["node_id"] = node.id;
            prop["node_type"] = node.nodeType.ToString();
            prop["scene_id"] = node.sceneId;
            prop["question_id"] = liveCourseNode.questionId;
            prop["question_type"] = liveCourseNode.questionType;
            // isLive changes only the log text. The analytics payload is the same for live and
            // replay loads.
            var loadType = isLive ? "Live" : "Replay";
            Debug.Log($"[Live Trace] {loadType} Load IDE {prop["end_type"]}. duration: {duration}");
            SensorsDataAPI.Track("coding_live_class_load_take_time", prop);
        }

        public (UnitItemMoton, bool, bool) GetLiveCourseLearningUnitData()
        {
            // A student in a regular-class live gets the current learning unit first, when there
            // is one. Otherwise the unit is found through subject, template and level.
            // CurLiveClassInfo must be non-null here.
            if (CurLiveClassInfo.isRegularClassLive && isStudent)
            {
                var currentUnit = this.GetLearningUnit();
                if (currentUnit != null)
                {
                    return (currentUnit, true, true);
                }
            }
            
            // The tuple reads (unit, subject found, level found). A missing subject gives (null,
            // false, false), and a missing level gives (null, true, false).
            SubjectData sub = this.CourseData?.GetSubject(this.liveCourseSubjectId);
            if (sub == null) return (null, false, false);
            CourseLevel courseLevel = sub.GetTemplate(this.liveCourseTemplateId)?.GetCourseLevel(this.liveCourseLevelId);
            if (courseLevel == null) return (null, true, false);
            // Both flags are true here whatever GetUnitById returns for learningData.unitId.
            return (courseLevel.GetUnitById(learningData.unitId), true, true);
        }

        /// <summary>
        /// Uses learningData's chapter, so learningData must be set before calling.
        /// </summary>
        public LiveCourseNodeAnswer GetLiveCourseNodeAnswer(int nodeId) => GetLiveCourseNodeAnswer(learningData.chapterId, nodeId);

        #endregion
    }
}
