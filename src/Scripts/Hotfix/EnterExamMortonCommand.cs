/*
 * Loads an exam paper's course data and opens the exam view. Execute stores the paper from the
 * notification, then the async part loads the course's morton.json, parses it into ExamMortonData
 * and installs it on the app proxy, keeping or clearing the accumulated time depending on whether
 * the course changed. A common loading window covers the data fetch: analysis mode loads past
 * answer drafts and work-show data and may choose a question to jump to, while answer mode loads
 * the paper draft. After signalling loading success, it navigates to the exam view only when both
 * fetches succeeded and otherwise shows a hint.
 */
using Dravilix.Morton3D.Player;
using LitJson;
using PureMVC.Interfaces;
using System;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class EnterExamMortonCommand : VeryCommand
    {
        private const string TAG = "[EnterExamMortonCommand]";
        /// <summary>
        /// Set synchronously in Execute before the async work starts, so the helpers below read the
        /// paper of the current execution.
        /// </summary>
        private ExamPaperData mPaperData;
        AppProxy appProxy;

        public override void Execute(INotification notification)
        {
            mPaperData = (ExamPaperData)notification.Body;
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            try
            {
                Log.Info("[ExamPaper] EnterExamMortonCommand ExecuteAsync");

                // For course id 7 the asset key is course/7/morton.json, which is the folder
                // DownloadExamMortonCommand sets as the resource path.
                AssetLoader loader = AssetLoader.StartLoad($"course/{mPaperData.courseId}/morton.json");
                TextAsset textAsset = await loader.WaitForCompletion() as TextAsset;
                // A missing or non-text asset throws; the catch logs it and rethrows it.
                if (textAsset == null)
                {
                    throw new Exception($"error read exam course id={mPaperData.courseId}");
                }
                JsonData jsonData = JsonMapper.ToObject(textAsset.text);
                var mortonData = new ExamMortonData(jsonData);
                appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                //设置断点续答造数据
                if (appProxy.ExamMortonData != null)
                {
                    // Switching to a different course clears CostSecIncludePast, while the same
                    // course keeps it so a resumed paper continues its accumulated time.
                    // CostSecLastFinish is cleared below in either case.
                    if (appProxy.ExamMortonData.Course.id != mortonData.Course.id)
                    {
                        appProxy.CostSecIncludePast = 0;
                        appProxy.CostSecLastFinish = 0;
                    }
                }
                // The old data is replaced only after the comparison above, which needs the
                // previous course id.
                appProxy.ExamMortonData = mortonData;
                mortonData.CurPaper = mPaperData;
                appProxy.ExamCalculusBoard = appProxy.GetExamCalculusBoad();
                // Not awaited, so the loading window opens while the data is fetched, and
                // CMD_LOADING_COMMON_SUCCESS is sent afterwards whatever the outcome.
                Facade.ShowWindowAsync("PopupLoadingCommon.Exam", null, false);
                appProxy.CostSecLastFinish = 0;

                bool getDraftSuccess = true;
                // An unsubmitted paper is fetched as continued answering.
                bool isContinueAnswer = !mPaperData.examPaperProgress.hasSubmitted;
                bool getWorkDataSuccess = true;

                // Emptied so that work data from an earlier paper does not linger; in analysis
                // mode it is reassigned below.
                if (appProxy.myWorksShowExamDataDict != null)
                {
                    appProxy.myWorksShowExamDataDict.Clear();
                }

                if (appProxy.isExamAnalyzeMode)
                {
                    // 取评语数据
                    await GetHistoryAnswerDraft();

                    await GetMtWorkShowData();
                    // A null work result counts as failure. The draft fetch in this mode reports
                    // no success value, so getDraftSuccess stays true.
                    if (appProxy.myWorksShowExamDataDict == null)
                    {
                        getWorkDataSuccess = false;
                    }

                    // A target of 0 selects the question named by the new comment data. The
                    // download command sets -1 when no target was given, and -1 skips this lookup.
                    if (appProxy.navigateExamQuestionId == 0)
                    {
                        foreach (var que in mortonData.Questions)
                        {
                            if (appProxy.ExamNewCommentData.questionId == que.id)
                            {
                                appProxy.navigateExamQuestionId = que.id;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    getDraftSuccess = await appProxy.GetExamPapperDraft(mPaperData, isContinueAnswer);
                }

                SendNotification("CMD_LOADING_COMMON_SUCCESS");

                if (getDraftSuccess && getWorkDataSuccess)
                {
                    appProxy.SendLearningEventExamBegin(mPaperData);
                    Facade.NavigateView("ExamPaper.Exam", new object[] { mPaperData });
                }
                else
                {
                    Log.Error($"[ExamPaper] getDraftSuccess={getDraftSuccess} getWorkDataSuccess{getWorkDataSuccess}");
                    Facade.ShowHint(I18NEx.Str("NoUnitDetailData"), false);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Queries history for this unit only, takes the first entry of that unit's list, and fills
        /// the draft of each matching question from the answer info. If the unit has no history
        /// entry, nothing changes.
        /// </summary>
        private async FSTask GetHistoryAnswerDraft()
        {
            await appProxy.QueryAllExamHistory(new List<int> { mPaperData.unitInfo.unitId }, mPaperData.unitInfo.subjectId);
            if (appProxy.historyAnswerDic.ContainsKey(mPaperData.unitInfo.unitId))
            {
                var ansr = await appProxy.GetExamPaperAnswerInfo(appProxy.historyAnswerDic[mPaperData.unitInfo.unitId].list[0].id);
                foreach (var q in ansr.questions)
                {
                    int questionId = q.id;
                    foreach (var dataQ in appProxy.ExamMortonData.Questions)
                    {
                        if (dataQ.id == questionId)
                        {
                            dataQ.ParseDraftData(q.ToJson());
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The result may be null, which ExecuteAsync treats as a failed fetch.
        /// </summary>
        private async FSTask GetMtWorkShowData()
        {
            appProxy.myWorksShowExamDataDict = await appProxy.GetMyWorksNoForClass(mPaperData.unitItemMorton.unitId, mPaperData.unitItemMorton.classId, mPaperData.unitItemMorton.categoryId, mPaperData.unitItemMorton.subjectId);
        }

        /// <summary>
        /// Each report helper uses null-conditional calls, so nothing is sent when
        /// ExamLearningProxy is null.
        /// </summary>
        private void SendArrangementBegin()
        {
            appProxy.ExamLearningProxy?.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.Begin, EventBuilder.MortonObjectType.Arrangement, mPaperData.courseId, EventBuilder.MortonObjectType.Chapter, mPaperData.unitItemMorton.detailInfo.GetChapters()[0].arrangementId));
            appProxy.ExamLearningProxy?.TrackEvent(-1, "Arrangement", true);
        }

        /// <summary>
        /// state is 1 for a finished arrangement and 0 otherwise.
        /// </summary>
        private void SendArrangementQuit(bool finish)
        {
            var param = new JsonData();
            param["state"] = finish ? 1 : 0;
            appProxy.ExamLearningProxy?.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.Quit, EventBuilder.MortonObjectType.Arrangement, mPaperData.courseId, EventBuilder.MortonObjectType.Chapter, mPaperData.unitItemMorton.detailInfo.GetChapters()[0].arrangementId, param));
            appProxy.ExamLearningProxy?.TrackEvent(-1, "Arrangement", false);
        }

        private void SendSceneBegin()
        {
            var param = new JsonData();
            appProxy.ExamLearningProxy?.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.Begin, EventBuilder.MortonObjectType.Scene, appProxy.CurrentExamNodeId, EventBuilder.MortonObjectType.Arrangement, mPaperData.courseId, param));
            appProxy.ExamLearningProxy?.TrackEvent(-1, "Scene", true, true);
        }

        private void SendSceneQuit(int costMilliSec)
        {
            var param = new JsonData();
            param["costSec"] = TimeUtil.GetActiveTimeCostMillisecond(costMilliSec);
            appProxy.ExamLearningProxy?.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.Quit, EventBuilder.MortonObjectType.Scene, appProxy.CurrentExamNodeId, EventBuilder.MortonObjectType.Arrangement, mPaperData.courseId, param));
            appProxy.ExamLearningProxy?.TrackEvent(-1, "Scene", false, true);
        }

    }
}
