/*
 * Drives a behavior-tree node that gets the recommended exam questions for an offline class, then
 * builds the tree for the question steps. OnExecute is polled on each tick and acts on examStatus,
 * a small state machine. The helpers AutoDistribute, WaitDisQuestion, RequestQuestionsConfig and
 * DownloadMannualQuestions only set a new status and start work, often async. Later ticks poll the
 * distribute data held in LearningProxy until that work shows results. Once the status is Success
 * or Error, the tick replaces the parent sequence's later children with one subtree per question
 * and returns Success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using FSTask = VeryFS.Utilities.Async.FSTask;

namespace Dravilix.Morton3D.Player
{
    public class OfflineClassRecommendExamAction : RecommendExamAction
    {
        private CourseProxy courseProxy;
        private AppProxy appProxy;
        /// <summary>
        /// Time of the last poll in the waiting states. It starts at 0, so the first poll runs at
        /// once, as long as more than half a second has passed since startup.
        /// </summary>
        private float lastCheckTime;
        
        /// <summary>
        /// Read once, in the constructor. OnExecute checks it and its lessonLevelUnitData for null
        /// before using the unit.
        /// </summary>
        private UnitItemMoton learningUnit;
        protected override string TAG => "[OfflineClassRecommendExamAction]";

        /// <summary>
        /// These four parts of the distribute-data key are fixed when the action is built. The node
        /// id is read fresh on each lookup.
        /// </summary>
        private int _classId;
        private int _unitId;
        private int _chapterId;
        private string _caculusKey;

        public OfflineClassRecommendExamAction(Examination exam, IPlayer player) : base(exam, player)
        {
            // Both proxies come from the facade by name and are used without a null check.
            courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            learningUnit = appProxy.GetLearningUnit();

            _classId = learningUnit.classId;
            _unitId = learningUnit.unitId;
            _chapterId = courseProxy.LearningProxy.ChapterId;
            _caculusKey = exam.key;
        }

        /// <summary>
        /// Looks up this exam's distribute entry for the current course node. With class 12, unit
        /// 3, chapter 5, node 40 and key "k", the lookup key is "12_3_5_40_k". It returns null when
        /// examDistributeData is null.
        /// </summary>
        private OneExamDistribute GetDistributeData()
        {
            int nodeId = courseProxy.LearningProxy.CurrentNodeId;
            
            
            string key = $"{_classId}_{_unitId}_{_chapterId}_{nodeId}_{_caculusKey}";

            var distributeData = courseProxy.LearningProxy.examDistributeData?.Get(key);
            return distributeData;
        }

        /// <summary>
        /// Each state that still waits returns Running, so the tree calls this method again. Only
        /// the Success/Error branch and the None-to-Error case reach the end, which hides the
        /// loading popup and returns Success.
        /// </summary>
        protected override BTNodeStatus OnExecute()
        {
            if (examStatus == RecommendExamStatus.None)
            {
                // On an Error set here, this tick skips the tree-building branch. It goes straight
                // to the end and returns Success.
                if (learningUnit == null || learningUnit.lessonLevelUnitData == null)
                {
                    examStatus = RecommendExamStatus.Error;
                }
                else
                {
                    OneExamDistribute distributeData = GetDistributeData();

                    // The order of these checks matters. Auto distribution wins even when
                    // questions are already cached. Cached questions are downloaded before
                    // question ids are looked at.
                    bool isAutoDistribute = distributeData != null &&
                        distributeData.questionDistributeType == eQuestionDistributeType.Auto;
                    bool isManualDistribute = distributeData != null && distributeData.questions.Count > 0;
                    if (isAutoDistribute)
                    {
                        AutoDistribute();
                    }
                    else if (isManualDistribute)
                    {
                        DownloadMannualQuestions(distributeData);
                    }
                    else if (distributeData == null)
                    {
                        // The loading window depends on the unit kind. The same choice is made in
                        // AutoDistribute and RequestQuestionsConfig.
                        string loadingView = learningUnit.lessonLevelUnitData.isFunnyCUnit()
                            ? "PopupCommonCodeLoading.Common"
                            : "PopupLoading.Common";
                    
                        VeryFacade.Instance.ShowWindowAsync(loadingView, null, true);
                        // The answer to this request is not read here. The RequestingDisData
                        // branch polls GetDistributeData until the entry appears.
                        examStatus = RecommendExamStatus.RequestingDisData;
                        
                        int nodeId = courseProxy.LearningProxy.CurrentNodeId;
                       courseProxy.LearningProxy.RequestExamDistributeData(appProxy.UserId, _classId, _unitId, _chapterId, nodeId, calculusKey);
                    }
                    else if (distributeData.questionDistributeType == eQuestionDistributeType.None &&
                        courseProxy.LearningProxy.ChapterLearningProcess.IsCourseNodeCompleted(courseProxy.LearningProxy.CurrentNodeId))
                    {
                        // An entry with no distribution type counts as auto once the current node
                        // is completed. The type is changed on the cached entry itself, so later
                        // lookups see Auto.
                        distributeData.questionDistributeType = eQuestionDistributeType.Auto;
                        AutoDistribute();
                    }
                    else if (distributeData.questionIds.Count > 0)
                    {
                        RequestQuestionsConfig(distributeData);
                    }
                    else
                    {
                        WaitDisQuestion();
                    }

                    return BTNodeStatus.Running;
                }
            }
            else if (examStatus == RecommendExamStatus.RequestingDisData)
            {
                // Polls at most every half second. While the entry is still null, it keeps
                // returning Running.
                if (Time.realtimeSinceStartup - lastCheckTime > 0.5f)
                {
                    lastCheckTime = Time.realtimeSinceStartup;
                    
                    OneExamDistribute distributeData = GetDistributeData();
                    
                    if (distributeData != null)
                    {
                        // Same dispatch as the None state, except that an entry's cached questions
                        // are not checked here.
                        if (distributeData.questionDistributeType == eQuestionDistributeType.None)
                        {
                            bool isUnitComplete = courseProxy.LearningProxy.ChapterLearningProcess.IsCourseNodeCompleted(courseProxy.LearningProxy.CurrentNodeId);
                            //当前课件已完成请求自动分发
                            if (isUnitComplete)
                            {
                                distributeData.questionDistributeType = eQuestionDistributeType.Auto;
                                AutoDistribute();
                            }
                            else
                            {
                                WaitDisQuestion();
                            }
                          
                        } else if (distributeData.questionDistributeType == eQuestionDistributeType.Auto)
                        {
                            AutoDistribute();
                        }
                        else if (distributeData.questionIds.Count > 0)
                        {
                            RequestQuestionsConfig(distributeData);
                        }
                        else
                        {
                            WaitDisQuestion();
                        }
                    }
                }

                return BTNodeStatus.Running;
            }
            else if (examStatus == RecommendExamStatus.RequestingQuestionConfig)
            {
                // RequestQuestionsConfig fills distributeData.questions asynchronously. This poll
                // starts the download once they appear.
                if (Time.realtimeSinceStartup - lastCheckTime > 0.5f)
                {
                    lastCheckTime = Time.realtimeSinceStartup;

                    OneExamDistribute distributeData = GetDistributeData();
                    if (distributeData.questions.Count > 0)
                    {
                        DownloadMannualQuestions(distributeData);
                    }
                }

                return BTNodeStatus.Running;
            }
            else if (examStatus == RecommendExamStatus.Wait)
            {
                if (Time.realtimeSinceStartup - lastCheckTime > 0.5f)
                {
                    lastCheckTime = Time.realtimeSinceStartup;
                    
                    OneExamDistribute distributeData = GetDistributeData();

                    // Unlike the other states, question ids are checked before the Auto type here.
                    if (distributeData.questionIds.Count > 0)
                    {
                        RequestQuestionsConfig(distributeData);
                    }else if (distributeData.questionDistributeType == eQuestionDistributeType.Auto)
                    {
                        AutoDistribute();
                    }
                }

                return BTNodeStatus.Running;
            }
            else if (examStatus == RecommendExamStatus.Load)
            {
                // Load lasts while AutoDistribute's request or the manual download runs.
                // DownloadMannualQuestions moves it to Success.
                return BTNodeStatus.Running;
            }
            else if (examStatus == RecommendExamStatus.Success || examStatus == RecommendExamStatus.Error)
            {
                // The children from index 1 on are first copied to a list, then removed. Removing
                // them inside the index loop would shift the remaining children. The first child
                // is kept.
                SequenceNode seqNote = parent as SequenceNode;
                if (seqNote.NumChild > 1)
                {
                    List<BTNode> tempList = new List<BTNode>();
                    for (int i = 1; i < seqNote.NumChild; i++)
                    {
                        tempList.Add(seqNote.GetChild(i));
                    }

                    foreach (var node in tempList)
                    {
                        seqNote.RemoveChild(node);
                    }
                }

                // The error count is read from the exam attributes and handed to each question's
                // tree.
                int errorCount = exam.attributes.GetIntValue("errorCount");
                HotLog.LogTrack(TAG, "build question Tree, questions:" + string.Join(',', exam.questions.Select(x => x.id).ToArray()));
                bool recommendReported = false;
                foreach (var question in exam.questions)
                {
                    question.examination = exam;
                    // The callback reports each learning event the question raises. It sends a
                    // snapshot built with mode 2 for AutoSave and mode 3 for any other event type.
                    question.BuildTree(player, seqNote, errorCount, eventType =>
                    {
                        player.GetLearningProxy().ReportLearningEvent(
                            EventBuilder.BuildEventJson(eventType, exam.SourceType, exam.SourceId, exam.ParentType,
                                exam.ParentId, exam.GetSnapshot(eventType == EventBuilder.EventType.AutoSave ? 2 : 3)));
                    });

                    // For IDE2 questions, an extra node keeps the sequence Running until the
                    // course proxy reports that the question view was removed.
                    if (question.IsIDE2)
                    {
                        seqNote.AddChild(new FunctionNode(() =>
                        {
                            if (courseProxy.CurQuestionViewRemoved)
                            {
                                return BTNodeStatus.Success;
                            }

                            return BTNodeStatus.Running;
                        }));
                    }
                    // This check runs once per question, but a manual, unfinished node sends
                    // the request below only once.
                    bool isUnitComplete = courseProxy.LearningProxy.ChapterLearningProcess.IsCourseNodeCompleted(courseProxy.LearningProxy.CurrentNodeId);
                    // The recommendation request below fires only for manual distribution while
                    // the current node is unfinished. recommendReported limits it to the first
                    // question that meets this.
                    OneExamDistribute distributeData = GetDistributeData();
                    //手动推荐整节课未答完进入客观题则上报接口
                    if(!recommendReported && distributeData.questionDistributeType == eQuestionDistributeType.Manual && isUnitComplete == false)
                    {
                        UnitItemMoton _learningUnit = learningUnit;
                        var navIds = new WebAPI.RecommendExamQuestionParams
                        {
                            userId = appProxy.UserId,
                            classId = _learningUnit.classId,
                            courseId = _learningUnit.levelId,
                            templateId = _learningUnit.templateId,
                            subjectId = _learningUnit.subjectId,
                            ccId = _learningUnit.categoryId,
                            unitSequence = _learningUnit.sequence,
                            unitId = _learningUnit.unitId,
                            chapterId = _chapterId,
                            nodeId = courseProxy.LearningProxy.CurrentNodeId,
                            sceneId = courseProxy.LearningProxy.CurrentSceneId,
                            calculusKey = this.calculusKey,
                            courseLevel = _learningUnit.courseLevel,
                            lastCalculusKey = courseProxy.LearningProxy.lastExamination?.key ?? "",
                        };
                        // The previous exam's per-question results are attached only if it exists
                        // and has at least one question. Otherwise calculusKeyQuestions is left
                        // unset.
                        if (courseProxy.LearningProxy.lastExamination!=null &&
                            courseProxy.LearningProxy.lastExamination.questions != null &&
                            courseProxy.LearningProxy.lastExamination.questions.Length>0)
                        {
                            var questions = courseProxy.LearningProxy.lastExamination.questions;
                            navIds.calculusKeyQuestions = new List<WebAPI.CalculusKeyQuestion>();
                            foreach (var item in questions)
                            {
                                WebAPI.CalculusKeyQuestion calculusKeyQuestion =
                                    new WebAPI.CalculusKeyQuestion();
                                calculusKeyQuestion.questionId = item.id;
                                calculusKeyQuestion.recommendId = item.RecommendId;
                                calculusKeyQuestion.startTime = item.StartTimestamp;
                                // The duration is the active time in milliseconds since the
                                // question's recorded start activity.
                                calculusKeyQuestion.questionDuration = TimeUtil.GetActiveTimeCostMillisecond(item.StartTimeActivity);
                                calculusKeyQuestion.isRight = item.IsRight;
                                navIds.calculusKeyQuestions.Add(calculusKeyQuestion);
                               
                            }
                        }

                        WebAPI webAPI = WebAPI.Instance;
                            webAPI.RequestRecommendExamQuestions(navIds);
                        recommendReported = true;
                        
                    }
                    
                }

                // The first argument is 1 when questions were loaded and 0 on Error.
                UniversalEventTrack.TrackRecommendationEnter(
                    examStatus == RecommendExamStatus.Success ? 1 : 0, 0);
            }

            VeryFacade.Instance.SendNotificationImmediately("EVT_HIDE_POPUP_LOADING");
            return BTNodeStatus.Success;
        }

        /// <summary>
        /// Moves to Load, so OnExecute only waits. The loading window is shown only if one is not
        /// already visible, then RequestQuestions takes over.
        /// </summary>
        private void AutoDistribute()
        {
            examStatus = RecommendExamStatus.Load;
            string loadingView = learningUnit.lessonLevelUnitData.isFunnyCUnit()
                ? "PopupCommonCodeLoading.Common"
                : "PopupLoading.Common";
                    
            if(!PopupLoadingMediator.IsVisible) VeryFacade.Instance.ShowWindowAsync(loadingView, null, true);
            RequestQuestions();
        }

        /// <summary>
        /// Moves to Wait and hides the loading popup. The wait popup is opened when its mediator
        /// does not exist yet, or after a 10 ms delay when the mediator exists but its window is
        /// not showing.
        /// </summary>
        private async void WaitDisQuestion()
        {
            examStatus = RecommendExamStatus.Wait;

            VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");

            var waitMediator =
                VeryFacade.Instance.RetrieveMediator(PopupWaitQuestionMediator.NAME) as PopupWaitQuestionMediator;
            if (waitMediator == null)
                VeryFacade.Instance.ShowWindowAsync("PopupWaitQuestion.Main", null, true);
            else
            {
                if (!(waitMediator.ViewComponent as PopupWindow).isShowing)
                {
                    await FSTask.Delay(10);
                    VeryFacade.Instance.ShowWindowAsync("PopupWaitQuestion.Main", null, true);
                }
            }
        }

        /// <summary>
        /// The status is set first, so the next ticks poll for the result. The call then loops
        /// until a request succeeds, and shows an error box and retries on each failure.
        /// </summary>
        private async void RequestQuestionsConfig(OneExamDistribute distributeData)
        {
            examStatus = RecommendExamStatus.RequestingQuestionConfig;
            
            var waitMediator =
                VeryFacade.Instance.RetrieveMediator(PopupWaitQuestionMediator.NAME) as PopupWaitQuestionMediator;
            // The wait popup may still be open from WaitDisQuestion, so it is hidden before the
            // loading window shows.
            waitMediator?.Hide();

            if (!PopupLoadingMediator.IsVisible)
            {
                
                string loadingView = learningUnit.lessonLevelUnitData.isFunnyCUnit()
                    ? "PopupCommonCodeLoading.Common"
                    : "PopupLoading.Common";
                VeryFacade.Instance.ShowWindowAsync(loadingView, null, true);
            }

            WebAPI webApi = WebAPI.Instance;
            while (true)
            {
                await webApi.RequestQuestionsConfig(distributeData.questionIds);

                try
                {
                    // Only errorCode 0 counts as success. Each entry's questionData object becomes
                    // one cached question, in response order.
                    if (webApi.errorCode == 0)
                    {
                        var data = webApi.requestedData["data"];
                        var questions = new List<JsonData>();
                        foreach (JsonData cfg in data)
                        {
                            JsonData questionInfo = cfg["questionData"];
                            questions.Add(questionInfo);
                        }

                        distributeData.questions = questions;
                        break;
                    }

                    // The loop retries after the user closes the box. It does not stop on repeated
                    // failures.
                    await UIModule.MsgBox("错误", $"错误码-{webApi.errorCode},请重试");
                }
                catch (Exception e)
                {
                    Debug.LogFormat("GetExamQuestionDistributeData exception {0}", e.ToString());
                    await UIModule.MsgBox("错误", "解析题目数据发生异常,请重试");
                }
            }
        }

        /// <summary>
        /// Builds Question objects from the cached JSON, downloads their resources and, on success,
        /// sets Success. The next pass of the loop checks Success and leaves.
        /// </summary>
        private async void DownloadMannualQuestions(OneExamDistribute distributeData)
        {
            examStatus = RecommendExamStatus.Load;
            while (true)
            {
                try
                {
                    if (examStatus == RecommendExamStatus.Success)
                    {
                        break;
                    }
                    List<Question> questions = new List<Question>();
                    // Ids of the questions the exam already had. Any downloaded question outside
                    // this set is marked as a recommendation.
                    var abQuestionIds = exam.questions.Select(x => x.id).ToList();
                    foreach (var questionInfo in distributeData.questions)
                    {
                        var questionId = questionInfo.ReadInt("questionId");
                        if (!abQuestionIds.Contains(questionId))
                        {
                            questionInfo["isRecommend"] = true;
                        }
                        //因为需要在boot中改变isRecommend的值,要让Question能够用动态推荐题,推荐题都转成JsonConfig!!!
                        var json = new Config.JsonConfig(questionInfo);
                        var question = new Question(json);
                        questions.Add(question);
                    }

                    float timer = Time.realtimeSinceStartup;
                    long lastDownloadTotalSize = 0;
                    await DownloadQuestion(questions, (downloadTotalSize, totalSize) =>
                    {
                        // Progress is pushed at most about once a second. The rate is the bytes
                        // gained since the last push. The percent comes from integer division, so
                        // 500,000 of 2,000,000 bytes gives 25.
                        if (Time.realtimeSinceStartup - timer > 1)
                        {
                            long diff = downloadTotalSize - lastDownloadTotalSize;
                            timer = Time.realtimeSinceStartup;
                            lastDownloadTotalSize = downloadTotalSize;

                            string textInfo = "下载题目资源 " + VeryFS.Framework.Runtime.Utils.HumanReadableSize(diff) + "/s";
                            LoadingData loadingData = new LoadingData(100 * downloadTotalSize / totalSize, null, textInfo);
                            VeryFacade.Instance.SendNotification("EVT_UPDATE_UI_LOADING_DATA", loadingData);
                        }
                    }, result =>
                    {
                        Debug.Log(TAG+"download result:" + result);
                        if (result && questions.Count > 0)
                        {
                            examStatus = RecommendExamStatus.Success;
                            
                            //保持顺序一致，以免影响流程，例如获得OjectProlem
                            //存储的是IDE2的情况
                            for (int i = 0; i < questions.Count; i++)
                            {
                                foreach (var orgQuestion in exam.questions)
                                {
                                    if (orgQuestion.id == questions[i].id)
                                    {
                                        questions[i] = orgQuestion;
                                        break;
                                    }
                                }
                            }

                            exam.questions = questions.ToArray();
                        }

                        // A failed download throws. Any exception caught below logs the error,
                        // shows a retry box and lets the loop download again.
                        if (!result)
                        {
                            throw new Exception("download error");
                        }
                    }, 10);
                }
                catch (Exception e)
                {
                    Debug.LogError(TAG+e.ToString());
                    await UIModule.MsgBox("错误", "下载题目资源发生异常,请重试");
                }
            }
        }
    }
}
