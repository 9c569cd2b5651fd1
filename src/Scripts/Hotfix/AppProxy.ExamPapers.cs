/*
 * Fetches and parses exam-paper data for the app proxy: drafts, submit history, paper lists, the
 * latest papers and red-dot comment data. Each request method awaits a call on WebAPI.Instance and
 * then reads errorCode and requestedData["data"] from that same shared instance, so it parses the
 * state left by the call it just awaited. GetExamPapperDraft gets its data from GetDraft, which
 * caches each result in draftDic by board source id. It then writes timing fields and per-question
 * draft answers onto ExamMortonData.Questions. CheckAndCommitExamAnswers submits answered
 * programming questions one at a time and stops at the first failure.
 */
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities;
    using Object = UnityEngine.Object;
    using Vector3 = UnityEngine.Vector3;

    /// <summary>
    /// 应用层代理
    /// </summary>
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {


        /// <summary>
        /// Returns false only when GetDraft yields null or parsing throws. An empty array or a
        /// draft without contentJson still returns true, with all three timers left at zero.
        /// </summary>
        public async FSTask<bool> GetExamPapperDraft(ExamPaperData paperData, bool fillQuestion = true)
        {
            // useCache is false here, so a new request is made whenever GetDraft gets past its
            // early returns.
            var draftData = await GetDraft(paperData, false);
            if (draftData == null)
            {
                return false;
            }

            try
            {
                // The timers are reset before parsing, so a draft that lacks these keys does not
                // keep the previous paper's values.
                CostSecIncludePast = 0;
                CostSecLastFinish = 0;
                elapsedTime = 0f;

                if (draftData != null 
                    && draftData.IsArray 
                    && draftData.Count > 0)
                {
                    // Only the last draft in the array is used; with three drafts, index 2 is
                    // read.
                    var draft = draftData[draftData.Count - 1];
                    if (draft != null && draft.ContainsKey("contentJson"))
                    {
                        // contentJson holds JSON text inside the draft and is parsed a second time
                        // into its own JsonData.
                        var contentJson = LitJson.JsonMapper.ToObject((string)draft["contentJson"]);
                        if (contentJson != null)
                        {
                            if (contentJson.ContainsKey("costSecIncludePast"))
                            {
                                CostSecIncludePast = (long)contentJson["costSecIncludePast"];
                            }
                            // costSecIncludePast is restored even when fillQuestion is false. The
                            // last-run time and the question answers are restored only when it is
                            // true.
                            if (fillQuestion)
                            {
                                if (contentJson.ContainsKey("costSecLastFinish"))
                                {
                                    CostSecLastFinish = (long)contentJson["costSecLastFinish"];
                                    // The stored value is divided by 1000, so 90000 gives an
                                    // elapsedTime of 90.0.
                                    elapsedTime = CostSecLastFinish / 1000f;
                                }

                                var answerDic = new Dictionary<int, IQuestionAnswer>();
                                if (contentJson.ContainsKey("questionList"))
                                {
                                    var questionJsonList = contentJson["questionList"];
                                    // Each draft question is matched by id in a linear scan of
                                    // ExamMortonData.Questions. Ids with no matching question are
                                    // skipped, and only the first match is filled.
                                    foreach (JsonData questionJson in questionJsonList)
                                    {
                                        var questionId = (int)questionJson["id"];
                                        foreach (Question question in ExamMortonData.Questions)
                                        {
                                            if (question.id == questionId)
                                            {
                                                question.ParseDraftData(questionJson);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogErrorFormat("parse draft has e {0} \n {1}", exception.Message, exception.StackTrace);
                return false;
            }
        }
        
        /// <summary>
        /// Returns null for a missing target, a live class that is not a recording, a non-zero
        /// error code or an exception. A successful result overwrites any earlier draftDic entry
        /// for the same board source id.
        /// </summary>
        private async FSTask<LitJson.JsonData> GetDraft(ExamPaperData paperData, bool useCache)
        {
            var target = paperData.unitItemMorton;
            int boardsourceid = ExamCalculusBoard.SourceId;
            int chapterId = paperData.chapterId;

            // The cache is checked before the target null check, so with useCache set a cached
            // draft is returned even when paperData.unitItemMorton is null.
            if (draftDic.ContainsKey(boardsourceid) && useCache)
            {
                return draftDic[boardsourceid];
            }
            
            if (target == null)
            {
                return null;
            }
            
            // In a live course whose class info is not a recording, no request is made.
            // GetExamPapperDraft then reports false.
            if (isInLiveCourse && CurLiveClassInfo != null && !CurLiveClassInfo.IsRecord)
            {
                return null;
            }
            
            
            try
            {
                await WebAPI.Instance.RequestCalculusDraft(UserId, target.subjectId, target.templateId, target.classId, 
                    target.unitId, chapterId, boardsourceid);
                if (WebAPI.Instance.errorCode == 0)
                {
                    JsonData data = WebAPI.Instance.requestedData["data"];
                    draftDic[boardsourceid] = data;
                    return data;
                }
            }
            catch (Exception ex)
            {
                HotLog.Error("Exam RequestCalculusDraft Exception: " + ex.Message);
            }

            return null;
        }
    
        /// <summary>
        /// Clears historyAnswerDic and then queries each unit in turn. Units whose request fails or
        /// whose total is zero get no entry. Exceptions are not caught here, so the dictionary
        /// keeps only the units handled before the one that threw.
        /// </summary>
        public async FSTask QueryAllExamHistory(List<int> unitIds, int subjectId)
        {
            historyAnswerDic.Clear();
            foreach (int unitId in unitIds)
            {
                // Asks for page 1 with one record per page; only the total parsed from the result
                // decides whether the unit is kept.
                await WebAPI.Instance.GetExamPaperSubmitRecordList(UserId,subjectId, unitId, 1, 1);
                ExamPaperSubmitRecordListInfo info = new ExamPaperSubmitRecordListInfo();
                if (WebAPI.Instance.errorCode == 0)
                {
                    JsonData realData = WebAPI.Instance.requestedData["data"];
                    info.Parse(realData);
                    if (info.total > 0)
                    {
                        historyAnswerDic[unitId] = info;
                    }
                }
            }
        }


        /// <summary>
        /// commitRet starts as true, so when no programming question has an answer the method
        /// returns true without committing anything.
        /// </summary>
        private async FSTask<bool> CheckAndCommitExamAnswers()
        {
            CourseProxy courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            bool commitRet = true;
            var count = 0;
            foreach (Question q in ExamMortonData.Questions)
            {
                if (q.IsProgramming && q.HasAnswer)
                {
                    ExamLearningProxy.EnterHomework(examNodeId, ExamCalculusBoard.scene.id, ExamCalculusBoard.calculusKey);   
                    var answer = q.LastAnswer;
                    // soureId below is read back from courseProxy.CurQuestion, so this call must
                    // come before it.
                    courseProxy.SetCurQuestion(q);
                    var beginT = TimeUtil.GetTimestampMillisecond();
                    TrackHomeworkSubmitBegin();

                    int chapterId = courseProxy.CurChapterId;
                    int soureId = courseProxy.CurQuestion == null ? 0 : courseProxy.CurQuestion.id;
                    commitRet = await ExamLearningProxy.CommitHomework(count, answer.ToHomework(), answer.QuestionType,
                        answer.GetHomeWorkCustomInfo(),
                        soureId, chapterId);
                    // costT is the commit's duration in milliseconds, measured from just before
                    // the submit-begin tracking call.
                    var costT = TimeUtil.GetTimestampMillisecond() - beginT;
                    if (commitRet)
                    {
                        TrackHomeworkSubmitEnd("info",costT);
                        // A success sends 0 with the notification and a failure sends
                        // CommitResult.Fail, so listeners can tell the two apart by the payload.
                        Facade.SendNotification("EVENT_COMMIT_HOMEWORK", 0);
                    }
                    else
                    {
                        TrackHomeworkSubmitEnd("error",costT);
                        Facade.SendNotification("EVENT_COMMIT_HOMEWORK", CommitResult.Fail);
                        break;
                    }
                }
            }

            // The current question is cleared whether the loop finished or broke on a failure.
            courseProxy.SetCurQuestion(null);
            return commitRet;
        }

        /// <summary>
        /// Sends one red-dot search covering two subject requests with the same type string.
        /// mExamNewCommentData is replaced only when the response has a non-null data entry;
        /// otherwise the earlier value stays. Exceptions are logged rather than thrown.
        /// </summary>
        private async FSTask GetExamRedDotData()
        {
            try
            {
                List<SubjectRequest> requests = new List<SubjectRequest>();
                requests.Add(new SubjectRequest(19, null, new string[] { "CONTEST_SOFT_PROJECT" }));
                requests.Add(new SubjectRequest(17, null, new string[] { "CONTEST_SOFT_PROJECT" }));
                await WebAPI.Instance.RequestRedDotSearch(UserId, requests.ToArray(), true);
                if (WebAPI.Instance.errorCode == 0 && WebAPI.Instance.requestedData.ContainsKey("data"))
                {
                    JsonData data = WebAPI.Instance.requestedData["data"];
                    if (data != null)
                    {
                        mExamNewCommentData = HomeworkReddot.TryParse(data);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("GetExamRedDotData exception:{0},{1}", e.Message, e.StackTrace);
            }
        }


        /// <summary>
        /// The list is replaced before the request, so on a non-zero error code it stays empty and
        /// false is returned. On success, each item in data becomes one ExamPaperData, in response
        /// order.
        /// </summary>
        public async FSTask<bool> GetExamPaperListInfo(int subjectId, string paperType)
        {
            examPaperDataList = new List<ExamPaperData>();
            bool ret = false;
            await WebAPI.Instance.GetAllExamPapaers(UserId, subjectId ,paperType);
            if (WebAPI.Instance.errorCode == 0)
            {
                JsonData data = WebAPI.Instance.requestedData["data"];
                foreach (JsonData item in data)
                {
                    ExamPaperData paperInfo = new ExamPaperData();
                    paperInfo.FromJson(item);
                    examPaperDataList.Add(paperInfo);
                }

                ret = true;
            }
            return ret;
        }

        /// <summary>The subjects whose exam papers are asked for (Scratch and Python, as the paper list shows).</summary>
        private int[] limitSubjects = { SubjectsDefine.SCRATCH, SubjectsDefine.PYTHON };

        private async FSTask GetRecentlyFinishedHomeworkInfo()
        {
            try
            {
                await WebAPI.Instance.GetLastedExamPapaers(UserId,limitSubjects);
                 
                // A fresh object is assigned once the request completes, so an error code leaves
                // it empty rather than stale. If the awaited call throws, this line is skipped and
                // the old value remains.
                mLatestPapper = new ExamLatestPaperInfo();
                if (WebAPI.Instance.errorCode == 0 && WebAPI.Instance.requestedData.ContainsKey("data"))
                {
                     JsonData data = WebAPI.Instance.requestedData["data"];
                     if (data != null)
                     {
                         mLatestPapper.FromJson(data);
                     }
                 }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Returns the raw data node, or null on a non-zero error code or an exception. Paging and
        /// user id are passed by the caller instead of being fixed as in QueryAllExamHistory.
        /// </summary>
        private async FSTask<JsonData> GetExamPaperSubmitRecordList(long userId, int subjectId , int unitId, int current, int pageSize)
        {
            try
            {
                await WebAPI.Instance.GetExamPaperSubmitRecordList(userId, subjectId, unitId, current, pageSize);
                if (WebAPI.Instance.errorCode == 0)
                {
                    JsonData data = WebAPI.Instance.requestedData["data"];
                    return data;
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
            return null;
        }

    }
}
