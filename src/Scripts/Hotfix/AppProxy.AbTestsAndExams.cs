/*
 * Reads the A/B test batch result, a JSON bool array from VersionSwitcherSettings, and spreads
 * each entry into app-wide settings. It also picks the OSS signing mode and decides whether the
 * soft Python IDE is filtered out. Draft support uses two per-chapter dictionaries:
 * GetDraftsInChapter refills draftFileDic (keyed by usageId) and questionIdDic, AddTypeToDic maps
 * question ids to cache folders, and BatchDownloadDraftInBackground joins both to queue missing
 * draft files. The exam part finds the calculus board, loads questions from a draft, uploads
 * answer sheets behind a progress popup and reports events through a lazily created
 * MortonLearningProxy. _abTestBatchResult is shared state that IsAbTestHit reads, so
 * CheckUseOldOssSdk or CheckAbTestBatchGroup must fill it first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using BestHTTP;
using Cysharp.Threading.Tasks;
using FairyGUI;
using FlatBuffers;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using LitJson;
using Scripts.Application;
using Scripts.Application.Constant;
using Scripts.Application.Models;
using Scripts.Application.Settings;
using Scripts.Brush;
using Scripts.Hotfix.Proxies;
using Scripts.Hotfix.Xca;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
    {

        /// <summary>
        /// Returns true when the soft Python IDE should be filtered out. With no usable switcher
        /// config it filters. When the config has a class list that covers the current class, it
        /// filters only Controller-subject courses while soft Python is unavailable. Otherwise the
        /// local KEY_PYTHON_SOFT setting decides: if it is set, the result is
        /// !isSoftPythonAvailable; if not, the result is false.
        /// </summary>
        public async FSTask<bool> IsFilterSoftPython()
        {
            // The empty-string default makes a missing switcher come back as empty text, which the
            // next line turns into null.
            var pythonSwitcherJson = VersionSwitcherSettings.Inst.GetSwitcherJson(CoreParam.PYTHON_SWITCHER, string.Empty);
            // LitJson reads empty text as an empty JsonData, not null; no switcher is null here.
            var jsonData = string.IsNullOrEmpty(pythonSwitcherJson) ? null : JsonMapper.ToObject(pythonSwitcherJson);
            // An array-shaped config has no whitelist keys to look up, so it is handled the same
            // way as having no config: filter.
            if (jsonData == null || jsonData.IsArray)
            {
                return true;
            }

            // The key is built as the whitelist prefix followed by "classes" and passed through
            // GetEnvString. The units and chapters keys below are built the same way.
            var classIds = jsonData[MortonLearningProxy.GetEnvString($"{CoreParam.PYTHON_SOFT_WHITE_LIST}classes")];
            var unitIds = jsonData[MortonLearningProxy.GetEnvString($"{CoreParam.PYTHON_SOFT_WHITE_LIST}units")];
            var chapterIds = jsonData[MortonLearningProxy.GetEnvString($"{CoreParam.PYTHON_SOFT_WHITE_LIST}chapters")];
            // Availability is awaited once before branching, so both the whitelist path and the
            // settings fallback use the same answer.
            var isSoftPythonAvailable = await AppConfig.IsSoftPythonAvailable();
            if (classIds is { IsArray: true })
            {
                var cidArr = classIds.ToArray<int>();
                // An empty class list counts as matching every class. For example, with ClassId
                // 12, the lists [] and [3,12] both enter this block, while [3,4] falls through to
                // the settings check below.
                if (cidArr.Length <= 0 || cidArr.Contains(ClassId))
                {
                    // Parses the current course JSON again on each call. The subject id is
                    // compared as text against the Controller enum's integer value, so any other
                    // subject returns false (not filtered), whatever the availability.
                    JsonData courseData = JsonMapper.ToObject(CourseProxy.CurrentCourseJson);
                    var subject = courseData["subject"]["id"];
                    if (subject != null && subject.ToString() == ((int)SubjectIdDefine.Controller).ToString() && !isSoftPythonAvailable)
                    {
                        return true;
                    }

                    return false;
                }
            }

            // Reached when the class list is missing, is not an array, or does not contain
            // ClassId.
            if (SettingsManager.Inst.GetBool(CoreParam.KEY_PYTHON_SOFT, false))
                return !isSoftPythonAvailable;
            return false;
        }
        // Experiment results that ExecuteAbTest sets from the batch (false until it has run).
        /// <summary>Whether the learner sees the new home area.</summary>
        public bool IsNewHomeArea { get; set; }
        /// <summary>Whether the shops of the gold experiment are used.</summary>
        public bool IsUseGoldExperimentShops { get; set; }
        /// <summary>Whether the lottery goes through its API.</summary>
        public bool IsUseLotteryApi { get; set; }
        /// <summary>Whether C++ code is compiled on the device.</summary>
        public bool IsCppLocalCompilation { get; set; }

        /// <summary>
        /// Parses the batch JSON into bools indexed by EABTestBatchType ordinal and stores them in
        /// _abTestBatchResult. It then copies several entries into AppConfig and CoreParam,
        /// registers storage domains and picks the OSS SDK mode. Finally it logs a summary and
        /// hands the array to ExecuteAbTest. The JSON must yield an array long enough for every
        /// ordinal read here; otherwise indexing throws.
        /// </summary>
        public async FSTask CheckUseOldOssSdk()
        {
            var abTestBatchGroupJson = VersionSwitcherSettings.Inst.GetAbTestBatchGroupJson();
            var booleans = JsonMapper.ToObject<bool[]>(abTestBatchGroupJson);
            _abTestBatchResult = booleans;

            // Each flag is read at the fixed position of its enum value. For example, the Gold
            // entry drives ultra rendering, and the camera stress manager receives the same value
            // on the next line.
            AppConfig.EnableUltraRenderingMode = booleans[(int)EABTestBatchType.Gold];
            Xca.XCCameraStressManage.IsUltraRenderingMode = AppConfig.EnableUltraRenderingMode;
            CoreParam.IsUseOldOssSdk = booleans[(int)EABTestBatchType.UseOldOssSdkKey];
            CoreParam.IsPracticeOJ = booleans[(int)EABTestBatchType.PracticeOJ];
            CoreParam.IsPracticeTyping = booleans[(int)EABTestBatchType.PracticeTyping];

            // The domains are registered before any mode is chosen, and on every path, including
            // the testing one.
            AliyunOssHelper.AddEnableDomain("file-dev.storage.example");
            AliyunOssHelper.AddEnableDomain("file.storage.example");
            // In the testing environment, no experiment or switcher changes the mode: it is always
            // Recovery.
            if (WebAPI.IsTesting)
            {
                OssSignManager.Inst.SetMode(OssSignManager.OssSdkMode.Recovery);
            }
            else
            {
                // Recovery is the starting mode. The branches below may switch it, and each later
                // SetMode replaces the earlier one, so the last call that runs wins.
                OssSignManager.Inst.SetMode(OssSignManager.OssSdkMode.Recovery);
                // The practice flags take precedence over the old-SDK switcher and the
                // trouble-reporter experiment. Inside this branch, OnlyNew is chosen only when the
                // old SDK is not forced and the video trouble reporter entry is true.
                if (CoreParam.IsPracticeOJ || CoreParam.IsPracticeTyping)
                {
                    if (CoreParam.IsUseOldOssSdk || !_abTestBatchResult[(int)EABTestBatchType.EnableVideoTroubleReporter])
                        OssSignManager.Inst.SetMode(OssSignManager.OssSdkMode.Recovery);
                    else
                        OssSignManager.Inst.SetMode(OssSignManager.OssSdkMode.OnlyNew);
                }
                else if (VersionSwitcherSettings.Inst.GetSwitcher(CoreParam.SWITCH_USE_OLD_OSS_SDK))
                {
                    OssSignManager.Inst.SetMode(OssSignManager.OssSdkMode.Recovery);
                }
                else if (_abTestBatchResult[(int)EABTestBatchType.EnableVideoTroubleReporter])
                {
                    OssSignManager.Inst.SetMode(OssSignManager.OssSdkMode.OnlyNew);
                }

                // Runs after the chain above, so it can undo an OnlyNew chosen there. Example:
                // PracticeOJ true, old SDK false and reporter true give OnlyNew; if
                // EnableVideoStreaming is also true, the final mode is Recovery.
                if (SkipClassAB.Enabled || _abTestBatchResult[(int)EABTestBatchType.EnableVideoStreaming])
                {
                    OssSignManager.Inst.SetMode(OssSignManager.OssSdkMode.Recovery);
                }
                // Clears ExamPaperSettings.Inited only outside the testing environment; the
                // testing path leaves the flag as it was.
                if(ExamPaperSettings.Inited) ExamPaperSettings.Inited = false;
            }

            // The interpolation awaits IsFilterSoftPython, so that method, including its own
            // awaits, completes before the line is logged.
            HotLog.Info(
                $"DemoInfo useOldOssSdk={CoreParam.IsUseOldOssSdk} ossSdkMode={OssSignManager.Inst.OssMode} useNewJsLogic={_abTestBatchResult[(int)EABTestBatchType.EnableNewJsLogic]} removeLoading={_abTestBatchResult[(int)EABTestBatchType.EnableRemoveLoading]} isPracticeOJ={CoreParam.IsPracticeOJ} isPracticeTyping={CoreParam.IsPracticeTyping} IsEnableMultiClientUpload={AppConfig.Instance.isOpenMultiClientUpload} filterSoftPython={await IsFilterSoftPython()} EnableCppLocalCompilation={_abTestBatchResult[(int)EABTestBatchType.EnableCppLocalCompilation]} IsEnableMultiTouch={_abTestBatchResult[(int)EABTestBatchType.EnableMultiTouch]}");
            // Runs last, so the OSS mode and the CoreParam flags are already in place when the
            // experiment results are applied.
            await ExecuteAbTest(_abTestBatchResult);
        }

        /// <summary>
        /// Valid once CheckAbTestBatchGroup or CheckUseOldOssSdk has filled _abTestBatchResult, and
        /// eType's ordinal must be inside it.
        /// </summary>
        public bool IsAbTestHit(AppProxy.EABTestBatchType eType)
        {
            // The enum ordinal is used directly as the array position, so the enum order must
            // match the order of the server's array. A null array throws NullReferenceException,
            // and an ordinal past the end throws IndexOutOfRangeException.
            return _abTestBatchResult[(int)eType];
        }

        private bool NeedDynamic(AppProxy.EABTestBatchType ebt)
        {
            // In CheckAbTestBatchGroup, only EnableQuestHomepage has its batch value replaced by a
            // per-user lookup through AbTestUtil; every other type keeps the batch value.
            return ebt == AppProxy.EABTestBatchType.EnableQuestHomepage;
        }

        /// <summary>
        /// Maps an experiment type to its experiment id for the current environment. The first
        /// number of each pair is used when WebAPI.IsTesting is true, the second otherwise. For
        /// example, EnablePerformanceDataCollection gives 1207 in testing and 1186 in production.
        /// </summary>
        private int GetAbTestExperimentId(EABTestBatchType ebt)
        {
            int result;
            switch (ebt)
            {
                case AppProxy.EABTestBatchType.EnableVideoTroubleReporter:
                    result = WebAPI.IsTesting ? 1161 : 1179;
                    break;
                case AppProxy.EABTestBatchType.IsInCharacter3DWhiteList:
                    result = WebAPI.IsTesting ? 1190 : 1140;
                    break;
                case AppProxy.EABTestBatchType.UseOldOssSdkKey:
                    result = WebAPI.IsTesting ? 1144 : 914;
                    break;
                case AppProxy.EABTestBatchType.IsInMultiUploadWhiteList:
                    result = WebAPI.IsTesting ? 1198 : 1172;
                    break;
                case AppProxy.EABTestBatchType.IsInWhiteListMultiCdnDownload:
                    result = WebAPI.IsTesting ? 1201 : 1177;
                    break;
                case AppProxy.EABTestBatchType.UseNewLauncher:
                    result = WebAPI.IsTesting ? 1142 : 855;
                    break;
                case AppProxy.EABTestBatchType.UseOldHomePage:
                    result = WebAPI.IsTesting ? 1204 : 1180;
                    break;
                case AppProxy.EABTestBatchType.VirtualCar:
                    result = WebAPI.IsTesting ? 1217 : 1200;
                    break;
                case AppProxy.EABTestBatchType.PracticeOJ:
                    result = WebAPI.IsTesting ? 1205 : 1184;
                    break;
                case AppProxy.EABTestBatchType.PracticeTyping:
                    result = WebAPI.IsTesting ? 1206 : 1185;
                    break;
                case AppProxy.EABTestBatchType.EnablePerformanceDataCollection:
                    result = WebAPI.IsTesting ? 1207 : 1186;
                    break;
                case AppProxy.EABTestBatchType.EnableVideoStreaming:
                    result = WebAPI.IsTesting ? 1209 : 1191;
                    break;
                case AppProxy.EABTestBatchType.EnableRemoveLoading:
                    result = WebAPI.IsTesting ? 1208 : 1190;
                    break;
                case AppProxy.EABTestBatchType.EnableNewJsLogic:
                    result = WebAPI.IsTesting ? 1210 : 1196;
                    break;
                case AppProxy.EABTestBatchType.DisableSentry:
                    result = WebAPI.IsTesting ? 1240 : 1314;
                    break;
                case AppProxy.EABTestBatchType.Gold:
                    result = WebAPI.IsTesting ? 1241 : 1337;
                    break;
                case AppProxy.EABTestBatchType.EnableCppLocalCompilation:
                    result = WebAPI.IsTesting ? 1244 : 1348;
                    break;
                case AppProxy.EABTestBatchType.EnableMultiTouch:
                    result = WebAPI.IsTesting ? 1261 : 1429;
                    break;
                case AppProxy.EABTestBatchType.AndroidSkipExternalKeyboardDetection:
                    result = WebAPI.IsTesting ? 1252 : 1419;
                    break;
                case AppProxy.EABTestBatchType.VirtualHardware:
                    result = WebAPI.IsTesting ? 1263 : 1435;
                    break;
                case AppProxy.EABTestBatchType.DeviceReport:
                    result = WebAPI.IsTesting ? 1262 : 1430;
                    break;
                case AppProxy.EABTestBatchType.EnableQuestHomepage:
                    result = WebAPI.IsTesting ? 1265 : 1440;
                    break;
                case AppProxy.EABTestBatchType.WeeklyFinishReward:
                    result = WebAPI.IsTesting ? 1247 : 1400;
                    break;
                // Types without a case log an error and return -1 rather than throwing, so callers
                // receive -1 as the id.
                default:
                    Debug.LogErrorFormat("GetAbTestExperimentId error, ebt:{0}", ebt);
                    result = -1;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the group pair for a type in the current environment, or null for types with no
        /// groups. UseOldHomePage and every type not listed return null.
        /// </summary>
        private AppProxy.AbTestGroupData GetAbTestGroupData(EABTestBatchType ebt)
        {
            AppProxy.AbTestGroupData result;
            switch (ebt)
            {
                case AppProxy.EABTestBatchType.UseNewLauncher:
                    result = ((!WebAPI.IsTesting) ? new AppProxy.AbTestGroupData(1700, 1701) : new AppProxy.AbTestGroupData(2324, 2325));
                    break;
                case AppProxy.EABTestBatchType.IsInWhiteListMultiCdnDownload:
                    result = ((!WebAPI.IsTesting) ? new AppProxy.AbTestGroupData(2440, 2339) : new AppProxy.AbTestGroupData(2435, 2434));
                    break;
                case AppProxy.EABTestBatchType.IsInMultiUploadWhiteList:
                    result = ((!WebAPI.IsTesting) ? new AppProxy.AbTestGroupData(2330, 2329) : new AppProxy.AbTestGroupData(2430, 2429));
                    break;
                case AppProxy.EABTestBatchType.EnableQuestHomepage:
                    result = ((!WebAPI.IsTesting) ? new AppProxy.AbTestGroupData(2847, 2848) : new AppProxy.AbTestGroupData(2543, 2544));
                    break;
                case AppProxy.EABTestBatchType.UseOldHomePage:
                    result = null;
                    break;
                case AppProxy.EABTestBatchType.WeeklyFinishReward:
                    // Unlike the other pairs, WeeklyFinishReward passes -1 as its first value in
                    // both environments.
                    result = (WebAPI.IsTesting ? new AppProxy.AbTestGroupData(-1, 2512) : new AppProxy.AbTestGroupData(-1, 2771));
                    break;
                default:
                    result = null;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Parses the batch JSON and, when it yields an array, walks it index by index in order.
        /// Each index is cast to EABTestBatchType, the entry is optionally refreshed from the
        /// dynamic lookup, and it is then offered to every Check* predicate. Each predicate that
        /// claims the type copies the entry into its setting. The awaits inside the loop run one at
        /// a time, so settings for later indices are not applied yet while an earlier await is
        /// pending.
        /// </summary>
        public async FSTask CheckAbTestBatchGroup()
        {
            var abTestBatchGroupJson = VersionSwitcherSettings.Inst.GetAbTestBatchGroupJson();
            HotLog.Info(string.Format("ABTest AbTestBatchJson:{0}", abTestBatchGroupJson));
            var boolArray = JsonMapper.ToObject<bool[]>(abTestBatchGroupJson);
            // If parsing yields null, nothing is stored and every setting keeps its previous
            // value.
            if (boolArray != null)
            {
                // IsAbTestHit answers from these results from here on (StartDeviceReport asks it next).
                _abTestBatchResult = boolArray;
                // The loop bound is the array length, so only the types covered by the server's
                // array are visited; enum values past the end are never applied.
                for (var index = 0; index < boolArray.Length; ++index)
                {
                    var eb = (EABTestBatchType)index;
                    if (this.NeedDynamic(eb))
                    {
                        FieldInfo fieldInfo;
                        // The dynamic lookup is attempted only when GetDynamicAbVaribleFieldInfo
                        // reports that the field exists. Otherwise the batch value stands.
                        var checkFiledExist = this.GetDynamicAbVaribleFieldInfo(eb, out fieldInfo);
                        if (checkFiledExist)
                        {
                            BoolVariable result;
                            // The out result is filled by the call itself and is read only when
                            // abRes.success is true. A failed lookup leaves the batch value in
                            // place.
                            var abRes = await AbTestUtil.Instance.GetResultForBoolVariable(out result,
                                ResourceModule.Instance.GetPath("AbTestVariable.asset"),
                                GetAbTestExperimentId(eb), eb);

                            if (abRes.success)
                            {
                                // boolArray is the same object as _abTestBatchResult, so the
                                // refreshed value is seen both by the setters below and by later
                                // IsAbTestHit calls.
                                boolArray[index] = result.Value;
                            }
                        }
                    }

                    // The download-area check is awaited in the middle of the loop. When it runs,
                    // only the settings for the current and earlier indices have been applied.
                    if (CheckIsNecessaryToCallConfigDownloadAreaSwitcher(eb))
                    {
                        await this.CheckSwitchConfigurationDownloadArea();
                    }

                    // The predicates are checked one after another without else. A type claimed by
                    // several predicates sets all of their targets from the same entry.
                    if (CheckIsNewArea(eb))
                    {
                        IsNewHomeArea = boolArray[index];
                    }

                    if (CheckIsHitGoldExperiment(eb))
                    {
                        IsUseGoldExperimentShops = boolArray[index];
                    }

                    if (CheckIsUseLottery(eb))
                    {
                        IsUseLotteryApi = boolArray[index];
                    }

                    if (CheckIsEnableMultiTouch(eb))
                    {
                        WebAPI.IsTouchPointFilterAvailable = boolArray[index];
                    }

                    if (CheckIsEnableCppLocalCompilation(eb))
                    {
                        IsCppLocalCompilation = boolArray[index];
                    }

                    if (CheckIsEnableFilterExternalKeyboard(eb))
                    {
                        WebAPI.IsUseNewKeyBoard = boolArray[index];
                    }

                    if (CheckIsEnableProductCoursePageOld(eb))
                    {
                        VersionSwitcherSettings.Inst.UseOldProductCoursePage = boolArray[index];
                    }

                    if (CheckIsEnableProductCoursePageNew(eb))
                    {
                        VersionSwitcherSettings.Inst.UseNewProductCoursePage = boolArray[index];
                    }

                    if (CheckIsEnableJumpToLearningByOutClass(eb))
                    {
                        VersionSwitcherSettings.Inst.JumpToLearningByOutClass = boolArray[index];
                    }

                    if (CheckIsEnableJumpInitPathByOutClass(eb))
                    {
                        VersionSwitcherSettings.Inst.InitPathByOutClass = boolArray[index];
                    }

                    if (CheckIsEnableJumpInitPathByOutClassUseCache(eb))
                    {
                        VersionSwitcherSettings.Inst.InitPathByOutClassUseCache =
                            boolArray[index];
                    }

                    if (CheckIsEnableJumpInitPathByOutClassActivityUseCache(eb))
                    {
                        VersionSwitcherSettings.Inst.InitPathByOutClassActivityUseCache =
                            boolArray[index];
                    }

                    if (CheckIsEnableExamSteps(eb))
                    {
                        VersionSwitcherSettings.Inst.UseNewCompetition = boolArray[index];
                    }

                    if (CheckIsEnableModeChange(eb))
                    {
                        VersionSwitcherSettings.Inst.EnableModeChange = boolArray[index];
                    }

                    if (CheckIsEnableQuestionItemV2(eb))
                    {
                        VersionSwitcherSettings.Inst.EnableQuestionV2 = boolArray[index];
                    }

                    if (CheckIsEnableQuestionItemV2V2(eb))
                    {
                        VersionSwitcherSettings.Inst.EnableQuestionV2V2 = boolArray[index];
                    }

                    // Unlike the setters around it, this branch ignores the entry's value: a
                    // matching type always awaits ExamPaperSettings.Inst.Init.
                    if (CheckIsEnableExamPaperSettings(eb))
                    {
                        await ExamPaperSettings.Inst.Init();
                    }

                    if (CheckAnswerFilterV2(eb))
                    {
                        VersionSwitcherSettings.Inst.EnableAnswerFilterV2 = boolArray[index];
                    }

                    if (CheckSkipClassUseHomeEntrance(eb))
                    {
                        VersionSwitcherSettings.Inst.SkipClassUseHomeEntrance = boolArray[index];
                    }

                    if (CheckSkipClassAB(eb))
                    {
                        SkipClassAB.Inst.OutClassActivityExperimentHit = boolArray[index];
                    }

                    if (CheckProductClassEnableProductsInfoV2(eb))
                    {
                        VersionSwitcherSettings.Inst.ProductClassEnableProductsInfoV2 = boolArray[index];
                    }

                    if (CheckProductClassDisableProductsInfoV3(eb))
                    {
                        VersionSwitcherSettings.Inst.ProductClassDisableProductsInfoV3 = boolArray[index];
                    }

                    if (CheckWorksExportSmallWindowStyle(eb))
                    {
                        VersionSwitcherSettings.Inst.WorksExportSmallWindowStyle = boolArray[index];
                    }

                    if (CheckIsMainShopAndUnlockCampNotEnable(eb))
                    {
                        VersionSwitcherSettings.Inst.MainShopAndUnlockCampNotEnable = boolArray[index];
                    }

                    if (CheckIsEnableSkipClassOutsideLearningPageRefactored(eb))
                    {
                        VersionSwitcherSettings.Inst.EnableSkipClassOutsideLearningPageRefactored =
                            boolArray[index];
                    }

                    if (CheckIsDesktopTabletMode(eb))
                    {
                        VersionSwitcherSettings.Inst.IsDesktopTabletMode = boolArray[index];
                    }

                    if (CheckIsNewLevelUpPage(eb))
                    {
                        VersionSwitcherSettings.Inst.IsNewLevelUpPage = boolArray[index];
                    }

                    if (CheckIsEnableNewSkipClassPopup(eb))
                    {
                        VersionSwitcherSettings.Inst.IsEnableNewSkipClassPopup = boolArray[index];
                    }

                    if (CheckIsEnableNewSkipClassPopupNoRefund(eb))
                    {
                        VersionSwitcherSettings.Inst.IsEnableNewSkipClassPopupNoRefund =
                            boolArray[index];
                    }

                    if (CheckEnableTaskPointsOpt(eb))
                    {
                        VersionSwitcherSettings.Inst.IsEnableTaskPointsOpt = boolArray[index];
                    }

                    if (CheckEnableLotteryMedalConvert(eb))
                    {
                        VersionSwitcherSettings.Inst.IsEnableLotteryMedalConvert = boolArray[index];
                    }

                    if (CheckEnableIsNewPersonalCenter(eb))
                    {
                        VersionSwitcherSettings.Inst.IsNewPersonalCenterPage = boolArray[index];
                    }

                    if (CheckEnableIsNewPersonalCenterClassesPage(eb))
                    {
                        VersionSwitcherSettings.Inst.IsNewPersonalCenterClassesPage = boolArray[index];
                    }

                    if (CheckIsEnableExamPaperCardIdV2Api(eb))
                    {
                        VersionSwitcherSettings.Inst.EnableExamPaperCardIdV2 = boolArray[index];
                    }

                    if (CheckIsEnableExamPaperActiveId(eb))
                    {
                        VersionSwitcherSettings.Inst.EnableExamPaperActiveId = boolArray[index];
                    }

                    // Writes a static flag on LittleCodeCommand rather than on
                    // VersionSwitcherSettings.
                    if (CheckIssEnableMusic(eb))
                    {
                        LittleCodeCommand.EnableMusic = boolArray[index];
                    }

                    if (CheckWorksMyWorksShopping(eb))
                    {
                        VersionSwitcherSettings.Inst.IsWorksMyWorksShopping = boolArray[index];
                    }

                    if (CheckProgrammingAnalyzeStepShowUsefulClickEvent(eb))
                    {
                        VersionSwitcherSettings.Inst.ShowProgrammingAnalyzeUsefulClickEvent =
                            boolArray[index];
                    }

                    if (CheckIsEnableBatchOperationSettings(eb))
                    {
                        // Called without await, and regardless of the entry's value, whenever the
                        // predicate matches.
                        BatchOperationSettings.Inst.Init();
                    }

                    if (CheckIsEnableSkipClassTrailDefaultSelectIndex(eb))
                    {
                        VersionSwitcherSettings.Inst.IsEnableSkipClassTrailDefaultSelectIndex =
                            boolArray[index];
                    }

                    if (CheckIsEnableAccelerateMathTrailClass(eb))
                    {
                        VersionSwitcherSettings.Inst.IsEnableAccelerateMathTrailClass = boolArray[index];
                    }

                    if (CheckIsEnableApplyNewChineseDailyTask(eb))
                    {
                        VersionSwitcherSettings.Inst.IsEnableApplyNewChineseDailyTask =
                            boolArray[index];
                    }
                }

                // Index 8 is read directly, so the array needs at least nine entries. When that
                // entry is true, the switcher JSON is initialised again after all the loop
                // settings have been applied.
                var checkSwiter = boolArray[8];
                if (checkSwiter)
                {
                    VersionSwitcherSettings.Inst.SwitcherJsonInit();
                }

                // Index 13 is read only when the array has more than thirteen entries; a shorter
                // array skips the staff-user init.
                if (boolArray.Length > 13 && boolArray[13])
                {
                    await SensorsAnalyticsTrackUtil.BuglyStaffUserInit();
                }
            }
        }
        #region 客户端上传设备信息统计

        /// <summary>
        /// 直接发埋点 由服务器统一上传
        /// </summary>
        /// <param name="unitId"></param>
        public void UploadDeviceInfo(int unitId)
        {
            // Builds a flat JSON object of device and client details and sends it as a DeviceInfo
            // learning event. The parent is the ChapterList object with id -1 and the target is
            // the given unit, sent through the CourseProxy's LearningProxy.
            JsonData data = new JsonData();

            data["deviceId"] = deviceId;
            data["product"] = TrackSettings.ProductName;
            data["platform"] = platform;
            data["os"] = os;
            data["os_version"] = osVersion;
            data["client_version"] = AppDefines.AppVersion.ToString();
            data["cpu"] = SystemInfo.processorType;
            // Joins the GPU details with " - ". For example, name X, vendor Y, version Z, 2048 MB
            // and a max texture size of 16384 give "GPU: X - Y - Z - 2048MB - 16384".
            data["graphic"] = "GPU: " + SystemInfo.graphicsDeviceName + " - " + SystemInfo.graphicsDeviceVendor + " - " + SystemInfo.graphicsDeviceVersion + " - " + SystemInfo.graphicsMemorySize + "MB" + " - " + SystemInfo.maxTextureSize;
            data["device_mem"] = SystemInfo.systemMemorySize;
            data["brand"] = DeviceInfo.Brand;
            data["busiBody"] = TrackSettings.ProductName;
            // The proxy is looked up by the string name "CourseProxy" and cast directly, so a
            // different type registered under that name would throw.
            CourseProxy courseProxy = ((CourseProxy)Facade.RetrieveProxy("CourseProxy"));
            courseProxy.LearningProxy.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.DeviceInfo, EventBuilder.MortonObjectType.ChapterList, -1, EventBuilder.MortonObjectType.Unit, unitId, data));
        }
        #endregion
        #region 根据授课方案的 classIds，筛选符合对应 classes 的 classId

        /// <summary>
        /// 这里参考原来逻辑，筛选 class
        /// </summary>
        public async FSTask RequestClassIds()
        {
        }
        #endregion

        #region 草稿相关功能

        /// <summary>
        /// Records which cache folder holds a question's draft file, based on its IDE type. Only
        /// PythonSoft, CPP and CPPNew map to a folder. Any other type leaves the dictionary
        /// unchanged, so BatchDownloadDraftInBackground later skips that question.
        /// </summary>
        public void AddTypeToDic(int questionId, CodeIDEType ideType)
        {
            string cachePath = string.Empty;
            if (ideType == CodeIDEType.PythonSoft)
            {
                cachePath = "PythonCache";
            }
            else if (ideType == CodeIDEType.CPP)
            {
                cachePath = "CppCache";
            }
            else if (ideType == CodeIDEType.CPPNew)
            {
                cachePath = "CppNewCache";
            }

            // A later call for the same question overwrites the earlier folder. GetDraftsInChapter
            // clears this dictionary, so mappings added before it runs are lost.
            if (!string.IsNullOrEmpty(cachePath))
            {
                if (!questionIdDic.ContainsKey(questionId))
                {
                    questionIdDic.Add(questionId, cachePath);
                }
                else
                {
                    questionIdDic[questionId] = cachePath;
                }
            }
        }

        /// <summary>
        /// Looks up a draft record by usageId as stored by GetDraftsInChapter; unknown ids return
        /// null.
        /// </summary>
        public JsonData GetDraftContent(int sourceId)
        {
            if (draftFileDic.ContainsKey(sourceId))
            {
                return draftFileDic[sourceId];
            }

            return null;
        }

        /// <summary>
        /// Extracts the draft file URL and its question id from a draft record. For an array, the
        /// last record is used. Its contentJson is text that holds JSON, so it is parsed a second
        /// time. The method then walks questionList and returns at the first question whose first
        /// answer entry has a code or URL type and a non-empty data array. Records without such a
        /// question, and any parse or cast exception, return null.
        /// </summary>
        private FileAttr GetDraftUrl(JsonData draftRaw)
        {
            var temp = new FileAttr();
            if (draftRaw != null)
            {
                try
                {
                    var tempRaw = draftRaw;

                    if (draftRaw != null && draftRaw.IsArray)
                    {
                        if (draftRaw.Count > 0)
                        {
                            // The newest record is taken as the last one; for three records, index
                            // 2 is read.
                            tempRaw = draftRaw[draftRaw.Count - 1];
                        }
                        else
                        {
                            tempRaw = null;
                        }
                    }

                    if (tempRaw != null)
                    {
                        if (tempRaw.ContainsKey("contentJson"))
                        {
                            var contentJson = tempRaw["contentJson"];
                            var contentObj = JsonMapper.ToObject(contentJson.ToString());
                            if (contentObj.ContainsKey("questionList") && contentObj["questionList"].IsArray)
                            {
                                foreach (JsonData questionObj in contentObj["questionList"])
                                {
                                    if (questionObj.ContainsKey("id"))
                                    {
                                        // temp.id is overwritten by every question that has an id,
                                        // even when that question yields no URL. The returned id
                                        // is therefore the question whose URL was found.
                                        temp.id = (int)questionObj["id"];
                                        if (questionObj.ContainsKey("answerList") && questionObj["answerList"].IsArray)
                                        {
                                            if (questionObj["answerList"].Count > 0)
                                            {
                                                var answerTypeObj = questionObj["answerList"][0]["answer"];
                                                if (answerTypeObj.IsArray && answerTypeObj.Count > 0)
                                                {
                                                    var data = answerTypeObj[0];
                                                    // "cpp" and "PYTHON" are matched case-insensitively,
                                                    // while "url" is matched only as written. So a type
                                                    // of "cppData" or "python" passes, but "URL" does
                                                    // not.
                                                    if ((data["type"]).ToString().ToLower().Contains("cpp") ||
                                                        (data["type"]).ToString().ToUpper() == "PYTHON" ||
                                                        (data["type"]).ToString().Contains("url"))
                                                    {
                                                        // Only the first string of the data array is used as
                                                        // the URL.
                                                        if (data["data"].IsArray && data["data"].Count > 0) //cpp格式是string数组格式，取第一个字符串
                                                        {
                                                            var url = data["data"][0].ToString();
                                                            if (!string.IsNullOrEmpty(url)
                                                                && !url.StartsWith("https:")
                                                                && !url.StartsWith("http"))
                                                            {
                                                                var newUrl = "https:";
                                                                if (!url.StartsWith("//"))
                                                                {
                                                                    newUrl = newUrl + "//";
                                                                }

                                                                url = newUrl + url;
                                                            }

                                                            temp.url = url;
                                                            return temp;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A malformed record only produces a log entry; the method then returns null,
                    // and that draft is skipped.
                    Debug.LogErrorFormat("parse draft has e {0} \n {1}", e.Message, e.StackTrace);
                }
            }

            return null;
        }

        private string GetQuestionCachePath(int id)
        {
            // An empty string means no IDE type was registered for the question, and the caller
            // treats that as "do not cache".
            if (questionIdDic.ContainsKey(id))
            {
                return questionIdDic[id];
            }

            return string.Empty;
        }

        private string GetFileShortPath(string url)
        {

            var fileName = Path.GetFileName(url) ?? "";
            return fileName;
        }

        private string GetLocalUrl(string fileCachePath, string fileUrl)
        {
            // The parts are concatenated as-is. For example, folder "PythonCache" and file "a.py"
            // give PersistentDataPath followed by "PythonCache/a.py", with no separator added
            // after PersistentDataPath.
            return ResourceModule.PersistentDataPath +  fileCachePath + "/" + GetFileShortPath(fileUrl);
        }

        /// <summary>
        /// Queues downloads for draft files that are not cached yet, relying on GetDraftsInChapter
        /// and AddTypeToDic having run. A draft is skipped when it has no URL, no registered cache
        /// folder, or a file already on disk. The download is started without being awaited, so the
        /// method returns before any file arrives.
        /// </summary>
        private void BatchDownloadDraftInBackground()
        {
            var _assets = new AssetHosts();
            var batchDownloader = new BatchDownloader(_assets, ResourceModule.PersistentDataPath, false);
            foreach (var data in draftFileDic)
            {
                var draftJsonObj = data.Value;
                var fileAttr = GetDraftUrl(draftJsonObj);
                if (fileAttr == null)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(fileAttr.url))
                {
                    Debug.Log("draft url is null");
                    continue;
                }

                var qId = fileAttr.id;
                var cachePath = GetQuestionCachePath(qId);
                if (string.IsNullOrEmpty(cachePath))
                {
                    continue;
                }
				// The URL is rewritten before the local path is derived, so the cached file name
				// comes from the rewritten URL.
				fileAttr.url = PythonSoftUtil.GetRightDownloadUrl(fileAttr.url);        // 关掉ab，python作答缓存路径调整到common cache目录下
                var localUrl = GetLocalUrl(cachePath, fileAttr.url);
                if (File.Exists(localUrl))
                {
                    Debug.Log("当前文件已经缓存过" + localUrl);
                    continue;
                }

                Debug.Log("开始缓存:" + localUrl + "    " + fileAttr.url);
                // The local path is made relative by removing the PersistentDataPath prefix,
                // because the downloader was created with that folder as its root.
                batchDownloader.AddDownloadItem(fileAttr.url, string.Empty, 0, localUrl.Replace(ResourceModule.PersistentDataPath, string.Empty), true);
            }

            // Download is started only when something was queued. It is passed the value 180 and a
            // callback that does nothing.
            if (batchDownloader.pendingCount > 0)
            {
                batchDownloader.Download(180, d => { });
            }
        }

        /// <summary>
        /// 获取章节绑定的草稿
        /// </summary>
        /// <param name="chapterId"></param>
        /// <param name="classId"></param>
        /// <param name="subjectId"></param>
        /// <param name="templateId"></param>
        /// <param name="tenantId"></param>
        /// <param name="unitId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async FSTask GetDraftsInChapter(int chapterId, int classId, int subjectId, int templateId, int tenantId,
            int unitId, long userId)
        {
            // Both dictionaries are recreated or cleared before the request. Drafts and folder
            // mappings from the previous chapter are dropped even if the request then fails.
            if (draftFileDic == null)
            {
                draftFileDic = new Dictionary<int, JsonData>();
            }
            else
            {
                draftFileDic.Clear();
            }

            if (questionIdDic == null)
            {
                questionIdDic = new Dictionary<int, string>();
            }
            else
            {
                questionIdDic.Clear();
            }

            var postDataJson = new PostReqestJsonData();
            // userId is narrowed to int for the request body; in C#'s default unchecked context,
            // values beyond the int range wrap.
            postDataJson.userId = (int)userId;
            postDataJson.unitId = unitId;
            postDataJson.chapterId = chapterId;
            postDataJson.classId = classId;
            postDataJson.subjectId = subjectId;
            postDataJson.templateId = templateId;
            postDataJson.tenantId = tenantId;

            var requestUrl = GameDefines.getDrfatsInChapter;
            var result = await AppWebAPI.RequestAsync(requestUrl, HttpMethodType.POST, AppWebAPI.API_GameServerHost,
                JsonMapper.ToJson(postDataJson), false, true);
            // A null response leaves both dictionaries empty.
            if (result != null)
            {
                var strResult = System.Text.Encoding.UTF8.GetString(result);
                var ret = JsonMapper.ToObject(strResult);
                // Drafts are stored only when errcode is 0 and data.materialList is an array.
                // Otherwise the method ends with the dictionaries empty.
                if ((int)ret["errcode"] == 0 && ret.ContainsKey("data") && ret["data"].ContainsKey("materialList") &&
                    ret["data"]["materialList"].IsArray)
                {
                    var drafrJsons = ret["data"]["materialList"];
                    foreach (JsonData drafrJson in drafrJsons)
                    {
                        if (drafrJson.ContainsKey("usageId"))
                        {
                            // Entries without usageId are skipped. A repeated usageId keeps the
                            // later record, replacing the earlier one.
                            draftFileDic[(int)drafrJson["usageId"]] = drafrJson;
                        }
                    }
                }
            }
        }
        #endregion


        #region 通用作业平台
        public string CurrentMyWorkUrl
        {
            get { return this.currentMyWorkUrl; }
            set { this.currentMyWorkUrl = value; }
        }

        /// <summary>
        /// Per-user storage keys; for example, UserId 42 gives "ExamNewComment_42" and
        /// "NewPaperKey_42".
        /// </summary>
        public string NewCommentKey => string.Format("ExamNewComment_{0}", UserId);
        public string NewPaperKey => string.Format("NewPaperKey_{0}", UserId);
        public HomeworkReddot ExamNewCommentData => mExamNewCommentData;
        public ExamLatestPaperInfo ExamLatestPaper
        {
            get { return mLatestPapper; }
            set { mLatestPapper = value; }
        }
        public int CurrentExamNodeId => examNodeId;

        #region 埋点相关 --

        /// <summary>
        /// Created on first access with the true argument and then reused. The exam event methods
        /// below reset its chapter, course and type before every report.
        /// </summary>
        public MortonLearningProxy ExamLearningProxy
        {
            get
            {
                if (_learningProxyForExam == null)
                {
                    _learningProxyForExam = new MortonLearningProxy(true);
                }
                return _learningProxyForExam;
            }
        }

        #endregion

        public SoCalculusBoard ExamCalculusBoard
        {
            get => _calculusBoard;
            set => _calculusBoard = value;
        }

        /// <summary>
        /// True only for ExamPaper and Assessment units. A null learning unit returns false.
        /// </summary>
        public bool IsExamPaper()
        {
            bool isExamPaper = false;
            if (GetLearningUnit() != null && (GetLearningUnit().unitType == UnitTypeDefine.ExamPaper || GetLearningUnit().unitType == UnitTypeDefine.Assessment))
            {
                isExamPaper = true;
            }

            return isExamPaper;
        }

        /// <summary>
        /// Follows only the first child of each node, starting from the course start node, and
        /// returns the first SoCalculusBoard found in a scene node. It also stores that node's id
        /// in examNodeId; when nothing is found, the previous examNodeId is kept. Example: start →
        /// A (hidden) → B (scene with a board) → End returns B's board and sets examNodeId to B.id.
        /// </summary>
        public SoCalculusBoard GetExamCalculusBoad()
        {
            SoCalculusBoard board = null;
            var node = ExamMortonData.Course.startNode;
            if (node.children.Count > 0)
            {
                node = node.children[0];
                while (node != null)
                {
                    // Stops at the End node, and also at any node with no children, before
                    // examining its scene. A board placed on a childless node is therefore not
                    // found.
                    if (node.nodeType == CourseNode.Type.End)
                    {
                        break;
                    }
                    if (node.children.Count <= 0)
                    {
                        break;
                    }
                    // Hidden nodes are passed over without their scene being examined.
                    if (node.hideInSelectList)
                    {
                        node = node.children[0];
                        continue;
                    }
                    if (node.nodeType == CourseNode.Type.Scene)
                    {
                        var list = node.scene.objects.Where(i => i is SoCalculusBoard).ToList();
                        if (list.Count > 0)
                        {
                            board = list[0] as SoCalculusBoard;
                            examNodeId = node.id;
                            break;
                        }
                    }
                    node = node.children[0];
                }
            }
            return board;
        }

        /// <summary>
        /// Loads the exam's draft, collects its question ids and, when fillQuestion is true,
        /// rebuilds ExamMortonData.Questions from the merged question configs. Returns false when
        /// GetDraft yields nothing, leaving the board's list and the questions untouched.
        /// ExamCalculusBoard must already be set, since its questionIdList is replaced here.
        /// </summary>
        public async FSTask<bool> GetQuestionDraft(ExamPaperData paperData, bool fillQuestion = true)
        {
            bool result;
            var config = ExamMortonData.Course;
            LoadInteractContext.questionBankConfig = config.questionBankConfig;
            var d = await GetDraft(paperData, false);
            if (d != null)
            {
                // json转换
                var jsonArr = MortonLearningProxy.GetDraftJsonArr(d, true);
                // Ids are kept in first-seen order with duplicates dropped; for example, draft ids
                // [5, 3, 5, 7] give [5, 3, 7].
                ExamCalculusBoard.questionIdList = new List<int>();
                HashSet<int> questionIDHashSet = new HashSet<int>();
                foreach (JsonData json in jsonArr)
                {
                    var id = (int)json["questionId"];
                    if (questionIDHashSet.Contains(id)) continue;
                    questionIDHashSet.Add(id);
                    ExamCalculusBoard.questionIdList.Add(id);
                }

                // The official question bank is loaded before the merge so that
                // MergeAiConfigListArray can match the collected ids against it.
                InteractQuestionConfigUtil.LoadOfficialQuestionBankFromInteractTable(config, true);
                var etsConfigList = InteractQuestionConfigUtil.MergeAiConfigListArray(config, ExamCalculusBoard.questionIdList);
                if (fillQuestion)
                {
                    var l = new List<Question>();
                    if (ExamMortonData.Questions != null)
                    {
                        // The old list is emptied before being replaced, so any code still holding
                        // that list object sees it empty.
                        ExamMortonData.Questions.Clear();
                    }
                    foreach (var str in etsConfigList)
                    {
                        var question = EtsParseUtil.ParseJson<Question>(str);
                        // Every parsed question is marked as a CPP OJ question, whatever its
                        // config says.
                        question.SetOJType(QuestionIDEType.CPP);
                        // etsConfig 中是否有question已经配置id，如果有，就用配置中的id,否则就用下一个id
                        if (question.id == 0)
                        {
                            question.id = GameMortonInstance.Default.GetNextId();
                        }
                        else
                        {
                            // A configured id above the current counter moves the base up to that
                            // id, so ids generated later for questions with id 0 start beyond it.
                            if (question.id > GameMortonInstance.Default.GetCurrentId())
                            {
                                GameMortonInstance.Default.InitBaseId(question.id);
                            }
                        }
                        l.Add(question);
                    }
                    ExamMortonData.Questions = l;
                }
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        #endregion

        #region 通用作业埋点相关

        // 提交作业数据
        public async FSTask<bool> CommitHomeworkInExam()
        {
            // The time spent runs from beginTime, which is set outside this file. It is reported
            // as the submit interval only on success.
            DateTime endTime = DateTime.Now;
            millisecCostInHomework = (int)((endTime - beginTime).TotalMilliseconds);
            TrackHomeworkSubmitBegin();
            HotLog.Info("CommitHomeworkInExam 提交  paperId:" + ExamMortonData.CurPaper.id + " unitId:" + ExamMortonData.CurPaper.unitInfo.unitId + " courseId:" + ExamMortonData.CurPaper.courseId + " 用时(ms)" + millisecCostInHomework);
            var questionBank = ExamCalculusBoard.questionBank;
            // Answers from fill-in-blank and selectable interactions are appended to the question
            // bank before answer sheets are created, so they are included in the sheets.
            List<Interaction> interactions = ResourceModule.DefaultResource.Resource.LoadAsset<Interaction>(ExamCalculusBoard.interaction); // 获取资源

            foreach (var interaction in interactions)
            {
                if (interaction is Interaction_FillInBlank)
                {
                    questionBank.AppendAnswersFromFillInBlankInteraction((Interaction_FillInBlank)interaction);
                }
                else if (interaction is Interaction_SelectSelectable_ETS)
                {
                    questionBank.AppendAnswersFromSelectSelecetableInteraction((Interaction_SelectSelectable_ETS)interaction);
                }
            }

            var transform = new QuestionBank.AnswerTransformContext();
            // Each Cpp answer's value is replaced by the return value of ButtonRunClick_2 when the
            // student answer is created.
            transform.onCreateStudentAnswer += (question, answers) =>
            {
                for (var i = 0; i < answers.Count; i++)
                {
                    if (answers[i].type == Dravilix.Morton3D.Player.Answer.Type.Cpp)
                    {
                        var cppData = ((Dravilix.Morton3D.Player.Answer.CppData)answers[i]);
                        cppData.value = LittleCPlusEditor.Inst.ButtonRunClick_2(cppData.value);
                    }
                }
            };
            // Assigned with = (unlike the += above), so any earlier transform handler is replaced.
            // Every answer is cast to CppData, and both counters are looked up by question id, so
            // a non-Cpp answer or a missing id throws.
            transform.onTransformStudentAnswer = (student, answers) =>
            {
                for (var i = 0; i < answers.Count; i++)
                {
                    var data = ((Dravilix.Morton3D.Player.StudentAnswer.CppData)answers[i]);
                    // Counts and times are floored at 1, so a question that was never run reports
                    // 1 rather than 0.
                    data.runningCount_ = System.Math.Max(ExamMortonData.RunningCountForQuestion[student.question.id], 1);
                    data.runningTime = System.Math.Max(ExamMortonData.RunningTimeForQuestion[student.question.id], 1);

                    var instance = BlockFactory.CreateInstance();
                    var codeData = ((CodeData)instance);
                    MortonLearningProxy.PyConvertContext convertContext;
                    convertContext.students = student;
                    convertContext.serializer = data;
                    convertContext.pyCode = codeData;
                    convertContext.imageExportInfo = ImageManger.Default.ImageSnapshot;
                    // When the Python conversion returns a value, it replaces the answer. The cast
                    // on the following line requires the replacement to be CppData too.
                    var pyTemp = ExamLearningProxy.ConvertPythonAnswerMorton(ref convertContext);
                    if (pyTemp != null)
                    {
                        answers[i] = pyTemp;
                    }
                    WorkspaceData workspace = ((Dravilix.Morton3D.Player.StudentAnswer.CppData)answers[i]).workspace;
                    workspace.textCode = LittleCPlusEditor.Inst.GetTextCodeContent(4);
                    workspace.blocklyCode = LittleCPlusEditor.Inst.GetXmlToJson;
                }
            };
            // 通过弹窗上传的方式提示
            UploadHomeworkPopup popup;
            // An already open popup is reused rather than a second one being opened.
            if (UIEntity.Exists<UploadHomeworkPopup>())
            {
                popup = UIEntity.Get<UploadHomeworkPopup>();
            }
            else
            {
                popup = await UI.OpenAsync<UploadHomeworkPopup>(UILayer.PopupCritical);
            }
            await popup.PlayDisplayAsync();
            // The millisecond durations are divided by 1000; for example, 300 ms of fade plus 500
            // ms of waiting gives 0.8.
            await FSSchedulers.Awaitable.DelayFrame((popup.FadeShowDuration + popup.WaitingTime) / 1000.0f);
            process = 0;
            popup.SetProcess(process);         // 待打包 0%
            process = 20;
            popup.SetProcess(process);         // 有题目打包 20%

            await FSSchedulers.Awaitable.DelayFrame((popup.FadeShowDuration + popup.WaitingTime) / 1000.0f);
            // 没有题目上传
            var answerSheets = questionBank.CreateAnswerSheets(transform); // 有动态数据
            process = 100;
            popup.SetProcess(process);// 题目打包完毕 100%
            // With no answers to upload, the homework is still confirmed. SUCC_NO_CODE is tracked
            // with time 0 and the popup shows the noUpload state.
            if (answerSheets.answerCount <= 0)
            {
                // 没有作品直接显示完成-->上传成功
                TrackHomeworkSubmitEnd("SUCC_NO_CODE", 0);
                var unitId = GetLearningUnit().unitId;
                HomeWorkProxy proxy = Facade.RetrieveProxy(HomeWorkProxy.NAME) as HomeWorkProxy;
                var homeworkResult = await proxy.ConfirmHomework(unitId);
                if (UIEntity.Exists<UploadHomeworkPopup>())
                {
                    var uploadPopup = UIEntity.Get<UploadHomeworkPopup>();
                    if (uploadPopup != null)
                    {
                        uploadPopup.ShowState("noUpload");
                        await FSSchedulers.Awaitable.DelayFrame(uploadPopup.WaitingTime / 1000f);
                        if (!uploadPopup.isHidden)
                        {
                            await uploadPopup.PlayHideAsync();
                        }
                    }
                }
                return homeworkResult;
            }
            //存在上传题目
            var state = await UploadAnswerSheets(answerSheets, ExamCalculusBoard.scene.id);
            if (!state)
            {
                TrackHomeworkSubmitEnd("FAIL", 0);
                if (UIEntity.Exists<UploadHomeworkPopup>())
                {
                    var uploadPopup = UIEntity.Get<UploadHomeworkPopup>();
                    if (uploadPopup != null)
                    {
                        uploadPopup.ShowState("fail");
                        await FSSchedulers.Awaitable.DelayFrame((uploadPopup.WaitingTime) / 1000.0f);
                        if (!uploadPopup.isHidden)
                        {
                            uploadPopup.HidePopup();
                        }
                    }
                }
                return false;
            }
            else
            {
                var unitId = GetLearningUnit().unitId;
                HomeWorkProxy proxy = Facade.RetrieveProxy(HomeWorkProxy.NAME) as HomeWorkProxy;
                // 上传
                var homeworkResult = await proxy.ConfirmHomework(unitId);
                // SUCC is tracked after ConfirmHomework whatever that call returns. Its result is
                // what the method returns.
                TrackHomeworkSubmitEnd("SUCC", millisecCostInHomework);
                if (UIEntity.Exists<UploadHomeworkPopup>())
                {
                    var uploadPopup = UIEntity.Get<UploadHomeworkPopup>();
                    if (uploadPopup != null)
                    {
                        uploadPopup.ShowState("upLoadDone");      // 上传完成
                        await FSSchedulers.Awaitable.DelayFrame(uploadPopup.WaitingTime / 1000f);
                        if (!uploadPopup.isHidden)
                        {
                            await uploadPopup.PlayHideAsync();
                        }
                    }
                }
                return homeworkResult;
            }
        }
        private void TrackHomeworkSubmitBegin()
        {
            var courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
            HotLog.LogTrack("ExamPaper", "TrackHomeworkSubmitBegin");
            // Skipped entirely in debug mode, while TrackHomeworkSubmitEnd has no such check and
            // tracks in debug as well.
            if (!courseProxy.IsDebug)
            {
                Dictionary<string, object> dict = BuildCommonTrackProperties(true);
                dict["unitId"] = GetLearningUnit().unitId;
                dict["chapter_id"] = courseProxy.CurChapterId;
                dict["session"] = courseProxy.CurChapterSessionKey;
                dict["node_id"] = courseProxy.LearningProxy.CurrentNodeId.ToString();
                // scene_id is sent as a number in testing and as a string otherwise.
                dict["scene_id"] = WebAPI.IsTesting ? (object)courseProxy.LearningProxy.CurrentSceneId : courseProxy.LearningProxy.CurrentSceneId.ToString();
                SensorsAnalytics.SensorsDataAPI.Track("u3d_class_homework_submit_click", dict);
            }
        }

        private void TrackHomeworkSubmitEnd(string elevel, long usedTime)
        {
            HotLog.LogTrack("ExamPaper", "TrackHomeworkSubmitEnd result=" + elevel);
            var courseProxy = (CourseProxy)Facade.RetrieveProxy("CourseProxy");
            Dictionary<string, object> dict = BuildCommonTrackProperties(true);
            dict["unitId"] = GetLearningUnit().unitId;
            dict["chapter_id"] = courseProxy.CurChapterId;
            dict["session"] = courseProxy.CurChapterSessionKey;
            dict["node_id"] = courseProxy.LearningProxy.CurrentNodeId.ToString();
            dict["scene_id"] = WebAPI.IsTesting ? (object)courseProxy.LearningProxy.CurrentSceneId : courseProxy.LearningProxy.CurrentSceneId.ToString();
            dict["submitInterval"] = usedTime;
            dict["elevel"] = elevel;
            SensorsAnalytics.SensorsDataAPI.Track("u3d_class_homework_submit_success", dict);
        }

        /// <summary>
        /// 考试/作业模式 开始埋点
        /// </summary>
        /// <param name="paperData"></param>
        public void SendLearningEventExamBegin(ExamPaperData paperData)
        {
            // Needs ExamCalculusBoard and examNodeId from GetExamCalculusBoad. Assessments report
            // TEST_PAPER and other papers EXAM_PAPER.
            JsonData syncEventData = new JsonData
            {
                ["deviceName"] = SystemInfo.deviceModel,
                ["osName"] = SystemInfo.operatingSystem,
                ["businessKey"] = ExamCalculusBoard.calculusKey,
                ["businessType"] = paperData.IsAssessment() ? "TEST_PAPER" : "EXAM_PAPER"
            };

            // Marks the start of the round in milliseconds; SendLearningEventExamQuit sets it back
            // to -1 after reporting.
            ExamLearningProxy.currentRoundCalculBoardBeginTime = TimeUtil.GetTimestampMillisecond();
            ExamLearningProxy.ChapterId = paperData.chapterId;
            ExamLearningProxy.CourseId = paperData.courseId;
            ExamLearningProxy.ChapterType = "LEARNING_LINK";
            ExamLearningProxy.EnterHomework(examNodeId, ExamCalculusBoard.scene.id,
                ExamCalculusBoard.calculusKey);
            ExamLearningProxy.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.Begin,
                EventBuilder.MortonObjectType.CalculusBoard,
                ExamCalculusBoard.SourceId,
                ExamCalculusBoard.ParentType,
                ExamCalculusBoard.ParentId,
                syncEventData));
        }

        /// <summary>
        /// 埋点埋入一轮csb答题结束 考试结束
        /// </summary>
        public void SendLearningEventExamQuit(ExamPaperData paperData, bool _isFinish, int costMilliSec, long costSecLastFinish, long costSecIncludePast)
        {
            // All three durations are floored at 1; for example, 0 or -5 becomes 1.
            costMilliSec = Mathf.Max(1, costMilliSec);
            costSecLastFinish = System.Math.Max(1L, costSecLastFinish);
            costSecIncludePast = System.Math.Max(1L, costSecIncludePast);
            var data = new JsonData
            {
                ["costSec"] = costMilliSec, // 用时
                ["costSecIncludePast"] = costSecIncludePast, // 本次作业历史花费时间
                ["costSecLastFinish"] = costSecLastFinish, // 上一次答题完成的时间戳

                ["isRight"] = _isFinish ? 1 : 0, // 是否做完
                ["state"] = isExamAnalyzeMode ? 2 : (_isFinish ? 1 : 0), // 默认2 完成且全对, 0强制退出, 1再完成, 暂时客户端流程受限
                ["difficulty"] = paperData.unitInfo.difficulty, // 所选答案难度(1简单、2中等、3难题)；

                ["businessKey"] = ExamCalculusBoard.calculusKey,
                ["businessType"] = paperData.IsAssessment() ? "TEST_PAPER" : "EXAM_PAPER"
            };
            // Starts as "common" and becomes "skip" as soon as any question is marked skipped. For
            // example, three questions with one skipped report "skip".
            data["mode"] = "common";
            data["questionList"] = new JsonData();
            data["questionList"].SetJsonType(JsonType.Array);
            foreach (var ques in ExamMortonData.Questions)
            {
                data["questionList"].Add(ques.QuestionData(ques.IsProgramming));
                if (ques.IsSkip) data["mode"] = "skip";
            }

            // The learning proxy's chapter, course and type are set again here, so a quit report
            // does not depend on a begin report having been sent first.
            ExamLearningProxy.ChapterId = paperData.chapterId;
            ExamLearningProxy.CourseId = paperData.courseId;
            ExamLearningProxy.ChapterType = "LEARNING_LINK";
            ExamLearningProxy.EnterHomework(examNodeId, ExamCalculusBoard.scene.id,
                ExamCalculusBoard.calculusKey);
            ExamLearningProxy.ReportLearningEvent(
                EventBuilder.BuildEventJson(
                    _isFinish ? EventBuilder.EventType.Finish : EventBuilder.EventType.Quit, // 默认Quit 答题没有结束时退出
                    EventBuilder.MortonObjectType.CalculusBoard,
                    ExamCalculusBoard.SourceId, ExamCalculusBoard.ParentType, ExamCalculusBoard.ParentId,
                    data));
            ExamLearningProxy.currentRoundCalculBoardBeginTime = -1;
        }

        #region 获取最近作答答案
        // POST luke/examService/answer/getUserAnswerByUnitStat
        /// <summary>
        /// /[POST] luke/examService/answer/getUserAnswerByUnitStat 答题状态查询接口
        /// 加载后往Scripts.ScratchIDE.InteractionComponent.AnswerData赋值
        /// </summary>
        public async FSTask GetExamHistoryAnswer(List<int> unitIds, int subjectId)
        {

            // Posts the unit ids and subject to fetch each unit's latest answer data. On errcode
            // "0", the same answer data is stored in both CollectAnswerMapDict and
            // LastAnswerMapDict, keyed by unitId, replacing earlier entries. Any other code shows
            // the server message, and the error view's callback goes back to the start page. A
            // null response changes nothing.
            var lastAnswers = new PostReqestJsonData();
            lastAnswers.userId = (int)this.UserId;
            lastAnswers.subjectId = subjectId;
            lastAnswers.unitIds = unitIds;

            var url = GameDefines.API_LuendApiHost + GameDefines.examGetUserAnswerByUnitStat;
            var result = await AppWebAPI.RequestAsync(url, HttpMethodType.POST, AppWebAPI.API_GameServerHost, JsonMapper.ToJson(lastAnswers), false, true);
            if (result != null)
            {
                var strResult = System.Text.Encoding.UTF8.GetString(result);
                var jsonData = JsonMapper.ToObject(strResult);
                var errCode = jsonData[ProtoTag.errcode.ToString()].ToString();
                // errcode is compared as text, so a numeric 0 and a string "0" both count as
                // success.
                if (errCode == "0")
                {
                    var data = ((JsonData)jsonData[ProtoTag.data.ToString()])[ProtoTag.userAnswerByUnits.ToString()];
                    if (data.IsArray)
                    {
                        foreach (JsonData item in (IEnumerable)data)
                        {
                            var unitId = (int)item[ProtoTag.unitId.ToString()];
                            var answerData = item["answerData"];
                            LittleCommonNormal.CollectAnswerMapDict[unitId] = (JsonData)answerData;
                            LittleCommonNormal.LastAnswerMapDict[unitId] = (JsonData)answerData;
                        }
                    }
                }
                else
                {
                    var msg = jsonData[ProtoTag.msg.ToString()].ToString();
                    AppAlertView.OpenError(msg, null, ()=>
                    {
                        BackToStartPage();
                    });
                }
            }
        }

        /// <summary>
        /// 点错题本 上报
        /// </summary>
        /// <param name="subjectId"></param>
        /// <param name="matchTag"></param>
        public void SendErrBookClickEvent(int subjectId, string matchTag)
        {
            // Forwards the click straight to the exam learning proxy's tracker.
            ExamLearningProxy.TrackQuestionBankErrbookClickEvent(subjectId, matchTag);
        }

        /// <summary>
        /// 点用户须知 上报
        /// </summary>
        /// <param name="subjectId"></param>
        /// <param name="matchTag"></param>
        public void SendInformationClickEvent(int subjectId, string matchTag)
        {
            ExamLearningProxy.TrackQuestionBankInformationClickEvent(subjectId, matchTag);
        }

        /// <summary>
        /// 点解析/答案 上报
        /// </summary>
        /// <param name="subjectId"></param>
        /// <param name="unitId"></param>
        /// <param name="cententType"></param>
        public void SendAnswerRecordButtonClickEvent(int subjectId, int unitId, string cententType)
        {
            // The parameter cententType is sent under the key "contentType".
            var dict = new Dictionary<string, object>();
            dict["subjectId"]   = subjectId;
            dict["unitId"]      = unitId;
            dict["contentType"] = cententType;
            ExamLearningProxy.TrackAnswerRecordButtonClickEvent(dict);
        }

        /// <summary>
        /// 编程点击观看解析 上报
        /// </summary>
        public void SendProgrammingQuestionAnalyzeVideoButtonClickEvent(ExamPaperData paperData)
        {
            var dict = new Dictionary<string, object>();
            // FillExamPaperCommonProperty adds the shared paper fields to the dictionary before it
            // is tracked.
            FillExamPaperCommonProperty(paperData, dict);
            ExamLearningProxy.TrackProgrammingQuestionAnalyzeVideoButtonClickEvent(dict);
        }

        /// <summary>
        /// 编程题解析视频页面展示 上报
        /// </summary>
        public void SendProgrammingQuestionAnalyzeVideoPopupShowEvent(ExamPaperData paperData, string popupType)
        {
            var dict = new Dictionary<string, object>();
            FillExamPaperCommonProperty(paperData, dict);
            dict["from"]   = popupType;
            ExamLearningProxy.TrackProgrammingQuestionAnalyzeVideoPopupShowEvent(dict);
        }

        /// <summary>
        /// 编程题解析视频关闭 上报
        /// </summary>
        public void SendProgrammingQuestionAnalyzeVideoPopupCloseEvent(ExamPaperData paperData, int progress)
        {
            var dict = new Dictionary<string, object>();
            FillExamPaperCommonProperty(paperData, dict);
            dict["video_progress"] = progress;
            ExamLearningProxy.TrackProgrammingQuestionAnalyzeVideoPopupCloseEvent(dict);
        }

        public void SendProgrammingQuestionAnalyzeVideoGuideShowEvent(ExamPaperData paperData)
        {
            var dict = new Dictionary<string, object>();
            FillExamPaperCommonProperty(paperData, dict);
            ExamLearningProxy.TrackProgrammingQuestionAnalyzeVideoGuideShowEvent(dict);
        }

        public void SendProgrammingQuestionAnalyzeVideoGuideClickEvent(ExamPaperData paperData, string elementName)
        {
            var dict = new Dictionary<string, object>();
            FillExamPaperCommonProperty(paperData, dict);
            dict["elementName"] = elementName;
            ExamLearningProxy.TrackProgrammingQuestionAnalyzeVideoGuideClickEvent(dict);

        }

        public void SendQuestionBankUnitAnswerSheetSubmitPopupClickEvent(ExamPaperData paperData, string status, string btnName)
        {
            var dict = new Dictionary<string, object>();
            // Here the popup fields are written before the common paper properties; the other
            // video events add their own fields after them.
            dict["popup_status"] = status;
            dict["buttonName"] = btnName;
            FillExamPaperCommonProperty(paperData, dict);
            ExamLearningProxy.TrackQuestionBankUnitAnswerSheetSubmitPopupClickEvent(dict);

        }

        public void SendQuestionBankOJButtonClickEvent(int subjectId, string examPaperType)
        {
            // Builds the same two properties as the show event below; only the tracker method
            // differs.
            var dict = new Dictionary<string, object>();
            dict["subjectId"] = subjectId;
            dict["examPaperType"] = examPaperType;
            ExamLearningProxy.TrackQuestionBankOJButtonClickEvent(dict);
        }

        public void SendQuestionBankOJButtonShowEvent(int subjectId, string examPaperType)
        {
            var dict = new Dictionary<string, object>();
            dict["subjectId"] = subjectId;
            dict["examPaperType"] = examPaperType;
            ExamLearningProxy.TrackQuestionBankOJButtonShowEvent(dict);
        }
        #endregion
        #endregion
    }
}
