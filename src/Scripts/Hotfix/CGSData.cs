/*
 * Keeps a learner's per-unit challenge progress for one course template, grouped by level, and
 * remembers in a per-user cache which level they are learning. InitCourseData stores the template,
 * checks the cached level id against it and falls back to the first level. It then rebuilds, for
 * every level, an item list in config order and a unitId lookup, with all items Locked. Both
 * collections hold the same CGSItemData objects, so a change made through one is seen through the
 * other. Server results arrive through UpdateLevelItemDatas or SetItemScoreAndStarType, and
 * UnlockNextItem opens the first unfinished unit. Queries return false, null, 0 or a localized
 * message when a level or unit is unknown.
 */
using System.Collections.Generic;
using Scripts.Application.Models;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Utility;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Star ratings travel as these strings rather than numbers; GetState and GetLevelItemState map
    /// them to LevelItemState, and "-1" marks a unit that is still Locked.
    /// </summary>
    public class StarTypeString
    {
        public const string Locked = "-1";
        public const string Zero = "0";
        public const string One = "1";
        public const string Two = "2";
        public const string Three = "3";
        public const string ThreePlus = "3plus";
    }
    
    /// <summary>
    /// Progress of one unit in a level: its score, its star string, and its time and block counts.
    /// A new item starts Locked with score 0 and both counts at -1.
    /// </summary>
    public class CGSItemData
    {
        public int unitId;
        public int score;
        public string starType;
        public int minTimeCost = -1;
        public int minBlockNum = -1;
        
        public CGSItemData(int unitId)
        {
            score = 0;
            this.unitId = unitId;
            starType = StarTypeString.Locked;
        }

        /// <summary>An item whose unit is set afterwards (see <see cref="UnitId"/>).</summary>
        public CGSItemData()
            : this(0)
        {
        }

        /// <summary>The challenge's name.</summary>
        public string CGSName { get; set; }

        public int UnitId
        {
            get { return unitId; }
            set { unitId = value; }
        }

        public string UnitName { get; set; }

        /// <summary>The learner's best score in the unit.</summary>
        public int BestUnitScore { get; set; }

        /// <summary>The share of learners below 97 points in the unit.</summary>
        public float RankRate { get; set; }

        /// <summary>
        /// Any string outside StarTypeString's constants, null included, falls to Locked here.
        /// </summary>
        public LevelItemState GetState()
        {
            switch (starType)
            {
                case StarTypeString.Locked:
                    return LevelItemState.Locked;
                case StarTypeString.Zero:
                    return LevelItemState.ZeroStar;
                case StarTypeString.One:
                    return LevelItemState.OneStar;
                case StarTypeString.Two:
                    return LevelItemState.TwoStar;
                case StarTypeString.Three:
                    return LevelItemState.ThreeStar;
                case StarTypeString.ThreePlus:
                    return LevelItemState.ThreePlusStar;
                default:
                    return LevelItemState.Locked;
            }
        }

        /// <summary>
        /// Takes only the five plain fields from that item, so CGSName, UnitName, BestUnitScore and
        /// RankRate keep their values. The object itself stays in place, so both lookups in CGSData
        /// still point at it.
        /// </summary>
        public void Copy(CGSItemData that)
        {
            unitId = that.unitId;
            score = that.score;
            starType = that.starType;
            minTimeCost = that.minTimeCost;
            minBlockNum = that.minBlockNum;
        }
    }

    
    /// <summary>
    /// One play's outcome: a flag per goal, the score earned for each goal, the time and block
    /// count used, and the resulting star string.
    /// </summary>
    public class ChallengeResult
    {
        public bool[] missionCompleteFlag = new bool[3];    // [0]是完成星星的挑战 | [1]是完成时间加成目标 | [2]是完成积木块加成目标
        public int starScore;
        public int timePlusScore;
        public int blockPlusScore;
        public int timeCost;
        public int blockNum;
        public string starType;
    }

    /// <summary>
    /// GetTaskTxt shows the first normalDes entry while a unit has no star and plusDes once it has
    /// any.
    /// </summary>
    public class TaskDescription
    {
        public List<string> normalDes = new List<string>();
        public string plusDes;
    }
    
    public class CGSData : IAppProxyClassCenterHandle
    {
        /// <summary>
        /// These are static, so they are shared by every CGSData instance; CurrentSubjectId and
        /// GetLearningSubjectId both read CGSSubjectID.
        /// </summary>
        public static int CGSTemplateID = 0;
        public static int CGSSubjectID = 0;

        private const string CGSDir = "chuangGuanSai";
        private const string LearningLevelIdKey = "learningLevelId"; 

        private CourseTemplate _courseTemplate;
        private AppProxy _appProxy;
        private UnitItemMoton _currentUnit;
        private CourseLevel _currentLevel;
        private int _learningLevelId;
        private UserCacheUtil _userCacheUtil;
        private TaskDescription _taskDescription;
        public static bool IsReloadProject = false;
        public TaskDescription TaskDescriptionObj
        {
            get { return _taskDescription; }
            set { _taskDescription = value; }
        }
        public float ChallengeTime { get; set; }
        public bool ChallengeFlag { get; set; }
        public Dravilix.Morton3D.Player.Question QuestionInfo { get; set; }
        public int LearningLevelId
        {
            get { return _learningLevelId; }
        }
        public long UserId
        {
            get { return _appProxy.UserId; }
        }
        
        public int CurrentSubjectId => CGSSubjectID;

        public CourseTemplate CurrentTemplate => _courseTemplate;
        
        public UnitItemMoton CurrentUnit => _currentUnit;
        
        public CourseLevel CurrentTemplateLevel => _currentLevel;

        // levelId -> CGSItemData 列表
        private Dictionary<int, List<CGSItemData>> itemDataListMap = new Dictionary<int, List<CGSItemData>>();
        // levelId -> {unitId -> CGSItemData} 映射
        private Dictionary<int, Dictionary<int, CGSItemData>> itemDataDicMap = new Dictionary<int, Dictionary<int, CGSItemData>>();

        public CGSData(AppProxy appProxy)
        {
            _appProxy = appProxy;
            Initialize();
        }

        private void Initialize()
        {
            // The cache is keyed by the user id under the challenge folder, so each user keeps a
            // separate learning level; -1 comes back when none has been saved.
            _userCacheUtil = new UserCacheUtil(_appProxy.UserId.ToString(), CGSDir);
            _learningLevelId = _userCacheUtil.GetInt(LearningLevelIdKey, -1);
        }
        
        /// <summary>
        /// 判断本地保存的学习关卡是否属于当前课程模板
        /// </summary>
        /// <returns>学习关卡是否有效</returns>
        private bool VerifyLearningLevelId()
        {
            // With no template loaded nothing can match, so InitCourseData treats the cached id as
            // invalid.
            if (_courseTemplate == null)
                return false;
            foreach (var courseLevel in _courseTemplate.courseLevelList)
            {
                if (courseLevel.id == _learningLevelId)
                    return true;
            }
            return false;
        }

        public void SaveLearningLevelId(int levelId)
        {
            _learningLevelId = levelId;
            // Writes through to the user cache, so a later CGSData built for the same user starts
            // from this level.
            _userCacheUtil.SetInt(LearningLevelIdKey, levelId);
        }

        public int GetLearningSubjectId()
        {
            return CGSSubjectID;
        }

        public CourseTemplate GetLearningTemplate()
        {
            return _courseTemplate;
        }

        /// <summary>The unit being played: the one last given to SetCurrentUnit.</summary>
        public UnitItemMoton GetLearningUnit()
        {
            return _currentUnit;
        }

        public CourseLevel GetLearningLevel()
        {
            // Null until InitCourseData has set a template.
            if (_courseTemplate == null)
                return null;
            return _courseTemplate.GetCourseLevel(_learningLevelId);
        }
        
        public void SetCurrentUnit(UnitItemMoton unitCfg)
        {
            _currentUnit = unitCfg;
        }

        /// <summary>
        /// Null when either the level or the unit is missing from the maps built by InitItemDatas.
        /// </summary>
        public CGSItemData GetItemDataByUnitId(int levelId, int unitId)
        {
            if (itemDataDicMap.TryGetValue(levelId, out Dictionary<int, CGSItemData> unitDataDic))
            {
                if (unitDataDic.TryGetValue(unitId, out CGSItemData itemData))
                {
                    return itemData;
                }
            }
            return null;
        }

        public CGSItemData GetItemDataByIndex(int levelId, int index)
        {
            if (itemDataListMap.TryGetValue(levelId, out List<CGSItemData> unitDataList))
            {
                // The index is the unit's position in the level's config order; an index outside
                // the list gives null.
                if (index >= 0 && index < unitDataList.Count)
                {
                    return unitDataList[index];
                }
            }
            return null;
        }
        
        public bool IsAllFinished(int levelId)
        {
            if (itemDataListMap.TryGetValue(levelId, out List<CGSItemData> unitDataList))
            {
                int completedCount = 0;
                foreach (CGSItemData itemData in unitDataList)
                {
                    var state = (int)itemData.GetState();
                    // Counts items whose state is ZeroStar or any LevelItemState numbered above
                    // it. An item numbered below ZeroStar keeps the level unfinished. An empty
                    // level gives 0 == 0 and counts as finished; an unknown level does not.
                    if (state >= (int)LevelItemState.ZeroStar)
                    {
                        completedCount++;
                    }
                }
                return completedCount == unitDataList.Count;
            }
            return false;
        }

        public void SetItemScoreAndStarType(int levelId, int unitId, int score, string starType)
        {
            // Unknown level or unit ids are ignored without notice; minTimeCost and minBlockNum
            // are left as they were.
            if (itemDataDicMap.TryGetValue(levelId, out Dictionary<int, CGSItemData> unitDataDic))
            {
                if (unitDataDic.TryGetValue(unitId, out CGSItemData itemData))
                {
                    itemData.score = score;
                    itemData.starType = starType;
                }
            }
        }

        /// <summary>
        /// 通过服务器获取的数据刷新本地关卡数据
        /// </summary>
        public void UpdateLevelItemDatas(int levelId, List<CGSItemData> itemDatas)
        {
            if (itemDatas != null)
            {
                // Only units already created by InitItemDatas are updated, in place through Copy;
                // entries for other unit ids are dropped.
                if (itemDataDicMap.TryGetValue(levelId, out Dictionary<int, CGSItemData> unitDataDic))
                {
                    foreach (CGSItemData itemData in itemDatas)
                    {
                        var unitId = itemData.unitId;
                        if (unitDataDic.ContainsKey(unitId))
                        {
                            unitDataDic[unitId].Copy(itemData);
                        }
                    }
                }
            }
            // Runs even when itemDatas is null or the level is unknown, so a level with no server
            // data still gets its first unit opened.
            UnlockNextItem(levelId);
        }

        public void UnlockNextItem(int levelId)
        {
            if (itemDataListMap.TryGetValue(levelId, out List<CGSItemData> unitDataList))
            {
                // Walks in config order and opens only the first unit whose star is "0" or "-1".
                // With stars "2","1","-1" the third becomes "0". With "2","0","-1" the loop stops
                // at the second, which stays "0", and the third stays locked.
                foreach (CGSItemData itemData in unitDataList)
                {
                    if (itemData.starType == StarTypeString.Zero || itemData.starType == StarTypeString.Locked)
                    {
                        itemData.starType = StarTypeString.Zero;
                        break;
                    }
                }
            }
        }

        public bool IsLastUnit(int levelId, int unitId)
        {
            if (itemDataListMap.TryGetValue(levelId, out List<CGSItemData> unitDataList))
            {
                int index = 0;
                // index is the 1-based position, so with three units only the unit in the third
                // position gives index == Count. The first match decides, and an unknown unit or
                // level returns false.
                foreach(CGSItemData itemData in unitDataList)
                {
                    index++;
                    if(itemData.unitId == unitId)
                    {
                        if (index == unitDataList.Count)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return false;
        }

        public void InitCourseData(CourseTemplate courseCfg)
        {
            _courseTemplate = courseCfg;
            // A cached id that is not in this template is reset to -1 and then to the first
            // level's id; with no levels it stays -1.
            bool dataValid = VerifyLearningLevelId();
            if (!dataValid)
            {
                SaveLearningLevelId(-1);
                if (courseCfg.courseLevelList.Count > 0)
                {
                    CourseLevel levelCfg = courseCfg.courseLevelList[0];
                    SaveLearningLevelId(levelCfg.id);
                }
            }
            // Rebuilding resets every unit to Locked, so progress applied before this call is
            // discarded and has to come in again through UpdateLevelItemDatas.
            InitItemDatas();
        }

        public void InitItemDatas()
        {
            if (_courseTemplate == null)
                return;
            // Clearing first lets this run again for a new template. Dictionary.Add throws if two
            // levels share an id, or if two units in one level share a unitId.
            itemDataDicMap.Clear();
            itemDataListMap.Clear();
            foreach (CourseLevel courseLevel in _courseTemplate.courseLevelList)
            {
                var unitDataDic = new Dictionary<int, CGSItemData>();
                var unitDataList = new List<CGSItemData>();
                itemDataDicMap.Add(courseLevel.id, unitDataDic);
                itemDataListMap.Add(courseLevel.id, unitDataList);
                
                foreach (UnitItemMoton unitItemCfg in courseLevel.units)
                {
                    CGSItemData cgsItemData = new CGSItemData(unitItemCfg.unitId);
                    unitDataList.Add(cgsItemData);
                    unitDataDic.Add(cgsItemData.unitId, cgsItemData);
                }
            }
            // Must run after the learning level id is settled, as InitCourseData ensures, because
            // _currentLevel is looked up from it.
            _currentLevel = _courseTemplate.GetCourseLevel(_learningLevelId);
        }

        public void SaveChapterEndTime(int templateId, int unitId, int chapteId, long endTime)
        {
        }
        
        public void SendNotification(string notificationName, object body = null, string type = null)
        {
            // Forwards to the framework facade, so holders of CGSData can raise notifications
            // without reaching the facade themselves.
            VeryFacade.Instance.SendNotification(notificationName, body, type);
        }

        public string GetTaskTxt(int levelId, int unitId)
        {
            if (_taskDescription == null)
            {
                Debug.LogError("_taskDescription is null.");
                return (string)I18NEx.Str("TaskDescError1");
            }

            if (itemDataDicMap.TryGetValue(levelId, out Dictionary<int, CGSItemData> unitDataDic))
            {
                if (unitDataDic.TryGetValue(unitId, out CGSItemData itemData))
                {
                    // Locked and zero-star units get the first normal description and units with
                    // any star get plusDes. A star string outside the constants falls through to
                    // TaskNotFound.
                    switch (itemData.starType)
                    {
                        case StarTypeString.Locked:
                        case StarTypeString.Zero:
                        {
                            if (_taskDescription.normalDes.Count == 0)
                            {
                                Debug.LogError("_taskDescription.normalDes.Count = 0");
                                return (string)I18NEx.Str("TaskDescError2");
                            }
                            return _taskDescription.normalDes[0];
                        }
                        case StarTypeString.One:
                        case StarTypeString.Two:
                        case StarTypeString.Three:
                        case StarTypeString.ThreePlus:
                            return _taskDescription.plusDes;
                    }
                }
            }
            return (string)I18NEx.Str("TaskNotFound");
        }
        
        public int GetLevelItemCount(int levelId)
        {
            if (itemDataListMap.TryGetValue(levelId, out List<CGSItemData> unitDataList))
            {
                return unitDataList.Count;
            }
            return 0;
        }

        public int GetChallengeSuccessCount(int levelId)
        {
            var result = 0;
            if (itemDataListMap.TryGetValue(levelId, out List<CGSItemData> unitDataList))
            {
                foreach (CGSItemData itemData in unitDataList)
                {
                    // Counts units with a positive score, not units with stars, so a zero-star
                    // item with score 0 is left out.
                    if (itemData.score > 0)
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        public string GetMapName(int levelId)
        {
            int mapIndex = 0;
            // mapIndex is the level's position in the template's level order: for level ids 7, 9,
            // 12 and levelId 9 it is 1, and the name is read from MapConfigList[1].
            foreach (CourseLevel courseLevel in _courseTemplate.courseLevelList)
            {
                if (courseLevel.id == levelId )
                {
                    break;
                }
                mapIndex++;
            }

            // Map names line up with level positions; a position past the end of the map list
            // gives a fixed fallback string.
            if (mapIndex < MapConfigData.MapConfigList.Count)
                return MapConfigData.MapConfigList[mapIndex].Name;
            return "Invalid Name";
        }

        public static LevelItemState GetLevelItemState(string starType)
        {
            // Unlike GetState, an unrecognized string, null included, maps to ZeroStar here rather
            // than to Locked.
            switch (starType)
            {
                case StarTypeString.Locked:
                    return LevelItemState.Locked;
                case StarTypeString.Zero:
                    return LevelItemState.ZeroStar;
                case StarTypeString.One:
                    return LevelItemState.OneStar;
                case StarTypeString.Two:
                    return LevelItemState.TwoStar;
                case StarTypeString.Three:
                    return LevelItemState.ThreeStar;
                case StarTypeString.ThreePlus:
                    return LevelItemState.ThreePlusStar;
                default:
                    return LevelItemState.ZeroStar;
            }
        }
    }
}
