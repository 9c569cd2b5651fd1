/*
 * Declares the learning-session contract the player uses. It covers course and chapter state,
 * event reporting, scene locks, entering and leaving questions and exams, homework and file
 * transfer, cached state and drafts, and leave-learning timing. Uploads, downloads, homework,
 * drafts and treasure box data return FSTask values, while reporting and cache writes are plain
 * calls. The OnEnter/OnLeave pairs bracket a question, scratch exam, quick QA or multi-question
 * level, and the callbacks passed on entry are how the caller hears of an abort or exit.
 */
using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player
{
    public interface ILearningProxy
    {
        int UnitId { get; }
        int ChapterId { get; set; }
        int CurrentNodeId { get; }
        Scripts.Hotfix.UserOrderGrade UserOrderGrade { get; set; }
        Scripts.Hotfix.MortonUnitChapter ChapterData { get; set; }
        Scripts.Hotfix.UnitLearningInfo UnitLearningInfo { get; }
        Scripts.Hotfix.ChapterLearningProcess ChapterLearningProcess { get; }
        IActionObject ActionObject { get; }
        int UnitFinish { get; set; }
        bool CourseCompleted { get; set; }

        bool GetSceneLockInfo(string sceneId);
        void SetSceneUnlock(string sceneId);
        int GetCacheSceneId();
        /// <summary>
        /// Only the event data is required; flush defaults to false and overrideCommonData to null.
        /// </summary>
        void ReportLearningEvent(JsonData eventData, bool flush = false, Action<JsonData> overrideCommonData = null);
        void ChangeActionObject(IActionObject actionObject, bool resetLast = false);
        void TrackEvent(int elementId, string elementType, bool isEnter, bool isInnerScene = true);
        bool SendActionObjectEndEvent(bool forceEnd = false);

        /// <summary>
        /// Only fileExt and fileData are required; both callbacks default to null and fileName
        /// defaults to an empty string.
        /// </summary>
        FSTask<string> UploadFile(string fileExt, byte[] fileData, Action<string> progressCallback = null,
            Action<string> failCallback = null, string fileName = "");

        FSTask<byte[]> DownloadFile(string fileName);
        FSTask<MortonHomework> RequestHomework(int homeworkId);

        FSTask<bool> CommitHomework(int homeworkId, string answer, string questionType, JsonData customInfo,
            int questionId, int chaptedId);

        void OnEnterScene(int nodeId, int sceneId);
        void OnEnterCalculus(string calculusKey, int calculusId, int calculusDifficulty);
        void OnEnterQuestion(Question question, Action abortCallback, Action finishCallback = null);
        void OnLeaveQuestion();
        void OnEnterScratchExam(Examination examination, Question[] questions, Action<ScratchExamStat> exitCallback);
        void OnLeaveScratchExam();
        void OnEnterQuickQA(Examination examination, Question[] questions, Action abortCallback, Action exitCallback);
        void OnLeaveQuickQA();
        void OnEnterMultiQLevel(Examination examination, Question[] questions, Action abortCallback, Action exitCallback);
        void OnLeaveMultiQLevel();
        void OnCompleteCourse();
        void SendChapterEnd(bool finish, bool shutDown = false);
        void VisitLockedLongestPath(List<Config.CourseNode> visitList, bool excludeHideNode = false);
        void WriteCacheState(string key, JsonData currentState);
        JsonData ReadCacheState(string key);
        void WriteCacheFile(string fileName, byte[] fileData);
        byte[] ReadCacheFile(string fileName);
        FSTask<JsonData> GetDraft(int sourceId, bool useCache = true);
        void SaveDraft(int sourceId, JsonData draftData);
        /// <summary>
        /// chapterId and nodeId default to -1 when the caller omits them.
        /// </summary>
        Dictionary<string, object> GetPerformanceAnalysis(string nodeType, int chapterId = -1, int nodeId = -1);
        void RecordPerformance();
        void SendBeginLeaveLearning(string backgroundType);
        /// <summary>
        /// Unlike SendBeginLeaveLearning, this takes the cost in seconds and the begin time, so the
        /// caller measures the interval.
        /// </summary>
        void SendLeaveLearning(string backgroundType, int costSec, long beginTime);
        void SaveUnitLearningInfo(int flag = -1, bool fromShareNode = false);
        bool IsActionObjectCustomScratchType();
        FSTask<Scripts.Hotfix.TreasureBoxData> GetTreasureBoxData(string keyName, string businessKey);
    }
}
