/*
 * Tracks and stores the coins a learner earns in one course unit: gold per question and per exam,
 * video watch progress, learning time and class attendance. A built-in rule table gives base coins
 * and weights for each question type. The Get...Count methods multiply these into gold amounts,
 * and SetExaminationQuestionResults stores them as per-question results and per-exam totals.
 * InitUnitGoldData must run first for a unit: it points the per-user cache at that unit's folder,
 * clears every map and loads four JSON files, which SaveCache later writes back. Update and
 * OnApplicationPaused feed the learning-time record, and the highlight methods read the same
 * in-memory state to build end-of-unit bonus items and event data.
 */
using LitJson;
using System.IO;
using UnityEngine;
using System;
using VeryFS.Framework.Utility;
using Dravilix.Morton3D.Player;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine.Events;
using System.Collections.Generic;
using VeryFS.Framework.App;
using Scripts.Hotfix.Proxies;
using Scripts.Application;

namespace Scripts.Hotfix
{
    public class GoldModel
    {
        /// <summary>
        /// Prefix for the Debug log lines written by the load, save and calculation methods.
        /// </summary>
        const string TAG = "[GoldModel]";
        /// <summary>
        /// Stays null until InitUnitGoldData runs. Every cache read and write goes through it with
        /// the null-conditional operator, so before a unit is set up, loads find no text and
        /// return, and saves do nothing.
        /// </summary>
        private UserCacheUtil userGoldCache = null;
        /// <summary>
        /// The four file names below live in the unit's cache folder. exam.json holds the
        /// examination results and the chapter gold records together, under two keys of one object.
        /// </summary>
        private const string examFileName = "exam.json";
        private const string videoFileName = "video.json";
        private const string learningEventFileName = "learnTime.json";
        private const string attendClassFileName = "attend_class.json";
        /// <summary>
        /// Stays -1 unless gold.json contains an "open" key, in which case InitTestSwitch sets it
        /// to 1. It records whether IsGoldOpen came from that file, not the switch's value.
        /// </summary>
        public int IsGoldOpenInt { get; set; } = -1;
        public string showAttendGold = "none";
        private bool _isGoldOpen = false;
        public bool IsGoldOpen
        {
            // The offline build and a PrepareCourseArgument launch force false on every read,
            // whatever was assigned. The stored value comes back once neither condition holds.
            get
            {
                if (AppDefines.IsOfflineVersion)
                {
                    return false;
                }
                else if (AppModule.LaunchArgument is PrepareCourseArgument prepareCourseArgument)
                {
                    return false;
                }
                else
                {
                    return _isGoldOpen;
                }
            }
            // Stores the value without the offline or launch-argument checks; those apply only
            // when the property is read.
            set
            {
                _isGoldOpen = value;
            }
        }
        /// <summary>
        /// InitUnitGoldData sets this from the unit's IsFinished flag. While it is true,
        /// GetHighLightItemDatas returns no items unless the IsHighLightOpen test switch is on.
        /// </summary>
        public bool HighLightGoldRecorded { get; set; }
        /// <summary>
        /// GetWeeklyFinishHighLight gives its weekly item only when both this and
        /// IsWeeklyFinishRewardOpen are true and the unit reports a weekly finish, unless
        /// IsHighLightOpen overrides all three.
        /// </summary>
        public bool ShowGoldWhenComplete { get; set; } = false;
        public long UnitEnterTimestamp { get; set; }
        public bool IsAttendClassOpen { get; set; }
        public bool IsQuestionOpen { get; set; }
        public bool IsHighLightOpen { get; set; }
        public bool IsWeeklyFinishRewardOpen { get; set; }
        /// <summary>
        /// Set by OnApplicationPaused. While true, Update adds no learning time and skips the
        /// periodic save.
        /// </summary>
        private bool isPaused = false;

        private float timer10Seconds = 0f; // 定时器，用于定时保存。

        /// <summary>
        /// Filled once by InitDefaultRuleCfg. If parsing failed it stays null, and every rule
        /// lookup then throws; callers that wrap the lookup in try/catch return 0 coins.
        /// </summary>
        public RuleConfigRoot goldRuleConfig = null;
        /// <summary>
        /// Rule returned for any question type missing from the table; it is the "Normal" entry
        /// when that entry exists.
        /// </summary>
        public QuestionRuleCfg defaultRuleCfg = null;
        /// <summary>
        /// Examination results keyed by chapter id; each chapter holds results per node and source
        /// id. It feeds the quality highlight statistics and is saved in exam.json.
        /// </summary>
        private Dictionary<int, ChapterExminationResult> chapterExminationResult = new();
        /// <summary>
        /// Gold totals keyed by chapter id, one entry per node, calculation id and business key.
        /// GetUnitFinishGoldAmount and HasGoldRecord search across every chapter here.
        /// </summary>
        private Dictionary<int, ChapterGoldRecord> chapterGoldRecordMap = new();
        /// <summary>
        /// Video progress keyed by chapter id. It feeds the highlight that counts videos watched to
        /// at least 95 percent.
        /// </summary>
        private Dictionary<int, ChapterVideoDuration> videoDurationsMap = new();
        /// <summary>
        /// Learning time plus background and idle flags for the current unit. It is replaced by a
        /// new record in InitUnitGoldData before the cached one is loaded.
        /// </summary>
        private LearningEventRecord learningEventRecord = new LearningEventRecord();
        private int attendClassGoldAmount = 0;
        /// <summary>
        /// At most one attendance reward per unit. SetAttendClassGold replaces it whole, and
        /// GetUnitFinishGoldAmount counts it only when its UnitId matches.
        /// </summary>
        private AttendClassGoldRecord attendClassGoldRecord = new AttendClassGoldRecord();

        /// <summary>
        /// Builds the rule table first, then reads the test switches from gold.json. No per-unit
        /// data is loaded until InitUnitGoldData is called.
        /// </summary>
        public GoldModel()
        {
            InitDefaultRuleCfg();
            InitTestSwitch();
        }

        /// <summary>
        /// Merges one video's progress into its chapter, creating the chapter entry on first use.
        /// Exceptions are logged rather than thrown, so a bad update leaves the earlier state in
        /// place.
        /// </summary>
        public void AddOrUpdateVideoDuration(int chapterId, int nodeId, int videoId, long totalDurationMs, long watchedDurationMs)
        {
            try
            {
                string key = $"{nodeId}_{videoId}";
                if (!videoDurationsMap.ContainsKey(chapterId))
                {
                    videoDurationsMap[chapterId] = new ChapterVideoDuration(chapterId);
                }

                var chapter = videoDurationsMap[chapterId];
                var existingVideo = chapter.GetVideoDuration(nodeId, videoId);
                if (existingVideo != null)
                {
                    // Watched time only grows: a later report of 30,000 ms after 45,000 ms leaves
                    // 45,000, so seeking back never lowers progress.
                    if (existingVideo.WatchedDurationMs < watchedDurationMs)
                    {
                        existingVideo.WatchedDurationMs = watchedDurationMs;
                    }
                }
                else
                {
                    // Total duration is set only when the video is first seen; later calls change
                    // only the watched time of an existing entry.
                    chapter.SetVideoDuration(nodeId, videoId, totalDurationMs, watchedDurationMs);
                }
            }
            catch (Exception e)
            {
                GoldLog.LogError("AddOrUpdateVideoDuration " + e.ToString());
            }
        }

        /// <summary>
        /// Builds a composite key such as "12_345_abc" from node, calculation id and business key.
        /// It checks every chapter's reward map, so a match in any chapter counts, and an exception
        /// reads as no record.
        /// </summary>
        public bool HasGoldRecord(int nodeId, int calcId, string businessKey)
        {
            try
            {
                string key = $"{nodeId}_{calcId}_{businessKey}";
                foreach (var kvp in chapterGoldRecordMap)
                {
                    if (kvp.Value.goldRewardMap.ContainsKey(key))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                GoldLog.LogError("HasGoldRecord " + e.ToString());
                return false;
            }
        }

        private void InitTestSwitch()
        {
            try
            {
                // All switches are reset before the file is read, so a missing, empty or
                // unparsable gold.json leaves every test switch off and IsGoldOpenInt at -1.
                IsAttendClassOpen = false;
                IsQuestionOpen = false;
                IsHighLightOpen = false;
                IsGoldOpenInt = -1;
                string filePath = Path.Combine(UnityEngine.Application.persistentDataPath, "gold.json");
                if (File.Exists(filePath))
                {
                    string text = File.ReadAllText(filePath);
                    if (!string.IsNullOrEmpty(text))
                    {
                        // gold.json is read from persistentDataPath, outside the per-user cache.
                        // Its keys are attend, question, highlight and, optionally, open.
                        JsonData data = JsonMapper.ToObject(text);
                        IsAttendClassOpen = JsonDataExtension.ReadBool(data, "attend", false);
                        IsQuestionOpen = JsonDataExtension.ReadBool(data, "question", false);
                        IsHighLightOpen = JsonDataExtension.ReadBool(data, "highlight", false);
                        // IsGoldOpen is written only when the file has an "open" key, so without
                        // it the flag keeps its earlier value.
                        if (data.ContainsKey("open"))
                        {
                            IsGoldOpen = JsonDataExtension.ReadBool(data, "open", false);
                            IsGoldOpenInt = 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GoldLog.LogError("InitTestSwitch " + e.ToString());
            }
            finally
            {
                // Runs whether or not reading succeeded, so the log always shows the switch values
                // actually in effect.
                GoldLog.Log($"attend:{IsAttendClassOpen}, question:{IsQuestionOpen}, IsHighLightOpen:{IsHighLightOpen}");
            }
        }
        public void InitUnitGoldData(long userId, UnitItemMoton unit)
        {
            try
            {
                // A unit that is already finished is treated as having had its highlight gold
                // recorded, which turns off highlight items for it unless the test switch is on.
                HighLightGoldRecorded = unit.lessonLevelUnitData.IsFinished;
                // Normal units get a folder such as gold/class_5/template_2/level_3/unit_7.
                // Extended lessons use gold/ext_<id>/unit_<id> instead, so the two kinds never
                // share cache files.
                var path = Path.Combine("gold", $"class_{unit.classId}", $"template_{unit.templateId}", $"level_{unit.levelId}", $"unit_{unit.unitId}");
                if (unit.lessonLevelUnitData.isExtendLesson)
                {
                    path = Path.Combine("gold", $"ext_{unit.extendedLessonId}", $"unit_{unit.unitId}");
                }
                userGoldCache = new UserCacheUtil(userId.ToString(), path);
                // Every map and record is emptied before loading. Without this, data from the
                // previous unit would survive whenever one of the new unit's cache files is
                // missing or fails to parse.
                chapterExminationResult.Clear();
                chapterGoldRecordMap.Clear();
                videoDurationsMap.Clear();
                learningEventRecord = new LearningEventRecord();
                attendClassGoldRecord = new AttendClassGoldRecord();
                LoadCache();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}InitUnitGoldData error = {e}");
            }
        }

        /// <summary>
        /// Parses a built-in rule table into goldRuleConfig. Any parse error is logged and leaves
        /// the table and the default rule null.
        /// </summary>
        private void InitDefaultRuleCfg()
        {
            try
            {
                // 定义JSON字符串
                string jsonString = @"
        {
            ""questionRuleCfgs"": [{
                ""questionType"": ""CLASS_EXAM"",
                ""ruleType"": ""CLASS_EXAM"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": null,
                ""behaviorWeights"": {
                    ""allCorrectWeight"": 1.2,
                    ""baseWeight"": 1
                }
            }, {
                ""questionType"": ""QUICK_ANSWER"",
                ""ruleType"": ""CLASS_EXAM"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": null,
                ""behaviorWeights"": {
                    ""allCorrectWeight"": 1.2,
                    ""baseWeight"": 1
                }
            }, {
                ""questionType"": ""AttendClass"",
                ""ruleType"": ""AttendClass"",
                ""baseCoin"": 50,
                ""baseWeight"": 1,
                ""difficultyWeights"": null,
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""withinHalfOnHourWeight"": 2
                }
            }, {
                ""questionType"": ""CUSTOM"",
                ""ruleType"": ""OJQuestion"",
                ""baseCoin"": 10,
                ""baseWeight"": 4,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""PYTHON"",
                ""ruleType"": ""OJQuestion"",
                ""baseCoin"": 10,
                ""baseWeight"": 4,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""CPP"",
                ""ruleType"": ""OJQuestion"",
                ""baseCoin"": 10,
                ""baseWeight"": 4,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""DEBUG"",
                ""ruleType"": ""RunCode"",
                ""baseCoin"": 10,
                ""baseWeight"": 3,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""allCorrectWeight"": 1.2,
                    ""baseWeight"": 1
                }
            }, {
                ""questionType"": ""READCODE"",
                ""ruleType"": ""ReadCode"",
                ""baseCoin"": 10,
                ""baseWeight"": 2,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""Normal"",
                ""ruleType"": ""Normal"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""CHOICE"",
                ""ruleType"": ""Normal"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""COMPLETION"",
                ""ruleType"": ""Normal"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""DRAG"",
                ""ruleType"": ""Normal"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""CONNECT"",
                ""ruleType"": ""Normal"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""RECORD"",
                ""ruleType"": ""Record"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""baseWeight"": 1,
                    ""firstTryPassWeight"": 1.2
                }
            }, {
                ""questionType"": ""FINDERROR"",
                ""ruleType"": ""FindError"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""difficultyWeights"": {
                    ""1"": 1,
                    ""2"": 1.1,
                    ""3"": 1.2,
                    ""4"": 1.35,
                    ""5"": 1.5
                },
                ""behaviorWeights"": {
                    ""allCorrectWeight"": 1.2,
                    ""baseWeight"": 1
                }
            }],
            ""bonusRuleCfgs"": [{
                ""ruleType"": ""behavior"",
                ""baseCoin"": 10,
                ""baseWeight"": 1,
                ""itemsWeights"": {
                    ""1"": 1,
                    ""2"": 1,
                    ""3"": 1
                }
            }, {
                ""ruleType"": ""speed"",
                ""baseCoin"": 10,
                ""baseWeight"": 2,
                ""itemsWeights"": {
                    ""1"": 1,
                    ""2"": 1
                }
            }, {
                ""ruleType"": ""quality"",
                ""baseCoin"": 10,
                ""baseWeight"": 3,
                ""itemsWeights"": {
                    ""1"": 1,
                    ""2"": 1.2,
                    ""3"": 2
                }
            }]
        }";
                // Each question rule gives base coins, a type weight, difficulty weights keyed "1"
                // to "5" and behaviour weights. The bonus rules hold the quality, behaviour and
                // speed highlight coins, looked up by GetHighLightTypeString.
                JsonData jsonData = JsonMapper.ToObject(jsonString);
                RuleConfigRoot config = RuleConfigRoot.FromJson(jsonData);
                this.goldRuleConfig = config;
                // At this point defaultRuleCfg is still null, so if the table had no "Normal"
                // entry the default would stay null.
                defaultRuleCfg = GetQuestionRule("Normal");
            }
            catch (Exception e)
            {
                // 打印详细异常消息，方便调试
                GoldLog.LogError("InitDefaultRuleCfg Failed to parse JSON: " + e.Message);
            }
        }

        /// <summary>
        /// Adds the attendance gold, when it belongs to this unit, to every stored exam gold
        /// amount. For example, 50 for attendance plus chapter records of 36 and 12 returns 98.
        /// Null records are skipped.
        /// </summary>
        public int GetUnitFinishGoldAmount(int unitId)
        {
            int totalGold = 0;
            if (attendClassGoldRecord != null && attendClassGoldRecord.UnitId == unitId)
            {
                totalGold += attendClassGoldRecord.GoldAmount;
            }
            foreach (var kvp in chapterGoldRecordMap)
            {
                ChapterGoldRecord chapterGoldRecord = kvp.Value;
                if (chapterGoldRecord?.goldRewardMap != null)
                {
                    foreach (var goldReward in chapterGoldRecord.goldRewardMap)
                    {
                        var calculBoardGold = goldReward.Value;
                        if (calculBoardGold != null)
                        {
                            totalGold += calculBoardGold.GoldAmount;
                        }
                    }
                }
            }
            return totalGold;
        }

        /// <summary>
        /// A null result is ignored. Otherwise the chapter container is created on first use and
        /// the result is stored under the node and source id.
        /// </summary>
        public void AddExaminationQuestionResults(int chapterId, int nodeId, int sourceId, ExaminationQuestionResults examinationResults)
        {
            if (examinationResults == null) return;

            if (!chapterExminationResult.ContainsKey(chapterId))
            {
                var chapter = new ChapterExminationResult();
                chapter.ChapterId = chapterId;
                chapterExminationResult[chapterId] = chapter;
            }
            chapterExminationResult[chapterId].AddExaminationQuestionResults(nodeId, sourceId, examinationResults);
        }

        /// <summary>
        /// Lookups below go to the chapter's own container. A missing chapter gives null, false or
        /// an empty list rather than throwing.
        /// </summary>
        public ExaminationQuestionResults GetExaminationResults(int chapterId, int nodeId, int sourceId)
        {
            if (chapterExminationResult.ContainsKey(chapterId))
            {
                return chapterExminationResult[chapterId].GetExaminationResults(nodeId, sourceId);
            }
            return null; // 默认返回null，如果章节不存在
        }

        public bool RemoveExaminationResults(int chapterId, int nodeId, int sourceId)
        {
            if (chapterExminationResult.ContainsKey(chapterId))
            {
                return chapterExminationResult[chapterId].RemoveExaminationResults(nodeId, sourceId);
            }
            return false; // 章节不存在或未删除成功
        }

        public bool ContainsExaminationResults(int chapterId, int nodeId, int sourceId)
        {
            if (chapterExminationResult.ContainsKey(chapterId))
            {
                return chapterExminationResult[chapterId].ContainsExaminationResults(nodeId, sourceId);
            }
            return false; // 章节不存在或未包含指定结果
        }

        public List<ExaminationQuestionResults> GetAllExaminationResults(int chapterId)
        {
            if (chapterExminationResult.ContainsKey(chapterId))
            {
                return chapterExminationResult[chapterId].GetAllExaminationResults();
            }
            return new List<ExaminationQuestionResults>(); // 章节不存在返回空列表
        }

        /// <summary>
        /// Builds the quality highlight input from every stored question result. Skipped or
        /// ungraded questions never get a result, so they do not count as answered here.
        /// </summary>
        public ExaminationStatistics GetExaminationStatistics()
        {
            // 遍历提取所有 QuestionResults，汇总为一个 List<QuestionResult>。
            List<QuestionResult> questionResultsList = new List<QuestionResult>();
            // Results are gathered in the order the dictionaries enumerate, and that order decides
            // the consecutive streak below.
            foreach (var chapter in chapterExminationResult.Values)
            {
                var examResults = chapter.GetAllExaminationResults();
                if (examResults != null && examResults.Count > 0)
                {
                    foreach (var exam in examResults)
                    {
                        if (exam != null && exam.QuestionResults != null)
                        {
                            foreach (var result in exam.QuestionResults.Values)
                            {
                                if (result != null)
                                {
                                    questionResultsList.Add(result);
                                }
                            }
                        }
                    }
                }
            }

            // 如果没有题目结果，则返回各项为 0 的统计结果。
            if (questionResultsList.Count == 0)
            {
                return new ExaminationStatistics(0, 0, 0);
            }

            // 计算 FirstTryCorrectCount、TotalAnsweredCount 和 MaxConsecutiveFirstTryCorrect
            int firstTryCorrectCount = 0;
            int totalAnsweredCount = questionResultsList.Count;
            foreach (var qr in questionResultsList)
            {
                if (qr.IsFirstTryCorrect)
                    firstTryCorrectCount++;
            }

            // A run of first-try-correct answers grows until a miss resets it. For the pattern
            // yes, yes, no, yes, yes, yes the counts are 5 first-try correct, a longest streak of
            // 3 and 6 answered.
            int maxConsecutiveFirstTryCorrect = 0;
            int currentConsecutive = 0;
            foreach (var qr in questionResultsList)
            {
                if (qr.IsFirstTryCorrect)
                {
                    currentConsecutive++;
                    if (currentConsecutive > maxConsecutiveFirstTryCorrect)
                    {
                        maxConsecutiveFirstTryCorrect = currentConsecutive;
                    }
                }
                else
                {
                    currentConsecutive = 0;
                }
            }

            return new ExaminationStatistics(firstTryCorrectCount, maxConsecutiveFirstTryCorrect, totalAnsweredCount);
        }

        public void ClearAllExaminationResults(int chapterId)
        {
            if (chapterExminationResult.ContainsKey(chapterId))
            {
                chapterExminationResult[chapterId].ClearAllExaminationResults();
            }
        }

        public void ClearAllChaptersExaminationResults()
        {
            chapterExminationResult.Clear();
        }

        public LitJson.JsonData SerializeExaminationResultsMapToJson()
        {
            // 根节点设置为数组
            LitJson.JsonData resultArray = new LitJson.JsonData();
            // The array type is set explicitly so that an empty map still serialises as [] rather
            // than as an untyped node.
            resultArray.SetJsonType(LitJson.JsonType.Array);

            // 遍历字典中的每个 ChapterExminationResult
            foreach (var chapter in chapterExminationResult.Values)
            {
                resultArray.Add(chapter.ToJson());
            }

            return resultArray;
        }

        public string SerializeExaminationResultsMapToJsonString()
        {
            var jsonData = SerializeExaminationResultsMapToJson();
            return jsonData.ToJson();
        }

        // 从 JSON 中反序列化字典
        public void DeserializeExaminationResultsMapFromJson(LitJson.JsonData jsonData)
        {
            if (jsonData == null) return;

            // Existing chapters are dropped before loading. Each array entry is stored under its
            // own ChapterId, so a later entry with the same id replaces an earlier one.
            chapterExminationResult.Clear(); // 清空当前数据

            for (int i = 0; i < jsonData.Count; i++)
            {
                var chapterJson = jsonData[i];
                ChapterExminationResult chapter = ChapterExminationResult.FromJson(chapterJson);
                if (chapter != null)
                {
                    chapterExminationResult[chapter.ChapterId] = chapter;
                }
            }
        }

        // 从 JSON 字符串反序列化
        public void DeserializeExaminationResultsMapFromJsonString(string jsonString)
        {
            // A null or empty string returns before parsing and leaves the current results
            // untouched, unlike a parsed empty array, which clears them.
            if (string.IsNullOrEmpty(jsonString)) return;

            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(jsonString);
            DeserializeExaminationResultsMapFromJson(jsonData);
        }

        /// <summary>
        /// Creates the chapter record on first use, then hands the gold amount to it.
        /// SetExaminationQuestionResults calls this with the exam's ceiled total.
        /// </summary>
        public void SetGoldAmount(int chapterId, int nodeId, int calcId, string businessKey, int goldAmount, long timestamp)
        {
            if (!chapterGoldRecordMap.ContainsKey(chapterId))
            {
                chapterGoldRecordMap[chapterId] = new ChapterGoldRecord(chapterId);
            }
            chapterGoldRecordMap[chapterId].SetGoldAmount(nodeId, calcId, businessKey, goldAmount, timestamp);
        }

        private void LoadCache()
        {
            // Each loader has its own try/catch, so a corrupt file costs only its own data and the
            // other three still load.
            LoadExamCache();
            LoadVideoCache();
            LoadLearningEventCache();
            LoadAttendClassCache();
        }

        /// <summary>
        /// Writes all four cache files from the in-memory state. This is the only shown path that
        /// persists video and attendance data.
        /// </summary>
        public void SaveCache()
        {
            SaveExamCache();
            SaveVideoCache();
            SaveLearningEventCache();
            SaveAttendClassCache();
        }

        public void LoadVideoCache()
        {
            try
            {
                // The file holds a JSON array of chapter objects, as written by SaveVideoCache.
                string text = userGoldCache?.Read(videoFileName);
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }

                JsonData data = JsonMapper.ToObject(text);

                // 反序列化 VideoDurations
                videoDurationsMap.Clear();
                for (int i = 0; i < data.Count; i++)
                {
                    var chapterData = ChapterVideoDuration.FromJson(data[i]);
                    if (chapterData != null)
                    {
                        videoDurationsMap[chapterData.chapterId] = chapterData;
                    }
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}LoadVideoCache error = {e}");
            }
        }

        public void LoadLearningEventCache()
        {
            try
            {
                string text = userGoldCache?.Read(learningEventFileName);
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }

                // A record that fails to load leaves the fresh one created by InitUnitGoldData, so
                // the duration starts from zero.
                JsonData data = JsonMapper.ToObject(text);
                var loadedRecord = LearningEventRecord.FromJson(data);
                if (loadedRecord != null)
                {
                    learningEventRecord = loadedRecord;
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}LoadLearningEventCache error = {e}");
            }
        }

        /// <summary>
        /// Called every ten seconds from Update and on pause, so a kill or crash loses at most
        /// about ten seconds of learning time.
        /// </summary>
        public void SaveLearningEventCache()
        {
            try
            {
                JsonData json = learningEventRecord.ToJson();
                userGoldCache?.Save(learningEventFileName, json.ToJson());
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}SaveLearningEventCache error = {e}");
            }
        }

        public void SaveVideoCache()
        {
            try
            {
                JsonData data = new JsonData();
                data.SetJsonType(JsonType.Array);
                foreach (var kvp in videoDurationsMap)
                {
                    ChapterVideoDuration chapter = kvp.Value;
                    JsonData chapterData = chapter.ToJson();
                    data.Add(chapterData);
                }
                userGoldCache?.Save(videoFileName, data.ToJson());
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}SaveVideoCache error = {e}");
            }
        }


        /// <summary>
        /// Writes one object with two arrays. Each gold record also gets its dictionary key as
        /// "chapterId", which LoadExamCache reads back to rebuild the map.
        /// </summary>
        public void SaveExamCache()
        {
            try
            {
                JsonData data = new JsonData();

                JsonData examinationResultsArray = new JsonData();
                examinationResultsArray.SetJsonType(JsonType.Array);
                foreach (var e in chapterExminationResult)
                {
                    JsonData examinationResult = e.Value.ToJson();
                    examinationResultsArray.Add(examinationResult);
                }
                data["ChapterExaminationResults"] = examinationResultsArray;

                JsonData chapterGoldRecordMapArray = new JsonData();
                chapterGoldRecordMapArray.SetJsonType(JsonType.Array);
                foreach (var e in chapterGoldRecordMap)
                {
                    JsonData chapterGoldRecord = e.Value.ToJson();
                    chapterGoldRecord["chapterId"] = e.Key;
                    chapterGoldRecordMapArray.Add(chapterGoldRecord);
                }
                data["ChapterGoldRecordMap"] = chapterGoldRecordMapArray;

                userGoldCache?.Save(examFileName, data.ToJson());
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}SaveExamCache error = {e}");
            }
        }

        /// <summary>
        /// Each section is cleared and refilled only when its key is present, so a file missing one
        /// key leaves that map as it was.
        /// </summary>
        public void LoadExamCache()
        {
            try
            {
                string text = userGoldCache?.Read(examFileName);
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }

                JsonData data = JsonMapper.ToObject(text);

                if (data != null && data.ContainsKey("ChapterExaminationResults"))
                {
                    JsonData examArray = data["ChapterExaminationResults"];
                    chapterExminationResult.Clear();
                    for (int i = 0; i < examArray.Count; i++)
                    {
                        JsonData examJson = examArray[i];
                        if (examJson != null)
                        {
                            ChapterExminationResult examResult = ChapterExminationResult.FromJson(examJson);
                            chapterExminationResult[examResult.ChapterId] = examResult;
                        }
                    }
                }

                if (data != null && data.ContainsKey("ChapterGoldRecordMap"))
                {
                    JsonData chapterGoldArray = data["ChapterGoldRecordMap"];
                    chapterGoldRecordMap.Clear();
                    for (int i = 0; i < chapterGoldArray.Count; i++)
                    {
                        JsonData chapterGoldJson = chapterGoldArray[i];
                        // The chapter id is read from the entry and assigned after FromJson, so
                        // the map key and the record's own id always agree.
                        int chapterId = (int)chapterGoldJson["chapterId"];
                        var chapterGoldRecord = ChapterGoldRecord.FromJson(chapterGoldJson);
                        if (chapterGoldRecord != null)
                        {
                            chapterGoldRecord.chapterId = chapterId;
                            chapterGoldRecordMap[chapterId] = chapterGoldRecord;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}LoadExamCache error = {e}");
            }
        }

        /// <summary>
        /// The record is wrapped under the "AttendClassGoldRecord" key, the same key
        /// LoadAttendClassCache looks for.
        /// </summary>
        public void SaveAttendClassCache()
        {
            try
            {
                JsonData data = new JsonData();
                JsonData attendClassJson = attendClassGoldRecord.ToJson();
                data["AttendClassGoldRecord"] = attendClassJson;
                userGoldCache?.Save(attendClassFileName, data.ToJson());
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}SaveAttendClassCache error = {e}");
            }
        }

        public void LoadAttendClassCache()
        {
            try
            {
                string text = userGoldCache?.Read(attendClassFileName);
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }
                JsonData data = JsonMapper.ToObject(text);
                if (data != null && data.ContainsKey("AttendClassGoldRecord"))
                {
                    JsonData attendClassJson = data["AttendClassGoldRecord"];
                    var loadedRecord = AttendClassGoldRecord.FromJson(attendClassJson);
                    if (loadedRecord != null)
                    {
                        attendClassGoldRecord = loadedRecord;
                    }
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}LoadAttendClassCache error = {e}");
            }
        }

        /// <summary>
        /// Replaces any earlier attendance reward, whichever unit it belonged to.
        /// </summary>
        public void SetAttendClassGold(int unitId, int goldAmount, long timestamp)
        {
            attendClassGoldRecord = new AttendClassGoldRecord(goldAmount, timestamp, unitId);
        }

        public bool IsQuestionGoldReceived(int questionId)
        {
            return false;
        }

        public bool IsQuestionShowGold()
        {
            return true;
        }

        /// <summary>
        /// Returns the first rule whose questionType matches exactly, including case. Any other
        /// type falls back to defaultRuleCfg, for example a type string not in the table.
        /// </summary>
        public QuestionRuleCfg GetQuestionRule(string questionType)
        {
            var ruleCfgs = goldRuleConfig.questionRuleCfgs;
            foreach (var item in ruleCfgs)
            {
                var itemQuestionType = item.questionType;
                if (itemQuestionType == questionType)
                {
                    return item;
                }
            }
            return defaultRuleCfg;
        }

        /// <summary>
        /// Gold for an answer that is right but not first-try: base coins × type weight × behaviour
        /// base weight × difficulty weight. For a CUSTOM question with difficulty weight 1.2 that
        /// is 10 × 4 × 1 × 1.2 = 48. Passing false leaves out the behaviour factor, so exam code
        /// can apply its own weight.
        /// </summary>
        public double GetQuestionBaseCount(Dravilix.Morton3D.Player.Question question, bool multiBehaviorWeight = true)
        {
            try
            {
                if (question == null)
                {
                    return 0;
                }

                double baseCount = 0;
                QuestionRuleCfg ruleCfg = GetQuestionRule(question.QuestionType);
                if (multiBehaviorWeight)
                {
                    baseCount = ruleCfg.baseCoin * ruleCfg.baseWeight * ruleCfg.behaviorWeights.baseWeight * ruleCfg.GetDifficultyWeight(question.Difficulty);
                }
                else
                {
                    baseCount = ruleCfg.baseCoin * ruleCfg.baseWeight * ruleCfg.GetDifficultyWeight(question.Difficulty);
                }
                // Rounding to three decimals removes floating-point noise from the weight products
                // before callers apply Math.Ceiling, so a value that should be whole is not pushed
                // up by one coin.
                return Math.Round(baseCount, 3);
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}GetQuestionBaseCount error = {e}");
                return 0;
            }
        }

        public double GetMaxGoldCount(Dravilix.Morton3D.Player.Question question)
        {
            if (question == null)
            {
                return 0;
            }

            QuestionRuleCfg ruleCfg = GetQuestionRule(question.QuestionType);
            BehaviorWeights behaviorWeights = ruleCfg.behaviorWeights;
            // 针对找bug专门优化
            double weight = question.QuestionType == "FINDERROR" ? behaviorWeights.allCorrectWeight : behaviorWeights.firstTryPassWeight;
            // The first-try weight replaces the behaviour base weight. For CUSTOM with difficulty
            // weight 1.2 this gives 10 × 4 × 1.2 × 1.2 = 57.6, which callers round up to 58.
            double maxGoldCount = ruleCfg.baseCoin * ruleCfg.baseWeight * weight * ruleCfg.GetDifficultyWeight(question.Difficulty);
            return Math.Round(maxGoldCount, 3);
        }

        /// <summary>
        /// The attendance rule gives 1 × 50 × 2 = 100 coins inside the 30-minute window and 1 × 50
        /// × 1 = 50 otherwise. Any failure, such as a missing rule table, returns 0.
        /// </summary>
        public int GetAttendClassGoldCount(bool isWithin30Min)
        {
            try
            {
                QuestionRuleCfg ruleCfg = GetQuestionRule("AttendClass");
                return (int)Math.Ceiling(ruleCfg.baseWeight * ruleCfg.baseCoin * (isWithin30Min ? ruleCfg.behaviorWeights.withinHalfOnHourWeight : ruleCfg.behaviorWeights.baseWeight));
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}GetAttendClassGoldCount error = {e}");
                return 0;
            }
        }

        public int GetGoldCount(Dravilix.Morton3D.Player.Question question)
        {
            // ErrorCount2 below 1 together with a right answer counts as first try and takes the
            // maximum. For CUSTOM with difficulty weight 1.0 that is 48 against a base of 40. A
            // wrong answer always ends at 0.
            double goldCount = (
                question.ErrorCount2 < 1 && question.IsRight == 1
            ) ? GetMaxGoldCount(question) : GetQuestionBaseCount(question);
            int gold = (int)Math.Ceiling(goldCount);
            if (question.IsRight != 1)
            {
                gold = 0;
            }
            return gold;
        }

        /// <summary>
        /// Same calculation as the overload above, but the right-or-wrong state comes from the
        /// caller instead of question.IsRight, so a result can be priced before it is stored on the
        /// question.
        /// </summary>
        public int GetGoldCount(Dravilix.Morton3D.Player.Question question, int isRight)
        {
            double goldCount = (
                question.ErrorCount2 < 1 && isRight == 1
            ) ? GetMaxGoldCount(question) : GetQuestionBaseCount(question);
            int gold = (int)Math.Ceiling(goldCount);
            if (isRight != 1)
            {
                gold = 0;
            }
            return gold; // 答对返回实际的gold，答错返回0金币。
        }

        public bool IsGoldReceived(Dravilix.Morton3D.Player.Question question, int nodeId)
        {
            // 课程进度通过才显示金币提示，回看不显示金币提示。
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
            bool isNodePassed = courseProxy.IsCurrentNodePassed();
            bool hasGoldRecord = HasGoldRecord(nodeId, question.examination.SourceId, question.examination.BusinessKey);
            // Gold counts as received when a gold record already exists for this exam or the
            // current node is already passed.
            bool result = hasGoldRecord || isNodePassed;

            // With the question test switch on, this always reports not received, so the gold
            // prompt shows every time.
            if (IsQuestionOpen)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Prices a class exam as a whole. Each question first gets its own type-based gold without
        /// behaviour weight. Then one weight from the CLASS_EXAM rule scales both every correct
        /// question's gold and the exam total.
        /// </summary>
        private double FillExamQuestionResults(Dravilix.Morton3D.Player.Examination exam, ExaminationQuestionResults examResult)
        {
            try
            {
                double examTotalGold = 0;
                bool isAllCorrect = true;
                // One wrong answer or one retry anywhere makes the exam not all-correct, and that
                // lowers the weight for every question in it.
                foreach (var item in exam.questions)
                {
                    if (item.IsRight != 1 || item.ErrorCount2 > 0)
                    {
                        isAllCorrect = false;
                        break;
                    }
                }

                var questionRuleCfg = GetQuestionRule("CLASS_EXAM");
                var behaviorWeights = questionRuleCfg?.behaviorWeights;

                foreach (var item in exam.questions)
                {
                    double questionBaseGold = GetQuestionBaseCount(item, false);
                    if (item.IsRight == 1) examTotalGold += questionBaseGold;
                    var questionResult = new QuestionResult();
                    questionResult.QuestionId = item.id;
                    questionResult.IsFirstTryCorrect = item.IsRight == 1 && item.ErrorCount2 == 0;
                    if (item.IsRight != 1)
                    {
                        questionResult.GoldEarned = 0;
                        questionResult.GoldEarnedFloat = 0;
                    }
                    else
                    {
                        if (behaviorWeights != null)
                        {
                            questionBaseGold *= isAllCorrect ? behaviorWeights.allCorrectWeight : behaviorWeights.baseWeight;
                        }
                        questionResult.GoldEarned = (int)Math.Ceiling(questionBaseGold);
                        questionResult.GoldEarnedFloat = questionBaseGold;
                    }
                    examResult.SetQuestionResult(item.id, questionResult);
                }
                if (behaviorWeights != null)
                {
                    // Three correct questions worth 10 each give 30 × 1.2 = 36 when all are
                    // first-try. With one wrong, the two correct give 20 × 1 = 20. The stored
                    // per-question values are weighted the same way, as 12 or 10.
                    examTotalGold *= isAllCorrect ? behaviorWeights.allCorrectWeight : behaviorWeights.baseWeight;
                }
                return examTotalGold;
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}FillExamQuestionResults error = {e}");
                return 0;
            }
        }

        /// <summary>
        /// Prices a quick-answer exam like a class exam but with the QUICK_ANSWER rule's weights.
        /// It then adds any time bonus from the exam's game-play object to the total only, not to
        /// any single question.
        /// </summary>
        private double FillQuickAnswerResults(Dravilix.Morton3D.Player.Examination exam, ExaminationQuestionResults examResult)
        {
            try
            {
                double examTotalGold = 0;
                bool isAllCorrect = true;
                foreach (var item in exam.questions)
                {
                    if (item.IsRight != 1 || item.ErrorCount2 > 0)
                    {
                        isAllCorrect = false;
                        break;
                    }
                }

                var questionRuleCfg = GetQuestionRule("QUICK_ANSWER");
                var behaviorWeights = questionRuleCfg?.behaviorWeights;

                foreach (var item in exam.questions)
                {
                    double questionBaseGold = GetQuestionBaseCount(item, false);
                    if (item.IsRight == 1) examTotalGold += questionBaseGold;
                    var questionResult = new QuestionResult();
                    questionResult.QuestionId = item.id;
                    questionResult.IsFirstTryCorrect = item.IsRight == 1 && item.ErrorCount2 == 0;
                    if (item.IsRight != 1)
                    {
                        questionResult.GoldEarned = 0;
                        questionResult.GoldEarnedFloat = 0;
                    }
                    else
                    {
                        if (behaviorWeights != null)
                        {
                            questionBaseGold *= isAllCorrect ? behaviorWeights.allCorrectWeight : behaviorWeights.baseWeight;
                        }
                        questionResult.GoldEarned = (int)Math.Ceiling(questionBaseGold);
                        questionResult.GoldEarnedFloat = questionBaseGold;
                    }
                    examResult.SetQuestionResult(item.id, questionResult);
                }
                if (behaviorWeights != null)
                {
                    examTotalGold *= isAllCorrect ? behaviorWeights.allCorrectWeight : behaviorWeights.baseWeight;
                }

                // The time bonus is added after the all-correct weight, so it is never multiplied.
                // For example, 36 + 5 gives 41.
                if (exam.examGamePlay is QuickAnswerExamGamePlay play)
                {
                    examTotalGold += play.timeBonusGold;
                }

                return examTotalGold;
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}FillQuickAnswerResults error = {e}");
                return 0;
            }
        }

        /// <summary>
        /// Records per-question results and an exam gold total for one exam on one node. It creates
        /// the chapter and exam containers on first use. The way questions are priced depends on
        /// the exam's checkpoint type.
        /// </summary>
        public void SetExaminationQuestionResults(int chapterId, int nodeId, Dravilix.Morton3D.Player.Examination exam, bool submit = false)
        {
            GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy(nameof(GoldProxy)) as GoldProxy;
            if (exam == null)
            {
                return;
            }

            if (!chapterExminationResult.ContainsKey(chapterId))
            {
                var chapter = new ChapterExminationResult();
                chapter.ChapterId = chapterId;
                chapterExminationResult[chapterId] = chapter;
            }

            var examResult = chapterExminationResult[chapterId].GetExaminationResults(nodeId, exam.SourceId);
            if (examResult == null)
            {
                examResult = new ExaminationQuestionResults(nodeId, exam.SourceId);
                examResult.NodeId = nodeId;
                examResult.businessKey = exam.BusinessKey;
                chapterExminationResult[chapterId].AddExaminationQuestionResults(nodeId, exam.SourceId, examResult);
            }
            // A submitted exam is frozen: later calls return before recalculating, so the gold
            // stored at submission is kept.
            if (examResult.IsSubmitted)
            {
                return;
            }
            // The flag is set before this pass is priced, so a submitting call still records its
            // results and only the calls after it are ignored.
            examResult.IsSubmitted = submit;

            double examTotalGold = 0;
            bool isClass = exam.writeCheckpointType == "CLASS_EXAM";
            bool isQuickAnswer = exam.writeCheckpointType == "QUICK_ANSWER";

            if (isClass)
            {
                examTotalGold = FillExamQuestionResults(exam, examResult);
            }
            else if (isQuickAnswer)
            {
                examTotalGold = FillQuickAnswerResults(exam, examResult);
            }
            else
            {
                foreach (var item in exam.questions)
                {
                    LitJson.JsonData examData = item.QuestionData(true);
                    int isHomework = examData.ReadInt("isHomework", 0);
                    QuestionGameDataGold questionGameDataGold = item.gameData as QuestionGameDataGold;
                    // Invalid questions, homework, questions with IsRight of 2 and questions whose
                    // game data says hasGold false get no result at all. They add no gold and are
                    // left out of the quality statistics.
                    if (true == goldProxy.IsInvalidQuestion(item) || 1 == isHomework || item.IsRight == 2
                        || (questionGameDataGold != null && questionGameDataGold.hasGold == false))
                    {
                        continue;
                    }

                    var questionResult = new QuestionResult();
                    questionResult.QuestionId = item.id;
                    questionResult.IsFirstTryCorrect = item.IsRight == 1 && item.ErrorCount2 == 0;

                    // A skipped question, or game data reporting isFirstTryCorrect as 0, overrides
                    // the attempt counters and is never first-try.
                    if (item.IsSkip || (questionGameDataGold != null && questionGameDataGold.isFirstTryCorrect == 0))
                    {
                        questionResult.IsFirstTryCorrect = false;
                    }

                    bool isDebug = item.QuestionType == "DEBUG";

                    // DEBUG questions take first-try status from behaviorInfo.isAllCorrect
                    // instead, when that info is present.
                    if (isDebug && item.behaviorInfo != null)
                    {
                        questionResult.IsFirstTryCorrect = item.behaviorInfo.isAllCorrect == 1;
                    }

                    if (item.IsRight != 1 || item.IsSkip)
                    {
                        questionResult.GoldEarned = 0;
                        questionResult.GoldEarnedFloat = 0;
                    }
                    else
                    {
                        // Non-DEBUG first-try answers get the maximum; every other correct answer
                        // gets the base with behaviour weight. DEBUG always starts from the base:
                        // with difficulty weight 1.1, 10 × 3 × 1 × 1.1 = 33, plus a bonusNum of 5,
                        // stores 38.
                        double baseValue = (questionResult.IsFirstTryCorrect && !isDebug) ? GetMaxGoldCount(item) : GetQuestionBaseCount(item, true);
                        if (!isDebug)
                        {
                            questionResult.GoldEarned = (int)Math.Ceiling(baseValue);
                            questionResult.GoldEarnedFloat = baseValue;
                        }
                        else
                        {
                            // debug专门优化
                            int gold = (int)Math.Ceiling(baseValue);
                            if (item.behaviorInfo != null && item.behaviorInfo.bonusNum >= 0)
                            {
                                gold += item.behaviorInfo.bonusNum;
                            }
                            questionResult.GoldEarned = gold;
                            questionResult.GoldEarnedFloat = gold;
                        }
                    }

                    examResult.SetQuestionResult(item.id, questionResult);
                    // Results are stored for every priced question, but only supported questions
                    // add to the exam total, so the statistics can include answers that earned no
                    // counted gold.
                    if (goldProxy.IsSupportedQuestion(item))
                    {
                        examTotalGold += questionResult.GoldEarned;
                    }
                }
            }

            if (goldProxy.IsNotSupportedExam(exam))
            {
                GoldLog.Log($"SetExaminationQuestionResults NotSupportedExam, chapterId-{chapterId}, nodeId-{nodeId}, examId-{exam.SourceId}, key-{exam.BusinessKey}");
            }
            else
            {
                // The fractional total is rounded up once, after all questions are summed. For
                // example, 35.2 is stored as 36.
                int examTotalGoldInt = (int)Math.Ceiling(examTotalGold);
                GoldLog.Log($"SetExaminationQuestionResults chapterId-{chapterId}, nodeId-{nodeId}, examId-{exam.SourceId}, key-{exam.BusinessKey}, gold-{examTotalGold}");
                SetGoldAmount(chapterId, nodeId, exam.SourceId, exam.BusinessKey, examTotalGoldInt, TimeUtil.GetTimestampMillisecond());
            }
        }

        /// <summary>
        /// Pausing marks the session as having gone to the background, which removes the full-focus
        /// highlight, and saves straight away because the app may not resume.
        /// </summary>
        public void OnApplicationPaused(bool paused)
        {
            isPaused = paused;
            if (paused)
            {
                learningEventRecord.HasBackgroundEvent = true;
                SaveLearningEventCache();
            }
        }

        /// <summary>
        /// Meant to be called once per frame. Learning time grows by each frame's deltaTime while
        /// not paused, and the record is saved about every ten seconds.
        /// </summary>
        public void Update()
        {
            if (!isPaused)
            {
                timer10Seconds += UnityEngine.Time.deltaTime;
                learningEventRecord.AddLearningDurationSeconds(UnityEngine.Time.deltaTime);
                if (timer10Seconds > 10f)
                {
                    // Subtracting 10 keeps the remainder, so 10.3 s becomes 0.3 s and saves do not
                    // drift by the frame overshoot.
                    timer10Seconds -= 10f;
                    SaveLearningEventCache();
                }
            }
        }

        public List<HighLightItemData> GetHighLightItemDatas()
        {
            List<HighLightItemData> highLightItems = new List<HighLightItemData>();

            try
            {
                var lessonProxy = VeryFacade.Instance.RetrieveProxy(nameof(LessonProxy)) as LessonProxy;
                var appProxy = VeryFacade.Instance.RetrieveProxy(nameof(AppProxy)) as AppProxy;

                var unit = appProxy.GetLearningUnit();
                LessonLevelUnitData lessonLevelUnitData = unit?.lessonLevelUnitData;
                // Highlights apply only to a gold-reward unit whose highlight gold is not yet
                // recorded, or to any gold-reward unit when the test switch is on.
                if (lessonProxy.IsGoldRewardUnit(lessonLevelUnitData, false) && (HighLightGoldRecorded == false || IsHighLightOpen))
                {
                    // Quality gives at most one item and behaviour up to three, added in that
                    // order. When trimming to three, behaviour items are dropped from the end, the
                    // on-time item first.
                    highLightItems.AddRange(GetQualityHighLight());
                    highLightItems.AddRange(GetBehaviourHighLight());
                    // 最多3个高光。
                    if (highLightItems.Count > 3)
                    {
                        highLightItems = highLightItems.GetRange(0, 3);
                    }
                }

                return highLightItems;
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError($"{TAG}GetHighLightItemDatas error = {e}");
                return highLightItems;
            }
        }

        public List<HighLightItemData> GetQualityHighLight()
        {
            List<HighLightItemData> highLightItems = new List<HighLightItemData>();

            // The quality rule is found by the string "quality". If the table lacks it, no quality
            // highlight is produced.
            BonusRuleCfg cfg = goldRuleConfig.GetBonusRuleByType(GetHighLightTypeString(HighLightType.Quality));
            if (cfg != null)
            {
                ExaminationStatistics examinationStatistics = GetExaminationStatistics();
                if (examinationStatistics.TotalAnsweredCount > 0)
                {
                    // 已答题目数等于全对题目数，显示全部全对，否则判断是否连续认真，最后判断认真。
                    if (examinationStatistics.TotalAnsweredCount == examinationStatistics.FirstTryCorrectCount)
                    {
                        HighLightItemData highLightItem = new HighLightItemData();
                        highLightItem.highLightType = HighLightType.Quality;
                        highLightItem.level = 3;
                        highLightItem.title = "全部一次答对";
                        highLightItem.goldNum = (int)Math.Ceiling(cfg.GetCoin(highLightItem.level));
                        highLightItem.num = examinationStatistics.TotalAnsweredCount;
                        highLightItem.highLightUnit = HighLightUnit.Question;
                        highLightItems.Add(highLightItem);
                    }
                    else if (examinationStatistics.MaxConsecutiveFirstTryCorrect > examinationStatistics.TotalAnsweredCount / 2f)
                    {
                        HighLightItemData highLightItem = new HighLightItemData();
                        highLightItem.highLightType = HighLightType.Quality;
                        highLightItem.level = 2;
                        highLightItem.title = "连续一次答对";
                        highLightItem.goldNum = (int)Math.Ceiling(cfg.GetCoin(highLightItem.level));
                        highLightItem.num = examinationStatistics.MaxConsecutiveFirstTryCorrect;
                        highLightItem.highLightUnit = HighLightUnit.Question;
                        highLightItems.Add(highLightItem);
                    }
                    else if (examinationStatistics.FirstTryCorrectCount > examinationStatistics.TotalAnsweredCount / 2f)
                    {
                        HighLightItemData highLightItem = new HighLightItemData();
                        highLightItem.highLightType = HighLightType.Quality;
                        highLightItem.level = 1;
                        highLightItem.title = "一次答对";
                        highLightItem.goldNum = (int)Math.Ceiling(cfg.GetCoin(highLightItem.level));
                        highLightItem.num = examinationStatistics.FirstTryCorrectCount;
                        highLightItem.highLightUnit = HighLightUnit.Question;
                        highLightItems.Add(highLightItem);
                    }
                }
            }

            return highLightItems;
        }

        public List<HighLightItemData> GetSpeedHighLight()
        {
            List<HighLightItemData> highLightItems = new List<HighLightItemData>();
            return highLightItems;
        }

        public List<HighLightItemData> GetBehaviourHighLight()
        {
            List<HighLightItemData> highLightItems = new List<HighLightItemData>();

            BonusRuleCfg cfg = goldRuleConfig.GetBonusRuleByType(GetHighLightTypeString(HighLightType.Behaviour));
            if (cfg != null)
            {
                // Full focus requires that neither a background event nor an idle event was
                // recorded. Its num is learning time in whole minutes rounded up, so 125 s shows
                // as 3.
                if (!learningEventRecord.HasBackgroundEvent && !learningEventRecord.HasIdleEvent)
                {
                    HighLightItemData highLightItem = new HighLightItemData();
                    highLightItem.highLightType = HighLightType.Behaviour;
                    highLightItem.level = 3;
                    highLightItem.title = "全程专注";
                    highLightItem.highLightUnit = HighLightUnit.Focus;
                    highLightItem.num = (int)Math.Ceiling(learningEventRecord.LearningDurationSeconds / 60f);
                    highLightItem.goldNum = (int)Math.Ceiling(cfg.GetCoin(highLightItem.level));
                    highLightItems.Add(highLightItem);
                }

                // Videos count only when at least 95 percent watched; videos with a zero total
                // duration are never counted.
                int videoCount = GetVideoCountAboveThreshold(0.95f);
                if (videoCount > 0)
                {
                    HighLightItemData highLightItem = new HighLightItemData();
                    highLightItem.highLightType = HighLightType.Behaviour;
                    highLightItem.level = 2;
                    highLightItem.title = "认真观看视频";
                    highLightItem.num = videoCount;
                    highLightItem.highLightUnit = HighLightUnit.Video;
                    highLightItem.goldNum = (int)Math.Ceiling(cfg.GetCoin(highLightItem.level));
                    highLightItems.Add(highLightItem);
                }

                var appProxy = VeryFacade.Instance.RetrieveProxy(nameof(AppProxy)) as AppProxy;
                var unit = appProxy.GetLearningUnit();
                var lessonLevelUnitData = unit?.lessonLevelUnitData;
                if (lessonLevelUnitData != null)
                {
                    UnityEngine.Debug.Log($"{TAG} finishTime = {lessonLevelUnitData.unitUser.finishTime} , openTime = {lessonLevelUnitData.unitUser.openTime}");
                    // The finish and open times are compared against 86,400,000, which is one day
                    // when the times are milliseconds. num is fixed at 24 to match that window.
                    if (lessonLevelUnitData.unitUser.finishTime - lessonLevelUnitData.unitUser.openTime < 1 * 24 * 60 * 60 * 1000)
                    {
                        HighLightItemData highLightItem = new HighLightItemData();
                        highLightItem.highLightType = HighLightType.Behaviour;
                        highLightItem.level = 1;
                        highLightItem.title = "及时完课";
                        highLightItem.goldNum = (int)Math.Ceiling(cfg.GetCoin(highLightItem.level));
                        highLightItem.num = 1 * 24;
                        highLightItem.highLightUnit = HighLightUnit.InTime;
                        highLightItems.Add(highLightItem);
                    }
                }
            }

            return highLightItems;
        }

        public HighLightItemData GetWeeklyFinishHighLight()
        {
            // The highlight test switch returns the weekly item at once, with its fixed 100 coins
            // and level 4, without checking the unit.
            if (IsHighLightOpen)
            {
                HighLightItemData highLightItem = new HighLightItemData();
                highLightItem.highLightType = HighLightType.Behaviour;
                highLightItem.level = 4;
                highLightItem.title = "7天内完课";
                highLightItem.goldNum = 100;
                return highLightItem;
            }
            else if (IsWeeklyFinishRewardOpen == false || ShowGoldWhenComplete == false)
            {
                return null;
            }
            else
            {
                var appProxy = VeryFacade.Instance.RetrieveProxy(nameof(AppProxy)) as AppProxy;
                var unit = appProxy.GetLearningUnit();
                var lessonLevelUnitData = unit?.lessonLevelUnitData;
                if (lessonLevelUnitData == null || lessonLevelUnitData.IsWeeklyFinished() == false)
                {
                    return null;
                }
                else
                {
                    HighLightItemData highLightItem = new HighLightItemData();
                    highLightItem.highLightType = HighLightType.Behaviour;
                    highLightItem.level = 4;
                    highLightItem.title = "7天内完课";
                    highLightItem.goldNum = 100;
                    return highLightItem;
                }
            }
        }

        /// <summary>
        /// The strings match the ruleType names in the bonus rule table. Any other value maps to
        /// "unknown", which matches no rule.
        /// </summary>
        public static string GetHighLightTypeString(HighLightType highLightType)
        {
            return highLightType switch
            {
                HighLightType.Quality => "quality",
                HighLightType.Behaviour => "behavior",
                HighLightType.Speed => "speed",
                _ => "unknown"
            };
        }

        public LitJson.JsonData GetHighLightEventData()
        {
            LitJson.JsonData eventData = new LitJson.JsonData();
            eventData.SetJsonType(LitJson.JsonType.Array);

            List<HighLightItemData> highLightItems = GetHighLightItemDatas();
            // The weekly item is appended after GetHighLightItemDatas trims to three, so the event
            // data can hold four entries.
            HighLightItemData highLightItemData = GetWeeklyFinishHighLight();
            if (highLightItemData != null)
            {
                highLightItems.Add(highLightItemData);
            }

            foreach (var highLightItem in highLightItems)
            {
                // Each highlight becomes an object with its type string and a one-element subitems
                // array holding its level, for example {"type":"quality","subitems":[3]}.
                LitJson.JsonData item = new LitJson.JsonData();
                item["type"] = GetHighLightTypeString(highLightItem.highLightType);
                LitJson.JsonData subItems = new LitJson.JsonData();
                subItems.SetJsonType(LitJson.JsonType.Array);
                subItems.Add(highLightItem.level);
                item["subitems"] = subItems;
                eventData.Add(item);
            }

            return eventData;
        }

        public void SaveChapterExaminationResultsToFile()
        {
            try
            {
                // The examination results are written through SaveExamCache, so the shared file
                // keeps its two-key object with the gold records.
                SaveExamCache();

                UnityEngine.Debug.Log("[SaveChapterExaminationResultsToFile] Data saved successfully.");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"[SaveChapterExaminationResultsToFile] Error: {e.Message}");
            }
        }

        public void LoadChapterExaminationResultsFromFile()
        {
            try
            {
                // If no unit has been set up, userGoldCache is null and this read throws; the
                // catch below then leaves the results empty.
                string jsonString = userGoldCache.Read(examFileName);
                if (!string.IsNullOrEmpty(jsonString))
                {
                    // 反序列化 JSON 为字典
                    LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(jsonString);
                    chapterExminationResult.Clear();
                    // Reads the two-key object written by SaveExamCache as well as a bare array
                    // like the one from SerializeExaminationResultsMapToJson, by unwrapping the
                    // key when it is present.
                    if (jsonData.IsObject && jsonData.ContainsKey("ChapterExaminationResults"))
                    {
                        jsonData = jsonData["ChapterExaminationResults"];
                    }

                    // This expects an array of chapter results, either at the root or under
                    // the "ChapterExaminationResults" key.
                    for (int i = 0; i < jsonData.Count; ++i)
                    {
                        var chapterJson = jsonData[i];
                        ChapterExminationResult chapter = ChapterExminationResult.FromJson(chapterJson);
                        if (chapter != null)
                        {
                            chapterExminationResult[chapter.ChapterId] = chapter;
                        }
                    }
                }
                else
                {
                    chapterExminationResult.Clear();
                }

                UnityEngine.Debug.Log("[LoadChapterExaminationResultsFromFile] Data loaded successfully.");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"[LoadChapterExaminationResultsFromFile] Error: {e.Message}");

                // 异常时清空内存数据
                chapterExminationResult.Clear();
            }
        }

        /// <summary>
        /// Returns the stored first-try flag for one question. A missing chapter, exam or question
        /// returns true, so unknown questions are treated as first-try correct.
        /// </summary>
        public bool GetCalculusFirstTry(int chapterId, int nodeId, int sourceId, int questionId)
        {
            if (chapterExminationResult.ContainsKey(chapterId))
            {
                ChapterExminationResult chapterResult = chapterExminationResult[chapterId];
                ExaminationQuestionResults result = chapterResult.GetExaminationResults(nodeId, sourceId);
                if (result != null && result.QuestionResults.ContainsKey(questionId))
                {
                    return result.QuestionResults[questionId].IsFirstTryCorrect;
                }
            }
            return true; // 默认返回 true，如果没有找到对应的记录
        }

        public int GetVideoCountAboveThreshold(float threshold = 0.95f)
        {
            int count = 0;

            foreach (var chapter in videoDurationsMap.Values)
            {
                foreach (var video in chapter.videoDurationMap)
                {
                    var durationData = video.Value;
                    if (durationData.TotalDurationMs > 0)
                    {
                        // The cast to float makes this a fractional division: 96,000 of 100,000 ms
                        // gives 0.96 and counts, while integer division would give 0.
                        float progressRatio = (float)durationData.WatchedDurationMs / durationData.TotalDurationMs;
                        if (progressRatio >= threshold)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }
    }
}
