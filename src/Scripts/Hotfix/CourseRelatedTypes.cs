/*
 * Turns LitJson JSON values into plain data objects for course units, chapter items (video,
 * project and exam), exam history, learning progress, last-committed homework, upload credentials
 * and lesson entrances. Every type has a TryParse, and most of them copy only the keys present in
 * the JSON, casting each value to the field's type, so an absent key leaves the default or an
 * earlier value in place. Lists are rebuilt by walking a JSON array and parsing each element into
 * a fresh object. ChapterItem reads itemType first and uses it to choose which info subtype to
 * build, and GetChapterName later casts back along the same choice. Some parsers catch exceptions
 * and return false or log, while others let a failed cast rise to whichever enclosing parser
 * catches it, as ChaptersData does.
 */
using System;
using System.Collections.Generic;
using LitJson;

namespace Scripts.Hotfix {

    // --- 单元相关数据 ---
    public class UnitItem {
        /// <summary>
        /// One course unit. It is filled by the JSON constructor or by TryParse, and both set only
        /// the keys the JSON contains.
        /// </summary>
        public string avatar; // 单元图标
        public int classId;
        public int completeChapter; // 已完成的章节数
        public string description;
        public int id;
        public string knowledge; // 单元知识点
        public bool locked; // 单元是否被锁
        public string lockedDesc; // 单元锁提示
        public string name; // 单元名称
        public long openTime;// 开始课程的时间
        public string pdf;
        public string mobilePdf;
        public int totalChapter; // 总章节数目
        public int unitOrder; // 单元课程的序号
        public int unitType; // 单元类型 目前是假字段，semester或者lesson
        public int courseCategoryId;

        public UnitItem() { }
        /// <summary>
        /// Discards the bool from TryParse, so a caller can't tell a partly parsed unit from a
        /// complete one; fields read before a failing key keep their parsed values.
        /// </summary>
        public UnitItem(JsonData json) {
            TryParse(json);
        }

        /// <summary>
        /// Copies the keys in the order written. A value of the wrong JSON kind makes its cast
        /// throw, and the catch returns false. For example, if "id" holds a string, avatar,
        /// classId, completeChapter and description are already set, id and every later field keep
        /// their previous values, and the result is false.
        /// </summary>
        public bool TryParse(JsonData json) {
            try {
                if (json.ContainsKey("avatar")) { avatar = (string)json["avatar"]; }
                if (json.ContainsKey("classId")) { classId = (int)json["classId"]; }
                if (json.ContainsKey("completeChapter")) { completeChapter = (int)json["completeChapter"]; }
                if (json.ContainsKey("description")) { description = (string)json["description"]; }
                if (json.ContainsKey("id")) { id = (int)json["id"]; }
                if (json.ContainsKey("knowledge")) { knowledge = (string)json["knowledge"]; }
                if (json.ContainsKey("locked")) { locked = (bool)json["locked"]; }
                if (json.ContainsKey("lockedDesc")) { lockedDesc = (string)json["lockedDesc"]; }
                if (json.ContainsKey("name")) { name = (string)json["name"]; }
                // openTime uses a long cast, unlike the int fields, so the JSON number must be
                // readable as a long.
                if (json.ContainsKey("openTime")) { openTime = (long)json["openTime"]; }
                if (json.ContainsKey("pdf")) { pdf = (string)json["pdf"]; }
                if (json.ContainsKey("mobilePdf")) { mobilePdf = (string)json["mobilePdf"]; }
                if (json.ContainsKey("totalChapter")) { totalChapter = (int)json["totalChapter"]; }
                if (json.ContainsKey("unitOrder")) { unitOrder = (int)json["unitOrder"]; }
                if (json.ContainsKey("unitType")) { unitType = (int)json["unitType"]; }
                if (json.ContainsKey("courseCategoryId")) { courseCategoryId = (int)json["courseCategoryId"]; }
                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// 判断单元课程是否完成。判断规则依据章节完成数量是否等于章节总数 
        /// </summary>
        /// <returns></returns>
        public bool IsUnitCompleted() {
            // The completeChapter > 0 test keeps a unit with no chapters from counting as
            // complete: 3 of 3 gives true, 0 of 0 gives false, and 2 of 3 gives false.
            return (completeChapter > 0 && completeChapter == totalChapter);
        }
    }

    /// <summary>
    /// Holds the list of units parsed from a JSON array.
    /// </summary>
    public class UnitsData {
        public List<UnitItem> data;

        public bool TryParse(JsonData json) {
            // The list is replaced before the try, so after a failure data is never null and holds
            // only the units added before the exception.
            data = new List<UnitItem>();
            try {
                // json.Count throws if json is null or not a collection; the catch then returns
                // false with data still empty.
                for (int i = 0; i < json.Count; i++) {
                    // The UnitItem constructor catches its own parse errors, so a malformed
                    // element is still added, holding whatever fields it managed to read, and the
                    // loop goes on.
                    data.Add(new UnitItem(json[i]));
                }
                return true;
            } catch {
                return false;
            }
        }
    }

    // --- 章节相关数据 ---
    public class SplitProjectInfo {
        /// <summary>
        /// Names the chapter that belongs to one split of a video.
        /// </summary>
        public int chapterId;

        public SplitProjectInfo() { }
        /// <summary>
        /// Like UnitItem's constructor, this ignores the TryParse result.
        /// </summary>
        public SplitProjectInfo(JsonData json) { TryParse(json); }

        public bool TryParse(JsonData json) {
            try {
                if (json.ContainsKey("chapterId")) { chapterId = (int)json["chapterId"]; }
                return true;
            } catch {
                return false;
            }
        }
    }

    /// <summary>
    /// One split of a video, with its index, its second value and the chapters linked to it.
    /// </summary>
    public class SplitInfo {
        public int index;
        public int second;
        public List<SplitProjectInfo> splitProjectInfos;
        /// <summary>
        /// TryParse never sets finished, so it stays false unless other code assigns it.
        /// </summary>
        public bool finished;

        public SplitInfo() { }
        public SplitInfo(JsonData json) { TryParse(json); }

        public bool TryParse(JsonData json) {
            try {
                if (json.ContainsKey("index")) { index = (int)json["index"]; }
                if (json.ContainsKey("second")) { second = (int)json["second"]; }
                // A missing key gives null, while a present empty array gives an empty list;
                // callers that iterate the list must handle both cases.
                if (json.ContainsKey("splitProjectInfos")) {
                    JsonData splitList = json["splitProjectInfos"];
                    splitProjectInfos = new List<SplitProjectInfo>();
                    for (int i = 0; i < splitList.Count; i++) {
                        // Each element goes through the SplitProjectInfo constructor, which
                        // catches its own errors, so bad elements are kept in a partial state.
                        splitProjectInfos.Add(new SplitProjectInfo(splitList[i]));
                    }
                } else {
                    splitProjectInfos = null;
                }
                return true;
            } catch {
                return false;
            }
        }
    }

    /// <summary>
    /// Video data for a chapter item of type VIDEO, and also for any unrecognised type, which
    /// ChapterItem.TryParse parses as video.
    /// </summary>
    public class ChapterItemVideoInfo : ChapterItemInfo {
        public string aliUrl;
        public string avatar;
        public string description;
        public int id;
        public string mobileAliUrl;
        public string mobileQiniuUrl;
        public string name;
        public string polyvUrl;
        public string qiniuUrl;
        public string videoType;
        public List<SplitInfo> splitInfos;

        /// <summary>
        /// There is no try here, so a failed cast escapes to the caller, leaving the fields before
        /// the failing key set and those after it unchanged.
        /// </summary>
        public void TryParse(JsonData jsonData) {
            if (jsonData.ContainsKey("aliUrl")) aliUrl = (string)jsonData["aliUrl"];
            if (jsonData.ContainsKey("avatar")) avatar = (string)jsonData["avatar"];
            if (jsonData.ContainsKey("description")) description = (string)jsonData["description"];
            if (jsonData.ContainsKey("id")) id = (int)jsonData["id"];
            if (jsonData.ContainsKey("mobileAliUrl")) mobileAliUrl = (string)jsonData["mobileAliUrl"];
            if (jsonData.ContainsKey("mobileQiniuUrl")) mobileQiniuUrl = (string)jsonData["mobileQiniuUrl"];
            if (jsonData.ContainsKey("name")) name = (string)jsonData["name"];
            if (jsonData.ContainsKey("polyvUrl")) polyvUrl = (string)jsonData["polyvUrl"];
            if (jsonData.ContainsKey("qiniuUrl")) qiniuUrl = (string)jsonData["qiniuUrl"];
            if (jsonData.ContainsKey("videoType")) videoType = (string)jsonData["videoType"];

            // splitInfos is null when the key is absent. Each element is parsed by the SplitInfo
            // constructor, which swallows its own errors.
            if (jsonData.ContainsKey("splitInfos")) {
                JsonData splitList = jsonData["splitInfos"];
                splitInfos = new List<SplitInfo>();
                for (int i = 0; i < splitList.Count; i++) {
                    splitInfos.Add(new SplitInfo(splitList[i]));
                }
            } else {
                splitInfos = null;
            }
        }
    }

    /// <summary>
    /// Project data for a chapter item of type PROJECT. Its TryParse copies only the keys that are
    /// present and lets cast errors propagate.
    /// </summary>
    public class ChapterItemProjectInfo : ChapterItemInfo {
        public string answer;
        public string audioUrl;
        public string avatar;
        public string challengeModeType;
        public string commitButton;
        public string correctType;
        public string defaultOpenFile;
        public string descPicture;
        public string description;
        public bool fileUploaded;
        public string grammarJudgementUrl;
        public int id;
        public string ideType;
        public string keyboardType;
        public string language;
        public string mobileAnswer;
        public string mobileProjectUrl;
        public string name;
        public int ojProblemId;
        public string pcAudioUrl;
        public string playerUrl;
        public string preloadCodeUrl;
        public string projectUrl;
        public string taskCard;
        public string tipsUrl;
        public int type;
        public int videoRecord;

        /// <summary>
        /// Each key is read only if present. The two bool fields and the three int fields (id,
        /// ojProblemId, type, videoRecord) need JSON values of matching kind, or the cast throws
        /// out of this method.
        /// </summary>
        public void TryParse(JsonData jsonData) {
            if (jsonData.ContainsKey("answer")) answer = (string)jsonData["answer"];
            if (jsonData.ContainsKey("audioUrl")) audioUrl = (string)jsonData["audioUrl"];
            if (jsonData.ContainsKey("avatar")) avatar = (string)jsonData["avatar"];
            if (jsonData.ContainsKey("challengeModeType")) challengeModeType = (string)jsonData["challengeModeType"];
            if (jsonData.ContainsKey("commitButton")) commitButton = (string)jsonData["commitButton"];
            if (jsonData.ContainsKey("correctType")) correctType = (string)jsonData["correctType"];
            if (jsonData.ContainsKey("defaultOpenFile")) defaultOpenFile = (string)jsonData["defaultOpenFile"];
            if (jsonData.ContainsKey("descPicture")) descPicture = (string)jsonData["descPicture"];
            if (jsonData.ContainsKey("description")) description = (string)jsonData["description"];
            if (jsonData.ContainsKey("fileUploaded")) fileUploaded = (bool)jsonData["fileUploaded"];
            if (jsonData.ContainsKey("grammarJudgementUrl")) grammarJudgementUrl = (string)jsonData["grammarJudgementUrl"];
            if (jsonData.ContainsKey("id")) id = (int)jsonData["id"];
            if (jsonData.ContainsKey("ideType")) ideType = (string)jsonData["ideType"];
            if (jsonData.ContainsKey("keyboardType")) keyboardType = (string)jsonData["keyboardType"];
            if (jsonData.ContainsKey("language")) language = (string)jsonData["language"];
            if (jsonData.ContainsKey("mobileAnswer")) mobileAnswer = (string)jsonData["mobileAnswer"];
            if (jsonData.ContainsKey("mobileProjectUrl")) mobileProjectUrl = (string)jsonData["mobileProjectUrl"];
            if (jsonData.ContainsKey("name")) name = (string)jsonData["name"];
            if (jsonData.ContainsKey("ojProblemId")) ojProblemId = (int)jsonData["ojProblemId"];
            if (jsonData.ContainsKey("pcAudioUrl")) pcAudioUrl = (string)jsonData["pcAudioUrl"];
            if (jsonData.ContainsKey("playerUrl")) playerUrl = (string)jsonData["playerUrl"];
            if (jsonData.ContainsKey("preloadCodeUrl")) preloadCodeUrl = (string)jsonData["preloadCodeUrl"];
            if (jsonData.ContainsKey("projectUrl")) projectUrl = (string)jsonData["projectUrl"];
            if (jsonData.ContainsKey("taskCard")) taskCard = (string)jsonData["taskCard"];
            if (jsonData.ContainsKey("tipsUrl")) tipsUrl = (string)jsonData["tipsUrl"];
            if (jsonData.ContainsKey("type")) type = (int)jsonData["type"];
            if (jsonData.ContainsKey("videoRecord")) videoRecord = (int)jsonData["videoRecord"];
        }
    }

    // 试题相关数据
    public class QuestionContent {
        /// <summary>
        /// Content of one exam question. It is reused across parses by ExamQuestion, so a field
        /// whose key is missing from a later response keeps its earlier value.
        /// </summary>
        public string answer;
        public string answerContent;
        public string answerUrl;
        public string audioUrl;
        public string challengeDesc;
        public int columns;
        public string content;
        public string contentPic;
        public string description;
        public int id;
        public string input;
        public string jobCard;
        public string language;
        public string memory;
        public int myStatus;
        public string output;
        public string picLeft;
        public string picRight;
        public string picUrl;
        public string presetAnswer;
        public string presetCode;
        public string projectUrl;
        public int questionType;
        public string regular;
        public string showType;
        public string signType;
        public string tips;
        public string title;
        public int totalScore;
        public string userTime;

        /// <summary>
        /// There is no try here; errors propagate through ExamQuestion and ChapterItemExamInfo up
        /// to ChapterItem's caller.
        /// </summary>
        public void TryParse(JsonData jsonData) {
            if (jsonData.ContainsKey("answer")) answer = (string)jsonData["answer"];
            if (jsonData.ContainsKey("answerContent")) answerContent = (string)jsonData["answerContent"];
            if (jsonData.ContainsKey("answerUrl")) answerUrl = (string)jsonData["answerUrl"];
            if (jsonData.ContainsKey("audioUrl")) audioUrl = (string)jsonData["audioUrl"];
            if (jsonData.ContainsKey("challengeDesc")) challengeDesc = (string)jsonData["challengeDesc"];
            if (jsonData.ContainsKey("columns")) columns = (int)jsonData["columns"];
            if (jsonData.ContainsKey("content")) content = (string)jsonData["content"];
            if (jsonData.ContainsKey("contentPic")) contentPic = (string)jsonData["contentPic"];
            if (jsonData.ContainsKey("description")) description = (string)jsonData["description"];
            if (jsonData.ContainsKey("id")) id = (int)jsonData["id"];
            if (jsonData.ContainsKey("input")) input = (string)jsonData["input"];
            if (jsonData.ContainsKey("jobCard")) jobCard = (string)jsonData["jobCard"];
            if (jsonData.ContainsKey("language")) language = (string)jsonData["language"];
            if (jsonData.ContainsKey("memory")) memory = (string)jsonData["memory"];
            if (jsonData.ContainsKey("myStatus")) myStatus = (int)jsonData["myStatus"];
            if (jsonData.ContainsKey("output")) output = (string)jsonData["output"];
            if (jsonData.ContainsKey("picLeft")) picLeft = (string)jsonData["picLeft"];
            if (jsonData.ContainsKey("picRight")) picRight = (string)jsonData["picRight"];
            if (jsonData.ContainsKey("picUrl")) picUrl = (string)jsonData["picUrl"];
            if (jsonData.ContainsKey("presetAnswer")) presetAnswer = (string)jsonData["presetAnswer"];
            if (jsonData.ContainsKey("presetCode")) presetCode = (string)jsonData["presetCode"];
            if (jsonData.ContainsKey("projectUrl")) projectUrl = (string)jsonData["projectUrl"];
            if (jsonData.ContainsKey("questionType")) questionType = (int)jsonData["questionType"];
            if (jsonData.ContainsKey("regular")) regular = (string)jsonData["regular"];
            if (jsonData.ContainsKey("showType")) showType = (string)jsonData["showType"];
            if (jsonData.ContainsKey("signType")) signType = (string)jsonData["signType"];
            if (jsonData.ContainsKey("tips")) tips = (string)jsonData["tips"];
            if (jsonData.ContainsKey("title")) title = (string)jsonData["title"];
            if (jsonData.ContainsKey("totalScore")) totalScore = (int)jsonData["totalScore"];
            if (jsonData.ContainsKey("userTime")) userTime = (string)jsonData["userTime"];
        }
    }

    /// <summary>
    /// One answer option of a question, parsed from an element of the question's "options" array.
    /// </summary>
    public class QuestionOption {
        public string audioUrl;
        public string content;
        public bool correct;
        public string picUrl;

        public void TryParse(JsonData jsonData) {
            if (jsonData.ContainsKey("audioUrl")) audioUrl = (string)jsonData["audioUrl"];
            if (jsonData.ContainsKey("content")) content = (string)jsonData["content"];
            if (jsonData.ContainsKey("correct")) correct = (bool)jsonData["correct"];
            if (jsonData.ContainsKey("picUrl")) picUrl = (string)jsonData["picUrl"];
        }
    }

    /// <summary>
    /// A question together with its options. The two objects are created once with the instance, so
    /// they are never null.
    /// </summary>
    public class ExamQuestion {
        public List<QuestionOption> options = new List<QuestionOption>();
        public QuestionContent question = new QuestionContent();
        /// <summary>
        /// userAnswer starts as an empty string and is never touched by TryParse, so a reparse
        /// keeps whatever answer was stored.
        /// </summary>
        public string userAnswer = "";

        public void TryParse(JsonData jsonData) {
            // Options are cleared on each parse so the list mirrors the latest JSON, but question
            // below is the same object parsed again, not a new one.
            options.Clear();
            if (jsonData.ContainsKey("question")) {
                question.TryParse(jsonData["question"]);
            }
            if (jsonData.ContainsKey("options")) {
                JsonData questionOptionList = jsonData["options"];
                // Expects "options" to be a JSON array; each element becomes a new QuestionOption,
                // appended in array order.
                foreach (JsonData item in questionOptionList) {
                    QuestionOption questionOption = new QuestionOption();
                    questionOption.TryParse(item);
                    options.Add(questionOption);
                }
            }
        }
    }

    public class Exam {
        public string avatar;
        public string description;
        public string externalExamName;
        public int externalId;
        public int id;
        public string name;
        public string type;

        public void TryParse(JsonData jsonData) {
            if (jsonData.ContainsKey("avatar")) avatar = (string)jsonData["avatar"];
            if (jsonData.ContainsKey("description")) description = (string)jsonData["description"];
            if (jsonData.ContainsKey("externalExamName")) externalExamName = (string)jsonData["externalExamName"];
            if (jsonData.ContainsKey("externalId")) externalId = (int)jsonData["externalId"];
            if (jsonData.ContainsKey("id")) id = (int)jsonData["id"];
            if (jsonData.ContainsKey("name")) name = (string)jsonData["name"];
            if (jsonData.ContainsKey("type")) type = (string)jsonData["type"];
        }
    }

    /// <summary>
    /// Exam data for a chapter item of type EXAM: the exam header plus its questions.
    /// </summary>
    public class ChapterItemExamInfo : ChapterItemInfo {
        public Exam exam = new Exam();
        public List<ExamQuestion> questions = new List<ExamQuestion>();
        /// <summary>
        /// costTime starts at zero and is not read from JSON by TryParse.
        /// </summary>
        public int costTime = 0;

        public void TryParse(JsonData jsonData) {
            // questions is cleared before parsing, while exam is reused and parsed again, so exam
            // fields missing from a new response keep their old values.
            questions.Clear();
            // The key is matched with a capital E; LitJson keys are case sensitive, so a lowercase
            // "exam" key is not read.
            if (jsonData.ContainsKey("Exam")) exam.TryParse(jsonData["Exam"]);
            if (jsonData.ContainsKey("questions")) {
                JsonData examQuestionList = jsonData["questions"];
                // Each element of the "questions" array becomes a new ExamQuestion, kept in array
                // order.
                foreach (JsonData item in examQuestionList) {
                    ExamQuestion examQuestion = new ExamQuestion();
                    examQuestion.TryParse(item);
                    questions.Add(examQuestion);
                }
            }
        }
    }

    /// <summary>
    /// One item in a chapter list. Its info object is typed by itemType.
    /// </summary>
    public class ChapterItem {
        public bool autoPlay;
        public int bindId;
        public int countdown;
        public bool customMade;
        public string description;
        public bool directSubmit;
        public bool finishClass;
        public bool forbidParameter;
        public bool forceFinish;
        public bool hide;
        public int id;
        public int itemId;
        public string itemType;
        public bool noAutoSkip;
        public long outTime;
        public int partId;
        public bool problemBegin;
        public bool problemEnd;
        public int problemItemFlag;
        public int sequence;
        public int tag;

        /// <summary>
        /// Stays null when the JSON has no "info" key; GetChapterName and IsCartoonChapter both
        /// check for that.
        /// </summary>
        public ChapterItemInfo info;

        public void TryParse(JsonData jsonData) {
            if (jsonData.ContainsKey("autoPlay")) autoPlay = (bool)jsonData["autoPlay"];
            if (jsonData.ContainsKey("bindId")) bindId = (int)jsonData["bindId"];
            if (jsonData.ContainsKey("countdown")) countdown = (int)jsonData["countdown"];
            if (jsonData.ContainsKey("customMade")) customMade = (bool)jsonData["customMade"];
            if (jsonData.ContainsKey("description")) description = (string)jsonData["description"];
            if (jsonData.ContainsKey("directSubmit")) directSubmit = (bool)jsonData["directSubmit"];
            if (jsonData.ContainsKey("finishClass")) finishClass = (bool)jsonData["finishClass"];
            if (jsonData.ContainsKey("forbidParameter")) forbidParameter = (bool)jsonData["forbidParameter"];
            if (jsonData.ContainsKey("forceFinish")) forceFinish = (bool)jsonData["forceFinish"];
            if (jsonData.ContainsKey("hide")) hide = (bool)jsonData["hide"];
            if (jsonData.ContainsKey("id")) id = (int)jsonData["id"];
            if (jsonData.ContainsKey("itemId")) itemId = (int)jsonData["itemId"];
            // itemType has to be parsed before the switch below, which chooses the info subtype
            // from it.
            if (jsonData.ContainsKey("itemType")) itemType = (string)jsonData["itemType"];
            if (jsonData.ContainsKey("noAutoSkip")) noAutoSkip = (bool)jsonData["noAutoSkip"];
            if (jsonData.ContainsKey("outTime")) outTime = (long)jsonData["outTime"];
            if (jsonData.ContainsKey("partId")) partId = (int)jsonData["partId"];
            if (jsonData.ContainsKey("problemBegin")) problemBegin = (bool)jsonData["problemBegin"];
            if (jsonData.ContainsKey("problemEnd")) problemEnd = (bool)jsonData["problemEnd"];
            if (jsonData.ContainsKey("problemItemFlag")) problemItemFlag = (int)jsonData["problemItemFlag"];
            if (jsonData.ContainsKey("sequence")) sequence = (int)jsonData["sequence"];
            if (jsonData.ContainsKey("tag")) tag = (int)jsonData["tag"];

            // Builds a new info object on each parse, so no data from an earlier info survives.
            // The TryParse call is made through the ChapterItemInfo reference.
            if (jsonData.ContainsKey("info")) {
                switch (itemType) {
                    case "VIDEO":
                        info = new ChapterItemVideoInfo();
                        info.TryParse(jsonData["info"]);
                        break;
                    case "PROJECT":
                        info = new ChapterItemProjectInfo();
                        info.TryParse(jsonData["info"]);
                        break;
                    case "EXAM":
                        info = new ChapterItemExamInfo();
                        info.TryParse(jsonData["info"]);
                        break;
                    // Any other itemType, including a null one when the key is missing, is treated
                    // as video, so a switch on a null string lands here.
                    default:
                        info = new ChapterItemVideoInfo();
                        info.TryParse(jsonData["info"]);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the name from the same subtype that TryParse chose for the current itemType. This
        /// holds only while itemType is unchanged after parsing; if the two no longer agree, the
        /// as-cast yields null and the field access throws. For example, itemType "EXAM" reads
        /// info.exam.name, which is null when the exam JSON had no "name".
        /// </summary>
        public string GetChapterName() {
            if (info == null) return string.Empty;
            switch (itemType) {
                case "VIDEO":
                    return (info as ChapterItemVideoInfo).name;
                case "PROJECT":
                    return (info as ChapterItemProjectInfo).name;
                case "EXAM":
                    return (info as ChapterItemExamInfo).exam.name;
            }
            // Reached for any itemType other than the three named ones, matching the video default
            // in TryParse.
            return (info as ChapterItemVideoInfo).name;
        }

        /// <summary>
        /// Checks the runtime type rather than itemType, so items of an unknown type, which are
        /// parsed as video, can also count as cartoon. For example, videoType "CARTOON" gives true,
        /// and any other value or a missing one gives false.
        /// </summary>
        public bool IsCartoonChapter() {
            if (info != null && info is ChapterItemVideoInfo) {
                return (info as ChapterItemVideoInfo).videoType == "CARTOON";
            }
            return false;
        }
    }

    /// <summary>
    /// A chapter list parsed from a JSON array. Parse errors are logged, not returned.
    /// </summary>
    public class ChaptersData {
        public List<ChapterItem> chapters = new List<ChapterItem>();

        public void TryParse(JsonData jsonData) {
            // Cleared first, so null or non-array input leaves an empty list rather than the
            // previous chapters.
            chapters.Clear();
            try {
                if (jsonData == null || !jsonData.IsArray) {
                    return;
                }

                // Each chapter is added only after its TryParse returns. A throw inside it skips
                // that chapter and all later ones, but keeps the ones already added.
                foreach (JsonData item in jsonData) {
                    ChapterItem chapter = new ChapterItem();
                    chapter.TryParse(item);
                    chapters.Add(chapter);
                }
            } catch (Exception) {
                // The error is logged through HotLog.Error without exception details, and the
                // caller gets no failure signal other than a shorter list.
                HotLog.Error("Parse ChaptersData error");
            }
        }
    }

    /// <summary>
    /// One learning-progress record. IsFinished treats a positive finishTime as completion.
    /// </summary>
    public class LearningProgressItem {
        public int chapterId;
        public string chapterType;
        public int classId;
        public int countType;
        public int courseId;
        public string description;
        public long finishTime;
        public int id;
        public int courseCategoryId;
        public int unitId;
        public int userId;

        /// <summary>
        /// Copies only the keys that are present; a cast error is not caught here and passes to
        /// LearningProgressData.TryParse, which does not catch it either.
        /// </summary>
        public void TryParse(JsonData jsonData) {
            if (jsonData.ContainsKey("chapterId")) chapterId = (int)jsonData["chapterId"];
            if (jsonData.ContainsKey("chapterType")) chapterType = (string)jsonData["chapterType"];
            if (jsonData.ContainsKey("classId")) classId = (int)jsonData["classId"];
            if (jsonData.ContainsKey("countType")) countType = (int)jsonData["countType"];
            if (jsonData.ContainsKey("courseId")) courseId = (int)jsonData["courseId"];
            if (jsonData.ContainsKey("description")) description = (string)jsonData["description"];
            if (jsonData.ContainsKey("finishTime")) finishTime = (long)jsonData["finishTime"];
            if (jsonData.ContainsKey("id")) id = (int)jsonData["id"];
            if (jsonData.ContainsKey("courseCategoryId")) courseCategoryId = (int)jsonData["courseCategoryId"];
            if (jsonData.ContainsKey("unitId")) unitId = (int)jsonData["unitId"];
            if (jsonData.ContainsKey("userId")) userId = (int)jsonData["userId"];
        }
    }

    /// <summary>
    /// A list of progress records that IsFinished searches by chapterId, and that Add extends
    /// without creating duplicates.
    /// </summary>
    public class LearningProgressData {
        public List<LearningProgressItem> data = new List<LearningProgressItem>();

        public void TryParse(JsonData jsonData) {
            // Cleared before the input check, so null or non-array input empties the list.
            data.Clear();
            if (jsonData == null || !jsonData.IsArray) {
                return;
            }
            // The JSON may hold several records with the same chapterId; they are all kept here,
            // unlike with Add.
            foreach (JsonData item in jsonData) {
                LearningProgressItem progressItem = new LearningProgressItem();
                progressItem.TryParse(item);
                data.Add(progressItem);
            }
        }

        /// <summary>
        /// A linear scan that stops at the first record with a matching chapterId, so the first of
        /// any duplicates decides the result.
        /// </summary>
        public bool IsFinished(int chapterId) {
            foreach (LearningProgressItem item in data) {
                if (item.chapterId == chapterId) {
                    // finishTime 0 or below counts as not finished even though a record exists; a
                    // chapter with no record also gives false.
                    return item.finishTime > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a record only when no entry for its chapterId exists yet. A null argument is
        /// ignored.
        /// </summary>
        public void Add(LearningProgressItem proItem) {
            if (proItem == null) return;
            bool has = false;
            foreach (LearningProgressItem item in data) {
                if (proItem.chapterId == item.chapterId) {
                    has = true;
                    break;
                }
            }
            // An existing entry is kept as is, so adding a newer record for the same chapterId
            // does not change its finishTime.
            if (!has) data.Add(proItem);
        }
    }

    /// <summary>
    /// A homework submission parsed field by field; only the keys present are copied, and cast
    /// errors propagate to the caller.
    /// </summary>
    public class LastCommitHomeworkData {
        public int id;
        public string title;
        public int type;
        public string language;
        public string status;
        public int userId;
        public string url;
        public int courseId;
        public int unitId;
        public int projectId;
        public string keyboardType;
        public int classId;
        public int projectType;
        public string videoDescription;
        public string videoCover;
        public string video;
        public int extendedLessonCategoryId;
        public string cover;
        public int subjectId;
        public bool urlFlag;
        public string jsonUrl;
        public string xmlUrl;
        public string judgeUrl;

        public void TryParse(JsonData jsonData) {
            if (jsonData.ContainsKey("id")) id = (int)jsonData["id"];
            if (jsonData.ContainsKey("title")) title = (string)jsonData["title"];
            if (jsonData.ContainsKey("type")) type = (int)jsonData["type"];
            if (jsonData.ContainsKey("language")) language = (string)jsonData["language"];
            if (jsonData.ContainsKey("status")) status = (string)jsonData["status"];
            if (jsonData.ContainsKey("userId")) userId = (int)jsonData["userId"];
            if (jsonData.ContainsKey("url")) url = (string)jsonData["url"];
            if (jsonData.ContainsKey("courseId")) courseId = (int)jsonData["courseId"];
            if (jsonData.ContainsKey("unitId")) unitId = (int)jsonData["unitId"];
            if (jsonData.ContainsKey("projectId")) projectId = (int)jsonData["projectId"];
            if (jsonData.ContainsKey("keyboardType")) keyboardType = (string)jsonData["keyboardType"];
            if (jsonData.ContainsKey("classId")) classId = (int)jsonData["classId"];
            if (jsonData.ContainsKey("projectType")) projectType = (int)jsonData["projectType"];
            if (jsonData.ContainsKey("videoDescription")) videoDescription = (string)jsonData["videoDescription"];
            if (jsonData.ContainsKey("videoCover")) videoCover = (string)jsonData["videoCover"];
            if (jsonData.ContainsKey("video")) video = (string)jsonData["video"];
            if (jsonData.ContainsKey("extendedLessonCategoryId")) extendedLessonCategoryId = (int)jsonData["extendedLessonCategoryId"];
            if (jsonData.ContainsKey("cover")) cover = (string)jsonData["cover"];
            if (jsonData.ContainsKey("subjectId")) subjectId = (int)jsonData["subjectId"];
            if (jsonData.ContainsKey("urlFlag")) urlFlag = (bool)jsonData["urlFlag"];
            if (jsonData.ContainsKey("jsonUrl")) jsonUrl = (string)jsonData["jsonUrl"];
            if (jsonData.ContainsKey("xmlUrl")) xmlUrl = (string)jsonData["xmlUrl"];
            if (jsonData.ContainsKey("judgeUrl")) judgeUrl = (string)jsonData["judgeUrl"];
        }
    }

    /// <summary>
    /// Upload credentials for a storage bucket, filled either from JSON by TryParse or from a
    /// StorCredInfo by the constructor below.
    /// </summary>
    public class OssAliYun {
        public string accessKeyId;
        public string accessKeySecret;
        public string securityToken;
        public string errmsg;
        public long expirationUnix;
        public long expirationDuration;
        /// <summary>The storage endpoint and bucket that the credentials are for (set by the credential constructor).</summary>
        public string endpoint;
        public string bucketName;

        /// <summary>
        /// Leaves every field at its default, for use before TryParse.
        /// </summary>
        public OssAliYun() {
        }

        /// <summary>Credentials from a token answer, for the given endpoint and bucket; the expiry is a Unix time in ms.</summary>
        public OssAliYun(StorCredInfo cred, string endpoint, string bucketName) {
            // Copies the ak, sk, stk and exptime members of cred. expirationDuration and errmsg
            // keep their defaults on this path.
            accessKeyId = cred.ak;
            accessKeySecret = cred.sk;
            securityToken = cred.stk;
            expirationUnix = cred.exptime;
            this.endpoint = endpoint;
            this.bucketName = bucketName;
        }

        /// <summary>
        /// Reads the credential keys only; endpoint and bucketName are not read from JSON and keep
        /// whatever values they already had.
        /// </summary>
        public void TryParse(JsonData jsonData) {
            if (jsonData.ContainsKey("accessKeyId")) accessKeyId = (string)jsonData["accessKeyId"];
            if (jsonData.ContainsKey("accessKeySecret")) accessKeySecret = (string)jsonData["accessKeySecret"];
            if (jsonData.ContainsKey("securityToken")) securityToken = (string)jsonData["securityToken"];
            if (jsonData.ContainsKey("errmsg")) errmsg = (string)jsonData["errmsg"];
            if (jsonData.ContainsKey("expirationUnix")) expirationUnix = (long)jsonData["expirationUnix"];
            if (jsonData.ContainsKey("expirationDuration")) expirationDuration = (long)jsonData["expirationDuration"];
        }
    }

    /// <summary>
    /// Holds the upload token for the second storage provider in the token answer.
    /// </summary>
    public class OssQiNiu {
        public string uploadToken;

        public void TryParse(JsonData jsonData) {
            if (jsonData.ContainsKey("uploadToken")) uploadToken = (string)jsonData["uploadToken"];
        }
    }

    /// <summary>
    /// A token answer that may carry credentials for either storage provider, or both.
    /// </summary>
    public class OssUpToken {
        public OssAliYun aliyun;
        public OssQiNiu qiniu;

        public void TryParse(JsonData jsonData) {
            // Both are reset to null first, so after a parse null means that provider's key was
            // absent from this response and not left over from an earlier one.
            aliyun = null;
            qiniu = null;
            if (jsonData.ContainsKey("aliyun")) {
                aliyun = new OssAliYun();
                aliyun.TryParse(jsonData["aliyun"]);
            }
            if (jsonData.ContainsKey("qiniu")) {
                qiniu = new OssQiNiu();
                qiniu.TryParse(jsonData["qiniu"]);
            }
        }
    }

    /// <summary>
    /// One answered question in an exam submission. Unlike most parsers here, every key is
    /// required.
    /// </summary>
    public class ExamHistoryItemInfo {
        public int questionId;
        public int questionType;
        public string userAnswer;
        public string answer;
        public string answerUrl;
        public int result; // 0未完成，1正确，2错误

        /// <summary>
        /// Reads keys without checking for them, so a missing key or a value of the wrong kind
        /// throws. The catch returns false, with fields read before the failure already updated.
        /// </summary>
        public bool TryParse(JsonData json) {
            try {
                questionId = (int)json["questionId"];
                questionType = (int)json["questionType"];
                userAnswer = (string)json["userAnswer"];
                answer = (string)json["answer"];
                answerUrl = (string)json["answerUrl"];
                result = (int)json["result"];
                return true;
            } catch (Exception) {
                return false;
            }
        }
    }

    /// <summary>
    /// One past exam submission with its per-question details.
    /// </summary>
    public class ExamHistoryInfo {
        public long userId;
        public int examId;
        public long submissionId;
        public int score;
        public string ctime;
        public int costTime;
        public long submitTime;

        public List<ExamHistoryItemInfo> submissionDetails;
        /// <summary>
        /// False when details were never parsed, are null, or the list is empty.
        /// </summary>
        public bool HasData {
            get {
                return submissionDetails != null && submissionDetails.Count > 0;
            }
        }

        /// <summary>
        /// All scalar keys and "submissionDetails" are required. Any missing key or wrong kind
        /// sends control to the catch, which logs and returns false.
        /// </summary>
        public bool TryParse(JsonData json) {
            try {
                userId = (long)json["userId"];
                examId = (int)json["examId"];
                submissionId = (long)json["submissionId"];
                score = (int)json["score"];
                ctime = (string)json["ctime"];
                costTime = (int)json["costTime"];
                submitTime = (long)json["submitTime"];

                // A new list replaces the old one only after all scalar fields have parsed; if one
                // of them fails, submissionDetails keeps its previous list.
                submissionDetails = new List<ExamHistoryItemInfo>();
                JsonData jData = json["submissionDetails"];
                for (int i = 0; i < jData.Count; ++i) {
                    ExamHistoryItemInfo itemInfo = new ExamHistoryItemInfo();
                    // The bool result is ignored, so a detail that fails to parse is still added
                    // with the fields it read, and the submission still returns true.
                    itemInfo.TryParse(jData[i]);
                    submissionDetails.Add(itemInfo);
                }
                return true;
            } catch {
                HotLog.Error("Parse ExamHistoryInfo error");
                return false;
            }
        }
    }
    /// <summary>
    /// 课后拓展课课程参数接口
    /// remindType NONE ：无提示，UNFINISHED_LESSON ：课程未完成提示， TODAY_CLASS_START：老师已点击开始上课 
    /// unfinishedLessonCount：未完成课程总数 allLessonCount：总课程数
    /// </summary>
    public class ExtendedLessonEntrance {
        /// <summary>
        /// Expected values are listed in the summary above. Keys absent from the JSON leave the
        /// field at its default.
        /// </summary>
        public string remindType;
        public int unfinishedLessonCount;
        public int allLessonCount;
        /// <summary>
        /// 直播开始时间
        /// </summary>
        public int liveStartTime;
        /// <summary>
        /// 直播栏目ID
        /// </summary>
        public int liveSubjectId;
        /// <summary>
        /// Copies the present keys in order. liveStartTime is cast to int, so a JSON value stored
        /// as a long makes the cast throw and ends parsing.
        /// </summary>
        public bool TryParse(JsonData jsonData) {
            try {
                if (jsonData.ContainsKey("remindType")) remindType = (string)jsonData["remindType"];
                if (jsonData.ContainsKey("unfinishedLessonCount")) unfinishedLessonCount = (int)jsonData["unfinishedLessonCount"];
                if (jsonData.ContainsKey("allLessonCount")) allLessonCount = (int)jsonData["allLessonCount"];
                if (jsonData.ContainsKey("liveStartTime")) liveStartTime = (int)jsonData["liveStartTime"];
                if (jsonData.ContainsKey("liveSubjectId")) liveSubjectId = (int)jsonData["liveSubjectId"];
                return true;
            } catch (Exception e) {
                // Failures are logged at debug level with the exception message, and false is
                // returned. Fields assigned before the failure keep their new values.
                HotLog.Debug("ExtendedLessonEntrance TryParse error : " + e.Message);
                return false;
            }
        }
    }
    /// <summary>
    /// 活动课课程参数接口
    /// </summary>
    public class ActivityLessonEntrance {
        public int allLessonCount;
        public string remindType;
        /// <summary>
        /// Same pattern as ExtendedLessonEntrance: only keys that are present are read, and a bad
        /// cast returns false after logging.
        /// </summary>
        public bool TryParse(JsonData jsonData) {
            try {
                if (jsonData.ContainsKey("allLessonCount")) allLessonCount = (int)jsonData["allLessonCount"];
                if (jsonData.ContainsKey("remindType")) remindType = (string)jsonData["remindType"];
                return true;
            } catch (Exception e) {
                // The logged text begins with "cctivity", so a search of the logs for the class
                // name will not match this message.
                HotLog.Debug("cctivityLessonEntrance TryParse error : " + e.Message);
                return false;
            }
        }
    }
}
