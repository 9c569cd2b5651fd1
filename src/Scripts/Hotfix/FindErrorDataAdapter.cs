/*
 * Converts a backend find-error question into the init config that the find-error view consumes.
 * Convert picks a path from displayMode. Image questions become an ImageFindErrorInitConfig
 * holding pictures and rectangle hot zones. Long and short code questions go to ConvertCode, which
 * sets font size, layout, answer display type, code blocks and answer coordinates. A long-code
 * question that has no code blocks gets its source text downloaded from projectUrl through GetCpp,
 * with up to three attempts. Null input or an unsupported mode returns null.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using static Scripts.Hotfix.CodeFindError;
using static Scripts.Hotfix.QuestionFindError;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 找错题数据转换适配器
    /// 将后端API的数据结构转换为FindErrorView可用的配置
    /// </summary>
    public static class FindErrorDataAdapter
    {
        public const string TAG = "[FindErrorDataAdapter]";
        
        /// <summary>
        /// 转换入口方法
        /// </summary>
        public static async FSTask<QuestionFindError.InitConfig> Convert(FindErrorMortonInfo sourceInfo)
        {
            if (sourceInfo == null)
            {
                return null;
            }
            
            // 1. 判断题型
            FindErrorDisplayMode mode = sourceInfo.displayMode;
            
            switch (mode)
            {
                case FindErrorDisplayMode.IMAGE:
                    // The "as" cast yields null if the object is not really a FindErrorImageInfo.
                    // ConvertImage then returns null.
                    return ConvertImage(sourceInfo as FindErrorImageInfo);
                   
                case FindErrorDisplayMode.LONG_CODE:
                case FindErrorDisplayMode.SHORT_CODE:
                    // Only the code path awaits, because it may download a long-code source file.
                    return await ConvertCode(sourceInfo as FindErrorCodeInfo);
                    
                default:
                    Debug.LogError($"{TAG} Unsupported display mode: {sourceInfo.displayMode}");
                    return null;
            }
        }
        
        private static ImageFindErrorInitConfig ConvertImage(FindErrorImageInfo source)
        {
            if (source == null) return null;
            
            ImageFindErrorInitConfig config = new ImageFindErrorInitConfig();
            config.displayMode = "IMAGE";
            
            // 转换图片
            config.pictures = new List<PictureData>();
            if (source.pictures != null)
            {
                foreach (var pic in source.pictures)
                {
                    config.pictures.Add(new PictureData
                    {
                        webPictureUrl = pic.webPictureUrl,
                        uuid = pic.uuid
                    });
                }
            }
            
            // 转换热区
            config.hotZones = new List<HotZoneData>();
            if (source.hotZones != null)
            {
                foreach (var zone in source.hotZones)
                {
                    // Rows map to x and columns map to y. Width and height are the spans between
                    // end and start. For example, startRow 10, endRow 50, startCol 20, endCol 35
                    // gives x=10, y=20, width=40, height=15.
                    HotZoneData hotZone = new HotZoneData
                    {
                        id = zone.id,
                        linkGroupId = zone.linkGroupId,
                        x = zone.startRow,
                        y = zone.startCol,
                        width = zone.endRow - zone.startRow,
                        height = zone.endCol - zone.startCol
                    };
                    
                    config.hotZones.Add(hotZone);
                }
            }
            
            return config;
        }
        
        private static async FSTask<CodeFindError.CodeFindErrorInitConfig>  ConvertCode(FindErrorCodeInfo source)
        {
            if (source == null) return null;
            
            CodeFindError.CodeFindErrorInitConfig config = new CodeFindError.CodeFindErrorInitConfig();
            
            // 字体大小
            config.fontSize = 20;
            if (source is FindErrorCodeInfo codeInfo)
            {
                // Type 1 gives 20, type 2 gives 26, and any other value, including 0, gives 32.
                int projectFontSizeType = codeInfo.projectFontSizeType;
                if (projectFontSizeType == 1) config.fontSize = 20;
                else if (projectFontSizeType == 2) config.fontSize = 26;
                else config.fontSize = 32;
            }
            
            // 布局
            config.layout = Layout.LongCode;
            // A long-code source uses LongCode. A short-code source uses the grid matching its
            // layout type. An unmatched layout type, or a source that is neither subclass, keeps
            // the LongCode default set above.
            if (source as FindErrorLongCodeInfo != null)
            {
                config.layout = Layout.LongCode;
            }
            else
            {
                var shortCode = source as FindErrorShortCodeInfo;
                if (shortCode != null)
                {
                    FindErrorLayoutType layoutType = shortCode.findErrorLayoutType;
                    switch (layoutType)
                    {
                        case FindErrorLayoutType.LayoutType1x2:
                            config.layout = Layout.Grid1x2; break;
                        case FindErrorLayoutType.LayoutType2x2:
                            config.layout = Layout.Grid2x2; break;
                        case FindErrorLayoutType.LayoutType2x3:
                            config.layout = Layout.Grid2x3; break;
                    }
                }
            }
            
            // 作答结果展示方式
            if (!string.IsNullOrEmpty(source.answerDisplayType))
            {
                // The comparison is case-insensitive, so "Immediate" and "IMMEDIATE" both map to
                // Immediate. Unknown strings map to None. A null or empty value leaves displayType
                // at its default.
                switch (source.answerDisplayType.ToLower())
                {
                    case "immediate": config.displayType = AnswerDisplayType.Immediate; break;
                    case "complete": config.displayType = AnswerDisplayType.Complete; break;
                    default: config.displayType = AnswerDisplayType.None; break;
                }
            }
            
            // 代码配置
            List<CodeConfig> codeConfigs = new List<CodeConfig>();
            
            // 短代码多代码块
            if (source.codeBlocks != null)
            {
                // Each supplied block becomes one CodeConfig and keeps its block id. Short-code
                // questions depend on this list for their grid cells.
                foreach (FindErrorCodeBlock block in source.codeBlocks)
                {
                    codeConfigs.Add(new CodeConfig
                    {
                        id = block.id,
                        code = block.content
                    });
                }
            }
            
            // 长代码的单代码块
            if (codeConfigs.Count == 0 && source is FindErrorLongCodeInfo info)
            {
                string findErrorLongCodeInfoCpp = await GetCpp(info.projectUrl);
                codeConfigs.Add(new CodeConfig
                {
                    id = string.IsNullOrEmpty(info.projectUrlName) ? "longcode" : info.projectUrlName,
                    code = findErrorLongCodeInfoCpp
                });
            }
            
            config.codeConfigs = codeConfigs.ToArray();
            
            // 热区配置
            config.coordinates = new List<AnswerCoordinate>();
            if (source.hotZones != null)
            {
                foreach (FindErrorHotZone zone in source.hotZones)
                {
                    // Row and column bounds are copied unchanged. The image path, by contrast,
                    // converts them to width and height.
                    AnswerCoordinate coord = new AnswerCoordinate
                    {
                        id = zone.id,
                        materialId = zone.materialId,
                        linkGroupId = zone.linkGroupId,
                        startRow = zone.startRow,
                        endRow = zone.endRow,
                        startCol = zone.startCol,
                        endCol = zone.endCol,
                        value = zone.value,
                        correctAnswer = zone.correctAnswer
                    };
                    config.coordinates.Add(coord);
                }
            }
            
            return config;
        }
        
        private static async FSTask<string> GetCpp(string projectUrl)
        {
            // An empty URL returns an empty string without making a request.
            if (String.IsNullOrEmpty(projectUrl))
            {
                return String.Empty;
            }
           
            bool downloadSucceeded = false;
            // Three attempts in total. Both a null result and an exception use up one attempt.
            int retryCount = 3;
            string findErrorLongCodeInfoCpp = String.Empty;
          
            while (!downloadSucceeded && retryCount > 0)
            {
                try
                {
                    // The counter is decremented before the download, so an attempt that throws
                    // still counts. This keeps the loop bounded. For example, null, then an
                    // exception, then null ends after three tries.
                    retryCount--;
                    byte[] bytes = await WebRequestUtil.DownLoadFile(projectUrl, null, true, "FindErrorCache");
                    if (bytes != null)
                    {
                        findErrorLongCodeInfoCpp = System.Text.Encoding.UTF8.GetString(bytes);
                        downloadSucceeded = true;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[FindErrorDataAdapter] Download error: {ex.Message}");
                    downloadSucceeded = false;
                    // The 100 ms pause happens only after an exception. A null result retries
                    // immediately.
                    await FSTask.Delay(100);
                }
            }
           
            // 如果重试3次后仍然失败
            if (!downloadSucceeded)
            {
                // After all attempts fail, the caller still receives String.Empty, so the
                // conversion continues with an empty code block.
                Debug.LogError($"[FindErrorDataAdapter] Failed to download cpp={projectUrl}!");
            }
            
            return findErrorLongCodeInfoCpp;
        }
    }
    
}
