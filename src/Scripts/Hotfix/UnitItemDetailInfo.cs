/*
 * Holds the detail of one unit, built from a unit-item response. TryParse reads a few top-level
 * flags, then parses the "unitData" string as a second JSON document holding the unit's id,
 * settings and parts. Each part goes through Part.TryParse, and its main chapters are stamped with
 * the unit id. GetMortonPackagePathes and HavePrepareChapter scan every part, while the other
 * lookups read only the first part and fall back to null, 0, false, true or an empty list when
 * there are no parts.
 */
using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework;
using VeryFS.Framework.Runtime;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class UnitItemDetailInfo
    {
        /// <summary>
        /// Not set by TryParse; it starts at 0.
        /// </summary>
        public int downloadBytes = 0;
        
        // 单元包里面的结构
        public int id;
        public string name;
        public bool finishFlag;
        public int commitHomeworkCount;
        public int commentFlag;
        public string avatar;
        public List<Part> parts = new List<Part>();
        public int unitType; // 0 体验课  1 直播课  2 测评课
        public int unitVersion;
        public List<string> customLabels = new List<string>();
        public bool enableTts; // 是否可以朗读
        /// <summary>
        /// TryParse does not fill this field.
        /// </summary>
        public JsonData description; // the unit's description, as the unit package gives it
        public string ttsVoice;
        public bool enableDravilixKeyboard = false;

        public bool useLowAgeUI = false;
        public bool ignoreGlobalRest = false;

        /// <summary>
        /// TryParse does not fill this list.
        /// </summary>
        public List<Quest> quests = new List<Quest>();

        public const string CUSTOM_LABEL_3DCOURSE = "3D编程";
        public bool showReadCode = false;

        public bool screenshotEnabled = false;
        public bool enableReadCode = false;
        
        /// <summary>
        /// Builds a detail from the data object of a unit-item response; null when the data is
        /// null or does not parse.
        /// </summary>
        public static UnitItemDetailInfo ParseJson(JsonData jsonData)
        {
            if (jsonData == null)
            {
                return null;
            }
            var info = new UnitItemDetailInfo();
            // A detail whose parse fails partway is dropped rather than returned half-filled.
            return info.TryParse(jsonData) ? info : null;
        }

        /// <summary>
        /// Fields whose key is absent keep their defaults. A throw, for example from a malformed
        /// unitData string or a value of the wrong type, returns false with the fields read so far
        /// already set.
        /// </summary>
        public bool TryParse(JsonData jsonData)
        {
            try
            {
                if (jsonData.ContainsKey("finishFlag")) finishFlag = (bool) jsonData["finishFlag"];
                if (jsonData.ContainsKey("commitHomeworkCount")) commitHomeworkCount = (int) jsonData["commitHomeworkCount"];
                if (jsonData.ContainsKey("commentFlag")) commentFlag = (int) jsonData["commentFlag"];
                
                if (jsonData.ContainsKey("unitData"))
                {
                    // unitData arrives as a JSON string, not an object, so it is parsed as a
                    // document of its own here.
                    var unitData = JsonMapper.ToObject((string) jsonData["unitData"]);
                    if (unitData.ContainsKey("avatar")) avatar = (string) unitData["avatar"];
                    
                    // id must be read before the parts loop below, because each chapter's unitId
                    // is copied from it there.
                    if (unitData.ContainsKey("id")) id = (int) unitData["id"];
                    if (unitData.ContainsKey("name")) name = (string) unitData["name"];
                    if (unitData.ContainsKey("unitType")) unitType = (int) unitData["unitType"];
                    if (unitData.ContainsKey("version")) unitVersion = (int) unitData["version"];
                    if (unitData.ContainsKey("enableTts")) enableTts = (bool) unitData["enableTts"];
                    if (unitData.ContainsKey("ttsVoice")) ttsVoice = (string) unitData["ttsVoice"];
                    if (unitData.ContainsKey("enableDravilixKeyboard")) enableDravilixKeyboard = (bool) unitData["enableDravilixKeyboard"];
                    if (unitData.ContainsKey("parts") && unitData["parts"].IsArray)
                    {
                        foreach (JsonData part in unitData["parts"])
                        {
                            var partItem = new Part();
                            if (partItem.TryParse(part))
                            {
                                parts.Add(partItem);
                                // Only the main chapters get unitId; chapters in practiceChapters
                                // keep whatever unitId they had.
                                foreach (var chapter in partItem.chapters)
                                {
                                    chapter.unitId = id;
                                }
                            }
                        }
                    }

                    if (unitData.ContainsKey("customLabels") && unitData["customLabels"].IsArray)
                    {
                        foreach (var customLabel in unitData["customLabels"])
                        {
                            // Each label is the JsonData.ToString() of its array element.
                            customLabels.Add(customLabel.ToString());
                        }
                    }

                    if(unitData.ContainsKey("useLowAgeUI")) useLowAgeUI = unitData.ReadBool("useLowAgeUI", false);
                    if(unitData.ContainsKey("ignoreGlobalRest")) ignoreGlobalRest = unitData.ReadBool("ignoreGlobalRest", false);
                    if(unitData.ContainsKey("showReadCode")) showReadCode = unitData.ReadBool("showReadCode", false);
                    if(unitData.ContainsKey("screenshotEnabled")) screenshotEnabled = unitData.ReadBool("screenshotEnabled", false);
                    // enableReadCode is true only for the exact mode string "AUTO"; any other
                    // value makes it false.
                    if(unitData.ContainsKey("readCodePlayMode")) enableReadCode = unitData.ReadString("readCodePlayMode", "") == "AUTO";

                }
                return true;
            }
            catch (Exception e)
            {
                HotLog.Debug("UnitItemDetailInfo TryParse error : "+ e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Collects from every part, but only from each part's chapters list, one entry per chapter
        /// that has a zip for platform. For example, two chapters with "android" zips and one with
        /// only an "ios" zip, asked for "android", give two entries in chapter order.
        /// </summary>
        public List<MortonPackageInfo> GetMortonPackagePathes(string platform)
        {
            var pathes = new List<MortonPackageInfo>();
            foreach (var part in parts)
            {
                foreach (var chapter in part.chapters)
                {
                    var packageInfo = chapter.GetMortonPackageInfo(platform);
                    if(packageInfo != null)pathes.Add(packageInfo);   
                }
            }
            return pathes;
        }

        public bool HavePrepareChapter()
        {
            foreach (var part in parts)
            {
                if (part.HavePrepareChapter())
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// This getter and the two after it return the first part's own list, not a copy, so
        /// changes to the result change the part.
        /// </summary>
        public List<MortonUnitChapter> GetTotalChapters()
        {
            if (parts.Count == 0) return null;

            return parts[0].totalChapters;
        }
        
        public List<MortonUnitChapter> GetChapters()
        {
            if (parts.Count == 0) return null;

            return parts[0].chapters;
        }
        
        public List<MortonUnitChapter> GetPracticeChapters()
        {
            if (parts.Count == 0) return null;

            return parts[0].practiceChapters;
        }

        /// <summary>
        /// Searches only the first part's main chapters, not its practice chapters; the first
        /// matching id wins.
        /// </summary>
        public MortonUnitChapter GetChapter(int chapterId)
        {
            if (parts.Count == 0) return null;

            foreach (var chapter in parts[0].chapters)
            {
                if (chapter.id == chapterId)
                    return chapter;
            }

            return null;
        }

        public MortonUnitChapter GetFirstChapter()
        {
            // Null also covers a first part with no chapters.
            if ((parts.Count == 0 || parts[0].chapters == null) || parts[0].chapters.Count == 0) return null;

            return parts[0].chapters[0];
        }

        public MortonUnitChapter GetNextChapter(int chapterId)
        {
            if (parts.Count == 0) return null;

            var part0Chapters = parts[0].chapters;
            // The loop stops before the last index, so the last chapter, or an id not present,
            // gives null. With ids 5, 8, 9: 8 yields chapter 9, and 9 yields null.
            for (var i = 0; i < part0Chapters.Count - 1; i++)
            {
                if (chapterId == part0Chapters[i].id && i < part0Chapters.Count - 1) return part0Chapters[i + 1];
            }

            return null;
        }

        /// <summary>
        /// False when there are no parts or when unitType is outside 0, 1, 2 and the two
        /// UnitTypeDefine values. Otherwise it is true only when chapterId is found and no chapter
        /// after it is PRACTICE or LEARNING_LINK. With LEARNING_LINK (id 1), PRACTICE (id 2) and
        /// LEARNING_REPORT (id 3), id 2 gives true, and id 1 gives false because PRACTICE follows
        /// it.
        /// </summary>
        public bool NeedShowUnitFinish(int chapterId)
        {
            if (parts.Count == 0 || 
                (unitType != 0 && 
                 unitType != 1 && 
                 unitType != 2 &&
                 unitType != UnitTypeDefine.Parent &&
                 unitType != UnitTypeDefine.CePing)) return false;

            var chapters = parts[0].chapters;
            bool find = false;
            foreach (var chapter in chapters)
            {
                if(chapter.id == chapterId)
                {
                    find = true;
                }
                else
                {
                    if(find)
                    {
                        var itemType = chapter.itemType;
                        if (itemType == ChapterLearningType.PRACTICE || itemType == ChapterLearningType.LEARNING_LINK)
                        {
                            return false;
                        }
                    }
                }
            }
            
            return find;
        }

        /// <summary>
        /// Counts first-part chapters whose hide is false; hide values false, true, false give 2.
        /// </summary>
        public int GetVisibleChaptersCount()
        {
            if (parts.Count == 0) return 0;

            var count = 0;
            foreach (var chapter in parts[0].chapters)
            {
                if (!chapter.hide) count++;
            }
            return count;
        }
        
        /// <summary>
        /// Returns the id of the first LIVE_STREAMING chapter in the first part, or 0 when there is
        /// none or no parts.
        /// </summary>
        public int GetLiveStreamChapterId()
        {
            var chapters = GetChapters();
            if (chapters == null) return 0;
            
            foreach (var chapter in chapters)
            {
                if (chapter.itemType == ChapterLearningType.LIVE_STREAMING) return chapter.id;
            }

            return 0;
        }

        /// <summary>
        /// True when there are no parts or the first part has no chapters, since nothing unfinished
        /// is found; practice chapters are not checked.
        /// </summary>
        public bool IsAllChapterCompleted()
        {
            if (parts.Count == 0) return true;

            foreach (var chapter in parts[0].chapters)
            {
                if (!chapter.finished)
                {
                    return false;
                }
            }

            return true;
        }

        // 新版本Morton单元数据兼容
        public bool HaveAnyChapter(ChapterLearningType inType)
        {
            // Only the first part's main chapters are searched.
            if (parts.Count == 0) return false;

            foreach (var chapter in parts[0].chapters)
            {
                if (chapter.itemType == inType)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Unlike GetChapters(), this returns a new list and never null. The list is empty when
        /// there are no parts or no chapter of inType.
        /// </summary>
        public List<MortonUnitChapter> GetChapters(ChapterLearningType inType)
        {
            var chapters = new List<MortonUnitChapter>();
            if (parts.Count == 0) return chapters;

            foreach (var chapter in parts[0].chapters)
            {
                if (chapter.itemType == inType)
                {
                    chapters.Add(chapter);
                }
            }

            return chapters;
        }
    }
}
