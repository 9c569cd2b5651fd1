/*
 * Turns a find-the-error question's config into display data. FindErrorMortonInfo parses the
 * shared parts (answer display type, stem audio and rich text, link groups, hot zones) and totals
 * the errors, while its image, long-code and short-code subclasses supply hot-zone geometry and
 * their own extra fields. InitConfig fixes the order: basic info comes from the top-level config,
 * then link groups, hot zones and specifics from its questionItem child, and the error count comes
 * last because it is derived from the parsed hot zones. Subclass constructors set displayMode, and
 * the image subclass also captures the top-level pictures array, which it expands later in
 * ParseSpecifics.
 */
using System.Collections.Generic;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class FindErrorHotZone
    {
        public string id;
        public string materialId;
        /// <summary>
        /// Empty when the zone stands alone; zones sharing a non-empty value count as one error in
        /// SetTotalErrorCount.
        /// </summary>
        public string linkGroupId;

        // 区域信息,用于定位和查看热区位置
        // 组的情况下不会使用到该参数
        public int startRow;
        /// <summary>
        /// For image zones this is x + width, an end and not a length; for code zones it is the
        /// config's endRow as given.
        /// </summary>
        public int endRow;
        /// <summary>
        /// Image zones put y here; code zones put startCol, or -1 when the config has none.
        /// </summary>
        public int startCol;
        public int endCol;

        /// <summary>
        /// 热区上需要显示的字
        /// </summary>
        public string value;

        /// <summary>
        /// 正确答案 
        /// </summary>
        public string correctAnswer;

        /// <summary>
        /// Read with a default of 0 when the config omits it; the parsers keep zones in config
        /// order and do not sort by this.
        /// </summary>
        public int order;
    }

    // 链接组
    public class FindErrorLinkGroup
    {
        public string id;
        public string name;
        /// <summary>
        /// Ids of this group's hot zones, filled by ParseLinkGroup with empty ids dropped;
        /// SetTotalErrorCount does not read it and counts groups from each hot zone's linkGroupId
        /// instead.
        /// </summary>
        public List<string> hotZoneIds;
    }

    // 代码块
    public class FindErrorCodeBlock
    {
        public string id;
        public string content;
    }

    // 图片
    public class FindErrorPicture
    {
        /// <summary>
        /// Built as httpPre + relativePath + suffix in FindErrorImageInfo.ParseSpecifics, and empty
        /// when the picture entry has no pictureUrl.
        /// </summary>
        public string webPictureUrl;
        /// <summary>
        /// Set to the pictureUrl's relativePath, the same value that sits in the middle of
        /// webPictureUrl.
        /// </summary>
        public string uuid;
    }
    
    //根据具体的项目类型实现不同信息的解析
    public abstract class FindErrorMortonInfo
    {
        /// <summary>
        /// Set by each subclass constructor and not read from config.
        /// </summary>
        public FindErrorDisplayMode displayMode;
        /// <summary>
        /// Read from the questionItem child, unlike the stem fields, which come from the top-level
        /// config.
        /// </summary>
        public string answerDisplayType;
        /// <summary>
        /// Counts each standalone hot zone once and each distinct link group once; recomputed at
        /// the end of InitConfig.
        /// </summary>
        public int totalErrorCount;

        /// <summary>
        /// Cleared and refilled by the subclass ParseHotZone; SetTotalErrorCount depends on it
        /// being filled first.
        /// </summary>
        public List<FindErrorHotZone> hotZones = new List<FindErrorHotZone>();
        public List<FindErrorLinkGroup> linkGroups = new List<FindErrorLinkGroup>();

        // 题干音频
        public IOnlineRes markAudio; // 注意：markAudio 可能为null
        /// <summary>
        /// Taken from the same AUDIO entry as markAudio; stays false on a new object when no AUDIO
        /// entry has a URL.
        /// </summary>
        public bool autoPlay;

        /// <summary>
        /// The whole descriptionRichText array in its config string form, kept alongside the pieces
        /// pulled out of it.
        /// </summary>
        public string descriptionRichText;
        /// <summary>
        /// Content of the last HTML entry in descriptionRichText; null on a new object when there
        /// is none.
        /// </summary>
        public string stemContent;

        public virtual void InitConfig(IConfig baseConfig)
        {
            //已知baseConfig是一个IConfig，里面的key是questionItem，我们需要访问更深层次的嵌套结构
            IConfig config = baseConfig.Read("questionItem");
            // Gets the top-level config rather than the questionItem child because it needs both
            // questionItem (for answerDisplayType) and the top-level stem.
            ParseBasicInfo(baseConfig);
            ParseLinkGroup(config);
            ParseHotZone(config);
            ParseSpecifics(config);
            // Must stay last, since it only reads hotZones, which ParseHotZone has just rebuilt.
            SetTotalErrorCount();
        }

        /// <summary>
        /// 解析基础信息 
        /// 包括纠错答案显示类型、题干语音、题目描述文本等公共信息
        /// 
        /// </summary>
        /// <param name="config"></param>
        protected virtual void ParseBasicInfo(IConfig config)
        {
            // 1、程序能从BaseConfig中获取questionItem子配置
            IConfig questionConfig = config.Read("questionItem");

            // 2、使用questionItem配置来获取answerDisplayType字段
            answerDisplayType = questionConfig.ReadString("answerDisplayType");

            // 3、stem字段的处理使用原始的config，因为stem是顶层字段

            if (config.Has("stem"))
            {
                IConfig stemConfig = config.Read("stem");
                if (stemConfig.Has("descriptionRichText"))
                {
                    // Each entry is an object with a type and a content string; for AUDIO the
                    // content is itself JSON text that is parsed below.
                    IConfig[] descriptionRichText = stemConfig.ReadArray("descriptionRichText");
                    bool audioFound = false;
                    foreach (var item in descriptionRichText)
                    {
                        // Later HTML items overwrite earlier ones. Only the first AUDIO
                        // entry with a URL is used.
                        string type = item.ReadString("type", string.Empty);
                        if (type == "AUDIO")
                        {
                            string content = item.ReadString("content", "{}"); // Provide a default value if missing
                            // Invalid JSON in an AUDIO content makes ToObject throw, and this
                            // method does not catch it; the default "{}" parses to an object with
                            // no url, so the check below skips that entry.
                            JsonData jsonData = LitJson.JsonMapper.ToObject(content);
                            string markAudioUrl = jsonData.ReadString("url", string.Empty);
                            if (!audioFound && !string.IsNullOrEmpty(markAudioUrl))
                            {
                                markAudio = new OnlineRes(markAudioUrl);
                                autoPlay = jsonData.ReadBool("autoPlay", false);
                                audioFound = true; // We've found a valid audio URL; later AUDIO entries are ignored.
                            }
                        }
                        else if (type == "HTML")
                        {
                            stemContent = item.ReadString("content", string.Empty);
                        }
                    }

                    // The raw array is kept whatever the loop found, including when it holds
                    // neither AUDIO nor HTML entries.
                    this.descriptionRichText = stemConfig.Read("descriptionRichText").ToString();
                }
            }
        }

        // 解析链接组
        protected void ParseLinkGroup(IConfig config)
        {
            // Cleared first so repeated InitConfig calls do not append to earlier groups; a
            // missing linkGroups array leaves the list empty.
            linkGroups.Clear();

            IConfig[] linkGroupArray = config.ReadArray("linkGroups");
            if (linkGroupArray != null)
            {
                for (int i = 0; i < linkGroupArray.Length; i++)
                {
                    var linkGroupConfig = linkGroupArray[i];
                    FindErrorLinkGroup linkGroup = new FindErrorLinkGroup
                    {
                        id = linkGroupConfig.ReadString("id"),
                        name = linkGroupConfig.ReadString("name"),
                        hotZoneIds = new List<string>()
                    };

                    // 读取热区ID列表
                    IConfig[] hotZoneIds = linkGroupConfig.ReadArray("hotZoneIds");
                    if (hotZoneIds != null)
                    {
                        for (int j = 0; j < hotZoneIds.Length; j++)
                        {
                            // Each element is converted with ToString, so the id is the element's
                            // string form; empty results are dropped, but duplicates are kept.
                            string hotZoneId = hotZoneIds[j].ToString();
                            if (!string.IsNullOrEmpty(hotZoneId))
                            {
                                linkGroup.hotZoneIds.Add(hotZoneId);
                            }
                        }
                    }

                    // Groups are added in config order even when their hotZoneIds list ends up
                    // empty.
                    linkGroups.Add(linkGroup);
                }
            }
        }

        /// <summary>
        /// 解析项目相关的信息
        /// </summary>
        /// <param name="config"></param>
        protected virtual void ParseSpecifics(IConfig config)
        {
        }

        // 解析热区
        protected abstract void ParseHotZone(IConfig config);

        // 设置总错误数
        protected void SetTotalErrorCount()
        {
            // No zones means zero errors, whatever link groups were parsed.
            if (hotZones == null || hotZones.Count == 0)
            {
                totalErrorCount = 0;
                return;
            }

            int count = 0;
            HashSet<string> countedLinkGroups = new HashSet<string>();

            // Example: zones with linkGroupId "", "g1", "g1", "g2" count 1 + 1 + 1 = 3. The
            // linkGroups list is never consulted here.
            foreach (var hotZone in hotZones)
            {
                if (string.IsNullOrEmpty(hotZone.linkGroupId))
                {
                    // 无linkGroupId，算作独立错误
                    count++;
                }
                else
                {
                    // HashSet membership makes the second and later zones of a group add nothing.
                    if (!countedLinkGroups.Contains(hotZone.linkGroupId))
                    {
                        count++;
                        countedLinkGroups.Add(hotZone.linkGroupId);
                    }
                }
            }

            totalErrorCount = count;
        }
    }
    
    // 纠错大图数据
    public class FindErrorImageInfo : FindErrorMortonInfo
    {
        // picture数据
        public List<FindErrorPicture> pictures = new List<FindErrorPicture>();
        /// <summary>
        /// Captured from the top-level config in the constructor, because ParseSpecifics later
        /// receives only the questionItem child.
        /// </summary>
        private IConfig[] picsConfig;

        public FindErrorImageInfo(IConfig baseConfig)
        {
            displayMode = FindErrorDisplayMode.IMAGE;
            picsConfig = baseConfig.ReadArray("pictures");
        }

        protected override void ParseSpecifics(IConfig config)
        {
            pictures.Clear();
            if (picsConfig != null)
            {
                for (int i = 0; i < picsConfig.Length; i++)
                {
                    var item = picsConfig[i];
                    string url = string.Empty;
                    string uuid = string.Empty;

                    // When pictureUrl reads as null, the entry is still added with an empty url
                    // and uuid, so pictures keeps the same count and order as the config array.
                    IConfig picUrlConfig = item.Read("pictureUrl");
                    if (picUrlConfig != null)
                    {
                        string httpPre = picUrlConfig.ReadString("httpPre");
                        string relativePath = picUrlConfig.ReadString("relativePath");
                        string suffix = picUrlConfig.ReadString("suffix");
                        // Example: httpPre "p/", relativePath "img1", suffix ".png" give
                        // webPictureUrl "p/img1.png" and uuid "img1".
                        url = httpPre + relativePath + suffix;
                        uuid = relativePath;
                    }

                    pictures.Add(new FindErrorPicture
                    {
                        webPictureUrl = url,
                        uuid = uuid
                    });
                }
            }
        }

        protected override void ParseHotZone(IConfig config)
        {
            // Rebuilt from scratch on each call; image zones never set value, so it stays null.
            hotZones.Clear();

            IConfig[] hotZonesConfig = config.ReadArray("hotZones");
            if (hotZonesConfig != null)
            {
                for (int i = 0; i < hotZonesConfig.Length; i++)
                {
                    var item = hotZonesConfig[i];
                    // Example: x 10, width 30, y 5, height 20 give startRow 10, endRow 40,
                    // startCol 5, endCol 25.
                    FindErrorHotZone hotZone = new FindErrorHotZone
                    {
                        id = item.ReadString("id"),
                        materialId = item.ReadString("materialId", string.Empty), // 默认空字符串
                        linkGroupId = item.ReadString("linkGroupId", string.Empty), // linkGroupId 可以为空
                        correctAnswer = item.ReadString("correctAnswer"),
                        order = item.ReadInt("order", 0),
                        // 对于大图类型的配置，区域信息在x/y/width/height字段上
                        startRow = item.ReadInt("x"),
                        endRow = item.ReadInt("x") + item.ReadInt("width"),
                        startCol = item.ReadInt("y"),
                        endCol = item.ReadInt("y") + item.ReadInt("height"),
                    };
                    hotZones.Add(hotZone);
                }
            }
        }
    }


// 纠错代码信息
    public abstract class FindErrorCodeInfo : FindErrorMortonInfo
    {
        /// <summary>
        /// An int rather than FontSizeEnum; both code subclasses default it to FontSizeEnum.Large
        /// (3) when the config lacks projectFontSizeType.
        /// </summary>
        public int projectFontSizeType;

        /// <summary>
        /// Shared by the long- and short-code subclasses; unlike image zones, these read value and
        /// take row and column bounds directly from the config.
        /// </summary>
        protected override void ParseHotZone(IConfig config)
        {
            hotZones.Clear();

            IConfig[] hotZonesConfig = config.ReadArray("hotZones");
            if (hotZonesConfig != null)
            {
                for (int i = 0; i < hotZonesConfig.Length; i++)
                {
                    var item = hotZonesConfig[i];
                    FindErrorHotZone hotZone = new FindErrorHotZone
                    {
                        id = item.ReadString("id"),
                        materialId = item.ReadString("materialId", string.Empty), // 默认空字符串
                        linkGroupId = item.ReadString("linkGroupId", string.Empty), // linkGroupId 可以为空
                        // 对于代码类型的配置，区域信息为行列范围
                        startRow = item.ReadInt("startRow"),
                        endRow = item.ReadInt("endRow"),
                        startCol = item.ReadInt("startCol", -1), // 使用 -1 作为默认值表示可能没有列信息
                        endCol = item.ReadInt("endCol", -1), // 使用 -1 作为默认值表示可能没有列信息
                        value = item.ReadString("value", string.Empty), // 默认空字符串
                        correctAnswer = item.ReadString("correctAnswer"),
                        order = item.ReadInt("order", 0),
                    };
                    hotZones.Add(hotZone);
                }
            }
        }

        /// <summary>
        /// FindErrorShortCodeInfo calls this from ParseSpecifics; FindErrorLongCodeInfo does not,
        /// so its codeBlocks stays empty.
        /// </summary>
        protected void ParseCodeBlocksArray(IConfig config)
        {
            // Cleared before the key check so a config without codeBlocks leaves an empty list
            // rather than stale blocks.
            codeBlocks.Clear();
            if (!config.Has("codeBlocks"))
                return;

            IConfig[] codeBlocksConfig = config.ReadArray("codeBlocks");
            if (codeBlocksConfig != null)
            {
                for (int i = 0; i < codeBlocksConfig.Length; i++)
                {
                    var item = codeBlocksConfig[i];
                    codeBlocks.Add(new FindErrorCodeBlock
                    {
                        id = item.ReadString("id"),
                        content = item.ReadString("content")
                    });
                }
            }
        }

        /// <summary>
        /// Its values are stored as plain ints in projectFontSizeType; None is 0, the value of an
        /// int field that was never set.
        /// </summary>
        public enum FontSizeEnum
        {
            None = 0,
            Small = 1,
            Medium = 2,
            Large = 3
        }

        /// <summary>
        /// Initialized inline, so it is never null, even before parsing or for the long-code
        /// subclass.
        /// </summary>
        public List<FindErrorCodeBlock> codeBlocks = new List<FindErrorCodeBlock>();
    }

// 纠错长代码数据
    public class FindErrorLongCodeInfo : FindErrorCodeInfo
    {
        public string projectUrl;
        public string projectUrlName;

        //构造函数
        public FindErrorLongCodeInfo()
        {
            displayMode = FindErrorDisplayMode.LONG_CODE;
        }

        /// <summary>
        /// Reads from the questionItem child; missing keys fall back to empty strings and to the
        /// Large font size.
        /// </summary>
        protected override void ParseSpecifics(IConfig config)
        {
            projectUrl = config.ReadString("projectUrl", string.Empty); // 空如果没有该键
            projectUrlName = config.ReadString("projectUrlName", string.Empty); // 空如果没有该键
            projectFontSizeType = config.ReadInt("projectFontSizeType", (int)FontSizeEnum.Large); // 大如果没有该键
        }
    }

// 纠错短代码数据
    public class FindErrorShortCodeInfo : FindErrorCodeInfo
    {
        public FindErrorLayoutType findErrorLayoutType;

        //构造函数
        public FindErrorShortCodeInfo()
        {
            displayMode = FindErrorDisplayMode.SHORT_CODE;
        }

        protected override void ParseSpecifics(IConfig config)
        {
            // 将特定项目的配置解析为其成员变量
            string findErrorLayoutTypeString = config.ReadString("layoutType");
            // Only "1x2", "2x2" and "2x3" are recognized; any other value leaves
            // findErrorLayoutType at its current value, the enum default on a new object.
            if (findErrorLayoutTypeString == "1x2")
                findErrorLayoutType = FindErrorLayoutType.LayoutType1x2;
            else if (findErrorLayoutTypeString == "2x2")
                findErrorLayoutType = FindErrorLayoutType.LayoutType2x2;
            else if (findErrorLayoutTypeString == "2x3")
                findErrorLayoutType = FindErrorLayoutType.LayoutType2x3;
            projectFontSizeType = config.ReadInt("projectFontSizeType", (int)FontSizeEnum.Large); // 大如果没有该键
            // Reads codeBlocks from the same questionItem config as the layout and font size.
            ParseCodeBlocksArray(config);
        }
    }
}
