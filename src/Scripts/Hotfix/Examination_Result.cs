/*
 * Models per-question answer results, groups them by exercise and then by chapter, and separately
 * keeps per-chapter video watch durations and calculation-board gold awards, each convertible to
 * and from LitJson data. The chapter-level classes hold dictionaries keyed by strings built from
 * record fields joined with underscores, such as nodeId 12 and sourceId 3 giving "12_3". ToJson
 * writes only the dictionary values as an array, and FromJson rebuilds each key from the loaded
 * record's own fields, so a later entry with the same fields replaces an earlier one. Nested
 * ToJson and FromJson calls carry data down the chain: chapter to exercise to question, or chapter
 * to video or gold record.
 */
using System;
using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 单个题目的考试结果记录
    /// </summary>
    public class QuestionResult
    {
        /// <summary>
        /// 题目ID
        /// </summary>
        public int QuestionId { get; set; }
        
        /// <summary>
        /// 获得的金币数量（最终提交的结果）
        /// </summary>
        public int GoldEarned { get; set; }
        
        /// <summary>
        /// 获得的金币数量（高精度浮点数，用作计算过程）
        /// </summary>
        public double GoldEarnedFloat { get; set; }
        
        /// <summary>
        /// 是否是首次尝试就正确
        /// </summary>
        public bool IsFirstTryCorrect { get; set; }

        /// <summary>
        /// FromJson starts from these defaults, so any key absent from the JSON keeps 0 or false.
        /// </summary>
        public QuestionResult()
        {
            QuestionId = 0;
            GoldEarned = 0;
            GoldEarnedFloat = 0;
            IsFirstTryCorrect = false;
        }

        public QuestionResult(int questionId, int goldEarned, bool isFirstTryCorrect = false)
        {
            QuestionId = questionId;
            GoldEarned = goldEarned;
            GoldEarnedFloat = goldEarned; // 初始化时，浮点值等于整数值
            IsFirstTryCorrect = isFirstTryCorrect;
        }

        /// <summary>
        /// Writes both GoldEarned and GoldEarnedFloat, so a round trip through FromJson keeps the
        /// two values even when they differ.
        /// </summary>
        public JsonData ToJson()
        {
            JsonData jsonData = new JsonData();
            jsonData["QuestionId"] = QuestionId;
            jsonData["GoldEarned"] = GoldEarned;
            jsonData["GoldEarnedFloat"] = GoldEarnedFloat; // 包含浮点精度数据
            jsonData["IsFirstTryCorrect"] = IsFirstTryCorrect;
            return jsonData;
        }

        public string ToJsonString()
        {
            // The outer ToJson is LitJson's serializer, turning the tree built above into a JSON
            // string.
            return ToJson().ToJson();
        }

        public static QuestionResult FromJson(JsonData jsonData)
        {
            if (jsonData == null) return null;
            
            var result = new QuestionResult();
            if (jsonData.ContainsKey("QuestionId")) {
                // The explicit casts are LitJson conversions and expect the same JSON types that
                // ToJson writes: int, int, double and bool for these four keys.
                result.QuestionId = (int)jsonData["QuestionId"];
            }
            if (jsonData.ContainsKey("GoldEarned")) {
                result.GoldEarned = (int)jsonData["GoldEarned"];
            }
            if (jsonData.ContainsKey("GoldEarnedFloat")) {
                result.GoldEarnedFloat = (double)jsonData["GoldEarnedFloat"];
            }
            if (jsonData.ContainsKey("IsFirstTryCorrect")) {
                result.IsFirstTryCorrect = (bool)jsonData["IsFirstTryCorrect"];
            }
            return result;
        }
    }

    /// <summary>
    /// 单个课堂练习的题目结果记录
    /// </summary>
    /// 
    public class ExaminationQuestionResults
    {
        /// <summary>
        /// NodeId and SourceId together form this record's key in ChapterExminationResult;
        /// businessKey is written to JSON but takes no part in that key.
        /// </summary>
        public int SourceId { get; set; }
        public string businessKey { get; set; }
        public int NodeId { get; set; }
        
        /// <summary>
        /// 题目结果字典，Key: questionId, Value: QuestionResult
        /// </summary>
        public Dictionary<int, QuestionResult> QuestionResults { get; set; } = new Dictionary<int, QuestionResult>();
        
        /// <summary>
        /// 当前练习的总共获得的金币数
        /// </summary>
        public int TotalGoldEarned 
        { 
            get 
            {
                // Sums the integer GoldEarned values and ignores GoldEarnedFloat; results of 3 and
                // 5 give 8, and an empty map gives 0. It is recomputed on each read and is not
                // serialized.
                int total = 0;
                foreach (var result in QuestionResults)
                {
                    total += result.Value.GoldEarned;
                }
                return total;
            }
        }
        
        /// <summary>
        /// 是否已提交到服务器
        /// </summary>
        public bool IsSubmitted { get; set; } = false;
        
        /// <summary>
        /// 服务器返回的增加金币数（用于UI显示）
        /// </summary>
        public int ServerReturnedGold { get; set; } = 0;
        
        public ExaminationQuestionResults() { }

        /// <summary>
        /// nodeId comes first, then sourceId, the same order as the key in ChapterExminationResult.
        /// </summary>
        public ExaminationQuestionResults(int nodeId, int sourceId)
        {
            SourceId = sourceId;
            NodeId = nodeId;
        }
        

        
        /// <summary>
        /// 设置题目结果
        /// </summary>
        public void SetQuestionResult(int questionId, QuestionResult result)
        {
            // Adds or replaces by questionId; the map key comes from the argument, not from
            // result.QuestionId, while FromJson keys by result.QuestionId.
            if (QuestionResults.ContainsKey(questionId))
            {
                QuestionResults[questionId] = result;
            }
            else
            {
                QuestionResults.Add(questionId, result);
            }
        }
        
        /// <summary>
        /// 获取题目结果
        /// </summary>
        public QuestionResult GetQuestionResult(int questionId)
        {
            // A missing question yields a fresh default record with id 0 that is not added to the
            // map, so changes made to it are not kept.
            return QuestionResults.ContainsKey(questionId) ? QuestionResults[questionId] : new QuestionResult();
        }
        

        
        public JsonData ToJson()
        {
            JsonData jsonData = new JsonData();
            jsonData["SourceId"] = SourceId;
            jsonData["businessKey"] = businessKey;
            jsonData["NodeId"] = NodeId;
            // IsSubmitted travels with the record, so a reload keeps whether it was already sent.
            jsonData["IsSubmitted"] = IsSubmitted;
            
            // 序列化题目结果数组
            JsonData questionResultsJson = new JsonData();
            // Setting the array type first means the value is an array even when no results are
            // added.
            questionResultsJson.SetJsonType(JsonType.Array);
            // Only the values are written; the dictionary keys are not stored and are rebuilt from
            // each QuestionId on load.
            foreach (var result in QuestionResults)
            {
                // Each question is serialized by QuestionResult.ToJson, so the per-question JSON
                // keys are defined there.
                JsonData questionJson = result.Value.ToJson();
                questionResultsJson.Add(questionJson);
            }
            jsonData["QuestionResults"] = questionResultsJson;
            
            return jsonData;
        }

        public string ToJsonString()
        {
            return ToJson().ToJson();
        }

        public static ExaminationQuestionResults FromJson(JsonData jsonData)
        {
            if (jsonData == null) return null;
            
            var result = new ExaminationQuestionResults();
            if (jsonData.ContainsKey("SourceId")) result.SourceId = (int)jsonData["SourceId"];
            // businessKey is read only when present and not null; otherwise it stays null.
            if (jsonData.ContainsKey("businessKey") && jsonData["businessKey"] != null) result.businessKey = (string)jsonData["businessKey"];
            if (jsonData.ContainsKey("NodeId")) result.NodeId = (int)jsonData["NodeId"];
            if (jsonData.ContainsKey("IsSubmitted")) result.IsSubmitted = (bool)jsonData["IsSubmitted"];
            
            // 反序列化题目结果数组
            if (jsonData.ContainsKey("QuestionResults") && jsonData["QuestionResults"] != null)
            {
                var questionResultsArray = jsonData["QuestionResults"];
                // Each element goes through QuestionResult.FromJson; a later element with the same
                // QuestionId overwrites an earlier one, and an element without QuestionId is
                // stored under 0.
                for (int i = 0; i < questionResultsArray.Count; i++)
                {
                    var questionJson = questionResultsArray[i];
                    var questionResult = QuestionResult.FromJson(questionJson);
                    if (questionResult != null)
                    {
                        result.QuestionResults[questionResult.QuestionId] = questionResult;
                    }
                }
            }
            
            return result;
        }
    }

    /// <summary>
    /// 整个课程的考试结果记录
    /// </summary>
    public class ChapterExminationResult
    {
        /// <summary>
        /// ChapterId is the only scalar written beside the results array and is not part of any map
        /// key.
        /// </summary>
        public int ChapterId { get; set; }
        
        /// <summary>
        /// 考试结果映射表，Key: "nodeId_sourceId", Value: ExaminationQuestionResults
        /// </summary>
        public Dictionary<string, ExaminationQuestionResults> examinationQuestionResultsMap = new Dictionary<string, ExaminationQuestionResults>();
        
        /// <summary>
        /// 添加考试结果
        /// </summary>
        public void AddExaminationQuestionResults(int nodeId, int sourceId, ExaminationQuestionResults examinationResults)
        {
            // A null argument is ignored and leaves any existing entry in place. The key uses the
            // nodeId and sourceId arguments, not the record's own NodeId and SourceId, whereas
            // FromJson keys by the record's fields.
            if (examinationResults != null)
            {
                // nodeId 12 and sourceId 3 give "12_3"; the underscore keeps this apart from
                // nodeId 1 and sourceId 23, which give "1_23".
                string key = $"{nodeId}_{sourceId}";
                if (examinationQuestionResultsMap.ContainsKey(key))
                {
                    examinationQuestionResultsMap[key] = examinationResults;
                }
                else
                {
                    examinationQuestionResultsMap.Add(key, examinationResults);
                }
            }
        }
        
        /// <summary>
        /// 获取考试结果
        /// </summary>
        public ExaminationQuestionResults GetExaminationResults(int nodeId, int sourceId)
        {
            string key = $"{nodeId}_{sourceId}";
            // Returns null, not an empty record, when nothing is stored for the pair.
            return examinationQuestionResultsMap.ContainsKey(key) ? examinationQuestionResultsMap[key] : null;
        }
        

        
        /// <summary>
        /// 移除考试结果
        /// </summary>
        public bool RemoveExaminationResults(int nodeId, int sourceId)
        {
            string key = $"{nodeId}_{sourceId}";
            // Returns true only when an entry was present and has been removed.
            return examinationQuestionResultsMap.Remove(key);
        }
        
        /// <summary>
        /// 检查是否包含指定考试的结果
        /// </summary>
        public bool ContainsExaminationResults(int nodeId, int sourceId)
        {
            string key = $"{nodeId}_{sourceId}";
            return examinationQuestionResultsMap.ContainsKey(key);
        }
        
        /// <summary>
        /// 获取所有考试结果
        /// </summary>
        public List<ExaminationQuestionResults> GetAllExaminationResults()
        {
            // Returns a new list, so adding or removing items in it leaves the map unchanged; the
            // records inside are the same objects as in the map.
            return new List<ExaminationQuestionResults>(examinationQuestionResultsMap.Values);
        }
        
        /// <summary>
        /// 清空所有考试结果
        /// </summary>
        public void ClearAllExaminationResults()
        {
            // Clears the map but keeps ChapterId.
            examinationQuestionResultsMap.Clear();
        }
        
        public JsonData ToJson()
        {
            JsonData jsonData = new JsonData();
            jsonData.SetJsonType(JsonType.Object);
            jsonData["ChapterId"] = ChapterId;
            
            // 序列化考试结果映射表
            JsonData examinationResultsArray = new JsonData();
            examinationResultsArray.SetJsonType(JsonType.Array);
            foreach (var result in examinationQuestionResultsMap.Values)
            {
                JsonData examJson = result.ToJson();
                examinationResultsArray.Add(examJson);
            }
            jsonData["ExaminationQuestionResults"] = examinationResultsArray;
            
            return jsonData;
        }

        public string ToJsonString()
        {
            return ToJson().ToJson();
        }

        public static ChapterExminationResult FromJson(JsonData jsonData)
        {
            if (jsonData == null) return null;
            
            var result = new ChapterExminationResult();
            if (jsonData.ContainsKey("ChapterId")) result.ChapterId = (int)jsonData["ChapterId"];
            
            // 反序列化考试结果映射表
            if (jsonData.ContainsKey("ExaminationQuestionResults"))
            {
                var examinationResultsArray = jsonData["ExaminationQuestionResults"];
                // Each element is parsed as ExaminationQuestionResults and stored under its own
                // NodeId and SourceId; when two elements share that pair, the last one is kept.
                for (int i = 0; i < examinationResultsArray.Count; i++)
                {
                    var examJson = examinationResultsArray[i];
                    var examinationResult = ExaminationQuestionResults.FromJson(examJson);
                    if (examinationResult != null)
                    {
                        string key = $"{examinationResult.NodeId}_{examinationResult.SourceId}";
                        result.examinationQuestionResultsMap[key] = examinationResult;
                    }
                }
            }
            
            return result;
        }
    }

    /// <summary>
    /// 章节视频时长记录
    /// </summary>
    public class ChapterVideoDuration
    {
        /// <summary>
        /// 课程ID
        /// </summary>
        public int chapterId { get; set; }
        
        /// <summary>
        /// 视频时长映射表，Key: "nodeId_videoId", Value: VideoDuration
        /// </summary>
        public Dictionary<string, VideoDuration> videoDurationMap { get; set; } = new Dictionary<string, VideoDuration>();
        
        public ChapterVideoDuration() { }
        
        public ChapterVideoDuration(int chapterId)
        {
            this.chapterId = chapterId;
        }

        /// <summary>
        /// 设置视频时长
        /// </summary>
        public void SetVideoDuration(int nodeId, int videoId, long totalDurationMs, long watchedDurationMs)
        {
            // Always replaces: unlike ChapterGoldRecord.SetGoldAmount, a second call for the same
            // nodeId and videoId overwrites both durations, so a smaller watched time replaces a
            // larger one.
            string key = $"{nodeId}_{videoId}";
            var videoRecord = new VideoDuration(nodeId, videoId, totalDurationMs, watchedDurationMs);
            
            if (videoDurationMap.ContainsKey(key))
            {
                // 即使键存在，也更新记录
                videoDurationMap[key] = videoRecord;
            }
            else
            {
                videoDurationMap.Add(key, videoRecord);
            }
        }

        /// <summary>
        /// 获取视频时长
        /// </summary>
        public VideoDuration GetVideoDuration(int nodeId, int videoId)
        {
            string key = $"{nodeId}_{videoId}";
            // Returns null when no record exists for the pair.
            return videoDurationMap.ContainsKey(key) ? videoDurationMap[key] : null;
        }

        /// <summary>
        /// 转换为JsonData
        /// </summary>
        public JsonData ToJson()
        {
            JsonData jsonData = new JsonData();
            jsonData["chapterId"] = chapterId;
            
            // 序列化视频时长映射表
            JsonData videoDurationsArray = new JsonData();
            // Only the records are written, as an array under videoDurationMap; FromJson rebuilds
            // each "nodeId_videoId" key from NodeId and VideoId.
            videoDurationsArray.SetJsonType(JsonType.Array);
            foreach (var record in videoDurationMap.Values)
            {
                JsonData recordData = record.ToJson();
                videoDurationsArray.Add(recordData);
            }
            jsonData["videoDurationMap"] = videoDurationsArray;
            
            return jsonData;
        }

        /// <summary>
        /// 转换为字符串（JSON格式）
        /// </summary>
        public string ToJsonString()
        {
            return ToJson().ToJson();
        }

        /// <summary>
        /// 从JsonData创建ChapterVideoDuration
        /// </summary>
        public static ChapterVideoDuration FromJson(JsonData jsonData)
        {
            if (jsonData == null) return null;
            
            ChapterVideoDuration videoData = new ChapterVideoDuration();
            
            if (jsonData.ContainsKey("chapterId"))
                videoData.chapterId = (int)jsonData["chapterId"];
            
            // 反序列化视频时长映射表
            if (jsonData.ContainsKey("videoDurationMap") && jsonData["videoDurationMap"] != null)
            {
                var videoDurationsArray = jsonData["videoDurationMap"];
                for (int i = 0; i < videoDurationsArray.Count; i++)
                {
                    var recordData = videoDurationsArray[i];
                    var videoRecord = VideoDuration.FromJson(recordData);
                    if (videoRecord != null)
                    {
                        // A later record with the same NodeId and VideoId replaces an earlier one
                        // in the rebuilt map.
                        string key = $"{videoRecord.NodeId}_{videoRecord.VideoId}";
                        videoData.videoDurationMap[key] = videoRecord;
                    }
                }
            }
            
            return videoData;
        }

        /// <summary>
        /// 从JSON字符串创建ChapterVideoDuration
        /// </summary>
        public static ChapterVideoDuration FromJsonString(string jsonString)
        {
            // Null or empty input returns null without parsing; other text goes to
            // JsonMapper.ToObject, which throws on malformed JSON.
            if (string.IsNullOrEmpty(jsonString)) return null;
            
            JsonData jsonData = JsonMapper.ToObject(jsonString);
            return FromJson(jsonData);
        }
    }

    /// <summary>
    /// 章节金币记录
    /// </summary>
    public class ChapterGoldRecord
    {
        /// <summary>
        /// 课程ID
        /// </summary>
        public int chapterId { get; set; }
        
        /// <summary>
        /// 金币奖励映射表，Key: "nodeId_calcId_businessKey", Value: CalculBoardGold
        /// </summary>
        public Dictionary<string, CalculBoardGold> goldRewardMap { get; set; } = new Dictionary<string, CalculBoardGold>();
        
        public ChapterGoldRecord() { }
        
        public ChapterGoldRecord(int chapterId)
        {
            this.chapterId = chapterId;
        }

        /// <summary>
        /// 设置金币数量
        /// </summary>
        public void SetGoldAmount(int nodeId, int calcId, string businessKey, int goldAmount, long timestamp)
        {
            // With a null businessKey the interpolated key ends in an underscore; nodeId 5 and
            // calcId 7 give "5_7_".
            string key = $"{nodeId}_{calcId}_{businessKey}";
            // The record is built before the check and is simply dropped when the key already
            // exists.
            var newGoldRecord = new CalculBoardGold(nodeId, calcId, businessKey, goldAmount, timestamp);
            
            // First write wins: a later call for the same key is ignored, so amount and timestamp
            // stay as first set; 5 gold and then 8 gold for one key leaves 5.
            if (!goldRewardMap.ContainsKey(key))
            {
                // 首次获得金币
                goldRewardMap[key] = newGoldRecord;
            }
            // 如果已存在，不改变（保持首次获得的时间戳）
        }

        /// <summary>
        /// 获取金币数量
        /// </summary>
        public int GetGoldAmount(int nodeId, int calcId, string businessKey)
        {
            string key = $"{nodeId}_{calcId}_{businessKey}";
            // An unknown key yields 0, which a caller cannot tell apart from a stored amount of 0.
            return goldRewardMap.ContainsKey(key) ? goldRewardMap[key].GoldAmount : 0;
        }

        /// <summary>
        /// 转换为JsonData
        /// </summary>
        public JsonData ToJson()
        {
            // Records are written as an array of CalculBoardGold objects, each including its
            // readable Time; the dictionary keys themselves are not stored.
            JsonData jsonData = new JsonData();
            jsonData["chapterId"] = chapterId;
            
            // 序列化金币奖励映射表
            JsonData goldRewardsArray = new JsonData();
            goldRewardsArray.SetJsonType(JsonType.Array);
            foreach (var record in goldRewardMap.Values)
            {
                JsonData recordData = record.ToJson();
                goldRewardsArray.Add(recordData);
            }
            jsonData["goldRewardMap"] = goldRewardsArray;
            
            return jsonData;
        }

        /// <summary>
        /// 转换为字符串（JSON格式）
        /// </summary>
        public string ToJsonString()
        {
            return ToJson().ToJson();
        }

        /// <summary>
        /// 从JsonData创建ChapterGoldRecord
        /// </summary>
        public static ChapterGoldRecord FromJson(JsonData jsonData)
        {
            if (jsonData == null) return null;
            
            ChapterGoldRecord goldData = new ChapterGoldRecord();
            
            if (jsonData.ContainsKey("chapterId"))
                goldData.chapterId = (int)jsonData["chapterId"];
            
            // 反序列化金币奖励映射表
            if (jsonData.ContainsKey("goldRewardMap") && jsonData["goldRewardMap"] != null)
            {
                var goldRewardsArray = jsonData["goldRewardMap"];
                for (int i = 0; i < goldRewardsArray.Count; i++)
                {
                    var recordData = goldRewardsArray[i];
                    var goldRecord = CalculBoardGold.FromJson(recordData);
                    if (goldRecord != null)
                    {
                        // The key is rebuilt from the loaded fields; a null BusinessKey gives a
                        // key ending in an underscore, the same key SetGoldAmount builds for a
                        // null businessKey.
                        string key = $"{goldRecord.NodeId}_{goldRecord.CalcId}_{goldRecord.BusinessKey}";
                        goldData.goldRewardMap[key] = goldRecord;
                    }
                }
            }
            
            return goldData;
        }

        /// <summary>
        /// 从JSON字符串创建ChapterGoldRecord
        /// </summary>
        public static ChapterGoldRecord FromJsonString(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString)) return null;
            
            JsonData jsonData = JsonMapper.ToObject(jsonString);
            // Parses the text with JsonMapper.ToObject and hands the result to FromJson; null or
            // empty input gives null.
            return FromJson(jsonData);
        }
    }
    
    /// <summary>
    /// 右上角计算板金币上报结果
    /// </summary>
    public class CalculBoardGold
    {
        /// <summary>
        /// 获得金币的表达式ID
        /// </summary>
        public int CalcId { get; set; }
        
        public string BusinessKey { get; set; }
        
        public int NodeId { get; set; }
        
        /// <summary>
        /// 计算板金币获取数量
        /// </summary>
        public int GoldAmount { get; set; }
        
        /// <summary>
        /// 获取金币的时间戳
        /// </summary>
        public long Timestamp { get; set; }
        
        /// <summary>
        /// 获取金币的时间，yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string Time {
            get
            {
                // As in AttendClassGoldRecord, a zero or negative timestamp gives an empty string
                // and other values are shown in the device's local zone.
                if (Timestamp <= 0)
                    return string.Empty;
                
                DateTime dateTime = DateTimeOffset.FromUnixTimeMilliseconds(Timestamp).UtcDateTime;
                DateTime localTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, TimeZoneInfo.Local);
                return localTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        public CalculBoardGold() { }

        public CalculBoardGold(int nodeId, int calcId, string businessKey, int goldAmount, long timestamp)
        {
            NodeId = nodeId;
            CalcId = calcId;
            BusinessKey = businessKey;
            GoldAmount = goldAmount;
            Timestamp = timestamp;
        }

        /// <summary>
        /// 转换为JsonData
        /// </summary>
        public JsonData ToJson()
        {
            JsonData jsonData = new JsonData();
            jsonData["CalcId"] = CalcId;
            jsonData["BusinessKey"] = BusinessKey;
            jsonData["NodeId"] = NodeId;
            jsonData["GoldAmount"] = GoldAmount;
            jsonData["Timestamp"] = Timestamp;
            // Time is output only; FromJson ignores it and it is derived again from Timestamp.
            jsonData["Time"] = Time; // 也添加可读时间
            return jsonData;
        }

        /// <summary>
        /// 转换为字符串（JSON格式）
        /// </summary>
        public string ToJsonString()
        {
            return ToJson().ToJson();
        }

        /// <summary>
        /// 从JsonData创建CalculBoardGold
        /// </summary>
        public static CalculBoardGold FromJson(JsonData jsonData)
        {
            // Fields absent from the JSON keep their defaults, 0 for numbers and null for
            // BusinessKey, and a missing Timestamp then gives an empty Time.
            if (jsonData == null) return null;
            
            CalculBoardGold goldRecord = new CalculBoardGold();
            
            if (jsonData.ContainsKey("CalcId")) goldRecord.CalcId = (int)jsonData["CalcId"];
            if (jsonData.ContainsKey("BusinessKey") && jsonData["BusinessKey"] != null) goldRecord.BusinessKey = (string)jsonData["BusinessKey"];
            if (jsonData.ContainsKey("NodeId")) goldRecord.NodeId = (int)jsonData["NodeId"];
            if (jsonData.ContainsKey("GoldAmount")) goldRecord.GoldAmount = (int)jsonData["GoldAmount"];
            if (jsonData.ContainsKey("Timestamp")) goldRecord.Timestamp = (long)jsonData["Timestamp"];
            
            return goldRecord;
        }

        /// <summary>
        /// 从JSON字符串创建CalculBoardGold
        /// </summary>
        public static CalculBoardGold FromJsonString(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString)) return null;
            
            JsonData jsonData = JsonMapper.ToObject(jsonString);
            return FromJson(jsonData);
        }
    }

    /// <summary>
    /// 考试统计结果
    /// </summary>
    public class ExaminationStatistics
    {
        /// <summary>
        /// 首次答对的题目总数
        /// </summary>
        public int FirstTryCorrectCount { get; set; }
        
        /// <summary>
        /// 最大连续首次答对数
        /// </summary>
        public int MaxConsecutiveFirstTryCorrect { get; set; }
        
        /// <summary>
        /// 总共做对的题目数（包括首次和重试）
        /// </summary>
        public int TotalAnsweredCount { get; set; }
        
        /// <summary>
        /// Only holds three counts passed in by the caller; it has no JSON conversion and computes
        /// nothing itself.
        /// </summary>
        public ExaminationStatistics(int firstTryCorrectCount, int maxConsecutive, int totalCount)
        {
            FirstTryCorrectCount = firstTryCorrectCount;
            MaxConsecutiveFirstTryCorrect = maxConsecutive;
            TotalAnsweredCount = totalCount;
        }
    }
}
