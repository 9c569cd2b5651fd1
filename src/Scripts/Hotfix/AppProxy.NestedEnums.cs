/*
 * Declares enums nested in AppProxy and one async method that loads a unit's chapter detail along
 * with its strategy config. The method sends a chapter route through ViewTaskQueue and parses the
 * reply into a UnitItemDetailInfo. It then follows strategyData.publishedUrl.configUrl in that
 * same reply and downloads the JSON at that address with HttpRequest. The downloaded JSON goes
 * both to PendingStrategyJson and to the RuleProxy registered with the Facade. Failures in the
 * strategy step are logged and swallowed, so callers get the parsed unit whenever the chapter
 * request succeeds, and null otherwise.
 */
using System;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix {
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {
        public enum CheckType
        {
            none = 0,
            Login = 1,
            Bind = 2,
        }

        /// <summary>
        /// Each experiment has an explicit integer value, running from 0 to 62 without gaps. Max is
        /// 63, one past the last, so it equals the number of experiments listed before it.
        /// </summary>
        public enum EABTestBatchType
        {
            EnableVideoTroubleReporter = 0,
            IsInCharacter3DWhiteList = 1,
            UseOldOssSdkKey = 2,
            IsInMultiUploadWhiteList = 3,
            UseNewLauncher = 4,
            UseOldHomePage = 5,
            IsInWhiteListMultiCdnDownload = 6,
            VirtualCar = 7,
            PracticeOJ = 8,
            PracticeTyping = 9,
            EnablePerformanceDataCollection = 10,
            EnableVideoStreaming = 11,
            EnableRemoveLoading = 12,
            EnableNewJsLogic = 13,
            DisableSentry = 14,
            Gold = 15,
            EnableCppLocalCompilation = 16,
            EnableMultiTouch = 17,
            AndroidSkipExternalKeyboardDetection = 18,
            DeviceReport = 19,
            EnableQuestHomepage = 20,
            VirtualHardware = 21,
            WeeklyFinishReward = 22,
            // Experiments read by CheckAbTestBatchGroup; their server positions are not known
            // here, so they follow in the order that method checks them.
            ConfigDownloadAreaSwitcher = 23,
            NewHomeArea = 24,
            UseLotteryApi = 25,
            EnableFilterExternalKeyboard = 26,
            EnableProductCoursePageOld = 27,
            EnableProductCoursePageNew = 28,
            EnableJumpToLearningByOutClass = 29,
            EnableJumpInitPathByOutClass = 30,
            EnableJumpInitPathByOutClassUseCache = 31,
            EnableJumpInitPathByOutClassActivityUseCache = 32,
            EnableExamSteps = 33,
            EnableModeChange = 34,
            EnableQuestionItemV2 = 35,
            EnableQuestionItemV2V2 = 36,
            EnableExamPaperSettings = 37,
            AnswerFilterV2 = 38,
            SkipClassUseHomeEntrance = 39,
            SkipClassAB = 40,
            ProductClassEnableProductsInfoV2 = 41,
            ProductClassDisableProductsInfoV3 = 42,
            WorksExportSmallWindowStyle = 43,
            MainShopAndUnlockCampNotEnable = 44,
            EnableSkipClassOutsideLearningPageRefactored = 45,
            DesktopTabletMode = 46,
            NewLevelUpPage = 47,
            EnableNewSkipClassPopup = 48,
            EnableNewSkipClassPopupNoRefund = 49,
            EnableTaskPointsOpt = 50,
            EnableLotteryMedalConvert = 51,
            EnableNewPersonalCenter = 52,
            EnableNewPersonalCenterClassesPage = 53,
            EnableExamPaperCardIdV2Api = 54,
            EnableExamPaperActiveId = 55,
            EnableMusic = 56,
            WorksMyWorksShopping = 57,
            ProgrammingAnalyzeStepShowUsefulClickEvent = 58,
            EnableBatchOperationSettings = 59,
            EnableSkipClassTrailDefaultSelectIndex = 60,
            EnableAccelerateMathTrailClass = 61,
            EnableApplyNewChineseDailyTask = 62,
            Max = 63,
        }

        public enum TextureDataType
        {
            texture = 0,
            textureBytes = 1,
            bigTexture = 2,
            bigTextureBytes = 3,
        }

        /// <summary>
        /// Reads UserId from the proxy registered under Name and builds the chapter query from the
        /// arguments. Returns null when the request's errorCode is anything but Succeed. The
        /// strategy download is awaited before returning, so the result arrives only after the
        /// config JSON has been fetched or has failed.
        /// </summary>
        public async FSTask<UnitItemDetailInfo> GetNewUnitItemByLeanEngine(int subjectId, int templateId, int levelId, int unitId, int categoryId) {
            AppProxy proxy = Facade.RetrieveProxy(Name) as AppProxy;

            // 获取模板大章节接口
            var route = $"/einstein-logic/v3/chapters?userId={proxy.UserId}&subjectId={subjectId}&courseCategoryId={categoryId}&unitId={unitId}&templateId={templateId}&showAfterClassChapter=true&getStrategy=true"; ;
            var tempRes = await ViewTaskQueue.Instance.RequestAsync(route, "");
            if (tempRes.errorCode == (int)ViewTaskResultCode.Succeed) {
                var unitInfo = new UnitItemDetailInfo();
                unitInfo.TryParse(tempRes.data);

                // 解析策略数据和下载策略文件
                try
                {
                    var data = tempRes.data;
                    
                    // 直接访问 strategyData，如果不存在则为 null
                    string configUrl = null;
                    
                    // Each level is checked for presence, and for being a JSON object, before it
                    // is indexed. A reply without strategyData, or with a null or non-object at
                    // any step, leaves configUrl null and skips the download without throwing.
                    if (data.ContainsKey("strategyData")) {
                        var strategyData = data["strategyData"];
                        if (strategyData != null && strategyData.IsObject) {
                            if (strategyData.ContainsKey("publishedUrl")) {
                                var publishedUrl = strategyData["publishedUrl"];
                                if (publishedUrl != null && publishedUrl.IsObject) {
                                    if (publishedUrl.ContainsKey("configUrl")) 
                                        configUrl = publishedUrl["configUrl"]?.ToString();
                                }
                            }
                        }
                    }

                    // An empty or missing configUrl skips the download silently; only a failed or
                    // empty download is warned about below.
                    if (!string.IsNullOrEmpty(configUrl))
                    {
                        HotLog.Info($"[RuleProxy] 策略 JSON 链接: {configUrl}");
                        var content = await HttpRequest.Instance.SendRequest(configUrl, null, "GET", false, "application/json", false, -1, MsgBoxType.MSGBOX_ERROR_ON_NO_DIALOG, true);
                        
                        if (!string.IsNullOrEmpty(content))
                        {
                            HotLog.Info($"[RuleProxy] 策略 JSON 内容: {content}");
                            // JsonMapper.ToObject throws on malformed content; the catch below
                            // logs that, and the method still returns unitInfo.
                            var strategyJson = JsonMapper.ToObject(content);
                            
                            // 将策略数据存储到 AppProxy（新的存储方式）
                            PendingStrategyJson = strategyJson;
                            
                            // 保持向后兼容：也存储到 RuleProxy
                            var ruleProxy = Facade.RetrieveProxy(RuleProxy.Name) as RuleProxy;
                            // Runs only if a RuleProxy is registered; PendingStrategyJson is set
                            // either way.
                            ruleProxy?.StoreUnitData(strategyJson);
                        }
                        else
                        {
                            HotLog.Warn($"[RuleProxy] 策略 JSON 下载失败或为空: {configUrl}");
                        }
                    }
                    
                }
                catch (Exception ex) { 
                    // Only the message is logged. unitInfo was parsed before the try, so it is
                    // returned even when strategy handling fails.
                    HotLog.Error($"[RuleProxy] 策略数据处理异常: {ex.Message}"); 
                }
                return unitInfo;
            }
            return null;
        }
    }
}
