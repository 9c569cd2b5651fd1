/*
 * Behaviour-tree action that fetches recommended questions for an examination, downloads and
 * unpacks their resource zips, then expands its parent sequence into one subtree per question. The
 * first OnExecute shows a loading window and starts RequestQuestions, which hands the parsed
 * questions to DownloadRecommendQuestions, which runs DownloadQuestion and swaps them into
 * exam.questions. These async methods talk to OnExecute only through the shared examStatus field,
 * and OnExecute keeps returning Wait while it is Load. On Success or Error it rebuilds the
 * parent's later children from exam.questions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using static Scripts.Hotfix.WebAPI;

namespace Dravilix.Morton3D.Player
{
    //推荐题学习
    public class RecommendExamAction : LearningAction
    {
        private CourseProxy courseProxy;
        /// <summary>
        /// OnExecute waits while the status is Load and builds the question tree once it is Success
        /// or Error; the async request and download methods set those values.
        /// </summary>
        protected enum RecommendExamStatus
        {
            None,
            RequestingDisData,
            RequestingQuestionConfig,
            Wait,
            Load,
            Success,
            Error,
        }
        protected RecommendExamStatus examStatus;
        
        /// <summary>
        /// Taken from exam.key at construction and sent with every recommendation request.
        /// </summary>
        protected string calculusKey;
        protected readonly Examination exam;

        protected virtual string TAG => "[RecommendExamAction]";

        /// <summary>
        /// Stays 0 unless the current course node is already passed, when OnExecute raises it to 3;
        /// with 0, the first failure goes straight to Error.
        /// </summary>
        protected int maxRetryCount = 0;
        /// <summary>
        /// Shared by the request and download phases; each phase resets it to 0 when it starts, so
        /// each gets its own retry budget.
        /// </summary>
        protected int retryCount = 0;
        public RecommendExamAction(Examination exam, IPlayer player) : base(player)
        {
            this.exam = exam;
            examStatus = RecommendExamStatus.None;
            calculusKey = exam.key;
            courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
        }
        /// <summary>
        /// 重置行为
        /// </summary>
        protected override void OnReset()
        {
            // Returning the status to None makes the next execution start a fresh request and
            // loading window.
            base.OnReset();
            retryCount = 0;
            examStatus = RecommendExamStatus.None;
        }

        /// <summary>
        /// 执行
        /// </summary>
        protected override BTNodeStatus OnExecute()
        {
            if(examStatus == RecommendExamStatus.None)
            {
                // A node the learner already passed gets up to three retries after a failure;
                // otherwise maxRetryCount keeps its current value.
                var isPassed  = courseProxy.IsCourseNodePassed(courseProxy.LearningProxy.CurrentNodeId);
                if (isPassed)
                {
                    maxRetryCount = 3;
                }
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var unit = appProxy.GetLearningUnit();

                // Without unit data the action goes straight to Error; it still returns Wait
                // below, so the question tree is built on the next tick.
                if(unit == null || unit.lessonLevelUnitData == null)
                {
                    examStatus = RecommendExamStatus.Error;
                }
                else
                {

                    //避免弹窗闪烁
                    if (!PopupLoadingMediator.IsVisible){
                        var windowName = unit.lessonLevelUnitData.isFunnyCUnit() ? WinName.PopupCommonCodeLoading.Common : WinName.PopupLoading.Common;
                        VeryFacade.Instance.ShowWindowAsync(windowName);
                    }
                    // Load must be set before the call: RequestQuestions runs synchronously up to
                    // its first await and can set Error immediately, which this assignment would
                    // otherwise overwrite.
                    examStatus = RecommendExamStatus.Load;
                    RequestQuestions();
                }

                return BTNodeStatus.Wait;
            }
            else if (examStatus == RecommendExamStatus.Load)
            {   
                // The async request or download is still running, so the sequence is held here.
                return BTNodeStatus.Wait;
            }
            else if (examStatus == RecommendExamStatus.Success || examStatus == RecommendExamStatus.Error)
            {
                // The parent is cast to SequenceNode and all children after the first are removed,
                // so a re-run doesn't stack stale question nodes. They are collected first because
                // removing by index while looping would shift the positions; with NumChild 4,
                // children 1, 2 and 3 are removed.
                var parentSeq = parent as SequenceNode;
                if (parentSeq.NumChild > 1)
                {
                    List<BTNode> removeList = new List<BTNode>();
                    for(int i = 1; i < parentSeq.NumChild; i++)
                    {
                        removeList.Add(parentSeq.GetChild(i));
                    }
                    foreach(var child in removeList)
                    {
                        parentSeq.RemoveChild(child);
                    }
                }
                var isPassed  = courseProxy.IsCourseNodePassed(courseProxy.LearningProxy.CurrentNodeId);
                // maxRetryCount is above 0 only for a passed node. So when such a node has used up
                // its retries, the action ends with no questions added. In any other Error case
                // the tree is still built from the exam's configured questions, because
                // exam.questions is replaced only after a successful download.
                if( examStatus == RecommendExamStatus.Error
                        && isPassed && retryCount >= maxRetryCount && maxRetryCount > 0)
                {
                    VeryFacade.Instance.SendNotificationImmediately(EventDefine.EVT_HIDE_POPUP_LOADING);
                    return BTNodeStatus.Success;
                }
               

                // Read once from the exam's attributes and passed to every question's BuildTree.
                int errorCount = exam.attributes.GetIntValue("errorCount");

                HotLog.LogTrack(TAG, $"build question Tree, questions:{string.Join(',', exam.questions.Select(x => x.id).ToArray())}" );
                foreach (var question in exam.questions)
                {
                    question.examination = exam;
                    // Each question reports its learning events with an exam snapshot, flushed at
                    // once. AutoSave events use the AutoSave reason and all other events use
                    // ReviewSubmit.
                    question.BuildTree(player, parentSeq, errorCount, eventType =>
                    {
                        player.GetLearningProxy()
                            .ReportLearningEvent(
                                EventBuilder.BuildEventJson(eventType,
                                    exam.SourceType,
                                    exam.SourceId,
                                    exam.ParentType,
                                    exam.ParentId,
                                    exam.GetSnapshot(eventType == EventBuilder.EventType.AutoSave
                                        ? EventDefine.BehaviorReason.AutoSave
                                        : EventDefine.BehaviorReason.ReviewSubmit)), flush: true);
                    });
                    // For IDE2 questions a gate node follows the question and keeps returning
                    // Wait, holding the sequence, until the course proxy reports the question view
                    // removed.
                    if (question.IsIDE2)
                    {
                         // 检查题目是否被移除
                        parentSeq.AddChild(new FunctionNode(() => {
                            if (courseProxy.CurQuestionViewRemoved)
                                return BTNodeStatus.Success;      
                            else {
                                return BTNodeStatus.Wait;
                            }
                        }));
                    }
                }
                // Entry is tracked as (1, 1) only when the recommended questions were fetched and
                // downloaded.
                if(examStatus == RecommendExamStatus.Success ){
                    UniversalEventTrack.TrackRecommendationEnter(1, 1);
                }
            }
            // Every path that gets past the waiting branches hides the loading popup here before
            // the action completes.
            VeryFacade.Instance.SendNotificationImmediately(EventDefine.EVT_HIDE_POPUP_LOADING);
            return BTNodeStatus.Success;
        }

        /// <summary>
        /// The method is async void and OnExecute does not await it, so results reach the tree only
        /// through examStatus. It loops until the fetch succeeds or retries run out, and rebuilds
        /// the request parameters from the current proxies on each attempt.
        /// </summary>
        protected virtual async void RequestQuestions()
        {
            retryCount = 0;
            while(true)
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var learningProxy = this.courseProxy.LearningProxy;
                var unit = appProxy.GetLearningUnit();
                // A missing unit ends the fetch with Error without tracking a recommendation
                // entry.
                if(unit == null)
                {
                    examStatus = RecommendExamStatus.Error;
                    return;
                }
                var eqParams = new RecommendExamQuestionParams();
                eqParams.userId = appProxy.UserId;
                eqParams.classId = unit.classId;
                eqParams.courseId = unit.levelId;
                eqParams.templateId = unit.templateId;
                eqParams.subjectId = unit.subjectId;
                eqParams.ccId = unit.categoryId;
                eqParams.unitSequence = unit.sequence;
                eqParams.unitId = unit.unitId;
                eqParams.chapterId = learningProxy.ChapterId;
                eqParams.nodeId = learningProxy.CurrentNodeId;
                eqParams.sceneId = learningProxy.CurrentSceneId;
                eqParams.calculusKey = this.calculusKey;
                eqParams.courseLevel = unit.courseLevel;
                // This becomes an empty string when there is no previous examination or it isn't
                // an Examination.
                eqParams.lastCalculusKey = (learningProxy.lastExamination as Examination)?.key ?? "";
                // The previous examination's questions are sent with their recommend ids, start
                // times, active durations and correctness; when there are none,
                // calculusKeyQuestions stays unset.
                if(learningProxy.lastExamination != null && learningProxy.lastExamination.questions != null && learningProxy.lastExamination.questions.Length > 0){
                    eqParams.calculusKeyQuestions = new List<CalculusKeyQuestion>();
                    foreach(var question in learningProxy.lastExamination.questions){
                        var q = new CalculusKeyQuestion();
                        q.questionId = question.id;
                        q.recommendId = question.RecommendId;
                        q.startTime = question.StartTimestamp; //开始时间strap
                        // This is the question's active time in milliseconds, measured from its
                        // StartTimeActivity.
                        q.questionDuration = TimeUtil.GetActiveTimeCostMillisecond(question.StartTimeActivity); //题目激活时长ms
                        q.isRight = question.IsRight;
                        eqParams.calculusKeyQuestions.Add(q); 
                    }
                }

                WebAPI api = WebAPI.Instance;
                try
                {
                    await api.RequestRecommendExamQuestions(eqParams);
                    // An errorCode of 0 means the request succeeded; any other value takes the
                    // retry branch below.
                    if (api.errorCode == 0)
                    {
                        var questions = new List<Question>();
                        var data = api.requestedData["data"];
                        // A response without questionsInfo is treated as final: the status becomes
                        // Error, it is tracked as (0, 2), and no retry is made.
                        var questionInfos = data.ContainsKey("questionsInfo") ? data["questionsInfo"] : null;
                        if(questionInfos == null)
                        {
                            examStatus = RecommendExamStatus.Error;
                            UniversalEventTrack.TrackRecommendationEnter(0, 2);
                            break;
                        }
                       
                        // Returned questions that are not among the exam's configured ids are
                        // marked isRecommend; DownloadQuestion fetches resource zips only for
                        // questions with that flag.
                        var abQuestionIds = exam.questions.Select(x => x.id).ToList();
                        //处理recommendIds到question,recommendIds顺序要与question顺序对应
                        var recommendIds = new List<string>();
                        if(data.ContainsKey("recommendIds") && data["recommendIds"] != null){
                            foreach(JsonData recommendId in data["recommendIds"]){
                                recommendIds.Add((string)recommendId);
                            }
                        }
                        // Recommend ids are matched to questions by position. With three
                        // questionInfos and two recommendIds, the third question gets an empty
                        // RecommendId.
                        var index = 0;
                        foreach (JsonData questionInfo in questionInfos)
                        {
                            var questionId = questionInfo.ReadInt("questionId", 0);
                            if (!abQuestionIds.Contains(questionId))
                            {
                                questionInfo["isRecommend"] = true;
                            }
                            var json = new JsonConfig(questionInfo);
                            var question = new Question(json);
                            questions.Add(question);
                            question.RecommendId = index < recommendIds.Count ? recommendIds[index] : String.Empty;
                            index++; 
                        }

                        // This call is not awaited, so the loop ends here while examStatus stays
                        // Load until the download finishes.
                        DownloadRecommendQuestions(questions);
                        break;
                    }
                    else
                    {
                        // Worked example with maxRetryCount 3: failures at retryCount 0, 1 and 2
                        // each show a box and increment, and the fourth failure sees 3 ≥ 3 and
                        // ends in Error. That is four attempts in all. A network failure
                        // (errorCode -1) is tracked with code 1 and any other code with 2.
                        if (retryCount >= maxRetryCount)
                        {
                            examStatus = RecommendExamStatus.Error;
                            UniversalEventTrack.TrackRecommendationEnter(0, 
                                    api.errorCode == -1 ? 1 : 2);
                            break;
                        }
                        else
                        { 
                            if (api.errorCode == -1)
                            {
                                // The box's result isn't read, so the loop tries again as soon as
                                // the box is closed.
                                await UIUtil.MsgBox(WinName.MsgBoxStyle3.Common, "网络异常", "请检查网络正常后重试", "重试", "取消");
                            }
                            else
                            {
                                await UIUtil.MsgBox(WinName.MsgBoxStyle3.Common, "错误", $"错误码-{api.errorCode},请重试", "重试", "取消");
                            }
                            retryCount++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions follow the same retry budget as error codes and are tracked with
                    // code 2 when it runs out.
                    Debug.LogError(TAG+ "RequestQuestions exception:" + ex.ToString());

                    if (retryCount >= maxRetryCount)
                    {
                        examStatus = RecommendExamStatus.Error;
                        UniversalEventTrack.TrackRecommendationEnter(0, 2);
                        break;
                    }
                    else
                    {
                        await UIUtil.MsgBox(WinName.MsgBoxStyle3.Common, "错误", "发生错误,请重试", "重试", "取消");
                        retryCount++;
                    }
                }
            }
        }

        //下载推荐题所有资源
        async private void DownloadRecommendQuestions(List<Question> questions)
        {
            // The download phase starts its own retry count, separate from the request phase.
            retryCount = 0;
            while (true)
            {
                // The loop exits once the finish callback sets Success, or once retries run out
                // and the catch below sets Error.
                if (examStatus == RecommendExamStatus.Success || examStatus == RecommendExamStatus.Error)
                {
                    break;
                }
                try
                {
                    // Progress is sampled more than once a second at most. The bytes gained since
                    // the last sample give the speed, and the percent is done times 100 over the
                    // total in long arithmetic: 3 MB done of 10 MB gives 30.
                    float timer1 = Time.realtimeSinceStartup;

                    var lastDownloadTotalSize = 0L;
                    await DownloadQuestion(questions, (downloadTotalSize, totalSize) =>
                    {
                        //每1秒统计一次网速
                        if (Time.realtimeSinceStartup - timer1 > 1)
                        {
                            //最近1秒下载总大小
                            var recentDownloadSize = downloadTotalSize - lastDownloadTotalSize;
                            timer1 = Time.realtimeSinceStartup;
                            //上一秒下载总大小
                            lastDownloadTotalSize = downloadTotalSize;

                            var downLoadSpeedStr = "下载题目资源 " + Utils.HumanReadableSize(recentDownloadSize) + "/s";
                            var data = new LoadingData(100 * downloadTotalSize / totalSize, null, downLoadSpeedStr);
                            VeryFacade.Instance.SendNotification(
                                EventDefine.EVT_UPDATE_UI_LOADING_DATA,
                                data);
                        }
                    }, result =>
                    {
                        // Each fetched question whose id matches one the exam already holds is
                        // replaced by that existing object. New recommendations are kept as
                        // fetched, the server's order is preserved, and the result becomes
                        // exam.questions.
                        if (result && questions.Count > 0)
                        {   
                            for(int i=0; i < questions.Count; i++){
                                foreach(var realQuestion in exam.questions){
                                    if(realQuestion.id == questions[i].id){
                                        questions[i] = realQuestion;
                                        break;
                                    }
                                }
                            }
                            exam.questions = questions.ToArray();
                            examStatus = RecommendExamStatus.Success;
                         
                        }

                        // DownloadQuestion calls this with false from its own catch, so the throw
                        // leaves DownloadQuestion and lands in the catch below, which runs the
                        // retry logic.
                        if (!result)
                        {
                            throw new Exception("download error");
                        }
                    }, 10);
                    
                    
                      
                }catch (Exception ex)
                {
                    Debug.LogError(TAG + ex.ToString());
                    // When download retries run out, the action fails with tracking code 3; the
                    // check at the top of the loop then ends it.
                    if (retryCount >= maxRetryCount)
                    {
                        examStatus = RecommendExamStatus.Error;
                        UniversalEventTrack.TrackRecommendationEnter(0, 3);
                    }
                    else
                    {
                        await UIUtil.MsgBox(WinName.MsgBoxStyle3.Common, "错误", "下载题目资源发生异常,请重试", "重试", "取消");
                        retryCount++;
                    }
                }
               
            }

        }
        
        /// <summary>
        /// Works in two passes over the questions and only looks at recommended questions that have
        /// a zip URL. The first pass adds up the sizes of zips with no cache marker, giving the
        /// total for progress reports. The second pass downloads those zips and extracts them under
        /// persistentDataPath/questions/&lt;question id&gt;/.
        /// </summary>
        protected virtual async FSTask DownloadQuestion(List<Question> questions, Action<long, long> downloadCallback = null,
            Action<bool> finishCallback = null, int timeOut = 0)
        {
            try
            {
                var downloadTotalSize = 0L;
                var lastDownloadSize = 0L;
                var resDownloadPath = Path.Combine(Application.persistentDataPath, "questions");
                var totalSize = 0L;
                foreach (var question in questions)
                {
                    var resourceZip = question.resourceZip;
                    if (question.isRecommend && resourceZip != null && !string.IsNullOrEmpty(resourceZip.zipUrl))
                    {
                        //看下本地有没有这个同md5的zip，有则不下载见后面zip解压逻辑
                        string zipFilePath = Path.Combine(resDownloadPath, $"{question.id}", $"{resourceZip.zipMd5}");
                        if (!File.Exists(zipFilePath))
                        {
                            totalSize += resourceZip.zipSize;
                        }
                    }
                }
                foreach (var question in questions)
                {
                    var resourceZip = question.resourceZip;
                    if (question.isRecommend && resourceZip != null && !string.IsNullOrEmpty(resourceZip.zipUrl))
                    {
                        //看下本地有没有这个同md5的zip，有则不下载见后面zip解压逻辑
                        string zipFilePath = Path.Combine(resDownloadPath, $"{question.id}", $"{resourceZip.zipMd5}");
                        if (!File.Exists(zipFilePath))
                        {
                            //清空zip下载路径，确保没有历史版本的资源
                            var zipResDownloadPath = Path.Combine(resDownloadPath, $"{question.id}");
                            // The whole question folder is deleted before downloading, so files
                            // from an older zip version can't mix with the new ones.
                            if (Directory.Exists(zipResDownloadPath))
                            {
                                Directory.Delete(zipResDownloadPath, true);
                            }

                            Directory.CreateDirectory(zipResDownloadPath);
                            // The progress callback reports bytes for the current file only, so
                            // only the growth since its last report is added to the running total.
                            // Reports of 100 then 250 add 100, then 150.
                            lastDownloadSize = 0;
                            var qDownloadResult = await WebRequestUtil.DownLoadFileWithTimeout(resourceZip.zipUrl,
                                (downloadedBytes, tmpTotalSize) =>
                                {
                                    downloadTotalSize += downloadedBytes - lastDownloadSize;
                                    lastDownloadSize = downloadedBytes;
                                    downloadCallback?.Invoke(downloadTotalSize, totalSize);
                                }, "", timeOut);

                            //解压，并以$"{question.id}/{resourceZip.md5}/文件相对路径"存储
                            byte[] bytesToWrite = qDownloadResult;
                            //qDownloadResult清空
                            qDownloadResult = null;
                            using (MemoryStream zipStream = new MemoryStream(bytesToWrite))
                            {
                                using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
                                {
                                    foreach (var entry in archive.Entries)
                                    {
                                        //检查FullName中是否包含question.id,不包含的话要进行替换
                                        var entryName = entry.FullName;

                                        // Entries whose path doesn't start with the question id
                                        // get their first folder replaced by the id. For question
                                        // 42, "res/a.png" becomes "42/a.png", and a root-level
                                        // "a.png" becomes "42/a.png".
                                        if (!entryName.StartsWith($"{question.id}"))
                                        {
                                            // 找到第一个/的位置
                                            int firstSlashIndex = entryName.IndexOf('/');
                                            // 截取从第一个/开始到最后的子字符串
                                            var secondPart = firstSlashIndex >= 0 ? entryName.Substring(firstSlashIndex) : "/" + entryName;
                                            // 拼接question.id和子字符串
                                            entryName = $"{question.id}" + secondPart;
                                        }

                                        var qDownloadPath = Path.Combine(resDownloadPath, entryName);
                                        // Entries whose resolved full path falls outside the
                                        // questions folder are skipped rather than written.
                                        if (!IsInsideFolder(resDownloadPath, qDownloadPath))
                                        {
                                            continue;
                                        }
                                        FileInfo fileDir = new FileInfo(qDownloadPath);
                                        if (!fileDir.Directory.Exists)
                                        {
                                            fileDir.Directory.Create();
                                        }

                                        // Directory entries have an empty file name, so for them
                                        // only the folder above is created.
                                        string last = Path.GetFileName(entryName);
                                        if (!string.IsNullOrEmpty(last))
                                        {
                                            using (Stream stream = entry.Open())
                                            {
                                                using (MemoryStream ms = new MemoryStream())
                                                {
                                                    stream.CopyTo(ms);
                                                    byte[] bytes = ms.ToArray();
                                                    qDownloadPath = Path.Combine(resDownloadPath, entryName);
                                                    File.WriteAllBytes(qDownloadPath, bytes);
                                                }
                                            }
                                        }
                                    }

                                    //解压完，通过新建空文件zip文件md5的方式保存zip的md5,供二次校验下载
                                    File.Create(Path.Combine(zipResDownloadPath, resourceZip.zipMd5));
                                }
                              
                            }
                        }
                    }
                         
                }
                // Success is reported only after every qualifying zip has been downloaded and
                // unpacked; any exception on the way reports false instead.
                finishCallback(true);
            }
            catch (Exception ex)
            {
                Debug.LogError(TAG + "DownloadQuestion exception:" + ex.ToString());
                finishCallback(false);
            }
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // A trailing separator is added before the prefix test, so a sibling such as
            // "questions2" doesn't pass as inside "questions". The test compares the normalised
            // full paths using ordinal comparison.
            var basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                           + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }
    }
}
