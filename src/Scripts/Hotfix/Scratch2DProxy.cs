/*
 * Holds the state of one learning session and loads what it needs from WebAPI. The state covers
 * the chapter list, progress, the selected course and unit, homework, and a URL-keyed cache of
 * online exam media. WebAPI supplies unit progress, homework, subjects and course-template data,
 * and receives saved project drafts. The chapter helpers read ChaptersData and
 * CurrentLearningChapterId, and most request builders dereference SelectedUnit, so those must be
 * filled in first. The second half reports analytics: SensorsDataAPI events built in one shared
 * eventParams dictionary that each tracker clears before reuse, plus server learning events sent
 * through ScratchSendLearningEvent. Chapter tracking runs in order: TrackEnterUnit opens a unit
 * session, each TrackEnterChapter closes the previous chapter before opening the next, and
 * TrackLeaveUnit closes both.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using Scripts.Application;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Proxy in the framework's MVC layer, found through its Name constant. It can only be
    /// constructed after the AppProxy has been registered with the Facade.
    /// </summary>
    public class Scratch2DProxy : VeryProxy
    {
        public const string Name = "Scratch2DProxy";
        public float TimeInIde = 0;
        /// <summary>
        /// Built by InitCGSData and returned by GetCGSData; stays null until a template config has
        /// been received.
        /// </summary>
        private CGSData _CGSData;
        /// <summary>
        /// Online exam resources keyed by their URL. InitResCache fills it from ChaptersData, and
        /// ClearResCache disposes each entry before emptying it.
        /// </summary>
        public Dictionary<string, ScratchOnlineRes> ResCache = new Dictionary<string, ScratchOnlineRes>();
        /// <summary>
        /// Filled by InitSubobjectData; each call appends to it without clearing it first.
        /// </summary>
        private List<SubjectItem> SubjectItemList = new List<SubjectItem>();
        public CourseLevel SelectedCourse { get; set; }
        public UnitItemMoton SelectedUnit { get; set; }
        private AppProxy _appProxy;
        /// <summary>
        /// Both values are read from AppProxy on every access rather than cached, so they always
        /// follow AppProxy's current template and subject.
        /// </summary>
        public int CourseCategoryId => _appProxy!.GetLearningTemplate().courseCategoryId;
        public int SubjectId => _appProxy!.GetLearningSubjectId();
        public ChaptersData ChaptersData { get; }
        public LearningProgressData LearningProgressData { get; }
        public LastCommitHomeworkData LastCommitHomeworkData { get; set; }

        /// <summary>
        /// -1 means no chapter is selected. GetCurrentChapter then returns null unless some chapter
        /// really has id -1.
        /// </summary>
        public int CurrentLearningChapterId { get; set; }
        public ELearningType LearningType { get; set; }
        public EReviewType ReviewType { get; set; }
        public ScratchHomewrokInfo Homework { get; private set; }
        /// <summary>
        /// Reflects only the last GetHomework call, which resets Homework to null before it
        /// requests anything.
        /// </summary>
        public bool HasHomework => Homework != null;
        public bool IsPromptOpen{ get; set; }
        public bool InHomework { get; set; }
        /// <summary>
        /// Picks a quality index from 0 to 2. It is persisted through UtilityHelper under the
        /// "VideoQuality" key.
        /// </summary>
        public int VideoQuality
        {
            get
            {
                // Low-memory devices always read 1, whatever value is stored.
                if (DeviceInfo.LowMemoryDevice)
                    return 1; // 低内存设备只能用这个
                int ret = 0; // default
                if (UtilityHelper.HasKey("VideoQuality"))
                {
                    // A stored value outside 0..2 reads back as 0; for example, a stored 5 gives
                    // 0. The setter writes any value without checking, so the range is enforced
                    // only here on read.
                    ret = UtilityHelper.GetInt("VideoQuality");
                    if (ret > 2 || ret < 0)
                        ret = 0;
                }
                return ret;
            }
            set
            {
                UtilityHelper.SetInt("VideoQuality", value);
            }
        }
        /// <summary>
        /// The flag is stored inverted as an int: 0 means true and 1 means false. A missing key
        /// reads as false, so the -1 default below is never reached.
        /// </summary>
        public bool UseAVPro
        {
            get
            {
                if (PlayerPrefs.HasKey(PopupSettingsMediator.VideoPlayerKey))
                {
                    return PlayerPrefs.GetInt(PopupSettingsMediator.VideoPlayerKey, -1) == 0;
                }
                return false;
            }
            set
            {
                PlayerPrefs.SetInt(PopupSettingsMediator.VideoPlayerKey, value ? 0 : 1);
                // Saves immediately so the choice survives a restart without waiting for
                // PlayerPrefs' own flush.
                PlayerPrefs.Save();
            }
        }

        public override string ProxyName { get; } = Scratch2DProxy.Name;


        /// <summary>
        /// Sets defaults: no current chapter, normal learning type, no review. It also hooks this
        /// proxy into AppProxy's online-status reporting.
        /// </summary>
        public Scratch2DProxy()
        {
            ChaptersData = new ChaptersData();
            CurrentLearningChapterId = -1;
            LearningProgressData = new LearningProgressData();
            LearningType = ELearningType.NORMAL;
            ReviewType = EReviewType.NONE;
            // The cast yields null if no proxy named "AppProxy" is registered, and the next line
            // would then throw. Registration order therefore matters.
            _appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
            // AppProxy calls back into GetOnLineStatusExtention whenever it needs unit and chapter
            // details for its online status.
            _appProxy.getOnlineStatusExtentionFunc = GetOnLineStatusExtention;
            IsPromptOpen = false;
        }

        /// <summary>
        /// Rebuilds ResCache from the exam chapters in ChaptersData, so the chapters must be loaded
        /// first. Any old entries are disposed before the rebuild.
        /// </summary>
        public void InitResCache()
        {
            ClearResCache();
            foreach (ChapterItem chapter in ChaptersData.chapters)
            {
                // Only exam chapters contribute; video and project chapters add nothing here.
                if (chapter.info is ChapterItemExamInfo)
                {
                    ChapterItemExamInfo quizInfo = chapter.info as ChapterItemExamInfo;
                    if (quizInfo.questions != null)
                    {
                        foreach (ExamQuestion question in quizInfo.questions)
                        {
                            if (!string.IsNullOrEmpty(question.question.audioUrl))
                            {
                                // Keys are URLs, so a file used by several questions or options
                                // gets a single entry. The first use of a URL decides whether it
                                // is Audio or Image.
                                if (!ResCache.ContainsKey(question.question.audioUrl))
                                    ResCache.Add(question.question.audioUrl, new ScratchOnlineRes(ScratchOnlineResType.Audio, question.question.audioUrl));
                            }
                            if (!string.IsNullOrEmpty(question.question.picUrl))
                            {
                                if (!ResCache.ContainsKey(question.question.picUrl))
                                    ResCache.Add(question.question.picUrl, new ScratchOnlineRes(ScratchOnlineResType.Image, question.question.picUrl));
                            }
                            // The question's answer field is cached as an image URL.
                            if (!string.IsNullOrEmpty(question.question.answer))
                            {
                                if (!ResCache.ContainsKey(question.question.answer))
                                    ResCache.Add(question.question.answer, new ScratchOnlineRes(ScratchOnlineResType.Image, question.question.answer));
                            }
                            // Options are checked for audio and picture URLs only, each with the
                            // same duplicate check.
                            if (question.options != null)
                            {
                                foreach (QuestionOption option in question.options)
                                {
                                    if (!string.IsNullOrEmpty(option.audioUrl))
                                    {
                                        if (!ResCache.ContainsKey(option.audioUrl))
                                            ResCache.Add(option.audioUrl, new ScratchOnlineRes(ScratchOnlineResType.Audio, option.audioUrl));
                                    }
                                    if (!string.IsNullOrEmpty(option.picUrl))
                                    {
                                        if (!ResCache.ContainsKey(option.picUrl))
                                            ResCache.Add(option.picUrl, new ScratchOnlineRes(ScratchOnlineResType.Image, option.picUrl));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Each cached resource is disposed before the dictionary is cleared, so no entry is
        /// dropped without Dispose.
        /// </summary>
        public void ClearResCache()
        {
            foreach (var res in ResCache)
            {
                res.Value.Dispose();
            }
            ResCache.Clear();
        }
        /// <summary>
        /// Linear scan in list order; returns the first chapter with a matching id, or null when
        /// none matches.
        /// </summary>
        public ChapterItem GetChapterById(int chapterId)
        {
            foreach (ChapterItem chapter in ChaptersData.chapters)
            {
                if (chapter.id == chapterId)
                {
                    return chapter;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only when currentChapterId is the last chapter that is not hidden. Hidden
        /// chapters at the end are skipped. An empty list, or one where every chapter is hidden,
        /// gives false.
        /// </summary>
        public bool IsLastChapter(int currentChapterId)
        {
            // Scans backwards and decides on the first visible chapter it meets. For ids [1, 2,
            // 3(hidden)], IsLastChapter(2) is true.
            for (int i = ChaptersData.chapters.Count - 1; i >= 0 ; i--)
            {
                ChapterItem chapterItem = ChaptersData.chapters[i];
                if(chapterItem.hide) continue;
                return chapterItem.id == currentChapterId;
            }

            return false;
        }
        /// <summary>
        /// Returns the first visible unfinished chapter in list order. Only when every visible
        /// chapter is finished does it use currentChapterId, to pick the visible chapter after it,
        /// wrapping to the first visible chapter. It returns null for an empty list or one where
        /// every chapter is hidden.
        /// </summary>
        public ChapterItem GetNextChapter(int currentChapterId = 0)
        {
            // Progress takes priority: an earlier unfinished chapter wins even if it lies before
            // the current one.
            foreach (ChapterItem chapter in ChaptersData.chapters)
            {
                if (!chapter.hide && !LearningProgressData.IsFinished(chapter.id))
                {
                    return chapter;
                }
            }

            // Finds the current chapter's index. If the id is not found, currentIndex ends at
            // Count, and the wrap-around branch below handles it.
            int currentIndex = 0;
            for (; currentIndex < ChaptersData.chapters.Count; currentIndex++)
            {
                if (ChaptersData.chapters[currentIndex].id == currentChapterId)
                {
                    break;
                }
            }

            // Example with every chapter finished, ids [1, 2(hidden), 3] and current 1: index 0,
            // skip hidden index 1, return chapter 3. With current 3 there is no next chapter, so
            // it wraps to chapter 1.
            if (ChaptersData.chapters.Count > 0)
            {
                // 跳到没隐藏的节
                while (currentIndex+1 < ChaptersData.chapters.Count && ChaptersData.chapters[currentIndex+1].hide)
                {
                    currentIndex++;
                }
                // A next visible chapter exists after the current one.
                if (currentIndex+1 < ChaptersData.chapters.Count) 
                {
                    return ChaptersData.chapters[currentIndex+1];
                }

                // 最后一节都隐藏了，那就取第一个没隐藏的节
                foreach (ChapterItem chapter in ChaptersData.chapters)
                {
                    if (!chapter.hide)
                    {
                        return chapter;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Null when CurrentLearningChapterId matches no chapter, including the -1 default.
        /// </summary>
        public ChapterItem GetCurrentChapter()=>GetChapterById(CurrentLearningChapterId);

        /// <summary>
        /// Builds the progress-report body for the current chapter. SelectedUnit and a current
        /// chapter must both be set, because both are dereferenced without checks.
        /// </summary>
        public JsonData GetPostLearningProgressData(long userId)
        {
            var currentChapter = GetCurrentChapter();
            var jsonData = new JsonData();
            jsonData["userId"] = userId;
            jsonData["courseId"] = SelectedUnit.levelId;
            jsonData["unitId"] = SelectedUnit.unitId;
            jsonData["chapterId"] = currentChapter.id;
            jsonData["chapterType"] = currentChapter.itemType;
            jsonData["subjectId"] = SubjectId;
            jsonData["courseCategoryId"] = CourseCategoryId;
            jsonData["description"] = currentChapter.description;
            jsonData["classId"] = SelectedUnit.classId;
            return jsonData;
        }
        /// <summary>
        /// Builds the body for saving the current project file. It needs SelectedUnit and
        /// SelectedCourse set, and a current chapter whose info is ChapterItemProjectInfo. With any
        /// other info type, the `as` cast gives null and the first projectInfo access throws.
        /// </summary>
        public JsonData FillSaveFileDataBody(string url, string saveType, long userId)
        {
            var currentChapter = GetCurrentChapter();
            var jsonData = new JsonData();
            var projectInfo = (currentChapter.info as ChapterItemProjectInfo);
            jsonData["type"] = 0;
            // saveType is passed straight through; SaveChapterWorkAsync uses "DRAFT".
            jsonData["status"] = saveType;
            jsonData["userId"] = userId;
            jsonData["url"] = url;
            jsonData["courseId"] = SelectedUnit.levelId;
            jsonData["unitId"] = SelectedUnit.unitId;
            jsonData["projectId"] = projectInfo.id;
            jsonData["subjectId"] = SubjectId;
            jsonData["unitSequence"] = SelectedUnit.sequence;
            jsonData["courseLevel"] = SelectedCourse.sequence;
            jsonData["courseName"] = SelectedCourse.name;
            jsonData["unitName"] = SelectedUnit.name;
            jsonData["classId"] = SelectedUnit.classId;
            jsonData["projectName"] = projectInfo.name;
            jsonData["projectType"] = projectInfo.type;
            jsonData["projectVideoRecord"] = projectInfo.videoRecord;
            jsonData["keyboardType"] = projectInfo.keyboardType; 
            jsonData["language"] = projectInfo.language;
            return jsonData;
        }

        /// <summary>
        /// Percentage of completed chapters in the selected unit, using integer division. For 3 of
        /// 7 chapters: 300 / 7 = 42. totalChapter must be nonzero.
        /// </summary>
        public int GetLearningProgress()
        {
            return SelectedUnit.completeChapter*100 / SelectedUnit.totalChapter;
        }

        /// <summary>
        /// Fetches per-unit chapter counts for a course level and writes them into the matching
        /// units of courseLevel. GetLearningProgress later reads these fields.
        /// </summary>
        public async FSTask GetUnitProgress(long userId, CourseLevel courseLevel)
        {
            WebAPI webAPI = WebAPI.Instance;
            await webAPI.RequestCourseUnitDataAsync(userId, courseLevel.subjectId, courseLevel.id, CourseCategoryId);
            // On a request error the user sees a message box and the units keep their previous
            // counts.
            if (webAPI.errorCode != 0)
            {
                HotLog.Error("{0} {1}", ProxyName, webAPI.errorMsg);
                await UIModule.MsgBox(I18NEx.Str("Error"), I18NEx.Str("GetUnitProgressError"));
                return;
            }

            try
            {
                // Expects "data" to be an array of objects with id, completeChapter and
                // totalChapter. Any cast or lookup failure is caught below and shown to the user.
                JsonData data = webAPI.requestedData["data"];
                if (data != null)
                {
                    for (int i = 0; i < data.Count; i++)
                    {
                        var item = data[i];
                        var unitId = (int)item["id"];
                        var unit = courseLevel.GetUnitById(unitId);
                        // Server entries for units not present in courseLevel are ignored.
                        if(unit != null)
                        {
                            unit.completeChapter = (int)item["completeChapter"];
                            unit.totalChapter = (int)item["totalChapter"];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                HotLog.Error("{0} {1}", ProxyName, e.Message);
                await UIModule.MsgBox(I18NEx.Str("Error"), I18NEx.Str("GetUnitProgressError") + " " + e.Message);
            }
        }

        /// <summary>
        /// Loads the selected unit's homework into Homework. It is cleared first, so HasHomework is
        /// false after an error, an empty result, a failed parse, or a unit type that does not
        /// carry homework.
        /// </summary>
        public async FSTask GetHomework(long userId)
        {
            Homework = null;

            WebAPI webAPI = WebAPI.Instance;
            // Only STUDY and HOMEWORK units ask the server; for any other unit type Homework
            // simply stays null.
            if (SelectedUnit.unitType == (int)EUnitType.STUDY || SelectedUnit.unitType == (int)EUnitType.HOMEWORK)
            {
                //拉取回家作业
                await webAPI.RequestHomeworksByFilterAsync(userId, SelectedUnit.unitId);
                if (webAPI.errorCode != 0)
                {
                    HotLog.Error("{0} {1}", ProxyName, webAPI.errorMsg);
                    await UIModule.MsgBox(I18NEx.Str("Error"), I18NEx.Str("GetUnitHomeworkError"));
                    return;
                }

                try
                {
                    JsonData data = webAPI.requestedData["data"];
                    // Only the first element of the returned array is used; any further entries
                    // are ignored.
                    if (data != null && data.IsArray && data.Count > 0)
                    {
                        var item = new ScratchHomewrokInfo();
                        // Homework is assigned only when TryParse succeeds, so a malformed entry
                        // leaves it null.
                        if (item.TryParse(data[0]))
                        {
                            Homework = item;
                        }
                    }
                }
                catch (Exception e)
                {
                    HotLog.Error("{0} {1}", ProxyName, e.Message);
                    await UIModule.MsgBox(I18NEx.Str("Error"), I18NEx.Str("GetUnitProgressError") + " " + e.Message);
                    return;
                }
            }           
        }

        /// <summary>
        /// Maps the running platform to the OS label sent in ClientInfo. Windows and macOS share
        /// one label each for editor and player builds.
        /// </summary>
        public string GetOSStr()
        {
            switch (UnityEngine.Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    return "Mac";
                case RuntimePlatform.IPhonePlayer:
                    return "ipad";
                case RuntimePlatform.Android:
                    return "Android";
            }
            // Any other platform falls through to this literal string.
            return "unkown_system";
        }
        /// <summary>
        /// Callback registered with AppProxy in the constructor. It assembles the unit, client and
        /// current-chapter details for online status, or returns null when AppProxy or its learning
        /// unit is missing.
        /// </summary>
        public OnLineStatusExtention GetOnLineStatusExtention()
        {
            if (_appProxy == null)
                return null;
            
            OnLineStatusExtention result = new OnLineStatusExtention();
            var unit = _appProxy.GetLearningUnit();
            if (unit == null)
            {
                Debug.LogError("GetOnLineStatusExtention learningUnit is null");
                return null;
            }

            result.classId = unit.classId;
            result.course = unit.levelId;
            result.courseSequence = unit.courseLevel;
            result.status = 1;
            result.unit = unit.unitId;
            result.unitSequence = unit.sequence;
            ClientInfo clientInfo = new ClientInfo();
            clientInfo.appVersion = AppDefines.AppVersion.ToString();
            clientInfo.os = GetOSStr();
            result.clientInfo = clientInfo;
            // The chapter comes from this proxy's CurrentLearningChapterId, while the unit comes
            // from AppProxy's learning unit.
            var chapter = GetCurrentChapter();
            ChapterInfo chapterInfo = new ChapterInfo();
            if (chapter != null)
            {
                chapterInfo.chapterId = chapter.id;
                chapterInfo.chapterName = chapter.GetChapterName();
                chapterInfo.chapterSequence = chapter.sequence;
                // Stamped with the time of this call, not with the moment the chapter was entered.
                chapterInfo.chapterEnterTime = TimeUtil.GetTimestampMillisecond();
                chapterInfo.itemType = chapter.itemType;
                // When there is no current chapter, chapterInfos is never assigned and the result
                // carries unit and client data only.
                result.chapterInfos = new ChapterInfo[1] { chapterInfo};
            }
            return result;
        }

        /// <summary>
        /// Requests the course template for the fixed subject and template ids, builds a fresh
        /// CGSData from it, and loads the scores of its current learning level. It returns the
        /// resulting CGSData, which may be null.
        /// </summary>
        public async FSTask<CGSData> InitCGSData()
        {
            // The static ids are set before the request so that CGSData and the request see the
            // same values.
            CGSData.CGSSubjectID = 17;
            // The template id switches between two fixed values depending on WebAPI.IsTesting.
            CGSData.CGSTemplateID = WebAPI.IsTesting?952 : 1355;
            CourseTemplate templateCfg = await _appProxy.ReqeustTemplateConfig(_appProxy.UserId, CGSData.CGSSubjectID, CGSData.CGSTemplateID);
            if (templateCfg != null)
            {
                _CGSData = new CGSData(_appProxy);
                Debug.Log("InitCGSData:"+templateCfg.classId);
                _CGSData.InitCourseData(templateCfg);
                Debug.Log(templateCfg.classId);

                //初始化当前能力
                CourseLevel level = _CGSData.GetLearningLevel();
                if (null != level)
                {
                    // Scores are fetched only when the new data reports a current learning level;
                    // otherwise the level items keep whatever InitCourseData set.
                    List<CGSItemData> levelData = await _appProxy.GetCGSScore(_appProxy.UserId, level.id);
                    _CGSData.UpdateLevelItemDatas(level.id, levelData);
                }
            }
            else
            {
                Debug.LogFormat("{0} {1}", ProxyName,"templateCfg == null");
            }
            // If templateCfg was null, this returns whatever _CGSData already held, which is null
            // if no earlier call succeeded.
            return _CGSData;
        }

        /// <summary>
        /// Returns the cached CGSData without loading anything; call InitCGSData first. The logging
        /// only records whether it is null.
        /// </summary>
        public CGSData GetCGSData()
        {
            Debug.Log("GetCGSData"+_CGSData?.ToString());
            if (_CGSData == null)
            {
                Debug.Log("_CGSData == null");
            }
            return _CGSData;
        }

        /// <summary>
        /// Requests the user's subjects and appends one SubjectItem per entry in "data". On a
        /// request error it logs and returns with the list unchanged.
        /// </summary>
        public async FSTask InitSubobjectData()
        {
            var api = WebAPI.Instance;
            await api.RequestSubjectsDataAsync(_appProxy.UserId);
            if (api.errorCode != 0)
            {
                HotLog.Error(api.errorMsg);
                return;
            }
            try {
                JsonData dataBody = api.requestedData["data"];
                if (dataBody != null)
                {
                    Debug.Log("dataBody.cout = ====" + dataBody.Count);
                    for (int i = 0; i < dataBody.Count; i++)
                    {
                        // Appends without clearing, so calling this twice leaves each subject in
                        // the list twice.
                        SubjectItemList.Add(new SubjectItem(dataBody[i]));
                    }
                    Debug.Log(SubjectItemList[0].showName);
                }
            }
            catch (Exception e)
            {
                // Parse failures, including the first-item log on an empty array, are only logged
                // here; items added before the failure stay in the list.
                HotLog.Error("{0} {1}", ProxyName, e.Message);
            }
        }

        /// <summary>
        /// Saves the current project chapter as a draft when the Scratch IDE reports changes. It
        /// shows a waiting window, gets the sb3 bytes, uploads them to OSS, then posts the returned
        /// URL through PostHomework.
        /// </summary>
        public async FSTask SaveChapterWorkAsync()
        {
            var appProxy = (AppProxy)Facade.RetrieveProxy("AppProxy");
            var api = WebAPI.Instance;
            // A current chapter must exist; it is dereferenced on the next line.
            var currentChapter = GetCurrentChapter();
            // Only PROJECT chapters are saved; for other types, or an unchanged sb3, the method
            // does nothing and shows no window.
            if (currentChapter.itemType == TRACK_ITEM_TYPE_PROJECT)
            {
                var sb3changed = Scripts.Application.ScratchIDEProxy.Sb3Changed;
                if (sb3changed)
                {
                    Facade.ShowWindowAsync("PopupScratchWaiting.Scratch", new object[] { "Saving your work, please wait" }, true);
                    // The window opened above is hidden through HIDE_WAITING on every outcome
                    // below: success, post error, failed upload or empty data.
                    var data = await Scripts.Application.ScratchIDEProxy.GetSb3Data();
                    if (data != null && data.Length>0)
                    {
                        string sb3FileName = string.Format("{0}-{1}.sb3", appProxy.UserId,
                            VeryFS.Utilities.TimeSource.UnixTimeMilliseconds());
                        //先传oss, 获取到url
                        var uploadurl = await api.UploadToOss(appProxy.UserId, data, ".sb3",
                            "sb2", MultiCdnUpload.SceneId.Project);
                        // An empty URL counts as a failed upload, and nothing is posted.
                        if (!string.IsNullOrEmpty(uploadurl))
                        {
                            HotLog.Debug("{0} {1}", ProxyName, "SaveDraft sb3 success, url is " + uploadurl);
                            // The body is built by FillSaveFileDataBody, so the current chapter's
                            // info must be ChapterItemProjectInfo.
                            var dataBody = FillSaveFileDataBody( uploadurl,"DRAFT", appProxy.UserId);
                            await api.PostHomework(dataBody);
                            if (api.errorCode != 0)
                            {
                                HotLog.Error("{0} {1}", ProxyName,
                                    "SaveDraft Failed with errCode " + api.errorCode);
                                Facade.SendNotification("HIDE_WAITING");
                                return;
                            }
                            Facade.SendNotification("HIDE_WAITING");
                        }
                        else
                        {
                            HotLog.Error("{0} {1}", ProxyName,"SaveDraft sb3 failed, uploadurl is null");
                            Facade.SendNotification("HIDE_WAITING");
                        }
                    }
                    else
                    {
                        HotLog.Error("{0} {1}", ProxyName,"SaveDraft sb3Data invalid");
                        //保存失败
                        Facade.SendNotification("HIDE_WAITING");
                    }
                }
            }
        }

        #region 神策打点

        /// <summary>
        /// Starts a unit tracking session with a new 32-hex-digit id ("N" format has no hyphens)
        /// and sends the enter-unit learning event.
        /// </summary>
        public void TrackEnterUnit()
        {
            unitSessionId = Guid.NewGuid().ToString("N");
            nodeType = "UNIT";
            LearningEventEnterUnit();
        }

        /// <summary>
        /// Closes any open chapter session first, so each enter always has a matching leave. It
        /// then opens a new session for CurrentLearningChapterId and sends the Sensors enter_node
        /// event and the enter-chapter learning event.
        /// </summary>
        public void TrackEnterChapter()
        {
            TrackLeaveChapter();
            chapterSessionId = Guid.NewGuid().ToString("N");
            nodeType = "CHAPTER";
            trackChapterId = CurrentLearningChapterId;
            referNodeUrl = $"morton://{SelectedUnit.levelId}/{SelectedUnit.unitId}/{trackChapterId}/-1";
            JsonData path = new JsonData();
            path.SetJsonType(JsonType.Array);
            // The path lists visible chapters in order up to and including the current one, then
            // stops. If the current chapter is hidden or not in the list, every visible chapter is
            // listed.
            foreach (ChapterItem chapter in ChaptersData.chapters)
            {
                if(chapter.hide) continue;
                path.Add($"morton://{SelectedUnit.levelId}/{SelectedUnit.unitId}/{chapter.id}/-1");

                // itemType is only updated when the current chapter is found among the visible
                // ones; otherwise it keeps its previous value.
                if (chapter.id == trackChapterId)
                {
                    // EXAM and PROJECT are kept as they are; every other chapter type is tracked
                    // as VIDEO.
                    itemType = chapter.itemType switch
                    {
                        TRACK_ITEM_TYPE_EXAM => TRACK_ITEM_TYPE_EXAM,
                        TRACK_ITEM_TYPE_PROJECT => TRACK_ITEM_TYPE_PROJECT,
                        _ => TRACK_ITEM_TYPE_VIDEO
                    };
                    break;
                }
            }
            nodePath = path.ToJson();
            // The enter events must follow the state updates above, because
            // FillCommonLearningProperties reads the session id, chapter id, node path and item
            // type.
            TrackLearningProcess(false);
            LearningEventEnterChapter();
        }

        /// <summary>
        /// Sends the leave events only when a chapter session is open, then always resets to unit
        /// level with no chapter. Calling it twice sends events once.
        /// </summary>
        public void TrackLeaveChapter()
        {
            // A chapter id of 0 or less counts as no open chapter, so the -1 reset value never
            // triggers leave events.
            if (nodeType == "CHAPTER" && trackChapterId > 0)
            {
                LearningEventLeaveChapter();
                TrackLearningProcess(true);
            }
            chapterSessionId = "";
            nodeType = "UNIT";
            trackChapterId = -1;
        }

        /// <summary>
        /// Closes any open chapter, then clears the unit session id and node type. Later chapter
        /// tracking needs a new TrackEnterUnit.
        /// </summary>
        public void TrackLeaveUnit()
        {
            TrackLeaveChapter();
            unitSessionId = "";
            nodeType = "";
        }
        
        /// <summary>
        /// Sends enter_node or leave_node with the common and learning properties. Entering starts
        /// the "stayChapter" timer; leaving stops it and sends an extra element_click carrying the
        /// elapsed time.
        /// </summary>
        private void TrackLearningProcess(bool isLeave)
        {
            var appProxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
            Debug.Log("islLeave" + isLeave);
            // eventParams is shared by all trackers, so it is cleared before each new event.
            eventParams.Clear();
            appProxy.FillCommonTrackProperties(eventParams);
            FillCommonLearningProperties(eventParams, appProxy);
            eventParams["event_type"] = "LEARNING_PROCESS";
            eventParams["item_type"] = itemType;
            string trackname = isLeave ? "leave_node" : "enter_node";
            SensorsDataAPI.Track(trackname, eventParams);
            if (!isLeave)
                SensorsEventHelper.StartTimer("stayChapter");
            else
            {
                // The stop result is added to the same dictionary already used for leave_node, so
                // element_click carries those properties plus the two time fields.
                var stayTime = SensorsEventHelper.StopTimer("stayChapter");
                eventParams["staytime"] = stayTime;
                eventParams["modetime"] = stayTime;
                SensorsDataAPI.Track("element_click", eventParams);
            }

        }


        /// <summary>
        /// Sends a LEARNING_CONTENT event of the given name with the common and learning
        /// properties. Any custom parameters are serialized into a single JSON string under
        /// "param".
        /// </summary>
        public void TrackLearningContent(string actionType, JsonData customParams = null)
        {
            var appProxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
            eventParams.Clear();
            appProxy.FillCommonTrackProperties(eventParams);
            FillCommonLearningProperties(eventParams, appProxy);
            eventParams["event_type"] = "LEARNING_CONTENT";
            eventParams["item_type"] = itemType;
            if (customParams != null)
            {
                eventParams["param"] = customParams.ToJson();
            }
            Debug.Log($"TrackEvent:{actionType}{(eventParams.ContainsKey("param") ? "Data:" + eventParams["param"] : "")}");
            SensorsDataAPI.Track(actionType, eventParams);
        }
        /// <summary>
        /// String overload. The two key-point action names take a separate path that sends unit,
        /// chapter and chapter-type fields plus the parsed JSON fields through TrackCommonEvent.
        /// Every other name is sent as LEARNING_CONTENT with the raw string as "param".
        /// </summary>
        public void TrackLearningContent(string actionType, string customParams)
        {
            if (actionType == "u3d_tech_key_chapter_load" || actionType == "u3d_tech_key_point_chapter_error")
            {
                //打关键点专用的数据
                eventParams.Clear();
                eventParams["unitId"] = SelectedUnit.unitId;
                eventParams["chapterId"] = CurrentLearningChapterId;
                // Chapter type code from itemType: PROJECT gives 101, EXAM gives 102, anything
                // else 100. The same mapping is repeated in the tech-key trackers below.
                int chapterType = 100;
                if (itemType == TRACK_ITEM_TYPE_PROJECT)
                {
                    chapterType = 101;
                }
                else if (itemType == TRACK_ITEM_TYPE_EXAM)
                {
                    chapterType = 102;
                }
                eventParams["chapterType"] = chapterType;
                // customParams must be a JSON object; its keys are copied straight into
                // eventParams.
                var jdata = JsonMapper.ToObject(customParams);
                if (jdata != null)
                {
                    foreach (var key in jdata.Keys)
                    {
                        var value = jdata[key];
                        if (value != null)
                        {
                            // Only int and string values are copied; numbers of other kinds,
                            // booleans, arrays and objects are dropped.
                            if (value.IsInt)
                                eventParams[key] = (int)value;
                            else if (value.IsString)
                                eventParams[key] = (string)value;
                        }
                    }
                }
                // TrackCommonEvent adds its fields to this same dictionary and sets "param"
                // itself, replacing any "param" key taken from the JSON.
                TrackCommonEvent(actionType, eventParams);
            }
            else
            {
                var appProxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
                eventParams.Clear();
                appProxy.FillCommonTrackProperties(eventParams);
                FillCommonLearningProperties(eventParams, appProxy);
                eventParams["event_type"] = "LEARNING_CONTENT";
                eventParams["item_type"] = itemType;
                if (!String.IsNullOrEmpty(customParams))
                {
                    eventParams["param"] = customParams;
                }
                Debug.Log($"TrackEvent:{actionType}{(eventParams.ContainsKey("param") ? "Data:" + eventParams["param"] : "")}");
                SensorsDataAPI.Track(actionType, eventParams);
            }
        }
        
        /// <summary>
        /// Builds the same property set as TrackLearningContent in a new dictionary, leaving the
        /// shared eventParams untouched. Callers can keep it and send it later, for example through
        /// TrackSnapshot.
        /// </summary>
        public Dictionary<string, object> GenLearningContentParam()
        {
            var appProxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
            var eventParams = new Dictionary<string, object>();
            appProxy.FillCommonTrackProperties(eventParams);
            FillCommonLearningProperties(eventParams, appProxy);
            eventParams["event_type"] = "LEARNING_CONTENT";
            eventParams["item_type"] = itemType;
            return eventParams;
        }

        /// <summary>
        /// Adds the learning-context fields shared by the learning events. The unit fields use ?.,
        /// so a null SelectedUnit yields null values instead of throwing.
        /// </summary>
        private void FillCommonLearningProperties(Dictionary<string, object> properties, AppProxy appProxy)
        {
            properties["subject_id"] = SelectedUnit?.subjectId;
            // With a null SelectedUnit, ?. skips ToString as well, so class_id becomes null rather
            // than a string.
            properties["class_id"] = SelectedUnit?.classId.ToString();
            properties["course_id"] = SelectedUnit?.levelId;
            properties["unit_id"] = SelectedUnit?.unitId;
            properties["chapter_id"] = trackChapterId;                                      // 当前所在环节ID，页面级学习记录必填
            properties["sense_arrangement_id"] = -1;                                        // 六感编排ID
            properties["node_id"] = -1;                                                     // 六感编排节点 ID
            properties["scene_id"] = -1;                                                    // 六感编排场景ID
            properties["sense_type"] = "-";                                                 // 六感类型
            properties["node_session_id"] = "-";
            properties["chapter_session_id"] = chapterSessionId;
            properties["unit_session_id"] = unitSessionId;
            properties["node_type"] = nodeType;
            properties["refer_node_url"] = referNodeUrl;
            properties["node_path"] = nodePath;
            // "platform" is added only on mobile; desktop events carry no platform key from here.
            if (UnityEngine.Application.isMobilePlatform) properties["platform"] = "pad";
        }

        /// <summary>
        /// Returns an empty JsonData when the current chapter is missing or not an exam. The exam
        /// callers then send only their own fields.
        /// </summary>
        private JsonData FillExamCommonParam()
        {
            JsonData jsonData = new JsonData();
            var chapter = GetCurrentChapter();
            if (chapter != null && chapter.info is ChapterItemExamInfo)
            {
                ChapterItemExamInfo examInfo = chapter.info as ChapterItemExamInfo;
                jsonData["exam_id"] = examInfo.exam.id;
                jsonData["exam_name"] = examInfo.exam.name;
                jsonData["exam_type"] = examInfo.exam.type;
            }

            return jsonData;
        }
        /// <summary>
        /// Builds video progress parameters. length and time are passed through as given, and the
        /// video type is lowercased.
        /// </summary>
        public JsonData FillVideoCommonParam(ChapterItemVideoInfo videoInfo, int length, int time)
        {
            JsonData jsonData = new JsonData();
            jsonData["video_id"] = videoInfo.id;
            jsonData["video_length"] = length;
            jsonData["video_progress"] = time;
            jsonData["video_type"] = videoInfo.videoType.ToLower();

            return jsonData;
        }
        // 测验学习记录 
        public void TrackExamStart(string from)
        {
            JsonData customParams = FillExamCommonParam();
            // Adds the caller's "from" label to the exam id, name and type.
            customParams["from"] = from;
            TrackLearningContent("exam_start", customParams);
        }
        public void TrackExamNextQuestion(int questionId, int nextQuestionId, int questionSeq, bool isCheck)
        {
            JsonData customParams = FillExamCommonParam();
            customParams["question_id"] = questionId;
            customParams["next_question_id"] = nextQuestionId;
            customParams["question_sequence"] = questionSeq;
            // isCheck selects "answer" when moving on while viewing answers, and "normal"
            // otherwise.
            customParams["from"] = isCheck ? "answer":"normal";
            TrackLearningContent("next_exam", customParams);
        }
        public void TrackExamSubmit(int duration, int score, int right, int wrong)
        {
            JsonData customParams = FillExamCommonParam();
            customParams["duration"] = duration;
            customParams["score"] = score;
            customParams["right"] = right;
            customParams["wrong"] = wrong;
            TrackLearningContent("exam_submit", customParams);
        }
        
        //看答案按钮
        public void TrackExamStartCheck()
        {
            // Sent with no custom parameters, so the event carries no "param" key.
            TrackLearningContent("click_answer");
        }
        //退出看答案
        public void TrackExamFinishCheck(int duration)
        {
            JsonData customParams = FillExamCommonParam();
            customParams["duration"] = duration;
            TrackLearningContent("quit_answer", customParams);
        }
        public void TrackMinimize()
        {
            TrackLearningContent("mini");
        }
        public void TrackExitClassRoom()
        {
            TrackLearningContent("exit_classroom");
        }
        public void TrackClickTaskList()
        {
            TrackLearningContent("click_task_list");
        }
        public void TrackClickReturnClass()
        {
            TrackLearningContent("click_return_class");
        }
        public void TrackContackTeacher()
        {
            TrackLearningContent("contact_teacher");
        }
        
        /// <summary>
        /// Adds only "param" with the two URLs to the caller's dictionary, then sends it. All other
        /// properties must already be in evtParams; GenLearningContentParam produces such a set.
        /// </summary>
        public void TrackSnapshot(Dictionary<string, object> evtParams, string sb3url, string snapshoturl)
        {
            JsonData customParams = new JsonData();
            customParams["snap_shoot_url"] = snapshoturl;
            customParams["snap_shoot_sb3_url"] = sb3url;
            evtParams["param"] = customParams.ToJson();
            SensorsDataAPI.Track( "get_snap_shoot", evtParams);
        }

        /// <summary>
        /// The three tips trackers send the tips type; quit_tips also reports the duration passed
        /// in.
        /// </summary>
        public void TrackShowTips(string type)
        {
            JsonData customParams = new JsonData();
            customParams["tips_type"] = type;
            TrackLearningContent("show_tips", customParams);
        }

        public void TrackClickTips(string type)
        {
            JsonData customParams = new JsonData();
            customParams["tips_type"] = type;
            TrackLearningContent("click_tips", customParams);
        }

        public void TrackQuitTips(string type, int duration)
        {
            JsonData customParams = new JsonData();
            customParams["tips_type"] = type;
            customParams["expend_duration"] = duration;
            TrackLearningContent("quit_tips", customParams);
        }
        
        //程序分享学习上报埋点
        private JsonData FillCommonLearningEventData()
        {
            // Builds the common body for ScratchSendLearningEvent. SelectedUnit must be set,
            // because its fields are read without null checks.
            JsonData jsonData = new JsonData();
            // Every event gets a fresh id, even when the same data is sent twice.
            jsonData["eventId"] = Guid.NewGuid().ToString("N");
            jsonData["userId"] = _appProxy.UserId;
            jsonData["subjectId"] = SelectedUnit.subjectId;
            jsonData["classId"] = SelectedUnit.classId;
            jsonData["templateId"] = SelectedUnit.templateId;
            jsonData["lessonType"] = "class";
            jsonData["courseId"] = SelectedUnit.levelId;
            jsonData["level"] = SelectedUnit.courseLevel;
            jsonData["unitId"] = SelectedUnit.unitId;
            jsonData["sequence"] = SelectedUnit.sequence;
            jsonData["unitType"] = SelectedUnit.unitType;
            // Without a current chapter the chapter fields are filled with -1 and an empty type,
            // so the body always has the same keys.
            var currentChapter = GetCurrentChapter();
            if(currentChapter != null) {
                jsonData["partId"] = currentChapter.partId;
                jsonData["chapterId"] = currentChapter.id;
                jsonData["chapterType"] = currentChapter.itemType;
            }
            else {
                jsonData["partId"] = -1;
                jsonData["chapterId"] = -1;
                jsonData["chapterType"] = "";
            }
            // Stamped when the body is built, in milliseconds.
            jsonData["eventTime"] = TimeUtil.GetTimestampMillisecond();
            return jsonData;
        }

        /// <summary>
        /// JsonData overload: the event data is serialized into a JSON string under "eventData". A
        /// null eventData leaves the key out.
        /// </summary>
        private void SendLearningEvent(int eventCode, JsonData eventData)
        {
            var jsonData = FillCommonLearningEventData();
            jsonData["eventCode"] = eventCode;
            if(eventData != null) jsonData["eventData"] = eventData.ToJson();
            WebAPI.Instance.ScratchSendLearningEvent(jsonData);
        }
        /// <summary>
        /// String overload: a non-empty string is used as eventData as is. Null or empty leaves the
        /// key out, which is how the enter-chapter event is sent.
        /// </summary>
        public void SendLearningEvent(int eventCode, string eventData)
        {
            var jsonData = FillCommonLearningEventData();
            jsonData["eventCode"] = eventCode;
            if(!string.IsNullOrEmpty(eventData)) jsonData["eventData"] = eventData;
            WebAPI.Instance.ScratchSendLearningEvent(jsonData);
        }

        /// <summary>
        /// Sends the enter-unit learning event, with AppProxy's common tracking properties copied
        /// into JSON as its event data.
        /// </summary>
        private void LearningEventEnterUnit()
        {
            eventParams.Clear();
            _appProxy.FillCommonTrackProperties(eventParams);
            JsonData jsonData = new JsonData();
            // Only string, int, long, bool and double values are copied; null and values of any
            // other type are skipped, because JsonData has no setter for them here.
            foreach (var keyValuePair in eventParams)
            {
                if (keyValuePair.Value is string)
                {
                    jsonData[keyValuePair.Key] = (string)keyValuePair.Value;
                }
                else if (keyValuePair.Value is int)
                {
                    jsonData[keyValuePair.Key] = (int)keyValuePair.Value;
                }
                else if (keyValuePair.Value is long)
                {
                    jsonData[keyValuePair.Key] = (long)keyValuePair.Value;
                }
                else if (keyValuePair.Value is bool)
                {
                    jsonData[keyValuePair.Key] = (bool)keyValuePair.Value;
                }
                else if (keyValuePair.Value is double)
                {
                    jsonData[keyValuePair.Key] = (double)keyValuePair.Value;
                }
            }
            SendLearningEvent(LEARNING_EVENT_ENTER_UNIT, jsonData);
        }
        
        /// <summary>
        /// Set when a chapter is entered; LearningEventLeaveChapter measures from it.
        /// </summary>
        private float enterChapterTime = 0;

        private void LearningEventEnterChapter()
        {
            // realtimeSinceStartup keeps counting while the game is paused or time is scaled, so
            // the measured stay includes those periods.
            enterChapterTime = UnityEngine.Time.realtimeSinceStartup;
            SendLearningEvent(LEARNING_EVENT_ENTER_CHAPTER, (string)null);
        }
        private void LearningEventLeaveChapter()
        {
            JsonData jsonData = new JsonData();
            // Elapsed seconds converted to whole milliseconds; entering at 12.5 s and leaving at
            // 47.25 s gives 34750.
            jsonData["costTime"] = (int) ((UnityEngine.Time.realtimeSinceStartup - enterChapterTime) * 1000);
            SendLearningEvent(LEARNING_EVENT_LEAVE_CHAPTER, jsonData);
        }
        /// <summary>
        /// 内容完成
        /// </summary>
        public void LearningEventFinishChapter()
        {
            JsonData jsonData = new JsonData();
            jsonData["mode"] = 1;
            SendLearningEvent(LEARNING_EVENT_FINISH_CHAPTER, jsonData);
        }
        
        /// <summary>
        /// Reports a run snapshot with fixed action and mode labels.
        /// </summary>
        public void LearningEventSnapshot()
        {
            JsonData jsonData = new JsonData();
            jsonData["action"] = "run";
            jsonData["challenge_mode_type"] = "ide";
            SendLearningEvent(LEARNING_EVENT_SNAPSHOT, jsonData);
        }
        #endregion

        #region 埋点proj相关
        /// <summary>
        /// Stops the "Challengetime" timer, which is not started in this class, and sends the
        /// result and duration as element_show. The ?. lets a missing AppProxy skip the common
        /// properties instead of throwing.
        /// </summary>
        public void TrackChallenge(bool isFinish)
        {
            var appProxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
            eventParams.Clear();
            eventParams["result"] = isFinish ? "finish": "fail";
            var time = SensorsEventHelper.StopTimer("Challengetime");
            eventParams["duration"] = time;
            appProxy?.FillCommonTrackProperties(eventParams);
            SensorsDataAPI.Track("element_show", eventParams);
            HotLog.Info("time======="+time);
        }
        

        /// <summary>
        /// 通用事件
        /// </summary>
        /// <param name="eventName">事件ID</param>
        /// <param name="param">额外参数</param>
        public void TrackCommonEvent(string eventName, Dictionary<string, object> param = null)
        {
            // Unlike TrackChallenge, this dereferences appProxy directly, so AppProxy must be
            // registered.
            var appProxy = Facade.RetrieveProxy(AppProxy.Name) as AppProxy;
            // A null param gets a new dictionary. A non-null param is changed in place, which for
            // most callers is the shared eventParams.
            if (param == null)
            {
                param = new Dictionary<string, object>();
            }
            appProxy.FillCommonTrackProperties(param);
            if (UnityEngine.Application.isMobilePlatform) param["platform"] = "pad";
            // Always overwrites "param" with the device details, replacing any value the caller
            // set under that key.
            param["param"] = DeviceInfo.DetailInfo;
            SensorsDataAPI.Track(eventName, param);
        }

        /// <summary>
        /// 埋点-登录
        /// </summary>
        public void TrackAppStartUp()
        {
            TrackCommonEvent("u3d_app_start_up");
        }
        /// <summary>
        /// 埋点-登录-登录页面展示
        /// </summary>
        public void TrackLoginPageShow()
        {
            TrackCommonEvent("u3d_login_page_show");
        }

        /// <summary>
        /// 登录点击
        /// </summary>
        public void TrackLoginButtonClick(LoginType type)
        {
            // Reuses the shared dictionary; TrackCommonEvent then adds its common fields to this
            // same instance.
            eventParams.Clear();
            eventParams["loginType"] = type.ToString();
            TrackCommonEvent("u3d_login_button_click", eventParams);
        }
        
        public void TrackLoginSuccess(LoginType type)
        {
            eventParams.Clear();
            eventParams["loginType"] = type.ToString();
            TrackCommonEvent("u3d_login_success", eventParams);
        }
        
        /// <summary>
        /// 进入首页
        /// </summary>
        public void TrackHomePageShow()
        {
            TrackCommonEvent("u3d_homePage_show");
        }

        /// <summary>
        /// 主线课程点击
        /// </summary>
        public void TrackHomePageMajorClick()
        {
            TrackCommonEvent("u3d_homePage_major_click");
        }

        /// <summary>
        /// 挑战点击
        /// </summary>
        public void TrackHomePagePVEClick()
        {
            TrackCommonEvent("u3d_homePage_pve_click");
        }
        
        /// <summary>
        /// 进入课程地图
        /// </summary>
        public void TrackMajorShow()
        {
            TrackCommonEvent("u3d_major_show");
        }

        /// <summary>
        /// 课程节点点击
        /// </summary>
        public void TrackMajorUnitClick(int unitId)
        {
            eventParams.Clear();
            eventParams["unitId"] = unitId;
            TrackCommonEvent("u3d_major_unit_click", eventParams);
        }

        /// <summary>
        /// 上课页面加载完成
        /// </summary>
        public void TrackClassLoadingSuccess(int unitId)
        {
            eventParams.Clear();
            eventParams["unitId"] = unitId;
            TrackCommonEvent("u3d_class_loading_success", eventParams);
        }

        /// <summary>
        /// 节内容关键点环节初始化
        /// </summary>
        public void TrackTechKeyChapterLoad(int errorCode = 10000, string errorInfo = "", string url = "")
        {
            // Defaults of 10000 and empty strings apply when no error details are passed. The
            // fields match those built by the key-point path of TrackLearningContent.
            eventParams.Clear();
            eventParams["unitId"] = SelectedUnit.unitId;
            eventParams["chapterId"] = CurrentLearningChapterId;
            int chapterType = 100;
            if (itemType == TRACK_ITEM_TYPE_PROJECT)
            {
                chapterType = 101;
            }
            else if (itemType == TRACK_ITEM_TYPE_EXAM)
            {
                chapterType = 102;
            }
            eventParams["chapterType"] = chapterType;
            eventParams["errorCode"] = errorCode;
            eventParams["errorInfo"] = errorInfo;
            eventParams["url"] = url;
            TrackCommonEvent("u3d_tech_key_chapter_load", eventParams);
        }

        /// <summary>
        /// 课程节点关键点环节展示
        /// </summary>
        public void TrackTechKeyChapterEnter()
        {
            eventParams.Clear();
            eventParams["unitId"] = SelectedUnit.unitId;
            eventParams["chapterId"] = CurrentLearningChapterId;
            int chapterType = 100;
            if (itemType == TRACK_ITEM_TYPE_PROJECT)
            {
                chapterType = 101;
            }
            else if (itemType == TRACK_ITEM_TYPE_EXAM)
            {
                chapterType = 102;
            }
            eventParams["chapterType"] = chapterType;
            TrackCommonEvent("u3d_tech_key_chapter_enter", eventParams);
        }

        /// <summary>
        /// 节内容关键点问题（内容加载失败等）
        /// </summary>
        /// <param name="errorCode">错误码</param>
        /// <param name="errorInfo">详细信息</param>
        /// <param name="url">问题的url</param>
        public void TrackTechKeyPointChapterError(int errorCode = 10000, string errorInfo = "", string url = "")
        {
            eventParams.Clear();
            eventParams["unitId"] = SelectedUnit.unitId;
            eventParams["chapterId"] = CurrentLearningChapterId;
            int chapterType = 100;
            if (itemType == TRACK_ITEM_TYPE_PROJECT)
            {
                chapterType = 101;
            }
            else if (itemType == TRACK_ITEM_TYPE_EXAM)
            {
                chapterType = 102;
            }
            eventParams["chapterType"] = chapterType;
            eventParams["errorCode"] = errorCode;
            eventParams["errorInfo"] = errorInfo;
            eventParams["url"] = url;
            TrackCommonEvent("u3d_tech_key_point_chapter_error", eventParams);
        }
        /// <summary>
        /// 课中作业点击提交
        /// </summary>
        public void TrackTechClassHomeworkSubmitClick()
        {
            eventParams.Clear();
            eventParams["unitId"] = SelectedUnit.unitId;
            eventParams["chapterId"] = CurrentLearningChapterId;
            int chapterType = 100;
            if (itemType == TRACK_ITEM_TYPE_PROJECT)
            {
                chapterType = 101;
            }
            else if (itemType == TRACK_ITEM_TYPE_EXAM)
            {
                chapterType = 102;
            }
            eventParams["chapterType"] = chapterType;
            TrackCommonEvent("u3d_tech_class_homework_submit_click", eventParams);
        }

        /// <summary>
        /// 课中作业成功提交
        /// </summary>
        /// <param name="submitInterval">提交用时</param>
        public void TrackTechClassHomeworkSubmitSuccess(int submitInterval)
        {
            eventParams.Clear();
            eventParams["unitId"] = SelectedUnit.unitId;
            eventParams["chapterId"] = CurrentLearningChapterId;
            int chapterType = 100;
            if (itemType == TRACK_ITEM_TYPE_PROJECT)
            {
                chapterType = 101;
            }
            else if (itemType == TRACK_ITEM_TYPE_EXAM)
            {
                chapterType = 102;
            }
            eventParams["chapterType"] = chapterType;
            eventParams["submitInterval"] = submitInterval;
            TrackCommonEvent("u3d_tech_class_homework_submit_success", eventParams);
        }
        #endregion
        /// <summary>
        /// Item type labels used by chapter tracking; chapter types other than EXAM and PROJECT are
        /// reported as VIDEO.
        /// </summary>
        private const string TRACK_ITEM_TYPE_VIDEO = "VIDEO";
        private const string TRACK_ITEM_TYPE_EXAM = "EXAM";
        private const string TRACK_ITEM_TYPE_PROJECT = "PROJECT";
        
        /// <summary>
        /// Shared scratch dictionary for Sensors events. Each tracker clears it before filling it,
        /// so its contents are only valid until the next tracking call.
        /// </summary>
        private Dictionary<string, object> eventParams = new Dictionary<string, object>();
        private string unitSessionId = "";
        private string chapterSessionId = "";
        /// <summary>
        /// Id of the chapter in the open tracking session; -1 means none, and TrackLeaveChapter
        /// only reports when it is positive.
        /// </summary>
        private int trackChapterId = -1;


        /// <summary>
        /// "UNIT", "CHAPTER" or empty, set by the enter and leave trackers; TrackLeaveChapter
        /// checks for "CHAPTER".
        /// </summary>
        private string nodeType = "";
        private string referNodeUrl = "";
        private string nodePath = "";
        /// <summary>
        /// Set by TrackEnterChapter and kept between chapters, so it still holds the last tracked
        /// type after a leave.
        /// </summary>
        private string itemType = TRACK_ITEM_TYPE_VIDEO;


        #region 学习上报事件
        /// <summary>
        /// eventCode values sent with SendLearningEvent, one per learning event method above.
        /// </summary>
        private const int LEARNING_EVENT_ENTER_UNIT = 1099;
        private const int LEARNING_EVENT_ENTER_CHAPTER = 10001;                  
        private const int LEARNING_EVENT_LEAVE_CHAPTER = 10002;           
        private const int LEARNING_EVENT_FINISH_CHAPTER = 10003;
        private const int LEARNING_EVENT_SNAPSHOT = 10008;

        #endregion

    }
}
