/*
 * Parses one chapter of a unit from LitJson data and answers lookups on it.
 * MortonUnitChapter.TryParse reads the chapter's own fields, then its nested "item" object,
 * handing each "normalZipList" entry to NormalZip.TryParse and the "refBusiness" object to
 * RefBusiness.FromJson. An unknown enum string in "itemType", "refBusinessType" or
 * "refBusinessUrlOpenType" throws ArgumentOutOfRangeException, which the chapter's catch turns
 * into a false result. GetMortonPackageInfo later picks the parsed zip whose type matches a
 * platform string and pairs its path with the chapter's arrangementId.
 */
using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class MortonPackageInfo
    {
        /// <summary>
        /// Stores the id and url as given; neither is checked.
        /// </summary>
        public MortonPackageInfo(int id, string url)
        {
            this.arrangementId = id;
            this.url = url;
        }

        public int arrangementId = 0;
        public string url;
    }
    
    
    public class NormalZip
    {
        public string path;
        public string type;
        public string zipUrl;
        /// <summary>
        /// An absent key leaves its field as it was. A value that is not a JSON string makes the
        /// LitJson cast throw, which is logged and reported as false, with the fields read before
        /// it already set.
        /// </summary>
        public bool TryParse(JsonData jsonData)
        {
            try
            {
                if (jsonData.ContainsKey("path")) path = (string) jsonData["path"];
                if (jsonData.ContainsKey("type")) type = (string) jsonData["type"];
                if (jsonData.ContainsKey("zipUrl")) zipUrl = (string) jsonData["zipUrl"];
                return true;
            }
            catch (Exception e)
            {
                HotLog.Debug("NormalZip TryParse error : "+ e.Message);
                return false;
            }
        }
    }
    
    public class RefBusiness
    {
        public string url;
        public RefBusinessOpenType refOpenType;
        /// <summary>
        /// Null data leaves both fields untouched. The url is read through ReadString with ""
        /// passed as the fallback. The open type is set only when its key is present, and any value
        /// other than the two listed strings throws out of this method, since it has no catch of
        /// its own.
        /// </summary>
        public void FromJson(JsonData jsonData)
        {
            if (jsonData is null)
                return;
        
            this.url = jsonData.ReadString("refBusinessUrl", "");
            if (jsonData.ContainsKey("refBusinessUrlOpenType"))
            {
                switch ((string) jsonData["refBusinessUrlOpenType"])
                {
                    case "SYSTEM_BROWSER": this.refOpenType = RefBusinessOpenType.SYSTEM_BROWSER; break;
                    case "CLIENT_INNER": this.refOpenType = RefBusinessOpenType.CLIENT_INNER; break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }
    }

    public class MortonUnitChapter
    {
        public int id;
        public string name;
        public string description;
        public bool hide = false;
        public bool unlocked = false;
        public bool finished = false;
        public bool autoNext = false;
        /// <summary>
        /// Set from the "itemType" string in TryParse; Part's split into main and practice chapters
        /// and the unit-level lookups branch on it.
        /// </summary>
        public ChapterLearningType itemType;

        // item内容
        public int arrangementId;
        /// <summary>
        /// Rebuilt by each TryParse call: cleared first, then filled only with entries whose
        /// NormalZip.TryParse succeeded.
        /// </summary>
        public List<NormalZip> normalZipList = new List<NormalZip>();
        public RefBusiness refBusiness = new RefBusiness(); // 引用业务外链需要的参数
        public RefBusinessType refBusinessType; // 以打字游戏为例
        
        // 需要单元包内部补充的数据
        public int unitId;
        public bool ended = false;

        /// <summary>The course nodes of the chapter.</summary>
        public List<MortonUnitNode> nodes = new List<MortonUnitNode>();

        /// <summary>The level and the unit that the chapter belongs to (set when it is entered directly).</summary>
        public int parentLevelId;
        public int parentUnitId;

        /// <summary>
        /// Leaves every field at its default; Part.TryParse creates chapters through this
        /// constructor and then calls TryParse on them.
        /// </summary>
        public MortonUnitChapter()
        {
        }

        /// <summary>A chapter as the server names it for entering, under its level and unit.</summary>
        public MortonUnitChapter(ChapterEnterInfo.Chapter chapter)
        {
            // unitId and parentUnitId both take chapter.UnitId, so a chapter built this way
            // already carries its unit id without UnitItemDetailInfo.TryParse stamping it.
            id = chapter.Id;
            name = chapter.Name;
            description = chapter.Description;
            parentLevelId = chapter.LevelId;
            parentUnitId = chapter.UnitId;
            unitId = chapter.UnitId;
        }

        /// <summary>The node with <paramref name="nodeId"/>, null when the chapter has none.</summary>
        public MortonUnitNode GetNodeById(int nodeId)
        {
            // Null entries are skipped. With no match, or with a null list, the result is null;
            // when several nodes share the id, the first in list order wins.
            return nodes?.Find(node => node != null && node.nodeId == nodeId);
        }

        /// <summary>
        /// Only normalZipList is reset. On a reused instance, any other field whose key is absent
        /// keeps its earlier value. A throw partway leaves the fields read before it set, logs the
        /// error and returns false.
        /// </summary>
        public bool TryParse(JsonData jsonData)
        {
            try
            {
                normalZipList.Clear();

                if (jsonData.ContainsKey("id")) id = (int) jsonData["id"];
                if (jsonData.ContainsKey("name")) name = (string) jsonData["name"];
                if (jsonData.ContainsKey("description")) description = (string) jsonData["description"];

                if (jsonData.ContainsKey("itemType"))
                {
                    switch ((string) jsonData["itemType"])
                    {
                        case "LEARNING_LINK": itemType = ChapterLearningType.LEARNING_LINK; break;
                        case "WRITE_HOMEWORK": itemType = ChapterLearningType.WRITE_HOMEWORK; break;
                        case "PACKAGE_HOMEWORK": itemType = ChapterLearningType.PACKAGE_HOMEWORK; break;
                        case "LEARNING_REPORT": itemType = ChapterLearningType.LEARNING_REPORT; break;

                        case "PREPARATION": itemType = ChapterLearningType.PREPARATION; break; // 预习
                        case "PRACTICE": itemType = ChapterLearningType.PRACTICE; break; // 练习
                        case "READ_STORY": itemType = ChapterLearningType.READ_STORY; break; // 故事
                        case "TALK_ABOUT": itemType = ChapterLearningType.TALK_ABOUT; break; // 问题
                        case "DRAW_A_PICTURE": itemType = ChapterLearningType.DRAW_A_PICTURE; break; // 画图
                        case "KNOWLEDGE_DEVELOPMENT": itemType = ChapterLearningType.KNOWLEDGE_DEVELOPMENT; break; // 知识
                        
                        case "EXPRESSION_GAS_STATION": itemType = ChapterLearningType.EXPRESSION_GAS_STATION; break; // 表达加油站
                        case "EXPRESSION_TIME": itemType = ChapterLearningType.EXPRESSION_TIME; break; // 表达时间
                        case "REST_TIME": itemType = ChapterLearningType.REST_TIME; break; // 休息一下
                        case "LIVE_STREAMING": itemType = ChapterLearningType.LIVE_STREAMING; break; // 直播课
                        case "PRACTICE_AFTER_CLASS": itemType = ChapterLearningType.PRACTICE_AFTER_CLASS; break;// 课后巩固
                        
                        // An itemType string outside this list ends the parse here, and Part then
                        // drops the chapter.
                        default: throw new ArgumentOutOfRangeException();
                    }
                }

                if (jsonData.ContainsKey("item"))
                {
                    // The chapter's content fields all live under this nested object. When it is
                    // absent, arrangementId, autoNext, hide, the zip list and the ref-business
                    // fields stay as they were.
                    var item = (JsonData) jsonData["item"];
                    if (item.ContainsKey("arrangementId")) // 课件ID（ 课件可以播放时通知后台）
                    {
                        arrangementId = (int) item["arrangementId"];
                    }

                    if (item.ContainsKey("autoNext")) // 自动下一课件
                    {
                        autoNext = (bool) item["autoNext"];
                    }

                    if (item.ContainsKey("hide")) // 课件是否隐藏
                    {
                        hide = (bool) item["hide"];
                    }

                    if (item.ContainsKey("normalZipList") && item["normalZipList"].IsArray) // 课件路径
                    {
                        // A zip entry that fails to parse is skipped rather than failing the
                        // chapter.
                        foreach (JsonData chapter in item["normalZipList"])
                        {
                            var packageItem = new NormalZip();
                            if (packageItem.TryParse(chapter))
                            {
                                normalZipList.Add(packageItem);
                            }
                        }
                    }
                    
                    if (item.ContainsKey("refBusiness")) // 引用业务外链配置
                    {
                        // refBusiness is the instance created with the chapter and is filled in
                        // place. An unknown open type thrown from it is caught below and fails the
                        // whole chapter.
                        refBusiness.FromJson(item["refBusiness"]);
                    }
                    
                    if (item.ContainsKey("refBusinessType")) // 引用业务外链类型
                    {
                        switch ((string) item["refBusinessType"])
                        {
                            case "TYPING_GAME": refBusinessType = RefBusinessType.TYPING_GAME; break;
                            case "OJ": refBusinessType = RefBusinessType.OJ; break;
                            case "PACKAGE": refBusinessType = RefBusinessType.PACKAGE; break;
                            // Matching is exact and case-sensitive, so only the lowercase "b2c"
                            // maps to B2C.
                            case "b2c" : refBusinessType = RefBusinessType.B2C; break;
                            case "OJ_MATCH": refBusinessType = RefBusinessType.OJ_MATCH; break;
                            default: throw new ArgumentOutOfRangeException();
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                HotLog.Error("NormalZip TryParse error : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the first zip whose type equals platform exactly, using its path as the url, or
        /// null when none matches. For example, with zips typed "ios" then "android" and platform
        /// "android", the result is (arrangementId, path of the second zip).
        /// </summary>
        public MortonPackageInfo GetMortonPackageInfo(string platform)
        {
            foreach (var item in normalZipList)
            {
                if (item.type == platform)
                {
                    return new MortonPackageInfo(arrangementId, item.path);
                }
            }

            return null;
        }
    }
}
