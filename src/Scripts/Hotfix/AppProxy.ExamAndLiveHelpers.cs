using System;
using System.IO;
using System.IO.Compression;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Exam paper and unit requests through WebAPI, the live course's unit download helpers, the
    /// local store and the live question cache.
    /// </summary>
    public partial class AppProxy
    {
        /// <summary>The id under which the app registers with the course player.</summary>
        public const string FirstPartyID = "AppProxy";

        /// <summary>The group under which the app registers with the course player.</summary>
        public const string FirstPartyGroup = "FirstParty";

        private AppLocalStorageUtil _appLocalStorageUtil;

        /// <summary>The app's local store of text records.</summary>
        public AppLocalStorageUtil mAppLocalStorageUtil => _appLocalStorageUtil ??= new AppLocalStorageUtil();

        #region exam requests

        /// <summary>The user's exam papers of a subject and type ("" for every type): the whole answer (code, data.records).</summary>
        public async FSTask<JsonData> GetExamPaperList(int subjectId, string paperType)
        {
            var api = WebAPI.Instance;
            await api.GetAllExamPapaers(UserId, subjectId, paperType ?? "");
            return api.requestedData;
        }

        /// <summary>The user's answer record of a paper (id, costTime, answerInfo), or null.</summary>
        public async FSTask<JsonData> GetExamPaperAnswerInfo1(int paperId)
        {
            var api = WebAPI.Instance;
            await api.LoadPaperUserExamAnswerInfo(UserId, paperId);
            if (api.errorCode != 0 || api.requestedData == null || !api.requestedData.ContainsKey("data"))
            {
                return null;
            }
            return api.requestedData["data"];
        }

        /// <summary>The OJ code answer (data), or null.</summary>
        public async FSTask<JsonData> GetExamOJCode()
        {
            var api = WebAPI.Instance;
            await api.GetOJCode();
            return api.errorCode == 0 ? api.requestedData : null;
        }

        /// <summary>The whole answer (code, data) of an exam unit's item detail.</summary>
        public async FSTask<JsonData> GetExamUnitItemDetail1(int subjectId, int unitId, int categoryId)
        {
            var api = WebAPI.Instance;
            await api.GetExamUnitItemDetail(UserId, subjectId, unitId, categoryId);
            return api.requestedData;
        }

        /// <summary>
        /// The whole answer (code, data) of a unit's item detail; an empty object when nothing
        /// came. The level is not part of the request.
        /// </summary>
        public async FSTask<JsonData> GetUnitItemDetail1(int subjectId, int templateId, int levelId, int unitId, int categoryId)
        {
            var api = WebAPI.Instance;
            await api.RequestUnitData(UserId, subjectId, categoryId, templateId, unitId);
            if (api.requestedData != null && api.requestedData.IsObject)
            {
                return api.requestedData;
            }
            var empty = new JsonData();
            empty.SetJsonType(JsonType.Object);
            return empty;
        }

        #endregion

        #region live course resources

        /// <summary>True when the unit's files named by the manifest are all on this device.</summary>
        public bool DownloadCheckResourceIntegrity(int subjectId, int templateId, int levelId, int unitId, string fileManifestJson)
        {
            return MortonCentralManage.Instance.CheckIntegrity(subjectId, unitId, fileManifestJson);
        }

        /// <summary>Unpacks every zip in the unit folder into that folder.</summary>
        public void DecompressLocalResource(string unitRootFolder)
        {
            if (string.IsNullOrEmpty(unitRootFolder) || !Directory.Exists(unitRootFolder))
            {
                return;
            }
            foreach (var zip in Directory.GetFiles(unitRootFolder, "*.zip"))
            {
                try
                {
                    ZipFile.ExtractToDirectory(zip, unitRootFolder, true);
                }
                catch (Exception e)
                {
                    Debug.LogError($"[LiveRoom] DecompressLocalResource {zip}: {e.Message}");
                }
            }
        }

        /// <summary>Shows a unit download's progress in its popup.</summary>
        public void OnDownloadCourseProgress(DownloadProgWindowMorton popup, float downloadProgress, int fileCount, int totalFileCount, float extractRate, bool isExtracting)
        {
            popup?.SetProgress(downloadProgress, fileCount, totalFileCount, extractRate, isExtracting);
        }

        #endregion

        #region live questions

        /// <summary>
        /// The current question from the local store (written by <see cref="RequestQuestionData"/>);
        /// REQUEST_QUESTION_DETAIL goes out with the grade when one is stored, with null otherwise.
        /// </summary>
        public FSTask RequestQuestionDataV2(long _userId, string _scene, int _unitId, int _subjectId, int _templateId, int _classId, int _levelSequence, int _unitSequence, int _liveType, int _courseCategoryId)
        {
            string stored = mAppLocalStorageUtil.ReadData(InternalStoragePath.QUESTION, "QuestionInfo");
            if (string.IsNullOrEmpty(stored))
            {
                Facade.SendNotification(LiveRoomCommandName.REQUEST_QUESTION_DETAIL, null);
            }
            else
            {
                float grade = CurLiveClassInfo != null ? CurLiveClassInfo.gradeId : 0;
                Facade.SendNotification(LiveRoomCommandName.REQUEST_QUESTION_DETAIL, grade);
            }
            return FSTask.CompletedTask;
        }

        /// <summary>
        /// Called when fresh question data has come and been stored. What it sends back is not
        /// known here, so it only notes the refresh in the log.
        /// </summary>
        public void BackGarvirixAudioDataSend()
        {
            Debug.Log("[LiveRoom] question data refreshed");
        }

        /// <summary>
        /// Takes the unit-unlock answer: the entry of the lesson kept after the live class
        /// ("extendedLessonId" or "id") gives its card status, and a LOCKED card locks it.
        /// </summary>
        private FSTask _requestUnitUnlockInfoSuccess(JsonData unlockInfo, JsonData dayStart, JsonData classId)
        {
            JsonData list = unlockInfo;
            if (list != null && list.IsObject && list.ContainsKey("list"))
            {
                list = list["list"];
            }
            var lesson = m_LiveOverGoBtcLessonData;
            if (list == null || !list.IsArray || lesson == null)
            {
                return FSTask.CompletedTask;
            }
            for (int i = 0; i < list.Count; i++)
            {
                JsonData item = list[i];
                int id = item.ContainsKey("extendedLessonId") ? item.ReadInt("extendedLessonId", 0) : item.ReadInt("id", 0);
                if (id != lesson.id)
                {
                    continue;
                }
                lesson.cardStatus = item.ReadString("cardStatus", lesson.cardStatus);
                m_BtcCourseLocked = string.Equals(lesson.cardStatus, LessonData.STATUS_LOCKED, StringComparison.OrdinalIgnoreCase);
                break;
            }
            Debug.Log($"[LiveRoom] unit unlock info: class {classId}, day {dayStart}, locked {m_BtcCourseLocked}");
            return FSTask.CompletedTask;
        }

        #endregion
    }
}
