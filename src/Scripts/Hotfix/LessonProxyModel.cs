/*
 * Central lesson-screen state: the selected subject, course-category and direction indexes,
 * navigation context, and several in-memory caches keyed by composite strings or ids.
 * CurrentSubject and CurrentSubjectCCData resolve the indexes against the SubjectsModel child and
 * return null for any out-of-range index; the builder methods read through them. The constructor
 * registers three child models that Get<T> retrieves later, and the helper methods assemble
 * request bodies as LitJson objects. The unit-data and gold-reward caches keep only the latest
 * entry per key.
 */
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    //课程proxy数据
    public class LessonProxyModel : Model
    {
        public int subjectIndex = 0;
        public int fromCCDataIndex = 0;
        public int ccDataIndex = 0;
        public int ccDirectionIndex = 0;

        public int globalRecommendSubjectIndex = -1;
        public int globlRecommendCCDataIndex = -1;
        public int globlRecommendCCDirectionIndex = 0;

        /// <summary>
        /// Only raised here, by ClearLessonIndex; nothing in this class lowers it or resets the
        /// index fields.
        /// </summary>
        public bool indexDirty = false;

        public JumpToLessonContext jumpContext = null;             //带入课程的上下文(在跳转课程界面前填充,在课程界面内部使用，跳转完成前不用清除)

        public LocationUnitData locationUnit = null;
        public UnitItemMoton learningUnit = null;              //让章节知道当前是要学习哪个章节

        private Dictionary<string, LessonLevelUnitData> memoryUnitDataMap = new Dictionary<string, LessonLevelUnitData>();

        public LessonDataCache lessonDataCache =  new LessonDataCache();

        /// <summary>
        /// Returns null when no progress has been stored for the unit. Entries come only from
        /// SetUnitChapterProgress, which overwrites any earlier value for the same id.
        /// </summary>
        public UnitLearningProgress GetUnitChapterProgress(int unitId)
        {
            if(unitChapterProgress.TryGetValue(unitId, out var progress))
            {
                return progress;
            }
            return null;
        }
        public void SetUnitChapterProgress(int unitId, UnitLearningProgress progress)
        {
            unitChapterProgress[unitId] = progress;
        }

        public Dictionary<string, LiveRequestRecord> liveRequestTimeDic = new Dictionary<string, LiveRequestRecord>();

        public int lastCaptureScreenNodeId = 0;   //最后一次截屏过滤key

        /// <summary>
        /// Declared after the methods that use it, but as a field initializer it is created before
        /// the constructor body runs.
        /// </summary>
        private Dictionary<int, UnitLearningProgress> unitChapterProgress = new Dictionary<int, UnitLearningProgress>();

        public bool isEnteringMorton = false;

        public LiveCourseInfo keepLearnAILiveInfo = null;
        public LiveCourseInfo replayKeepLearnAILiveInfo = null;
        public bool replayKeepLearnIsRegularClassLive = false;
        public bool delayInitRongCloud = false;

        public ClassData classData = new ClassData();

        /// <summary>
        /// Registers the child models that Get&lt;T&gt; returns later; GetServiceLive relies on the
        /// LessonRelatedLiveModel added here. SubjectsModel is not added here, and CurrentSubject
        /// tolerates its absence through the null-conditional lookup.
        /// </summary>
        public LessonProxyModel() 
        {
            Add(new LessonChapters());
            Add(new RelatedExtendCourseModel());
            Add(new LessonRelatedLiveModel());
        }


        public LessonSubject CurrentSubject
        {
            get
            {
                LessonSubject[] subjects = Get<SubjectsModel>()?.subjects;
                // Example: with three subjects, a subjectIndex of 3 or -1 returns null rather than
                // throwing.
                if (subjects != null && subjectIndex >= 0 &&  subjectIndex < subjects.Length)
                {
                    return subjects[subjectIndex];
                }
                else
                {
                    return null;
                }
            }
        }

        public SubjectCCData CurrentSubjectCCData
        {
            get
            {
                LessonSubject subject = CurrentSubject;
                // Returns null when no subject is selected or when ccDataIndex falls outside 0 to
                // ccDatas.Length - 1.
                if (subject != null && ccDataIndex >= 0 && ccDataIndex < subject.ccDatas.Length)
                {
                    return subject.ccDatas[ccDataIndex];
                }
                else
                {
                    return null;
                }
            }
        }

        public MistakeLatestInfo BuildCurrentMistakeRequestInfo()
        {
            SubjectCCData subjectCCData = CurrentSubjectCCData;
            // Only the first direction of the current course-category entry is used; an empty
            // direction list gives null.
            if (subjectCCData != null && subjectCCData.directionList.Length != 0)
            {
                SubjectCDDataDirection direction = subjectCCData.directionList[0];
                return new MistakeLatestInfo()
                {
                    courseCategoryId = direction.courseCategoryId,
                    subjectId = direction.subjectId
                };
            }
            return null;
        }

        /// <summary>
        /// Prefers the homework red-dot target when it is newer than the user's last click.
        /// Otherwise it falls back to the first direction of the current course-category entry.
        /// </summary>
        public UnitItemMoton BuildFromHomeworkReddot()
        {
            HomeworkReddot reddot = CurrentSubject != null ? CurrentSubject.homeworkReddot : null;
            AppProxy appProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            long click_time = CurrentSubject != null ? CurrentSubject.GetHomeworkClickTime(appProxy.UserId) : 0;
            // The red dot is used only when its subjectId is positive and its finishTime exceeds
            // the click time times 1000. Example: a click_time of 1,500 becomes 1,500,000, so a
            // finishTime of 1,600,000 selects the red dot.
            if (reddot != null && reddot.subjectId > 0 && (reddot.finishTime > (click_time * 1000)))
            {
                UnitItemMoton item = new UnitItemMoton();
                item.subjectId = reddot.subjectId;
                item.templateId = reddot.templateId;
                item.categoryId = reddot.courseCategoryId;
                return item;
            }
            else
            {
                SubjectCCData subjectCCData = CurrentSubjectCCData;
                if (subjectCCData != null && subjectCCData.directionList.Length != 0)
                {
                    SubjectCDDataDirection direction = subjectCCData.directionList[0];
                    // When the first direction has category id 2, the subject's first
                    // course-category entry replaces the current one before the result is built.
                    if (direction.courseCategoryId == 2)
                    {
                        subjectCCData = CurrentSubject.ccDatas[0];
                    }
                }

                if (subjectCCData != null && subjectCCData.directionList.Length != 0)
                {
                    SubjectCDDataDirection direction = subjectCCData.directionList[0];
                    return new UnitItemMoton() { categoryId = direction.courseCategoryId, subjectId = direction.subjectId };
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Looks entries up by templateId_levelId_unitId. Entries are stored with the unit user's
        /// courseId in the middle slot, so levelId must carry that courseId. Example: template 5,
        /// course 2, unit 7 give the key "5_2_7".
        /// </summary>
        public LessonLevelUnitData GetMemoryUnitData(int templateId, int levelId, int unitId)
        {
            string key = string.Format("{0}_{1}_{2}", templateId, levelId, unitId);
            if (memoryUnitDataMap.TryGetValue(key, out var unitData))
            {
                return unitData;
            }
            return null;
        }

        public void AddMemoryUnitData(LessonLevelUnitData unitData)
        {
            if (unitData == null) return;
            LessonUnitUser user = unitData.unitUser;
            string key = string.Format("{0}_{1}_{2}", user.templateId, user.courseId, user.unitId);
            // Replaces any entry with the same key, so the cache keeps only the most recent unit
            // data per template, course and unit.
            if (memoryUnitDataMap.ContainsKey(key))
            {
                memoryUnitDataMap[key] = unitData;
            }
            else
            {
                memoryUnitDataMap.Add(key, unitData);
            }
        }

        public void ClearLessonIndex()
        {
            indexDirty = true;
        }

        public LiveClassInfo GetServiceLive(int templateId, int courseLevel, int unitSequence)
        {
            var liveModel=Get<LessonRelatedLiveModel>();
            return liveModel.Get(templateId, courseLevel, unitSequence);
        }

        /// <summary>
        /// Writes a fixed unitContentTypeArg object onto jsonData, overwriting any existing value.
        /// HARDWARE_PROJECT lists show types 1, 2, 0. SOFT_PROJECT and CONTEST both point at the
        /// same JsonData holding 1, 2, so changing one later also changes the other.
        /// </summary>
        public void FillUnitContentTypeArg(LitJson.JsonData jsonData)
        {
            LitJson.JsonData types1 = new LitJson.JsonData();
            LitJson.JsonData types2 = new LitJson.JsonData();
            types1.SetJsonType(LitJson.JsonType.Array);
            types1.Add(1);
            types1.Add(2);
            types1.Add(0);

            LitJson.JsonData type1 = new LitJson.JsonData();
            type1["unitShowTypes"] = types1;

            types2.SetJsonType(LitJson.JsonType.Array);
            types2.Add(1);
            types2.Add(2);

            LitJson.JsonData type2 = new LitJson.JsonData();
            type2["unitShowTypes"] = types2;
            LitJson.JsonData unitContentTypeArg = new LitJson.JsonData();
            unitContentTypeArg["HARDWARE_PROJECT"] = type1;
            unitContentTypeArg["SOFT_PROJECT"] = type2;
            unitContentTypeArg["CONTEST"] = type2;

            jsonData["unitContentTypeArg"] = unitContentTypeArg;
        }

        public void FillFilterData(LitJson.JsonData bodyData, LessonSubject subjectData,bool filterSoftPython)
        {
            LitJson.JsonData _typeData = new LitJson.JsonData();
            LitJson.JsonData _mistakeTypeData=new LitJson.JsonData();
            LitJson.JsonData _ccids = new LitJson.JsonData();
            LitJson.JsonData _ccids2 = new LitJson.JsonData();

            _ccids.SetJsonType(LitJson.JsonType.Array);
            _ccids2.SetJsonType(LitJson.JsonType.Array);

            // Walks every course-category id of the subject. An id equal to 2 goes only into the
            // mistake list; all others go into both lists. Example: ccIds [1, 2] and [3] give
            // subjectArg [1, 3] and mistakeSubjectArg [1, 2, 3].
            for (int ccid = 0; ccid < subjectData.ccDatas.Length; ccid ++)
            {
                SubjectCCData ccData = subjectData.ccDatas[ccid];

                for (int cccid = 0; cccid < ccData.ccIds.Length; cccid++)
                {
                    if (ccData.ccIds[cccid] != 2)
                    {
                        _ccids.Add(ccData.ccIds[cccid]);
                    }
                    _ccids2.Add(ccData.ccIds[cccid]);
                }
            }
            _typeData["ccIds"] = _ccids;
            _mistakeTypeData["ccIds"] = _ccids2;

            //系统python，下类型过滤
            if (subjectData.subjectIds[0] == 19 && filterSoftPython)
            {
                // Applied to both bodies, and only under the condition above; otherwise neither
                // body carries unitContentTypeArg.
                FillUnitContentTypeArg(_typeData);
                FillUnitContentTypeArg(_mistakeTypeData);
            }

            LitJson.JsonData _terms = new LitJson.JsonData();
            // Both args are keyed by the decimal string of the first subject id, so only
            // subjectIds[0] appears in the request even when the subject lists more ids.
            _terms[string.Format("{0}", subjectData.subjectIds[0])] = _typeData;

            LitJson.JsonData _mistakeTerms = new LitJson.JsonData();
            _mistakeTerms[string.Format("{0}", subjectData.subjectIds[0])] = _mistakeTypeData;

            bodyData["subjectArg"] = _terms;
            bodyData["mistakeSubjectArg"] = _mistakeTerms;
        }

        /// <summary>
        /// Holds at most one reward per subjectId_classId_templateId_levelId_unitId key; a later
        /// add replaces the earlier one.
        /// </summary>
        private Dictionary<string, GoldRewardDataItem> rewardDataDic = new Dictionary<string, GoldRewardDataItem>();
    
        public void AddGoldRewardData(int subjectId,int classId,int templateId, int levelId, int unitId,GoldRewardDataItem reward)
        {
            if (reward == null)
            {
                return;
            }
            // Example: subject 3, class 10, template 5, level 2, unit 7 give "3_10_5_2_7". A null
            // reward is ignored rather than stored.
            string key = string.Format("{0}_{1}_{2}_{3}_{4}", subjectId, classId, templateId, levelId, unitId);
            rewardDataDic[key] = reward;
        }

        //作用相同
        public void AddGoldRewardData(LessonUnitUser unitUser, GoldRewardDataItem reward)
        {
            if (reward == null || unitUser == null)
            {
                return;
            }
            // Uses courseId in the level slot, which matches the key GetGoldRewardData builds from
            // a unit user.
            string key = string.Format("{0}_{1}_{2}_{3}_{4}", unitUser.subjectId, unitUser.classId, unitUser.templateId, unitUser.courseId, unitUser.unitId);
            rewardDataDic[key] = reward;
        }

        public GoldRewardDataItem GetGoldRewardData(int subjectId, int classId, int templateId, int levelId, int unitId)
        {
            string key = string.Format("{0}_{1}_{2}_{3}_{4}", subjectId, classId, templateId, levelId, unitId);
            if(rewardDataDic.ContainsKey(key))
            {
                return rewardDataDic[key];
            }
            return null;
        }

        /// <summary>
        /// Returns null for a null user and for a key that was never added.
        /// </summary>
        public GoldRewardDataItem GetGoldRewardData(LessonUnitUser unitUser)
        {
            if (unitUser == null)
            {
                return null;
            }
            return GetGoldRewardData(unitUser.subjectId, unitUser.classId, unitUser.templateId, unitUser.courseId, unitUser.unitId);
        }
    }
}
